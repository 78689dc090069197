namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Bit fields of the digitizer's command registers (extended module command register and the RF command register).
    /// </summary>
    internal enum eCommand : int
    {
        // extended module command bits (carrier register 0), numbered after ControlBF_Digitizer's fields
        SLUG_FLASH = 3, START_TEST_MODE, START_FIFO, CAL_TRIGGER, TRIG_SCHED, SCHED_RESET, PLAYBACK_MODE, RFCM_RESET,
        /// <summary>
        /// Implicit numbering runs on from SLUG_FLASH = 3, so DIGITIZER_RESET is 11 and ABORT 12,
        /// and inserting a member above them shifts both. Both groups share one value space, so
        /// RFCM_RESET (10) equals RF_HARMONIC_COUNT_RESET and DIGITIZER_RESET (11) equals
        /// DIGITIZER_START.
        /// </summary>
        DIGITIZER_RESET, ABORT,
        // common command register bits: ids of CommandBF_Digitizer, so that SyncAssert, UserEvent, Resume and the
        // ForceSyncIdle bits sit where ReceiverCommand (and the receiver's hardware simulation) has them, and ABusStart
        // on bit 22, which the simulation answers with the ABus-complete event
        RF_RESET = 0, RF_SYNTH_UPDATE = 1, RF_HARMONIC_COUNT_RESET = 10, RF_CHANNEL_CAL_START = 3, RF_AUTO_SYNC_ENABLE = 4,
        /// <summary>
        /// Every member of this group has an explicit value and they are not in order. A new member
        /// without one would take the previous member's value plus one and could land on a bit
        /// already in use.
        /// </summary>
        RF_FREQ_SELECT = 5, RF_LOCAL_OSCILLATOR_ENABLE = 7, RF_SWEEP_START = 8, GAIN_GLITCH_TEST = 9, SYNTH_R_UPDATE = 2,
        DIGITIZER_START = 11, RF_SYNTH_R_MOD = 12, RF_GAIN_OVERRIDE = 15, RF_SYNTH_N_MOD = 13, RF_ADC_SRC_SEL = 14,
        RF_BAND_OVERRIDE = 16, RF_BAND_SELECT = 17, RF_HARMONICS_MODE = 20, RF_DEFAULT = 21, RF_BIASES_DEFAULT = 18,
        MOD_ADC_SRC_SEL = 6, MOD_SINGLE_TONE = 19, PWRCNTRL_ENABLE = 22, TEST_ANALOG_BUS_ENABLE = 23, LEGACY_RF_INPUT = 24,
        NO_5V_TEST = 26, RF_INPUT_SEL = 25, MOD_SPECTRAL_INV = 27, OUTPUT_PWR_ENABLE = 28, ADC_PWR_ENABLE = 29,
        ADC_PWR_ON = 30, RF_MODULE_RESET = 31,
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
