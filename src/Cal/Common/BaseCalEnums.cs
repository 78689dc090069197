/*
 * Holds small calibration enums for a reason code, the status of calibration data, where it is
 * stored and how it is checked. In ValidationModes, Off is an alias of None, and both are 0.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal enum Reason
    {
        AsRequested,
        FactoryNotAvailable,
        UserNotAvailable,
        FactoryIncompatible,
        UserIncompatible,
        ErrorReadingRequested
    }

    public enum CalDataStatus
    {
        Unknown,
        Invalid,
        Default,
        Valid
    }

    public enum CalStorageLocations
    {
        User,
        Factory
    }

    public enum ValidationModes
    {
        None,
        Complete,
        Quick,
        Off = None
    }
}
