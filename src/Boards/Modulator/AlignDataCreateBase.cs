/*
 * Two concrete alignment-data builders share one inherited framework: one for IQ-map alignment and
 * one for IF-response alignment. Each is built from a filter-selection table and a list of
 * guaranteed software band numbers. The constructor sets the alignment frequency window. The
 * overrides then decide, band by band, the start-frequency margin, the number of frequency points,
 * the step and whether a band qualifies for best-parameter pairing. SepratationBand produces the
 * extra split frequencies; only the IQ-map version also turns caller-supplied dynamic points into
 * split points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    #region internal classes

    /// <summary>
    /// Builds IQ-map alignment data over a window of 0.36 GHz to 6 GHz. It only accepts split
    /// points that fall inside guaranteed bands and sit above the begin frequency plus the 100 kHz
    /// margin.
    /// </summary>
    internal class AlignDataCreateIQMapBase : AlignDataCreateBase
    {
        #region internal variables

        /// <summary>
        /// Fixed split frequencies used by SepratationBand; the constructor sets the single entry
        /// 3.67 GHz.
        /// </summary>
        protected double[] BandSeparationFrequency4TxAlign;
        protected const double BEGIN_FREQUENCY_MAGRIN = 100000;// 100 kHz
        protected const double FREQUENCY_RESOLUTION_MINIMUM = 1;//1Hz

        #endregion

        #region ctor
        /// <summary>
        /// The window ends are assigned after the base constructor has run, so the values set here
        /// replace whatever the base constructor stored in these fields.
        /// </summary>
        internal AlignDataCreateIQMapBase(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align) 
        {
            this.BandSeparationFrequency4TxAlign = new double[] { 3.67e9 };
            this.ALIGN_END_FREQUENCY = 6e9;
            // Virtual call from the constructor; a subclass override runs before the subclass's
            // own constructor body.
            this.InitConstGurranteeBands();
        }
        #endregion

        #region util methods

        virtual protected void InitConstGurranteeBands()
        {
            this.ALIGN_BEGIN_FREQUENCY = 0.36e9;
        }

        /// <summary>
        /// Shifts every band's begin frequency up by 100 kHz regardless of band, e.g. 0.36e9
        /// becomes 0.3601e9.
        /// </summary>
        internal override double FrequencyBeginMargin(FilterSelection currentFilterSelection, double tempFrequencyBegin)
        {
            tempFrequencyBegin += BEGIN_FREQUENCY_MAGRIN;
            return tempFrequencyBegin;
        }

        /// <summary>
        /// A band qualifies only when its software band number is in the guaranteed-band list
        /// passed to the constructor.
        /// </summary>
        internal override bool BestParaPairCondition(FilterSelection currentFilterSelection)
        {
            return CONST_GUARANTEE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber);
        }

        /// <summary>
        /// Point count is the span divided by the step, truncated toward zero; e.g. 3.4e9 to 3.8e9
        /// with a 30e6 step gives 13.33, so 13.
        /// </summary>
        internal override int FrequencyNumber(FilterSelection currentFilterSelection, double tempFrequencyBegin, double tempFrequencyEnd, double frequencyStep)
        {
            return (int)((tempFrequencyEnd - tempFrequencyBegin) / frequencyStep);
        }


        /// <summary>
        /// IQ-map uses the incoming step unchanged for every band.
        /// </summary>
        internal override double ExtendedFrequencyStep(FilterSelection currentFilterSelection, double tempFrequencyStep)
        {
            return tempFrequencyStep;
        }

        /// <summary>
        /// Uses the IQ-map partition from HardwareConstants rather than the partition held on the
        /// board object.
        /// </summary>
        internal _AlignBW QueryAlignBandwidth4IQMap(int swBand)
        {
            return QueryAlignBandwidth(swBand, HardwareConstants.AlignBWPartition4IQMap);
        }
        
        /// <summary>
        /// Returns fixed points first, then converted dynamic points, in input order with
        /// duplicates dropped. A point is rejected when it exactly equals any filter's
        /// StartFrequency_Hz or MaxPassBand_Hz, or when it is not above ALIGN_BEGIN_FREQUENCY plus
        /// 100 kHz. It is also rejected when the first filter whose MaxPassBand_Hz exceeds it is
        /// not a guaranteed band.
        /// </summary>
        internal override List<double> SepratationBand(double[] dynamicFrequencySeparationPoints)
        {
            List<double> frequencyPointsList = new List<double>();
            foreach (var frequencyPoint in BandSeparationFrequency4TxAlign)
            {
                bool boundaryWithFilterEdge = false;
                foreach (var filterSelection in this.FilterSelectionTable)
                {
                    // Exact double equality, so a point only 1 Hz off an edge is not treated as an
                    // edge.
                    if (frequencyPoint == filterSelection.StartFrequency_Hz || frequencyPoint == filterSelection.MaxPassBand_Hz)
                    {
                        boundaryWithFilterEdge = true;
                        break;
                    }
                }
                if (!boundaryWithFilterEdge)
                {
                    if (!(frequencyPointsList.Contains(frequencyPoint)))
                    {
                        if (frequencyPoint > this.ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN)
                        {
                            // First throws InvalidOperationException when no filter's
                            // MaxPassBand_Hz exceeds the point. With the board's default table,
                            // 3.67e9 resolves to software band 18 (3.4 to 3.8 GHz), which is
                            // guaranteed, so it is kept.
                            var condition1 = CONST_GUARANTEE_BANDS.Contains(
                                        this.FilterSelectionTable.First(filterSelection => filterSelection.MaxPassBand_Hz > frequencyPoint).SoftwareBandNumber);
                            if (condition1)
                            {
                                frequencyPointsList.Add(frequencyPoint);
                            }
                        }
                    }
                }
            }

            if (dynamicFrequencySeparationPoints != null)
            {
                List<double> backupPoints = new List<double>();
                foreach (var frequencyPoint in dynamicFrequencySeparationPoints)
                {
                     // Each dynamic point p becomes 2p - 100 kHz + 1 Hz. For example, p = 1e9
                     // gives 1,999,900,001 Hz, which falls in software band 11 (1.7 to 2.04 GHz).
                     backupPoints.Add(frequencyPoint * 2 - BEGIN_FREQUENCY_MAGRIN + FREQUENCY_RESOLUTION_MINIMUM);
                }
                
                foreach (var frequencyValue in backupPoints)
                {
                    bool boundaryWithFilterEdge = false;
                    foreach (var filterSelection in this.FilterSelectionTable)
                    {
                        if (frequencyValue == filterSelection.StartFrequency_Hz || frequencyValue == filterSelection.MaxPassBand_Hz)
                        {
                            boundaryWithFilterEdge = true;
                            break;
                        }
                    }
                    if (!boundaryWithFilterEdge)
                    {
                        if (!(frequencyPointsList.Contains(frequencyValue)))
                        {
                            if (frequencyValue > this.ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN)
                            {
                                var condition1 = CONST_GUARANTEE_BANDS.Contains(
                                            this.FilterSelectionTable.First(filterSelection => filterSelection.MaxPassBand_Hz > frequencyValue).SoftwareBandNumber);
                                if (condition1)
                                {
                                    frequencyPointsList.Add(frequencyValue);
                                }
                            }
                        }
                    }
                }
            }
            return frequencyPointsList;
        }
        #endregion
    }

    /// <summary>
    /// Builds IF-response alignment data over 0.38 GHz to 5.92 GHz. Software bands 21 and 22 get
    /// whole-MHz starts and a fixed 20 MHz step, and band 18 gets its own coarse step.
    /// </summary>
    internal class AlignDataCreateIFRespponseBase : AlignDataCreateBase
    {
        #region internal variables

        /// <summary>
        /// Software band numbers given the LTE-specific start rounding, point count and step.
        /// </summary>
        private double[] CONST_LTE_BANDS;
        /// <summary>
        /// Software band numbers whose point count uses INIT_FREQUENCY_STEP_FRAGILE instead of the
        /// caller's step.
        /// </summary>
        private double[] CONST_FRAGILE_BANDS;
        /// <summary>
        /// Not set in the constructor; FrequencyNumber assigns it on every call from LargeFreqStep,
        /// so it is only meaningful after that call.
        /// </summary>
        private double INIT_FREQUENCY_STEP_FRAGILE;
        private double FREQUENCY_BANDWIDTH_4_LTE = 20e6;
        #endregion

        #region ctor
        internal AlignDataCreateIFRespponseBase(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align)
        {
            this.CONST_LTE_BANDS = new double[] { 21, 22 };
            this.CONST_FRAGILE_BANDS = new double[]{18};
            this.ALIGN_END_FREQUENCY = 5.920e9;//critical to pass 0 dBm@6 GHz LTE null test
            this.InitConstGurranteeBands();
        }
        #endregion

        #region util methods

        virtual protected void InitConstGurranteeBands()
        {
            this.ALIGN_BEGIN_FREQUENCY = 0.38e9;
        }

        /// <summary>
        /// Only LTE bands are changed: the start is rounded down to a whole MHz, e.g. 4900.0001e6
        /// becomes 4900e6. Every other band keeps its start with no margin added.
        /// </summary>
        internal override double FrequencyBeginMargin(FilterSelection currentFilterSelection, double tempFrequencyBegin)
        {
            if (CONST_LTE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                if (tempFrequencyBegin % 1e6 != 0)
                {
                    tempFrequencyBegin = ((int)(tempFrequencyBegin / 1e6)) * 1e6;
                }
            }
            return tempFrequencyBegin;
        }

        /// <summary>
        /// LTE bands are excluded even when they are in the guaranteed list, so only the other
        /// guaranteed bands qualify.
        /// </summary>
        internal override bool BestParaPairCondition(FilterSelection currentFilterSelection)
        {
            return CONST_GUARANTEE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber) && !(CONST_LTE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber));
        }

        internal _AlignBW QueryAlignBandwidth4IfResponse(int swBand)
        {
            return QueryAlignBandwidth(swBand, HardwareConstants.AlignBWPartition4IfResponse);
        }

        internal override int FrequencyNumber(FilterSelection currentFilterSelection, double tempFrequencyBegin, double tempFrequencyEnd, double frequencyStep)
        {
            // 400 MHz when the inherited LargeFreqStep flag is set, otherwise 20 MHz.
            this.INIT_FREQUENCY_STEP_FRAGILE = this.LargeFreqStep ? 400e6 : 20e6;
            int num = 0;

            // LTE check comes first, so a band in both lists would use the 20 MHz LTE step. For
            // band 21, (5400e6 - 4900e6) / 20e6 gives 25 points.
            if (CONST_LTE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                num = (int)((tempFrequencyEnd - tempFrequencyBegin) / FREQUENCY_BANDWIDTH_4_LTE);
            }
            else if (CONST_FRAGILE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                // For band 18 spanning 3.4 to 3.8 GHz this gives 20 points at 20 MHz, or 1 point
                // at 400 MHz.
                num = (int)((tempFrequencyEnd - tempFrequencyBegin) / INIT_FREQUENCY_STEP_FRAGILE);
            }
            else
            {
                num = (int)((tempFrequencyEnd - tempFrequencyBegin) / frequencyStep);
            }

            return num;
        }

        /// <summary>
        /// Forces the 20 MHz step for LTE bands so the step agrees with the LTE point count above.
        /// </summary>
        internal override double ExtendedFrequencyStep(FilterSelection currentFilterSelection, double tempFrequencyStep)
        {
            if (CONST_LTE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                tempFrequencyStep = FREQUENCY_BANDWIDTH_4_LTE;
            }
            return tempFrequencyStep;
        }


        /// <summary>
        /// The dynamic split points are ignored here, and unlike the IQ-map version there is no
        /// guaranteed-band check. Only exact filter edges, duplicates and points not strictly above
        /// ALIGN_BEGIN_FREQUENCY are dropped.
        /// </summary>
        internal override List<double> SepratationBand(double[] dynamicFrequencySeparationPoints)
        {
            double[] tempBandSeparationTable = new double[] {0.38e9, 0.49e9, 0.695e9, 5.17e9, 5.49e9, 5.735e9, 5.835e9};
            List<double> frequencyPointsList = new List<double>();
            foreach (var frequencyPoint in tempBandSeparationTable)
            {
                bool boundaryWithFilterEdge = false;
                foreach (FilterSelection currentFilterSelection in this.FilterSelectionTable)
                {
                    if (frequencyPoint == currentFilterSelection.StartFrequency_Hz || frequencyPoint == currentFilterSelection.MaxPassBand_Hz)
                    {
                        boundaryWithFilterEdge = true;
                        break;
                    }
                }
                if (!boundaryWithFilterEdge)
                {
                    if (!(frequencyPointsList.Contains(frequencyPoint)))
                    {
                        // Strictly greater: with ALIGN_BEGIN_FREQUENCY at 0.38e9, the first table
                        // entry 0.38e9 is always dropped, so the default filter table yields the
                        // remaining six points.
                        if (frequencyPoint > this.ALIGN_BEGIN_FREQUENCY)
                        {
                            frequencyPointsList.Add(frequencyPoint);
                        }
                    }
                }
            }
            return frequencyPointsList;
        }
        #endregion
    }

    #endregion
}
