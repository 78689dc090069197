namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Bit fields of the digitizer's command registers (extended module command register and the RF command register).
    /// </summary>
    internal enum eCommand : int
    {
        // extended module command bits (carrier register 0), numbered after ControlBF_Digitizer's fields
        SLUG_FLASH = 3, START_TEST_MODE, START_FIFO, CAL_TRIGGER, TRIG_SCHED, SCHED_RESET, PLAYBACK_MODE, RFCM_RESET,
        DIGITIZER_RESET, ABORT,
        // common command register bits, in the order of the command table
        RF_RESET = 0, RF_SYNTH_UPDATE, RF_HARMONIC_COUNT_RESET, RF_CHANNEL_CAL_START, RF_AUTO_SYNC_ENABLE, RF_FREQ_SELECT,
        RF_LOCAL_OSCILLATOR_ENABLE, RF_SWEEP_START, GAIN_GLITCH_TEST, SYNTH_R_UPDATE, DIGITIZER_START, RF_SYNTH_R_MOD,
        RF_GAIN_OVERRIDE, RF_SYNTH_N_MOD, RF_ADC_SRC_SEL, RF_BAND_OVERRIDE, RF_BAND_SELECT, RF_HARMONICS_MODE, RF_DEFAULT,
        RF_BIASES_DEFAULT, MOD_ADC_SRC_SEL, MOD_SINGLE_TONE, PWRCNTRL_ENABLE, TEST_ANALOG_BUS_ENABLE, LEGACY_RF_INPUT,
        NO_5V_TEST, RF_INPUT_SEL, MOD_SPECTRAL_INV, OUTPUT_PWR_ENABLE, ADC_PWR_ENABLE, ADC_PWR_ON, RF_MODULE_RESET,
    }

    /// <summary>
    /// Bit fields of the digitizer's status register.
    /// </summary>
    internal enum eStatusReg : int
    {
        SYNTH_READY, SLUG_DONE, DAC_CAL,
    }

    /// <summary>
    /// Bit fields of the ADC control register.
    /// </summary>
    internal enum eAdcCtrl : int
    {
        ADC_READ_EN, ADC_READ_ADDR, ADC_SAMP_SEL, ADC_SPI_SEL,
    }

    /// <summary>
    /// Capture modes of the fast-capture memory.
    /// </summary>
    internal enum CapMode : int
    {
        Single = 0,
        Fifo = 1,
        Histogram = 2,
        Sequential = 3,
    }

    /// <summary>
    /// Direction of a peer-to-peer data stream.
    /// </summary>
    internal enum eIoDir : int
    {
        Consumer = 0,
        Producer = 1,
    }

    /// <summary>
    /// Indexes of the module's PXI sessions (see CreatePxiSessions of the modules).
    /// </summary>
    internal static class ModuleAddressSpace
    {
        /// <summary>The register session.</summary>
        public const int Registers = 0;
        /// <summary>The session that streams the Feldspar output (DATA pipe).</summary>
        public const int FeldsparOutput = 3;
    }
}
