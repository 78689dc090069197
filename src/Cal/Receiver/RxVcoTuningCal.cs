/*
 * Holds the receiver down-converter's second-LO VCO/PLL switch-point table and runs the alignment
 * that measures or validates it. The switch points live in a dictionary keyed by frequency;
 * InitializeOptionalFields fills it with defaults at 1 MHz spacing when it is absent.
 * GenerateTables copies the dictionary into a one-table DataSet for display, and the
 * Update*FromTables overrides write table edits back to the dictionary by row position. Align
 * builds a frequency list from the hardware ranges, plugs in the Rx-specific init, cal-read and
 * lock-check delegates, and hands the work to AlignVCO and Align4DataProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;
using Agilent.ModularInstruments.Core.Utility;
using ArrayNameSpace = Agilent.MimeVia.ModuleDriver.Common.Array;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// The RxVcoTuningCal class is used to hold, calculate and apply the VCO
    /// tuning for the Rx Module.  The Alignment data for this cal is taken at one
    /// behavior mode.
    /// </summary>
    [Serializable]
    public class RxVcoTuningCal : VcoTuning
    {
        #region Initialization of Data Members

        /// <summary>
        /// Constructor for the class, used for alignments
        /// </summary>
        internal RxVcoTuningCal() : base() { }

        /// <summary>
        /// Method used to properly set the class-level properties
        /// </summary>
        protected override void InitializeProperties()
        {
            // Name, ID and Version identify this cal. DataSize and Temperature start at zero, and
            // Align later overwrites Temperature.
            Name = "RxVcoTuning";
            ID = 1;
            Version = 1;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }

        /// <summary>
        /// Method used to properly set the alignment options class
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            // Align receives this options type and falls back to a fresh instance when the cast
            // fails.
            AlignOptions = new RxVcoTuningAlignmentOptions();
        }

        /// <summary>
        /// Method used to initialize data members that should not be serialized
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            // The DataSet is not serialized; GenerateTables rebuilds it from the dictionary.
            m_dataSet = null;
        }

        /// <summary>
        /// Method used to intialize data members that are not serialized in
        /// earlier versions of the class.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            // A null dictionary means the object has none yet. Both dictionaries get one entry per
            // default switch value, keyed upward from the range minimum.
            if (m_vcoRefSwitchDictionary == null)
            {
                // Create and populate the dictionary for the Vco reference switch
                m_vcoRefSwitchDictionary = new Dictionary<double, int>();
                for (int i = 0; i < m_vcoRefSwitchValues.Length; i++)
                {
                    // Keys step by 1e6 from the minimum, so index 3 maps to
                    // VCOREF_DEFAULT_FREQ_MIN + 3 MHz. Distinct indexes give distinct keys, so Add
                    // cannot hit a duplicate.
                    m_vcoRefSwitchDictionary.Add(VCOREF_DEFAULT_FREQ_MIN + (1e6 * i),
                                               m_vcoRefSwitchValues[i]);
                }
            }
            if (m_vcoPllSwitchDictionary == null)
            {
                // Create and populate the dictionary for the vcoPll2ndLo switch
                m_vcoPllSwitchDictionary = new Dictionary<double, int>();
                for (int i = 0; i < m_vcoPllSwitchValues.Length; i++)
                {
                    m_vcoPllSwitchDictionary.Add(VCOPLL_DEFAULT_FREQ_MIN + (1e6 * i),
                                               m_vcoPllSwitchValues[i]);
                }
            }
            // Zero is treated as unset. The minimums fall back to the default constants and the
            // maximums to 3e9 (3 GHz).
            if (m_vcoPllFreqMinDye == 0) m_vcoPllFreqMinDye = VCOPLL_DEFAULT_FREQ_MIN;       
            if (m_vcoPllFreqMaxDye == 0) m_vcoPllFreqMaxDye = 3e9;
            if (m_vcoRefFreqMinDye == 0) m_vcoRefFreqMinDye = VCOREF_DEFAULT_FREQ_MIN;
            if (m_vcoRefFreqMaxDye == 0) m_vcoRefFreqMaxDye = 3e9;
        }

        /// <summary>
        /// Static deserialization method that also calls the OnDeserialized
        /// method to initialize the rest of the object
        /// </summary>
        /// <param name="data">
        /// A byte array containing the serialized class data
        /// </param>
        internal static RxVcoTuningCal Deserialize(byte[] data)
        {
            // The bytes are read back through the shared BaseCal formatter. OnDeserialized must
            // then run, because non-serialized members are not restored by the formatter.
            System.IO.MemoryStream aStream = new System.IO.MemoryStream(data);
            RxVcoTuningCal cal = Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common.BaseCal.ObjectFormatter.Deserialize(aStream) as RxVcoTuningCal;
            cal.OnDeserialized();
            return cal;
        }

        #endregion

        #region Override of Base Functions

        /// <summary>
        /// Table numbers are 1-based, so ResetTable is called with i + 1 for the table at index i.
        /// </summary>
        protected override bool ResetTables()
        {
            //generate a table for each columns
            if (m_dataSet.Tables != null)
            {
                for (int i = 0; i < m_dataSet.Tables.Count; i++ )
                {
                    ResetTable(i + 1);
                }
            }
            else
            {
                
                return false;
            }
            return false;
        }

        /// <summary>
        /// reset the tables to default. clear the table first.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {

            // Converts the 1-based table number to a DataSet index, so table 1 maps to Tables[0]
            // ("VcoPll").
            int i = tableNumber - 1;
            //generate a table for each columns
            if (m_dataSet.Tables != null && m_dataSet.Tables[i] != null)
            {

                m_dataSet.Tables[i].Rows.Clear();

                // Rows are cleared first and regenerated after the PLL values are reset, so the
                // table is read from the dictionary in its reset state.
                ResetPLLValues2Default();
                
                GenerateRows(m_dataSet.Tables[i]);
                
                
            }
            else
            {
                
                return false;
            }
            return false;
        }

        protected override void GenerateTables()
        {

            // A new DataSet is created on each call, so earlier tables and edits are discarded.
            m_dataSet = new DataSet();
            m_dataSet.Tables.Clear();

            #region VCO/PLL
            // Only one table exists. Its "TableNumber" tag of 1 is what UpdateSingleRowFromTables
            // matches against.
            DataTable vcoPllTable = m_dataSet.Tables.Add("VcoPll");

            //set a tag to it
            vcoPllTable.ExtendedProperties.Add("TableNumber", 1);

            // Both columns are double, although the switch values are stored as int in the
            // dictionary.
            vcoPllTable.Columns.Add("Frequency", typeof(double));
            vcoPllTable.Columns.Add("SwitchValues", typeof(double));

            GenerateRows(vcoPllTable);
            #endregion

        }

        /// <summary>
        /// Writes one row per dictionary entry in enumeration order. Row i is the dictionary's i-th
        /// element, which the update methods rely on when they call ElementAt(rowNumber).
        /// </summary>
        private void GenerateRows(DataTable vcoPllTable)
        {
            for (int i = 0; i < m_vcoPllSwitchDictionary.Count; i++)
            {
                vcoPllTable.Rows.Add((new object[]
                    {
                        m_vcoPllSwitchDictionary.Keys.ElementAt(i),
                        m_vcoPllSwitchDictionary.ElementAt(i).Value,
                    }));
            }
        }

        /// <summary>
        /// Only table 1 is accepted, and the row bound is checked against the default switch-value
        /// count rather than the dictionary count.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            if (tableNumber == 1 && ColumnNumber == 0 && rowNumber < m_vcoPllSwitchValues.Length)
          
            {
                // The Frequency should not be changed directly; only the PLL switch points are editable.
                return true;
            }
            else if (tableNumber == 1 && ColumnNumber == 1 && rowNumber < m_vcoPllSwitchValues.Length)
            {
                // The row index is mapped back to its frequency key by position, and the new value
                // is truncated to int, so 5.9 is stored as 5.
                double key = (m_vcoPllSwitchDictionary.ElementAt(rowNumber)).Key;
                m_vcoPllSwitchDictionary[key] = (int)value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the table whose tag equals tableNumber. Only table 1 has a backing dictionary, so
        /// any other number returns false.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool result = false;            
                    
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)(table.ExtendedProperties["TableNumber"]))
                {

                    //GetDictionaryOfTheTable
                    Dictionary<double, int> dataDictionary = null;
                    if (tableNumber == 1) dataDictionary = m_vcoPllSwitchDictionary;

                    // Needs an in-range row and exactly two values. Only values[1], the switch
                    // value, is written; the frequency in values[0] is ignored.
                    if (dataDictionary != null && rowNumber < table.Rows.Count && values.Length == 2)
                    {
                        double key = (dataDictionary.ElementAt(rowNumber)).Key;
                        dataDictionary[key] = (int)values[1];
                        result = true;
                    }
                }
            }
                  
            return result;
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {

            // A whole-column write must supply exactly one value per default switch point. Column
            // 0 is accepted without any change.
            if (tableNumber == 1 && ColumnNumber == 0 && values.Length == m_vcoPllSwitchValues.Length)
            {
                return true;
            }
            else if (tableNumber == 1 && ColumnNumber == 1 && values.Length == m_vcoPllSwitchValues.Length)
            {
                // values[i] goes to the i-th dictionary entry in enumeration order, truncated to
                // int.
                for (int i = 0; i < m_vcoPllSwitchDictionary.Count; i++)
                {
                    double key = (m_vcoPllSwitchDictionary.ElementAt(i)).Key;
                    m_vcoPllSwitchDictionary[key] = (int)values[i];                    
                }
                return true;
            }

            return false;
        }
        #endregion
       
               
        #region Align
        /// <summary>
        /// Rx Vco Tuning alignment for each Rx mode.
        /// </summary>
        [AlignmentMethod("Vco Tuning Alignment", 2)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // resources[0] must be the ReceiverModule and resources[1] the SourceModule, matching
            // the casts below.
            RxVcoTuningAlignmentOptions opts = options as RxVcoTuningAlignmentOptions;
            if (opts == null) opts = new RxVcoTuningAlignmentOptions();
            Dictionary<double, int> dataDictionary = null;
            List<double> frequencyList = new List<double>();
            TextWriter alignmentResultStreamWriter = null;

            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Preparing Rx VCO tuning alignment frequency points and configuring the hardware.");
            ReceiverModule receiver = (ReceiverModule)resources[0];
            SourceModule source = (SourceModule)resources[1];

            DownConverterSubModule downConverter = receiver.DownConverter;
            AbstractHMC83X vco2 = (AbstractHMC83X)downConverter.VCOCntrl.Vco2;

            try
            {

                // Both down-converter PLLs must be locked before tuning starts. Otherwise the
                // exception is caught below and the status becomes Error.
                if (receiver.DownConverter.VCOCntrl.Vco1.UnLocked || receiver.DownConverter.VCOCntrl.Vco2.UnLocked)
                {
                    throw new HardwareInitializationException("DownConverter PLL unlocked!");
                }

                bool validate = opts.Validate;
                if (validate)
                {
                    // In validation the existing dictionary is passed to AlignVCO to be checked.
                    // Otherwise it stays null and is passed by ref for AlignVCO to fill.
                    dataDictionary = m_vcoPllSwitchDictionary;
                }

                // Logging writes a CSV under a "VCOTuning" directory. The file name and last
                // column differ between validation (lock pass/fail) and alignment (remark).
                if (opts.Log) //Setup log
                {
                    AlignmentDataSaverDirectoryCreator directoryCreator = new AlignmentDataSaverDirectoryCreator(receiver.TransceiverModule, 
                        false, "VCOTuning", string.Empty, true, receiver.Temperature);

                    GetFileNameWithLocalPath fileName = new GetFileNameWithLocalPath() { DirectoryCreator = directoryCreator , SufixName = "csv" };

                    if (opts.Validate)
                    {
                        alignmentResultStreamWriter = new StreamWriter(fileName.FileName("RxVcoTuningValidationResult"));
                        alignmentResultStreamWriter.WriteLine("VCO Type,Frequency,VCO Control Value,Lock Status (Pass/Fail)");
                    }
                    else
                    {
                        alignmentResultStreamWriter = new StreamWriter(fileName.FileName("RxVcoTuningAlignmentResult"));
                        alignmentResultStreamWriter.WriteLine("VCO Type,Frequency,VCO Control Value,Remark");
                    }
                }


                //configure the hardware and generate the vco frequency points for each Rx VCO
                foreach (FrequencyRange4VcoTuning VcoPllFrequencyRange in downConverter.HWDownConverter.RxVcoPllFrequencyRanges)
                {
                    // Each range contributes points from min to max inclusive. For example, min
                    // 2e9, max 2.002e9 and step 1e6 give 2e9, 2.001e9 and 2.002e9.
                    double freq = VcoPllFrequencyRange.FrequencyMin;
                    while (freq <= VcoPllFrequencyRange.FrequencyMax)
                    {
                        frequencyList.Add(freq);
                        freq += VcoPllFrequencyRange.FrequencyStep;
                    }
                }

                double totalcomplete = 0;
                exec.ReportProgress((int)(totalcomplete + 0.5));

                int totalcount = frequencyList.Count;
                // 99 percent is shared across the points and the final 1 percent is reported at
                // the end. With 198 points, each point is worth 0.5 percent.
                double percentageCompletePerPoint = ((99 - totalcomplete) / totalcount);

                #region Rx Vco tuning
                // Correction is switched off before AlignVCO drives the VCO, so the stored tuning
                // is not applied during the measurement.
                receiver.UseVcoTuningCorrection = false;

                // Align downConverter 2nd LO's VCO, switch points and PLL calibration data
                
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Align Rx's 2nd LO. The model number is HMC830");
                // These delegates are the hardware hooks AlignVCO calls to initialize the LO, read
                // VCO cal data and check lock. Lock is checked by RxVCOLockStatusRead.
                VCOInitMethod = downConverter.InitLo;
                VCOCalDataReadMethod = downConverter.ReadVCOCalData;
                VCOLockStatusMethod = RxVCOLockStatusRead;

                // Aligns the second-LO VCO through the LO2 plug-in register set as table 1. It
                // advances totalcomplete by ref and writes CSV rows tagged "Rx2ndVCO".
                AlignVCO(ref dataDictionary, source, receiver, vco2, receiver.DownConverter.Reg.GetRegForPlugIn(WbdcRegisters.PlugInTypes.LO2), frequencyList, 1, exec,
                    ref totalcomplete, ref percentageCompletePerPoint, validate, opts.Log, alignmentResultStreamWriter, "Rx2ndVCO");       

                downConverter.RfCenterFrequency += 1;

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Finish alignment for HMC830 .");


                VCOSwitchPointsFindingMethod = null;

                // Processes the collected data, with optional plotting. The dictionary is null
                // here unless validation assigned it.
                Align4DataProcess(exec, eventArgs, opts.Plot, validate, dataDictionary, null);



                // The temperature is recorded only for a completed, non-validation run, so a
                // cancelled run or a validation leaves it unchanged.
                if (!exec.CancellationPending && !validate)
                {
                    Temperature = receiver.Temperature; 
                }
                exec.ReportProgress(100);
                // Drops the DataSet built before alignment so it no longer reflects the old switch
                // values.
                m_dataSet = null;
                #endregion
                
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown. The message is posted and the caller sees the
                // failure only through eventArgs.Status.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, String.Format("Alignment error! errormessage is {0}", e.Message));
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                // The log file is closed whether alignment succeeds or throws.
                if (alignmentResultStreamWriter != null) alignmentResultStreamWriter.Close();
            }
        }

        /// <summary>
        /// Reports whether the second-LO PLL is locked.
        /// </summary>
        private bool RxVCOLockStatusRead(SourceModule source, ReceiverModule receiver)
        {
            bool success = false;

            // Writing 1 to SlugRegRead and then waiting briefly comes before the down-converter
            // status register is read.
            receiver.Digitizer.Reg.Command2.Field(Command2BF.SlugRegRead).Write(1);
            HiPerfTimer.BusyWait(0.01);
            // A 0 in the 2nd-LO unlock bit means the PLL is locked, so the method returns true.
            if (receiver.DownConverter.Reg.RfStatus.Field(RfStatusBF._2LoPllUnlock).Read() == 0)
                success = true;
            else
                success = false;

            return success;
        }

        /// <summary>
        /// Contains specific options that are used for WbdcRx VCO Tuning Calibration only
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RxVcoTuningAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// Plot
            /// </summary>
            public bool Plot { get; set; }
            /// <summary>
            /// Log
            /// </summary>
            public bool Log { get; set; }
        }
        #endregion
    }
}
