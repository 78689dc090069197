namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    /// <summary>
    /// The downconverter board's parts as its slug event and status registers number them.
    /// </summary>
    public static class DownConverterModule
    {
        /// <summary>
        /// Bit positions of the synthesisers' lock/unlock events in the slug event and status registers.
        /// </summary>
        public enum DownConverterSubModules
        {
            /// <summary>
            /// These values are bit positions, so Lo1PLL is mask 0x4 and Lo2PLL is mask 0x8.
            /// </summary>
            Lo1PLL = 2,
            Lo2PLL = 3
        }
    }

    /// <summary>
    /// The downconverter's I/Q LO-nulling bias DACs, in the order of the nulling data.
    /// </summary>
    public enum BiasDAC
    {
        /// <summary>
        /// The LO-nulling query result is indexed by these values, so they must stay 0 to 3.
        /// </summary>
        ip = 0,
        iin = 1,
        qp = 2,
        qn = 3
    }

    /// <summary>
    /// Low-band signal paths (not supported by this downconverter).
    /// </summary>
    public enum LowbandPaths
    {
        Default = 0
    }

    /// <summary>
    /// High-band signal paths (not supported by this downconverter).
    /// </summary>
    public enum HighbandPaths
    {
        Default = 0
    }

    /// <summary>
    /// A receiver downconverter board.
    /// </summary>
    public interface IDownconverter
    {
    }
}
