/*
 * Lets a calibration station read and write a transceiver's calibration tables, latches, ABUS
 * readings and identity through driver interfaces. Each calibration call first resolves a prefixed
 * table name or a file number to a module and a table number with GetCalModuleAndTableNumber. It
 * stores the result in the shared fields mCalModule and mCalTableNumber, then hands both to
 * TRxModuleFactoryUtility to read, write, clear or persist values. Latch calls lazily build one
 * dictionary of named latches per module and pick the dictionary by a "Receiver" or "Source"
 * prefix. The device-I/O members of IInstrument return fixed success values, and WriteDevice acts
 * only on the calibration-default command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using System.Collections;
using System.Globalization;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common; 

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public class TRxModuleInstrumentDriver : IObt, IInstrument, IDisposable
    {
        private Transceiver mTransceiver;
        private SourceModule mSourceModule;
        private ReceiverModule mReceiverModule;
        /// <summary>
        /// Cached map from table number to table name, filled from the source cal model on first
        /// use by SourceCalTableInformation. It is not reloaded afterwards, including by
        /// RefreshCals.
        /// </summary>
        private IDictionary<int, string> mSourceCalTableInformation;
        private IDictionary<int, string> mReceiverCalTableInformation;
        /// <summary>
        /// Module and table number from the most recent name resolution. Every public calibration
        /// method overwrites both before using them, so they carry nothing from one call to the
        /// next.
        /// </summary>
        private CommonParentModule mCalModule;
        private int mCalTableNumber;
        /// <summary>
        /// Numeric cal-file identifiers from 6000 to 6999 address receiver tables, and 7000 to 7999
        /// address source tables; the lower bound is subtracted to get the table number.
        /// </summary>
        private const int ReceiverCalFileNumberOffset_Min = 6000;
        private const int ReceiverCalFileNumberOffset_Max = 6999;
        private const int SourceCalFileNumberOffset_Min = 7000;
        private const int SourceCalFileNumberOffset_Max = 7999;

        /// <summary>
        /// Latch lookup tables keyed by LatchDef built from the bare latch name, which is the
        /// caller's name with its module prefix and one separator character removed. They stay null
        /// until InitializeLatches runs.
        /// </summary>
        Dictionary<LatchDef, ITRxModuleLatchAccess> mSourceLatchContainer;
        Dictionary<LatchDef, ITRxModuleLatchAccess> mReceiverLatchContainer;

        /// <summary>
        /// Prefixed table names whose values are passed to the utility with the scaled flag set.
        /// The match is exact and case-sensitive. Source_SRC_FREQUENCY_INDEX is listed, but the
        /// methods below override the flag for parts of it.
        /// </summary>
        List<string> mScaledArrays = new List<string>() {"Source_SRC_FREQUENCY_INDEX",
            "Source_AMPLITUDE_BASE","Source_TARGET_IQ_POWER","Source_TEMP_COMP_SLOPE","Source_BYPASS_PATH_THRESHOLD",
            "Source_ATTEN_PATH_CORRECTION","Source_BYPASS_PATH_CORRECTION","Source_ATTEN_PATH_FLATNESS","Source_BYPASS_PATH_FLATNESS",
            "Source_LOOPBACK_MEASUREMENTS","Source_SOURCE_ALIGN_OFFSET","Source_IQ_BOOST","Source_PORT_FD1","Source_PORT_FD2",
            "Source_PORT_HD1_AMP","Source_PORT_HD1_PAD","Source_PORT_HD2_AMP","Source_PORT_HD2_PAD","Source_PORT_HD1_SWITCHPOINT",
            "Source_PORT_HD2_SWITCHPOINT"}; 
        public TRxModuleInstrumentDriver(ITRxModule transceiverModule)
            : base()
        {
            // If the argument is not a Transceiver, the cast yields null and the next line throws
            // NullReferenceException.
            mTransceiver = transceiverModule as Transceiver;
            mSourceModule = mTransceiver.SourceModule as SourceModule;
            mReceiverModule = mTransceiver.ReceiverModule as ReceiverModule;
        }
       
        private IDictionary<int, string> SourceCalTableInformation
        {
            get
            {
                if (mSourceCalTableInformation == null)
                    mSourceCalTableInformation = this.mSourceModule.CalModel.GetAllTableInformation();
                return mSourceCalTableInformation;
            }
        }

        private IDictionary<int, string> ReceiverCalTableInformation
        {
            get
            {
                if (mReceiverCalTableInformation == null)
                    mReceiverCalTableInformation = this.mReceiverModule.CalModel.GetAllTableInformation();
                return mReceiverCalTableInformation;
            }
        }

        /// <summary>
        /// Resolves a table in one of two ways. A string such as "Source_X" or "Receiver_X" is
        /// matched by exact name against that module's cached table list, and the first matching
        /// key becomes the table number. An int uses the numeric ranges, so 7012 gives source table
        /// 12 and 6005 gives receiver table 5. An unknown string, an out-of-range number, or any
        /// other type of T ends in the exception at the bottom.
        /// </summary>
        private void GetCalModuleAndTableNumber<T>(T calArrayName, out CommonParentModule calModule, out int calTableNumber, out bool inScaledArray)
        {
            calTableNumber = 0;

            //Get Test stand CAL module based on the cal array name
            if (typeof(T) == typeof(string))
            {
                string calArrayStr = calArrayName as string;

                // Scaling is decided from the full prefixed name, before the prefix is stripped.
                inScaledArray = mScaledArrays.Contains(Convert.ToString(calArrayName));

                //Source Cals
                if (calArrayStr.StartsWith("Source_"))
                {
                    string arrayName = calArrayStr.Substring("Source_".Length);

                    var queryA1 = from p in SourceCalTableInformation
                                  where p.Value.Equals(arrayName)
                                  select p;
                    // With no name match, control falls out of this branch and the int test below,
                    // and reaches the "not found" exception.
                    if (queryA1.Count() != 0)
                    {
                        calTableNumber = queryA1.First().Key;
                        calModule = mSourceModule;
                        return;
                    }
                }
                //Receiver Cals
                else if (calArrayStr.StartsWith("Receiver_"))
                {
                    string arrayName = calArrayStr.Substring("Receiver_".Length);

                    var queryA1 = from p in ReceiverCalTableInformation
                                  where p.Value.Equals(arrayName)
                                  select p;

                    if (queryA1.Count() != 0)
                    {
                        calTableNumber = queryA1.First().Key;
                        calModule = mReceiverModule;
                        return;
                    }
                }
            }
            if (typeof(T) == typeof(int))
            {
                int tsCalArrayName = Convert.ToInt32(calArrayName);
                inScaledArray = false;

                // no *File in Source cal file naming convention
                if (tsCalArrayName >= TRxModuleInstrumentDriver.SourceCalFileNumberOffset_Min && tsCalArrayName <= TRxModuleInstrumentDriver.SourceCalFileNumberOffset_Max)
                {
                    calModule = mSourceModule;
                    calTableNumber = tsCalArrayName - TRxModuleInstrumentDriver.SourceCalFileNumberOffset_Min;
                    return;
                }
                if (tsCalArrayName >= TRxModuleInstrumentDriver.ReceiverCalFileNumberOffset_Min && tsCalArrayName <= TRxModuleInstrumentDriver.ReceiverCalFileNumberOffset_Max)
                {
                    calModule = mReceiverModule;
                    calTableNumber = tsCalArrayName - TRxModuleInstrumentDriver.ReceiverCalFileNumberOffset_Min;
                    return;
                }
            }

            throw new Exception("Array Name Not Found!");
        }

        #region IObt Members

       
        /// <summary>
        /// Returns every element of the table. Source_SRC_FREQUENCY_INDEX is read in two parts:
        /// with size 30, numCols is 10, elements 0–19 come back unscaled and elements 20–29 scaled,
        /// joined in order. Any other table is read in one call using the scaled flag from the
        /// lookup.
        /// </summary>
        public List<double> GetCalArray(string calArrayName)
        {
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            // The size from this call sets the read range, so the returned list always covers the
            // whole table.
            int size = TRxModuleFactoryUtility.GetCalFileSize(mCalModule, mCalTableNumber);

            double[] outputArray;
            if (calArrayName == "Source_SRC_FREQUENCY_INDEX")
            {
                int numCols = size / 3;
                double[] scaledPart;
                TRxModuleFactoryUtility.GetCalFileRangeValue(mCalModule, mCalTableNumber, 0, 2 * numCols, out outputArray, false);
                TRxModuleFactoryUtility.GetCalFileRangeValue(mCalModule, mCalTableNumber, 2 * numCols, size, out scaledPart, true);
                return outputArray.Concat(scaledPart).ToList<double>();
            }
            TRxModuleFactoryUtility.GetCalFileRangeValue(mCalModule, mCalTableNumber, 0, size, out outputArray, inScaledArray);

            return outputArray.ToList<double>();
        }

        public int GetCalArraySize<T>(T calArrayName)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            return TRxModuleFactoryUtility.GetCalFileSize(mCalModule, mCalTableNumber);
        }

        /// <summary>
        /// Reads elements start to start + length - 1 using one scaled flag for the whole range.
        /// For the frequency index the flag comes only from start: with 10 columns, start 20 gives
        /// 21 &gt;= 20 and reads scaled, while start 10 reads unscaled.
        /// </summary>
        public List<double> GetCalRow(string calArrayName, int start, int length)
        {
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            
            double[] outputArray;
            if (calArrayName == "Source_SRC_FREQUENCY_INDEX")
            {
                // GetCalArraySize resolves the name again and overwrites the shared module and
                // table fields; they receive the same values because the name is unchanged.
                int numCols = GetCalArraySize("Source_SRC_FREQUENCY_INDEX") / 3;
                if (start + 1 >= 2 * numCols)
                    inScaledArray = true;
                else
                    inScaledArray = false;
            }
            TRxModuleFactoryUtility.GetCalFileRangeValue(mCalModule, mCalTableNumber, start, start + length, out outputArray, inScaledArray);
            return outputArray.ToList<double>();
        }

        /// <summary>
        /// Splits a table into rows as long as the number of source frequencies, which is one third
        /// of the frequency-index size. With a frequency index of 30 and a table of 50, each row
        /// has 10 values and there are 5 rows. A frequency index shorter than 3 makes numSrcFreq
        /// zero, and the division below throws DivideByZeroException.
        /// </summary>
        public List<List<double>> GetTwoDimCalArray(string calArrayName)
        {
            List<List<double>> returnArray = new List<List<double>>();
            int numSrcFreq = this.GetCalArraySize("Source_SRC_FREQUENCY_INDEX") / 3;
            // Integer division drops any trailing elements that do not fill a whole row.
            int numOffset = this.GetCalArraySize(calArrayName) / numSrcFreq;
            for (int i = 0; i < numOffset; i = i + 1)
            {
                List<double> rowArray = new List<double>();
                rowArray = this.GetCalRow(calArrayName, i * numSrcFreq, numSrcFreq);
                returnArray.Add(rowArray);
            }
            return returnArray;
        }

        /// <summary>
        /// Reloads the table contents from its stored cal file through the utility, replacing what
        /// is in memory.
        /// </summary>
        public void RestoreCalArray(string calArrayName)
        {
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.ReadCalFile(mCalModule, mCalTableNumber);
        }

        /// <summary>
        /// Accepts either a prefixed name or a numeric file id, and writes the in-memory table out
        /// to its cal file.
        /// </summary>
        public void StoreCal<T>(T calArrayName)
        {
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.WriteCalFile(mCalModule, mCalTableNumber);
        }

        /// <summary>
        /// Reads one element at a flat index, applying the scaled flag from the lookup; a numeric
        /// id always reads unscaled.
        /// </summary>
        public double ReadCal<T>(T calArrayName, int index)
        {
            double retVal;
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.GetCalFileValue(mCalModule, mCalTableNumber, index, out retVal, inScaledArray);
            return retVal;
        }

        public void WriteCal<T>(T calArrayName, int index, double value)
        {
            bool inScaledArray;

            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.SetCalFileValue(mCalModule, mCalTableNumber, index, value, inScaledArray);
        }

        public void InitCalArray<T>(T calArrayName)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.ClearCalFile(mCalModule, mCalTableNumber);
        }

        /// <summary>
        /// Writes the rows back to back from element 0, advancing the offset by each row's length.
        /// For the frequency index with three rows of 10, the offsets are 0, 10 and 20; only the
        /// third row gives 20 + 1 &gt;= 20, so only it is written scaled.
        /// </summary>
        public void WriteCalArray(string calArrayName, List<List<double>> calArray)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            int succesiveOffset = 0;
            foreach (List<double> tempArray in calArray)
            {
                if (calArrayName == "Source_SRC_FREQUENCY_INDEX")
                {
                    if (succesiveOffset + 1 >= 2 * tempArray.Count)
                        inScaledArray = true;
                    else
                        inScaledArray = false;
                }
                TRxModuleFactoryUtility.SetCalFileRangeValue(mCalModule, mCalTableNumber, succesiveOffset, succesiveOffset + tempArray.Count, tempArray.ToArray(), inScaledArray);
                succesiveOffset += tempArray.Count;
            }
        }

        /// <summary>
        /// Writes the list from element 0 onward. The frequency index is forced unscaled here, even
        /// though its last third is scaled when read by GetCalArray.
        /// </summary>
        public void WriteCalArray(string calArrayName, List<double> calArray)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            if (calArrayName == "Source_SRC_FREQUENCY_INDEX")
                inScaledArray = false;

            TRxModuleFactoryUtility.SetCalFileRangeValue(mCalModule, mCalTableNumber, 0, calArray.Count, calArray.ToArray(), inScaledArray);
        }

        /// <summary>
        /// Clears the table first, then writes the list starting at element 0. The write overload
        /// resolves the name again on its own.
        /// </summary>
        public void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.ClearCalFile(mCalModule, mCalTableNumber);
            WriteCalArray(calArrayName, calArray);
        }

        public void InitAndWriteCalArray(string calArrayName, List<List<double>> calArray, double value)
        {
            bool inScaledArray;
            GetCalModuleAndTableNumber(calArrayName, out mCalModule, out mCalTableNumber, out inScaledArray);

            TRxModuleFactoryUtility.ClearCalFile(mCalModule, mCalTableNumber);
            WriteCalArray(calArrayName, calArray);
        }

        /// <summary>
        /// Re-initialises both modules' calibration models. The cached table-name maps above are
        /// kept as they are.
        /// </summary>
        public void RefreshCals()
        {
            mSourceModule.SourceCalibrationModel.InitializeCalModels();
            mReceiverModule.ReceiverCalibrationModel.InitializeCalModels();
        }

        public void SetCalArraySize(string calArrayName, int numberOfElements)
        {
            // not implemented for TCx stands
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keyed on the receiver dictionary alone, so both dictionaries are filled together on the
        /// first latch call and never rebuilt.
        /// </summary>
        private void InitializeLatches()
        {
            if (mReceiverLatchContainer == null)
            {
                TRxModuleFactoryUtility.GetLatches(mReceiverModule, ref mReceiverLatchContainer);
                TRxModuleFactoryUtility.GetLatches(mSourceModule, ref mSourceLatchContainer);
            }
        }

        /// <summary>
        /// Expects a name like "Receiver_X" or "Source_X"; the prefix and the single character
        /// after it are removed before lookup. An unknown bare name makes the dictionary indexer
        /// throw KeyNotFoundException, which is rethrown. An unknown prefix throws the module-name
        /// exception.
        /// </summary>
        private ITRxModuleLatchAccess GetLatch(string moduleLatchName)
        {
            //on-demand initialization
            InitializeLatches();

            try
            {
                string latchName;
                if (moduleLatchName.StartsWith("Receiver"))
                {

                    latchName = moduleLatchName.Substring("Receiver".Length + 1);
                    return mReceiverLatchContainer[new LatchDef(latchName)];
                }
                else if (moduleLatchName.StartsWith("Source"))
                {
                    latchName = moduleLatchName.Substring("Source".Length + 1);
                    return mSourceLatchContainer[new LatchDef(latchName)];
                }
                else
                    throw new Exception("Wrong latch module name!");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void LockLatch(string latchName)
        {
            GetLatch(latchName).Lock = true;
        }

        public bool LockLatchState(string latchName)
        {
            return GetLatch(latchName).Lock;
        }

        public double ReadLatch(string latchName)
        {
            return (double)GetLatch(latchName).Value;
        }

        /// <summary>
        /// "ALL", in any letter case, unlocks every latch in both modules and then writes 1 to the
        /// source module's ResetTransceiver; any other name unlocks only that latch.
        /// </summary>
        public void UnlockLatch(string latchName)
        {
            InitializeLatches();
            if (latchName.ToUpper().Equals("ALL"))
            {
                foreach (ITRxModuleLatchAccess chain in mReceiverLatchContainer.Values)
                    chain.Lock = false;

                foreach (ITRxModuleLatchAccess chain in mSourceLatchContainer.Values)
                    chain.Lock = false;
                mSourceModule.ResetTransceiver = 1;
            }
            else
                GetLatch(latchName).Lock = false;
        }

        /// <summary>
        /// The latch is unlocked for the write and locked again afterwards, so a value written here
        /// stays held. The double is cast to ulong, which drops any fraction, so 5.9 is written as
        /// 5.
        /// </summary>
        public void WriteLatch(string latchName, double value)
        {
            ITRxModuleLatchAccess latch = GetLatch(latchName);

            latch.Lock = false;

            latch.Set((ulong)value);
            latch.Lock = true;
        }

        /// <summary>
        /// Returns false for an unknown latch but throws for an unknown module prefix. Prefix
        /// stripping follows the same rule as GetLatch.
        /// </summary>
        public bool FindLatch(string latchName)
        {
            string latch = string.Empty;
            bool latchPresent = false;
            Dictionary<LatchDef, ITRxModuleLatchAccess> latchContainer;
            InitializeLatches();
            if (latchName.StartsWith("Receiver"))
            {
                latch = latchName.Substring("Receiver".Length + 1);
                latchContainer = mReceiverLatchContainer;
            }
            else if (latchName.StartsWith("Source"))
            {
                latch = latchName.Substring("Source".Length + 1);
                latchContainer = mSourceLatchContainer;
            }
            else
            {
                throw new Exception("Unrecognized latch module name!");
            }
            if (latchContainer.ContainsKey(new LatchDef(latch)))
                latchPresent = true;

            return latchPresent;
        }
        public void WriteLatch(string latchName, int value)
        {
            WriteLatch(latchName, (double)value);
        }

        public void WriteLatch(string latchName, string value)
        {
            // Parses with the invariant culture so that "1.5" reads the same on every machine
            // locale.
            WriteLatch(latchName, Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns the latch name if there is a latch locked.
        /// Else returns string.empty
        /// </summary>
        /// <returns></returns>
        public string AssertLockStatus()
        {
            InitializeLatches();
            // Receiver latches are checked first, so when both modules hold locked latches only a
            // receiver name is reported. The name is found by matching the first locked latch
            // object back to its key.
            var receiverQuery = from p in mReceiverLatchContainer.Values
                                where p.Lock == true
                                select p;

            if (receiverQuery.Any())
            {
                return "Receiver " + mReceiverLatchContainer.FirstOrDefault(x => x.Value == receiverQuery.FirstOrDefault()).Key.Name;
            }
            else
            {
                var sourceQuery = from p in mSourceLatchContainer.Values
                                  where p.Lock == true
                                  select p;
                if (sourceQuery.Any())
                    return "Source " + mSourceLatchContainer.FirstOrDefault(x => x.Value == sourceQuery.FirstOrDefault()).Key.Name;
            }


            return string.Empty;
        }
        #endregion

        #region IInstrument Members

        /// <summary>
        /// Should never be used.
        /// </summary>
        /// <remarks>
        /// TCX cals don't use this property, only the generic cal file writer.
        /// This object is only used for generic cal writer/reader.
        /// If combined cal is ever done for TCX this should return an IDirectIO object.
        /// </remarks>
        public Agilent.Etms.Drivers.Interfaces.IDirectIO InstrumentDirectIO
        {
            get { throw new NotImplementedException(); }
        }

        public void QueryDevice(string command, ref List<double> readBuf)
        {
            throw new NotImplementedException();
        }

        public void QueryDevice(string command, out double readBuf)
        {
            throw new NotImplementedException();
        }

        public void QueryDevice(string command, out int readBuf)
        {
            throw new NotImplementedException();
        }

        public string QueryDevice(string command)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always reports this fixed no-error reply and never queries the device.
        /// </summary>
        public string ReadDevice()
        {
            return "+0,No error";
        }

        public byte[] ReadDeviceBytes(int length)
        {
            throw new NotImplementedException();
        }

        public int TimeOut_ms
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Always reports completion at once; the timeout is not used.
        /// </summary>
        public bool OperationComplete(int Timeout_ms)
        {
            return true;
        }

        public bool OperationComplete()
        {
            return true;
        }

        /// <summary>
        /// Only the calibration-default command has an effect, reloading both cal models; every
        /// other command is ignored without error.
        /// </summary>
        public void WriteDevice(string command)
        {
            if (command == "CAL:DATA:DEF")
            {
                this.RefreshCals();
                return;
            }
        }

        public void WriteDeviceBytes(byte[] bytes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Name of the ABUS node read last; ReadAbus compares against it to tell when a new node is
        /// being read.
        /// </summary>
        string mAbusNode = "";
        #region SourceModule
        /// <summary>
        /// Sample counts below 1 are raised to 1. The first read of a different node replaces the
        /// caller's delay with 10 ms; repeat reads of the same node use the caller's delay. The
        /// value is truncated to int for Thread.Sleep, where -1 waits indefinitely and anything
        /// lower throws. The name uses the prefix plus underscore, and only the first value of the
        /// measurement is returned.
        /// </summary>
        public double ReadAbus(string moduleAbusName, int numSamples, double period, double delayMs)
        {
            if (numSamples < 1)
                numSamples = 1;
            //Delay to allow the LO to settle when a new Abus node is read
            int BaseDelay = 10;
            if (moduleAbusName != mAbusNode)
            {
                delayMs = BaseDelay;
                mAbusNode = moduleAbusName;
            }
            System.Threading.Thread.Sleep((int)delayMs);
            if (moduleAbusName.StartsWith("Receiver_"))
            {
                string latchName = moduleAbusName.Substring("Receiver_".Length);
                return mReceiverModule.MeasureABus(latchName, 800, numSamples, 0, 1)[0];
            }
            else if (moduleAbusName.StartsWith("Source_"))
            {
                string latchName = moduleAbusName.Substring("Source_".Length);
                return mSourceModule.MeasureABus(latchName, 800, numSamples, 0, 1)[0];
            }
            throw new Exception("Wrong latch module name!");
        }
        #endregion

        public void ClearErrorQueue()
        {
            throw new NotImplementedException();
        }

        public void ClearStatus()
        {
            throw new NotImplementedException();
        }

        public bool OptionPresent(string optionName)
        {
            return mTransceiver.Options.Contains(optionName);
        }


        /// <summary>
        /// Formats the transceiver's error query as "code,message".
        /// </summary>
        public string GetError()
        {
            int errorCode = 0;
            string message = "";
            mTransceiver.ErrorQuery(out errorCode, out message);
            return string.Format("{0},{1}", errorCode, message);
        }

        public int GetErrorNumber()
        {
            int errorCode = 0;
            string message = "";
            mTransceiver.ErrorQuery(out errorCode, out message);
            return errorCode;
        }

        public string GetErrorText()
        {
            int errorCode = 0;
            string message = "";
            mTransceiver.ErrorQuery(out errorCode, out message);
            return message;
        }

        public string ReadCardHeader(int bus, int card, int sub)
        {
            throw new NotImplementedException();
        }

        public void WriteCardHeader(int bus, int card, int sub, string header)
        {
            throw new NotImplementedException();
        }

        public string FWRev
        {
            get
            {
                return mTransceiver.FirmwareRevision;
            }
        }

        public string ModelNumber
        {
            get
            {
                return mTransceiver.ModelNumber;
            }
        }

        /// <summary>
        /// Reset is followed by Apply so that the reset settings are committed to the hardware.
        /// </summary>
        public void Reset()
        {
            mTransceiver.Reset();
            mTransceiver.Apply();
        }

        public string SerialNumber
        {
            get
            {
                return mTransceiver.SerialNumber;
            }
        }

        #endregion

        #region IDisposable Members

        private bool _isDisposed = false;
        public void Dispose()
        {
            if (_isDisposed)
            {
                mSourceModule = null;
                mReceiverModule = null;
                mCalModule = null;

                mTransceiver = null;
                if (mSourceCalTableInformation != null)
                    mSourceCalTableInformation.Clear();
                mSourceCalTableInformation = null;
                if (mReceiverCalTableInformation != null)
                    mReceiverCalTableInformation.Clear();
                mReceiverCalTableInformation = null;
                if (mSourceLatchContainer != null)
                    mSourceLatchContainer.Clear();
                mSourceLatchContainer = null;
                if (mReceiverLatchContainer != null)
                    mReceiverLatchContainer.Clear();
                mReceiverLatchContainer = null;
                if (mScaledArrays != null)
                    mScaledArrays.Clear();
                mScaledArrays = null;

                _isDisposed = true;
            }
        }
        #endregion

        public void RestoreCalArray<T>(T calArrayName)
        {
            throw new NotImplementedException();
        }
    }
}
