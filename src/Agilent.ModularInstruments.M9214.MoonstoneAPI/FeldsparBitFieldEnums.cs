namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Members take the values 0, 1, 2 and so on in listed order. The hex numbers in the trailing
    /// comments are register addresses, not the enum values.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum MarkBF
    {
                                    // these registers are writable directly in debug mode only
                                    // and are otherwise written through the markcontrol command
	    DelayFilt1Coef,		    //  0x40000400  Filter1 SPI delay register (delay register used to sync channel data at input to filters)
	    DelayFilt2Coef,		    //  0x40000408  Filter2 SPI delay register (delay register used to sync channel data at input to filters) 

	    DelayLO1Freq,		    //  0x40000410  LO1 Freq SPI delay register (delay register used to sync channel LO1 frequency data at PL1 reg)
	    DelayLO1Phase,		    //  0x40000418  LO1 Phase SPI delay register (delay register used to sync channel LO1 phase data)
	    DelayLO2Freq,		    //  0x40000420  LO2 Freq SPI delay register (delay register used to sync channel LO2 frequency data)
	    DelayLO2Phase,		    //  0x40000428  LO2 Phase SPI delay register (delay register used to sync channel LO2 phase data)

	    DelayResRatio,		    //  0x40000430  Resampler Rate Ratio SPI delay register (delay register used to sync channel resampler ratio data with PL2 reg)
	    DelayResTime,		    //  0x40000438  Resampler Time Current SPI delay register (delay register used to sync channel resampler time current data with PL3 reg)

	    DelayClkRatio,		    //  0x40000440  UsrClk ratio SPI delay register
	    DelayClkTime,		    //  0x40000448  UsrClk time SPI delay register

	    DelayModulation,		//  0x40000450  Channel A/B SPI delay register

	    DelayScales,		    //  0x40000458  Trigger 1 SPI delay register (delay register used to sync channel IQ scale factors with trigger and delay of markers)

	    DelayDCOffsets,		    //  0x40000460  Trigger 2 SPI delay register

	    ResetLO1Phase,		    //	0x00400000  reset the LO1 phase for OFDM synchronization			
	    ResetLO2Phase,		    //	0x00400040  reset the LO2 phase for OFDM synchronization			
	    ResetResTime,		    //	0x00400080  reset the resampler phase for OFDM synchronization			
	    ResetClkTime,		    //	0x004000c0  reset the USRCLK phase for OFDM synchronization			
	    ResetDeciCounter,		//	0x00400100  reset the decimator 1 count for OFDM synchroniation			
	    ResetFilt1FFTCnt,		//	0x00400140  reset the filter 1 FFT counter	
	    ResetFilt2FFTOFDMCnt,	//	0x00400180  reset the filter 2 OFDM and FFT counter	
	    ResetFilt2DeciCnt,		//	0x004001c0  reset the filter 2 N1 and N2 counter	
        CaptureStatus,          //  0x00400500  Status of acquisition capture buffer
        AutoArm,                //  0x00400508  Control step arm
    }

    /// <summary>
    /// Values are ordinals in listed order. Reordering or inserting members changes every value
    /// after that point.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum ModeBF
    {
        Mult2Select,
        Mult1Select,
        ScaleMode,
        BurstMode,
        DecimationOctaves,
        OutputType,
        FmScale,
        Modulation,
        ResamplerMode,
        ResamplerBW,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    enum NoiseConfigBF
    {
        NoiseMaskA,
        NoiseMaskB,
        CrestFactor,
        Rounding,
        UsrClkCoding,
        NoiseMaskClk,
        FifoThreshold,
        InputCoding,
        OutputCoding,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    enum OfdmBF
    {
        CyclicBufferLength,
        Offset,
        Direction,
    }

    /// <summary>
    /// Values run 0 to 18 in listed order, starting with version = 0.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum OverloadBF
    {
        version,
        K,
        InFiltInterp,
        ResA,
        ResB,
        DecA,
        DecB,
        InDCoffsetA,
        InDCoffsetB,
        InFiltA,
        InFiltB,
        Mult1A,
        Mult1B,
        Mult2A,
        Mult2B,
        OutFiltA,
        OutFiltB,
        OutDcOffsetA,
        OutDCOffsetB,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    enum PhaseNoiseBF
    {
        Nc,
        Mc,
        Nb,
        Mb,
        Na,
        Ma,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    enum PllStatusBF
    {
        Pll1,
        Pll2,
        Pll3,
    }

    /// <summary>
    /// Order matters: Trig_Fields aliases StartStateOutput (6) and StartStatusOutput (7), so
    /// inserting a member before them shifts those values too.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum TrigBF_fs
    {
        Immediate0,
        Immediate1,
        Arm0,
        Arm1,
        ClrMark0,
        ClrMark1,
        StartStateOutput,
        StartStatusOutput,
        ReseedResampler,
        AlignOut0,
        AlignOut1,
        CancelAlignOut,
        AlignIn0,
        AlignIn1,
        CancelAlignIn,
    }

    /// <summary>
    /// Trigger-register commands that latch the Feldspar state or status registers into the state buffer.
    /// </summary>
    enum Trig_Fields
    {
        /// <summary>
        /// This equals 6, the ordinal of StartStateOutput.
        /// </summary>
        GrabState = TrigBF_fs.StartStateOutput,
        GrabStatusRegValues = TrigBF_fs.StartStatusOutput,
    }

    /// <summary>
    /// C = 0 and B = 1. eFeldsparStatusReg.UsrCk_Count describes both counters.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum UsrCk_CountBF
    {
        C,
        B,
    }
}
