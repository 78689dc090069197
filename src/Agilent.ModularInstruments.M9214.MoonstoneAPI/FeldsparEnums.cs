namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Register ordinals run 0 to 60, ending with PllStatus. The aliases at the end add no new
    /// values; for example, ScaleA5 == ScaleA_Q == 18. Inserting a member before an aliased
    /// register moves the alias with it.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum eFeldsparReg
    {
        FilterMode1, // RW 32 
        FilterMode2, // RW 32 
        Ofdm, // RW 32 
        ModeA, // RW 32 
        LO1A_FineModulus, // RW 32 
        LO1A_FineFreq, // RW 32 
        LO1A_CoarseFreq, // RW 32 
        LO1A_DeltaFreq, // RW 32 
        LO2A_FineModulus, // RW 32 
        LO2A_FineFreq, // RW 32 
        LO2A_CoarseFreq, // RW 32 
        LO2A_DeltaFreq, // RW 32 
        PhaseNoiseA, // RW 32 
        ResA_FineModulus, // RW 32 
        ResA_FineTimeStep, // RW 32 
        ResA_CoarseTimeStep, // RW 32 
        ResA_TimeBumpRepeat, // RW 32 
        ResA_TimeBump, // RW 32 
        ScaleA_Q, // RW 32 
        ScaleA_I, // RW 32 
        MagThresholdA_0, // RW 32 
        MagThresholdA_1, // RW 32 
        DCOffsetA_Qin, // RW 32 
        DCOffsetA_Iin, // RW 32 
        DCOffsetA_Qout, // RW 32 
        DCOffsetA_Iout, // RW 32 
        ModeB, // RW 32 
        LO1B_FineModulus, // RW 32 
        LO1B_FineFreq, // RW 32 
        LO1B_CoarseFreq, // RW 32 
        LO1B_DeltaFreq, // RW 32 
        LO2B_FineModulus, // RW 32 
        LO2B_FineFreq, // RW 32 
        LO2B_CoarseFreq, // RW 32 
        LO2B_DeltaFreq, // RW 32 
        PhaseNoiseB, // RW 32 
        ResB_FineModulus, // RW 32 
        ResB_FineTimeStep, // RW 32 
        ResB_CoarseTimeStep, // RW 32 
        ResB_TimeBumpRepeat, // RW 32 
        ResB_TimeBump, // RW 32 
        ScaleB_Q, // RW 32 
        ScaleB_I, // RW 32 
        MagThresholdB_0, // RW 32 
        MagThresholdB_1, // RW 32 
        DCOffsetB_Qin, // RW 32 
        DCOffsetB_Iin, // RW 32 
        DCOffsetB_Qout, // RW 32 
        DCOffsetB_Iout, // RW 32 
        UClk_FineMod, // RW 32 
        UClk_FineTimeStep, // RW 32 
        UClk_CoarseTimeStep, // RW 32 
        UClk_TimeBumpRepeat, // RW 32 
        UClk_TimeBump, // RW 32 
        UClk_Period, // RW 32 
        NoiseConfig, // RW 32 
        NoiseSeed, // RW 32 
        Mark0, // RW 32 
        Mark1, // RW 32 
        Trig, // RW
        PllStatus, // RW
        // First registers of the register sets (RegSetIQ: Q, I; RegSetCFM: modulus, fine, coarse) and the LO phase registers
        ScaleA5 = ScaleA_Q,
        DCOffsetAin3 = DCOffsetA_Qin,
        DCOffsetAout3 = DCOffsetA_Qout,
        ScaleB7 = ScaleB_Q,
        DCOffsetBin7 = DCOffsetB_Qin,
        DCOffsetBout7 = DCOffsetB_Qout,
        ResamplerACoarse = ResA_FineModulus,
        ResamplerBCoarse = ResB_FineModulus,
        LO1ACoarse = LO1A_FineModulus,
        LO1BCoarse = LO1B_FineModulus,
        LO2ACoarse = LO2A_FineModulus,
        LO2BCoarse = LO2B_FineModulus,
        UserClockResamplerCoarse = UClk_FineMod,
        LOfa0 = LO1A_DeltaFreq,
        LOfa2 = LO2A_DeltaFreq,
        LOfb0 = LO1B_DeltaFreq,
        LOfb2 = LO2B_DeltaFreq,
    };

    /// <summary>
    /// Values are ordinals 0 to 13 in listed order, from Overload to JuncTemp.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum eFeldsparStatusReg
    {
        Overload,
        P2b,
        Db,
        Tb,
        P1b,
        P2a,
        Da,
        Ta,
        P1a,
        InputFilter,
        OutputFilter,
        UsrCk_ResTA, //Track and Address of Periodic timer
        UsrCk_Count, //B Count is 125 MHz counter, C count is 200MHz counter
        JuncTemp,
    };
}
