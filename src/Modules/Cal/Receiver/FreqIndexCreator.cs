/*
 * Builds the receiver calibration frequency plan for one TRxConfig and writes it to CSV files.
 * Three helpers are created lazily and chosen by the config: a band-list creator, a
 * band-configuration creator and a hardware down converter. They feed two cached results. The down
 * converter's ReceiverBandSettings go through the configuration creator to give per-band
 * start/stop/step entries, and those entries go through the list creator to give the
 * FrequencyBandList. Each getter fills its cache on the first access that succeeds and returns the
 * stored object after that. The two save methods read these properties and write CSV files to
 * fixed paths.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal class FreqIndexCreator
    {
        /// <summary>
        /// This is the selected configuration. If its integer value is 0, all three helper getters
        /// return null.
        /// </summary>
        TRxConfig mTrxCfg;
        IFreqBandListCreator mFreqlistCreator;
        IFreqBandConfigureCreator mCfgCreator;
        HwDownConverterBase mHwc;
        FrequencyBandList mFrequencyBandList;
        List<FreqBandListBandConfiguration> mFreqBandCfgList;

        internal TRxConfig TRxCfg { get { return mTrxCfg; } }
        internal IFreqBandListCreator FreqBandListCreator
        {
            get
            {
                // A config whose integer value is 0, or one not in the switch, leaves the field
                // null, so later calls run the check again and keep returning null. CFG_C25 uses
                // the same list creator as the C20 variants.
                if (mFreqlistCreator == null && (int)mTrxCfg != 0)
                {
                    switch (mTrxCfg)
                    {
                        case TRxConfig.CFG_C20:
                        case TRxConfig.CFG_C20_12:
                            mFreqlistCreator = new RFFrequenclyListB22C20();
                            break;
                        case TRxConfig.CFG_C20_13:
                            mFreqlistCreator = new RFFrequenclyListB22C20();
                            break;
                        case TRxConfig.CFG_C25:
                            mFreqlistCreator = new RFFrequenclyListB22C20();
                            break;
                        default:
                            mFreqlistCreator = null;
                            break;
                    }
                }
                return mFreqlistCreator;
            }
        }

        internal IFreqBandConfigureCreator FreqBandCfgCreator
        {
            get
            {
                // C20, C20_12 and C20_13 share the B22C20 configuration creator, and CFG_C25 gets
                // its own. Any other config gives null.
                if (mCfgCreator == null && (int)mTrxCfg != 0)
                {
                    switch (mTrxCfg)
                    {
                        case TRxConfig.CFG_C20:
                        case TRxConfig.CFG_C20_12:
                            mCfgCreator = new FreqBandListBandConfCreatorB22C20();
                            break;
                        case TRxConfig.CFG_C20_13:
                            mCfgCreator = new FreqBandListBandConfCreatorB22C20();
                            break;
                        case TRxConfig.CFG_C25:
                            mCfgCreator = new FreqBandListBandConfCreatorC25();
                            break;
                        default:
                            mCfgCreator = null;
                            break;
                    }
                }
                return mCfgCreator;
            }
        }
        internal HwDownConverterBase HWC
        {
            get
            {
                // Down converter variant: _11 for CFG_C20 and CFG_C20_12, _13 for CFG_C20_13, and
                // _21 for CFG_C25. Its ReceiverBandSettings supply the band limits used by
                // FreqBandCfgList and SaveFreqBandList.
                if (mHwc == null && (int)mTrxCfg != 0)
                {
                    switch (mTrxCfg)
                    {
                        case TRxConfig.CFG_C20:
                        case TRxConfig.CFG_C20_12:
                            mHwc = new HwDownConverter_11();
                            break;
                        case TRxConfig.CFG_C20_13:
                            mHwc = new HwDownConverter_13();
                            break;
                        case TRxConfig.CFG_C25:
                            mHwc = new HwDownConverter_21();
                            break;
                        default:
                            mHwc = null;
                            break;
                    }
                }
                return mHwc;
            }
        }

        internal List<FreqBandListBandConfiguration> FreqBandCfgList
        {
            get
            {
                // The list is built once from the down converter's receiver band settings. mTrxCfg
                // is set only in the constructor, so if either helper is null this list stays null
                // for good. Because && short-circuits, HWC is not created when no configuration
                // creator exists.
                if (mFreqBandCfgList == null && FreqBandCfgCreator != null && HWC != null)
                {
                    mFreqBandCfgList = this.FreqBandCfgCreator.Create(this.HWC.ReceiverBandSettings);
                }
                return mFreqBandCfgList;
            }
        }

        internal FrequencyBandList FrequencyBandList
        {
            get
            {
                // This depends on FreqBandCfgList, so a non-null result means the down converter
                // in mHwc was also created, which SaveFreqBandList relies on.
                if (mFrequencyBandList == null&& FreqBandListCreator!=null && FreqBandCfgList != null)
                {
                    mFrequencyBandList = FreqBandListCreator.Create(FreqBandCfgList);
                }
                return mFrequencyBandList;
            }
        }

        internal FreqIndexCreator(TRxConfig cfg)
        {
            mTrxCfg = cfg;
        }

        internal void SaveCfg()
        {
            // Writes a header plus one line per band. Values are divided by 1e6, so a Start of
            // 2.4e9 is written as 2400. If FreqBandCfgList is null, the foreach throws before any
            // file is opened.
            StringBuilder mStb = new StringBuilder();
            mStb.AppendLine("Band, Start,Stop,Step,");
            foreach (FreqBandListBandConfiguration obj in FreqBandCfgList)
            {
                mStb.AppendFormat("{0},{1},{2},{3}\n",obj.BandIndex,obj.Start/1.0e6,obj.Stop/1.0e6,obj.Step/1.0e6);
            }
            // StreamWriter creates or overwrites the file and throws if the directory does not
            // exist. If the write fails, the exception is caught and its message is written to the
            // same file.
            using (TextWriter timerPost = new StreamWriter("c:\\Temp\\freqbandcfg.csv"))
            {
                try
                {
                    timerPost.WriteLine(mStb.ToString());
                }
                catch(Exception ex)
                {
                    timerPost.WriteLine(ex.Message);
                }
                finally
                {
                    timerPost.Close();
                }
            }

        }

        internal void SaveFreqBandList()
        {
            StringBuilder mStb = new StringBuilder();
            mStb.AppendLine("Band, Start,Stop,Step,filterstart, filterstop, min, max,");
            // Loops over band indices 0 to MaxBandNumber-1 and reads FrequencyBandList on each
            // pass, so a null list throws here.
            for (int i = 0; i < FrequencyBandList.MaxBandNumber; i++)
            {
                var tmpbands = FrequencyBandList.Where(em=>em.BandIndex==i).OrderBy(em => em.Frequency).ToList();
                // Records the largest gap between neighbouring sorted frequencies, not a fixed
                // step. For 100, 150 and 175 MHz the gaps are 50 and 25 MHz, giving 50. With fewer
                // than two points it stays double.MinValue.
                double currentStep = double.MinValue;
                for (int j = 1; j < tmpbands.Count; j++)
                {
                    double temp = tmpbands[j].Frequency- tmpbands[j-1].Frequency;
                    currentStep = currentStep < temp ? temp : currentStep;
                }
                // Max and Min throw InvalidOperationException if any band index in range has no
                // points.
                double max = tmpbands.Max(bands => bands.Frequency);
                double min = tmpbands.Min(bands => bands.Frequency);
                // Columns are: band, list min and max, largest gap, the hardware band's MinFreq_Hz
                // and MaxFreq_Hz, then how far the list extends past each edge, all divided by
                // 1e6. For a filter minimum of 100e6 and a list minimum of 99e6, the min column is
                // 1. ReceiverBandSettings must have at least MaxBandNumber entries.
                mStb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7}\n",
                    i,min/1.0e6,max/1.0e6,currentStep/1.0e6,mHwc.ReceiverBandSettings[i].MinFreq_Hz/1.0e6,
                    mHwc.ReceiverBandSettings[i].MaxFreq_Hz/1.0e6,(mHwc.ReceiverBandSettings[i].MinFreq_Hz-min)/1.0e6,(max-mHwc.ReceiverBandSettings[i].MaxFreq_Hz)/1.0e6);
            }
            // Uses the same pattern as SaveCfg: it overwrites the file, and on failure it writes
            // the exception message.
            using (TextWriter timerPost = new StreamWriter("c:\\Temp\\freqbandlist.csv"))
            {
                try
                {
                    timerPost.WriteLine(mStb.ToString());
                }
                catch (Exception ex)
                {
                    timerPost.WriteLine(ex.Message);
                }
                finally
                {
                    timerPost.Close();
                }
            }
        } 
    }
}
