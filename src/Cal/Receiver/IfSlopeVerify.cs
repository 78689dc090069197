/*
 * Verifies an existing IF slope correction instead of measuring a new one. Each processed trace is
 * reduced to its peak-to-peak spread, and a spread above Limits clears the run status and adds a
 * message. Receiver IF slope correction stays on unless GotResponse is set. Spreads collected
 * while Save is 0 or more are plotted when Plot is 2 and written to a CSV under the Verify header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.ModularInstruments;
    using Agilent.ModularInstruments.Core.Settings;
    using Agilent.ModularInstruments.Core.IO;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.MimeVia.ModuleDriver.Core;
    using Agilent.MimeVia.ModuleDriver.TRxModule;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using System.IO;


    class IfSlopeVerify : IfSlopeBase
    {
        /// <summary>
        /// Peak-to-peak spreads gathered by Process, one per processed trace.
        /// </summary>
        List<double> deltaList;
        /// <summary>
        /// Largest spread Process accepts; any larger absolute delta fails the check.
        /// </summary>
        double Limits;
        #region constructor

        private string mHeader = "Verify";
        public override string Header
        {
            get
            {
                return mHeader;
            }
        }
        public IfSlopeVerify(SourceModule source, ReceiverModule receiver)
            : base(source, receiver)
        {
            Limits = 1;
            deltaList = new List<double>();


            if (Save >= 0)
            {
                deltaList.Clear();
            }

        }
        #endregion
        /// <summary>
        /// Keeps samples 1, 5, 9 and so on within the first mCaptureLength entries and leaves every
        /// other slot zero, so the output length equals the capture length; iq must be at least
        /// that long.
        /// </summary>
        internal override Complex[] DecimateSpec(Complex[] iq)
        {
            Complex[] newiq = new Complex[mCaptureLength];
            for (int i = 1; i < mCaptureLength; i = i + 4)
                newiq[i] = iq[i];
            return newiq;
        }

        internal override double[] Process(double[] A, IfOutputFilters filter)
        {
            double usedBW, unusedBW;
            int nL;
            double[] dot = DecimateByBW(A, out usedBW, out unusedBW, out nL, filter);
            double max = double.MinValue;
            double min = double.MaxValue;
            for (int i = 0; i < dot.Length; ++i)
            {
                max = dot[i] > max ? dot[i] : max;
                min = dot[i] < min ? dot[i] : min;
            }
            // Spread of the in-band points: values from -0.3 to 0.5 give 0.8 and pass, while a
            // spread of 1.2 fails. An empty result leaves max and min at their start values, so
            // delta becomes negative infinity and its absolute value fails the limit.
            double delta = max - min;
            if (Save >= 0) deltaList.Add(delta);
            if (Math.Abs(delta) > Limits)
            {
                mStatus = false;
                mInformation += string.Format("Limit check fail! the delta is {0}, filer {1}\n", delta, filter.ToString());
            }

            return dot;
        }
        /// <summary>
        /// Measures with the source's IF, residual and RF response corrections off, while the cal
        /// filter and one-tap IQ map offset correction stay on.
        /// </summary>
        internal override void SourceCorrectionSetup() // Source correction 
        {
            mSource.UseIfCorrection = false;
            mSource.UseResidualErrorCorrection = false;
            mSource.UseRfResponseCorrection = false;
            mSource.EnableCalFilter = true;
            mSource.UseIQMapCalOffsetCorrection = true;
            mSource.UseOnly1TapIqMapCal = true;
            mSource.BBG.EnableCCTrim = false;
        }

        /// <summary>
        /// Reads each property back after setting it; a mismatch means the setting did not take,
        /// and the run is aborted with an exception.
        /// </summary>
        internal override void ReceiverCorrectionSetup()
        {
            mReceiver.UseIfSlopeCorrection = !GotResponse;
            if (mReceiver.UseIfSlopeCorrection == GotResponse)
                throw new ArgumentException("UseIfSlopeCorrection was locked in slope verification");
            mReceiver.UseShiftIF = WithShifIF;
            if (mReceiver.UseShiftIF != WithShifIF)
                throw new ArgumentException("UseShiftIF was locked in slope verification");
        }

        protected override void AfterDone(int[] band, double[] frequencies, IfOutputFilters ifbw)
        {
            if (Plot == 2 && exec != null)
            {
                exec.AddSeriesToGraphBox(deltaList.ToArray());
            }

            if (Save >= 0)
            {
                SaveResult(band, frequencies, deltaList.ToArray(), ifbw.ToString());
            }
        }

        /// <summary>
        /// Empties the collected spreads so the next results start from none.
        /// </summary>
        protected override void BeforeDone()
        {
            deltaList.Clear();
        }

        /// <summary>
        /// An empty file name skips saving; if formatting throws, the exception message is written
        /// to the file instead.
        /// </summary>
        private void SaveResult(int[] band, double[] Frequencies, double[] slope, string header)
        {
            string s = Pather.FileName(header);
            if (s == string.Empty) return;
            using (TextWriter T = new StreamWriter(s))
            {
                try
                {
                    T.WriteLine(FormatToString(band, Frequencies, slope));
                }
                catch (Exception e)
                {
                    T.WriteLine(e.Message);
                }
                finally
                {
                    T.Close();
                }
            }
        }

        /// <summary>
        /// Produces three comma-terminated lines: bands, frequencies in MHz with two decimals
        /// (2.1e9 becomes 2100.00), and spreads with thirty decimals.
        /// </summary>
        string FormatToString(int[] band, double[] frequencies, double[] delta)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < band.Length; i++) sb.Append(string.Format("{0},", band[i]));
            sb.AppendLine();
            for (int i = 0; i < frequencies.Length; ++i) sb.Append(string.Format("{0:f},", frequencies[i] / 1e6));
            sb.Append("\n");
            for (int i = 0; i < delta.Length; ++i) sb.Append(string.Format("{0:f30},", delta[i]));
            sb.Append("\n");

            return sb.ToString();
        }


        /// <summary>
        /// With shifted IF, the receiver bandwidth is set to 160 MHz for the 320 MHz filter, 80 MHz
        /// for the 160 MHz filter and 40 MHz for any other. Otherwise the filter is written only
        /// when it differs, with the software latch unlocked around the write and locked again
        /// afterwards.
        /// </summary>
        protected override void ProcIFFilter(Agilent.ModularInstruments.IfOutputFilters ifbw)
        {
            if (WithShifIF)
            {
                double bandwidth;
                switch (ifbw)
                {
                    case IfOutputFilters.Filter_320_MHz:
                        bandwidth = 1.6e8;
                        break;
                    case IfOutputFilters.Filter_160_MHz:
                        bandwidth = 8.0e7;
                        break;
                    default:
                        bandwidth = 4.0e7;
                        break;
                }
                mReceiver.IFBandwidth = bandwidth;
            }
            else
            {
                if (mReceiver.IfFilter != (int)ifbw)
                {
                    mReceiver.m_ifFilterSoftwareLatch.Locked = false;
                    mReceiver.IfFilter = (int)(ifbw);
                    mReceiver.m_ifFilterSoftwareLatch.Locked = true;
                }
            }
        }
    }
}
