namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// What every instrument of the driver offers - the transceiver, its receiver and source modules and the
    /// factory (calibration) drivers: its identity and a reset.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>
        /// Gets the instrument's serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the instrument's model number.
        /// </summary>
        string ModelNumber { get; }

        /// <summary>
        /// Resets the instrument to its default state.
        /// </summary>
        void Reset();
    }
}
