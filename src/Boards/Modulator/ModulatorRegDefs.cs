/*
 * Holds the address map and bit-field layouts for the modulator's plug-in registers, which
 * ModulatorReg's constructor consumes. RegDefs_Modulator gives each of 20 indices an address and a
 * layout type. BFDefs_Modulator attaches fields by register index, while the caller places each
 * BFdefs_ array onto an index range. The two properties build fresh arrays on every read, whereas
 * the readonly fields are created once per instance.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    class ModulatorRegDefs
    {
        internal RegDef[] RegDefs_Modulator
        {
            get
            {
                // Addresses are 0x600 plus four bytes per word. For example, index 0 is 0x600 +
                // 4*3 = 0x60C and index 19 is 0x600 + 4*63 = 0x6FC.
                int offset = 0x600;
                int adrStep = 4;

                // Indices run 0 to 19 without gaps, but the word offsets jump (3 to 9, 12 to 15,
                // 32 to 34, 44 to 47, 62 to 63). Indices 1, 3 and 5 are ReadOnly and reuse the
                // type of the entry before them. Entries with a null type get no typed layout.
                return new RegDef[] { 
                        new RegDef(0, offset+adrStep*3, typeof (RfControlBF)),
                        new RegDef(1, offset+adrStep*4, typeof (RfControlBF), RegType.ReadOnly),
                        new RegDef(2, offset + adrStep * 5, typeof(RfAttenBF)),                          
                        new RegDef(3, offset + adrStep * 6, typeof(RfAttenBF), RegType.ReadOnly),
                        new RegDef(4, offset + adrStep * 7, typeof(RfLoControlBF)),                          
                        new RegDef(5, offset + adrStep * 8, typeof(RfLoControlBF), RegType.ReadOnly),
                        new RegDef(6, offset + adrStep * 9, typeof(RfAbusCntrlBF)),
                        new RegDef(7, offset + adrStep * 12, null),
                        new RegDef(8, offset + adrStep * 13, null),
                        new RegDef(9, offset + adrStep * 14, null),
                        new RegDef(10, offset + adrStep * 15, null),
                        new RegDef(11, offset + adrStep * 32, typeof (RfUtilityBF)),
                        new RegDef(12, offset + adrStep * 33, typeof (RfModeBF)),
                        new RegDef(13, offset + adrStep * 34, typeof (RfSendMaskBF)),
                        new RegDef(14, offset + adrStep * 44, typeof (RfCmdBF)),
                        new RegDef(15, offset + adrStep * 45, typeof (RfEventBF), RegType.ReadOnly),
                        new RegDef(16, offset + adrStep * 46, typeof (RfEventBF)),
                        new RegDef(17, offset + adrStep * 47, typeof (RfEventBF)),                     
                        new RegDef(18, offset + adrStep * 62, typeof (SlugFpgaVerBF), RegType.ReadOnly),                                  
                        new RegDef(19, offset + adrStep * 63, null)};
            }
        }

        internal BitFieldDef[] BFDefs_Modulator
        {
            get
            {
                // The entries' first values are 6, 11, 12, 13 and 14, which are also indices in
                // RegDefs_Modulator. Unlike the arrays below, this one is passed to
                // CreateBitFields with no index range. In the group starting with 13, the third
                // value falls from 3 to 0 as the second rises. The group starting with 14 puts
                // field 0 at 9, then fields 1 to 7 at 6 down to 0.
                BitFieldDef[] bfDef = new BitFieldDef[]{   
                        // rf_oscControl1
                        new BitFieldDef(6, 0, 0, 5),
                        
                        // cnvrstr_status
                        new BitFieldDef(11, 0, 0),
                        new BitFieldDef(11, 1, 2),
                        new BitFieldDef(11, 2, 3, 4),
                        new BitFieldDef(11, 3, 5, 7),
                        new BitFieldDef(11, 4, 8),
                        new BitFieldDef(11, 5, 9, 10),
                        
                        // putNetwork_update                        
                        new BitFieldDef(12, 0, 1),
                        new BitFieldDef(12, 1, 0),

                        // send_mask
                        new BitFieldDef(13, 0, 3),
                        new BitFieldDef(13, 1, 2),
                        new BitFieldDef(13, 2, 1),
                        new BitFieldDef(13, 3, 0),
               
                        // cnvrstr_mode
                        new BitFieldDef(14, 0, 9),
                        new BitFieldDef(14, 1, 6),
                        new BitFieldDef(14, 2, 5),
                        new BitFieldDef(14, 3, 4),
                        new BitFieldDef(14, 4, 3),
                        new BitFieldDef(14, 5, 2),
                        new BitFieldDef(14, 6, 1),
                        new BitFieldDef(14, 7, 0)                      
  
                        };

                // A new array is built on each read, so changes a caller makes to the returned
                // array do not carry over to the next read.
                return bfDef;
            }
        } 
     
        /// <summary>
        /// Field 0 spans bits 14 to 17, and fields 1 to 4 name those same bits one at a time. Field
        /// 5 spans 0 to 13, and fields 6 to 13 split it. Field 14 spans 18 to 23, and fields 15 to
        /// 20 subdivide it again, so the same bits can be reached through a wide field or through
        /// its parts. Entries 15 to 20 are listed out of numeric order.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfCntrl = new BitFieldDefBase[] { 
            new BitFieldDefBase(0, 14, 17),             // offset, pos_lo, pos_hi
            new BitFieldDefBase(1, 17),
            new BitFieldDefBase(2, 16),
            new BitFieldDefBase(3, 15),
            new BitFieldDefBase(4, 14),
            new BitFieldDefBase(5, 0, 13),

            new BitFieldDefBase(6, 12, 13),
            new BitFieldDefBase(7, 10, 11),
            new BitFieldDefBase(8, 9),
            new BitFieldDefBase(9, 7, 8),
            new BitFieldDefBase(10, 5, 6),
            new BitFieldDefBase(11, 4),
            new BitFieldDefBase(12, 2, 3),
            new BitFieldDefBase(13, 0, 1),

            new BitFieldDefBase(14, 18, 23),
            new BitFieldDefBase(15, 22, 23),
            new BitFieldDefBase(17, 23 ),
            new BitFieldDefBase(16, 22 ),
            new BitFieldDefBase(18, 18, 21),
            new BitFieldDefBase(20, 20, 21 ),
            new BitFieldDefBase(19, 18, 19) };


        /// <summary>
        /// Field 0 covers bits 12 to 16, which field 1 (bit 16) and field 2 (bits 12 to 15) split
        /// between them. Fields 3 and 4 cover bits 6 to 11 and 0 to 5, for 17 bits in all.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfAtten = new BitFieldDefBase[]{
                                        new BitFieldDefBase(0, 12, 16),
                                        new BitFieldDefBase(1, 16),
                                        new BitFieldDefBase(2, 12, 15),
                                        new BitFieldDefBase(3, 6, 11),
                                        new BitFieldDefBase(4, 0, 5)};


        /// <summary>
        /// Matches bits 0 to 17 of BFdefs_RfCntrl shifted down one field number: fields 0 to 3 are
        /// bits 17 to 14, field 4 spans 0 to 13, and fields 5 to 12 split it. No field here groups
        /// bits 14 to 17.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfLoControl = new BitFieldDefBase[]{  new BitFieldDefBase(0, 17),     
                                                                                        new BitFieldDefBase(1, 16),
                                                                                        new BitFieldDefBase(2, 15), 
                                                                                        new BitFieldDefBase(3, 14),
                                                                                        new BitFieldDefBase(4, 0, 13), 
                                                                                        new BitFieldDefBase(5, 12, 13),
                                                                                        new BitFieldDefBase(6, 10, 11), 
                                                                                        new BitFieldDefBase(7, 9),
                                                                                        new BitFieldDefBase(8, 7, 8), 
                                                                                        new BitFieldDefBase(9, 5, 6),
                                                                                        new BitFieldDefBase(10, 4),
                                                                                        new BitFieldDefBase(11, 2, 3),
                                                                                        new BitFieldDefBase(12, 0, 1)};

        /// <summary>
        /// Field 0 spans bits 5 to 7, and fields 1 to 5 are single bits at 5 − n, so field 3 sits
        /// at bit 2. ModulatorReg applies this one array to indices 15 to 17.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_RfEvent = new BitFieldDefBase[] {    new BitFieldDefBase(0, 5, 7),     
                                                                                       new BitFieldDefBase(1, 4),
                                                                                       new BitFieldDefBase(2, 3), 
                                                                                       new BitFieldDefBase(3, 2),
                                                                                       new BitFieldDefBase(4, 1), 
                                                                                       new BitFieldDefBase(5, 0)};

    }
}
