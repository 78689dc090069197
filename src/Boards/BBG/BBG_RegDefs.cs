/*
 * Describes the BBG board's register map as fixed data. It holds carrier register index constants,
 * a table giving each register index a bus address, an optional bitfield type and an access kind,
 * and bitfield layouts that number each field and place it at a low bit and, for wider fields, an
 * inclusive high bit. BFDefs_BBG ties fields to registers through the index used in RegDefs_BBG.
 * The BitFieldDefBase arrays give layouts with no register, and CommonRegAddr_BBG places
 * eCommonReg registers by address. The only code is an empty constructor and a getter that
 * rebuilds the register table on each call.
 */
using System;

using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    /// <summary>
    /// RegDefs_BBG, BFDefs_BBG and the BitFieldDefBase arrays through BFDefs_Error are instance
    /// members, so a BBG_RegDefs object is needed to reach them. From CommonRegAddr_BBG onward the
    /// tables are static and shared by every caller. Readonly only stops a field being reassigned;
    /// the elements of its array can still be overwritten.
    /// </summary>
    internal class BBG_RegDefs
    {
        #region Carrier register indexes (RegArrayCarrier positions, see CarrierReg_BBG)
        /// <summary>
        /// Each constant casts a CarrierReg_BBG member to int. Enum members are compile-time
        /// constants, so these values work in switch labels and other constant expressions, and
        /// they follow any renumbering of the enum.
        /// </summary>
        internal const int Cntrl = (int)CarrierReg_BBG.Control;
        internal const int MuxEnable = (int)CarrierReg_BBG.MuxEnable;
        internal const int MuxPause = (int)CarrierReg_BBG.MuxPause;
        internal const int MuxFlow = (int)CarrierReg_BBG.MuxFlow;
        internal const int ControlStreamReg = (int)CarrierReg_BBG.ControlStreamReg;
        internal const int Resume = (int)CarrierReg_BBG.Resume;
        internal const int Event = (int)CarrierReg_BBG.Resume;
        internal const int SignalSelect0 = (int)CarrierReg_BBG.SignalSelect0;
        internal const int SignalSelect1 = (int)CarrierReg_BBG.SignalSelect1;
        internal const int SyncControl = (int)CarrierReg_BBG.SyncControl;
        internal const int SyncConfig = (int)CarrierReg_BBG.SyncConfig;
        internal const int FeldsparMarkerMask = (int)CarrierReg_BBG.FeldsparMarkerMask;
        internal const int FeldsparMarkDelayA = (int)CarrierReg_BBG.FeldsparMarkDelayA;
        internal const int FeldsparMarkDelayB = (int)CarrierReg_BBG.FeldsparMarkDelayB;
        internal const int DacConstant = (int)CarrierReg_BBG.DacConstant;
        internal const int CommonModeOutSetup = (int)CarrierReg_BBG.CommonModeOutSetup;
        internal const int DacCntrl = (int)CarrierReg_BBG.DacCntrl;
        internal const int DacICntrl = (int)CarrierReg_BBG.DacICntrl;
        internal const int DacAux1Cntrl = (int)CarrierReg_BBG.DacAux1Cntrl;
        internal const int DacQCntrl = (int)CarrierReg_BBG.DacQCntrl;
        internal const int DacAux2Cntrl = (int)CarrierReg_BBG.DacAux2Cntrl;
        internal const int Trigger1Delay = (int)CarrierReg_BBG.Trigger1Delay;
        internal const int Trigger2Delay = (int)CarrierReg_BBG.Trigger2Delay;
        internal const int Trigger3Delay = (int)CarrierReg_BBG.Trigger3Delay;
        internal const int Trigger4Delay = (int)CarrierReg_BBG.Trigger4Delay;
        internal const int DramConfig0 = (int)CarrierReg_BBG.DramConfig0;
        internal const int DramConfig1 = (int)CarrierReg_BBG.DramConfig1;
        internal const int DramConfig2 = (int)CarrierReg_BBG.DramConfig2;
        internal const int DramConfig3 = (int)CarrierReg_BBG.DramConfig3;
        internal const int DramConfig4 = (int)CarrierReg_BBG.DramConfig4;
        internal const int FeldsparPllCore = (int)CarrierReg_BBG.FeldsparPLLcore;
        internal const int FeldsparPllLvds = (int)CarrierReg_BBG.FeldsparPLLlvds;
        internal const int FeldsparPllDefaults = (int)CarrierReg_BBG.FeldsparPLLdefaults;
        internal const int Dma3Control4 = (int)CarrierReg_BBG.Dma3Control4;
        internal const int Error = (int)CarrierReg_BBG.Error;
        internal const int ErrorMask = (int)CarrierReg_BBG.ErrorMask;
        internal const int SlugFlashCmd = (int)CarrierReg_BBG.SlugFlashCmd;
        internal const int LedBlink = (int)CarrierReg_BBG.LedBlink;
        #endregion


        /// <summary>
        /// Covers every register index from 0 to 77 exactly once, but not in index order, so an
        /// entry's array position does not give its index. For example, index 11 (SyncConfigBF at
        /// 0x0158) comes after index 26, and index 38 (0x0088) after index 42. Every address is a
        /// multiple of 4. As the word numbers beside CommonRegAddr_BBG show, address divided by 4
        /// is the 32-bit word index, so 0x0044 is word 17.
        /// </summary>
        internal RegDef[] RegDefs_BBG
        {
            // Builds a fresh array of all 78 entries on every read. Each caller therefore gets its
            // own copy, and changing an element does not carry over to the next call.
            get
            {
                // Arguments are register index, address, bitfield type and, when present, a
                // RegType. A null type leaves the register with no bitfield type, as for the run
                // at 0x0100-0x011C. Indexes 64-66 and 72 are read-only, the three FeldsparPLLBF
                // registers at 0x8100-0x8108 are write-only, and 70-71 are Flash. Indexes 68 and
                // 69 share ErrorBF_BBG but are tagged Error and ErrorMask. Some types serve
                // several registers: MuxStreamBF for 1-3, DacIQCntrlBF for 28 and 30,
                // DacAuxCntrlBF for 29 and 31, and TriggerDelayBF for 39-42. Addresses reach
                // 0x201BC, which does not fit in 16 bits.
                return new RegDef[] {
                    new RegDef(  0, 0x0004,  typeof(ControlBF_BBG)          ),
                    new RegDef(  1, 0x0008,  typeof(MuxStreamBF)            ),
                    new RegDef(  2, 0x000C,  typeof(MuxStreamBF)            ),
                    new RegDef(  3, 0x0010,  typeof(MuxStreamBF)            ),
                    new RegDef(  4, 0x0014,  typeof(ControlStreamRegBF_BBG) ),
                    new RegDef(  5, 0x0018,  null                           ),
                    new RegDef(  6, 0x001C,  typeof(EventBF_BBG)            ),
                    new RegDef(  7, 0x0030,  typeof(SignalSelect0BF)        ),
                    new RegDef(  8, 0x0034,  typeof(SignalSelect1BF)        ),
                    new RegDef(  9, 0x0040,  null                           ),
                    new RegDef( 10, 0x0044,  typeof(SyncControlBF)          ),
                    new RegDef( 12, 0x003C,  typeof(MarkerMaskBF)           ),
                    new RegDef( 13, 0x004C,  typeof(FeldsparMarkDelayBF)    ),
                    new RegDef( 14, 0x0050,  typeof(FeldsparMarkDelayBF)    ),
                    new RegDef( 15, 0x005C,  typeof(DacConstantBF)          ),
                    new RegDef( 47, 0x0060,  null                           ),
                    new RegDef( 48, 0x0064,  null                           ),
                    new RegDef( 49, 0x0068,  null                           ),
                    new RegDef( 50, 0x0070,  typeof(DramConfig0BF)          ),
                    new RegDef( 51, 0x0074,  typeof(DramConfig1BF)          ),
                    new RegDef( 52, 0x0078,  typeof(DramConfig2BF)          ),
                    new RegDef( 53, 0x007C,  typeof(DramConfig3BF)          ),
                    new RegDef( 54, 0x0080,  typeof(DramConfig4BF)          ),
                    new RegDef( 45, 0x0090,  null                           ),
                    new RegDef( 46, 0x0094,  null                           ),
                    new RegDef( 43, 0x0098,  null                           ),
                    new RegDef( 44, 0x009C,  null                           ),
                    new RegDef( 16, 0x0100,  null                           ),
                    new RegDef( 17, 0x0104,  null                           ),
                    new RegDef( 18, 0x0108,  null                           ),
                    new RegDef( 19, 0x010C,  null                           ),
                    new RegDef( 20, 0x0110,  null                           ),
                    new RegDef( 21, 0x0114,  null                           ),
                    new RegDef( 22, 0x0118,  null                           ),
                    new RegDef( 23, 0x011C,  null                           ),
                    new RegDef( 24, 0x0120,  typeof(CommonModeOutSetupBF)   ),
                    new RegDef( 25, 0x0124,  null                           ),
                    new RegDef( 26, 0x0128,  null                           ),
                    new RegDef( 11, 0x0158,  typeof(SyncConfigBF)           ),
                    new RegDef( 27, 0x018C,  typeof(DacCntrlBF)             ),
                    new RegDef( 28, 0x0190,  typeof(DacIQCntrlBF)           ),
                    new RegDef( 29, 0x0194,  typeof(DacAuxCntrlBF)          ),
                    new RegDef( 30, 0x0198,  typeof(DacIQCntrlBF)           ),
                    new RegDef( 31, 0x019C,  typeof(DacAuxCntrlBF)          ),
                    new RegDef( 32, 0x0200,  null                           ),
                    new RegDef( 33, 0x0204,  null                           ),
                    new RegDef( 34, 0x020C,  typeof(SymbolMapControlBF)     ),
                    new RegDef( 35, 0x0210,  typeof(DownUpSamplingBF)       ),
                    new RegDef( 36, 0x0214,  null                           ),
                    new RegDef( 37, 0x0218,  null                           ),
                    new RegDef( 74, 0x0230,  null                           ),
                    new RegDef( 75, 0x0234,  null                           ),
                    new RegDef( 39, 0x0244,  typeof(TriggerDelayBF)         ),
                    new RegDef( 40, 0x0248,  typeof(TriggerDelayBF)         ),
                    new RegDef( 41, 0x024C,  typeof(TriggerDelayBF)         ),
                    new RegDef( 42, 0x0250,  typeof(TriggerDelayBF)         ),
                    new RegDef( 38, 0x0088,  null                           ),
                    new RegDef( 55, 0x03F0,  null                           ),
                    new RegDef( 56, 0x03F4,  null                           ),
                    new RegDef( 57, 0x03F8,  null                           ),
                    new RegDef( 58, 0x03FC,  null                           ),
                    new RegDef( 59, 0x0224,  null                           ),
                    new RegDef( 60, 0x0228,  null                           ),
                    new RegDef( 72, 0x0410,  null,                          RegType.ReadOnly  ),
                    new RegDef( 73, 0x0414,  null                           ),
                    new RegDef( 61, 0x8100,  typeof(FeldsparPLLBF),         RegType.WriteOnly ),
                    new RegDef( 62, 0x8104,  typeof(FeldsparPLLBF),         RegType.WriteOnly ),
                    new RegDef( 63, 0x8108,  typeof(FeldsparPLLBF),         RegType.WriteOnly ),
                    new RegDef( 64, 0x2013C, null,                          RegType.ReadOnly  ),
                    new RegDef( 65, 0x2017C, null,                          RegType.ReadOnly  ),
                    new RegDef( 66, 0x201BC, null,                          RegType.ReadOnly  ),
                    new RegDef( 67, 0x20190, typeof(DmaControl4BF)          ),
                    new RegDef( 68, 0x0458,  typeof(ErrorBF_BBG),           RegType.Error     ),
                    new RegDef( 69, 0x045C,  typeof(ErrorBF_BBG),           RegType.ErrorMask ),
                    new RegDef( 70, 0x0140,  null,                          RegType.Flash     ),
                    new RegDef( 71, 0x0144,  typeof(SlugFlashCmdBF),        RegType.Flash     ),
                    new RegDef( 76, 0x0260,  typeof(LedBlinkBF)             ),
                    new RegDef( 77, 0x0490,  null                           )
                };
            }
        }

        /// <summary>
        /// Each row gives register index, field number, low bit and, for fields wider than one bit,
        /// the inclusive high bit. The register index is the one RegDefs_BBG gives the matching
        /// type, so 10 is SyncControlBF at 0x0044 and 50-54 are the DramConfig registers. Row (10,
        /// 3, 3, 5) is three bits wide, with mask ((1&lt;&lt;3)-1)&lt;&lt;3 = 0x38. Field numbers
        /// need not follow bit order: register 7 has field 3 at bits 0-4 and field 1 at bits 24-28.
        /// Register 12 has field 17 spanning bits 0-15 and field 0 spanning 16-31, overlapping
        /// one-bit fields 18-33 and 1-16 respectively.
        /// </summary>
        internal readonly BitFieldDef[] BFDefs_BBG =  {
          new BitFieldDef( 10,     0,    0   ),
          new BitFieldDef( 10,     1,    1   ),
          new BitFieldDef( 10,     2,    2   ),
          new BitFieldDef( 10,     3,    3,     5   ),

          new BitFieldDef( 10,     4,    6   ),
          new BitFieldDef( 10,     5,    8   ),
          new BitFieldDef( 10,     6,    9   ),
          new BitFieldDef( 10,     7,    10  ),

          new BitFieldDef( 10,     8,    11,    12  ),
          new BitFieldDef( 10,     9,    13  ),
          new BitFieldDef( 10,    10,    14  ),
          new BitFieldDef( 10,    12,    15  ),

          new BitFieldDef( 10,    11,    16,    23  ),
          new BitFieldDef( 11,     0,     0,    7   ),
          new BitFieldDef( 11,     1,     8,    10  ),
          new BitFieldDef( 11,     2,    11,    13  ),

          new BitFieldDef( 11,     3,    14,    15  ),
          new BitFieldDef( 11,     4,    16,    17  ),
          new BitFieldDef( 11,     5,    18,    23  ),
          new BitFieldDef( 11,     6,    24,    28  ),

          new BitFieldDef(  7,     3,     0,      4  ),
          new BitFieldDef(  7,     2,     8,     12  ),
          new BitFieldDef(  7,     0,    16,     20  ),
          new BitFieldDef(  7,     1,    24,     28  ),

          new BitFieldDef(  8,     3,     0,      4  ),
          new BitFieldDef(  8,     2,     8,     12  ),
          new BitFieldDef(  8,     1,    16,     20  ),
          new BitFieldDef(  8,     0,    24,     28  ),

          new BitFieldDef( 12,    17,     0,     15  ),
          new BitFieldDef( 12,    18,     0          ),
          new BitFieldDef( 12,    19,     1          ),
          new BitFieldDef( 12,    20,     2          ),

          new BitFieldDef( 12,    21,     3          ),
          new BitFieldDef( 12,    22,     4          ),
          new BitFieldDef( 12,    23,     5          ),
          new BitFieldDef( 12,    24,     6          ),

          new BitFieldDef( 12,    25,     7          ),
          new BitFieldDef( 12,    26,     8          ),
          new BitFieldDef( 12,    27,     9          ),
          new BitFieldDef( 12,    28,    10          ),
 
          new BitFieldDef( 12,    29,    11          ),
          new BitFieldDef( 12,    30,    12          ),
          new BitFieldDef( 12,    31,    13          ),
          new BitFieldDef( 12,    32,    14          ),

          new BitFieldDef( 12,    33,    15          ),
          new BitFieldDef( 12,     0,    16,    31   ),
          new BitFieldDef( 12,     1,    16          ),
          new BitFieldDef( 12,     2,    17          ),

          new BitFieldDef( 12,     3,    18          ),
          new BitFieldDef( 12,     4,    19          ),
          new BitFieldDef( 12,     5,    20          ),
          new BitFieldDef( 12,     6,    21          ),

          new BitFieldDef( 12,     7,    22          ),
          new BitFieldDef( 12,     8,    23          ),
          new BitFieldDef( 12,     9,    24          ),
          new BitFieldDef( 12,    10,    25          ),

          new BitFieldDef( 12,    11,    26          ),
          new BitFieldDef( 12,    12,    27          ),
          new BitFieldDef( 12,    13,    28          ),
          new BitFieldDef( 12,    14,    29          ),

          new BitFieldDef( 12,    15,    30          ),
          new BitFieldDef( 12,    16,    31          ),
          new BitFieldDef( 15,     0,     0,    15   ),
          new BitFieldDef( 15,     1,    16,    31   ),

          new BitFieldDef( 50,     0,     0          ),
          new BitFieldDef( 50,     1,     1,     2   ),
          new BitFieldDef( 50,     2,     3          ),
          new BitFieldDef( 50,     3,     4          ),

          new BitFieldDef( 50,     4,     5          ),
          new BitFieldDef( 50,     5,     6,     7   ),
          new BitFieldDef( 50,     6,     8          ),
          new BitFieldDef( 50,     7,     9          ),

          new BitFieldDef( 50,     8,    10          ),
          new BitFieldDef( 50,     9,    11          ),
          new BitFieldDef( 50,    10,    12          ),
          new BitFieldDef( 50,    11,    13,    15   ),

          new BitFieldDef( 50,    12,    16,    18   ),
          new BitFieldDef( 50,    13,    19,    21   ),
          new BitFieldDef( 50,    14,    22,    23   ),
          new BitFieldDef( 50,    15,    24,    25   ),

          new BitFieldDef( 50,    16,    26,    27   ),
          new BitFieldDef( 50,    17,    28,    29   ),
          new BitFieldDef( 50,    18,    30,    31   ),
          new BitFieldDef( 51,     0,     0,    2    ),

          new BitFieldDef( 51,     1,     3,    5    ),
          new BitFieldDef( 51,     2,     6,    8    ),
          new BitFieldDef( 51,     3,     9,    11   ),
          new BitFieldDef( 51,     4,    12,    14   ),

          new BitFieldDef( 51,     5,    15,    17   ),
          new BitFieldDef( 51,     6,    18,    21   ),
          new BitFieldDef( 51,     7,    22,    24   ),
          new BitFieldDef( 51,     8,    25,    27   ),

          new BitFieldDef( 51,     9,    28,    30   ),
          new BitFieldDef( 51,    10,    31          ),
          new BitFieldDef( 52,     0,     0,    15   ),
          new BitFieldDef( 52,     1,    16,    23   ),

          new BitFieldDef( 52,     2,    24,    31   ),
          new BitFieldDef( 53,     0,     0,     16  ),
          new BitFieldDef( 53,     1,    17,     21  ),
          new BitFieldDef( 53,     2,    22,     26  ),

          new BitFieldDef( 53,     3,    27,     31  ),
          new BitFieldDef( 54,     0,     0          ),
          new BitFieldDef( 54,     1,     1          ),
          new BitFieldDef( 54,     2,     2          ),

          new BitFieldDef( 54,     3,     3,    4    ),
          new BitFieldDef( 54,     4,     5,    6    ),
          new BitFieldDef( 54,     5,     7          ),
          new BitFieldDef( 54,     6,    31          ),
 
          new BitFieldDef( 34,     0,     0,    11),
          new BitFieldDef( 34,     1,    16,    23),
          new BitFieldDef( 35,     0,     0        ),
          new BitFieldDef( 35,     2,     4,     9),

          new BitFieldDef( 35,     1,    16,    31),
          new BitFieldDef( 39,     1,     0,    30),
          new BitFieldDef( 39,     0,    31        ),
          new BitFieldDef( 40,     1,     0,    30),

          new BitFieldDef( 40,     0,    31        ),
          new BitFieldDef( 41,     1,     0,    30),
          new BitFieldDef( 41,     0,    31        ),
          new BitFieldDef( 42,     1,     0,    30),

          new BitFieldDef( 42,     0,    31        ),
          new BitFieldDef( 27,     0,     0),
          new BitFieldDef( 27,     1,     1),
          new BitFieldDef( 27,     2,     2,    5),

          new BitFieldDef( 27,     3,     6,    7),
          new BitFieldDef( 27,     4,     8),
          new BitFieldDef( 27,     5,     9),
          new BitFieldDef( 27,     6,    10),

          new BitFieldDef( 27,     7,    11),
          new BitFieldDef( 27,     8,    12),
          new BitFieldDef( 27,     9,    13),
          new BitFieldDef( 27,    10,    14),

          new BitFieldDef( 27,    11,    15),
          new BitFieldDef( 24,     1,    19,    21),
          new BitFieldDef( 24,     0,    16,    18),
          new BitFieldDef( 24,     2,     0,    15),

          new BitFieldDef( 76,     0,     1, 31),
          new BitFieldDef( 76,     1,     0)
        };

        /// <summary>
        /// Field layout with no register index; RegDefs_BBG gives DmaControl4BF to register 67 at
        /// 0x20190. Fields 5 down to 1 occupy bits 0 to 4 in reverse order, field 0 spans bits 5-7
        /// and field 6 is bit 8. All described bits therefore fall within mask 0x1FF.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_DmaControl4  = {
          new BitFieldDefBase( 5, 0),
          new BitFieldDefBase( 4, 1),
          new BitFieldDefBase( 3, 2),
          new BitFieldDefBase( 2, 3),
          new BitFieldDefBase( 1, 4),
          new BitFieldDefBase( 0, 5, 7),
          new BitFieldDefBase( 6, 8)
        };


        /// <summary>
        /// Field 0 is a ten-bit value in bits 0-9, holding 0 to 1023. Fields 1 and 2 are single
        /// bits at 14 and 15, and bits 10-13 have no field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_DacIQCntrl = {
          new BitFieldDefBase( 0,  0,  9),
          new BitFieldDefBase( 1, 14),
          new BitFieldDefBase( 2 ,15)
        };

        /// <summary>
        /// Shares the ten-bit field 0 at bits 0-9 with BFdefs_DacIQCntrl but adds a third single
        /// bit, putting fields 1-3 at bits 13, 14 and 15. The same field number therefore names a
        /// different bit here: field 1 is bit 13 here but bit 14 in the IQ layout.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_DacAuxCntrl = {
          new BitFieldDefBase( 0,  0,  9),
          new BitFieldDefBase( 1, 13),
          new BitFieldDefBase( 2, 14),
          new BitFieldDefBase( 3, 15)
        };


        /// <summary>
        /// Fields 0-3 sit at bits 0-3, fields 4-11 at bits 7-14, and fields 12-13 at bits 17-18, so
        /// field and bit numbers match only for 0-3. Bits 4-6, 15-16 and 19-31 have no field.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_MuxStream = {
          new BitFieldDefBase( 0,   0),
          new BitFieldDefBase( 1,   1),
          new BitFieldDefBase( 2,   2),
          new BitFieldDefBase( 3,   3),
          new BitFieldDefBase( 4,   7),
          new BitFieldDefBase( 5,   8),
          new BitFieldDefBase( 6,   9),
          new BitFieldDefBase( 7,  10),
          new BitFieldDefBase( 8,  11),
          new BitFieldDefBase( 9,  12),
          new BitFieldDefBase(10,  13),
          new BitFieldDefBase(11,  14),
          new BitFieldDefBase(12,  17),
          new BitFieldDefBase(13,  18)
        };

        /// <summary>
        /// Field 0 is the top three bits 29-31 (values 0-7), field 1 the low byte at bits 0-7, and
        /// field 2 ten bits at 16-25 (values 0-1023). Registers 13 and 14 both carry
        /// FeldsparMarkDelayBF.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_FeldsparMarkDelay  = {
          new BitFieldDefBase( 0, 29, 31),
          new BitFieldDefBase( 1,  0,  7),
          new BitFieldDefBase( 2, 16, 25)
        };


        /// <summary>
        /// Eleven fields tile bits 0-15 in field order with no gaps. Fields 0, 1 and 4 are two bits
        /// wide, field 5 is three bits at 8-10 (values 0-7), and the rest are single bits. The
        /// three FeldsparPLLBF registers in RegDefs_BBG are write-only.
        /// </summary>
        internal readonly BitFieldDefBase[] BFdefs_FeldsparPll  = {
          new BitFieldDefBase( 0,    0,      1),
          new BitFieldDefBase( 1,    2,      3),
          new BitFieldDefBase( 2,    4       ),
          new BitFieldDefBase( 3,    5       ),
          new BitFieldDefBase( 4,    6,      7),
          new BitFieldDefBase( 5,    8,     10),
          new BitFieldDefBase( 6,   11       ),
          new BitFieldDefBase( 7,   12       ),
          new BitFieldDefBase( 8,   13       ),
          new BitFieldDefBase( 9,   14       ),
          new BitFieldDefBase(10,   15       )
        };

        /// <summary>
        /// Registers 68 and 69 both carry ErrorBF_BBG. Every field here is one bit: fields 4-13 sit
        /// at bits 1-10, field 1 at 11, fields 14-18 at 12-16, and fields 0, 2 and 3 at 17, 18 and
        /// 19. Bit 0 and bits 20-31 have no field. For example, field 0 corresponds to mask
        /// 1&lt;&lt;17 = 0x20000.
        /// </summary>
        internal readonly BitFieldDefBase[] BFDefs_Error = {
          new BitFieldDefBase( 4,  1),
          new BitFieldDefBase( 5,  2),
          new BitFieldDefBase( 6,  3),
          new BitFieldDefBase( 7,  4),

          new BitFieldDefBase( 8,  5),
          new BitFieldDefBase( 9,  6),
          new BitFieldDefBase(10,  7),
          new BitFieldDefBase(11,  8),

          new BitFieldDefBase(12,  9),
          new BitFieldDefBase(13, 10),
          new BitFieldDefBase( 1, 11),
          new BitFieldDefBase(14, 12),

          new BitFieldDefBase(15, 13),
          new BitFieldDefBase(16, 14),
          new BitFieldDefBase(17, 15),
          new BitFieldDefBase(18, 16),

          new BitFieldDefBase( 0, 17),
          new BitFieldDefBase( 2, 18),
          new BitFieldDefBase( 3, 19)
        };




        /// <summary>
        /// The body is empty. The instance arrays are filled by their field initializers, which run
        /// before the constructor body.
        /// </summary>
        public BBG_RegDefs()
        {
        }


        /// <summary>
        /// Places each eCommonReg register at an address on this board. The number after each entry
        /// is the address divided by 4: 0x0154 / 4 = 85 for Status, and 0x0430 / 4 = 268 for
        /// EventPXITrig. Entries are not sorted by address. Command at 0x0000 lies below every
        /// address in RegDefs_BBG, whose lowest is 0x0004.
        /// </summary>
        internal static readonly CommonRegAddr[] CommonRegAddr_BBG = new CommonRegAddr[] {
            new CommonRegAddr(eCommonReg.Command,               0x0000  ),  // uint    0
            new CommonRegAddr(eCommonReg.Status,                0x0154  ),  // uint   85
            new CommonRegAddr(eCommonReg.ErrorStatus,           0x0150  ),  // uint   84
            new CommonRegAddr(eCommonReg.ErrorEnable,           0x0164  ),  // uint   89
            new CommonRegAddr(eCommonReg.ErrorMask,             0x0160  ),  // uint   88
            new CommonRegAddr(eCommonReg.ErrorAck,              0x0168  ),  // uint   90
            new CommonRegAddr(eCommonReg.DigMuxSpeed,           0x0024  ),  // uint    9
            new CommonRegAddr(eCommonReg.Scratch0,              0x0028  ),  // uint   10
            new CommonRegAddr(eCommonReg.Version,               0x0020  ),  // uint    8
            new CommonRegAddr(eCommonReg.AXIRev,                0x002C  ),  // uint   11
            new CommonRegAddr(eCommonReg.SlotIDPxi,             0x0238  ),  // uint  142
            new CommonRegAddr(eCommonReg.FirmwareVerID,         0x023C  ),  // uint  143
            new CommonRegAddr(eCommonReg.ChasisIDPxi,           0x0240  ),  // uint  144
            new CommonRegAddr(eCommonReg.IPCore,                0x0054  ),  // uint   21
            new CommonRegAddr(eCommonReg.MiscControl,           0x0084  ),  // uint   33
            new CommonRegAddr(eCommonReg.EventRetrig,           0x0058  ),  // uint   22
            new CommonRegAddr(eCommonReg.EventChn0,             0x005C  ),  // uint   23
            new CommonRegAddr(eCommonReg.EventChn1,             0x0148  ),  // uint   82
            new CommonRegAddr(eCommonReg.EventPLLRef,           0x014C  ),  // uint   83
            new CommonRegAddr(eCommonReg.EventPXITrig,          0x0430  ),  // uint  268
            new CommonRegAddr(eCommonReg.MboCapability,         0x0448  ),  // uint  274
            new CommonRegAddr(eCommonReg.StrobeCheck,           0x0450  ),  // uint  276
            new CommonRegAddr(eCommonReg.TriggerDelayChn1ns,    0x0460  ),  // uint  280
            new CommonRegAddr(eCommonReg.MBODecimation,         0x0464  ),  // uint  281
            new CommonRegAddr(eCommonReg.MBOOverflow,           0x0468  ),  // uint  282
            new CommonRegAddr(eCommonReg.DmaControl0,           0x0470  ),  // uint  284
            new CommonRegAddr(eCommonReg.DmaControl1,           0x0474  ),  // uint  285
            new CommonRegAddr(eCommonReg.TrigOut0Ctrl,          0x047C  ),  // uint  287
            new CommonRegAddr(eCommonReg.TrigOut1Ctrl,          0x0480  ),  // uint  288
            new CommonRegAddr(eCommonReg.TrigOut2Ctrl,          0x0484  ),  // uint  289
            new CommonRegAddr(eCommonReg.TrigOut3Ctrl,          0x0488  ),  // uint  290
            new CommonRegAddr(eCommonReg.TrigOut4Ctrl,          0x048C  ),  // uint  291
        };

        /// <summary>
        /// Fields 4, 3 and 2 are single bits at 18, 19 and 20. Field 1 is five bits at 21-25
        /// (values 0-31), field 0 six bits at 26-31 (values 0-63), and field 5 five bits at 0-4.
        /// Bits 5-17 have no field.
        /// </summary>
        internal static readonly BitFieldDefBase[] BFdefs_Trigger = {
          new BitFieldDefBase(  4, 18),
          new BitFieldDefBase(  3, 19),
          new BitFieldDefBase(  2, 20),
          new BitFieldDefBase(  1, 21, 25),
          new BitFieldDefBase(  0, 26, 31),
          new BitFieldDefBase(  5, 0, 4)
        };

        /// <summary>
        /// The first six entries repeat BFdefs_Trigger exactly, so fields 0-5 name the same bits in
        /// both layouts. Two fields are added: field 7 at bits 8-10 and field 6 at bit 11.
        /// </summary>
        internal static readonly BitFieldDefBase[] BFdefs_TriggerPxi = {
          new BitFieldDefBase(  4, 18),
          new BitFieldDefBase(  3, 19),
          new BitFieldDefBase(  2, 20),
          new BitFieldDefBase(  1, 21, 25),
          new BitFieldDefBase(  0, 26, 31),
          new BitFieldDefBase(  5, 0, 4),
          new BitFieldDefBase(  7, 8, 10),
          new BitFieldDefBase(  6, 11)
        };


        // Common IQ Main Register see Mmmory Map
        internal static readonly BitFieldDefBase[] BFDefs_Command = {
          new BitFieldDefBase( 1,  8),
          new BitFieldDefBase( 2,  9),
          new BitFieldDefBase( 3, 10),
          new BitFieldDefBase( 4,  8, 10),
          
          new BitFieldDefBase( 0, 11),
          new BitFieldDefBase( 5,  6),
          new BitFieldDefBase( 6, 28),
          new BitFieldDefBase( 7,  0),

          new BitFieldDefBase( 8,  1),
          new BitFieldDefBase( 9,  2),
          new BitFieldDefBase(10,  5),
          new BitFieldDefBase(11, 29),

          new BitFieldDefBase(13, 30),
          new BitFieldDefBase(12, 31)
        };

        // Common IQ Status Register see Mmmory Map
        internal static readonly BitFieldDefBase[] BFDefs_Status = {
          new BitFieldDefBase( 5,  0),
          new BitFieldDefBase( 6,  1),
          new BitFieldDefBase( 7,  2),
          new BitFieldDefBase( 8,  3),
          
          new BitFieldDefBase( 9,  4),
          new BitFieldDefBase(10,  5),
          new BitFieldDefBase(11,  6),
          new BitFieldDefBase(12,  7),

          new BitFieldDefBase(13,  8),
          new BitFieldDefBase(14,  9),
          new BitFieldDefBase(15, 10),
          new BitFieldDefBase(16, 13),

          new BitFieldDefBase(17, 14),
          new BitFieldDefBase(18, 15),
          new BitFieldDefBase(19, 18),

          new BitFieldDefBase( 4, 20),
          new BitFieldDefBase(23, 21),
          new BitFieldDefBase( 2, 22),

          new BitFieldDefBase( 3, 26),
          new BitFieldDefBase( 1, 27),
          new BitFieldDefBase( 0, 28),
          new BitFieldDefBase(20, 31),

          new BitFieldDefBase(21, 30),
          new BitFieldDefBase(22, 30, 31)
        };  

        // Common IQ Control Register see Mmmory Map         
        internal static readonly BitFieldDefBase[] BFDefs_Cntrl = {
          new BitFieldDefBase( 4,  0),      
          new BitFieldDefBase( 5,  1),
          new BitFieldDefBase( 6,  2),
          new BitFieldDefBase( 7,  3),
          new BitFieldDefBase( 8,  4),
          
          new BitFieldDefBase( 9,  5),         
          new BitFieldDefBase(22,  8),
          new BitFieldDefBase(10,  9),

          new BitFieldDefBase(11, 13),
          new BitFieldDefBase(12, 14),
          new BitFieldDefBase(13, 15),
          new BitFieldDefBase(14, 16),
          new BitFieldDefBase(15, 17),

          new BitFieldDefBase(16, 18),
          new BitFieldDefBase(17, 19),
          new BitFieldDefBase(18, 20),

          new BitFieldDefBase(19, 22),
          new BitFieldDefBase(20, 23),
          new BitFieldDefBase(21, 24),

          new BitFieldDefBase( 0, 25),
          new BitFieldDefBase( 1, 26),
          new BitFieldDefBase( 2,25,26),

          new BitFieldDefBase( 3, 27),
          new BitFieldDefBase(23, 28),
          new BitFieldDefBase(24, 29),
          new BitFieldDefBase(25, 30)

        };

        /// <summary>
        /// Two one-bit fields with swapped numbering: field 1 is bit 0 and field 0 is bit 1. In the
        /// Command, Status and Cntrl layouts above, a wide field covers bits that are also named
        /// singly. Command field 4 spans bits 8-10 of fields 1-3, Status field 22 spans bits 30-31
        /// of fields 21 and 20, and Cntrl field 2 spans bits 25-26 of fields 0 and 1, so writing
        /// the wide field changes all of those. The Event layout below likewise scatters fields
        /// across bits, with field 29 at bit 0 and field 1 at bit 31.
        /// </summary>
        internal static readonly BitFieldDefBase[] BFDefs_ControlStream = {
          new BitFieldDefBase( 1,  0),
          new BitFieldDefBase( 0,  1)
        };


        // Common IQ Event Register see Mmmory Map      
        internal static readonly BitFieldDefBase[] BFDefs_Event = {
          new BitFieldDefBase(  5, 27),
          new BitFieldDefBase(  3, 16),
          new BitFieldDefBase(  2, 17),
          new BitFieldDefBase(  4, 18),

          new BitFieldDefBase(  7,  2),
          new BitFieldDefBase( 27,  3),
          new BitFieldDefBase( 14,  4),
          new BitFieldDefBase( 15,  5),

          new BitFieldDefBase( 16,  6),
          new BitFieldDefBase( 17,  7),
          new BitFieldDefBase( 6, 13),         
          new BitFieldDefBase( 10, 25),

          new BitFieldDefBase( 11, 26),
          new BitFieldDefBase( 12, 28),
          new BitFieldDefBase( 13, 29),
          new BitFieldDefBase( 1,  31),

          new BitFieldDefBase( 27,  3),
          new BitFieldDefBase( 18,  8),
          new BitFieldDefBase( 19,  9),
          new BitFieldDefBase( 20, 10),

          new BitFieldDefBase( 21, 11),
          new BitFieldDefBase( 22, 12),
          new BitFieldDefBase( 23, 14),
          new BitFieldDefBase( 24, 15),

          new BitFieldDefBase( 25, 20),
          new BitFieldDefBase( 26, 22),
          new BitFieldDefBase( 0,  30),     
          new BitFieldDefBase( 28,  1),
          new BitFieldDefBase( 29,  0)
        };
    }
}
