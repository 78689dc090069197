using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Register and bitfield tables for the Feldspar board. The configuration table, the status
    /// table and the two BitFieldDef lists are kept as parallel sets. Every register number used as
    /// the first argument of a BitFieldDef also appears as the first argument of a RegDef in the
    /// matching table: 60, 0, 1, 2, 55 and 59 in RegDefs_Feldspar, and 0, 9, 10 and 12 in
    /// RegDefs_FeldsparStatus.
    /// </summary>
    class FeldsparRegDefs
    {
        // Register defs
        internal readonly RegDef[] RegDefs_Feldspar = 
			{
    			new RegDef(60, 0, typeof(PllStatusBF), RegType.Status), // Pll_Lock_Loss_Lat, Pll_Phase_Ok_Lat, Pll_Unlock_Lat
	    		new RegDef(0,  4, typeof(FilterMode1BF),  RegType.Volatile), // FilterMode1
		    	new RegDef(1,  5, typeof(FilterMode2BF),  RegType.Volatile), // FilterMode2
			    new RegDef(2,  6, typeof(OfdmBF),         RegType.Volatile), // OfdmBF
    			new RegDef(3,  7, typeof(ModeBF),         RegType.Volatile), // Mode
	    		new RegDef(4,  8, null,          RegType.Volatile),
		    	new RegDef(5,  9, null,          RegType.Volatile),
			    new RegDef(6,  10, null,         RegType.Volatile),
    			new RegDef(7,  11, null,         RegType.Volatile),
	    		new RegDef(8,  12, null,         RegType.Volatile),
		    	new RegDef(9, 13, null,          RegType.Volatile),
			    new RegDef(10, 14, null,         RegType.Volatile),
    			new RegDef(11, 15, null,         RegType.Volatile),
	    		new RegDef(12, 16, typeof(PhaseNoiseBF),  RegType.Volatile), // Phase Noise Mode 1
		    	new RegDef(13, 17, null,         RegType.Volatile),
			    new RegDef(14, 18, null,         RegType.Volatile),
    			new RegDef(15, 19, null,         RegType.Volatile),
	    		new RegDef(16, 20, null,         RegType.Volatile),
		    	new RegDef(17, 21, null,         RegType.Volatile),
			    new RegDef(18, 22, null,         RegType.Volatile),
    			new RegDef(19, 23, null,         RegType.Volatile),
	    		new RegDef(20, 24, null,         RegType.Volatile),
		    	new RegDef(21, 25, null,         RegType.Volatile),
			    new RegDef(22, 26, null,         RegType.Volatile),
    			new RegDef(23, 27, null,         RegType.Volatile),
	    		new RegDef(24, 28, null,         RegType.Volatile),
		    	new RegDef(25, 29, null,         RegType.Volatile),
			    new RegDef(26, 30, typeof(ModeBF),         RegType.Volatile), // Mode for B
    			new RegDef(27, 31, null,         RegType.Volatile),
	    		new RegDef(28, 32, null,         RegType.Volatile),
		    	new RegDef(29, 33, null,         RegType.Volatile),
			    new RegDef(30, 34, null,         RegType.Volatile),
    			new RegDef(31, 35, null,         RegType.Volatile),
	    		new RegDef(32, 36, null,         RegType.Volatile),
		    	new RegDef(33, 37, null,         RegType.Volatile),
			    new RegDef(34, 38, null,         RegType.Volatile),
    			new RegDef(35, 39, typeof(PhaseNoiseBF),         RegType.Volatile), // Phase Noise Mode B
	    		new RegDef(36, 40, null,         RegType.Volatile),
		    	new RegDef(37, 41, null,         RegType.Volatile),
			    new RegDef(38, 42, null,         RegType.Volatile),
    			new RegDef(39, 43, null,         RegType.Volatile),
				new RegDef(40, 44, null,         RegType.Volatile),
				new RegDef(41, 45, null,         RegType.Volatile),
				new RegDef(42, 46, null,         RegType.Volatile),
				new RegDef(43, 47, null,         RegType.Volatile),
				new RegDef(44, 48, null,         RegType.Volatile),
				new RegDef(45, 49, null,         RegType.Volatile),
				new RegDef(46, 50, null,         RegType.Volatile),
				new RegDef(47, 51, null,         RegType.Volatile),
				new RegDef(48, 52, null,         RegType.Volatile),
				new RegDef(49, 53, null,         RegType.Volatile),
				new RegDef(50, 54, null,         RegType.Volatile),
				new RegDef(51, 55, null,         RegType.Volatile),
				new RegDef(52, 56, null,         RegType.Volatile),
				new RegDef(53, 57, null,         RegType.Volatile),
				new RegDef(54, 58, null,         RegType.Volatile),
				new RegDef(55, 59, typeof(NoiseConfigBF),         RegType.Volatile), //Config Mode A
				new RegDef(56, 60, null,         RegType.Volatile),
				new RegDef(57, 61, typeof(MarkBF),         RegType.Volatile), // Valid Mark A
				new RegDef(58, 62, typeof(MarkBF),         RegType.Volatile), // Valid Mark B
				new RegDef(59, 63, typeof(TrigBF_fs),         RegType.Trigger), // Arm
			};

        // Register defs for status reporting
        internal readonly RegDef[] RegDefs_FeldsparStatus = new RegDef[]
    	{
	    	new RegDef(0,  0, typeof(OverloadBF),                RegType.Status), // Overload
		    new RegDef(1,  1, null,                         RegType.Status),
			new RegDef(2,  2, null,         RegType.Status),
			new RegDef(3,  3, null,         RegType.Status),
			new RegDef(4,  4, null,         RegType.Status),
			new RegDef(5,  5, null,         RegType.Status),
			new RegDef(6,  6, null,         RegType.Status),
			new RegDef(7,  7, null,         RegType.Status),
			new RegDef(8,  8, null,         RegType.Status),
	    	new RegDef(9,  9, typeof(InputFilterBF),                RegType.Status), // Input filter selection
		    new RegDef(10, 10, typeof(OutputFilterBF),              RegType.Status), // Output filter selection
			new RegDef(11, 11, null,        RegType.Status), 
	    	new RegDef(12, 12, typeof(UsrCk_CountBF),               RegType.Status), // User Clock counter for LO clock - this register is different from Daytona
		    new RegDef(13, 13, null,        RegType.Status),
	    };

        // BitField defs		
        internal readonly BitFieldDef[] BFdefs_Status = new BitFieldDef[]
            {
                new BitFieldDef(9, 0, 0, 1), //NOM0, NOM1 -- Input filter selection
                new BitFieldDef(9, 1, 2, 3), //WFW0, WFW1 -- Output filter selection
                new BitFieldDef(9, 2, 4, 23), // Nom Frequency - 20 bits
                new BitFieldDef(10, 0, 0, 2), // Bandwidth, 3 bits
                new BitFieldDef(10, 1, 3, 5), // Bandwidth, 3 bits
                new BitFieldDef(10, 2, 6, 23), // Wfm Frequency - 18 bits
                new BitFieldDef(12, 0, 0, 22), // User Clock count - 23 bits
                new BitFieldDef(12, 1, 23),  // User Clock count overflow
                new BitFieldDef(0, 0, 0, 3), // Peak Power Saturate, M8, M9, M10
                new BitFieldDef(0, 1, 4, 5), // Voltage Saturate
                new BitFieldDef(0, 2, 7), // Wfm0 Saturate
                new BitFieldDef(0, 3, 8), // Wfm1 Saturate
                new BitFieldDef(0, 4, 9), // Rms Power Saturate
                new BitFieldDef(0, 5, 10), // ADCM16 Saturate
                new BitFieldDef(0, 6, 11), // ADCM17 Saturate
                new BitFieldDef(0, 7, 12), // ADCM18 Saturate
                new BitFieldDef(0, 8, 13), // ADCM19 Saturate
                new BitFieldDef(0, 9, 14), // BB VA Saturate
                new BitFieldDef(0, 10, 15), // BB VB Saturate
                new BitFieldDef(0, 11, 16), // BB IA Saturate
                new BitFieldDef(0, 12, 17), // BB IB Saturate
                new BitFieldDef(0, 13, 18), // BB IP0 Saturate
                new BitFieldDef(0, 14, 19), // BB IP1 Saturate
                new BitFieldDef(0, 15, 20), // Power A Saturate
                new BitFieldDef(0, 16, 21), // RMS A Saturate
                new BitFieldDef(0, 17, 22), // FIFO Master Saturate
                new BitFieldDef(0, 18, 23)  // FIFO Slave Saturate
            };

        // Feldspar specific Bitfield Defs
        internal readonly BitFieldDef[] BFdefs_Feldpspar = new BitFieldDef[]
        {
            new BitFieldDef(60, 0, 24), // Loss of Lock
            new BitFieldDef(60, 1, 25), // Loss of Phase sync
            new BitFieldDef(60, 2, 26), // Re-Lock
            new BitFieldDef( 0, 0, 0, 1),    // Attenuation
            new BitFieldDef( 0, 1, 2, 3),    // Channel
            new BitFieldDef( 0, 2, 4),       // MirrorLO
            new BitFieldDef( 0, 3, 5, 7),    // Trigger
            new BitFieldDef( 0, 4, 8, 9),    // DacControl
            new BitFieldDef( 0, 5, 10, 13),   // WfmLength
            new BitFieldDef( 0, 6, 14, 16),   // WfmSkip
            new BitFieldDef( 0, 7, 17, 19),   // WfmRepeat
            new BitFieldDef( 0, 8, 20),   // RpbiID
            new BitFieldDef( 0, 9, 21, 22),   // RpbiCtl
            new BitFieldDef( 0, 10, 23),   // AligenRST,
            new BitFieldDef( 1, 0, 0, 1),    // Attenuation
            new BitFieldDef( 1, 1, 2, 3),    // Channel
            new BitFieldDef( 1, 2, 4),       // MirroLO
            new BitFieldDef( 1, 3, 5, 7),    // Trigger
            new BitFieldDef( 1, 4, 8, 10),   // Warmup
            new BitFieldDef( 1, 5, 11, 13),  // Wait
            new BitFieldDef( 1, 6, 14, 16),  // Setup
            new BitFieldDef( 2, 0, 0, 10),   // Timeout
            new BitFieldDef( 2, 1, 11, 21),  // Offset
            new BitFieldDef( 2, 2, 22),      // LastAcq
            new BitFieldDef(55, 0, 0, 3),    // PN SeqLen
            new BitFieldDef(55, 1, 4, 7),    // PN Resync
            new BitFieldDef(55, 2, 8, 9),    // PN LO Always On
            new BitFieldDef(55, 3, 10),      // PN LO Blank
            new BitFieldDef(55, 4, 11),      // PN Reset
            new BitFieldDef(55, 5, 12, 14),  // PN LO Rate
            new BitFieldDef(55, 6, 15, 19),  // PN TP Rate
            new BitFieldDef(55, 7, 20),      // PN Reset
            new BitFieldDef(55, 8, 21),      // PN Disable Resync
            new BitFieldDef(59, 0, 0),       // IF Tone Mark
            new BitFieldDef(59, 1, 1),       // Future Mark
            new BitFieldDef(59, 2, 2),       // Past Mark
            new BitFieldDef(59, 3, 3),       // Mod Repeats
            new BitFieldDef(59, 4, 4),       // Repeat Start Resync
            new BitFieldDef(59, 5, 5),       // Inter Sequence Change
            new BitFieldDef(59, 6, 6),       // Disable Complement Disable
            new BitFieldDef(59, 7, 7),       // Change Complement Sense
            new BitFieldDef(59, 8, 8),       // Disable LO
            new BitFieldDef(59, 9, 9),       // Blank LO
            new BitFieldDef(59, 10, 10),     // Gate LO
            new BitFieldDef(59, 11, 11),     // Preset Modulation
            new BitFieldDef(59, 12, 12),     // Waveform On
            new BitFieldDef(59, 13, 13),     // Disable Sequence Trigger
            new BitFieldDef(59, 14, 14),     // Alternate Switch operation
        };

        #region Fundamental bitfields

        // These bitfields are used by both Status and Configure registers
        internal readonly BitFieldDefBase[] BFdefs_ModeAB_BF = new BitFieldDefBase[]
		{
			new BitFieldDefBase(0,  0,  1), // Attenuation
			new BitFieldDefBase(1,  2,  3), // RF_Channel
			new BitFieldDefBase(2,  4),     // Mirror_LO
			new BitFieldDefBase(3,  5),     // Digitizer_Trigger
			new BitFieldDefBase(4,  6, 10), // DAC Control
			new BitFieldDefBase(5, 11, 12), // Length 
			new BitFieldDefBase(6, 13, 16), // Skip
			new BitFieldDefBase(7, 17, 18), // Repeat
			new BitFieldDefBase(8, 19),     // Reuse Phase ID
			new BitFieldDefBase(9, 20),	    // RPBI Hold
		};

	    // Phase noise mode bitfields
		internal readonly BitFieldDefBase[] BFdefs_PhaseNoiseBF = new BitFieldDefBase[]
		{
			new BitFieldDefBase(0,  0,  3),  // Phase_Noise_Triggered_By
			new BitFieldDefBase(1,  4,  8),  // Phase_Noise_Rate
			new BitFieldDefBase(2,  9, 11),  // Phase_Noise_Warmup
			new BitFieldDefBase(3, 12, 16),  // Phase_Noise_LO_Offset
			new BitFieldDefBase(4, 17, 19),  // Phase_Noise_Sideband
			new BitFieldDefBase(5, 20, 23),  // Phase_Noise_Switch_Settings
		};

		// Mark bitfields
		internal readonly BitFieldDefBase[] BFdefs_MarkBF = new BitFieldDefBase[]
		{
			new BitFieldDefBase(0,  0),  // MarkTone
			new BitFieldDefBase(1,  1),  // ModeFuture
			new BitFieldDefBase(2,  2),  // ModePast
			new BitFieldDefBase(3,  3),  // Rpt_ID_Pmod_Mgmt
			new BitFieldDefBase(4,  4),  // Rpt_ID_Start_Resync
		    new BitFieldDefBase(5,  5),  // Inter Sequence Change
			new BitFieldDefBase(6,  6),  // Disable Complement
			new BitFieldDefBase(7,  7),  // Change Complement Sense
			new BitFieldDefBase(8,  8),  // Disable LO
			new BitFieldDefBase(9,  9),  // Blank LO
			new BitFieldDefBase(10, 10), // Gate LO
		    new BitFieldDefBase(11, 11), // Preset
			new BitFieldDefBase(12, 12), // Turn On Waveform
			new BitFieldDefBase(13, 13), // Disable Sequence Trigger
			new BitFieldDefBase(14, 14), // Inter Sequence Trigger Inhibit
			new BitFieldDefBase(15, 15), // Reset Phase ID
			new BitFieldDefBase(16, 16), // LoMode
			new BitFieldDefBase(17, 18), // Cal
		    new BitFieldDefBase(18, 19), // LoWait
			new BitFieldDefBase(19, 20), // Flt
			new BitFieldDefBase(20, 21), // AnEquPeq
			new BitFieldDefBase(21, 22), // AnEquSeq
			new BitFieldDefBase(22, 23), // Hdwr
		};
        #endregion Fundamental bifields       
    }
}
