using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation {

    /// <summary>
    /// TRx module virtual memory configuration settable options
    /// 0 - 1 MB
    /// 1 - 2 MB
    /// 2 - 5 MB
    /// 3 - 10 MB
    /// 4 - 20 MB
    /// 5 - 40 MB
    /// </summary>
    [ComVisible(false)]
    internal enum MemorySizeOption {
        /// <summary>
        /// Option numbers are not megabytes. M05 is option 2 (5 MB), not 5.
        /// </summary>
        M01 = 0,
        M02 = 1,
        M05 = 2,
        M10 = 3,
        M20 = 4,
        M40 = 5
    }
}
