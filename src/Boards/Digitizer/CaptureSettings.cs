/*
 * Holds digitizer capture settings with per-channel values in a two-entry array; Clone returns a
 * copy whose channel entries are separate objects from the source's.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    public class CaptureSettings : ICloneable
    {
        public CaptureSettings()
        {
            // Both channel entries are created up front, so Channel[0] and Channel[1] are present
            // after construction.
            Channel = new ChannelCaptureSettings[2];
            Channel[0] = new ChannelCaptureSettings();
            Channel[1] = new ChannelCaptureSettings();
        }

        public ChannelCaptureSettings[] Channel { get; internal set; }

        internal int InFilterDecimation { get; set; }
        public bool MultiCaptureMode { get; internal set; }

        public Agilent.ModularInstruments.M9214.MoonstoneAPI.SyncConnections SyncConnection { get; internal set; }

        /// <summary>
        /// MemberwiseClone alone would share the Channel array with the source; a new array with
        /// per-channel clones keeps edits to the copy's channels from reaching the source.
        /// </summary>
        public object Clone()
        {
            CaptureSettings retVal = (CaptureSettings)this.MemberwiseClone();
            retVal.Channel = new ChannelCaptureSettings[2];
            retVal.Channel[0] = (ChannelCaptureSettings)Channel[0].Clone();
            retVal.Channel[1] = (ChannelCaptureSettings)Channel[1].Clone();
            return retVal;
        }
    }

    public class ChannelCaptureSettings
    {
        /// <summary>
        /// Internal, so code outside this assembly gets channel settings only through
        /// CaptureSettings.
        /// </summary>
        internal ChannelCaptureSettings() { }

        public double SampleRate { get; internal set; }

        public int TriggerDelay { get; internal set; }

        public TriggerSources TriggerSource { get; internal set; }

        public int BlockSize { get; internal set; }

        public DataTypes OutputDataType { get; internal set; }

        public OutputDomains OutputDomain { get; internal set; }

        public double OffsetFrequency { get; internal set; }

        public int Pack { get; set; }

        public int CaptureOffset { get; set; }

        public int CaptureBlockIndex { get; set; }

        internal DataSelection InputDataSelect { get; set; }
        internal double InputSampleRate { get; set; }
        internal int OutFilterDecimation { get; set; }
        
        internal int Size { get; set; }
        internal double ScaleFactor { get; set; }
        internal DataSizes DataSampleSize { get; set; }

        internal Agilent.ModularInstruments.M9214.MoonstoneAPI.Filter.FilterShapes FilterShape { get; set; }
        internal FftWindows FftWindow { get; set; }

        internal int AppliedCaptureSize { get; set; }

        internal int DataLen { get; set; }
        internal int TrigDelayAdjust { get; set; }

        internal bool Enabled
        {
            get
            {
                // A channel counts as enabled whenever InputDataSelect is anything other than
                // Disabled.
                return this.InputDataSelect != DataSelection.Disabled;
            }
        }
                   
        internal object Clone()
        {
            // Copies each field as is; reached from CaptureSettings.Clone for both channels.
            return this.MemberwiseClone();   
        }
    }
}
