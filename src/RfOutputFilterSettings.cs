/*
 * Holds one RF output band's settings: band number, start frequency and passband in hertz, filter
 * setting codes, and a mixer-channel flag.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    internal struct RfOutputFilterSettings
    {
        internal int HardwareBandNumber;
        internal double StartFrequency_Hz;
        internal double MaxPassBand_Hz;
        internal int LOFilterSetting;
        internal int OutFilterSetting;
        internal int RfHpfSelRfChannelLowSetting;
        internal double ReservedDriveLevelForCoeScale;
        internal bool IsMixerChannel;
    }
}
