namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Model codes (PCI device IDs) of the transceiver's modules, as the session reports them.
    /// The generic codes are those the simulated modules are created with: they are the first supported transceiver's.
    /// </summary>
    public enum ModuleNameDeviceID
    {
        M943x_Receiver = 0x4301,
        M943x_Source = 0x4302,
        M9420A_Receiver = 0x4201,
        M9420A_Source = 0x4202,
        M9421A_Receiver = 0x4211,
        M9421A_Source = 0x4212,
        /// <summary>
        /// The generic and module aliases share the M943x values, so a value read back cannot tell
        /// an alias from the M943x name.
        /// </summary>
        TRX10_TD10_GENERIC_RECEIVER = M943x_Receiver,
        TRX10_TD10_GENERIC_SOURCE = M943x_Source,
        ReceiverModule = M943x_Receiver,
        XSGModule = M943x_Source,
    }
}
