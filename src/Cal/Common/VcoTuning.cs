/*
 * Holds per-frequency VCO switch values for a PLL VCO and a REF VCO as a serializable calibration,
 * and answers lookups from them. The constructor installs throwing placeholder delegates and
 * zero-filled default tables; derived classes must assign the init, cal-data-read and lock-status
 * delegates before calling AlignVCO. AlignVCO steps a VCO through a frequency list, checking lock
 * at each step, and either records the read-back switch value or checks the stored one.
 * Align4DataProcess then adopts the recorded dictionaries, their min/max frequencies and the
 * switch points. QueryVcoPll and QueryVcoRef clamp a frequency to those bounds and return the
 * value of the first key at or above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Agilent.ModularInstruments.Core.StateVariable;
using Agilent.MimeVia.ModuleDriver.Interfaces;
using Agilent.ModularInstruments.Isa;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [Serializable]
    public abstract class VcoTuning : BaseCal
    {
        public VcoTuning()
        {
            // Each placeholder throws when called. VCOSwitchPointsFindingMethod is left null,
            // which Align4DataProcess tolerates by skipping switch-point finding.
            VCOInitMethod = () => { throw new NotImplementedException("VCO tuning calibration don't implement VCO initialization!"); };
            VCOCalDataReadMethod = () => { throw new NotImplementedException("VCO tuning calibration don't implement VCO caldata reading!"); };
            VCOLockStatusMethod = (a, b) => { throw new NotImplementedException("VCO tuning calibration don't implement VCO locak status reading!"); };
            DataSource = CalDataSources.Default;
            // The Min/MaxDye bounds stay 0 here, so until Align4DataProcess runs, every query is
            // clamped to 0, matches the first default key and returns its value 0.
            ResetPLLValues2Default();
            ResetRefValue2Default();
            // SyncSource2Status can change this later; it stays Invalid only while the data source
            // is Default.
            DataStatus = CalDataStatus.Invalid;
        }

        #region Fields & Properties
        protected const int m_vcoTuneBits = 8;
        /// <summary>
        /// Default PLL table: (3e9 - 1.5e9) / 1e6 + 1 = 1501 entries.
        /// </summary>
        protected const double VCOPLL_DEFAULT_FREQ_MIN = 1.5e9;
        protected const double VCOPLL_DEFAULT_FREQ_MAX = 3e9;
        protected const double VCOPLL_DEFAULT_FREQ_STEP = 1e6;
        /// <summary>
        /// Default REF table: (3e9 - 2.95e9) / 1e6 + 1 = 51 entries.
        /// </summary>
        protected const double VCOREF_DEFAULT_FREQ_MIN = 2.95e9;
        protected const double VCOREF_DEFAULT_FREQ_MAX = 3e9;
        protected const double VCOREF_DEFAULT_FREQ_STEP = 1e6;
        protected int[] m_vcoPllSwitchValues;
        /// <summary>
        /// Keyed by frequency in Hz. QueryVco scans the keys in enumeration order and takes the
        /// first key not below the request, so lookups assume the keys come out in ascending
        /// frequency order.
        /// </summary>
        protected Dictionary<double, int> m_vcoPllSwitchDictionary;
        /// <summary>
        /// Lookup clamp bounds, set from the dictionary keys in Align4DataProcess and 0 until then.
        /// </summary>
        protected double m_vcoPllFreqMaxDye;
        protected double m_vcoPllFreqMinDye;
        /// <summary>
        /// Filled only when VCOSwitchPointsFindingMethod is assigned; otherwise stays null and
        /// QueryVCOSwitch returns null.
        /// </summary>
        protected double[] m_vcoPllSwitchPoints;
        protected int[] m_vcoRefSwitchValues;
        protected Dictionary<double, int> m_vcoRefSwitchDictionary;
        protected double m_vcoRefFreqMaxDye;
        protected double m_vcoRefFreqMinDye;

        /// <summary>
        /// The delegate fields are NonSerialized, so BinaryFormatter skips them and they come back
        /// null after deserialization, since no constructor runs then.
        /// </summary>
        protected delegate void VCOInit();
        [NonSerialized]
        protected VCOInit VCOInitMethod;

        /// <summary>
        /// Returns the switch value that AlignVCO records for the current frequency.
        /// </summary>
        protected delegate int VCOCalDataRead();
        [NonSerialized]
        protected VCOCalDataRead VCOCalDataReadMethod;

        /// <summary>
        /// False ends alignment or validation with an exception at that frequency.
        /// </summary>
        protected delegate bool VCOLockStatus(SourceModule source, ReceiverModule receiver);
        [NonSerialized]
        protected VCOLockStatus VCOLockStatusMethod;

        protected delegate double[] VCOSwitchPointsFinding(Dictionary<double, int> vcoSwitchValues);
        [NonSerialized]
        protected VCOSwitchPointsFinding VCOSwitchPointsFindingMethod;
        #endregion

        #region Methods
        protected void ResetRefValue2Default()
        {
            m_vcoRefSwitchValues = Enumerable.Repeat(0, (int)((VCOREF_DEFAULT_FREQ_MAX - VCOREF_DEFAULT_FREQ_MIN) / VCOREF_DEFAULT_FREQ_STEP) + 1).ToArray();
            // Entries are added with Add, so the dictionary must not already hold any of these
            // frequencies; in the constructor it is always new. Every step is an exact whole
            // number of Hz, so the final 3e9 key is reached exactly and included.
            if (m_vcoRefSwitchDictionary == null)
            {
                m_vcoRefSwitchDictionary = new Dictionary<double, int>();
            }
            for (double i = VCOREF_DEFAULT_FREQ_MIN; i <= VCOREF_DEFAULT_FREQ_MAX; i += VCOREF_DEFAULT_FREQ_STEP)
            {
                m_vcoRefSwitchDictionary.Add(i, 0);
            }
        }

        protected void ResetPLLValues2Default()
        {
            m_vcoPllSwitchValues = Enumerable.Repeat(0, (int)((VCOPLL_DEFAULT_FREQ_MAX - VCOPLL_DEFAULT_FREQ_MIN) / VCOPLL_DEFAULT_FREQ_STEP) + 1).ToArray();
            if (m_vcoPllSwitchDictionary == null)
            {
                m_vcoPllSwitchDictionary = new Dictionary<double, int>();
            }
            for (double i = VCOPLL_DEFAULT_FREQ_MIN; i <= VCOPLL_DEFAULT_FREQ_MAX; i += VCOPLL_DEFAULT_FREQ_STEP)
            {
                m_vcoPllSwitchDictionary.Add(i, 0);
            }
        }

        /// <summary>
        /// BinaryFormatter writes the whole object graph, including the tables, bounds, switch
        /// points and base-class fields.
        /// </summary>
        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(stream, this);
            return stream.ToArray();
        }

        /// <summary>
        /// Get the VCO PLL switch points.
        /// </summary>
        /// <returns>The VCO PLL switch points.</returns>
        public double[] QueryVCOSwitch()
        {
            // A copy is returned so callers cannot alter the stored switch points.
            double[] switchPoints = null;
            if (m_vcoPllSwitchPoints != null)
            {
                switchPoints = new double[m_vcoPllSwitchPoints.Length];
                Array.Copy(m_vcoPllSwitchPoints, switchPoints, m_vcoPllSwitchPoints.Length);
            }

            return switchPoints;
        }

        /// <summary>
        /// Query the VCO PLL switch value of a specified frequency.
        /// </summary>
        /// <param name="frequency">specified frequency.</param>
        /// <returns>the VCO PLL switch value of a specified frequency.</returns>
        public int QueryVcoPll(double frequency)
        {
            return QueryVco(frequency, m_vcoPllFreqMinDye, m_vcoPllFreqMaxDye, m_vcoPllSwitchDictionary);
        }

        /// <summary>
        /// Query the VCO REF switch value of a specified frequency.
        /// </summary>
        /// <param name="frequency">specified frequency.</param>
        /// <returns>The VCO REF switch value of a specified frequency.</returns>
        public int QueryVcoRef(double frequency)
        {
            return QueryVco(frequency, m_vcoRefFreqMinDye, m_vcoRefFreqMaxDye, m_vcoRefSwitchDictionary);
        }

        /// <summary>
        /// Example with the 1 MHz PLL table and bounds 1.5e9..3e9: 2000.4e6 maps to key 2001e6;
        /// 1.2e9 is raised to 1.5e9 and maps to the first key.
        /// </summary>
        private int QueryVco(double frequency, double freqMin, double freqMax, Dictionary<double, int> switchDictionary)
        {
            int switchValue = 0;

            if (frequency < freqMin)
            {
                frequency = freqMin;
            }

            if (frequency > freqMax)
            {
                frequency = freqMax;
            }

            if (switchDictionary != null && switchDictionary.Count > 0)
            {
                double[] frequencies = switchDictionary.Keys.ToArray();
                double key = 0;
                for (int i = 0; i < frequencies.Length; i++)
                {
                    if (frequency <= frequencies[i])
                    {
                        key = frequencies[i];
                        break;
                    }
                }
                // If no key was at or above the frequency, key is still 0; unless 0 is itself a
                // key, the result stays 0.
                if (switchDictionary.ContainsKey(key))
                {
                    switchValue = switchDictionary[key];
                }
            }

            // The result is always clamped to 0..0xFF, whatever was stored.
            if (switchValue < 0)
            {
                switchValue = 0;
            }
            else if (switchValue > 0xFF)
            {
                switchValue = 0xFF;
            }

            return switchValue;
        }

        /// <summary>
        /// The frequencies are programmed as frequency / divider, e.g. 6e9 with divider 2 sets 3e9.
        /// In align mode the caller's dictionary is replaced by a new one; in validate mode it must
        /// already hold a key for every FundamentalFreq reached.
        /// </summary>
        protected void AlignVCO(ref Dictionary<double, int> vcoSwitchValues, SourceModule source, ReceiverModule receiver, AbstractHMC83X vco, Reg32 regVCO, List<double> frequencies, int divider, AlignMgr alignMgr, ref double progress, ref double progressIteration, bool validate, bool log, TextWriter logWriter = null, string vcoName = "")
        {
            alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "Initial the VCO for alignment.");
            VCOInitMethod();
            // Short busy wait after VCO initialization, before the dictionary is set up and
            // AutoCal is applied.
            HiPerfTimer.BusyWait(0.001);
            if (!validate)
            {
                vcoSwitchValues = new Dictionary<double, int>();
            }
            else if (vcoSwitchValues == null)
            {
                throw new Exception("VCO-Tunning validation failed: Invalid VCO compensation data!");
            }

            alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "Enable the auto-cal function for VCO.");
            // Validation runs with AutoCal off and alignment with it on; the setting is applied
            // once before the frequency loop.
            if (validate)
            {
                vco.AutoCal = false;
            }
            else
            {
                vco.AutoCal = true;
            }
            vco.Apply();

            alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "Tuning the VCO and read back the VCO switch value.");
            alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, "Frequency,VCO Switch Value");
            int k = 0;
            int switchValue = 0;
            foreach (double frequency in frequencies)
            {
                // On cancel the method returns at once, leaving a partly filled dictionary;
                // Align4DataProcess then reports the cancel.
                if (alignMgr.CancellationPending)
                {
                    return;
                }

                if (validate)
                {
                    vco.VCOFrequency = frequency / divider;
                    vco.Apply();
                    HiPerfTimer.BusyWait(0.001);
                    // The lookup uses the VCO's FundamentalFreq after Apply, not the requested
                    // frequency; the indexer throws if that key is absent.
                    switchValue = vcoSwitchValues[vco.FundamentalFreq];
                    if (VCOLockStatusMethod(source, receiver))
                    {
                        progress = progress + progressIteration;
                        alignMgr.ReportProgress((int)(progress + 0.5));
                        if (log)
                        {
                            // With log true, logWriter must be non-null, since its default is
                            // null.
                            logWriter.WriteLine("{0},{1}MHz,{2},{3}", vcoName, frequency / 1e6, switchValue, "Pass");
                        }
                        alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, string.Format("Validate {0}MHz Pass", frequency / 1e6));
                    }
                    else
                    {
                        if (log)
                        {
                            logWriter.WriteLine("{0},{1}MHz,{2},{3}", vcoName, frequency / 1e6, switchValue, "Fail");
                        }
                        throw new Exception("VCO-Tunning validation failed: VCO in unlock status!");
                    }
                }
                else
                {
                    vco.VCOFrequency = frequency / divider;
                    vco.Apply();
                    HiPerfTimer.BusyWait(0.001);
                    if (VCOLockStatusMethod(source, receiver))
                    {
                        // Keyed by FundamentalFreq via Add, so two frequencies giving the same
                        // FundamentalFreq would throw. The assignment inside the call also keeps
                        // the value for the log and data tab.
                        vcoSwitchValues.Add(vco.FundamentalFreq, switchValue = (int)(VCOCalDataReadMethod()));

                        progress = progress + progressIteration;
                        // Progress is rounded to the nearest integer, e.g. 12.6 reports 13.
                        alignMgr.ReportProgress((int)(progress + 0.5));
                        if (log)
                        {
                            logWriter.WriteLine("{0},{1}MHz,{2}", vcoName, frequency / 1e6, switchValue);
                        }
                        alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, string.Format("{0},{1}", frequency, switchValue));
                    }
                    else
                    {
                        if (log)
                        {
                            logWriter.WriteLine("{0},{1}MHz,{2},{3}", vcoName, frequency / 1e6, switchValue, "Unlock");
                        }
                        throw new Exception("VCO-Tunning alignment cancelled: VCO in unlock status!");
                    }
                }
                k++;
            }
        }

        /// <summary>
        /// Only a non-cancelled alignment (validate false) stores results; a validation run only
        /// reports 100% progress. The REF dictionary is optional, and both dictionaries are kept by
        /// reference, not copied.
        /// </summary>
        protected void Align4DataProcess(AlignMgr alignMgr, AlignDoneStatusEventArgs alignEvent, bool plotData, bool validate, Dictionary<double, int> vcoPllSwitchDictionary, Dictionary<double, int> vcoRefSwitchDictionary = null)
        {
            if (!alignMgr.CancellationPending)
            {
                if (!validate)
                {               
                    alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Begin to data process.");
                    if (vcoRefSwitchDictionary != null && vcoRefSwitchDictionary.Count > 0)
                    {
                        m_vcoRefSwitchDictionary = vcoRefSwitchDictionary;
                        m_vcoRefFreqMaxDye = vcoRefSwitchDictionary.Keys.Max();
                        m_vcoRefFreqMinDye = vcoRefSwitchDictionary.Keys.Min();
                    }
                    if (vcoPllSwitchDictionary != null && vcoPllSwitchDictionary.Count > 0)
                    {
                        m_vcoPllSwitchDictionary = vcoPllSwitchDictionary;
                        if (VCOSwitchPointsFindingMethod != null)
                        {
                            // Switch points are derived from the PLL table only.
                            m_vcoPllSwitchPoints = VCOSwitchPointsFindingMethod(vcoPllSwitchDictionary);
                        }
                        m_vcoPllFreqMaxDye = vcoPllSwitchDictionary.Keys.Max();
                        m_vcoPllFreqMinDye = vcoPllSwitchDictionary.Keys.Min();
                    }
                    DataSource = CalDataSources.Align;
                    // TimeStamp and DataSource Align mark the stored data as freshly aligned.
                    TimeStamp = System.DateTime.Now;
                    alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Finish data processing.");
                    if (plotData)
                    {
                        if (vcoRefSwitchDictionary != null && vcoRefSwitchDictionary.Count > 0)
                        {
                            alignMgr.AddSeriesToGraphBox(m_vcoRefSwitchDictionary.Values.ToArray().Select(i => Convert.ToDouble(i)).ToArray());
                            // A five-second pause separates plotting the REF series from the PLL
                            // series.
                            Thread.Sleep(5000);
                        }
                        // Plots the member table, which is the previous or default table if an
                        // empty or null PLL dictionary was passed.
                        alignMgr.AddSeriesToGraphBox(m_vcoPllSwitchDictionary.Values.ToArray().Select(i => Convert.ToDouble(i)).ToArray());
                    }
                    alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment completed successfully.");
                }
            }
            else
            {
                alignEvent.Status = AlignDoneStatusEnum.Cancel;
                alignMgr.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment cancelled.");
            }
            // Progress is always set to 100 at the end, whether the run was cancelled, aligned or
            // validated.
            alignMgr.ReportProgress(100);

        }

        protected override void SyncSource2Status(CalDataSources dataSource)
        {
            // Once Valid, the status stays Valid whatever the data source.
            if (DataStatus == CalDataStatus.Valid)
            {
                return;
            }

            switch (dataSource)
            {
                case CalDataSources.Default:
                    DataStatus = CalDataStatus.Invalid;
                    break;
                case CalDataSources.Align:
                    DataStatus = CalDataStatus.Valid;
                    break;
                // Any source not listed here throws; Factory, User, File, Internal and DebugFile
                // leave the status unchanged.
                default:
                    throw new Exception("Invalid DataSource");
                case CalDataSources.Factory:
                case CalDataSources.User:
                case CalDataSources.File:
                case CalDataSources.Internal:
                case CalDataSources.DebugFile:
                    break;
            }
        }
        #endregion
    }
}
