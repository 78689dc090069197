/*
 * Holds the digitizer board's register map as data, with nothing here but array construction. One
 * table pairs each register number with a second numeric value, an optional type ending in BF and,
 * on some rows, a RegType. Further tables split registers into numbered fields, each a single bit
 * or an inclusive bit span. BitFieldDef entries name their register number first, while
 * BitFieldDefBase entries carry only a field number, so they describe a layout without binding it
 * to a register. Instance tables are built per DigitizerRegDefs object; static ones, including
 * byte addresses written as word number times 4 (61*4 = 244), exist once per type.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using System.Linq;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// This class is used by the register addressing scheme and by the SCPI-based register handler if used 
    /// </summary>
    internal class DigitizerRegDefs
    {
        /// <summary>
        /// Lists registers 0 through 94 as RegDef entries. The first argument is the register
        /// number repeated in each row's leading annotation, and the second is a larger number that
        /// mostly grows with it, up to 131516 for register 92. Next comes a type ending in BF, or
        /// null where no type is attached. A fourth argument of RegType.WO, WO32 or WO16 appears on
        /// only some rows; the rest rely on whatever the constructor defaults to.
        /// </summary>
        internal RegDef[] RegDefs_Digitizer
        {
            // Each read of the property allocates a new array and new RegDef objects. A caller
            // that edits the returned array changes only its own copy, and reading the property
            // inside a loop repeats the whole allocation, so keep the result in a local when it is
            // used many times.
            get {
                // Array position equals the register number for every row except two: positions 64
                // and 65 hold registers 65 and 64, so code that picks a row by position instead of
                // by its first argument gets the other register for these two. Registers 60 and 61
                // share the second value 320. Types recur with a fixed spacing: MeasCtrlBF sits on
                // 13 and 21 with second values 64 and 108, a gap of 44, the same as the gap
                // between 72 and 116 for the MeasPeriodBF rows 15 and 23.
                return new RegDef[] {
/* 00,  00 */   new RegDef(  0,   4, typeof(ControlBF_Digitizer)),
/* 01,  04 */   new RegDef(  1,   8, typeof(MuxStreamBF)),
/* 02,  08 */   new RegDef(  2,  12, typeof(MuxStreamBF)),
/* 03,  0C */   new RegDef(  3,  16, typeof(MuxStreamBF)),
/* 04,  10 */   new RegDef(  4,  20, typeof(CommandExtBF), RegType.WO),
/* 05,  14 */   new RegDef(  5,  24, null),
/* 06,  18 */   new RegDef(  6,  28, typeof(EventBF_Digitizer)),
/* 07,  1C */   new RegDef(  7,  32, typeof(FeldsparMarkDelayBF), RegType.WO32),
/* 08,  20 */   new RegDef(  8,  36, typeof(FeldsparMarkDelayBF), RegType.WO32),
/* 09,  24 */   new RegDef(  9,  44, typeof(AdcCtrlBF)),
/* 10,  28 */   new RegDef( 10,  48, typeof(AdcTrigLevelBF)),
/* 11,  2C */   new RegDef( 11,  52, null),
/* 12,  30 */   new RegDef( 12,  56, null),
/* TRACE1 */
/* 13,  34 */   new RegDef( 13,  64, typeof(MeasCtrlBF)), //   capture start R/W
/* 14,  38 */   new RegDef( 14,  68, null),      //            wfm addr R/W
/* 15,  3C */   new RegDef( 15,  72, typeof(MeasPeriodBF)), // list start R/W
/* 16,  40 */   new RegDef( 16,  76, typeof(MeasMagStretchBF)),//# segments R/W
/* 17,  44 */   new RegDef( 17,  80, typeof(MeasBlocksBF)), // segment size R/W
/* 18,  48 */   new RegDef( 18,  84, typeof(MeasHistBF)),  //  trigger select R/W, hists R/W
/* 19,  4C */   new RegDef( 19,  88, null),                //    eventmon R
/* 20,  50 */   new RegDef( 20,  92, null),              
/* TRACE2  */
/* 21,  54 */   new RegDef( 21, 108, typeof(MeasCtrlBF)),
/* 22,  58 */   new RegDef( 22, 112, null),
/* 23,  5C */   new RegDef( 23, 116, typeof(MeasPeriodBF)),
/* 24,  60 */   new RegDef( 24, 120, typeof(MeasMagStretchBF)),
/* 25,  64 */   new RegDef( 25, 124, typeof(MeasBlocksBF)),
/* 26,  68 */   new RegDef( 26, 128, typeof(MeasHistBF)),
/* 27,  6C */   new RegDef( 27, 132, null),
/* 28,  70 */   new RegDef( 28, 136, null),
/* meas2  */
/* 29,  74 */   new RegDef( 29, 144, null),
/* VMON   */
/* 30,  78 */   new RegDef( 30, 148, typeof(SchedCtrlBF)),
/* 31,  7C */   new RegDef( 31, 152, typeof(CapRdCtrlBF)),
/* 32,  80 */   new RegDef( 32, 156, null),
/* 33,  84 */   new RegDef( 33, 160, typeof(CapRdAddrBF)),
/* 34,  88 */   new RegDef( 34, 164, typeof(CapWrCtrlBF)),
/* 35,  8C */   new RegDef( 35, 168, null),
/* 36,  90 */   new RegDef( 36, 172, null),
/* 37,  94 */   new RegDef( 37, 176, typeof(CapRdCtrlBF)),
/* 38,  98 */   new RegDef( 38, 180, null),
/* 39,  9C */   new RegDef( 39, 184, typeof(CapRdAddrBF)),
/* 40,  A0 */   new RegDef( 40, 188, typeof(CapWrCtrlBF)),
/* 41,  A4 */   new RegDef( 41, 192, null),
/* 42,  A8 */   new RegDef( 42, 196, null),
/* 43,  AC */   new RegDef( 43, 200, null),
/* 44,  B0 */   new RegDef( 44, 204, null),
/* 45,  B4 */   new RegDef( 45, 208, typeof(FastCapCtrlBF)), // MT1
/* 46,  B8 */   new RegDef( 46, 216, typeof(DramConfig0BF)), // MT1
/* 47,  BC */   new RegDef( 47, 220, typeof(DramConfig1BF)),
/* 48,  C0 */   new RegDef( 48, 224, typeof(DramConfig2BF)),
/* 49,  C4 */   new RegDef( 49, 228, typeof(DramConfig3BF)),
/* 50,  C8 */   new RegDef( 50, 232, typeof(DramConfig4BF)), // MT1
/* 51,  CC */   new RegDef( 51, 240, typeof(TagPushBF)),
/* 52,  D0 */   new RegDef( 52, 248, typeof(AdcTrigStretchBF)), //normal trigger hystersis
/* 53,  D4 */   new RegDef( 53, 252, typeof(SyncConfigBF)),
/* 54,  D8 */   new RegDef( 54, 272, null),
/* 55,  DC */   new RegDef( 55, 276, null),
/* 56,  E0 */   new RegDef( 56, 280, null),
/* 57,  E4 */   new RegDef( 57, 284, null),
/* 58,  E8 */   new RegDef( 58, 288, typeof(FreqDomainCtrlBF)),
/* 59,  EC */   new RegDef( 59, 304, null),
/* 60,  F0 */   new RegDef( 60, 320, typeof(SchedModFracBF)),
/* 61,  F4 */   new RegDef( 61, 320, null),
/* 62,  F8 */   new RegDef( 62, 324, typeof(SlugFlashCmdBF)),
/* 63, 1FC */   new RegDef( 63, 512, typeof(UtilityBF)),
/* 65, 205 */   new RegDef( 65, 524, typeof(DitherBF)),
/* 64, 200 */   new RegDef( 64, 520, typeof(ClockGenBF)),
/* 66, 209 */   new RegDef( 66, 548, null),
/* 67, 20C */   new RegDef( 67, 552, typeof(ILPCControlBF)),
/* 68, 20C */   new RegDef( 68, 556, typeof(ILPCControlBF)), // MT1
/* 69, 210 */   new RegDef( 69, 560, typeof(Control2BF)),
/* 70, 213 */   new RegDef( 70, 564, null),
/* 71, 3EF */   new RegDef( 71, 1008, null),
/* 72, 3F0 */   new RegDef( 72, 1012, null),
/* 73, 3F4 */   new RegDef( 73, 1016, null),
/* 74, 3F8 */   new RegDef( 74, 1020, null),
/* 75, 3FA */   new RegDef( 75, 1028, typeof(MagTrigDelayBF), RegType.WO16),
/* 76, 401 */   new RegDef( 76, 1032, typeof(AdcTrigAlignBF), RegType.WO16),
/* 77, 404 */   new RegDef( 77, 1040, null),
/* 78, 407 */   new RegDef( 78, 1044, null, RegType.WO16),
/* 79, 40B */   new RegDef( 79, 1048, null, RegType.WO16),
/* 80, 40D */   new RegDef( 80, 1052, null, RegType.WO16),
/* 81, 40E */   new RegDef( 81, 1060, null),
/* 82, 411 */   new RegDef( 82, 1064, null),
/* 83, 45C */   new RegDef( 83, 1112, typeof(ErrorBF_Digitizer)),
/* 84, 45F */   new RegDef( 84, 1116, typeof(ErrorBF_Digitizer)),
/* 85, 484 */   new RegDef( 85, 1152, typeof(DmaCompleteBF)),
/* 86, 487 */   new RegDef( 86, 1156, null),
/* 87, 48A */   new RegDef( 87, 1160, null),
/* 88, 48D */   new RegDef( 88, 1164, null),
/* 89, 494 */   new RegDef( 89, 1168, typeof(Command2BF), RegType.WO),    
/* 90, 20424 */ new RegDef( 90, 131388, null),
/* 91, 20440 */ new RegDef( 91, 131452, null),
/* 92, 2045C */ new RegDef( 92, 131516, null),
/* 93, 20418 */ new RegDef( 93, 131408, null),
/* 94, 20434 */ new RegDef( 94, 131472, null),
       };
            } // get
        } // RegDefs_Digitizer

        /// <summary>
        /// digitizer-specific bitfield definitions
        /// </summary>
        internal readonly BitFieldDef[] BFdefs_Digitizer = new BitFieldDef[] {

            new BitFieldDef(10,0,16,31),    // MEAS_PERIOD_H                
            new BitFieldDef(10,1, 0,15),    // MEAS_PERIOD_L  

             // Fast capture control register (45)
            new BitFieldDef(45, 0, 8,11),   // FILT_SEL          MT1
            new BitFieldDef(45, 1, 7),      // DAC_CLK_SEL       MT1
            new BitFieldDef(45, 2, 6),      // ADC_DATA_PHASE    MT1
            new BitFieldDef(45, 3, 4,5),    // ADC_CLK_SEL       MT1
            new BitFieldDef(45, 4, 2,3),    // SP_INV_DLY_SEL    MT1
            new BitFieldDef(45, 5, 1),      // TRIMBLE_HIGH      MT1
            new BitFieldDef(45, 6, 0),      // CAPTURE_SEL       MT1
            // DRAM configu register (bits_15-->0) (46) 
            new BitFieldDef(46, 0,30,31),   // DEC_BIN_WIDTH     MT1
            new BitFieldDef(46, 1,28,29),   // DEC_2WORD_TIMESLOT
            new BitFieldDef(46, 2,26,27),   // DEC_1WORD_TIMESLOT
            new BitFieldDef(46, 3,24,25),   // DEC_BIN_MODE      
            new BitFieldDef(46, 4,22,23),   // DEC_TIMESLICE_0
            new BitFieldDef(46, 5,19,21),   // DEC_HIST_MODE
            new BitFieldDef(46, 6,16,18),   // DEC_WFM_MODE
            new BitFieldDef(46, 7,13,15),   // DEC_NUM_SAMPLES
            new BitFieldDef(46, 8,12),      // LU_1KSYNC_MODE    MT1
            new BitFieldDef(46, 9,11),      // LU_PHASEREF_MODE  MT1
            new BitFieldDef(46,10,10),      // ADC_SAMP_DDR_TIME MT1
            new BitFieldDef(46,11, 9),      // ADC_SAMP_DDR_MODE MT1
            new BitFieldDef(46,12, 8),      // RF_SAMP_DDR_TIME  MT1
            new BitFieldDef(46,13, 6,7),    // RF_SAMP_DDR_MODE  MT1
            new BitFieldDef(46,14, 5),      // DITHER_UP         MT1
            new BitFieldDef(46,15, 4),      // ACQ_ENABLE_USER   MT1
            new BitFieldDef(46,16, 3),      // VMON_DECIM_BIN    MT1
            new BitFieldDef(46,17, 1,2),    // VMON_SAMPLE_MUX   MT1
            new BitFieldDef(46,18, 0),      // PHASE_REF_MODE    MT1
            // DRAM configu register (bits_31-->16) (47) 
            new BitFieldDef(47, 0,31),      // LPF2_MEAS         MT1
            new BitFieldDef(47, 1,28,30),   // LPF2_UNMEAS       MT1
            new BitFieldDef(47, 2,25,27),   // LPF1_MEAS         MT1
            new BitFieldDef(47, 3,22,24),   // LPF1_UNMEAS       MT1
            new BitFieldDef(47, 4,18,21),   // LPF0_MEAS         MT1
            new BitFieldDef(47, 5,15,17),   // LPF0_UNMEAS       MT1
            new BitFieldDef(47, 6,12,14),   // PRF_PAGE_LENGTH   MT1
            new BitFieldDef(47, 7, 9,11),   // TROC_MEAS_LONG    MT1
            new BitFieldDef(47, 8, 6,8),    // TROC_MEAS_SHRT_1U MT1
            new BitFieldDef(47, 9, 3,5),    // TROC_MEAS_SHRT_0  MT1
            new BitFieldDef(47,10, 0,2),    // TROC_UNMEAS       MT1
            // DRAM configu register 2 (bits_32-->47) (48) 
            new BitFieldDef(48, 0,24,31),   // WFM_LENGTH        MT1
            new BitFieldDef(48, 1,16,23),   // X_WIDTH           MT1 
            new BitFieldDef(48, 2, 0,15),   // X_START           MT1
            // DRAM configu register 3 (bits_48-->64) (49) 
            new BitFieldDef(49, 0,27,31),   // NUM_100US         MT1
            new BitFieldDef(49, 1,22,26),   // LAST_BAND_USAGE   MT1
            new BitFieldDef(49, 2,17,21),   // NUM_BANDS         MT1
            new BitFieldDef(49, 3, 0,16),   // START_BAND_ADDR   MT1
            // DRAM configu register 4 (bits_65-->80) (50)
            new BitFieldDef(50, 0,31),      // IMPECD_MODE       MT1
            new BitFieldDef(50, 1, 7),      // PHASE_REF_SEL     MT1
            new BitFieldDef(50, 2, 5,6),    // FREQ_REF_SEL      MT1
            new BitFieldDef(50, 3, 3,4),    // WFM_DACQ_DISABLE  MT1
            new BitFieldDef(50, 4, 0),      // ENABLE_DLD        MT1
            // DRAM configu register 5 (bits_81-->96) (51)
            new BitFieldDef(51, 0,31),      // RF_TAG_CLEAR      MT1
            new BitFieldDef(51, 1,19),      // RF_TAG_LAST       MT1
            new BitFieldDef(51, 2,18),      // RF_TAG_UPDATE     MT1
            new BitFieldDef(51, 3, 0,16),    // RF_TAG            MT1

            // Clock and Sync Unit (52)
            new BitFieldDef(52, 0,31),  // ADC_TRIG_STRETCH     MT1 ext trigger hystersis
            new BitFieldDef(52, 1, 0,23),  // ADC_TRIG_DELAY

            // SYNC Loopback and Delay register 1-104 (53)
            new BitFieldDef(53, 3, 14,15),    // CLOCK_LOOPBACK
            new BitFieldDef(53, 2, 11,13),    // PHASEREF_LOOPBACK
            new BitFieldDef(53, 1, 8,10),    // CLK_1K_LOOPBACK

            new BitFieldDef(53, 0, 0,7),    // SP_LOOPBACK
            // SYNC Loopback and Delay register 2-104 (53)

            new BitFieldDef(53, 4,16,17),    // RF_SYNC_SLOWDOWN
            new BitFieldDef(53, 5,18,23),    // RF_SYNC_DELAY

            // Sched control register -- 
            //Read Register Page Bits[3:0]  (30)
            new BitFieldDef(30, 3, 0,3), //RDREG_PAGE_RF_SYNC_DELAY slow down how the sync pulse is output from the internal fpga
            //RF Sync Mode Bits[7:4]
            new BitFieldDef(30, 2, 4,7), //RF_SYNC_MODE
            //RF Start Mode Bits[11:8]
            new BitFieldDef(30, 1, 8,11), //RF_START_MODE
            //Filter Count Enable Bit[12]
            new BitFieldDef(30, 0, 12), //FILTER_COUNT_EN

            // Frequency Domain Control Register (MT1)  --- (58)
            new BitFieldDef(58, 0, 20),     // SWEEP_GATE_SEL     
            new BitFieldDef(58, 1, 19),     // FUND_GATE_SEL      
            new BitFieldDef(58, 2, 13,18),  // FUND_STEP_SIZE
            new BitFieldDef(58, 3, 12),     // SWEEP_CTRL
            new BitFieldDef(58, 4, 11),     // FUND_CTRL
            new BitFieldDef(58, 5, 5,10),   // SWEEP_STEP_SIZE        
            new BitFieldDef(58, 6, 4),      // INDEX_FUND_MODE
            new BitFieldDef(58, 7, 3),      // INDEX_FUND_ENABLE
            new BitFieldDef(58, 8, 2),      // INDEX_FUND_INIT
            new BitFieldDef(58, 9, 1),      // INDEX_FUND_CAPTURE
            new BitFieldDef(58,10, 0),      // INDEX_FUND_UPDATE
            // Schedule Modulated Frac N-N Delay register (MT1) --- (60)
            new BitFieldDef(60, 0, 0,15),   // DELAY  

            // ADC trigger align --- (76)
            new BitFieldDef(76, 1, 0,7),    // ADC_CAPTURE_INDEX  MT1
            new BitFieldDef(76, 2, 8,15),   // CAPTURE_STATUS     MT1
            new BitFieldDef(76, 0, 16),     // CLEAR_CAPTURE      MT1

            // ClockGenReg --- (64)
            new BitFieldDef(64, 0, 16,25),   // CLOCKGEN_DIVIDER_RATIO
            new BitFieldDef(64, 1, 0, 7),   // CLKGEN_NFRAC_COEF_4

            // ILPC CLK Enable Bits Register -- (67)
            new BitFieldDef(67, 0, 19),     // POST_CLK_UNCAL
            new BitFieldDef(67, 1, 8, 18),  // POST_CLK_UNCAL_END_ADC
            new BitFieldDef(67, 2, 3),      // SYNTH_READY
            new BitFieldDef(67, 3, 0),      // RAW_CLK_EN 

            // ILPC RAW CLK Enable Bits Register -- (68)
            new BitFieldDef(68, 0, 19),     // POST_CLK_UNCAL
            new BitFieldDef(68, 1, 8,18),   // POST_CLK_UNCAL_END_ADC
            new BitFieldDef(68, 2, 3),      // SYNTH_READY
            new BitFieldDef(68, 3, 0),      // RAW_CLK_EN

            // CLK Skew Control Register -- (69)
            new BitFieldDef(69, 0,6),       // CLK_SKEW_MAX_FLAG
            new BitFieldDef(69, 1,0,5),       // CLK_SKEW_ADJUST

            // MAG_TRIG_DELAY -- (75)
            new BitFieldDef(75, 0, 31),     // MAG_TRIGGER_MASK
            new BitFieldDef(75, 1, 16,30),  // EDGE_TRIGGER_STRETCH
            new BitFieldDef(75, 2, 15),     // EDGE_TRIGGER_ON_NEG 
            new BitFieldDef(75, 3, 0,14),   // EDGE_TRIGGER_LEVEL

            // DMA COMPLETE --(85)      
            new BitFieldDef(85, 0,2),       // DMA_COMPLETE
            new BitFieldDef(85, 1,1),       // DMA2_COMPLETE
            new BitFieldDef(85, 2,0),       // DMA3_COMPLETE

           // SchedSetDelay0  --(89)      
            new BitFieldDef(89, 0, 0),       // SCHED_SEL_DELAY
            new BitFieldDef(89, 1, 1),       // SCHED_DEL_DLY3_SEL

            // extended Module Register --------------- 
            // Command Reg --- (0)
            new BitFieldDef(0, (int)eCommand.SLUG_FLASH, 28),
            new BitFieldDef(0, (int)eCommand.START_TEST_MODE, 27),
            new BitFieldDef(0, (int)eCommand.START_FIFO, 25),
            new BitFieldDef(0, (int)eCommand.CAL_TRIGGER, 9),
            new BitFieldDef(0, (int)eCommand.TRIG_SCHED, 8),
            new BitFieldDef(0, (int)eCommand.SCHED_RESET, 6),
            new BitFieldDef(0, (int)eCommand.PLAYBACK_MODE, 3,4),
            new BitFieldDef(0, (int)eCommand.RFCM_RESET, 2),
            new BitFieldDef(0, (int)eCommand.DIGITIZER_RESET, 1),
            new BitFieldDef(0, (int)eCommand.ABORT, 0),

            // Status Reg --- (4)
            new BitFieldDef(4, (int)eStatusReg.DAC_CAL, 2),
            new BitFieldDef(4, (int)eStatusReg.SLUG_DONE, 1),
            new BitFieldDef(4, (int)eStatusReg.SYNTH_READY, 0),

            // ADC_CONTROL Reg --- (9)
            new BitFieldDef(9, (int)eAdcCtrl.ADC_READ_EN, 11),
            new BitFieldDef(9, (int)eAdcCtrl.ADC_READ_ADDR, 12,15),
            new BitFieldDef(9, (int)eAdcCtrl.ADC_SAMP_SEL, 6,7),
            new BitFieldDef(9, (int)eAdcCtrl.ADC_SPI_SEL, 4, 5),

        };  // BFdefs


        /// <summary>
        /// Three fields of register 65, which the register table types as DitherBF. Fields 0 and 1
        /// are the single bits 26 and 25, and field 2 is the inclusive span 0–15, 16 bits wide, so
        /// it holds 0 through 65535. Bits 16–24 and 27–31 belong to no field. The array is declared
        /// as BitFieldDefBase but filled with BitFieldDef entries, which also take the register
        /// number.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_Dither = new BitFieldDefBase[]
        {
            // DITHER
            new BitFieldDef(65,0, 26), //DitherOn
            new BitFieldDef(65,1, 25), //DitherAlt
            new BitFieldDef(65,2, 0,15), //DitherLevel
        };

        /// <summary>
        /// Eight fields of register 63, which the register table types as UtilityBF. Fields 4 and 5
        /// are bits 18 and 17, and field 6 spans those same two bits, so writing field 6 changes
        /// both single-bit fields; for example, setting field 6 to 3 leaves fields 4 and 5 both at
        /// 1. Field 7 spans 12–16, five bits, so its values run 0–31. Bits 0–11, 19 and 23–30 are
        /// in no field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_Utility2 = new BitFieldDefBase[]
        {
            // UTILITY 2 (63)
            new BitFieldDef(63,0, 31),
            new BitFieldDef(63,1, 22),
            new BitFieldDef(63,2, 21),
            new BitFieldDef(63,3, 20),
            new BitFieldDef(63,4, 18),
            new BitFieldDef(63,5, 17),
            new BitFieldDef(63,6, 17,18),
            new BitFieldDef(63,7, 12,16),
        };

        /// <summary>
        /// Twenty-six one-bit fields with no register number. Fields 0–8 sit on bits 0–8, and then
        /// the numbering jumps: from field 9 on, the bit is the field number plus 4, so field 9 is
        /// bit 13 and field 25 is bit 29. Bits 9–12, 30 and 31 therefore have no field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MuxStream = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 0),
            new BitFieldDefBase(1, 1),
            new BitFieldDefBase(2, 2),
            new BitFieldDefBase(3, 3),
            new BitFieldDefBase(4, 4),
            new BitFieldDefBase(5, 5),
            new BitFieldDefBase(6, 6),
            new BitFieldDefBase(7, 7),
            new BitFieldDefBase(8, 8),
            new BitFieldDefBase(9, 13),
            new BitFieldDefBase(10, 14),
            new BitFieldDefBase(11, 15),
            new BitFieldDefBase(12, 16),
            new BitFieldDefBase(13, 17),
            new BitFieldDefBase(14, 18),
            new BitFieldDefBase(15, 19),
            new BitFieldDefBase(16, 20),
            new BitFieldDefBase(17, 21),
            new BitFieldDefBase(18, 22),
            new BitFieldDefBase(19, 23),
            new BitFieldDefBase(20, 24),
            new BitFieldDefBase(21, 25),
            new BitFieldDefBase(22, 26),
            new BitFieldDefBase(23, 27),
            new BitFieldDefBase(24, 28),
            new BitFieldDefBase(25, 29),

        };

        /// <summary>
        /// Two fields that together cover all 32 bits without overlap. Field 0 spans 0–30, 31 bits
        /// wide, so its largest value is 2147483647, and field 1 is bit 31 alone. A value that
        /// needs the full 32 bits cannot fit in field 0, so its top bit has to be set through field
        /// 1.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MeasPeriod = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 0, 30),
            new BitFieldDefBase(1, 31),
        };

        /// <summary>
        /// Field 0 spans bits 8–17 (10 bits, 0–1023) and field 1 spans bits 0–7 (8 bits, 0–255);
        /// the two meet without overlap, and bits 18–31 are in neither. Registers 7 and 8, typed
        /// FeldsparMarkDelayBF, are the rows marked RegType.WO32 in the register table.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_FeldsparMarkDelay = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 8, 17),
            new BitFieldDefBase(1, 0, 7),
        };

        /// <summary>
        /// Eleven fields listed from the top bit down. Fields 0 and 1 are the five-bit spans 27–31
        /// and 22–26, each 0–31. Fields 4, 6 and 10 are the two-bit spans 8–9, 5–6 and 0–1, each
        /// 0–3, and the rest are the single bits 11, 10, 7, 4, 3 and 2. Bits 12–21 belong to no
        /// field. The register table gives type MeasCtrlBF to registers 13 and 21.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MeasCtrl = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 27, 31),
            new BitFieldDefBase(1, 22, 26),
            new BitFieldDefBase(2, 11),
            new BitFieldDefBase(3, 10),
            new BitFieldDefBase(4, 8, 9),
            new BitFieldDefBase(5, 7),
            new BitFieldDefBase(6, 5, 6),
            new BitFieldDefBase(7, 4),
            new BitFieldDefBase(8, 3),
            new BitFieldDefBase(9, 2),
            new BitFieldDefBase(10, 0, 1),
        };

        /// <summary>
        /// Field 0 is bit 16, and field 1 is the span 0–15, 16 bits wide, so it holds 0–65535. Bits
        /// 17–31 are in no field. The register table gives type MeasMagStretchBF to registers 16
        /// and 24.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MeasMagStretch = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 16),
            new BitFieldDefBase(1, 0, 15),
        };

        /// <summary>
        /// Field numbers here do not follow bit order. Field 0 is bit 31, field 1 spans 0–15
        /// (0–65535), and field 2 spans 16–27, 12 bits wide, so it holds 0–4095. Bits 28–30 are in
        /// no field. The register table gives type MeasBlocksBF to registers 17 and 25.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MeasBlocks = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 31),
            new BitFieldDefBase(1, 0, 15),
            new BitFieldDefBase(2,16, 27),
        };

        /// <summary>
        /// Fields 0–2 are the single bits 31, 30 and 29. Fields 3–7 are five consecutive five-bit
        /// spans stepping down from 20–24 to 0–4, each holding 0–31. Field n, for n from 3 to 7,
        /// starts at bit 5 × (7 − n); for example, field 4 starts at bit 15. Bits 25–28 are in no
        /// field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MeasHist = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 31),
            new BitFieldDefBase(1, 30),
            new BitFieldDefBase(2, 29),
            new BitFieldDefBase(3,20, 24),
            new BitFieldDefBase(4,15, 19),
            new BitFieldDefBase(5,10, 14),
            new BitFieldDefBase(6, 5, 9),
            new BitFieldDefBase(7, 0, 4),
        };


        /// <summary>
        /// Field 0 spans 17–19 (three bits, 0–7) and field 1 spans 12–16 (five bits, 0–31). Fields
        /// 2 through 6 are the single bits 4 down to 0, so field n for n of 2 or more is bit 6 − n.
        /// Bits 5–11 and 20–31 are in no field. The register table gives type CapRdCtrlBF to
        /// registers 31 and 37.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_CapRdCtrl = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 17,19),
            new BitFieldDefBase(1, 12,16),
            new BitFieldDefBase(2, 4),
            new BitFieldDefBase(3, 3),
            new BitFieldDefBase(4, 2),
            new BitFieldDefBase(5, 1),
            new BitFieldDefBase(6, 0),

        };

        /// <summary>
        /// Fields 0 and 1 use the same spans as the read-control list (17–19 and 12–16). Field 2
        /// spans 8–11 (four bits, 0–15), field 3 spans 4–5 (0–3), and fields 4 and 5 are bits 1 and
        /// 0. Bits 2–3, 6–7 and 20–31 are in no field. The register table gives type CapWrCtrlBF to
        /// registers 34 and 40, each three rows after a CapRdCtrlBF register.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_CapWrCtrl = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 17,19),
            new BitFieldDefBase(1, 12,16),
            new BitFieldDefBase(2, 8,11),
            new BitFieldDefBase(3, 4,5),
            new BitFieldDefBase(4, 1),
            new BitFieldDefBase(5, 0),
        };

        /// <summary>
        /// Field 0 is bit 31, and field 1 spans 0–29, 30 bits wide, so its largest value is
        /// 1073741823. Bit 30 lies between them in no field. The register table gives type
        /// CapRdAddrBF to registers 33 and 39.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_CapRdAddr = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 31),
            new BitFieldDefBase(1, 0, 29),
        };

        /// <summary>
        /// Seven single-bit fields on bits 17, 13, 9, 8, 7, 5 and 4. The field numbers run 0, 1 and
        /// then 3 to 7, so no entry carries field number 2. The register table gives type
        /// ErrorBF_Digitizer to registers 83 and 84.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_Error = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 17),
            new BitFieldDefBase(1, 13),
            new BitFieldDefBase(3, 9),
            new BitFieldDefBase(4, 8),
            new BitFieldDefBase(5, 7),
            new BitFieldDefBase(6, 5),
            new BitFieldDefBase(7, 4),
        };


        /// <summary>
        /// digitizer addresses of the common module registers
        /// </summary>
        internal static readonly CommonRegAddr[] CommonRegAddr_Digitizer = new CommonRegAddr[]
        {
            new CommonRegAddr(eCommonReg.CONTROL,                0*4),
            new CommonRegAddr(eCommonReg.MODULE_OUTPUT_CONTROL, 61*4),
            new CommonRegAddr(eCommonReg.MODULE_OUTPUT_SEL,     64*4),
            new CommonRegAddr(eCommonReg.CLK_ALIGN_SRC_SEL,     65*4),
            new CommonRegAddr(eCommonReg.MODULE_TRIGGER_SEL,    66*4),
            new CommonRegAddr(eCommonReg.TRIG_INPUTS,           67*4),
            new CommonRegAddr(eCommonReg.TRIGGER_ENABLES,      142*4),
            new CommonRegAddr(eCommonReg.TRIGGER_STATE,        143*4),
            new CommonRegAddr(eCommonReg.RF_TRIGGER_DIO,       144*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_00,          82*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_01,          83*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_02,          84*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_03,          85*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_04,          88*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_05,          89*4),
            new CommonRegAddr(eCommonReg.TRIG_BITS_CNT_00,      90*4),
            // COMMAND MIRROR
            new CommonRegAddr(eCommonReg.COMMAND,              268*4),
            new CommonRegAddr(eCommonReg.FAULT,                274*4),
            new CommonRegAddr(eCommonReg.ERRORS,               276*4),
            new CommonRegAddr(eCommonReg.CHANNEL_PLL_STATUS,   280*4),
            new CommonRegAddr(eCommonReg.EXTENDED_STATUS,      281*4),
            new CommonRegAddr(eCommonReg.CHANNEL_STATUS,       282*4),
            new CommonRegAddr(eCommonReg.PROG_MEMORY_READ,     284*4),
            new CommonRegAddr(eCommonReg.SPI_OUT,              285*4),
            new CommonRegAddr(eCommonReg.MODULE_CIO_INPUTS,    287*4),
            // ARB_REGS
            new CommonRegAddr(eCommonReg.ARB_CTRL,             512*4),
            new CommonRegAddr(eCommonReg.ARB_ADDRESS,          512*4),
            new CommonRegAddr(eCommonReg.ARB_COUNTS,           512*4),
            new CommonRegAddr(eCommonReg.ARB_MARKER_CTRL0,     512*4),
            new CommonRegAddr(eCommonReg.ARB_MARKER_ADDRESS0,  512*4),
            new CommonRegAddr(eCommonReg.ARB_MARKER_CTRL1,     512*4),
            new CommonRegAddr(eCommonReg.ARB_MARKER_ADDRESS1,  512*4)
        };

        /// <summary>
        /// common offsets to registers map to BF 
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_Command = new BitFieldDefBase[]
        {
            // Command bitfield0
            new BitFieldDefBase((int)eCommand.RF_RESET, 31),
            new BitFieldDefBase((int)eCommand.RF_SYNTH_UPDATE, 30),
            new BitFieldDefBase((int)eCommand.RF_HARMONIC_COUNT_RESET, 29),
            new BitFieldDefBase((int)eCommand.RF_CHANNEL_CAL_START, 28),
            new BitFieldDefBase((int)eCommand.RF_AUTO_SYNC_ENABLE, 27),
            new BitFieldDefBase((int)eCommand.RF_FREQ_SELECT, 26),
            new BitFieldDefBase((int)eCommand.RF_LOCAL_OSCILLATOR_ENABLE, 25),
            new BitFieldDefBase((int)eCommand.RF_SWEEP_START, 24),
            new BitFieldDefBase((int)eCommand.GAIN_GLITCH_TEST, 23),
            new BitFieldDefBase((int)eCommand.SYNTH_R_UPDATE, 22),
            new BitFieldDefBase((int)eCommand.DIGITIZER_START, 21),
            new BitFieldDefBase((int)eCommand.RF_SYNTH_R_MOD, 21,23),
            new BitFieldDefBase((int)eCommand.RF_GAIN_OVERRIDE, 20),
            //
            new BitFieldDefBase((int)eCommand.RF_SYNTH_N_MOD,    19),
            new BitFieldDefBase((int)eCommand.RF_ADC_SRC_SEL,    18),
            new BitFieldDefBase((int)eCommand.RF_BAND_OVERRIDE,  17),
            new BitFieldDefBase((int)eCommand.RF_BAND_SELECT,   15,16),
            new BitFieldDefBase((int)eCommand.RF_HARMONICS_MODE, 14),
            new BitFieldDefBase((int)eCommand.RF_DEFAULT,        13),
            new BitFieldDefBase((int)eCommand.RF_BIASES_DEFAULT, 12),
            //
            new BitFieldDefBase((int)eCommand.MOD_ADC_SRC_SEL,   11),
            new BitFieldDefBase((int)eCommand.MOD_SINGLE_TONE,   10),
            new BitFieldDefBase((int)eCommand.PWRCNTRL_ENABLE,   9),
            new BitFieldDefBase((int)eCommand.TEST_ANALOG_BUS_ENABLE, 8),
            new BitFieldDefBase((int)eCommand.LEGACY_RF_INPUT,   7),
            new BitFieldDefBase((int)eCommand.NO_5V_TEST,        6),
            new BitFieldDefBase((int)eCommand.RF_INPUT_SEL,      5),
            new BitFieldDefBase((int)eCommand.MOD_SPECTRAL_INV,  4),
            new BitFieldDefBase((int)eCommand.OUTPUT_PWR_ENABLE, 3),
            new BitFieldDefBase((int)eCommand.ADC_PWR_ENABLE,    2),
            new BitFieldDefBase((int)eCommand.ADC_PWR_ON,        1),
            //
            new BitFieldDefBase((int)eCommand.RF_MODULE_RESET, 0),
        };

        /// <summary>
        /// common offsets to registers map to BF for status
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_Status = new BitFieldDefBase[]
        {
            // 28-32 do not exist
            new BitFieldDefBase(5, 28,29),     // MODULE_MODE
            new BitFieldDefBase(1, 27),        // POWER_UP
            new BitFieldDefBase(3, 26),        // PWR_RDY
            new BitFieldDefBase(6, 24,25),     // PROTECT_MODE
            new BitFieldDefBase(2, 22),        // RF_FPGA_READY
            // 21 does not exist
            new BitFieldDefBase(4, 20),        // CLK_DRIFT
            // 15,16,17,18,19 do not exist
            new BitFieldDefBase(7, 14),        // MOD_CAL
            //
            new BitFieldDefBase(8, 13),        // ARM
            new BitFieldDefBase(9, 7),         // UNLEVEL
            new BitFieldDefBase(10, 6),        // RF_SYNTH_LOCKED
            new BitFieldDefBase(11, 5),        // LO_SYNTH_LOCKED
            new BitFieldDefBase(12, 4),        // MOD_SP_INV_MODE
            // 3 does not exist
            new BitFieldDefBase(13, 2),        // MOD_INPUT_SEL_2V
            new BitFieldDefBase(14, 1),        // MOD_INPUT_SEL_4V
            //
            new BitFieldDefBase(15, 0)         // SYNTHS_LOCKED
        };

        /// <summary>
        /// common offsets to registers map to BF for event
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_Event = new BitFieldDefBase[]
        {
            new BitFieldDefBase(14, 31),       // CAL
            new BitFieldDefBase(15, 30),       // PULSE
            new BitFieldDefBase(16, 29),       // ADC_VAL_TAG
            new BitFieldDefBase(17, 28),       // RF_TRIG_TAG
            new BitFieldDefBase(18, 27),       // FREQ_CHANGED
            new BitFieldDefBase(19, 26),       // GRID_REFRESH
            new BitFieldDefBase(20, 25),       // EXT_TRIGGER
            new BitFieldDefBase(21, 24),       // MIXED_EXT_TRIGGER
            new BitFieldDefBase(22, 23),       // ADC_CAL_DETECTED
            new BitFieldDefBase(23, 22),       // SYNTH_LOCKED_STATUS
            new BitFieldDefBase(24, 21),       // ESTOP_EVENT
            new BitFieldDefBase(25, 20),       // MODULE_OUT_EVENT
            new BitFieldDefBase(13, 19),       // DMA_COMPLETE
            new BitFieldDefBase(12, 18),       // DMA2_COMPLETE
            new BitFieldDefBase(35, 3),        // INPUT_OVERDRIVE
            new BitFieldDefBase(11, 3),        // DMA3_COMPLETE
            new BitFieldDefBase(10, 2),        // SCHED_ARRAY_COMPLETE
            new BitFieldDefBase(4, 17),        // ERROR
            new BitFieldDefBase(2, 16),        // STATUS
            new BitFieldDefBase(6, 15),        // ADC_MIN_TAG, read from eventmon0
            new BitFieldDefBase(26, 14),       // ADC_MAX_TAG
            new BitFieldDefBase(27, 13),       // ANT_MON_CAPTURE_HIGH
            new BitFieldDefBase(5, 12),        // ANT_MON_CAPTURE_LOW
            new BitFieldDefBase(28, 11),       // SCHED_SYNTH_UPDATE
            new BitFieldDefBase(29, 10),       // ADC_CAP_DONE, read from eventmon0
            new BitFieldDefBase(30, 9),        // TMP_THRESHOLD, read from eventmon0
            new BitFieldDefBase(31, 8),        // RDY_FOR_PLAYBACK, read from eventmon0
            new BitFieldDefBase(32, 7),        // RDY_FOR_PLAYBACK_RELEASE
            new BitFieldDefBase(3, 6),         // PANIC_MODE
            new BitFieldDefBase(33, 5),        // HARMONIC_TAG
            new BitFieldDefBase(34, 4),        // HARMONIC_RELEASE
            new BitFieldDefBase(36, 1),        // INVALID_CONFIGURE_DETECTED
        };

        /// <summary>
        /// common offsets to registers map to BF for trigger
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_Trigger = new BitFieldDefBase[]
        {
            new BitFieldDefBase(0, 26,31),     // AQ_FILTER
            new BitFieldDefBase(1, 21,25),     // DOUT_MIXED_EXT
            new BitFieldDefBase(2, 20),        // EXT_TRIGGER
            new BitFieldDefBase(3, 19),        // OUTPUT_KILL
            new BitFieldDefBase(4, 18),        // ADC_TRIGGER
            new BitFieldDefBase(5, 0, 4),      // SPARE
         };

        /// <summary>
        /// rearrange for pxi connections on an RF module
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_TriggerPxi = new BitFieldDefBase[]
        {
            new BitFieldDefBase(4, 18),        // ADC_TRIGGER
            new BitFieldDefBase(3, 19),        // OUTPUT_KILL
            new BitFieldDefBase(2, 20),        // EXT_TRIGGER
            new BitFieldDefBase(1, 21,25),     // DOUT_MIXED_EXT
            new BitFieldDefBase(0, 26,31),     // AQ_FILTER
            new BitFieldDefBase(5, 0, 4),      // SPARE
            new BitFieldDefBase(7, 8,10), // ARM_ENABLE_PXI, because irq bits are opposite when used via TRIG_REG vs the PXI_TRIG_REG
            new BitFieldDefBase(6, 11),        // STATUS_PXI
         };

    } // DigitizerRegDefs
}
