/*
 * Creates IF-response alignment data with the alignment span narrowed to 60 MHz–6.0 GHz. Software
 * bands 0 to 5 use a fixed 5 MHz frequency step, and every other band takes the base step.
 */
using System;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    internal class AlignDataCreateIFResponse_12 : AlignDataCreateIFResponse_11
    {
        /// <summary>
        /// Low frequency hardware work under low cut off resolution
        /// It is only for bands 600MHz low pass filter
        /// </summary>
        private const double LOW_FREQUENCY_RESOLUTION = 5e6;

        /// <summary>
        /// In the table HwModulator_12 passes in, these software bands cover 55 MHz up to 400 MHz.
        /// </summary>
        private double[] LOW_FREQUNCY_BANDS = { 0, 1, 2, 3, 4, 5 };

        internal AlignDataCreateIFResponse_12(FilterSelection[] table, double[] guaranteeBands4Align) : base(table, guaranteeBands4Align)
        {
        }

        protected override void InitConstGurranteeBands()
        {
            ALIGN_BEGIN_FREQUENCY = 60e6; 
            ALIGN_END_FREQUENCY = 6.0e9; 
        }

        #region Properties

        protected override double FrequencyStep(IOrderedEnumerable<FilterSelection> bands4Alignment, FilterSelection currentFilterSelection, int indexFilter)
        {
            // Contains compares the band number as a double, so band 5 matches and band 6 falls
            // through to the base step.
            return LOW_FREQUNCY_BANDS.Contains(currentFilterSelection.SoftwareBandNumber) ? LOW_FREQUENCY_RESOLUTION : base.FrequencyStep(bands4Alignment, currentFilterSelection, indexFilter);
        }
        #endregion Properties
    }
}
