/*
 * Base for one RF response alignment unit, run in two steps. PreConfiguration checks that the
 * configuration, options and aligner are set, then loads the frequency list and the unit's XML
 * data and counts its progress steps. RunAlignment picks the IF filter to measure with and then
 * calls the subclass's Align. Subclasses supply Align, ReadXMLFile and GetTotolProgress.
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
    internal abstract class RxResponseAlignBasic : IRxRfResponseAlignmentBasic
    {
        protected FrequencyBandList _frequencyBandlist;
        protected int _totalProgressNumber;
        protected Dictionary<string, List<RXAlignCalPoint>> Cal_data;
        #region Implementation of IRxRfResponseAlignmentBasic

        public RFResponseAlignmentConfigrationUnit AligConfiguration
        {
            get;
            set;
        }

        public IRxRfResponseAligner Aligner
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
                return _frequencyBandlist;
            }
        }

        public RfResponseAlignmentOptionsBase Options
        {
            get;
            set;
        }

        public AlignmentProgressBar ProgressBar
        {
            get;
            set;
        }

        /// <summary>
        /// 0 until PreConfiguration has run.
        /// </summary>
        public int TotalPregressNumber
        {
            get
            {
                return _totalProgressNumber;
            }
        }

        public RxResponseAlignBasic()
        {
            Cal_data = new Dictionary<string, List<RXAlignCalPoint>>();
            // Filter_2 is used for measurement unless a caller sets MeasureFilter or the options
            // ask for a response test.
            MeasureFilter = IfOutputFilters.Filter_2;
        }

        public void PreConfiguration()
        {
            if (AligConfiguration == null || Options == null || Aligner == null)
            {
                throw new NullReferenceException(" null reference found at PreConfiguration");
            }
            ProcPreConfiguration();
        }

        public void RunAlignment()
        {
            if (AligConfiguration == null || Options == null || Aligner == null)
            {
                throw new NullReferenceException();
            }
            // A response test overrides the filter: IFFilter 2 gives MBoards_Thruput_2Hz and
            // IFFilter 1 gives Thru_Filter_50Hz_Bandwidth. Any other value, or ResponseTest false,
            // uses MeasureFilter.
            Aligner.MeasuredFilter = (Options.IFFilter == 2 && Options.ResponseTest) ? IfOutputFilters.MBoards_Thruput_2Hz : ((Options.IFFilter == 1 && Options.ResponseTest) ? IfOutputFilters.Thru_Filter_50Hz_Bandwidth : MeasureFilter);
            Align();
        }

        /// <summary>
        /// Reads the frequency list with no fallback: an exception from the XML read propagates,
        /// and a null or empty list throws. ReadXMLFile and GetTotolProgress run after it, in that
        /// order, with the list already loaded.
        /// </summary>
        protected virtual void ProcPreConfiguration()
        {
            _frequencyBandlist = RxXMLReadUitl.ReadFreqIndexXML(string.Empty, AligConfiguration.FrequencyIndex.FileName, AligConfiguration.FrequencyIndex.TrxCfg);

            if (_frequencyBandlist == null || _frequencyBandlist.Length < 1)
            {
                throw new NullReferenceException("Frequency list creat fail!");
            }

            ReadXMLFile();

            _totalProgressNumber = GetTotolProgress();
        }

        internal abstract void Align();

        internal abstract int GetTotolProgress();

        internal abstract void ReadXMLFile();

        #endregion


        public IfOutputFilters MeasureFilter
        {
            get;
            set;
        }
    }
}
