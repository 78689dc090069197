using System;
using System.Linq;
using System.Runtime.InteropServices;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    /// <summary>
    /// Members have no explicit values, so each register's enum value is its position: Control is 0
    /// and MuxEnable is 1. The addresses in the trailing notes are not encoded here, and inserting
    /// a member shifts every later value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum CarrierReg_BBG
    {
        Control,	                //	0x004000f0  control pins for clocking and softstart
	    /// <summary>
	    /// EnableDramRead and EnableDramWrite route data through this register's fields, and per
	    /// its note a change here does not take effect at once.
	    /// </summary>
	    MuxEnable,	                //	0x004000f8  source of data to all destination, must wait TBD usecs for change to take effect
	    MuxPause,	                //	0x00400100  source of data to all destination, change take effect on next arb cycle
	    MuxFlow,	                //	0x00400104  source of data to all destination, change take effect on next marker cycle
	    ControlStreamReg,	        //	0x00400110  control of internal control stream passage, change is immediate	
	    CS_Timer,	                //	0x00400118  timer used to time the period between control words	
	    Resume,		                //	0x0040011c  resume the arb after an embedded wait(0) control word is executed	
	    SignalSelect0,		        //	0x00400120  DDS frequency for option 002  setting this register to zero bypasses
	    SignalSelect1,		        //	0x00400124  DDS frequency for option 005 (internal, trueIQ)
	    LevelStretch, 		        //	0x00400128  Used to stetch the DAC scale factor	
	    SyncControl,		        //	0x0040012c  used with SyncMaster to control the clock and sync dividers
	    SyncConfig,		            //	0x00400130  used with SyncMaster to configure clock and sync frequencies
	    FeldsparMarkerMask,     //	0x00400134  setup marks for internal sysclk timing markers
	    FeldsparMarkDelayA,	    //	0x0040013c  setup delay for first feldspar marker
	    /// <summary>
	    /// Delays count DAC base clock periods of 1.258 ns, so 100 counts is about 125.8 ns.
	    /// </summary>
	    FeldsparMarkDelayB,	    //	0x00400140  setup delay for second feldspar marker (dac base clock = 1.258 nsec)
	    DacConstant,		        //	0x00400168  this register is used when noise source selection is constat
	    IOffsetPos,	                //	0x00400170  RS 1.125 offset added before IQmod but after DC correction
	    IOffsetNeg,	                //	0x00400178  RS 1.125 
	    ICommonModeA,		        //	0x00400180  this is the common mode I out for this target			
	    ICommonModeB,		        //	0x00400188  this is the common mode I out for this target	
	    QOffsetPos,		            //	0x00400190  RS 1.125 offset added before IQmod but after DC correction
	    QOffsetNeg,		            //	0x00400198  RS 1.125 
	    QCommonModeA,	            //	0x004001a0  this is the common mode Q out for this target			
	    QCommonModeB,	            //	0x004001a8  this is the common mode Q out for this target
	    CommonModeOutSetup,		    //	0x004001b0  setup for the I and Q differential to single-ended conversion
	    ICommonModeOut,		        //	0x004001b8  this is Iout common mode		
	    QCommonModeOut,	            //	0x004001c0  this is Qout common mode		

                                //          these six registers are used to c(ompletely control the DAC.
	    DacCntrl,		        //          these six registers are used to c(ompletely control the DAC.
	    DacICntrl,	            //          these six registers are used to c(ompletely control the DAC.
	    DacAux1Cntrl,	        //  4000 01e0  these six registers are used to c(ompletely control the DAC.
	    DacQCntrl,	            //  4000 01e8  these six registers are used to c(ompletely control the DAC.
	    DacAux2Cntrl,	        //  4000 01f0  these six registers are used to c(ompletely control the DAC.

	    /// <summary>
	    /// These registers pair with CommandBF_BBG.Reseed, whose note says writing 1 reloads the
	    /// noise LFSR seed.
	    /// </summary>
	    NoiseSeedUniform,		//	0x00400300  This is the uniform distribution noise generator seed
	    NoiseSeedNormal,		//	0x00400308  This is the normal distribution noise generator seed
	    SymbolMapControl,		//	0x00400310  This selects symbol mapping lookup tables
	    /// <summary>
	    /// The field layout is given by DownUpSamplingBF: two mode bits followed by two ten-bit
	    /// counts.
	    /// </summary>
	    DownUpSampling,		    //	0x00400318  This table is for down sampling count profile and iFFT concatenation repeat count
	    PeriodicMarkCount,		//	0x00400320  This register controls the periodic marker
	    PeriodicMarkOffset,		//	0x00400328  This register controls the periodic marker offset
	    SequenceAbortInterval,	//	0x00400330  This register controls the sequence abort interval counter
	    Trigger1Delay,		    //	0x00400338  This register controls the trigger 1 synchronization
	    Trigger2Delay,		    //	0x00400340  This register controls the trigger 2 synchronization
	    Trigger3Delay,		    //	0x00400360  This register controls the trigger 3 synchronization
	    Trigger4Delay,		    //	0x00400368  This register controls the trigger 4 synchronization
	    AppKeyLower,            //  0x00400370
	    AppKeyUpper,            //  0x00400378
	    HwKeyLower,             //  0x00400380
	    HwKeyUpper,             //  0x00400388
	    DramWriteAddr,		    //	0x00400390  address of first location to write	
	    DramReadAddr,		    //	0x00400394  address of first location read read	
	    /// <summary>
	    /// The length counts 64-bit words, so 416 bytes of samples is 52 words.
	    /// </summary>
	    DramReadLength,		    //	0x00400398  length of 64-bit words to read from DRAM	
	    DramConfig0,		    //	0x004003c0  basic SDRAM control parameters	
	    DramConfig1,		    //	0x004003c8  core memory interface timing	
	    DramConfig2,		    //	0x004003d0  SDRAM page and refresh specifications	
	    DramConfig3,		    //	0x004003d8  SDRAM row and charge timing specifications
	    DramConfig4,		    //	0x004003e0  SDRAM control
	    CntrlStreamStatus0,		//	0x004003e8  memory location info for control word 0
	    CntrlStreamStatus1,		//	0x004003f0  memory location info for control word 0
	    CntrlStreamStatus2,		//	0x004003f8  memory location info for control word 0
	    CntrlStreamStatus3,		//	0x00400400  memory location info for control word 0
	    CntrlStreamForward,		//	0x00400408  control word state of forward control - 8 forward, 8 embedded
	    ArbEmbCntrlStrmFwrd,	//	0x00400410  control word state of embedded stream forward
	    FeldsparPLLcore,		//	0x00400420  write the local register rather than the feldspar register
	    FeldsparPLLlvds,		//	0x00400428  write the local register rather than the feldspar register
	    FeldsparPLLdefaults,	//	0x00400430  command register to set up to send pll defaults
	    Dma1Free,		        //	0x00400438  memory location where the dma core is currently writing
	    Dma2Free,		        //	0x00400440  memory location where the dma core is currently writing
	    Dma3Count,		        //	0x00400448  memory location where the dma core is currently writing
	    Dma3Control4,		    //	0x00400450  memory location where the dma core is currently writing	
	    /// <summary>
	    /// A flag is reported only where its mask bit is also set (flags AND mask), so a zero mask
	    /// hides every error.
	    /// </summary>
	    Error,			        //	0x00400460  error flags come AND with mask
	    ErrorMask,	            //	0x00400468  error mask mask to local error flags	
	    SlugFlashLock,	        //	0x00400470  Used to disable changes to cal constants during instrument use	
	    SlugFlashCmd,		    //  0x00400478  Used to program the SLUG SCB Flash
        Temperature,            //  0x00400480  Current temp of instrument (in C)
        ClockGen,               //  0x00400488  Allows select of external ref freq and signal source
        SPISpeedControl,        //  0x00400490  Used to change speed of SPI clocking (tradeoff: speed vs stability)
        RfFlashSpiAddress,      //  0x00400498
        LedBlink,               //  0x004004a0
        SystemMonitorControl,   //  0x004004b0
    }

    /// <summary>
    /// Every field is marked WO, so each one is an action to write, not a setting to read back.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum CommandBF_BBG
    {
        /// <summary>
        /// The slug reply reaches the readback buffer only after this write, so the write must come
        /// before the read.
        /// </summary>
        SlugRegRead,    // WO   Causes the buffered reply from the slug command to be latched into the register readback buffer.
        ABusNext,       // WO   Clocks through all non-arb cores in the Soft start arb ram the modules should be quiet when this reg is written
        ABusStart,      // WO	Request the Arb to start when de-asserted, the bus will be released.
        ABusAbort,      // WO	Request the Arb to abort playback and drop the bus.
        ABusCtrl,       // WO	Request use of the source control bus.
        CmdAbort,       // WO    Causes the carrier to Abort all in-progress slot commands.
        UserEvent,      // WO    Causes a software event to be inserted into the resultant signals.
        /// <summary>
        /// Sync out stays asserted while this bit is set, so the bit has to be cleared to end the
        /// assertion.
        /// </summary>
        SyncAssert,     // WO	Asserts the sync out bits while its bit is set.
        ForceIdle,      // WO	Use to stop all operations.
        Reseed,         // WO    Set this bit to 1 to force a reloading of the noise LFSR seed.
        DramSpdRead,    // WO    Read the dram SPD data.
        SyncRefClk,     // WO    Aquire atomic lock to sync to local ref clock
        Resume,         // WO    Set this bit to 1 to force resume from embedded wait for subidivide control word
        UserEvent2      // WO    Causes a software event to be inserted into the generated signal
    }
    
    /// <summary>
    /// Widths from the notes: Address is 4 bits (0 to 15), Command 2 bits (0 to 3), and Data 6 bits
    /// (0 to 63), together filling D[11:0].
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum CommonModeOutSetupBF
    {
        Address,    //	translates to D[11:8]
        Command,    //	translates to D[7:6]
        Data,   //		translates to D[5:0]
    }
    
    /// <summary>
    /// These name the Control register's fields, as in Reg.Control.Field(ControlBF_BBG.DramEn).
    /// Members have no explicit values, so moving one changes its number.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ControlBF_BBG
    {
        LedGreen,           // RW	Controls how the green LED is driven if LedStatus = 1.
        LedRed,             // RW	Controls how the red LED is driven if LedStatus = 1.
        LedStatus,          // RW	Configures the LED control block to depend on the contents of the LedGreen and LedRed registers.
        JtagEnable,         // RW	Jtag signal gating, non zero enables jtag visibility
        /// <summary>
        /// SyncAssert and ForceIdle also exist in CommandBF_BBG. Here they are RW settings with
        /// values 4 and 5; there they are WO commands with values 7 and 8.
        /// </summary>
        SyncAssert,     //     0x0010  control of SyncOut signal via CommandStrb
        ForceIdle,          // RW	0 = normal generator operation
        SrcEn,              // RW	Control of SrcEn pin, overridden by forceidle bit in Command.
        /// <summary>
        /// EnableDramRead and EnableDramWrite set this to 1 only when it reads 0, then wait 1
        /// microsecond before writing a DRAM address.
        /// </summary>
        DramEn,             // RW	Control the DRAM enable pin. Must be set to 1 for reference signal reads and reference signal writes
        MrkFlowEn,          // RW	If 1, enable marker flow. Change takes effect on arb cycle boundary.
        SyncEn,             // RW	If 0, disable floating sync input while playing reference signals
        RFFlashPageSize,    // RW	If RFFlashPageSize is 0, SlugFlashCmd and SlugFlashStatus have 2048-byte buffers (1 Mbit Flash), otherwise, these buffers are 1024 bytes.
        PLLRSTDRVn,         // RW    Reset value is low during power up. This bit drives the NPLLRSTDRV pin of the LTC6950 and resets the PLL.
        FifoReset,          // RW    muxout pulse fifo core reset sb2pulse and pulse2sb are reset
        DacReset,           // RW    jesd204bRx  core reset jesdAssertResetOnDAC is asserted
        DcmReset,           // RW    jesd204bRx  core reset dcmAssertResetOnDAC is asserted
        FeldReset,          // RW	Feldspar core reset brd_fpga_dac_top_0 is reset
        FeldPllReset,       // RW	Feldspar PLL clocks reset brd_fpga_dac_top_0 is reset until the feldspar clocks locked flag is de-asserted
        FeldDmcReset,       // RW	Feldspar DMC core reset the astro dmc core is reset
        FeldIOClkRst,       // RW	Feldspar DMC IO CLK core reset the astro IO core clock is reset
                            //		PM aurora core reset
        EnableRelays,       // RW   This bit enables direct control of the filter switch relay through Mux Sel bits.
        /// <summary>
        /// Per the EnableRelays note, the filter switch follows these bits only while EnableRelays
        /// is set.
        /// </summary>
        MuxSel,             // RW	DDS frequency selection through filter switch
        PllCe,              // RW	Enable/disable Muxout PLL
        CryptEn,            // RW   Application Key Decipher Enable
        DisableTemp,        // RW	Disable temperature readback, PS_ON and related core and commands
        RfFpgaSoftReset,    // RW
        RfFpgaHardReset,    // RW
    }

    /// <summary>
    /// Per the note on CarrierReg_BBG.ControlStreamReg, changes to these fields take effect
    /// immediately.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ControlStreamRegBF_BBG
    {
        ArbCtrlFwrdEn,    // RW    If 1, send forward stream to forward control core.
        CtrlStrmFwrdEn    // RW    If 1, send forward stream to forward control core.
    }
    
    /// <summary>
    /// Declaration order is not bit order: PowerDwn (D[10]) comes before CurDir (D[9]), and Sign
    /// (D[7]) comes last.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DacAuxCntrlBF
    {
        Data,	//	translates to D[8]
        PowerDwn,   //		translates to D[10]
        CurDir,	//		translates to D[9]
        Sign,	// 	translates to D[7]
    }
    
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DacCntrlBF
    {
        zeroStuff,	// 	RW	0 means DAC is configured for zero stuffing, 1 means DAC is configured bypass zero stuffing. 
        DataClkDly,	//		RW	
        FilterModMode,	//		RW	
        InterpFactor,	//  RW	DAC 2 times interpolation filter mode. 00 means 1x interpolation, 01 means 2x interpolation, 10 means 4x interpolation, 11 means bypass the interpolation filter.
        QFirst,		//	RW	Sequence of I Q channel data. See ADI 98-core BSR for details.
        TxEnableInv,	//		RW
        DataClkInv,	// 	RW
        InverseSync,	//		RW
        DataClkDlyEn,	//		RW
        ReadMode,	//	RW	Interleaved mode = 00, concatenate mode = 01,  interleaver fully bypassed = 10. In concatenate mode, the data is read a whole channel followed by a whole channel data, in the order of  channel0, channel1, channel2, and channel 3.
        SinglePort,	//	RW	Dual channel mode = 0, single channel mode = 1
        DataFormat,	// 	RW	Binary mode = 0, twos complement mode = 1 (rather not affect this) 
    }
    
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DacConstantBF
    {
        I,  // Unsigned 16 bits are positioned in the lower half of the register
        Q,  // Unsigned 16 bits are positioned in the lower half of the register
    }
    
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DacIQCntrlBF
    {
        Gain,	//	RW	Q invert and I invert control gain of the main DAC channels.
        PowerDwn, //	RW	Q invert and I invert control main DAC channel power down.
        Sleep,	//	RW	Q invert and I invert control main DAC channel sleep.
    }
    
    /// <summary>
    /// Widths from the notes are 2 bits for UpMode and 10 bits each for UpCount and AccumCount, so
    /// a count above 1023 does not fit its field.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DownUpSamplingBF
    {
        UpMode,         // 1:0
        UpCount,                // 11:2  (0 to 1023)
        AccumCount              // 21:12 (0 to 1023)
    };

    /// <summary>
    /// Unlike the other field enums here, this one is public. It is used as
    /// Reg.Dma3Control4.Field(DmaControl4BF.Abort), and the hex values in the notes are single bits
    /// for the first six members.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum DmaControl4BF
    {
        Bar,	        //	0x00000001	0, 8, 10  Writing a value of 2 to the corresponding 3-bit value, selects the BAR for Descriptor, Start Address, and Completion Status respectively.  Bit 9 displays the BAR for the Dma Control 1, and is read-only.  This allows the transfer process to preload a descriptor with non-zero first byte plus check DMA status for completion (128-BYTE BLOCK TRANSFERS)
        Type,	        //	0x00000002	1, 17, 18  When this field is a 0 (Blocking), the Descriptor is loaded into the internally from bytes 2 through 15.  When this field is a 1 (Scatter-Gather), Descriptors are fetched autonomously, when available, from address supplied in bytes 2, 3, and 12.
        Direction,	    //	0x00000004	2, 0, 16  Selects the mode of the DMA controller. Host-to-PP mode (host memory to app registers)=1,Host-from-PP mode (app registers to host memory)=0.
        ScatterGather,  //	0x00000008	3, 3  Corresponding DMA control 1 bit displays the internally calculated scatter region, but the underlying bit is read-only.
        /// <summary>
        /// EnableDramRead writes 1 here after clearing the processor sources and before enabling
        /// the DRAM-to-processor route.
        /// </summary>
        Abort,	        //	0x00000010	4, 16, 26  Request that the current transfer terminate without generating a completion signal, or asserting the status clear bits.  A pending request that has not started is also aborted.   It can then be used to initiate the new transfer, setting the queue descriptor after setting the other values.
        Start,		    //	0x00000020	5, 17, 27  If a blocking transfer, this value is also loaded into the Start bit of the DMA Control 1 register.  When this transfer bit is a 1, the DMA controller issues write commands until the byte count goes to zero.  If the block count is also non-zero, an interrupt is generated.  When the byte count is zero and the block count goes from 1 to 0, Status of 1 and Abort flag are both set.  This bit returns to 0 when the current transfer is completed.  For scatter-gather mode, this bit position only has significance in the value placed in the descriptor located in host memory.
        MemoryFlush     //          Flush all memory
    }
    
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DramConfig0BF
    {
        Reg, // Carrier core registration mode: 0 for unregistered mode, 1 for registered mode
        /// <summary>
        /// The sense is inverted: 0 selects the longer burst of 8, and 1 the shorter burst of 4.
        /// </summary>
        BurstLen, // Burst length: 0 for 8, 1 for 4
        BurstType, // Burst type: 0 for sequential, 1 for interleaved
        DrvStrength, // DRAM I/O driver strength: 0 for normal, 1 for lower (weaker) 
        RedundantDQS, // Redundant DQS enable: 0 for disable, 1 for enable
        Termination, // Termination: 00 for ODT off, 01 for 75 ohms, 10 for 150 ohms, 11 for 50 ohms
        PwrDwn, // Power Down: 0 for normal operation, 1 for power down mode
        SDramOutDisable, // SDram Output Disable: 0 to disable, 1 to enable output
        TwoCycleTimingEn, // Two cycle timing enable: 1 for enable, 0 for disable
        TwoCycleTimingSel, // Two cycle timing select: 0 for full-half rate dram, 1 for half-quarter rate
        AutoRefresh, // Auto refresh mode enable: 1 for enable, 0 for disable
        ModeRegDelay, // DRAM mode register programming delay time: 1 for Tmrd, 0 for 1 cycle only 
        WrWr, // Write - Write turn-around delay: 1 for 3 cycles, 0 for 1 cycle only
        RdRd, // Read - Read turn-around delay: 1 for 3 cycles, 0 for 1 cycle only
        RdWr, // Read - Write turn-around delay: 1 for 2 cycles, 0 for 1 cycle only
        WrCs0, // Write - Other chip select turn - around delay: 1 for 5 cycles, 0 for 1 cycle only
        WrCs1, // Write - Other chip select turn - around delay: 1 for 5 cycles, 0 for 1 cycle only
        RdCs0, // Read - Other chip select turn - around delay: 1 for 3 cycles, 0 for 1 cycle only
        RdCs1, // Read - Other chip select turn - around delay: 1 for 3 cycles, 0 for 1 cycle only
    }

    /// <summary>
    /// Each field stores its count minus one, so a CAS latency of 6 cycles is written as 5 and 10
    /// column address bits as 9.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DramConfig1BF
    {
        rcd, // Row to column delay cycle count (t(rcd) - 1 cycle) 
        rrd, // Row to row delay cycle count (t(rrd) - 1 cycle) 
        rp, // Row precharge time cycle count (t(rp) - 1 cycle) 
        rtp, // Read to precharge time cycle count (t(rtp) - 1 cycle) 
        cl, // CAS latency cycle count (Latency - 1 cycle) 
        al, // Additive latency cycle count (t(al) - 1 cycle) 
        wr, // Write recovery cycle count (t(wr) - 1 cycle) 
        wtr, // Internal write to read turn-around delay cycle count (t(wtr) - 1 cycle) 
        cbits, // Column address bit count (Cbits - 1 bit) 
        rbits, // Row address bit count (Rbits - 1 bit) 
        bbits // Bank address bit count (Bbits - 1 bit) 
    }

    /// <summary>
    /// The same minus-one rule applies: a refresh period of 7800 cycles is written as 7799.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DramConfig2BF
    {
        refreshPeriod, // Refresh period cycle count (t(REFI) - 1 cycle)
        rfc, // Auto Refresh to Active/Auto Refresh command period cycle count (t(rcf) - 1 cycle)
        xsnr, // Exit Self Refresh to non-Read command cycle count (t(xsnr) - 1 cycle)
    }

    /// <summary>
    /// These fields also store their count minus one, and per its note faw applies only to DDR3
    /// parts.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DramConfig3BF
    {
        startupDelay, // DRAM power-up delay cycle count (Startup delay - 1 cycle)
        rc, // Active to Active command period cycle count (t(rcf) - 1 cycle)
        ras, // Row activate time cycle count (t(ras) - 1 cycle)
        faw, // [Valid for DDR3 only] Four Bank Active Window cycle count (t(fcw) - 1) (Tfaw in DDR3 DRAM)
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DramConfig4BF
    {
        init, // 	RW	Carrier core auto DRAM initialization. 
        ldelayRst, // 	RW	Carrier core idelay / phaser0 reset: 0 to clear reset state, 1 to assert reset.
        dcmRst, // 	RW	Carrier core DCM reset: 0 to clear reset state, 1 to assert reset.
        selfRefresh, // 	RW	Self refresh mode
        pwrDown, // 	RW	DRAM power down: 1 for power down, 0 for normal operation - same function as DRAM controller power down
        /// <summary>
        /// This field acts on a rising edge, so a 0-to-1 transition triggers it and holding the
        /// level does not.
        /// </summary>
        AltCfg, // 	RW	Toggle on rising edge to change to the opposite parameter configuration base on lowerSpeed value - triggers autocalib core
       	dllDisable // 	RW	Deasserted while in program mode. Asserted while in startup mode. Asserting this signal causes the dll to go through initialization.
    }
}
