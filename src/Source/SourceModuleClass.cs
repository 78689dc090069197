/*
 * Declares nested types shared across the source module's other parts: flag bits naming which
 * settings changed, flash layout constants, a plain snapshot of state, and enums for submodules,
 * modulator type and RF blanking behaviour. None of these types carries logic; their numeric
 * values matter wherever they are cast or stored.
 */
using System;
using Agilent.SA.BackusDsp;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DeviceDriver;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Firmware;
using Agilent.ModularInstruments.Interop;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Core.Platform;
using Agilent.ModularInstruments.Core.License;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.Core.Firmware;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public partial class SourceModule:CommonParentModule,Modulation.IArbSequence,IModule,IInstrument,ISource,IModuleService,IImpairments
    {
        /// <summary>
        /// Each setting owns one bit, so several changes can be OR-ed together, and All sets every
        /// bit of the 32-bit value. The last three members are aliases sharing the bits of
        /// OutputPort, PowerLevel and RmsModulation, so testing either name gives the same result.
        /// </summary>
        [Flags()]
        private enum PropertyChanged : uint
        {
            None                = 0,
            All                 = 0xffffffff,
            Frequency           = 1 << 0,
            PowerLevel          = 1 << 1,
            IQModulatorEnabled  = 1 << 2,
            OutputPort          = 1 << 3,
            IQDriveLevel        = 1 << 4,
            RmsModulation       = 1 << 5,
            Use128TapsFilter    = 1 << 6,
            FrequencyCorrection = 1 << 7,
            ResidualErrorCorrection = 1 << 8,
            Ucap                = 1 << 9,
            RF_OutputPort       = OutputPort,
            RfSourcePowerLevel  = PowerLevel,
            RMS_Modulation      = RmsModulation
        }

        private enum SimpleFlashBlocks : int
        {
            /// <summary>
            /// 0x20000 equals 131072 bytes.
            /// </summary>
            BasicFileSystemBlockSize = 0x20000, // 128K
            BasicFileSystemBlock = 96,
            BasicFileSystemSize = 31
        }
        /// <summary>
        /// A mutable snapshot of source settings in public fields, with no validation and no
        /// defaults beyond those of the field types. Triggers is an array reference, so a shallow
        /// copy of the object shares the same array.
        /// </summary>
        public class SourceModuleState
        {
            public Int32 LockBand;
            public Int32 LockSoftwareBand;
            public Boolean UseRfResponseCorrection;
            public Boolean UseRfGainCorrection;
            public Boolean UseRfCalTables;
            public Boolean UseIfCorrection;
            public Boolean UseOnly1TapIqMapCal;
            public Boolean UseResidualErrorCorrection;
            public Boolean UseTemperatureCorrection;
            public Boolean UseVCOTuningCorrection; 
            public Boolean EnableCalFilter;
            public Boolean HoldCalFilter;
            public Boolean UseIQMapCalOffsetCorrection;
            public Int32 IQDriveLevel_nmdB;
            public Boolean RfChannelLock;
            public Boolean UseFixtureLossCorrection;
            public Boolean UseCalDiskFile;
            public Boolean EnableLOPllBWSelection;
            public Boolean EnableHmc833RefSelection;
            public Boolean Use128TapsFilter;
            public Double Frequency;
            public Double PowerLevel;
            public Boolean IQModulationOn;
            public Boolean OutputEnabled;
            public Boolean OnlySelectCalData;
            public RFIOPort PortOut;
            public eRfBlankingMode RfBlankingMode;
            public eRfBlankingTriggerSource RfBlankingTriggerSource;
            public double RmsModulation;
            public ICoreTrigger[] Triggers;
        }
        public enum SourceSubModules
        {
            BBG,
            Modulator,
            RFIO
        }
        public enum eModulatorType
        {
            None = 0,
            Hitite = 1,
            ADI = 2
        }

        public enum eRfBlankingMode
        {
            None = 0,
            Fast = 1,
            Full = 2,
            /// <summary>
            /// Low is an alias of Fast with the value 1, so the two cannot be told apart once
            /// stored, and ToString may return either name.
            /// </summary>
            Low = Fast
        }

        /// <summary>
        /// Not marked [Flags], yet All equals 3, the bitwise OR of TxPort and HdPort.
        /// </summary>
        public enum eRfBlankingEnhance
        {
            Disable = 0,
            TxPort = 1,
            HdPort = 2,
            All = 3
        }
        /// <summary>
        /// The four C2S_USER values run from 0 to 3 in order, and SoftTrigger follows them as 4.
        /// </summary>
        public enum eRfBlankingTriggerSource
        {
            C2S_USER2 = 0,
            C2S_USER3 = 1,
            C2S_USER4 = 2,
            C2S_USER5 = 3,
            SoftTrigger = 4
        }

    }
}
