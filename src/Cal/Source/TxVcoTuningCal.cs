/*
 * Holds, measures and edits the modulator's VCO switch-value tables for its two synthesisers. Each
 * table is a dictionary from frequency to integer switch value: table 1 is the reference VCO
 * (HMC830) and table 2 is the PLL VCO (HMC833). GenerateTables mirrors both dictionaries into a
 * two-table DataSet. The Update methods write table edits back by row position, so rows and
 * dictionary entries must keep the same order. Align measures both VCOs over fixed frequency
 * grids, setting the base-class delegates before each AlignVCO call, and then hands both
 * dictionaries to Align4DataProcess. It always restores the modulator's tuning flag and LO state
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// The TxVcoTuningCal class is used to hold, calculate and apply the VCO
    /// tuning for the Tx Module: the switch values of the modulator's reference VCO
    /// (first LO, HMC830) and of its PLL VCO (second LO, HMC833).
    /// </summary>
    [Serializable]
    public class TxVcoTuningCal : VcoTuning
    {
        #region Initialization of Data Members

        /// <summary>
        /// Constructor for the class, used for alignments
        /// </summary>
        internal TxVcoTuningCal() : base() { }

        /// <summary>
        /// Method used to properly set the class-level properties
        /// </summary>
        protected override void InitializeProperties()
        {
            Name = "TxVcoTuning";
            ID = (int)CalIDs_Source.TxVcoTuningCal;
            Version = 1;
            TimeStamp = DateTime.Now;
            // Temperature starts at zero and is set to the source temperature only after a
            // finished, non-validation alignment.
            DataSize = 0;
            Temperature = 0;
        }

        /// <summary>
        /// Method used to properly set the alignment options class
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new TxVcoTuningAlignmentOptions();
        }

        /// <summary>
        /// Method used to initialize data members that should not be serialized
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            // m_dataSet holds the two-table view built by GenerateTables; Align also clears it at
            // the end of a run.
            m_dataSet = null;
        }

        /// <summary>
        /// Method used to intialize data members that are not serialized in
        /// earlier versions of the class.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            // Objects stored before these fields existed come back with null dictionaries and zero
            // limits, and each gap is filled with defaults here. A zero limit counts as unset, so
            // a stored limit of exactly 0 would also be replaced.
            if (m_vcoRefSwitchDictionary == null) ResetRefValue2Default();
            if (m_vcoPllSwitchDictionary == null) ResetPLLValues2Default();
            if (m_vcoPllFreqMinDye == 0) m_vcoPllFreqMinDye = VCOPLL_DEFAULT_FREQ_MIN;
            if (m_vcoPllFreqMaxDye == 0) m_vcoPllFreqMaxDye = VCOPLL_DEFAULT_FREQ_MAX;
            if (m_vcoRefFreqMinDye == 0) m_vcoRefFreqMinDye = VCOREF_DEFAULT_FREQ_MIN;
            if (m_vcoRefFreqMaxDye == 0) m_vcoRefFreqMaxDye = VCOREF_DEFAULT_FREQ_MAX;
        }

        /// <summary>
        /// Static deserialization method that also calls the OnDeserialized
        /// method to initialize the rest of the object
        /// </summary>
        internal static TxVcoTuningCal Deserialize(byte[] data)
        {
            MemoryStream aStream = new MemoryStream(data);
            TxVcoTuningCal cal = BaseCal.ObjectFormatter.Deserialize(aStream) as TxVcoTuningCal;
            // OnDeserialized is called before returning so the caller gets a fully initialized
            // object.
            cal.OnDeserialized();
            return cal;
        }

        #endregion

        #region Override of Base Functions

        /// <summary>
        /// Table 1 holds the reference VCO switch values, table 2 the PLL VCO switch values.
        /// </summary>
        private Dictionary<double, int> TableDictionary(int tableNumber)
        {
            // Any table number other than 1 or 2 yields null; the Update methods treat that as
            // failure.
            return (tableNumber == 1) ? m_vcoRefSwitchDictionary : (tableNumber == 2) ? m_vcoPllSwitchDictionary : null;
        }

        protected override bool ResetTables()
        {
            // The non-short-circuit & makes both tables reset even if the first fails; the result
            // is true only when both succeed.
            return ResetTable(1) & ResetTable(2);
        }

        /// <summary>
        /// reset the tables to default. clear the table first.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            if (tableNumber != 1 && tableNumber != 2) return false;
            // Table numbers are 1-based, while DataContent.Tables is 0-based in the order
            // GenerateTables adds them (VcoRef, then VcoPll).
            DataTable table = DataContent.Tables[tableNumber - 1];
            table.Rows.Clear();
            if (tableNumber == 1)
            {
                m_vcoRefSwitchDictionary = null;
                ResetRefValue2Default();
            }
            else
            {
                m_vcoPllSwitchDictionary = null;
                ResetPLLValues2Default();
                // The PLL table also has cached switch points, which are cleared together with its
                // values.
                m_vcoPllSwitchPoints = null;
            }
            // Rows are rebuilt from the fresh default dictionary so the table and the dictionary
            // agree again.
            GenerateRows(table, TableDictionary(tableNumber));
            return true;
        }

        protected override void GenerateTables()
        {
            m_dataSet = new DataSet();
            string[] names = { "VcoRef", "VcoPll" };
            for (int i = 0; i < names.Length; i++)
            {
                DataTable table = m_dataSet.Tables.Add(names[i]);
                // TableNumber stores the same 1-based number that TableDictionary expects. Switch
                // values sit in a double column although the dictionary holds ints.
                table.ExtendedProperties.Add("TableNumber", i + 1);
                table.Columns.Add("Frequency", typeof(double));
                table.Columns.Add("SwitchValues", typeof(double));
                GenerateRows(table, TableDictionary(i + 1));
            }
        }

        private void GenerateRows(DataTable table, Dictionary<double, int> dictionary)
        {
            // Rows follow the dictionary's enumeration order, and the Update methods map a row
            // index back to its key with ElementAt, so that order must not change between
            // generating and editing.
            foreach (KeyValuePair<double, int> item in dictionary)
            {
                table.Rows.Add(new object[] { item.Key, item.Value });
            }
        }

        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            Dictionary<double, int> dictionary = TableDictionary(tableNumber);
            // A negative rowNumber passes this check, but ElementAt then throws
            // ArgumentOutOfRangeException.
            if (dictionary == null || rowNumber >= dictionary.Count) return false;
            // Frequencies are the dictionary keys, so a column-0 edit reports success but changes
            // nothing.
            if (ColumnNumber == 0) return true;     // the frequencies are not edited; only the switch values are
            if (ColumnNumber != 1) return false;
            // The (int) cast truncates toward zero, e.g. 3.7 becomes 3.
            dictionary[dictionary.ElementAt(rowNumber).Key] = (int)value;
            return true;
        }

        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            Dictionary<double, int> dictionary = TableDictionary(tableNumber);
            if (dictionary == null || rowNumber >= dictionary.Count || values.Length != 2) return false;
            // values[0] (the frequency) is ignored. Convert.ToInt32 rounds to the nearest even
            // integer, e.g. 2.5 gives 2 and 3.5 gives 4, unlike the truncating cast in the
            // single-value path.
            dictionary[dictionary.ElementAt(rowNumber).Key] = Convert.ToInt32(values[1]);
            return true;
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            Dictionary<double, int> dictionary = TableDictionary(tableNumber);
            // Exactly one value per row is required.
            if (dictionary == null || values.Length != dictionary.Count) return false;
            if (ColumnNumber == 0) return true;
            if (ColumnNumber != 1) return false;
            // Keys are copied to an array first because assigning through the dictionary while
            // enumerating Keys would invalidate the enumerator.
            double[] keys = dictionary.Keys.ToArray();
            for (int i = 0; i < keys.Length; i++)
            {
                // values[i] goes to the i-th key in enumeration order, truncated as in the
                // single-value path.
                dictionary[keys[i]] = (int)values[i];
            }
            return true;
        }
        #endregion

        #region Align
        /// <summary>
        /// Tx Vco Tuning alignment: the reference VCO and the PLL VCO of the modulator.
        /// </summary>
        [AlignmentMethod("Vco Tuning Alignment", (uint)AlignSequenceOrder.TxVcoTuning)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            TxVcoTuningAlignmentOptions opts = options as TxVcoTuningAlignmentOptions;
            // Options of any other type fall back to default-constructed options.
            if (opts == null) opts = new TxVcoTuningAlignmentOptions();
            Dictionary<double, int> refDictionary = null;
            Dictionary<double, int> pllDictionary = null;
            TextWriter alignmentResultStreamWriter = null;

            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Preparing Tx VCO tuning alignment frequency points and configuring the hardware.");
            // These casts run before the try block, so a wrong resource type throws out of Align
            // without the cleanup in finally.
            ReceiverModule receiver = (ReceiverModule)resources[(int)Adapter4RxTxModule.ReceiverModuleIndex];
            SourceModule source = (SourceModule)resources[(int)Adapter4RxTxModule.SourceModuleIndex];
            ModulatorSubModule modulator = source.Modulator;
            // The current UseVcoTuning value is saved here and restored in finally, whatever the
            // outcome.
            bool useVcoTuning = modulator.UseVcoTuning;

            try
            {
                // Both synthesisers must be locked before tuning starts; otherwise the exception
                // is caught below and the status becomes Error.
                if (modulator.VCOCntrl.Vco1.UnLocked || modulator.VCOCntrl.Vco2.UnLocked)
                {
                    throw new HardwareInitializationException("Modulator PLL unlocked!");
                }

                bool validate = opts.Validate;
                // Validation passes the stored dictionaries in; in alignment mode they start null
                // and are handed to AlignVCO by ref.
                if (validate)
                {
                    refDictionary = m_vcoRefSwitchDictionary;
                    pllDictionary = m_vcoPllSwitchDictionary;
                }

                if (opts.Log)
                {
                    AlignmentDataSaverDirectoryCreator directoryCreator = new AlignmentDataSaverDirectoryCreator(source.TransceiverModule,
                        true, "VCOTuning", string.Empty, true, source.Temperature);
                    GetFileNameWithLocalPath fileName = new GetFileNameWithLocalPath() { DirectoryCreator = directoryCreator, SufixName = "csv" };
                    // The file name and the fourth header column differ between validation (lock
                    // status) and alignment (remark).
                    alignmentResultStreamWriter = new StreamWriter(fileName.FileName(validate ? "TxVcoTuningValidationResult" : "TxVcoTuningAlignmentResult"));
                    alignmentResultStreamWriter.WriteLine(validate ? "VCO Type,Frequency,VCO Control Value,Lock Status (Pass/Fail)" : "VCO Type,Frequency,VCO Control Value,Remark");
                }

                // The grids always use the default limits, not the stored m_…Dye limits.
                List<double> refFrequencies = FrequencyList(VCOREF_DEFAULT_FREQ_MIN, VCOREF_DEFAULT_FREQ_MAX, VCOREF_DEFAULT_FREQ_STEP);
                List<double> pllFrequencies = FrequencyList(VCOPLL_DEFAULT_FREQ_MIN, VCOPLL_DEFAULT_FREQ_MAX, VCOPLL_DEFAULT_FREQ_STEP);

                double totalcomplete = 0;
                exec.ReportProgress(0);
                // Points share 99% of the progress, e.g. 100 + 98 points gives 0.5 each; the last
                // 1% comes from ReportProgress(100) in finally.
                double percentageCompletePerPoint = 99.0 / (refFrequencies.Count + pllFrequencies.Count);

                // Tuning is off during the measurement; finally restores the saved setting.
                modulator.UseVcoTuning = false;
                VCOInitMethod = modulator.InitLo;

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Align Tx's reference VCO. The model number is HMC830");
                VCOCalDataReadMethod = modulator.ReadVCO1CalData;
                // The lambda ignores its second argument and checks the unlock bit of the VCO
                // being aligned. Because these delegates are reassigned per VCO, each AlignVCO
                // call must follow its own assignments.
                VCOLockStatusMethod = (s, r) => TxVCOLockStatusRead(s, RfEventBF.Hmc830Unlock);
                AlignVCO(ref refDictionary, source, receiver, (AbstractHMC83X)modulator.VCOCntrl.Vco1, modulator.Reg.RfHmc830, refFrequencies, 1, exec,
                    ref totalcomplete, ref percentageCompletePerPoint, validate, opts.Log, alignmentResultStreamWriter, "TxRefVCO");

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Align Tx's PLL VCO. The model number is HMC833");
                VCOCalDataReadMethod = modulator.ReadVCO2CalData;
                VCOLockStatusMethod = (s, r) => TxVCOLockStatusRead(s, RfEventBF.Hmc833Unlock);
                AlignVCO(ref pllDictionary, source, receiver, (AbstractHMC83X)modulator.VCOCntrl.Vco2, modulator.Reg.RfHmc833, pllFrequencies, 1, exec,
                    ref totalcomplete, ref percentageCompletePerPoint, validate, opts.Log, alignmentResultStreamWriter, "TxPllVCO");

                // Align4DataProcess receives FindSwitchPoints to derive the PLL switch
                // frequencies.
                VCOSwitchPointsFindingMethod = FindSwitchPoints;
                Align4DataProcess(exec, eventArgs, opts.Plot, validate, pllDictionary, refDictionary);

                // A cancelled run or a validation leaves the stored temperature unchanged.
                if (!exec.CancellationPending && !validate)
                {
                    Temperature = source.Temperature;
                }
                m_dataSet = null;
            }
            catch (Exception e)
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, String.Format("Alignment error! errormessage is {0}", e.Message));
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                if (alignmentResultStreamWriter != null) alignmentResultStreamWriter.Close();
                modulator.UseVcoTuning = useVcoTuning;
                // Retune the LOs to the frequency they had before the alignment.
                modulator.VCOCntrl.OutputFreq = modulator.VCOCntrl.OutputFreq;
                // After the output frequency is reassigned to itself, ApplyLo(true) applies the
                // retuned LO settings.
                modulator.ApplyLo(true);
                exec.ReportProgress(100);
            }
        }

        private static List<double> FrequencyList(double minimum, double maximum, double step)
        {
            List<double> frequencies = new List<double>();
            // Repeated addition can drift past the maximum, e.g. 0, 0.3 and step 0.1 gives 0, 0.1
            // and 0.2 only, because three additions exceed 0.3 slightly. step must be positive for
            // the loop to end.
            for (double freq = minimum; freq <= maximum; freq += step)
            {
                frequencies.Add(freq);
            }
            return frequencies;
        }

        /// <summary>
        /// The switch points of the PLL VCO: the frequencies at which its switch value changes.
        /// </summary>
        private static double[] FindSwitchPoints(Dictionary<double, int> vcoSwitchValues)
        {
            List<double> switchPoints = new List<double>();
            int? previous = null;
            // Entries are visited in ascending frequency, and each key whose value differs from
            // the previous entry's is recorded. For example, {1:5, 2:5, 3:4, 4:4, 5:6} gives [3,
            // 5], and an empty or single-entry dictionary gives an empty array.
            foreach (KeyValuePair<double, int> item in vcoSwitchValues.OrderBy(k => k.Key))
            {
                if (previous.HasValue && item.Value != previous.Value)
                {
                    switchPoints.Add(item.Key);
                }
                previous = item.Value;
            }
            return switchPoints.ToArray();
        }

        private static bool TxVCOLockStatusRead(SourceModule source, RfEventBF unlockBit)
        {
            // Registers are refreshed from hardware and then a short busy-wait runs before the
            // status field is read.
            source.Modulator.Reg.UpdatePlugInRegistersFromHw();
            HiPerfTimer.BusyWait(0.01);
            // A zero unlock bit means locked, so true is returned.
            return source.Modulator.Reg.RfStatus.Field(unlockBit).Read() == 0;
        }

        /// <summary>
        /// Contains specific options that are used for Tx VCO Tuning Calibration only
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class TxVcoTuningAlignmentOptions : AlignmentOptionsBase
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
