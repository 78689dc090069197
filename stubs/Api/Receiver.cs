// Stands in for the instrument API's receiver interfaces and enums (Agilent.ModularInstruments.Receiver).
using System;

namespace Agilent.ModularInstruments.Receiver
{
    /// <summary>The receiver module, as a host program sees it.</summary>
    public interface IReceiver : IModule { }

    /// <summary>The receiver's scenario (list) settings.</summary>
    public interface IReceiverScenario { }

    /// <summary>The channel filter of an acquisition.</summary>
    public interface IChannelFilter
    {
        double Alpha { get; set; }
        double Bandwidth { get; set; }
        ChannelFilterShapes Shape { get; set; }
    }

    /// <summary>The averaging of an IQ acquisition.</summary>
    public interface IIQAveraging
    {
        IQAveragingType AveragingType { get; set; }
        int Count { get; set; }
        int Period { get; set; }
    }

    /// <summary>The settings of an IQ acquisition.</summary>
    public interface IIQAcquisition
    {
        IIQAveraging Averaging { get; }
        double SampleRate { get; set; }
        int Samples { get; set; }
        SampleWordSize SampleSize { get; set; }
        void Validate();
    }

    /// <summary>The settings of a power acquisition.</summary>
    public interface IPowerAcquisition
    {
        double Bandwidth { get; set; }
        double Duration { get; set; }
        IChannelFilter ChannelFilter { get; }
    }

    /// <summary>The averaging of a spectrum acquisition.</summary>
    public interface ISpectrumAveraging
    {
        SpectrumAveragingTypes AveragingType { get; set; }
        int Count { get; set; }
        double Duration { get; set; }
        double Overlap { get; set; }
    }

    /// <summary>The settings of a spectrum acquisition.</summary>
    public interface ISpectrumAcquisition
    {
        double BasebandFrequency { get; set; }
        int Bins { get; }
        double ResolutionBandwidth { get; set; }
        double SampleRate { get; }
        int Samples { get; }
        double Span { get; set; }
        int TimeRecordSamples { get; }
        void Validate();
        void ComputeComplexSpectrum(double[] IQTime, double[] SpectrumOut, ref double FStart, ref double FDelta);
        void ComputePowerSpectrum(double[] IQTime, PowerUnits powerUnits, double[] SpectrumOut, ref double FStart, ref double FDelta);
    }

    /// <summary>The receiver's acquisition trigger settings.</summary>
    public interface IAcquisitionTriggers { }

    /// <summary>The information kept about an acquisition.</summary>
    public enum AcquisitionInfoTag { WasOverloadDetected }
    /// <summary>The kind of acquisition the receiver makes.</summary>
    public enum AcquisitionMode { IQ, Power, Spectrum }

    /// <summary>The shape of the receiver's channel filter.</summary>
    public enum ChannelFilterShapes
    {
        None, Rectangle, Gaussian, RaisedCosine, RootCosine,
        Root_Cosine = RootCosine,
    }

    /// <summary>The FFT window of a spectrum acquisition.</summary>
    public enum FftWindowShapes { None, Uniform, Hanning, Hamming, Blackman, FlatTop, Gaussian, KaiserBessel }

    /// <summary>The averaging of an IQ acquisition.</summary>
    public enum IQAveragingType { Off, Vector }

    /// <summary>The state of the receiver's list acquisition.</summary>
    public enum ListAcquisitionStatusEnum { }

    /// <summary>The units of a power spectrum.</summary>
    public enum PowerUnits { dBm, dBmPerHz, Watts }

    /// <summary>The receiver's preamplifier mode.</summary>
    public enum PreampModes { }

    /// <summary>The size of one returned IQ sample.</summary>
    public enum SampleWordSize
    {
        TwoByteReal, FourByteIQInt16,
        Short = FourByteIQInt16,
    }

    /// <summary>The averaging of a spectrum acquisition.</summary>
    public enum SpectrumAveragingTypes
    {
        None, Peak, Rms, PeakDuration, RmsDuration,
        Off = None,
    }

    /// <summary>What starts an acquisition or a waveform play.</summary>
    public enum StartTriggerType
    {
        Immediate, Internal, InternalTimer, ProgrammedTrigger,
        IMMEDIATE = Immediate,
        // PlayArbFile starts a .wfm play with Start, PlayArbFile_WAVEFORM with OFF: both mean "play now"
        Start = Immediate, OFF = Immediate,
    }
}
