// Stand-in for System.Windows.Threading.Dispatcher (the WPF GUI dispatcher a calibration window may hand to AlignMgr).
using System;

namespace System.Windows.Threading
{
    /// <summary>Runs delegates for a GUI thread; here there is no GUI thread, so they run on the caller's thread.</summary>
    public class Dispatcher
    {
        /// <summary>Runs method with args and returns its result.</summary>
        public object Invoke(Delegate method, params object[] args) { return method.DynamicInvoke(args); }
    }
}
