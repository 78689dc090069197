/*
 * Names the bit fields of three ADF registers: control, N counter and R counter.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ADFControlBF
    {
        CorePowerLvl,
        CounterReset,
        MuxOutCtrl,
        PhaseDetPolarity,
        CPThreeState,
        CPGain,
        MuteTillLd,
        PowerLevel,
        CurrentSet1,
        CurrentSet2,
        Powerdown,
        Prescaler,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ADFNCountBF
    {
        ACounter,
        BCounter,
        /// <summary>
        /// CPGain also appears in ADFControlBF, but the two are distinct members of distinct enum
        /// types.
        /// </summary>
        CPGain,
        Div2,
        Div2Select,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ADFRCounterBF
    {
        RefCounter,
        PulseWidth,
        LockDetPrec,
        TestMode,
        BandSelectClk,
    }
}
