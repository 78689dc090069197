/*
 * Builds the IQ-map alignment settings: an alignment span of 60 MHz to 6.1 GHz, a 5 MHz step for
 * software bands 0 to 5, and the list of frequencies where alignment is split. SepratationBand
 * merges the base's fixed separation points with optional dynamic points, keeping only those that
 * pass the same four tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    internal class AlignDataCreateIQMap_11 : AlignDataCreateIQMapBase
    {
        private const double LOW_FREQUENCY_RESOLUTION = 5e6;

        private double[] LOW_FREQUNCY_BANDS = {0, 1, 2, 3, 4, 5};

        internal AlignDataCreateIQMap_11(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align)
        {
        }

        protected override void InitConstGurranteeBands()
        {
            ALIGN_BEGIN_FREQUENCY = 60e6;
            ALIGN_END_FREQUENCY = 6.1e9;
         }

        protected override double FrequencyStep(IOrderedEnumerable<FilterSelection> bands4Alignment, FilterSelection currentFilterSelection, int indexFilter)
        {
            return LOW_FREQUNCY_BANDS.Contains(currentFilterSelection.SoftwareBandNumber) ? LOW_FREQUENCY_RESOLUTION : base.FrequencyStep(bands4Alignment, currentFilterSelection, indexFilter);

        }

        /// <summary>
        /// Returns the kept points in encounter order, static points first and then dynamic ones; a
        /// null argument yields only the static points. A point is dropped if it equals any band's
        /// StartFrequency_Hz or MaxPassBand_Hz, or is already listed (exact double equality). It is
        /// also dropped if it is not above ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN, or lies
        /// in a band absent from CONST_GUARANTEE_BANDS.
        /// </summary>
        internal override List<double> SepratationBand(double[] dynamicFrequencySeparationPoints)
        {
            List<double> frequencyList = new List<double>();
            foreach (double frequencyPoint in BandSeparationFrequency4TxAlign)
            {
                bool f = false;

                foreach (FilterSelection filterSelection in FilterSelectionTable)
                {
                    if (frequencyPoint == filterSelection.StartFrequency_Hz ||
                        frequencyPoint == filterSelection.MaxPassBand_Hz)
                    {
                        f = true;
                        break;
                    }
                }

                // A point's band is the first table entry whose MaxPassBand_Hz exceeds it, so the
                // table must be in ascending order. Because && short-circuits, First runs only for
                // points that passed the earlier tests. First throws InvalidOperationException if
                // no entry lies above the point.
                if (!f &&
                    !frequencyList.Contains(frequencyPoint) &&
                    frequencyPoint > ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN &&
                    CONST_GUARANTEE_BANDS.Contains(
                        FilterSelectionTable.First(filterSelection => filterSelection.MaxPassBand_Hz > frequencyPoint).
                            SoftwareBandNumber))
                {
                    frequencyList.Add(frequencyPoint);
                }
            }

            if (dynamicFrequencySeparationPoints != null)
            {
                List<double> dynamicFrequencyList = new List<double>();

                foreach (double frequency in dynamicFrequencySeparationPoints)
                {
                    // Dynamic points are doubled and shifted. With margin M, a point of 1e9
                    // becomes 2e9 − M + 1, which is M − 1 below twice the input.
                    dynamicFrequencyList.Add(frequency * 2 - BEGIN_FREQUENCY_MAGRIN + 1);
                }

                foreach (double frequencyValue in dynamicFrequencyList)
                {
                    bool bTemp = false;
                    foreach (FilterSelection filterSelection in FilterSelectionTable)
                    {
                        if (frequencyValue == filterSelection.StartFrequency_Hz ||
                            frequencyValue == filterSelection.MaxPassBand_Hz)
                        {
                            bTemp = true;
                            break;
                        }
                    }

                    // Dynamic points face the same four tests as static ones, so one already added
                    // from the static list is not added again.
                    if (!bTemp &&
                        !frequencyList.Contains(frequencyValue) &&
                        frequencyValue > ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN &&
                        CONST_GUARANTEE_BANDS.Contains(
                            FilterSelectionTable.First(
                                filterSelection => filterSelection.MaxPassBand_Hz > frequencyValue).SoftwareBandNumber))
                    {
                        frequencyList.Add(frequencyValue);
                    }
                }
            }

            return frequencyList;
        }
    }
}
