/*
 * Holds a table of calibration bands, each a hardware and software band pair with an ascending
 * frequency list, and maps frequencies to fractional positions in a band's list. One constructor
 * builds the table from a 3-row array of band, band and frequency columns; the other builds it
 * from filter pass bands stepped per software band. ExpandToEqualStep can then re-grid bands to an
 * even step. FrequencyIndex and FrequencyIndexArray find a band pair, report its slot in AllBands
 * and interpolate through InterplateIndex, and Save writes the table as comma-separated text.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    internal class BandFreuency
    {
        private TxBandFrequencies[] mAllBands;
        internal TxBandFrequencies[] AllBands
        {
            get
            {
                return this.mAllBands;
            }
        }

        /// <summary>
        /// Divides by 1000, so stored frequencies are taken as kHz, and the first band matching
        /// both numbers wins. With no match it returns 0 with bandIndex 0, the same as a hit on the
        /// first point of the first band.
        /// </summary>
        internal double FrequencyIndex(int hardwareBand, int softwareBand, double frequencyInHz, ref int bandIndex)
        {
            bandIndex = 0;
            double frequencyInkHz = frequencyInHz / 1000;
            TxBandFrequencies band = this.mAllBands.Where(em => em.HardwardBand == hardwareBand && em.SoftwareBand == softwareBand).FirstOrDefault();
            if (band != null)
            {
                bandIndex = Array.IndexOf(this.mAllBands, band);
                return this.InterplateIndex(frequencyInkHz, band);
            }
            return 0;
        }

        /// <summary>
        /// Clamps to 0 below the first entry and to the last position above the last entry;
        /// otherwise it interpolates linearly in the gap that holds the target. For [100, 200, 400]
        /// and 300 the loop stops at index 2, giving 1 + (300 - 200) / (400 - 200) = 1.5, and
        /// exactly 200 gives 1. The list must not be empty. The gap's upper entry is always above
        /// the target and the lower one is not, so the divisor is never zero.
        /// </summary>
        private double InterplateIndex(double frequencyInkHz, TxBandFrequencies band)
        {
            if (frequencyInkHz <= band.Frequencies.First())
            {
                return 0;
            }
            if (frequencyInkHz >= band.Frequencies.Last())
            {
                return band.Frequencies.Length - 1;
            }
            int index = 0;
            foreach (double freq in band.Frequencies)
            {
                if (frequencyInkHz < freq)
                {
                    break;
                }
                index++;
            }
            return index - 1 + (frequencyInkHz - band.Frequencies[index - 1]) / (band.Frequencies[index] - band.Frequencies[index - 1]);
        }


        /// <summary>
        /// FrequencyIndexArray
        /// if frequency=0,return index=0
        /// if frequency greater than max frequency return index=max
        /// </summary>
        /// <param name="hardwareBand">hardwareBand</param>
        /// <param name="softwareBand">softwareBand</param>
        /// <param name="startFrequencyInHz">startFrequencyInHz</param>
        /// <param name="frequencyStepInHz">frequencyStepInHz</param>
        /// <param name="points">points</param>
        /// <param name="bandIndex">bandIndex</param>
        /// <returns>index</returns>
        internal double[] FrequencyIndexArray(int hardwareBand, int softwareBand, double startFrequencyInHz, double frequencyStepInHz, int points, ref int bandIndex)
        {
            bandIndex = 0;
            // Each sweep point start + i * step is converted to kHz and interpolated on its own,
            // so points beyond the band clamp to its first or last position; with no matching band
            // every entry is 0.
            var bands = this.mAllBands.Where(em => em.HardwardBand == hardwareBand && em.SoftwareBand == softwareBand);
            if (bands != null && bands.Count() > 0)
            {
                TxBandFrequencies band = bands.First();
                bandIndex = Array.IndexOf(this.mAllBands, band);
                double startFrequencyInkHz = startFrequencyInHz / 1000;
                double frequencyStepInkHz = frequencyStepInHz / 1000;
                double[] index = new double[points];
                for (int i = 0; i < index.Length; i++)
                {
                    double frequency = startFrequencyInkHz + i * frequencyStepInkHz;
                    index[i] = this.InterplateIndex(frequency, band);
                }
                return index;
            }
            return Enumerable.Repeat(0.0, points).ToArray();
        }

        /// <summary>
        /// Reads freqIndex as rows of hardware band, software band and frequency. Consecutive
        /// columns with one band pair form a band, which is stored only when a later column changes
        /// the pair, so the last group needs a column after it. A changed column with a
        /// non-positive frequency and no positive band number ends the scan and sets lastFreqIndex
        /// to the column before it; without such a column lastFreqIndex stays 0.
        /// </summary>
        internal BandFreuency(double[,] freqIndex, ref int lastFreqIndex, double normalizeUnit)
        {
            lastFreqIndex = 0;
            if (freqIndex != null)
            {
                int inputlength = freqIndex.GetLength(1);
                List<TxBandFrequencies> bandFreqArray = new List<TxBandFrequencies>();
                int hardwareBand = (int)freqIndex[0, 0];
                int softwareBand = (int)freqIndex[1, 0];
                TxBandFrequencies bandFreq = new TxBandFrequencies(normalizeUnit);
                List<double> freqs = new List<double>();
                bandFreq.HardwardBand = hardwareBand;
                bandFreq.SoftwareBand = softwareBand;
                for (int i = 0; i < inputlength; i++)
                {
                    if (hardwareBand != freqIndex[0, i] || softwareBand != freqIndex[1, i])
                    {
                        bandFreq.Frequencies = freqs.ToArray();
                        bandFreqArray.Add(bandFreq);
                        freqs.Clear();
                        // A non-positive frequency under a positive band number is skipped without
                        // starting a new band, so later columns are still compared with the old
                        // pair.
                        if (freqIndex[2, i] <= 0)
                        {
                            if ((int)freqIndex[0, i] > 0 || (int)freqIndex[1, i] > 0 || i <= 0)
                            {
                                continue;
                            }
                            lastFreqIndex = i - 1;
                            break;
                        }
                        bandFreq = new TxBandFrequencies(normalizeUnit);
                        hardwareBand = (int)freqIndex[0, i];
                        softwareBand = (int)freqIndex[1, i];
                        bandFreq.HardwardBand = hardwareBand;
                        bandFreq.SoftwareBand = softwareBand;
                        freqs.Add(freqIndex[2, i]);
                    }
                    else
                    {
                        freqs.Add(freqIndex[2, i]);
                    }
                }
                this.mAllBands = bandFreqArray.ToArray();
            }
        }

        /// <summary>
        /// Point count is ceil((MaxPassBand_Hz - StartFrequency_Hz) / step), and each point is
        /// divided by normalizeUnit. A start of 1,000,000 Hz, an edge of 1,250,000 Hz, a step of
        /// 100,000 Hz and unit 1000 give ceil(2.5) = 3 points, 1000, 1100 and 1200, leaving the
        /// edge off the grid. Filters without a step entry, or with fewer than one point, add no
        /// band.
        /// </summary>
        internal BandFreuency(FilterSelection[] filterSelection, Dictionary<int, double> bandsSteps, double normalizeUnit)
        {
            List<TxBandFrequencies> bandFreqArray = new List<TxBandFrequencies>();
            if (filterSelection != null && bandsSteps != null && bandsSteps.Count > 0)
            {
                foreach (var filer in filterSelection)
                {
                    var selectBands = bandsSteps.Where(em => em.Key == filer.SoftwareBandNumber);
                    if (selectBands.Count() > 0)
                    {
                        int pts = (int)Math.Ceiling((filer.MaxPassBand_Hz - filer.StartFrequency_Hz) / selectBands.First().Value);
                        if (pts >= 1)
                        {
                            double[] freqs = new double[pts];
                            for (int i = 0; i < freqs.Length; i++)
                            {
                                freqs[i] = filer.StartFrequency_Hz + i * selectBands.First().Value;
                                freqs[i] /= normalizeUnit;
                            }
                            TxBandFrequencies band = new TxBandFrequencies(normalizeUnit)
                            {
                                HardwardBand = filer.HardwareBandNumber,
                                SoftwareBand = filer.SoftwareBandNumber,
                                Frequencies = freqs
                            };
                            bandFreqArray.Add(band);
                        }
                    }
                }

                this.mAllBands = bandFreqArray.ToArray();
            }
        }

        /// <summary>
        /// The step is passed unscaled because ExpandFrequencies divides it by the band's own
        /// NormalizeUnit; bands without an entry keep their list.
        /// </summary>
        internal void ExpandToEqualStep(Dictionary<int, double> bandsSteps)
        {
            if (this.mAllBands == null || bandsSteps == null || bandsSteps.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < this.mAllBands.Length; i++)
            {
                if (bandsSteps.ContainsKey(this.mAllBands[i].SoftwareBand))
                {
                    this.mAllBands[i].ExpandFrequencies(bandsSteps[this.mAllBands[i].SoftwareBand]);
                }
            }
        }

        /// <summary>
        /// One line per band: hardware band, software band, then each frequency in invariant
        /// culture, with every value followed by a comma, the last included.
        /// </summary>
        internal void Save(string fileName)
        {
            StringBuilder showntext = new StringBuilder();
            foreach (var band in this.mAllBands)
            {
                showntext.Append(string.Format("{0},{1},", band.HardwardBand, band.SoftwareBand));
                foreach (var item in band.Frequencies)
                {
                    showntext.Append(item.ToString(CultureInfo.InvariantCulture) + ",");
                }
                showntext.AppendLine();
            }
            DataSaveUtil.Save(fileName, showntext.ToString(), false);
        }
    }
}
