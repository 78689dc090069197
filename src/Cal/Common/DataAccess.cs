/*
 * Delegate types through which calibration code asks for measurements: a maximum sample rate, a
 * power reading at a frequency and expected level, and a block of complex IQ samples. The two
 * power delegates differ only in the type of precision, a double in one and an int in the other.
 */
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public delegate double MaxSampleRateDelegate();
    public delegate double PowerMeasDelegate(double frequency, double expectedLevel, double precision);
    public delegate double RcvrPowerMeasDelegate(double frequency, double expectedLevel, int precision);
    public delegate Complex[] IQCaptureMeasDelegate(double frequency, double expectedLevel, double sampleRate, int blockSize, int averages, double triggerDelay, bool settingFreeze);
}
