using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    internal class DownConverterRegDefs
    {
        /// <summary>
        /// Every address is this base plus four times a slot number, e.g. register 0 is 4 * 3 +
        /// 1536 = 1548. The address comments count from the base only.
        /// </summary>
        private const int SlugRegOffset = 3 * 512; // = 1536
        internal RegDef[] RegDefs_DownConverter
        {
            get
            {
                // A slot spacing of four matches the four-byte width of a 32-bit register.
                int multiple = 4;
                // The first argument is the register number used by GetRegForPlugIn,
                // CreateBitFields ranges and ApplyPlugInRegs, so it runs 0 to 19 with no gaps.
                // Slots are not contiguous: register 13 sits at 1536 + 136 = 1672 and register 18
                // at 1536 + 248 = 1784.
                return new RegDef[]   {
               // create reg defs( Reg#, Address, BitFieldClassType )
                    // this is the number of the register from the subsystem and the address
                new RegDef( 0, multiple * 3 + SlugRegOffset, typeof(RfCalPeriodBF)),
                    // Register 1: rf2CtlAtten is at the address 16

                new RegDef( 1, multiple * 4 + SlugRegOffset, typeof(RfAttenBF)),
                     // Register 2: rf2IfAtten is at the address 20
                new RegDef( 2, multiple * 5 + SlugRegOffset, typeof(RfAttenBF), RegType.ReadOnly),
                // Register 3: rf3Control1 is at the address 24
                new RegDef( 3, multiple * 6 + SlugRegOffset, typeof(RfCntrlBF)),

             // Register 4: rf3Control2 is at the address 28
                new RegDef( 4, multiple * 7 + SlugRegOffset, typeof(RfCntrlBF), RegType.ReadOnly),
                // Register 5: Abus control is at the address 32
                new RegDef( 5, multiple * 8 + SlugRegOffset, typeof(RfAbusCntrlBF)),
                    // Register 6: Ref-Tune DAC1 is at the address 48
                new RegDef( 6, multiple * 12 + SlugRegOffset),
                // Register7: reserved
                new RegDef( 7, multiple * 13 + SlugRegOffset),
                // Register 8: rf2LoNullDacRam is at the address 56
                new RegDef( 8, multiple * 14 + SlugRegOffset, typeof(Rf2LoNullDacRamBF)),
                // Register 9: Ref-Tune DAC2 is at the address 60
                new RegDef( 9, multiple * 15 + SlugRegOffset),
                    // Register 10: rfTriggerTime
                new RegDef( 10, multiple * 16 + SlugRegOffset, typeof(RfTriggerTimeBF)),

                new RegDef( 11, multiple * 32 + SlugRegOffset, typeof(RfUtilityBF)),
                    // register 12: rfMode
                new RegDef( 12, multiple * 33 + SlugRegOffset, typeof(RfModeBF)),

                    //register 13: rfSendMask is at the address 136
                new RegDef( 13, multiple * 34 + SlugRegOffset, typeof(RfSendMaskBF), RegType.WriteOnTrigger),

                    //register 14: rfCmd is at the address 176
                new RegDef( 14, multiple * 44 + SlugRegOffset, typeof(RfCmdBF), RegType.WriteOnTrigger),

                    //registers 15,16,17: status
                new RegDef( 15, multiple * 45 + SlugRegOffset, typeof(RfStatusBF), RegType.ReadOnly),
                new RegDef( 16, multiple * 46 + SlugRegOffset, typeof(RfStatusBF), RegType.Read),
                new RegDef( 17, multiple * 47 + SlugRegOffset, typeof(RfStatusBF), RegType.ReadOnTrigger),
                    // register 18: FPGA version
                new RegDef( 18, multiple * 62 + SlugRegOffset, typeof(SlugFpgaVerBF), RegType.ReadOnly),
                    // register 19: reserved
                new RegDef( 19, multiple * 63 + SlugRegOffset)
            };
            }
        }

        /// <summary>
        /// Each entry is register number, field number, first bit and an optional last bit, and a
        /// single bit number makes a one-bit field. On registers 13 and 14 the field numbers run
        /// opposite to bit order, so field 0 is the top bit. Register 8 holds a 16-bit field in
        /// bits 0 to 15 with two 3-bit fields above it, and register 10 splits 24 bits into two
        /// 12-bit halves.
        /// </summary>
        internal BitFieldDef[] BFDefs_DownConverter
        {
            get
            {
                return new BitFieldDef[]    {
                // create bitfield defs
                new BitFieldDef( 0, 2, 0),
                new BitFieldDef( 0, 1, 1),
                new BitFieldDef( 0, 0, 2),

                new BitFieldDef( 5, 0, 0, 10),

                new BitFieldDef( 11, 0, 0),
                new BitFieldDef( 11, 1, 1),
                new BitFieldDef( 11, 2, 2),

               // register: 8 (rf2LoNullDacRam) bit fields
                new BitFieldDef( 8, 0, 19, 21),
               new BitFieldDef( 8, 1, 16, 18),
               new BitFieldDef( 8, 2, 0, 15),


               // register: 10 (rfTriggerTime) bit fields
               new BitFieldDef( 10, 0, 12, 23),
               new BitFieldDef( 10, 1, 0, 11),

               // register: 13 (rfSendMask) bit fields
               new BitFieldDef( 13, 0, 3),
               new BitFieldDef( 13, 1, 2),
               new BitFieldDef( 13, 2, 1),
               new BitFieldDef( 13, 3, 0),

               // register: 14 (rfCmd) bit fields
               new BitFieldDef( 14, 0, 7),
               new BitFieldDef( 14, 1, 6),
               new BitFieldDef( 14, 2, 5),
               new BitFieldDef( 14, 3, 4),
               new BitFieldDef( 14, 4, 3),
               new BitFieldDef(14, 5, 2),
               new BitFieldDef(14, 6, 1),
               new BitFieldDef(14, 7, 0),

               // register: 12 (rfMode) bit fields
               new BitFieldDef( 12, 2, 2),
               new BitFieldDef( 12, 1, 1),
               new BitFieldDef( 12, 0, 0)
        };
            }
        }

        /// <summary>
        /// These entries carry no register number, and the same set is attached to both register 1
        /// and register 2. Several ranges overlap: fields 7 and 8 both cover bits 0 to 4, and field
        /// 14 lies inside field 1. Writing one of these fields therefore changes what the other
        /// reads.
        /// </summary>
        internal BitFieldDefBase[] RfAttenBFDefs
        {
            get
            {
                return new BitFieldDefBase[]    {
                    new BitFieldDefBase(0, 19, 22),//  0     atten5
                    new BitFieldDefBase(1, 15, 18),//  1     atten4
                    new BitFieldDefBase(2, 14),    //  2     atten6
                    new BitFieldDefBase(3, 13),    //  3     atten7
                    new BitFieldDefBase(4, 12),    //  4     atten8
                    new BitFieldDefBase(5, 10, 11),//  5     Abus11
                    new BitFieldDefBase(6, 5, 9),    // 6     Abus05
                    new BitFieldDefBase(7, 0, 4),  // 7     Abus00
                    new BitFieldDefBase(8, 0, 4),  // 8     Abus20
                    new BitFieldDefBase(9, 5, 9),  // 9     Abus25
                    new BitFieldDefBase(10, 10),   // 10    Abus30
                    new BitFieldDefBase(11, 11),   // 11    Abus31
                    new BitFieldDefBase(12, 12),   // 12    Abus32
                    new BitFieldDefBase(13, 13),   // 13    Abus33
                    new BitFieldDefBase(14, 15, 16),// 14   atten20
                    new BitFieldDefBase(15, 17, 18)// 15    atten10                    
                };
            }
        }
        /// <summary>
        /// This set is attached to registers 3 and 4, and overlapping ranges give the same bits
        /// more than one meaning. Field 7 spans bits 0 to 7, which covers fields 8 to 13, and
        /// fields 4 and 17 both span bits 14 to 19.
        /// </summary>
        internal BitFieldDefBase[] RfCntrlBFDefs
        {
            get
            {
                return new BitFieldDefBase[]    {
                    new BitFieldDefBase(0,  26, 27),//   0    sw9
                    new BitFieldDefBase(1,  25),    //   1    sw8
                    new BitFieldDefBase(2,  24),    //   2    sw7
                    new BitFieldDefBase(3,  20, 23),//   3    sw 10G, 20, 30, 40
                    new BitFieldDefBase(4,  14, 19),//   4    sw 3G, 4G, 5G, 6G, 8G, 10G
                    new BitFieldDefBase(5,  12, 13),//   5    sw 321
                    new BitFieldDefBase(6,  8, 11), //   6    if1 sw4,5,6,7
                    new BitFieldDefBase(7,  0, 7),  //   7    lo2 multiplier rf6
                    new BitFieldDefBase(8,  0, 1),  //   8    lo2 divider rf4
                    new BitFieldDefBase(9,  2, 3),   //  9    if 1 divider rf8
                    new BitFieldDefBase(10, 4),     //  10   rf12-enable
                    new BitFieldDefBase(11, 5),     //  11   rf39-enable
                    new BitFieldDefBase(12, 6),     //  12   rf5-enable
                    new BitFieldDefBase(13, 7),     //  13   rf6-enable
                    new BitFieldDefBase(14, 8, 9),  //  14   lox divider rf3
                    new BitFieldDefBase(15, 10, 11),//  15   cal gain BF11, BF10
                    new BitFieldDefBase(16, 12, 13),//  16   cal gain BF13, BF12
                    new BitFieldDefBase(17, 14, 19),//  17  atten30
                    new BitFieldDefBase(18, 20, 21),//  18  rf2refampctl
                    new BitFieldDefBase(19, 22, 23),//  19  rf2refampout
                    new BitFieldDefBase(20, 26),//  20  swRfId
                    new BitFieldDefBase(21, 27)//  21  swAcalIn
                };
            }
        }
        /// <summary>
        /// Each field is one bit, with field n at bit 4 - n, so field 0 is bit 4. The set is
        /// attached to each of registers 15, 16 and 17.
        /// </summary>
        internal BitFieldDefBase[] RfStatusBFDefs
        {
            get
            {
                return new BitFieldDefBase[]    {
                    new BitFieldDefBase(0, 4),//    4 PllBadLock
                    new BitFieldDefBase(1, 3),//    3 PllError
                    new BitFieldDefBase(2, 2),//    2 PllPhaseSlip
                    new BitFieldDefBase(3, 1),//    1 PllUnlock
                    new BitFieldDefBase(4, 0)//     0 DataError
                };
            }
        }
    }
}
