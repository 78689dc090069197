/*
 * Runs a full RF response alignment made of several basic units built by AlignmentsBuilder, which
 * share one aligner, one progress bar and one log. RunAlignment preconfigures every unit before
 * running any. It then runs the units in order, merging their calibration data by key and their
 * frequency band lists into what CalData and FrequencyBandList expose.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal class RxResponseAlignment : IRxRfResponseAlignment
    {
        public RFResponseAlignmentConfigrationUnitCollection AligConfiguration
        {
            get;
            set;
        }

        public IRxRfResponseAligner Aligner
        {
            get;
            set;
        }

        public IRxRFResBasicAlignmentsBuilder AlignmentsBuilder
        {
            get;
            set;
        }

        public string AlignmentName
        {
            get;
            set;
        }

        public Dictionary<string, List<RXAlignCalPoint>> CalData
        {
            get
            {
                return Cal_data;
            }
        }

        public FrequencyBandList FrequencyBandList
        {
            get
            {
                return _totalFrequencyBandlist;
            }
        }

        public RfResponseAlignmentOptionsBase Options
        {
            get;
            set;
        }

        public RxResponseAlignment()
        {
            _totalFrequencyBandlist = new FrequencyBandList();
            Cal_data = new Dictionary<string, List<RXAlignCalPoint>>();
        }

        public void RunAlignment()
        {
            if (AligConfiguration == null || AligConfiguration.Length < 1 || Options == null || Aligner == null || AlignmentsBuilder == null)
            {
                throw new NullReferenceException();
            }
            int totalProgress =0;
            _alignment = AlignmentsBuilder.CreateBasicArray(AligConfiguration, Options, AlignmentName);
            if (_alignment == null)
            {
                throw new NullReferenceException("Create alignemnt fail!");
            }
            // Every unit is preconfigured first, so a bad frequency list or XML file fails before
            // logging starts. The summed progress counts then size the shared bar.
            foreach (var basi in _alignment)
            {
                basi.Aligner = Aligner;
                basi.PreConfiguration();
                totalProgress += basi.TotalPregressNumber;
            }
            AlignmentProgressBar bar = new AlignmentProgressBar(totalProgress);
            Dictionary<string, List<RXAlignCalPoint>> tempCalData = new Dictionary<string,List<RXAlignCalPoint>>();
            try
            {
                Aligner.StartLog();
                foreach (var basic in _alignment)
                {
                    basic.ProgressBar = bar;
                    basic.RunAlignment();
                    // Merge by key: a new key stores the unit's own list object, so a later unit
                    // with the same key appends into that same list.
                    foreach(var set in basic.CalData)
                    {
                        if (tempCalData.ContainsKey(set.Key))
                        {
                            tempCalData[set.Key].AddRange(set.Value);
                        }
                        else
                        {
                            tempCalData[set.Key] = set.Value;
                        }
                    }
                    // _totalFrequencyBandlist is not cleared at the start of a run, so each run
                    // adds to what earlier runs left.
                    _totalFrequencyBandlist.Add(basic.FrequencyBandList);
                }   
            }
            catch (Exception exp)
            {
                
                // Reports the aligner status and the error text, then rethrows. The finally block
                // still saves the log.
                Aligner.UpdateInfo(StatusMessageFilterLevels.Off, "Alignment Error! " + Aligner.Status.ToString() + exp.Message);
                throw exp;
            }
            finally
            {
                // The log is saved under AlignmentName whether the run succeeded or failed.
                Aligner.SavelogToFile(AlignmentName);             
            }
            // CalData is replaced only after every unit succeeded; a failed run leaves the
            // previous data in place.
            Cal_data = tempCalData;
        }

        protected IRxRfResponseAlignmentBasic[] _alignment;
        protected FrequencyBandList _totalFrequencyBandlist;
        protected Dictionary<string, List<RXAlignCalPoint>> Cal_data;
    }
}
