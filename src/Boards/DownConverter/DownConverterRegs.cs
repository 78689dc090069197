/*
 * Names the down converter's RF register fields and the values they take, and declares two structs
 * that group frequency-conversion settings. Most field enums give every value explicitly, and the
 * rest number their fields from 0 by position. The value enums map each setting name to a small
 * integer, mostly 0 or 1.
 */
using Agilent.ModularInstruments;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum RfCmdBF : int
    {
    /// <summary>
    /// Explicit values 0–7. The two software triggers run downward, with SoftwareTrigger2 at 6 and
    /// SoftwareTrigger1 at 7.
    /// </summary>
    Refresh2LoPll                = 0,
    Refresh1Lo                   = 1,
    ResetTriggerDacReadP         = 2,
    Reset2LoNullDacReadP         = 3,
    Reset2LoPllRamReadP          = 4,
    Reset1LoRamReadP             = 5,
    SoftwareTrigger2             = 6,
    SoftwareTrigger1             = 7,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum RfCntrlBF : int
    {
    /// <summary>
    /// Explicit values 0–21 with no gaps. The SW and ATT entries are not in numeric name order:
    /// SW44 is 9, between SW39 (8) and SW40 (10).
    /// </summary>
    _2IFHighIFPath             = 0,             
    _2LoPLLEnable              = 1,             
    _1LoEnable                 = 2,             
    _2LoFilter                 = 3, 
    _2LoAT2                    = 4,        
    _3LoEnable                 = 5,             
    _2IFPath                   = 6,             
    InputFilter                = 7,  
    SW39                       = 8,           
    SW44                       = 9,           
    SW40                       = 10,          
    SW41                       = 11,          
    SW42                       = 12,           
    SW43                       = 13,          
    SW46                       = 14,          
    SW47                       = 15,          
    SW50                       = 16,          
    ATT10                      = 17,           
    SW51                       = 18,          
    SW52                       = 19,          
    SW54                       = 20,          
    SW55                       = 21,          
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum RfAbusCntrlBF : int
    {
    ABusSel                    = 0,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum RfAttenBF : int
    {
    /// <summary>
    /// Explicit values 0–15 with no gaps. RfInputAtt1 (6) and PreIFAtt (7) sit between the enable
    /// fields and ATT9 (8).
    /// </summary>
    ATT11                        = 0,             
    IFFilter                     = 1,             
    TriggerPowerEnable           = 2,             
    _2LoNullingEnable            = 3,             
    StepCalEnable                = 4,             
    PreampEnable                 = 5,
                                 
    RfInputAtt1                    = 6,
    PreIFAtt                       = 7,
                                 
    ATT9                         = 8,          
    ATT8                         = 9,          
    SW37                         = 10,          
    SW38                         = 11,          
    SW45                         = 12,          
    SW53                         = 13,          
    SW48                         = 14,          
    SW49                         = 15,          
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum Rf2LoNullDacRamBF : int
    {
       /// <summary>
       /// Numbered by position: Command 0, Address 1, Data 2.
       /// </summary>
       Command,
       Address,
       Data,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum RfCalPeriodBF : int
    {
       CalSoftEn,
       StepCalSelect,
       StepCalClkEnable,
    }

    /// <summary>
    /// Structure containing settings for double down converter.
    /// </summary>
    internal struct DoubleDownConversionSettings
    {
    /// <summary>
    /// A struct with public mutable fields, so assignment copies it and changing the copy leaves
    /// the original unchanged. A default instance has every bool false and every double 0.
    /// </summary>
    public bool _1MixEnable;
    public bool _2MixHighSide;
    public bool _3MixEnable;
    public IfFrequencies _2IF;
    public double _1LoFreq_Hz;
    public double _3LoFreq_Hz;
    public double _1LoOffsetMidFreq_Hz;
    public double _3LoOffsetMidFreq_Hz;
    }

    /// <summary>
    /// Structure containing output max band IFs.
    /// </summary>
    internal struct OutputIfFreq
    {
    /// <summary>
    /// One double per bandwidth field plus the second-IF selection. Like the struct above, it is
    /// copied on assignment and starts with every double at 0.
    /// </summary>
    public double bw160_OutputIfFreq_Hz;
    public double bw80_OutputIfFreq_Hz;
    public double bw40_OutputIfFreq_Hz;
    public double bw15_OutputIfFreq_Hz;
    public IfFrequencies _2stIF;
    }
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    // Values of the RfCntrlBF, RfAttenBF and RfCalPeriodBF bit fields.
    internal enum _2LoPLLEnableE { Disable = 0, Enable = 1 }
    internal enum _1LoEnableE { Disable = 0, Enable = 1 }
    internal enum _3LoEnableE { Disable = 0, Enable = 1 }
    /// <summary>
    /// Several of these enums name only 0, so any other value of that field has no name.
    /// </summary>
    internal enum _2IFPathE { FixedIF_2_4G = 0 }
    internal enum _2LoAT2E { ATT1 = 0 }
    /// <summary>
    /// The only three-valued setting here: its members are 0, 1 and 2 in declaration order.
    /// </summary>
    internal enum _2LoFilterE { Pass_0p05_to_0p6G = 0, Pass_0p05_to_6G = 1, Pass_0p05_to_8G = 2 }
    internal enum InputFilterE { Filter_0p36_to_3p4G = 0 }
    internal enum Att11E { ATT1_0 = 0 }
    internal enum IFFilterE { IfOut_3p8GHz_40MHzBW = 0 }
    internal enum PreIFAttE { ATT1_0 = 0 }
    internal enum RfInputAtt1E { ATT1_0 = 0 }
    internal enum PreampEnableE { PreampDisable = 0, PreampEnable = 1 }
    internal enum StepCalEnableE { DisableCalSource = 0, EnableCalSource = 1 }
    internal enum TriggerPowerEnableE { DisableInputPowerTrigger = 0, EnableInputPowerTrigger = 1 }
    internal enum _2LoNullingEnableE { Disable = 0, Enable = 1 }
    internal enum StepCalClkEnableE { StepCalPeriodClockDisabled = 0, StepCalPeriodClockEnabled = 1 }
    internal enum StepCalSelectE { LowFreqSelected = 0, HighFreqSelected = 1 }
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    // Values of the RfModeBF and RfUtilityBF bit fields.
    internal enum GPIO_DNC_RFIOE { GPIO_DNC_RFIO_LOW = 0, GPIO_DNC_RFIO_HIGH = 1 }
    /// <summary>
    /// Both enums are two-valued. GPIO_DNC_RFIOE uses 0 for low and 1 for high, and Trigger1SwitchE
    /// names the power-trigger switch 0 and the step-cal switch 1.
    /// </summary>
    internal enum Trigger1SwitchE { RfInputPowerTriggerSwitch = 0, StepCalSwitch = 1 }
}
