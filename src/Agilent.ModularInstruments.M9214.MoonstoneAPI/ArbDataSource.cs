namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Sources of data that can be played at the DAC.
    /// </summary>
    public enum ArbDataSource
    {
        /// <summary>
        /// The on-chip Block RAM
        /// </summary>
        BlockRam = 0,
        /// <summary>
        /// The SDRAM
        /// </summary>
        Dram = 1,
        /// <summary>
        /// An internal normally-distributed random noise source
        /// </summary>
        GaussianNoise = 2,
        /// <summary>
        /// An internal uniformly-distributed random noise source
        /// </summary>
        UniformNoise = 3,
        /// <summary>
        /// The control stream embedded inside of the data stream.
        /// </summary>
        Control = 4,
    }
}
