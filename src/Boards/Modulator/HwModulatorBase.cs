/*
 * Defines the default modulator board description, which board-specific subclasses can adjust. The
 * constructor fills the calibration parameters, the guaranteed alignment bands, the VCO tuning
 * ranges and two frequency tables, then creates the IQ-map and IF-response alignment builders from
 * those tables. Frequency lookups scan a table in ascending order and take the first entry whose
 * MaxPassBand_Hz is at or above the frequency. The virtual hooks return pass-through or disabled
 * defaults, such as no C25 mixer channel, no skipped bands and the LO equal to the RF frequency,
 * for subclasses to override.
 */
using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
	#region internal classes

	/// <summary>
    /// Base class for Modulator board object.
    /// </summary>
	internal class HwModulatorBase
	{
		#region members & properties

		internal double LowFrequencyBaseBandOffset { get; set; }
		internal double MinFrequencyToUseIFCorrection { get; set; }
		internal double MaxFrequency4Calibration { get; set; }
		internal int FrequencyCount4Calibration { get; set; }
		internal short Calibration_Modulator_Path { get; set; }
		internal short Calibration_Port_Path { get; set; }
		internal short Calibration_Att6_Differentiate { get; set; }
		internal short Calibration_Loopback_Path { get; set; }
		/// <summary>
		/// Six ports, indices 0 through 5.
		/// </summary>
		internal int[] Calibration_Valid_Ports { get; set; }

		/// <summary>
		/// Software band numbers, matched against FilterSelection.SoftwareBandNumber by the
		/// alignment builders.
		/// </summary>
		internal double[] GuaranteeBands4Align { get; set; }
		internal double IQMapConversionFactorStableFrequency { get; set; }
		/// <summary>
		/// Built in the constructor; DefineAlignmentFrequencyBands4IqMap throws if it is set to
		/// null.
		/// </summary>
		internal AlignDataCreateBase IQMapAlignDataCreator { get; set; }
		internal Threshold4AlignBW[] AlignBWPartition4IQMap { get; set; }

		/// <summary>
		/// Built in the constructor; DefineAlignmentFrequencyBands4IfResponse throws if it is set
		/// to null.
		/// </summary>
		internal AlignDataCreateBase IFResponseAlignDataCreator { get; set; }
		internal Threshold4AlignBW[] AlignBWPartition4IfResponse { get; set; }

        /// <summary>
        /// Coarse hardware-band table used by GetHardwareBandSetting; FilterSelectionTable splits
        /// several of these ranges into software bands.
        /// </summary>
        internal RfOutputFilterSettings[] RfOutputFilterSettings { get; set; }
		internal FilterSelection[] FilterSelectionTable { get; set; }

        /// <summary>
        /// The consts used here are compile-time constants, so their later declaration does not
        /// affect this static initializer. Every instance receives these same static arrays, so
        /// changing an element rather than reassigning the property affects all instances.
        /// </summary>
        protected static FrequencyRange4VcoTuning[] DefaultTxVcoRefFrequencyRanges = new FrequencyRange4VcoTuning[]{new FrequencyRange4VcoTuning(MODULATOR_VCOREF_DEFAULT_FREQ_MIN, MODULATOR_VCOREF_DEFAULT_FREQ_MAX, MODULATOR_VCOREF_DEFAULT_FREQ_STEP)};
        protected static FrequencyRange4VcoTuning[] DefaultTxVcoPllFrequencyRanges = new FrequencyRange4VcoTuning[] { new FrequencyRange4VcoTuning(MODULATOR_VCOPLL_DEFAULT_FREQ_MIN, MODULATOR_VCOPLL_DEFAULT_FREQ_MAX, MODULATOR_VCOPLL_DEFAULT_FREQ_STEP) };

        protected const double MODULATOR_VCOPLL_DEFAULT_FREQ_MIN = 1.5e9;
        protected const double MODULATOR_VCOPLL_DEFAULT_FREQ_MAX = 3.0e9;
        protected const double MODULATOR_VCOPLL_DEFAULT_FREQ_STEP = 1e6;

        protected const double MODULATOR_VCOREF_DEFAULT_FREQ_MIN = 2.95e9;
        protected const double MODULATOR_VCOREF_DEFAULT_FREQ_MAX = 3.0e9;
        protected const double MODULATOR_VCOREF_DEFAULT_FREQ_STEP = 1e6;

        internal FrequencyRange4VcoTuning[] TxVcoRefFrequencyRanges { get; set; }
        internal FrequencyRange4VcoTuning[] TxVcoPllFrequencyRanges { get; set; }
        
        internal enum IQMapCompensationFrequecyType
        {
          LoFrequency,
          RfFrequency,
          Other
        }
        /// <summary>
        /// Set to RfFrequency in the constructor.
        /// </summary>
        internal IQMapCompensationFrequecyType IQMapCompFreqType { get; set; }

        internal double MinPowerSettingForC25MixerChannel { get; set; }
        internal bool DisableC25MixerChannel { get; set; }

        /// <summary>
        /// The default returns the given filter unchanged.
        /// </summary>
        internal virtual FilterSelection ForceGetLoFilter(FilterSelection filter)
        {
            return filter;
        }

        internal virtual bool GetEnableHmc833RefSelection(bool value)
        {
            return value;
        }

        internal virtual bool GetEnableLOPllBWSelection(bool value)
        {
            return value;
        }

        /// <summary>
        /// Chooses the four-full-duplex configuration when requested, and the combo configuration
        /// otherwise.
        /// </summary>
        internal virtual TRxModule.Common.TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            if(has4FullDuplexPorts)
            {
                return TRxModule.Common.TRxConfig.CFG_B20_4FD;
            }
            else
            {
                return TRxModule.Common.TRxConfig.CFG_B20_COMBO;
            }
        }

       internal virtual bool IsSkippedBand(double frequency)
       {
          return false;
       }

       /// <summary>
       /// The default never uses the C25 mixer channel, and the LO equals the requested RF
       /// frequency.
       /// </summary>
       internal virtual double GetLOFrequency(double rfFreqSetting, double powerLevelSetting, int lockedSoftwareBand, out bool isUsingC25MixerChannel)
       {
         isUsingC25MixerChannel = false;
         return rfFreqSetting;
       }

        /// <summary>
        /// Takes the first entry whose MaxPassBand_Hz is at or above freq; there is no lower-bound
        /// check, so 10 MHz maps to hardware band 0. 2.4e9 maps to hardware band 7, because the
        /// comparison includes the upper edge. Above 6.2e9 it throws, and power is not used.
        /// </summary>
        internal virtual RfOutputFilterSettings GetHardwareBandSetting(double freq, double power)
        {
            double tempFreq = freq * 1.0;
            foreach (RfOutputFilterSettings filtSetting in this.RfOutputFilterSettings)
            {
                if (tempFreq <= filtSetting.MaxPassBand_Hz)
                {
                    return filtSetting;
                }
            }
          throw new Exception(string.Format("Coud not find the band for the input frequency {0}", freq));
        }


        /// <summary>
        /// Same first-match scan over the software-band table; e.g. 1e9 returns software band 6
        /// (hardware band 5). It throws above the last MaxPassBand_Hz.
        /// </summary>
        internal virtual FilterSelection GetBandInformation(double freq, double power)
        {
            double tempFreq = freq * 1.0;
            foreach (FilterSelection filtSetting in FilterSelectionTable)
            {
                if (tempFreq <= filtSetting.MaxPassBand_Hz)
                {
                    return filtSetting;
                }
            }
            throw new Exception(string.Format("Coud not find the band for the input frequency {0}", freq));
        }

        internal virtual void RFIOHWDependentInit()
        {
        }

		#endregion

		#region constructor

		/// <summary>
		/// Order matters: FilterSelectionTable and GuaranteeBands4Align are assigned before the two
		/// alignment builders receive them. Assigning a new array to either property later does not
		/// reach builders that were already created.
		/// </summary>
		public HwModulatorBase(ModulatorSubModule modulator)
		{
			mModulator = modulator;
            LowFrequencyBaseBandOffset = 0;
            MinFrequencyToUseIFCorrection = 75e6;
            // Any power setting is at or above -100, so this value does not by itself exclude the
            // C25 channel.
            MinPowerSettingForC25MixerChannel = -100; // 100 could be any value. Setting this value large good enough to disable the C25 channel
            DisableC25MixerChannel = false;
            MaxFrequency4Calibration = 6e9;
            FrequencyCount4Calibration = 400;

            Calibration_Modulator_Path = 2;
            Calibration_Port_Path = 8;
            Calibration_Att6_Differentiate = 2;
            Calibration_Loopback_Path = 2;
            Calibration_Valid_Ports = new int[]{0,1,2,3,4,5};


            // Includes the LTE bands 21 and 22, which the IF-response builder still excludes from
            // best-parameter pairing.
            GuaranteeBands4Align = new double[] { 3, 4, 5, 8, 10, 11, 13, 14, 18, 21, 22, 23 };
            IQMapConversionFactorStableFrequency = 3.8e8;
            AlignBWPartition4IQMap = HardwareConstants.DefaultAlignBWPartition;
            AlignBWPartition4IfResponse = HardwareConstants.DefaultAlignBWPartition;

    	    this.TxVcoRefFrequencyRanges = DefaultTxVcoRefFrequencyRanges;
            this.TxVcoPllFrequencyRanges = DefaultTxVcoPllFrequencyRanges;
			// Entries must stay in ascending frequency order because the lookups stop at the first
			// MaxPassBand_Hz at or above the frequency. Neighbouring software bands meet about 100
			// Hz apart, and several software bands share one hardware band.
			this.FilterSelectionTable = new[] {
				new FilterSelection { HardwareBandNumber=0, SoftwareBandNumber=0	,StartFrequency_Hz=40.0001e6	,MaxPassBand_Hz=55e6}
				,	new FilterSelection { HardwareBandNumber=1, SoftwareBandNumber=1	,StartFrequency_Hz=55.0001e6	,MaxPassBand_Hz=65e6}
				,	new FilterSelection { HardwareBandNumber=2, SoftwareBandNumber=2	,StartFrequency_Hz=65.0001e6	,MaxPassBand_Hz=74.9999e6}
				,	new FilterSelection {	HardwareBandNumber=3, SoftwareBandNumber=3	,StartFrequency_Hz=75e6	,MaxPassBand_Hz=580e6}
				,	new FilterSelection {	HardwareBandNumber=4, SoftwareBandNumber=4	,StartFrequency_Hz=580.0001e6	,MaxPassBand_Hz=750e6}
				,	new FilterSelection {	HardwareBandNumber=5, SoftwareBandNumber=5	,StartFrequency_Hz=750.0001e6	,MaxPassBand_Hz=920e6}
				,	new FilterSelection {	HardwareBandNumber=5, SoftwareBandNumber=6	,StartFrequency_Hz=920.0001e6	,MaxPassBand_Hz=1040e6}
				,	new FilterSelection { HardwareBandNumber=6, SoftwareBandNumber=7	,StartFrequency_Hz=1040.0001e6	,MaxPassBand_Hz=1099.9999e6}
				,	new FilterSelection { HardwareBandNumber=6, SoftwareBandNumber=8	,StartFrequency_Hz=1100e6	,MaxPassBand_Hz=1325e6}
				,	new FilterSelection { HardwareBandNumber=6, SoftwareBandNumber=9	,StartFrequency_Hz=1325.0001e6	,MaxPassBand_Hz=1424.9999e6}
				,	new FilterSelection { HardwareBandNumber=6, SoftwareBandNumber=10	,StartFrequency_Hz=1425e6	,MaxPassBand_Hz=1700e6}
				,	new FilterSelection { HardwareBandNumber=7, SoftwareBandNumber=11	,StartFrequency_Hz=1700.0001e6	,MaxPassBand_Hz=2040e6}
				,	new FilterSelection { HardwareBandNumber=7, SoftwareBandNumber=12	,StartFrequency_Hz=2040.0001e6	,MaxPassBand_Hz=2299.9999e6}
				,	new FilterSelection { HardwareBandNumber=7, SoftwareBandNumber=13	,StartFrequency_Hz=2300e6	,MaxPassBand_Hz=2400e6}
				,	new FilterSelection { HardwareBandNumber=8, SoftwareBandNumber=14	,StartFrequency_Hz=2400.0001e6	,MaxPassBand_Hz=2700e6}
				,	new FilterSelection { HardwareBandNumber=8, SoftwareBandNumber=15	,StartFrequency_Hz=2700.0001e6	,MaxPassBand_Hz=3000e6}
				,	new FilterSelection { HardwareBandNumber=9, SoftwareBandNumber=16	,StartFrequency_Hz=3000.0001e6	,MaxPassBand_Hz=3300e6}
				,	new FilterSelection { HardwareBandNumber=9, SoftwareBandNumber=17	,StartFrequency_Hz=3300.0001e6	,MaxPassBand_Hz=3399.9999e6}
				,	new FilterSelection { HardwareBandNumber=9, SoftwareBandNumber=18	,StartFrequency_Hz=3400e6	,MaxPassBand_Hz=3800e6}
				,	new FilterSelection { HardwareBandNumber=9, SoftwareBandNumber=19	,StartFrequency_Hz=3800.0001e6	,MaxPassBand_Hz=4500e6}
				,	new FilterSelection { HardwareBandNumber=10, SoftwareBandNumber=20	,StartFrequency_Hz=4500.0001e6	,MaxPassBand_Hz=4899.9999e6}
				,	new FilterSelection { HardwareBandNumber=10, SoftwareBandNumber=21	,StartFrequency_Hz=4900e6	,MaxPassBand_Hz=5400e6}
				,	new FilterSelection { HardwareBandNumber=10, SoftwareBandNumber=22	,StartFrequency_Hz=5400.0001e6	,MaxPassBand_Hz=5820e6}
				,	new FilterSelection { HardwareBandNumber=10, SoftwareBandNumber=23	,StartFrequency_Hz=5820.0001e6	,MaxPassBand_Hz=6200e6}
			};

            // Also in ascending order for the first-match lookup; each hardware band spans the
            // software bands that carry the same HardwareBandNumber above.
            this.RfOutputFilterSettings = new[] {
                new RfOutputFilterSettings { HardwareBandNumber=0  ,StartFrequency_Hz=40.0001e6    ,MaxPassBand_Hz=55e6       ,LOFilterSetting= 0x2040    ,OutFilterSetting=0x42}
                ,   new RfOutputFilterSettings { HardwareBandNumber=1  ,StartFrequency_Hz=55.0001e6    ,MaxPassBand_Hz=65e6       ,LOFilterSetting= 0x2460    ,OutFilterSetting=0x0462}
                ,   new RfOutputFilterSettings { HardwareBandNumber=2  ,StartFrequency_Hz=65.0001e6    ,MaxPassBand_Hz=75e6       ,LOFilterSetting= 0x000A    ,OutFilterSetting=0x0802}
                ,   new RfOutputFilterSettings { HardwareBandNumber=3  ,StartFrequency_Hz=75.0001e6    ,MaxPassBand_Hz=580e6      ,LOFilterSetting= 0x1203    ,OutFilterSetting=0x2184}

                ,   new RfOutputFilterSettings { HardwareBandNumber=4  ,StartFrequency_Hz=580.0001e6   ,MaxPassBand_Hz=750e6      ,LOFilterSetting= 0x0102    ,OutFilterSetting=0x208c}
                ,   new RfOutputFilterSettings { HardwareBandNumber=5  ,StartFrequency_Hz=750.0001e6   ,MaxPassBand_Hz=1040e6     ,LOFilterSetting= 0x008e    ,OutFilterSetting=0x2100}

                ,   new RfOutputFilterSettings { HardwareBandNumber=6  ,StartFrequency_Hz=1040.0001e6  ,MaxPassBand_Hz=1700e6     ,LOFilterSetting= 0x2800    ,OutFilterSetting=0x0c22}
                ,   new RfOutputFilterSettings { HardwareBandNumber=7  ,StartFrequency_Hz=1700.0001e6  ,MaxPassBand_Hz=2400e6     ,LOFilterSetting= 0x2c20    ,OutFilterSetting=0x2008}
                ,   new RfOutputFilterSettings { HardwareBandNumber=8  ,StartFrequency_Hz=2400.0001e6  ,MaxPassBand_Hz=3000e6     ,LOFilterSetting= 0x0186    ,OutFilterSetting=0x3011}  // 20% @3G
                ,   new RfOutputFilterSettings { HardwareBandNumber=9  ,StartFrequency_Hz=3000.0001e6  ,MaxPassBand_Hz=4500e6     ,LOFilterSetting= 0x1013    ,OutFilterSetting=0x3201}  // 30% @4.5G  / 40% @4G, Hard edge
                ,   new RfOutputFilterSettings { HardwareBandNumber=10 ,StartFrequency_Hz=4500.0001e6  ,MaxPassBand_Hz=6200e6     ,LOFilterSetting= 0x3001    ,OutFilterSetting=0x1003}   // 20% @6G , Approx. 30% @5.4G, Hard edge
            };

            // Both builders receive the same table and band array instances.
            this.IQMapAlignDataCreator = new AlignDataCreateIQMapBase(FilterSelectionTable, GuaranteeBands4Align);
            this.IFResponseAlignDataCreator = new AlignDataCreateIFRespponseBase(FilterSelectionTable, GuaranteeBands4Align);
            this.IQMapCompFreqType = HwModulatorBase.IQMapCompensationFrequecyType.RfFrequency;
		}

       
		#endregion

		#region variables

		protected ModulatorSubModule mModulator;

		#endregion

		#region internal methods for property - calibration

        /// <summary>
        /// Convenience overload that always uses the fine frequency step.
        /// </summary>
        internal AlignBand[] DefineAlignmentFrequencyBands4IqMap(double[] dynamicFrequencySeparationPoints)
        {
            return DefineAlignmentFrequencyBands4IqMap(false, dynamicFrequencySeparationPoints);
        }
		internal AlignBand[] DefineAlignmentFrequencyBands4IqMap(bool largeFreqStep, double[] dynamicFrequencySeparationPoints)
			{
            if (null != this.IQMapAlignDataCreator)
				return this.IQMapAlignDataCreator.DefineAlignmentFrequencyBands(largeFreqStep, dynamicFrequencySeparationPoints, this.AlignBWPartition4IQMap);
            else
            throw new Exception("Parameter not initialized!");
			}



		/// <summary>
		/// Returns the index of the first entry whose MaxPassBand_Hz is at or above loFrequency,
		/// not its SoftwareBandNumber; these match in the default table. A frequency above the
		/// table is clamped to the last index, e.g. 7e9 gives 23. An empty table gives -1.
		/// </summary>
		internal int QuerySWBand(double loFrequency)
		{
			int i;
			for (i = 0; i < FilterSelectionTable.Length; i++)
			{
				if (FilterSelectionTable[i].MaxPassBand_Hz >= loFrequency)
					break;

			}
			if (i >= FilterSelectionTable.Length)
				i = FilterSelectionTable.Length - 1;

			return i;
		}

		/// <summary>
		/// Convenience overload that always uses the fine frequency step.
		/// </summary>
		internal AlignBand[] DefineAlignmentFrequencyBands4IfResponse()
		{
        return DefineAlignmentFrequencyBands4IfResponse(false);
    }

		/// <summary>
		/// Unlike the IQ-map path, no dynamic split points are passed.
		/// </summary>
		internal AlignBand[] DefineAlignmentFrequencyBands4IfResponse(bool largeFreqStep)
		{
      if (null != this.IFResponseAlignDataCreator)
				return this.IFResponseAlignDataCreator.DefineAlignmentFrequencyBands(largeFreqStep, this.AlignBWPartition4IfResponse);
        else
            throw new Exception("Parameter not initialized!");
		}

		/// <summary>
		/// Gives every software band a 10 MHz minimum step; a repeated band number overwrites the
		/// earlier entry instead of throwing.
		/// </summary>
		internal virtual Dictionary<int, double> RFMinStepForGenerateToltalCompensationTable()
		{
			var dic = new Dictionary<int, double>();
			foreach (FilterSelection selector in FilterSelectionTable)
			{
				dic[selector.SoftwareBandNumber] = 10.0e6;
			}

			return dic;
		}

       /// <summary>
       /// The default returns the normalized VCO frequency unchanged, whether or not the mixer
       /// channel is used.
       /// </summary>
       internal virtual double GetActualFreqeuncy(double VCONormalizedFrequency, bool isUsingMixerChannel) 
       {
           return VCONormalizedFrequency;
       }

       internal virtual bool IsUsingC25MixerChannel(double freq, double power)
       {
           return false;
       }

       internal virtual bool IsUsingC25MixerChannel(int softwareband)
       {
           return false;
       }
        #endregion
    }


	#endregion
}
