using System.Linq;
using Agilent.ModularInstruments.Receiver;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    /// <summary>
    /// Kept out of COM exposure; only derived classes are handed out.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal abstract class Acquisition
    {
        #region Abstract members

        public abstract void Validate();

        /// <summary>
        /// Populates the Acquisition class properties with the defaults from the nXtReciever or uses the defaults as specified in the driver
        /// </summary>
        public abstract void DefaultSettings();

        #endregion

        /// <summary>
        /// Plain storage with no range check; subclasses reset it in DefaultSettings.
        /// </summary>
        public double BasebandFrequency { get; set; }
    }
}
