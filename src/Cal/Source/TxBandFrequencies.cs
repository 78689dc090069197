/*
 * Holds one band's frequency list, tagged with hardware and software band numbers, plus a divisor
 * (1000 unless given) that converts Hz steps into the list's unit. ExpandFrequencies replaces the
 * list with an even grid.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Linq;
    internal class TxBandFrequencies
    {
        internal int HardwardBand { get; set; }

        internal int SoftwareBand { get; set; }

        internal double[] Frequencies { get; set; }
        internal double NormalizeUnit { get; private set; }

        internal TxBandFrequencies(double normalizeUnit)
        {
            this.NormalizeUnit = normalizeUnit;
        }

        internal TxBandFrequencies()
        {
            this.NormalizeUnit = 1000.0;
        }

        private double MinStep()
        {
            if (this.Frequencies == null || this.Frequencies.Length <= 1)
            {
                return 0.0;
            }

            double result = double.MaxValue;
            for (int i = 1; i < this.Frequencies.Length; i++)
            {
                double step = this.Frequencies[i] - this.Frequencies[i - 1];
                result = result > step ? step : result;
            }
            return result;
        }

        /// <summary>
        /// Uses the larger of the converted step and the smallest existing gap, then rebuilds from
        /// the first entry with ceil(span / step) + 1 points, so the last point may pass the old
        /// end. For example, [1000, 1100, 1250] with a 100,000 Hz step and unit 1000 gives 1000,
        /// 1100, 1200, 1300. A single-entry list stays one point.
        /// </summary>
        internal void ExpandFrequencies(double step)
        {
            if (this.Frequencies == null)
            {
                return;
            }
            double minStep = this.MinStep();
            step = step / this.NormalizeUnit;
            step = step > minStep ? step : minStep;
            if (step <= 0)
            {
                return;
            }
            int points = (int)Math.Ceiling((this.Frequencies.Last() - this.Frequencies.First()) / step);
            double startFreq = this.Frequencies.First();
            this.Frequencies = new double[points + 1];
            for (int i = 0; i < this.Frequencies.Length; i++)
            {
                this.Frequencies[i] = startFreq + i * step;
            }
        }
    }
}
