using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Globalization;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.DriverLib;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Board;

using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    /// <summary>
    /// Down Converter plug-in board driver.
    /// </summary>
    public class DownConverterSubModule : AbstractCommonSlug, IDownconverter
    {
        /// <summary>
        /// P1 board type. It means the Down Converter Board works in the P1 slot.
        /// </summary>
        public const int BOARD_P1 = 0;
        /// <summary>
        /// P1.5 board type. It means the Down Converter Board works in the P1.5 slot.
        /// </summary>
        public const int BOARD_P1p5 = 1;
        /// <summary>
        /// Pilot board type. It means the Down Converter Board works in the 3.75G Pilot Tone slot.
        /// </summary>
        public const int BOARD_PILOT = 2;
        /// <summary>
        /// Cal Back 1.2 board type. It means the Down Converter Board works in the Cal Back 1.2slot.
        /// </summary>
        public const int BOARD_EXM1p2 = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownConverterSubModule"/> class.
        /// </summary>
        internal DownConverterSubModule(string boardName, int boardType, CommonModule parentModule, object lockObject, Dictionary<string, string> options)
            : base(boardName, 0, parentModule, lockObject, options)
        {
            // Limits applied by the setters through Clip: RF center frequency from MHZ (1 MHz) to
            // 6.1 GHz, mixer level offset from -100 to +100, and LO input frequency from 275 MHz
            // to 6 GHz.
            m_Limits_RfCenterFrequency_Hz = new PropertyLimits<double>(MHZ, 6.1e9);
            m_Limits_MixerLevelOffset_dB = new PropertyLimits<double>(-100.0, 100.0);
            m_Limits_LoInputFrequency_Hz = new PropertyLimits<double>(275e6, 6e9);
            // The register manager is built on the parent's common register server and shares the
            // board lock. The next two lines already go through Reg, so it has to be created
            // before them.
            RegManager = new DownConverterReg(boardName, parentModule, (CommonRegServer)((AbstractCoreModule)parentModule).CommonReg, LockObject);
            // Plug-in register 18 serves as the software FPGA reset for this slug, and the
            // SPI-finished field of RfStatus is kept as the completion flag.
            SlugSoftwareRestFPGA = Reg.GetRegForPlugIn(18);
            StatusSPICompelete = Reg.RfStatus.Field(RfStatusBF.SpiFinished);
        }

        /// <summary>
        /// Typed view of the base CommonReg, so the board-specific fields (SlugControl, RfAtten,
        /// RfCmd and so on) can be reached without repeated casts.
        /// </summary>
        internal DownConverterReg Reg
        {
            get { return (DownConverterReg)CommonReg; }
        }

        /// <summary>
        /// Hides the base A-bus member with the receiver-specific type, which is what ReadABusNode
        /// and Measure in this class need.
        /// </summary>
        internal new ReceiverABus ABus
        {
            get { return (ReceiverABus)base.ABus; }
        }

        /// <summary>
        /// The calibration model belongs to the parent ReceiverModule. Most query methods below
        /// dereference it directly, while the Use* setters guard against it being null.
        /// </summary>
        internal ReceiverCal Cal
        {
            get { return ((ReceiverModule)ParentModule).ReceiverCalibrationModel; }
        }

        /// <summary>
        /// IF attenuator model assigned in SyncBoardVersion from the hardware-revision object. It
        /// converts an index in the 0..16 range into a pre/post attenuator pair, and a pair back
        /// into an index, returning a negative value when the pair is not in the model.
        /// </summary>
        internal AbstractIFAttenuator IFAttenuatorConfigration { get; private set; }

        /// <summary>
        /// Set by Get2LoFrequencyFromPlan to the expected output IF. It is negated when the plan is
        /// spectrally inverted, which is why callers pass Math.Abs of it as the expected IF.
        /// </summary>
        internal double IfOutCenterFrequency { get; set; }

        #region Module hardware parameters

        #region Properties
        /// <summary>
        /// Gets or sets the RfCenterFrequency.
        /// </summary>
        /// <value>The RfCenterFrequency.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        [StateBackup]
        public double RfCenterFrequency
        {
            get { return m_dRfCenterFrequency; }
            set
            {
                // Validate
                value = m_Limits_RfCenterFrequency_Hz.Clip(value);

                // Runs only when the clipped value actually changed. The LO is retuned first, and
                // that step also recomputes the band, plan index, IF frequencies and
                // IfOutCenterFrequency. The frequency error is then computed from the VCO
                // frequencies that retuning produced, so these two lines must stay in this order.
                if (this.SetIfPropertyChanged(ref m_dRfCenterFrequency, value, PropertyChanged.s_RfCenterFrequency))
                {
                    // The IF Output bandwidth is taken into account when calculating the 2LO Frequency
                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    // FrequencyError is the output IF actually produced minus the expected one.
                    // For example, with plan 0, an RF of 1 GHz and VCO2 at 700 MHz, the output IF
                    // is 300 MHz, so an expected 300 MHz IF gives an error of 0.
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));
                }
            }
        }

        /// <summary>
        /// Marking the IF output filter bits queues the channel, IF bandwidth, IF attenuation and
        /// cal filter updates. The parent is also asked to recompute power levels.
        /// </summary>
        internal bool NeedShiftIf
        {
            get
            {
                return m_needShiftIF;
            }
            set
            {
                if (this.SetIfPropertyChanged(ref m_needShiftIF, value, PropertyChanged.s_IfOutputFilter))
                {
                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }
            }
        }

        /// <summary>
        /// Gets the MixerInputLevel.
        /// </summary>
        /// <value>The MixerInputLevel.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double MixerInputLevel { [DebuggerStepThrough] get { return m_dMixerInputLevel; } }
        /// <summary>
        /// Gets or sets the MixerLevelOffset.
        /// </summary>
        /// <value>The MixerLevelOffset.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double MixerLevelOffset
        {
            get { return m_dMixerLevelOffset; }
            set
            {
                // Validate
                value = m_Limits_MixerLevelOffset_dB.Clip(value);

                if (this.SetIfPropertyChanged(ref m_dMixerLevelOffset, value, PropertyChanged.s_MixerLevelOffset))
                {
                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }
            }
        }

        /// <summary>
        /// Gets the OptimalMixerLevelOffset based upon currently set RfCenterFrequency.
        /// </summary>
        /// <value>The MixerLevelOffset.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double OptimalMixerLevelOffset
        {
            get
            {
                // Nearest-point lookup, not interpolation, in the table loaded by
                // LoadOptimalMixerOffsets, whose frequencies must be ascending. When no table is
                // loaded, the result is 0. With frequencies {1e9, 2e9} and offsets {1, 3}, an RF
                // of 1.4 GHz is 0.4 GHz from the first point and 0.6 GHz from the second, so it
                // returns 1. An RF of 1.6 GHz returns 3.
                int arrayLength = (m_dOptMixerFreq == null) ? 0 : m_dOptMixerFreq.Length;
                if (arrayLength == 0)
                {
                    return 0.0;
                }

                double rfCenterFreq = RfCenterFrequency;
                // Frequencies outside the table take the offset of the nearest end point, so there
                // is no extrapolation.
                if (rfCenterFreq <= m_dOptMixerFreq[0])
                {
                    // Just offset for first point.
                    return m_dOptMixerOffset[0];
                }
                else if (rfCenterFreq >= m_dOptMixerFreq[arrayLength - 1])
                {
                    // Just offset for last point.
                    return m_dOptMixerOffset[arrayLength - 1];
                }
                // Scans adjacent pairs for the interval holding the center frequency. A frequency
                // exactly midway between two points picks the lower one, because the comparison
                // uses <=.
                for (int index = 0; index < m_dOptMixerFreq.Length - 1; ++index)
                {

                    double freq1 = m_dOptMixerFreq[index];
                    double freq2 = m_dOptMixerFreq[index + 1];
                    if ((rfCenterFreq >= freq1) && (rfCenterFreq <= freq2))
                    {
                        if ((rfCenterFreq - freq1) <= (freq2 - rfCenterFreq))
                        {
                            return m_dOptMixerOffset[index];
                        }
                        else
                        {
                            return m_dOptMixerOffset[index + 1];
                        }
                    }
                }
                // Reached only when no interval contains the frequency, for example with an
                // unsorted table or a NaN center frequency.
                return 0.0;
            }
        }

        /// <summary>
        /// Gets or sets the PeakToAverage.
        /// </summary>
        /// <value>The PeakToAverage.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double PeakToAverage
        {
            get { return m_PeakToAvgPowerRatio; }
            set
            {
                // The peak-to-average ratio is added into the mixer level by UpdateIFAtt, so a
                // change marks the IF attenuation update as pending.
                if (this.SetIfPropertyChanged(ref m_PeakToAvgPowerRatio, value, PropertyChanged.s_PAPR))
                {
                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the LoInputFrequency.
        /// </summary>
        /// <value>The LoInputFrequency.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double LoInputFrequency
        {
            get { return m_dLoInputFrequency; }
            set
            {
                // A negative request means the second LO runs reversed. The magnitude is what gets
                // tuned, and the sign is kept in m_2LOReverse, which GetChannelFrequencyError and
                // CombineTuningFreq read back. For example, -3.2e9 tunes 3.2 GHz with the reverse
                // flag set.
                if (value < 0.0)
                {
                    value *= -1;
                    m_2LOReverse = true;
                }
                else
                {
                    m_2LOReverse = false;
                }
                // Validate
                value = m_Limits_LoInputFrequency_Hz.Clip(value);

                if (this.SetIfPropertyChanged(ref m_dLoInputFrequency, value, PropertyChanged.s_LoInputFrequency))
                {
                    // Hands the request to the VCO controller, then overwrites the field with what
                    // VCO2 actually reached. The getter therefore reports the achieved frequency,
                    // and the next change check compares against that value. The direct field
                    // write raises no further pending bits.
                    VCOCntrl.OutputFreq = value;
                    this.m_dLoInputFrequency = VCOCntrl.Vco2.VCOFrequency;
                }
            }
        }

        /// <summary>
        /// Gets or sets the IfOutputFilters.
        /// </summary>
        /// <value>The IfOutputFilters.</value>
        /// <remarks>When the IF output filter is updated, we will also reset RfCenterFrequency. The reason
        /// we do this is as follows... IfOutputFilters impacts 2LO frequency/filtering, 3LO filtering and IF atten
        /// settings. All of the aforementioned items are updated/setup any time RfCenterFrequency is changed. So
        /// rather than adding another PropChange for IfOutputFilters Which would increase CPU time/number of updates
        /// We instead just update RfCenterFrequency any time IfOutputFilters changes. Since users won't be changing
        /// IfOutputFilters while Receiver is recording, it would be a waste to have the previously mentioned items update
        /// only whtn IfOutputFilters changes.</remarks>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        internal void ForceSetIfOutputFilters(IfOutputFilters value)
        {
            // Bypasses the IF filter software latch. The filter sets the default output IF center
            // (see GetDefaultFilterCenterFreq), so the LO plan and frequency error are recomputed
            // whenever it changes.
            if (this.SetIfPropertyChanged(ref m_eIfOutputFilter, value, PropertyChanged.s_IfOutputFilter))
            {
                LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));

                ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                rMod.RequestPowerLevelUpdate();
            }
        }

        [StateBackup]
        public IfOutputFilters IfOutputFilters
        {
            get { return m_eIfOutputFilter; }
            set
            {
                // While the parent's IF filter latch is locked, writes through this public setter
                // are silently dropped. Internal code that must change the filter anyway calls
                // ForceSetIfOutputFilters.
                if (((ReceiverModule)this.ParentModule).m_ifFilterSoftwareLatch.Locked)
                {
                    return;
                }
                ForceSetIfOutputFilters(value);
            }
        }
        /// <summary>
        /// Gets or sets the IFBandwidth.
        /// </summary>
        /// <value>The IFBandwidth.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        [StateBackup]
        public double IFBandwidth
        {
            get { return m_IFBandwidth; }
            set
            {
                // The && evaluates SetIfPropertyChanged first, so the new bandwidth is stored and
                // its bits marked even when the latch is locked. Only the filter mapping and the
                // LO recompute are skipped in that case. In auto mode the bandwidth is mapped to a
                // filter before the LO is recomputed, so the plan uses the new filter's center.
                if (this.SetIfPropertyChanged(ref m_IFBandwidth, value, PropertyChanged.s_IFBW)
                    && !((ReceiverModule)this.ParentModule).m_ifFilterSoftwareLatch.Locked)
                {
                    //mapping bandwidth

                    if (((ReceiverModule)this.ParentModule).IFBandWidthAutoMdoe)
                        IfOutputFilters = MappingIfbandwidthtoEnum(value);

                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));
                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }
            }
        }

        public IfFrequencies IfFrequencies
        {
            get { return mIfFrequencies; }
            set
            {
                // Keeps IfFrequenciesHz in step with the enum through the hardware table. An enum
                // value that is not in the table maps to the table's first entry.
                if (SetIfPropertyChanged(ref mIfFrequencies, value, PropertyChanged.s_IfFrequencies))
                {
                    IfFrequenciesHz = MappingIfFreqtoHz(value);
                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }

            }
        }

        /// <summary>
        /// Hertz value of the current second IF, written only by the IfFrequencies setter.
        /// </summary>
        public double IfFrequenciesHz { get; private set; }

        /// <summary>
        /// The RfInputPaths to either bypass or to enable the Down Converter Preamps.
        /// </summary>
        /// <value>The RfInputPath.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        [StateBackup]
        public RfInputPaths RfInputPath
        {
            get { return m_RfInputPath; }
            set { this.SetIfPropertyChanged(ref m_RfInputPath, value, PropertyChanged.s_RfInputPath); }
        }

        /// <summary>
        /// Enable/Disable the Input Power Trigger.
        /// </summary>
        /// <value>The RfTriggerEnable.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        [StateBackup]
        public bool RfTriggerEnable
        {
            get { return m_RfTriggerEnable; }
            set { this.SetIfPropertyChanged(ref m_RfTriggerEnable, value, PropertyChanged.s_RfTrigger); }
        }

        /// <summary>
        /// Gets or sets the Input Power Trigger Comparator value in dBm.
        /// </summary>
        /// <value>The RfTriggerPower.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        [StateBackup]
        public double RfTriggerPower
        {
            get { return m_RfTriggerPower; }
            set { this.SetIfPropertyChanged(ref m_RfTriggerPower, value, PropertyChanged.s_RfTrigger); }
        }
        /// <summary>
        /// Gets or sets the RfTriggerTimePosHold.
        /// </summary>
        /// <value>The RfTriggerTimePosHold.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double RfTriggerTimePosHold
        {
            get { return this.m_RfTriggerTimePosHold; }
            set { this.SetIfPropertyChanged(ref m_RfTriggerTimePosHold, value, PropertyChanged.s_RfTrigger); }
        }
        /// <summary>
        /// Gets or sets the RfTriggerTimeNegHold.
        /// </summary>
        /// <value>The RfTriggerTiemNegHold.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double RfTriggerTimeNegHold
        {
            get { return this.m_RfTriggerTimeNegHold; }
            set { this.SetIfPropertyChanged(ref m_RfTriggerTimeNegHold, value, PropertyChanged.s_RfTrigger); }
        }
        /// <summary>
        /// Gets or sets the ATT8.
        /// </summary>
        /// <value>The ATT8.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public int ATT8
        {
            get { return m_RfInputAtt; }
            set { this.SetIfPropertyChanged(ref m_RfInputAtt, value, PropertyChanged.s_RfInputLevel); }
        }


        /// <summary>
        /// Gets or sets the ATT9.
        /// </summary>
        /// <value>The ATT9.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public int ATT9
        {
            get { return m_PreIFAtt; }
            set { SetIfPropertyChanged(ref m_PreIFAtt, value, PropertyChanged.s_RfInputLevel); }
        }
        /// <summary>
        /// Gets or sets the ATT10.
        /// </summary>
        /// <value>The ATT10.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double ATT10
        {
            get { return m_2LOAtt; }
            set { SetIfPropertyChanged(ref m_2LOAtt, value, PropertyChanged.s_RfInputLevel); }
        }
        /// <summary>
        /// Gets or sets the ATT11.
        /// </summary>
        /// <value>The ATT11.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double ATT11
        {
            get { return m_FinalIFAtt; }
            set { SetIfPropertyChanged(ref m_FinalIFAtt, value, PropertyChanged.s_RfInputLevel); }
        }
        /// <summary>
        /// Gets or sets the AMP12.
        /// </summary>
        /// <value>The AMP12.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public bool AMP12
        {
            // True exactly when the input path is Preamp. The setter maps true to Preamp and false
            // to Bypass.
            get { return ((m_RfInputPath == RfInputPaths.Preamp) ? true : false); }
            set
            {
                RfInputPaths val = (value == true ? RfInputPaths.Preamp : RfInputPaths.Bypass);
                SetIfPropertyChanged(ref m_RfInputPath, val, PropertyChanged.s_RfInputPath);
                this.RfInputPath = (value == true ? RfInputPaths.Preamp : RfInputPaths.Bypass);
            }
        }

        /// <summary>
        /// Gets or sets the RfFreqBandIndex.
        /// </summary>
        /// <value>The RfFreqBandIndex.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public int RfFreqBandIndex
        {
            get { return m_RfFreqBandIndex; }
        }

        /// <summary>
        /// Inversion depends only on the current plan index, which Get2LoFrequencyFromPlan and
        /// UpdateRegValues_Channel update.
        /// </summary>
        public bool SpectralInversion
        {
            get { return HWDownConverter.GetSpectralInversion(this.m_RfFreqPlanIndex); }
        }

        public double Temperature { get; private set; }

        /// <summary>
        /// Any non-zero value makes TemperatureQ return Temperature without reading hardware.
        /// Temperature is this value minus 100, so 125 yields 25. Setting 0 returns to real
        /// measurements on the next TemperatureQ call.
        /// </summary>
        public double DebugDownconverterTemp
        {
            get { return m_DebugDownconverterTemp; }
            set
            {
                m_DebugDownconverterTemp = value;
                Temperature = m_DebugDownconverterTemp - 100;
            }
        }

        public bool ImageProtectionEnabled
        {
            get { return m_ImageProtectionEnabled; }
            set
            {
                // Marks the RF center frequency bits but does not retune here. Band selection in
                // GetRfInputBand reads this flag the next time the plan is recomputed.
                SetIfPropertyChanged(ref m_ImageProtectionEnabled, value, PropertyChanged.s_RfCenterFrequency);
            }
        }

        public bool ImageProtectionActive
        {
            get
            {
                // Image protection counts as active when the selected band index is 8.
                return m_RfFreqBandIndex == 8;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Carries out any internal operations that need to be done before using the module, such as confirming all
        /// parameters are in range and parameter combinations are valid, once this has been done it is expected the module
        /// driver should not produce any errors when any of the provided endpoints are used.
        /// </summary>
        public override void Validate()
        {
            // Override virtual, A2 Down converter needs to evalute all aspects of the current state, 
            // but there are conflicts with init when it works with the receiver A bus.
        }

        /// <summary>
        /// Temporary can't move on through A2 functions
        /// </summary>
        public override void FinishConstruction()
        {

            // Registers are finished first, and the FPGA board revision is cached for the 10
            // offset used in the RF response queries. SyncBoardVersion reads HWDownConverter,
            // which CreateHwDependence sets during CreateBoard, so the hardware object must exist
            // by now.
            Reg.FinishConstruction();
            // backup fpga version for rf table adjustment .due to board version
            m_boardRevision = BoardRevision;

            // Loaded from a file or embedded resource. If loading fails, the table stays empty and
            // OptimalMixerLevelOffset returns 0.
            LoadOptimalMixerOffsets("OptimalMixerOffsets.csv");
            // Must run before the VCO controller is created and before any frequency setter,
            // because those use the band tables, conversion plans and IF attenuator model copied
            // here.
            SyncBoardVersion();

            // The controller wraps the two VCOs supplied by the hardware-revision object. In
            // combine mode it calls back into CombineTuningFreq to share the tuning between them.
            VCOCntrl = new CommonLOCntrl(HWDownConverter.FirstVco, HWDownConverter.SecondVco);
            VCOCntrl.CombineMode = EnableVCOCombineTuning;
            VCOCntrl.CombineTuningFreqHook = CombineTuningFreq;

            // VCO1 is programmed through plug-in register 6. It gets its send-mask bit for
            // triggered transfer and the command bit that resets its RAM read pointer, and
            // ApplyLo1 is its apply hook.
            VCO1Reg.Reg = Reg.GetRegForPlugIn(6);
            VCO1Reg.MaskOnTrigger = Reg.RfSendMask.Field(RfSendMaskBF.Send1Lo);
            VCO1Reg.CommandReadPointer = Reg.RfCmd.Field(RfCmdBF.Reset1LoRamReadP);
            VCOCntrl.Vco1.ApplyLoHook = ApplyLo1;

            // VCO2 uses plug-in register 7 with its own PLL send mask and read-pointer reset, and
            // ApplyLo2 is its apply hook.
            VCO2Reg.Reg = Reg.GetRegForPlugIn(7);
            VCO2Reg.MaskOnTrigger = Reg.RfSendMask.Field(RfSendMaskBF.Send2LoPll);
            VCO2Reg.CommandReadPointer = Reg.RfCmd.Field(RfCmdBF.Reset2LoPllRamReadP);
            VCOCntrl.Vco2.ApplyLoHook = ApplyLo2;

            // VCO2 gets its legacy tuning word from the RX VCO tuning calibration table through
            // QueryVco2CalData.
            VCOCntrl.Vco2.QueryVcoCalDataHook = QueryVco2CalData;
            DelayBetweenVCO12Apply_us = 0;
        }

        #region Create Board
        /// <summary>
        /// Creates the board.
        /// </summary>
        /// <param name="headerFlash">The header flash.</param>
        /// <param name="plugInJtagEnable">The plug in JTAG enable.</param>
        /// <param name="flashError">The flash error.</param>
        /// <param name="flashCmdReg">The flash CMD reg.</param>
        /// <param name="flashLockReg">The flash lock reg.</param>
        /// <param name="flashSpiAddrReg">The flash SPI addr reg.</param>
        /// <returns></returns>
        public override AbstractBoard CreateBoard(ref AbstractFlash headerFlash, IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            // Registers must be finished here because CreateBoard reads CommonReg and plug-in
            // registers, and it may run before FinishConstruction.
            Reg.FinishConstruction();
            // Get the carrier firewall enable for the flash if we have the correct carrier version.
            IBitField flashAccessCarrierEnable = null;
            if (Support.CompareFpgaVersion(ParentModule.GetBoard(0).BoardInfo.FpgaVersion, "2.0.0.4") >= 0)
            {
                flashAccessCarrierEnable = Reg.GetRegForCarrier(0).Field(5);

            }

            // The three fields of the slug FPGA version register are passed to the plug-in board
            // as its version.
            Reg32T<SlugFpgaVerBF> slugVersionReg = CommonReg.SlugFpgaVersion;

            AtmelFlash flash = new AtmelFlash(256, 524288, 65536, 8, flashSpiAddrReg, 3, flashAccessCarrierEnable, true, this.ParentModule,
                                                    flashError, flashCmdReg, flashLockReg, this.LockObject);

            AtmelFlash dummyFlash = new AtmelFlash(flashSpiAddrReg, 1, flashAccessCarrierEnable, true, this.ParentModule,
                                                    flashError, flashCmdReg, flashLockReg, this.LockObject);
            // Check the flash ID *** DUMMY FLASH ***.
            if (dummyFlash.FlashValid == true)
            {
                uint flashID = dummyFlash.GetFlashID();
                // When the header flash reports this one device ID, the header flash object is
                // rebuilt with explicit geometry arguments for that part. Any other ID keeps the
                // defaults.
                if (flashID == 0x1F280001)
                {
                    dummyFlash = new AtmelFlash(256, 0x800000, 0x40000, 32, flashSpiAddrReg, 1, flashAccessCarrierEnable, true,
                                                      ParentModule, flashError, flashCmdReg, flashLockReg, LockObject);
                }
            }

            // The board info file system lives in block 31 of the header flash, and the main flash
            // is passed separately.
            WbuBoardPlugIn plugInBoard = new WbuBoardPlugIn(CreateDcFlashFileSystem(dummyFlash, 31), flash, 4,
                    slugVersionReg[0], slugVersionReg[1], slugVersionReg[2],
                    ParentModule, plugInJtagEnable, string.Empty);

            // Update hardware specific items that are handled as dependents of the board version;
            CreateHwDependence(plugInBoard.BoardInfo as WbuBoardInfo);
            // The low five bits of the hardware revision select the layout. From revision 11 on,
            // board info is read from a calibration-data flash file system in the block the
            // hardware object names. CreateHwDependence runs first so that HWDownConverter matches
            // this revision. If the cal-data flash cannot be created (null), the header-flash
            // board is kept.
            if ((((plugInBoard.BoardInfo as WbuBoardInfo).HardwareRevision & 0x1f) >= 11))
            {
                AtmelFlash_CalData calData = HWDownConverter.CreateCalDataFileSystem(ParentModule, LockObject, flashAccessCarrierEnable
                                , flashError, flashCmdReg, flashLockReg, flashSpiAddrReg);
                if (calData != null)
                    plugInBoard = new WbuBoardPlugIn(CreateDcFlashFileSystem(calData, (int)HWDownConverter.BoardInfoPlugInBlockNum), flash, 4,
                                                                       slugVersionReg[0], slugVersionReg[1], slugVersionReg[2],
                                                                       ParentModule, plugInJtagEnable, string.Empty);
            }
            // Stored in the base Board member as well as returned.
            Board = plugInBoard;
            return plugInBoard;
        }

        public virtual IFlashFileSystem CreateDcFlashFileSystem(AtmelFlash flash, int BoardInfoBlock)
        {
            // Builds the file table for the given board info block and mounts it on the supplied
            // flash.
            List<FlashFileInfo> flashInfo = ParentModule.CreatePlugInFlashFileInfo((ushort)BoardInfoBlock);

            return new FlashFileSystem(flash, flashInfo);
        }
        #endregion

        /// <summary>
        /// Carries out any hardware initialization required.
        /// </summary>
        /// <exception cref="HardwareInitializationException">Thrown if error occurs while initializing the hardware.</exception>
        public override void InitializeHardware()
        {
            // Hardware bring-up order: reset, refresh register defaults, power the VCOs, load
            // initial LO nulling DAC values, wait briefly, initialize the LOs, force a full apply,
            // then take one temperature reading so Temperature is valid for the
            // temperature-corrected cal queries.
            Reset(true);

            // Set register defaults.
            this.Reg.RefreshPlugInRegs();

            // Power on VCOs and other items.
            VcoPower(true);

            // The nulling DACs are loaded before InitLo, and the busy wait between them gives them
            // time to settle before the LOs start.
            ApplyInitLoNullingDac();
            HiPerfTimer.BusyWait(0.01);
            InitLo();

            // A forced apply writes every register even if nothing is marked dirty.
            Apply(true);
            TemperatureQ(1);
        }
        /// <summary>
        /// Resets the default register values.
        /// </summary>
        public override void ResetDefaultRegValues()
        {
            base.ResetDefaultRegValues();

            // Default control settings: both LO supplies on, the 2.4 GHz fixed second IF path,
            // first 2LO attenuation, third LO on and the 0.36–3.4 GHz input filter.
            this.Reg.SlugControl.Field(RfCntrlBF._2LoPLLEnable).Value = (int)_2LoPLLEnableE.Enable;
            this.Reg.SlugControl.Field(RfCntrlBF._1LoEnable).Value = (int)_1LoEnableE.Enable;
            // The 2LO filter follows the current LO input frequency. The hardware object gives the
            // filter enum, and _2LoFilterRegValue turns it into the register code.
            _2LoFilter _2loFilter = HWDownConverter.Get2ndFilterFromFreq(LoInputFrequency);
            this.Reg.SlugControl.Field(RfCntrlBF._2LoFilter).Value = _2LoFilterRegValue[(int)_2loFilter];
            this.Reg.SlugControl.Field(RfCntrlBF._2IFPath).Value = (int)_2IFPathE.FixedIF_2_4G;
            this.Reg.SlugControl.Field(RfCntrlBF._2LoAT2).Value = (int)_2LoAT2E.ATT1;
            this.Reg.SlugControl.Field(RfCntrlBF._3LoEnable).Value = (int)_3LoEnableE.Enable;
            this.Reg.SlugControl.Field(RfCntrlBF.InputFilter).Value = (int)InputFilterE.Filter_0p36_to_3p4G;

            this.Reg.RfAtten.Field(RfAttenBF.IFFilter).Value = (int)IFFilterE.IfOut_3p8GHz_40MHzBW;
            this.Reg.RfAtten.Field(RfAttenBF.TriggerPowerEnable).Value = (int)TriggerPowerEnableE.DisableInputPowerTrigger;
            this.Reg.RfAtten.Field(RfAttenBF._2LoNullingEnable).Value = (int)_2LoNullingEnableE.Disable;
            this.Reg.RfAtten.Field(RfAttenBF.StepCalEnable).Value = (int)StepCalEnableE.DisableCalSource;
            this.Reg.RfAtten.Field(RfAttenBF.PreampEnable).Value = (int)PreampEnableE.PreampEnable;
            this.Reg.RfAtten.Field(RfAttenBF.RfInputAtt1).Value = (int)RfInputAtt1E.ATT1_0;
            this.Reg.RfAtten.Field(RfAttenBF.PreIFAtt).Value = (int)PreIFAttE.ATT1_0;
            this.Reg.RfAtten.Field(RfAttenBF.ATT11).Value = (int)Att11E.ATT1_0;
            this.Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalClkEnable).Value = (int)StepCalClkEnableE.StepCalPeriodClockDisabled;
            this.Reg.RfMode.Field(RfModeBF.GPIO_DNC_RFIO).Value = (int)GPIO_DNC_RFIOE.GPIO_DNC_RFIO_HIGH;

            // Need to force an update of the plug-in reg values to match the new defaults.
            this.m_bRegSettingsDirty_PlugInHw = true;

            // Default action to always be charge for initial lock.
            this.VCOCntrl.Vco1.ChangeChargePump(false);

        }
        /// <summary>
        /// Applies the register values to HW.
        /// </summary>
        /// <param name="ForceApply">if set to <c>true</c> will force all registers to be sent to their respective drivers, even if they
        /// are not set to dirty.</param>
        public override void ApplyRegValuesToHw(bool ForceApply)
        {
            // Nothing is written unless some register is dirty or the caller forces it.
            if (!AnyRegSettingsDirty && !ForceApply) return;

            // A-bus settings go first, then the LO programming, then the nulling DACs and finally
            // the plug-in registers.
            if (ABus.AnyRegSettingsDirty)
                ABus.ApplyRegValuesToHw(ForceApply);

            // Only low RF frequencies get new nulling DAC values here; the double overload ignores
            // frequencies of 90 MHz and above.
            ApplyLo(ForceApply);

            // Apply an updated Calibration values to 2nd and 3rd LO Nulling DAC.
            // update calibration values for 2nd & 3rd LO DAC.

            ApplyIQLoNullingDac(Math.Abs(RfCenterFrequency));
            // Writes the plug-in register shadows through the active driver, either all of them or
            // only the changed ones, depending on ForceApply.
            this.Reg.ApplyPlugInRegs(ActiveDriver, ForceApply);

            // Set the dirty bit to false since we just applied the registers
            this.m_bRegSettingsDirty_PlugInHw = false;

            // if recording is in progress  we shouldn't turn on vco lockevent when queryPLL is called.
            RecordingStatus RecStatus = ((ICoreModule)ParentModule).RecordingControl.Status;
            // VCO unlock events are re-armed only when no recording is running or armed, so a lock
            // query during capture cannot raise them.
            if (!((RecStatus == RecordingStatus.InProgress) || (RecStatus == RecordingStatus.TriggerArmed)))
            {
                VCOCntrl.Vco1.EnableUnlockEvent();
                VCOCntrl.Vco2.EnableUnlockEvent();
            }

        }
        /// <summary>
        /// Updates the register values.
        /// </summary>
        /// <param name="ForceApply">if set to <c>true</c> [force apply].</param>
        public override void UpdateRegValues(bool ForceApply)
        {
            // A forced update marks every bit so that every step below runs.
            if (ForceApply)
            {
                SetPropertyChangePending(PropertyChanged.All);
            }


            // UpdateNeedShiftIF decides the parent's NeedShiftIF, which UpdateIFBW reads on the
            // next line. A filter change made there sets further bits, and those take effect in
            // this same pass only because their checks come later in this method.
            if (PropertyChangePending(PropertyChanged.a_UpdateIFBW))
            {
                UpdateNeedShiftIF();
                UpdateIFBW(this.IFBandwidth, ((ReceiverModule)this.ParentModule).IFBandWidthAutoMdoe, ((ReceiverModule)this.ParentModule).NeedShiftIF);
            }


            // UpdateIFAtt checks and clears its own bit. The ATT9/ATT11 setters it reaches mark
            // the power update, which is checked further down and so is written in this pass.
            if (PropertyChangePending(PropertyChanged.a_UpdateIFAtt))
            {

                UpdateIFAtt();

            }

            // Each register-building step sets the plug-in dirty flag so the following
            // ApplyRegValuesToHw does not return early.
            if (PropertyChangePending(PropertyChanged.a_UpdateChannel))
            {
                UpdateRegValues_Channel();
                m_bRegSettingsDirty_PlugInHw = true;
            }


            if (PropertyChangePending(PropertyChanged.a_UpdateRfFreq))
            {
                UpdateRegValues_RfFreq();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(PropertyChanged.a_UpdatePower))
            {
                UpdateRegValues_Power();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(PropertyChanged.a_UpdateTrigger))
            {
                UpdateRegValues_RfTrigger();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(PropertyChanged.StepCal))
            {
                UpdateRegValues_StepCal();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(PropertyChanged.LoNullingCal))
            {
                UpdateRegValues_LoNulling();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // VCO2 auto-calibration is turned off only when VCO tuning is requested and a valid
            // tuning table exists. In every other case the VCO calibrates itself.
            if (PropertyChangePending(PropertyChanged.UseVcoTuning))
            {
                if (UseVcoTuning && (Cal != null) && Cal.RxVcoTuningCal.IsValid)
                {
                    ((AbstractHMC83X)VCOCntrl.Vco2).AutoCal = false;
                }
                else
                {
                    ((AbstractHMC83X)VCOCntrl.Vco2).AutoCal = true;
                }
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(PropertyChanged.a_UpdateCalFilter))
            {
                CalFilterNeedApply = true;
            }

            // Clears every bit at the end. A bit raised by one step is acted on only if its check
            // comes later in this method; the rest are dropped here.
            ClearPropertyChangePending(PropertyChanged.All);
        }

        /// <summary>
        /// Resets the properties.
        /// </summary>
        public override void ResetProperties()
        {

            // Everything is marked pending first, because setters given values equal to the
            // current ones mark nothing.
            SetPropertyChangePending(PropertyChanged.All);
            this.PathIn = RFIOPath.PathFullDuplex1;
            this.RfInputPath = RfInputPaths.Bypass;
            this.RfCenterFrequency = 1e9;

            this.ATT8 = 0;
            this.ATT9 = 0;
            ATT10 = 4;
            this.IfOutputFilters = IfOutputFilters.BW160_MHz_3190_MHz;
            this.IFBandwidth = 160e6;

            // No setter exists for the mixer input level, so the field is seeded directly.
            // SetIfAttenuation overwrites it with a computed value later.
            m_dMixerInputLevel = -10;
            this.MixerLevelOffset = 0.0;
            StepCalSwitch = false;
            LoNullingSwitch = false;

            this.RfTriggerPower = 0;
            this.RfTriggerEnable = true;
            this.RfTriggerTimeNegHold = 1000;
            this.RfTriggerTimePosHold = 5000;

            // -1 means the band is chosen automatically from the frequency in GetRfInputBand.
            this.LockBand = -1;
            // These Use* setters ignore a request for true while the matching calibration is
            // loaded but invalid, so after a reset some of them can stay false.
            this.UseLoNulling = true;
            this.UseVcoTuning = true;
            this.UseRfTrigger = true;
            this.UseRfCorrection = true;
            this.UseExtRfCorrection = true;
            this.UseTemperatureCorrection = true;
            this.UseShiftIF = false;
            this.FeGainState = 0;
            EnableVCOCombineTuning = true;
            ConversionMode = ConversionMode.Passband;
        }
        #region Cal endpoints

        internal Complex QueryRfResponse(double freqOffset, bool ignoreExtRf)
        {
            // The cal frequency is the center plus the shift recorded by the frequency plan plus
            // the caller's offset. With correction off, the response starts at unity gain.
            double rfFrequency = RfCenterFrequency + RfCenterFrequencyShiftForCal + freqOffset;

            Complex rfResponse = (Complex)1.0;
            // The RF response is looked up by FE gain state, band, input path, temperature and the
            // current IF filter.
            if (UseRfCorrection)
            {
                rfResponse = Cal.RfResponseCal.QueryGainIQ((int)FeGainState, m_RfFreqBandIndex,
                    rfFrequency, this.PathIn, Temperature,
               UseTemperatureCorrection,IfOutputFilters);
            }
            // The external fixture loss is multiplied in unless the caller asks to ignore it, for
            // example when only board flatness is wanted.
            if (UseExtRfCorrection && !ignoreExtRf)
            {
                Complex fixtureLoss = ((ReceiverModule)ParentModule).ExternalFixtureLoss.QueryFlatness(rfFrequency);
                rfResponse *= fixtureLoss;
            }
            return rfResponse;
        }

        internal void QueryRfResponse(Complex[] response, double startFreqOffset, double freqStep, int count, bool ignoreExtRf)
        {
            // Array form of the query above: bin i sits at start + i × step. The response array
            // must hold at least count entries.
            double startFrequency = RfCenterFrequency + RfCenterFrequencyShiftForCal + startFreqOffset;
            if (UseRfCorrection)
            {
                Cal.RfResponseCal.QueryGainIQ(response, (int)FeGainState, m_RfFreqBandIndex,
                startFrequency, freqStep, count,
                PathIn, Temperature,
                UseTemperatureCorrection,IfOutputFilters);
            }
            else
            {
                // With RF correction off, every bin starts at unity so the fixture loss can still
                // be applied in place.
                for (int index = 0; index < count; ++index)
                {
                    response[index] = (Complex)1.0;
                }
            }
            // The fixture flatness is queried one bin at a time at that bin's own frequency.
            if (UseExtRfCorrection && !ignoreExtRf)
            {
                for (int index = 0; index < count; ++index)
                {
                    double rffreq = startFrequency + index * freqStep;
                    Complex fixtureLoss = ((ReceiverModule)ParentModule).ExternalFixtureLoss.QueryFlatness(rffreq);

                    response[index] *= fixtureLoss;
                }
            }
        }

        /// <summary>
        /// Returns the IF attenuator response relative to the step-cal reference setting, trimmed
        /// to the filter band. An odd ATT9 is rounded down to the even step the calibration was
        /// made with (5 becomes 4), and this changes the stored m_PreIFAtt itself.
        /// </summary>
        internal Complex[] QueryIfAttenResponse()
        {
            // cal'd with an odd ATT9.
            if (m_PreIFAtt % 2 != 0)
            {
                m_PreIFAtt -= 1;
            }
            // A pre/post pair that is not in the attenuator model gives a negative index, which is
            // replaced by 0.
            m_IfAttenIndex = IFAttenuatorConfigration.QueryIfAttenSetting(m_PreIFAtt, (int)m_FinalIFAtt);
            if (m_IfAttenIndex < 0)
            {
                m_IfAttenIndex = 0;
            }

            Complex[] ifResponse = Cal.IfAttenCal.QueryResponse(IfFrequencies, IfOutputFilters, m_IfAttenIndex);

            // Dividing by the response at the step-cal reference index removes the reference path,
            // leaving only the attenuation change. Both arrays come from the same query, so their
            // lengths match.
            Complex[] bypassIfResponse = Cal.IfAttenCal.QueryResponse(IfFrequencies, IfOutputFilters, StepCalIfAttenIndex(IfOutputFilters,IfFrequencies));
            // Remove the step cal resp at zero atten.
            for (int i = 0; i < ifResponse.Length; ++i)
            {
                ifResponse[i] /= bypassIfResponse[i];
            }
            return TruncateDataInBand(ifResponse);

        }

        internal Complex[] TruncateDataInBand(Complex[] response)
        {
            // The band is centered on the filter's default output IF and is as wide as the
            // filter's bandwidth.
            double filterCenterFreq = GetDefaultFilterCenterFreq(m_eIfOutputFilter);
            return HWDownConverter.TruncateDataInBand(response, filterCenterFreq, MappingIfbandwidthtoHz(IfOutputFilters));
        }

        internal double RfResponseGain()
        {
            // Takes the real part of the calibrated gain at the absolute center frequency for the
            // current input path and band.
            double rfFrequency = Math.Abs(m_dRfCenterFrequency);
            Complex gain = Cal.RfResponseCal.QueryGain((int)m_RfInputPath, m_RfFreqBandIndex, rfFrequency);
            return (gain.re);
        }

        internal double QueryRfResponseTargetGain(double targetGain, out double actualGain, out double temperatureGain, bool queryTemperatureGain, bool useTemperature)
        {
            // The hardware object decides whether noise figure mode shifts the frequency and turns
            // the center plus the cal shift into the frequency the gain is queried at.
            bool needShiftFreqInNF = HWDownConverter.NeedShiftFreqInNF(this);
            double actualTargetGainFreq = HWDownConverter.GetActualTargetGainFrequency(RfCenterFrequency, RfCenterFrequencyShiftForCal, needShiftFreqInNF);
            return QueryRfResponseTargetGain(targetGain, out actualGain, out temperatureGain,
                                                 m_RfFreqBandIndex, actualTargetGainFreq, this.PathIn, queryTemperatureGain, useTemperature);
        }

        internal double QueryRfResponseTargetGain(double targetGain, out double actualGain, out double temperatureGain, int band, double centerFreq, RFIOPath inputPath, bool queryTemperature, bool useTemperature)
        {
            double offset = 0;
            // Add a gain of 10dB to account for splitter at the Down Converter 
            if (m_boardRevision >= 1)
                offset = 10;

            actualGain = 0;

            // Passes the 10 offset on board revision 1 and later. The FE gain for the target comes
            // back as the return value, and actualGain and temperatureGain come back as out
            // values.
            double feGain = Cal.RfResponseCal.QueryRFResponseTarget(targetGain,
            band, centerFreq, inputPath, offset,
            Temperature, out actualGain, out temperatureGain, queryTemperature,
            useTemperature, IfOutputFilters);

            return feGain;
        }

        /// <summary>
        /// Queries the Rf response gain.
        /// </summary>
        /// <param name="feGainState">State of the fe gain.</param>
        /// <param name="temperatureGain">The temperature gain.</param>
        /// <returns></returns>
        internal double QueryRfResponseGain(int feGainState, out double temperatureGain, bool queryTemperatureGain, bool useTemperatureCorrection)
        {
            // Same frequency derivation as QueryRfResponseTargetGain, using the current band and
            // input path.
            bool needShiftFreqInNF = HWDownConverter.NeedShiftFreqInNF(this);
            double targetFreq = HWDownConverter.GetActualTargetGainFrequency(RfCenterFrequency, RfCenterFrequencyShiftForCal, needShiftFreqInNF);

            return QueryRfResponseGain(feGainState, m_RfFreqBandIndex, targetFreq, PathIn, out temperatureGain, queryTemperatureGain, useTemperatureCorrection);
        }

        internal double QueryRfResponseGain(int feGainState, int band, double centerFreq, RFIOPath inputPath, out double temperatureGain, bool queryTemperatureGain, bool useTemperatureCorrection)
        {
            double offset = 0;

            // Add a gain of 10dB to account for splitter at the Down Converter 
            if (m_boardRevision >= 1)
                offset = 10;

            // Temperature correction uses the last value from TemperatureQ, so that value is only
            // as recent as the last reading.
            double feGain = Cal.RfResponseCal.QueryRFResponse(feGainState,
                band, centerFreq, inputPath, offset,
                Temperature, queryTemperatureGain, useTemperatureCorrection, IfOutputFilters, out temperatureGain);
            return feGain;
        }

        #endregion

        // enable/disable VCO power.
        internal override void VcoPower(bool on)
        {
            // A wait before and after switching on lets the supplies settle. The 1LO enable is
            // changed only through Value, while the 2LO PLL enable is sent with Write, and both
            // fields belong to the same SlugControl register.
            if (on == true)
            {
                HiPerfTimer.BusyWait(.50);

                //Issue Register Write: VCO Supply On
                Reg.SlugControl.Field(RfCntrlBF._1LoEnable).Value = (int)_1LoEnableE.Enable;
                // Write sends the 2LO PLL enable to hardware straight away, not at the next apply.
                Reg.SlugControl.Field(RfCntrlBF._2LoPLLEnable).Write((int)_2LoPLLEnableE.Enable);

                HiPerfTimer.BusyWait(.50);
            }
            else
            {
                //Issue Register Write: VCO Supply Off
                Reg.SlugControl.Field(RfCntrlBF._1LoEnable).Value = (int)_1LoEnableE.Disable;
                Reg.SlugControl.Field(RfCntrlBF._2LoPLLEnable).Write((int)_2LoPLLEnableE.Disable);

                HiPerfTimer.BusyWait(.50);
            }
        }

        #region internal
        /// <summary>
        /// Reads the board temperature sensor, averaging the given number of A-bus samples, and
        /// rounds to three decimals.
        /// </summary>
        internal double TemperatureQ(ushort averages = 1)
        {
            double temperature;
            // if Debug mode exit.
            if (DebugDownconverterTemp != 0.0)
            {
                return Temperature; // = DownconverterTemp (-100C)
            }

            // If the A-bus read throws, the previous Temperature is returned unchanged, so a
            // failed read never leaves a partial value.
            try
            {
                double adc;
                // The averaged reading is taken as the temperature as-is, with no scaling applied
                // here.
                adc = ABus.ReadABusNode(ReceiverSlugABusNode.DC_A_TEMP, averages);
                temperature = adc;
                //  round at 3 decimal places
                Temperature = Math.Round(temperature, 3);
            }
            catch
            {
                return Temperature;
            }

            return Temperature;
        }

        //<summary> read the dc second lo power voltage.</summary>
        internal double ReadSecondLOPowerVoltage()
        {
            // Measure takes the node's enum name, not the enum value.
            string nameChannel2 = Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR);
            // Index 9 is returned, so Measure must return at least ten samples.
            double[] voltage = ABus.Measure(nameChannel2, 800, 1024, 0, 10);
            return voltage[9];   // should be within -0.5volt
        }

        /// <summary>
        /// Writes the four 2LO nulling DAC channels one at a time through the same RAM register.
        /// Each write sets the address and data and forces an apply. Address 0 gets the Qp argument
        /// and address 1 gets Qn.
        /// </summary>
        internal void ApplyIQLoNullingDac(int Ip, int In, int Qp, int Qn)
        {
            // Write Q+ to DAC
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Command).Value = 3;  // write cmd = 3
            // The write command value set just above stays in the register for the following three
            // writes.
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Address).Value = 0;
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Data).Value = Qp;
            Reg.Rf2LoNullDacRam.Apply(ActiveDriver, true);

            // Write Q- to DAC
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Address).Value = 1;
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Data).Value = Qn;
            Reg.Rf2LoNullDacRam.Apply(ActiveDriver, true);

            // Write I+ to DAC
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Address).Value = 2;
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Data).Value = In;
            Reg.Rf2LoNullDacRam.Apply(ActiveDriver, true);

            // Write I- to DAC
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Address).Value = 3;
            Reg.Rf2LoNullDacRam.Field(Rf2LoNullDacRamBF.Data).Value = Ip;
            Reg.Rf2LoNullDacRam.Apply(ActiveDriver, true); // needed to flip the polarity streams LO nulling is good!
            return;
        }

        /// <summary>
        /// Writes both IF attenuators immediately, outside the pending-bit path, and stores them in
        /// the fields directly so no setter fires. The post attenuator register takes half the
        /// value, so 6 becomes 3.
        /// </summary>
        internal void SetIFAtt(int pre, int post)
        {
            this.m_PreIFAtt = pre;
            this.m_FinalIFAtt = post;
            Reg.RfAtten.Field(RfAttenBF.PreIFAtt).Write(pre);
            // Integer division, so an odd post value rounds down; 7 also becomes 3.
            Reg.RfAtten.Field(RfAttenBF.ATT11).Write(post / 2);
        }

        internal void Set2ndLOAtt(int loatt)
        {
            Reg.SlugControl.Field(RfCntrlBF._2LoAT2).Write(loatt);

        }


        // read the SecVco calibration data.
        internal int ReadVCOCalData()
        {
            // CombineLOData builds a read command (read, register 16) for VCO2. ReadData then
            // sends it using the VCO2 send mask, bit 0 of carrier register 89, the SPI clock
            // switch and plug-in register 7.
            int results = VCOCntrl.Vco2.CombineLOData(AbstractHMCBase.RW.R, 16, 0);
            Reg32 vco2Reg = Reg.GetRegForCarrier(89);
            return ReadData(Reg.RfSendMask.Field(RfSendMaskBF.Send2LoPll),
                            vco2Reg.Field(0), Reg.RfUtility.Field(RfUtilityBF.SpiClockSwitch), results, Reg.GetRegForPlugIn(7));
        }

        internal int ReadRfTriggerDAC()
        {

            int results = 0;

            // Issues a read through plug-in register 9 using the trigger DAC send mask and its
            // read-pointer reset.
            ReadData(Reg.RfSendMask.Field(RfSendMaskBF.SendTriggerDac),
                     Reg.RfCmd.Field(RfCmdBF.ResetTriggerDacReadP),
                     Reg.GetRegForPlugIn(9));

            return results;
        }
        public int ReadRfStatusValue()
        {
            // The digitizer's slug register read command is issued first, followed by a short
            // wait, so RfStatus holds a fresh value when it is read.
            ReceiverModule rcvMod = (ReceiverModule)this.ParentModule;
            rcvMod.Digitizer.Reg.Command2.Field(Command2BF.SlugRegRead).Write(1);
            HiPerfTimer.BusyWait(.010);
            return Reg.RfStatus.Read();
        }
        internal void SetStepCalSingal(bool open, bool highFreq)
        {
            // The step-cal source is turned on or off. When it is off, the period clock is
            // disabled and nothing else changes.
            Reg.RfAtten.Field(RfAttenBF.StepCalEnable).Value = (open) ? (int)StepCalEnableE.EnableCalSource :
                                                                        (int)StepCalEnableE.DisableCalSource;

            if (false == open)
            {
                Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalClkEnable).Value = (int)StepCalClkEnableE.StepCalPeriodClockDisabled;
                return;
            }

            // The period clock stays disabled when the source is turned on here.
            // UpdateRegValues_StepCal is the path that enables it, based on StepCalSwitch.
            Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalClkEnable).Value = (int)StepCalClkEnableE.StepCalPeriodClockDisabled;
            Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalSelect).Value = (highFreq) ? (int)StepCalSelectE.HighFreqSelected : (int)StepCalSelectE.LowFreqSelected;
        }

        internal void SaveLoNullingDacValue()
        {
            // The file name comes from the parent module, with LoNullDac as its prefix and CSV as
            // its extension.
            string fileName = ((ReceiverModule)ParentModule).GenerateFileName("LoNullDac", "CSV");
            Cal.LoNullingCal.SaveData2File(fileName);
        }
        internal void FeedThroughValidate(int selectIF)
        {
            string fileName = ((ReceiverModule)ParentModule).GenerateFileName("FeedThrough", "CSV");
            Cal.LoNullingCal.validate((ReceiverModule)ParentModule, selectIF, MHZ, fileName, false, true);
        }

        /// <summary>
        /// Passes straight through to the DANL calibration table.
        /// </summary>
        internal double QueryDanlValue(double Frequency, double Power, RFIOPath RFIOPath, bool LoopBackLimiting)
        {
            return Cal.RfDanlCal.QueryDanl(Frequency, Power, RFIOPath, LoopBackLimiting);
        }
        #endregion internal

        #region Mapping IfOutputFilter Enum vs. bandwidth
        internal IfOutputFilters MappingIfbandwidthtoEnum(double bandHz)
        {
            // Returns the first filter whose width covers the requested bandwidth, which gives the
            // narrowest fit as long as IFFilterDefs is in ascending width. If the table held 40,
            // 80 and 160 MHz, a 60 MHz request would map to 80 MHz, and anything wider than the
            // last entry maps to the last filter.
            IfOutputFilters result = HWDownConverter.IFFilterDefs.Last().IFFilter;
            // Returns on the first match, so the order of the table decides the result.
            foreach (HwDownConverterBase.MappingBW mapItem in HWDownConverter.IFFilterDefs)
            {
                if (bandHz <= mapItem.IFFilterHz)
                {
                    result = mapItem.IFFilter;
                    return result;
                }

            }
            return result;
        }

        internal double MappingIfbandwidthtoHz(IfOutputFilters bandType)
        {

            // A filter missing from the table reports the last entry's bandwidth.
            HwDownConverterBase.MappingBW tobandwidth = HWDownConverter.IFFilterDefs.Find(f => f.IFFilter == bandType);

            if (tobandwidth == null)
            {
                return HWDownConverter.IFFilterDefs.Last().IFFilterHz;
            }
            return tobandwidth.IFFilterHz;
        }

        internal IfFrequencies MappingIfFreqtoEnum(double iffreqHz)
        {
            // Needs an exact match in Hz. For an unknown value the exception is thrown and caught
            // here, and the first table entry is returned, so callers never see the exception.
            HwDownConverterBase.MappingIfFreq freqMap = HWDownConverter.IFFreqDefs.Find(f => f.IFFreqHz == iffreqHz);
            try
            {
                if (freqMap == null)
                {
                    // Invalid IF Frequency
                    throw new InvalidParameterException(string.Format("Error IF Frequency value {0}", iffreqHz));
                }
            }
            catch
            {
                // At worst case set to first element value.
                freqMap = HWDownConverter.IFFreqDefs.First();
            }
            // freqMap cannot be null here, because the catch replaced it with the first entry.
            return freqMap.IFFreq;
        }

        internal double MappingIfFreqtoHz(IfFrequencies IfFreqType)
        {
            // Reverse of MappingIfFreqtoEnum, falling back to the first entry's frequency.
            HwDownConverterBase.MappingIfFreq tofreqHz = HWDownConverter.IFFreqDefs.Find(f => f.IFFreq == IfFreqType);

            if (tofreqHz == null)
            {
                return HWDownConverter.IFFreqDefs.First().IFFreqHz;
            }
            return tofreqHz.IFFreqHz;
        }
        #endregion

        #region private
        private void CreateHwDependence(WbuBoardInfo boardInfo)
        {
            // Only the low five bits of the hardware revision select the class, so 0x2B gives 11
            // and loads HwDownConverter_11.
            int boardRevision = boardInfo.HardwareRevision & 0x1f;
            try
            {
                Type derivedClass;

                // Type.GetType with a namespace-qualified name searches the calling assembly. A
                // revision without its own class falls back to HwDownConverterBase.
                derivedClass = Type.GetType(string.Format("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter.HwDownConverter_{0}", boardRevision));
                if (derivedClass == null)
                    derivedClass = Type.GetType("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter.HwDownConverterBase");

                // Also publishes the revision's RX alignment constants through the static
                // RxAlignConstant. Any exception is swallowed, which leaves HWDownConverter as it
                // was.
                HWDownConverter = (HwDownConverterBase)Activator.CreateInstance(derivedClass);
                RxAlignConstant.RxAlignConfiguration = HWDownConverter.RxAlignConstants;


            }
            catch
            {
            }


        }

        /// <summary>
        /// Converts a 0–5 V trigger voltage to a 16-bit DAC code. Inputs outside 0–5 V are clamped
        /// first.
        /// </summary>
        private int ConvertRfTriggerVoltage2DACValue(double voltage)
        {
            int dacValue = 0;
            if (voltage < 0.0)
            {
                voltage = 0.0;
            }
            if (voltage > 5.0)
            {
                voltage = 5.0;
            }

            // Scale is 65536/5 = 13107.2 codes per volt, plus 0.5 and then rounded up. For 2.5 V:
            // 32768 + 0.5 gives 32769. For 0 V the result is 1. For 5 V it is 65537, clamped to
            // 65535 below.
            dacValue = (int)Math.Ceiling(voltage * (65536 / 5.0) + 0.5);
            if (dacValue > 65535)
            {
                dacValue = 65535;
            }
            return dacValue;
        }
        //power is unit of 0.1dBm: dac=Peq*P^4+Deq*P^3+Ceq*P^2+Beq*P+Aeq
        private int ConvertRfTriggerPower2DAC(double Peq, double[] kList)
        {
            //high T = low value
            int kcount = kList.Length;
            // Horner evaluation, with kList[i] as the coefficient of Peq^i, so the list needs at
            // least one entry. For {1, 2, 3} and Peq = 2: start with 3, then 3·2+2 = 8, then 8·2+1
            // = 17, which equals 1 + 2·2 + 3·4.
            double val = kList[kcount - 1];
            for (int i = 2; i <= kcount; ++i)
            {
                val = Peq * val + kList[kcount - i];
            }

            // Clamped to the 16-bit DAC range and then truncated, not rounded, by the cast.
            val = (val < 0) ? 0 : val;
            val = (val > 65535) ? 65535 : val;
            return (int)val;
        }

        /// <summary>VCO2 Legacy calibration hook
        /// </summary>
        /// <param name="fund_freq">The fund_freq.</param>
        /// <returns></returns>
        int QueryVco2CalData(double fund_freq)
        {
            // Legacy hook: VCO2 takes its PLL tuning word for the fundamental frequency from the
            // RX VCO tuning table.
            return Cal.RxVcoTuningCal.QueryVcoPll(fund_freq);
        }

        internal override void CombineTuningFreq(double secondVcoFreq)
        {
            double _2loFreq;
            // Restores the sign removed by the LoInputFrequency setter, so the hardware's combine
            // tuning sees a negative 2LO when the LO is reversed.
            if (!m_2LOReverse)
            {
                _2loFreq = secondVcoFreq;
            }
            else
            {
                _2loFreq = secondVcoFreq * -1;
                secondVcoFreq = _2loFreq;
            }
            HWDownConverter.CombineTuning(m_RfFreqPlanIndex, m_RfFreqBandIndex, RfCenterFrequency, IfOutCenterFrequency,
                                         secondVcoFreq, VCOCntrl);

        }

        private double GetChannelFrequencyError(int planIndex, double rfFreq, double vco1freq, double vco2freq, double expectOutputIF)
        {

            // The stored VCO2 frequency has no sign, so the reverse flag is reapplied before the
            // plan formulas use it.
            vco2freq = (m_2LOReverse) ? vco2freq * -1 : vco2freq;
            return GetOutputIFFrequency(planIndex, rfFreq, vco1freq, vco2freq) - expectOutputIF;
        }

        private double GetOutputIFFrequency(int planIndex, double rfFreq, double vco1freq, double vco2freq)
        {
            // The first LO is twice VCO1 and the third LO is half of it. With plan 4, an RF of 5
            // GHz, a 2LO of 2 GHz and VCO1 at 3.4 GHz (3LO 1.7 GHz), the output IF is 5 − 2 − 1.7
            // = 1.3 GHz.
            double outputIf;
            double _2loFreq = vco2freq;
            double _1loFreq = vco1freq * 2;
            double _3loFreq = vco1freq / 2;
            // Plan indexes 0–7 follow the RF_PLAN_* constants and GetFreqPlanIndex. Any other
            // value throws.
            switch (planIndex)
            {
                case 7:
                    // 1 mixer, with image protection
                    outputIf = rfFreq + _3loFreq - _2loFreq;
                    break;
                case 1:
                    outputIf = _2loFreq - rfFreq;
                    break;
                case 0:
                    // 1 mixer, no image protection
                    outputIf = rfFreq - _2loFreq;
                    break;
                case 6:
                    // 2 Mixer Low, with image protection
                    outputIf = _2loFreq - rfFreq + _3loFreq; //1300 MHz
                    break;
                case 2:
                    // 3 Mixer Low, high band
                    outputIf = _1loFreq - rfFreq - _2loFreq;
                    break;
                case 3:
                    // third mixer, high band, 
                    outputIf = _2loFreq - _1loFreq + rfFreq; //typical: 2750
                    break;
                case 4:
                    // third mixer, low band
                    outputIf = rfFreq - _2loFreq - _3loFreq;
                    break;
                case 5:
                    outputIf = _2loFreq - rfFreq - _3loFreq;
                    break;

                default:
                    throw new InvalidParameterException("Invalid Freq Plan Index.");
            }
            return outputIf;
        }

        /// <summary>
        /// Gives the intermediate frequency between the first and third mixing stages for a plan.
        /// The one-mixer plans 0 and 1 have no such stage and return 0. The output IF is taken as a
        /// magnitude, so an IF negated for spectral inversion gives the same result.
        /// </summary>
        internal static double Get13LOFrequency(int planIndex, double rfFreq, double _2LOFreq, double outputIF)
        {
            double IF13;
            outputIF = Math.Abs(outputIF);
            switch (planIndex)
            {
                case 7:
                    // 1 mixer, with image protection
                    IF13 = outputIF - rfFreq + _2LOFreq;
                    break;
                case 1:
                    IF13 = 0;
                    break;
                case 0:
                    // 1 mixer, no image protection
                    IF13 = 0;
                    break;
                case 6:
                    // 2 Mixer Low, with image protection
                    IF13 = outputIF - _2LOFreq + rfFreq;
                    break;
                case 2:
                    // 3 Mixer Low, high band
                    IF13 = rfFreq + _2LOFreq + outputIF;
                    break;
                case 3:
                    // third mixer, high band, 
                    IF13 = _2LOFreq + rfFreq - outputIF;
                    break;
                case 4:
                    // third mixer, low band
                    IF13 = rfFreq - _2LOFreq - outputIF;
                    break;
                case 5:
                    IF13 = _2LOFreq - rfFreq - outputIF;
                    break;
                default:
                    throw new InvalidParameterException("Invalid Freq Plan Index.");
            }
            return IF13;
        }
        /// <summary>
        /// Applies the init lo nulling DAC.
        /// </summary>
        public void ApplyInitLoNullingDac()
        {
            // Set 3LOAmp On
            Reg.GetRegForPlugIn(8).Write(3670017);// Hard Code address and value from HMC nulling spreadsheet

            // Disable new bias's
            Reg.GetRegForPlugIn(8).Write(3145743);// Hard Code address and value from HMC nulling spreadsheet

            // The same fixed value, 32768 + 10846 = 43614, goes to all four channels as a starting
            // point. The calibrated values for low RF frequencies then replace it.
            int mixerNullingDAC = 32768 + 10846;

            ApplyIQLoNullingDac(mixerNullingDAC, mixerNullingDAC, mixerNullingDAC, mixerNullingDAC);
            ApplyIQLoNullingDac(Math.Abs(RfCenterFrequency));
        }

        private void ApplyIQLoNullingDac(double rffreq)
        {
            // Below 90 MHz the DACs are reloaded, from the LO nulling calibration or with the
            // fixed 43614 when nulling is off. At 90 MHz and above they keep whatever was last
            // written.
            if (rffreq < 9e7)
            {
                if (UseLoNulling)
                {

                    // The calibration is looked up by second IF and the normalized VCO2 frequency.
                    // The channel order is given by the BiasDAC values and is used again to pick
                    // the four entries.
                    int[] calvals = Cal.LoNullingCal.Query(this.IfFrequencies, VCOCntrl.Vco2.VCOFrequencyNormalized,
                                                           (int)BiasDAC.qp, (int)BiasDAC.qn, (int)BiasDAC.ip, (int)BiasDAC.iin);
                    ApplyIQLoNullingDac(calvals[(int)BiasDAC.qp], calvals[(int)BiasDAC.qn], calvals[(int)BiasDAC.ip], calvals[(int)BiasDAC.iin]);
                }
                else
                {
                    int peakingDac = 32768 + 10846;
                    ApplyIQLoNullingDac(peakingDac, peakingDac, peakingDac, peakingDac);
                }
            }
        }

        /// <summary>
        /// Sets the IF att.
        /// </summary>
        /// <param name="index">The index.</param>
        public void SetIFAtt(int index)
        {
            // Looks up the pre/post pair for a 0..16 attenuator index and writes it immediately
            // through SetIFAtt.
            IfAttenSetting setting = IFAttenuatorConfigration.QueryIfAttenSetting(index);
            SetIFAtt(setting.PreAtt, setting.PostAtt);
        }

        private void Set2ndLOAtt(double LoFundFreq)
        {
            // The final 2LO attenuation comes from the VCO power level calibration at the LO
            // fundamental, with 3.0 passed as the level argument.
            int loatt = Cal.VcoPowerLevelCal.QueryFinalLOAttenuation(LoFundFreq, 3.0);
            Set2ndLOAtt(loatt);
        }

        private void UpdateRegValues_RfTrigger()
        {
            // Builds the trigger registers: the enable bit, both hold times and the comparator DAC
            // word in plug-in register 9.
            Reg32 rfTriggerDacReg = Reg.GetRegForPlugIn(9);
            Reg.RfAtten.Field(RfAttenBF.TriggerPowerEnable).Value = (RfTriggerEnable) ? (int)TriggerPowerEnableE.EnableInputPowerTrigger :
                                                          (int)TriggerPowerEnableE.DisableInputPowerTrigger;

            // The cast binds before the division, so the division is integer: 1000 becomes 100,
            // 5000 becomes 500 and 1234.9 becomes 123.
            Reg.RfTriggerTime.Field(RfTriggerTimeBF.NegHoldTime).Value = (int)RfTriggerTimeNegHold / 10;
            Reg.RfTriggerTime.Field(RfTriggerTimeBF.PosHoldTime).Value = (int)RfTriggerTimePosHold / 10;

            // The DAC level is computed at the same shifted frequency the RF response calibration
            // uses.
            if (UseRfTrigger)
            {
                double freq = RfCenterFrequency + RfCenterFrequencyShiftForCal;
                rfTriggerDacReg.Value = GetTriggerDac(RfTriggerPower, (int)FeGainState, RfFreqBandIndex, freq, PathIn);
            }
            else
            {
                // With the RF trigger disabled, the DAC is written with 0xFFFFFF instead of a
                // computed level.
                rfTriggerDacReg.Value = 0xFFFFFF;
            }
        }

        public int GetTriggerDac(double triggerLevel, int feGainState, int band, double cf, RFIOPath inputPath)
        {
            // The requested level is raised by the RF front-end gain (when correction is on)
            // before it is converted, so the comparator sees the level as it stands after that
            // gain.
            double triggerLevelWithGain = 0;
            triggerLevelWithGain = triggerLevel;

            if (UseRfCorrection)
            {
                double actualGain;
                // Both temperature flags follow UseTemperatureCorrection, except that noise figure
                // mode turns off the correction itself.
                triggerLevelWithGain += QueryRfResponseGain(feGainState,
                                                                band,
                                                                cf,
                                                                inputPath,
                                                                out actualGain,
                                                                UseTemperatureCorrection,
                                                                UseTemperatureCorrection && !NoiseFigure);
            }

            double[] dacvalue1;
            double[] dacvalue2;
            // The burst calibration returns up to two polynomial coefficient sets around cf and an
            // interpolation fraction between them.
            double interpDAC = Cal.RfBurstCal.QueryBurstDac(cf, band, out dacvalue1, out dacvalue2);

            int burstDac1 = 0;
            int burstDac2 = 0;
            int calValueDac = 0xFFFFFF;

            // If neither set exists, 0xFFFFFF is returned. If both exist and the fraction is 0,
            // the second set's value wins, because it is assigned last.
            if (dacvalue1 != null)
            {
                burstDac1 = ConvertRfTriggerPower2DAC(triggerLevelWithGain, dacvalue1);

                calValueDac = burstDac1;
            }
            if (dacvalue2 != null)
            {
                burstDac2 = ConvertRfTriggerPower2DAC(triggerLevelWithGain, dacvalue2);

                calValueDac = burstDac2;
            }
            // With a non-zero fraction, the result is a linear blend. For DAC values of 1000 and
            // 2000 with a fraction of 0.25, the result is 1000 + round(0.25 × 1000) = 1250.
            if (interpDAC != 0.0)
            {
                calValueDac = burstDac1 + (int)Math.Round(interpDAC * (burstDac2 - burstDac1));
            }
            return calValueDac;
        }

        private void UpdateRegValues_StepCal()
        {
            // Selects the high or low step-cal source and, through StepCalSwitch, enables or
            // disables the period clock, the source and the trigger-1 routing together.
            bool highFreq = StepCalHighFreqEnable;

            int highFreqVal = (highFreq == true) ? (int)StepCalSelectE.HighFreqSelected : (int)StepCalSelectE.LowFreqSelected;
            Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalSelect).Value = highFreqVal;

            Reg.RfCalPeriod.Field(RfCalPeriodBF.StepCalClkEnable).Value = (StepCalSwitch == true) ? (int)StepCalClkEnableE.StepCalPeriodClockEnabled :
                                                            (int)StepCalClkEnableE.StepCalPeriodClockDisabled;
            Reg.RfAtten.Field(RfAttenBF.StepCalEnable).Value = (StepCalSwitch == true) ? (int)StepCalEnableE.EnableCalSource :
                                                            (int)StepCalEnableE.DisableCalSource;

            // With step cal on, trigger 1 is routed from the step-cal switch; otherwise it follows
            // the RF input power trigger.
            Reg.RfUtility.Field(RfUtilityBF.Trigger1Switch).Value = (StepCalSwitch == true) ? // Enable
                                                                    (int)Trigger1SwitchE.StepCalSwitch : // USE
                                                                    (int)Trigger1SwitchE.RfInputPowerTriggerSwitch; //Ignore

        }
        private void UpdateRegValues_LoNulling()
        {
            // Only stages the 2LO nulling enable field; the value reaches hardware at the next
            // ApplyRegValuesToHw.
            if (LoNullingSwitch == true)
            {
                Reg.RfAtten.Field(RfAttenBF._2LoNullingEnable).Value = (int)_2LoNullingEnableE.Enable;
            }
            else
            {
                Reg.RfAtten.Field(RfAttenBF._2LoNullingEnable).Value = (int)_2LoNullingEnableE.Disable;
            }
        }

        private void UpdateRegValues_Channel()
        {
            // The magnitude is used because a negative center frequency can reach this point,
            // while the band tables are positive.
            double rfFrequency = Math.Abs(m_dRfCenterFrequency);

            int _3LoEnableRegValue = 0;

            // Band and plan are recomputed here as well as in Get2LoFrequencyFromPlan. The band is
            // the index into ReceiverBandSettings, and the plan indexes
            // m_DoubleDownConversionPlan.
            m_RfFreqBandIndex = GetRfInputBand(rfFrequency);
            m_RfFreqPlanIndex = GetFreqPlanIndex(m_RfFreqBandIndex);

            //Set RF filter
            Reg.SlugControl.Field(RfCntrlBF.InputFilter).Value = ReceiverBandSettings[m_RfFreqBandIndex].FilterRegValue;

            // Set 2nd IF
            IfFrequencies = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._2IF;
            // The third LO enable field takes 2 when the plan uses the third mixer and 1
            // otherwise.
            _3LoEnableRegValue = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._3MixEnable ? 2 : 1;

            // The IfFrequencies setter above can mark IF attenuation and channel bits. The
            // second-IF path, high-IF path and IF filter codes come from the revision's tables,
            // indexed by the enum values.
            Reg.SlugControl.Field(RfCntrlBF._2IFPath).Value = HWDownConverter._2IFFreqPathRegValue[(int)IfFrequencies];
            Reg.SlugControl.Field(RfCntrlBF._2IFHighIFPath).Value = HWDownConverter._2IFHighIFPathRegValue[(int)IfFrequencies];
            Reg.SlugControl.Field(RfCntrlBF._3LoEnable).Value = _3LoEnableRegValue;
            Reg.RfAtten.Field(RfAttenBF.IFFilter).Value = HWDownConverter.IfOutputFiltersRegValue[(int)IfOutputFilters];
        }

        private void UpdateRegValues_RfFreq()
        {
            // set 2LO Freq
            _2LoFilter _2loFilter = HWDownConverter.Get2ndFilterFromFreq(LoInputFrequency);
            Reg.SlugControl.Field(RfCntrlBF._2LoFilter).Value = _2LoFilterRegValue[(int)_2loFilter];

            // The 2LO attenuation is queried from the normalized VCO2 frequency and the difference
            // between the LO input frequency and that normalized value. It is stored in m_2LOAtt
            // directly, so the ATT10 setter is not involved.
            m_2LOAtt = Cal.VcoPowerLevelCal.QueryLoAttenuation(VCOCntrl.Vco2.VCOFrequencyNormalized, LoInputFrequency - VCOCntrl.Vco2.VCOFrequencyNormalized);
            Reg.SlugControl.Field(RfCntrlBF._2LoAT2).Value = (int)AttenLatchVal(m_2LOAtt, eAttenuator.ATT10);
        }

        private void UpdateRegValues_Power()
        {
            // The preamp is disabled on the Bypass path and enabled otherwise. AttenLatchVal
            // converts each attenuator value into its latch code.
            Reg.RfAtten.Field(RfAttenBF.PreampEnable).Value = ((m_RfInputPath == RfInputPaths.Bypass) ?
                                  (int)PreampEnableE.PreampDisable :
                                  (int)PreampEnableE.PreampEnable);
            // Set ATT8 Value
            Reg.RfAtten.Field(RfAttenBF.RfInputAtt1).Value = (int)AttenLatchVal(m_RfInputAtt, eAttenuator.ATT8);

            // Set ATT9 Value
            Reg.RfAtten.Field(RfAttenBF.PreIFAtt).Value = (int)AttenLatchVal(m_PreIFAtt, eAttenuator.ATT9);

            // Set ATT11 Value
            Reg.RfAtten.Field(RfAttenBF.ATT11).Value = (int)AttenLatchVal(m_FinalIFAtt, eAttenuator.ATT11);


            // Set ATT10 Value
            Reg.SlugControl.Field(RfCntrlBF._2LoAT2).Value = (int)AttenLatchVal(m_2LOAtt, eAttenuator.ATT10);


            m_bRegSettingsDirty_PlugInHw = true;
        }

        public void UpdateIFAtt()
        {
            // The pending check makes this method safe to call directly as well as from
            // UpdateRegValues, and it clears its own bit when done.
            if (PropertyChangePending(PropertyChanged.a_UpdateIFAtt))
            {
                double mixerLevel = 0;
                // The optimal offset is added only when the parent module enables it. For example,
                // an offset of 0, a PAPR of 10 and an optimal offset of 2 give 12.
                if (((ReceiverModule)(ParentModule)).UseOptimumMixerLevelOffset==true)
                {
                    mixerLevel = MixerLevelOffset + PeakToAverage + OptimalMixerLevelOffset;
                }
                else
                {
                    mixerLevel = MixerLevelOffset + PeakToAverage;
                }
              
               
                // The returned attenuator index is not needed here; SetIfAttenuation stores its
                // results through ATT9, ATT11 and the gain fields.
                SetIfAttenuation(mixerLevel, IfOutputFilters, IfFrequencies);

                ClearPropertyChangePending(PropertyChanged.a_UpdateIFAtt);
            }
        }

		internal void UpdateIFBW(double ifbw, bool automode, bool needShiftIF)
        {
            // Does nothing when auto bandwidth mode is off.
            if (automode)
            {
                ReceiverModule rcvMod = ((ReceiverModule)ParentModule);
                // With a shifted IF, the filter depends on both the bandwidth and which spans the
                // current frequency band supports. Above 80 MHz: 160, then 80. From 40 to 80 MHz:
                // 80, then 160, then 40. At 40 MHz or less: 40, then 160, then 80.
                if (needShiftIF)
                {
                    // Above 80 MHz, if the band supports neither a 160 MHz nor an 80 MHz span, the
                    // filter is left as it is.
                    if (ifbw > 80e6)
                    {
                        if (rcvMod.CurrentFrequencyBand._160M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW160_MHz_3190_MHz);
                        }
                        else if (rcvMod.CurrentFrequencyBand._80M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW80_MHz_3190_MHz);
                        }
                    }
                    else if (ifbw > 40e6)
                    {
                        if (rcvMod.CurrentFrequencyBand._80M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW80_MHz_3190_MHz);
                        }
                        else if (rcvMod.CurrentFrequencyBand._160M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW160_MHz_3190_MHz);
                        }
                        else
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW40_MHz_3429_MHz);
                        }
                    }
                    else
                    {
                        if (rcvMod.CurrentFrequencyBand._40M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW40_MHz_3429_MHz);
                        }
                        else if (rcvMod.CurrentFrequencyBand._160M)
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW160_MHz_3190_MHz);
                        }
                        else
                        {
                            ForceSetIfOutputFilters(IfOutputFilters.BW80_MHz_3190_MHz);
                        }
                    }
                }
                else if (!((ReceiverModule)ParentModule).m_ifFilterSoftwareLatch.Locked)
                {
                    // Without an IF shift, the bandwidth maps to the narrowest covering filter. If
                    // the latch is locked, the parent instead resets the IF bandwidth to the
                    // latched value.
                    IfOutputFilters = MappingIfbandwidthtoEnum(ifbw);
                }
                else
                    rcvMod.ResetIFBWToLatchValue();
            }
            
        }

        private int SetIfAttenuation(double mixerLevelOffset, IfOutputFilters ifBandwidth, IfFrequencies ifFreq)
        {
            // add a little bit attenuation to avoid overdrive when the IF output switch from wideband to narrow. 
            int bypassIfResp = StepCalIfAttenIndex(ifBandwidth, ifFreq);
            // The search starts at the step-cal reference index, where the relative IF gain is 0.
            // A zero offset keeps that index, with a correction gain of 0.
            int index = bypassIfResp; // just a rough estimate to include the pre-if on our actual ifGain
            double correctIfGain = 0;
            double remainOffsetLevel = 0;


            // The attenuator indexes run from 0 to 16.
            if (mixerLevelOffset != 0.0)
            {
                // Assumes two units per index. Math.Round rounds halves to even, so an offset of 7
                // moves the index by 4 while an offset of 5 moves it by 2.
                index += (int)Math.Round(mixerLevelOffset / 2.0);

                // If the offset asks for more gain than index 0 can give, the shortfall is kept.
                // With a reference of 3 and an offset of -10, the index becomes -2, the kept
                // remainder is -10 + 6 = -4, and the index is set to 0.
                if (index < 0)
                {
                    remainOffsetLevel = mixerLevelOffset + (bypassIfResp * 2);
                    index = 0;
                }
                else if (index >= 17)
                {
                    index = 16;
                }

                // The calibrated relative gain at the estimated index is compared with the gain
                // the offset requires, and one neighbouring index is then tried: one lower when
                // the gain is too low, one higher otherwise.
                double requiredGain = -mixerLevelOffset;
                correctIfGain = IfGain(ifFreq, ifBandwidth, index, bypassIfResp);
                double bestError = Math.Abs(requiredGain - correctIfGain);

                // Evaluate both up and down to see which is best.
                int tryIndex = ((correctIfGain < requiredGain) ? index - 1 : index + 1);

                // The neighbour is used only when it is in range and closer to the required gain.
                if ((tryIndex >= 0) && (tryIndex < 17))
                {
                    double tryGain = IfGain(ifFreq, ifBandwidth, tryIndex, bypassIfResp);
                    double tryError = Math.Abs(requiredGain - tryGain);
                    if (tryError < bestError)
                    {
                        correctIfGain = tryGain;
                        bestError = tryError;
                        index = tryIndex;
                    }
                }

            }

            // ATT9 and ATT11 are set through their setters, so they mark the power update that
            // writes the attenuator registers.
            IfAttenSetting attenSetting = IFAttenuatorConfigration.QueryIfAttenSetting(index);
            ATT9 = attenSetting.PreAtt;
            ATT11 = attenSetting.PostAtt;

            // The achieved relative IF gain is kept and exposed as IFGainOffset.
            m_dIfGainOffset = correctIfGain;

            // Now also compute mixer input level.
            // fullscale e = sqrt(2)/(2^15) * sqrt(50 * 1e-3)
            // 20log(e) = -104.856 dBm.
            int recalIfResp = StepCalIfAttenIndex(IfOutputFilters.BW40_MHz_3429_MHz, ifFreq);

            // Returns -1 when the RF response calibration holds no attenuator pair for the 40 MHz
            // filter at this IF.
            int recalIfResp2 = RfResponseCalIfAttenIndex(IfOutputFilters.BW40_MHz_3429_MHz, ifFreq);

            double ifGain2 = 0;
            // When RF response calibration used a different attenuator setting than step cal, the
            // relative gain between the two, measured with the 40 MHz filter, is added back.
            if ((recalIfResp2 != -1 && (recalIfResp2 != recalIfResp)))
            {
                ifGain2 = IfGain(ifFreq, IfOutputFilters.BW40_MHz_3429_MHz, recalIfResp2, recalIfResp);    //ifResp2
            }

            // The mixer input level is full scale minus the IF gain, plus that calibration
            // difference and any offset left over from clamping at index 0.
            double fs = Cal.StepCal.QueryFullScaleDBm(ifBandwidth, ifFreq);
            // For example, a full scale of -5 with an IF gain of 4 and no other terms gives a
            // mixer input level of -9.
            m_dMixerInputLevel = fs - correctIfGain + ifGain2 + remainOffsetLevel;
            return index;
        }

        private int StepCalIfAttenIndex(IfOutputFilters ifBandwidth, IfFrequencies ifFreq)
        {
            // 0dB attenuation trimmed by IF gain.
            IfAttenSetting setting = Cal.StepCal.QueryATTIndex(ifBandwidth, ifFreq);
            // Turns the pre/post pair stored by step cal into an index of the current attenuator
            // model.
            int ifAttenSetting = IFAttenuatorConfigration.QueryIfAttenSetting(setting.PreAtt, setting.PostAtt);
            // A pair not in the model means the step-cal data no longer matches it. The warning is
            // logged once per instance, and index 0 is used.
            if (ifAttenSetting < 0)
            {
                if (!outdatedCalWarningLogged)
                {
                    ErrorLog.AddWarning("Outdated down converter StepCal alignment.\nNeed to rerun StepCal in order to apply IF attenuator model.\nIF gain will not be accurate until this is done.");
                    outdatedCalWarningLogged = true;
                }

                // Watch out for negative.
                if (ifAttenSetting < 0)
                {
                    ifAttenSetting = 0;
                }
                else if (17 <= ifAttenSetting)
                {
                    ifAttenSetting = 16;
                }
            }
            return ifAttenSetting;
        }


        private int RfResponseCalIfAttenIndex(IfOutputFilters ifBandwidth, IfFrequencies ifFreq)
        {
            // 0dB attenuation trimmed by IF gain.
            int att9 = Cal.RfResponseCal.QueryATT9(ifBandwidth, ifFreq);
            int att11 = Cal.RfResponseCal.QueryATT11(ifBandwidth, ifFreq);
            // A missing entry in either attenuator table, or a pair not found in the model, gives
            // -1 so the caller can skip the correction.
            if (att9 == -1 || att11 == -1)
                return -1;

            int ifAttenSetting = IFAttenuatorConfigration.QueryIfAttenSetting(att9, att11);
            if (ifAttenSetting < 0)
            {
                return -1;
            }
            return ifAttenSetting;
        }

        private double IfGain(IfFrequencies IfFrequency, IfOutputFilters ifBandwidth, int numeratorIndex,
                                        int denominatorIndex)
        {
            // The gain frequency is derived from the signed output IF center. The result is the
            // gain at the numerator index relative to the denominator index.
            double actualGainFrequency = HWDownConverter.GetActualIFGainFrequency(IfOutCenterFrequency);
            return (Cal.IfAttenCal.QueryRelativeIfGain(actualGainFrequency, IfFrequency, ifBandwidth, numeratorIndex, denominatorIndex));
        }

        internal double IfGain(int numeratorIndex, int denominatorIndex)
        {
            return (IfGain(this.IfFrequencies, IfOutputFilters, numeratorIndex, denominatorIndex));
        }

        private double FullScaleRf(double rfFrequency, int ifAttenIndex)
        {

            // Negates the real part of the band-0 RF gain for the current input path.
            Complex rfCalIQ = Cal.RfResponseCal.QueryGain((int)m_RfInputPath, 0, rfFrequency);
            return (-rfCalIQ.re);
        }

        public void UpdateNeedShiftIF()
        {
            ReceiverModule rcvMod = ((ReceiverModule)ParentModule);
            // When IF shifting is allowed, the parent records whether the current frequency is in
            // a special band. A shift is needed there when the IF bandwidth fits inside that
            // band's maximum span.
            if (UseShiftIF)
            {
                rcvMod.InSpecialFrequencyBand = rcvMod.CheckInSpecialFrequencyBand(RfCenterFrequency, RfFreqBandIndex);
                //spetral is manual select,we check bandwidth
                if (rcvMod.InSpecialFrequencyBand)
                {
                    // Outside a special band, NeedShiftIF is left as it was, unless the noise
                    // figure check below sets it.
                    if (IFBandwidth <= rcvMod.CurrentFrequencyBand.maxSpan)
                    {
                        rcvMod.NeedShiftIF = true;
                    }
                    else
                    {
                        rcvMod.NeedShiftIF = false;
                    }
                }
                // Noise figure mode's frequency shift forces the IF shift, whatever the
                // special-band result.
                if (HWDownConverter.NeedShiftFreqInNF(this))
                {
                    rcvMod.NeedShiftIF = true;
                }
            }
            else
            {
                // With shifting off, only the special-band flag is cleared; NeedShiftIF keeps its
                // previous value.
                rcvMod.InSpecialFrequencyBand = false;
            }
        }

        private void UpdateConversionMode(ConversionMode conversionMode)
        {
            // Rejection (whether the −IF alias is digitized) depends on the conversion mode and
            // the center frequency. Without a hardware object it is false.
            if (HWDownConverter != null)
            {
                m_rejection = HWDownConverter.UpdataConverstionMode(conversionMode, m_dRfCenterFrequency);
            }
            else
            {
                m_rejection = false;
            }
        }

        /// <summary>
        /// Gets the 2 LO frequency from plan.
        /// </summary>
        /// <returns></returns>
        private double Get2LoFrequencyFromPlan(double rfCenterFrequency)
        {
            // Computes the second LO frequency for a center frequency. Along the way it updates
            // the band and plan indexes, the second IF (through its setter), the output IF center
            // and its sign, and the RF cal shift. Every setter that retunes calls it before
            // computing FrequencyError.
            double RfCenterFreq = rfCenterFrequency;
            double LoInputFreq = 0;
            double userIF = 0;
            double _3LoTranslation = 0;
            double _1LoFreq = 0;
            double _3LoFreq = 0;
            // set rf filter for CF:
            // also we might have to update 1lo frequency according to the freq plan.

            UpdateNeedShiftIF();
            // Band selection can depend on the rejection flag that GetRfInputBand refreshes from
            // the conversion mode.
            m_RfFreqBandIndex = GetRfInputBand(RfCenterFreq);
            m_RfFreqPlanIndex = GetFreqPlanIndex(m_RfFreqBandIndex);
            // set 2nd IF
            IfFrequencies = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._2IF;
            // The output IF starts at the selected filter's default center frequency.
            userIF = GetDefaultFilterCenterFreq(m_eIfOutputFilter);
            //record the last auto mode of rf shift 
            RfCenterFrequencyShiftForCal = 0;
            // The cal shift has just been cleared. It is replaced a few lines down by the offset
            // UpdateOutputIFOffset returns.
            bool needShiftFreqInNF = HWDownConverter.NeedShiftFreqInNF(this);
            double offsetForCal;
            // The hardware object moves the output IF when shifting is needed and returns the
            // matching RF offset for calibration queries.
            userIF = HWDownConverter.UpdateOutputIFOffset(((ReceiverModule)ParentModule).NeedShiftIF, ((ReceiverModule)ParentModule).UseShiftedFrequencyForCal,
                needShiftFreqInNF, SpectralInversion, userIF, ((ReceiverModule)ParentModule).CurrentFrequencyBand.ifOffset, out offsetForCal);
            // The expected IF is stored as a magnitude and then negated for inverted plans. The
            // formulas below use the unsigned userIF.
            IfOutCenterFrequency = userIF;
            RfCenterFrequencyShiftForCal = offsetForCal;
            // Spectral inversion depends on the plan index set above.
            if (SpectralInversion)
                IfOutCenterFrequency *= -1;
            // Combine tuning uses the plan's offset mid frequencies for the first and third LO;
            // otherwise the plan's fixed frequencies are used.
            if (EnableVCOCombineTuning)
            {
                _1LoFreq = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._1LoOffsetMidFreq_Hz;
                _3LoFreq = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._3LoOffsetMidFreq_Hz;
            }
            else
            {
                _1LoFreq = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._1LoFreq_Hz;
                _3LoFreq = m_DoubleDownConversionPlan[m_RfFreqPlanIndex]._3LoFreq_Hz;
            }
            // Each case inverts the matching GetOutputIFFrequency formula for the 2LO. With plan
            // 0, an RF of 1 GHz and an IF of 300 MHz give an LO input of 700 MHz.
            switch (m_RfFreqPlanIndex)
            {
                // Plans 7 and 6 move the 2LO by the third LO minus the IF, above the RF for plan 7
                // and below it for plan 6.
                case 7: // image protection
                    _3LoTranslation = _3LoFreq - userIF;
                    LoInputFreq = RfCenterFreq + _3LoTranslation;
                    break;
                case 1:
                    LoInputFreq = userIF + RfCenterFreq;
                    break;

                case 6: // image protection
                    _3LoTranslation = _3LoFreq - userIF;
                    LoInputFreq = RfCenterFreq - _3LoTranslation;
                    break;
                // Plans 2 and 3 place the 2LO relative to the first LO. Plans 4 and 5 add the
                // third LO to the IF translation.
                case 2: // this is doubler plus
                    // yavg:= mix2freq - rffreq - ifFreq;
                    _3LoTranslation = userIF;
                    LoInputFreq = _1LoFreq - RfCenterFreq - _3LoTranslation;
                    break;
                case 3: // this is doubler plus
                    // yavg:= mix2freq - mix1freq +  rffreq;
                    _3LoTranslation = userIF;
                    LoInputFreq = _1LoFreq - RfCenterFreq + _3LoTranslation;
                    break;
                case 4: // this is doubler minus
                    // yavg:= rffreq - mix2freq - mix3freq;
                    _3LoTranslation = userIF + _3LoFreq;
                    LoInputFreq = RfCenterFreq - _3LoTranslation;
                    break;
                case 5: // this is doubler minus
                    // yavg:= mix2freq - rffreq - mix3freq;
                    _3LoTranslation = userIF + _3LoFreq;
                    LoInputFreq = RfCenterFreq + _3LoTranslation;
                    break;
                // Plan 0 puts the LO below the RF by the IF, and plan 1 puts it above.
                case 0: // no image protection
                    LoInputFreq = RfCenterFreq - userIF;
                    break;

                default:
                    throw new InvalidParameterException("Invalid Freq Plan Index.");
            }
            return LoInputFreq;
        }

        internal double GetDefaultFilterCenterFreq(IfOutputFilters fitler)
        {
            // The 300e6 initial value is always replaced by one of the branches below.
            double outputIfFreq = 300e6;
            switch (fitler)
            {
                case IfOutputFilters.BW160_MHz_3190_MHz:
                    outputIfFreq = HWDownConverter.OutputIfFreq.bw160_OutputIfFreq_Hz;
                    break;
                case IfOutputFilters.BW80_MHz_3190_MHz:
                    outputIfFreq = HWDownConverter.OutputIfFreq.bw80_OutputIfFreq_Hz;
                    break;
                case IfOutputFilters.BW40_MHz_3429_MHz:
                    outputIfFreq = HWDownConverter.OutputIfFreq.bw40_OutputIfFreq_Hz;
                    break;
                default:
                    // Any filter other than the 160, 80 and 40 MHz ones uses the revision's bw15
                    // output IF.
                    outputIfFreq = HWDownConverter.OutputIfFreq.bw15_OutputIfFreq_Hz;
                    break;
            }
            return outputIfFreq;
        }

        private int LoFilter()
        {
            // Filter code 3 is kept when the LO doubler is enabled, or when the LO is at or above
            // 4.6 GHz.
            int loFilter = 3;

            # region 2LO FILTER selection.

            // Below 600 MHz, below 2.9 GHz and below 4.6 GHz each select a wider pass band.
            if (m_bEnableLoDoubler == false)
            {
                double lo2Freq = LoInputFrequency;
                // set filter value resistor.
                if (lo2Freq < 600e6)
                    loFilter = (int)_2LoFilterE.Pass_0p05_to_0p6G;
                else if (lo2Freq < 2.9e9)
                    loFilter = (int)_2LoFilterE.Pass_0p05_to_6G;
                else if (lo2Freq < 4.6e9)
                    loFilter = (int)_2LoFilterE.Pass_0p05_to_8G;
            }
            #endregion
            return loFilter;
        }

        internal int GetRfInputBand(double freq)
        {
            // With no locked band, the band follows the frequency. The locked band is used as-is.
            int band = 0;
            if (LockBand == -1)
            {
                // The rejection flag is refreshed first because it is passed as _loReverse and
                // changes which band range is searched.
                UpdateConversionMode(ConversionMode);
                band = FrequencyBand(freq, ImageProtectionEnabled, m_rejection, m_noiseFigure);
            }
            else
            {
                band = LockBand;
            }
            return band;
        }

        public static int FrequencyBand(double freq, bool imageProtectionEnabled )
        {
            // Returns the first band whose maximum is at or above the frequency, or the last band
            // for anything higher. This two-argument call resolves to this overload, not to the
            // one with optional parameters, because C# prefers the candidate that needs no default
            // arguments.
            int band = 0;
            for (int i = 0; i < ReceiverBandSettings.Length; ++i)
            {
                band = i;
                if (freq <= ReceiverBandSettings[i].MaxFreq_Hz)
                {
                    break;
                }
            }
            // With image protection, a frequency in the second-to-last band that is also above the
            // last band's minimum moves up to the last band.
            if (imageProtectionEnabled == true && band == (ReceiverBandSettings.Length - 2) && freq > ReceiverBandSettings[band + 1].MinFreq_Hz) 
            {
                ++band;
            }
            return band;
        }

        private static int SearchBand(double freq, int startBand, int bandNumber)
        {
            // Inclusive search over bands startBand..bandNumber. It returns NullBandSetting (4095)
            // when no band contains the frequency.
            int result = NullBandSetting;
            for (int i = startBand; i <= bandNumber; ++i)
            {
                if (freq >= ReceiverBandSettings[i].MinFreq_Hz && freq <= ReceiverBandSettings[i].MaxFreq_Hz)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        public static int FrequencyBand(double freq, bool imageProectionEnable = false, bool _loReverse = false
            ,bool noiseFigure = false)
        {
            int band = NullBandSetting;
               

            // The normal range is required, and a null table throws here, outside the catch below.
            if (BandIndexRangeNormal == null)
            {
                band = 0;
                throw new Exception("band index range of normal error");
            }

            int[,]indexRange = null;

            // Reversed-LO mode searches the GPSA band range and noise figure mode searches the NF
            // range, each falling back to the normal range when its table is null. Ranges are
            // inclusive [first, last] pairs.
            if (_loReverse)
            {
                indexRange = (BandIndexRangeGPSA == null) ? new int[,] { { BandIndexRangeNormal[0], BandIndexRangeNormal[1] } } 
                                                        : new int[,] { { BandIndexRangeGPSA[0], BandIndexRangeGPSA[1] } };
            }
            else if (noiseFigure)
            {
                indexRange = (BandIndexRangeNF == null) ? new int[,] { { BandIndexRangeNormal[0], BandIndexRangeNormal[1] } }
                                                        : new int[,] { { BandIndexRangeNF[0], BandIndexRangeNF[1] } };
            }
            else
            {
                indexRange = new int[,] { { BandIndexRangeNormal[0], BandIndexRangeNormal[1] } };
            }

            try
            {
                // If the reversed-LO range has no match, the normal range is tried. If there is
                // still no match, the thrown exception is caught and band 0 is returned. The catch
                // also hides index errors from the tables.
                band = SearchBand(freq, indexRange[0, 0], indexRange[0, 1]);
                if (NullBandSetting == band)
                {
                    if (_loReverse)
                        band = SearchBand(freq, BandIndexRangeNormal[0], BandIndexRangeNormal[1]);
                    if (NullBandSetting == band)
                    {
                        band = 0;
                        throw new Exception("Should be error band");
                    }
                }
                
            }
            catch
            {

            }

            // The image-protection step up applies only in the normal range. With a range of {0,
            // 8}, band 7 and a frequency above band 8's minimum give band 8.
            if (!noiseFigure && !_loReverse)
            {
                if (imageProectionEnable == true && band == indexRange[0, 1] - 1 && freq > ReceiverBandSettings[band + 1].MinFreq_Hz)
                {
                    ++band;
                }
            }
            return band;
        }

        private int GetFreqPlanIndex(int freqBandIndex)
        {
            // Builds the plan index from the band's mixer flags: second mixer high adds 2 (1 if
            // low), the first mixer adds 2, and the third mixer adds 4 (low) or 6, minus 1 at the
            // end.
            int freqPlanIndex = 0;
            var band = ReceiverBandSettings[freqBandIndex];

            // Low only gives 0 and high only gives 1. First mixer with low gives 2, with high 3.
            if (band.useSecondMixerHigh)
            {
                freqPlanIndex += 2;
            }
            else
            {
                freqPlanIndex += 1;
            }

            if (band.useFirstMixer)
            {
                freqPlanIndex += 2;
            }

            // Third mixer low with low gives 4, with high 5. Third mixer with low gives 6, with
            // high 7. These match the RF_PLAN_* constants.
            if (band.useThirdMixer)
            {
                if (band.useThirdMixerLow)
                {
                    freqPlanIndex += 4;
                }
                else
                {
                    freqPlanIndex += 6;
                }
            }

            // Fix index down by one.
            return (--freqPlanIndex);
        }
        #endregion


        #region Internal/private members
        [StateBackup]
        public int LockBand
        {
            get { return m_LockBand; }
            set
            {
                // The value is clipped to -1..last band index, with the limits set in
                // SyncBoardVersion. A change retunes at once.
                value = mLimitsLockBand.Clip(value);
                if (this.SetIfPropertyChanged(ref m_LockBand, value, PropertyChanged.s_RfCenterFrequency))
                {
                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));
                }
            }
        }

        [StateBackup]
        public bool UseLoNulling
        {
            get { return m_UseLoNulling; }
            set
            {
                // While a calibration is loaded but its LO nulling table is invalid, a request for
                // true is ignored and false is still accepted. With no calibration model, any
                // value is accepted.
                if ((Cal != null) && (!Cal.LoNullingCal.IsValid))
                {
                    // Translate requested true to false.
                    if (value == true) return;
                }
                this.SetIfPropertyChanged(ref m_UseLoNulling, value, PropertyChanged.LoNullingCal);
            }
        }
        [StateBackup]
        public bool UseVcoTuning
        {
            get { return m_UseVcoTuning; }
            set
            {
                if ((Cal != null) && (!Cal.RxVcoTuningCal.IsValid))
                {
                    // Translate requested true to false.
                    if (value == true) return;
                }
                this.SetIfPropertyChanged(ref m_UseVcoTuning, value, PropertyChanged.UseVcoTuning);
            }
        }
        [StateBackup]
        public bool UseRfTrigger
        {
            get { return m_UseRfTrigger; }
            set
            {
                // The same rule: true is refused while the burst calibration the trigger DAC needs
                // is invalid.
                if ((Cal != null) && (!Cal.RfBurstCal.IsValid))
                {
                    // Translate requested true to false.
                    if (value == true) return;
                }
                this.SetIfPropertyChanged(ref m_UseRfTrigger, value, PropertyChanged.s_UseRfTrigger);
            }
        }
        [StateBackup]
        public bool UseRfCorrection
        {
            get { return m_bUseRfCorrection; }
            set
            {
                if ((Cal != null) && (!Cal.RfResponseCal.IsValid))
                {
                    // Translate requested true to false.
                    if (value == true) return;
                }
                // The trigger DAC level includes the RF gain, so changing RF correction also
                // queues a trigger update.
                if (this.SetIfPropertyChanged(ref m_bUseRfCorrection, value, PropertyChanged.a_UpdateCalFilter))
                {
                    // turn off RFInput Trigger Set.
                    SetPropertyChangePending(PropertyChanged.s_RfTrigger);
                }
            }
        }

        [StateBackup]
        public bool UseExtRfCorrection
        {
            get { return m_bUseExtRfCorrection; }
            set
            {
                // Fixture loss correction needs no calibration validity check.
                this.SetIfPropertyChanged(ref m_bUseExtRfCorrection, value, PropertyChanged.a_UpdateCalFilter);
            }
        }

        [StateBackup]
        public bool UseTemperatureCorrection
        {
            get { return m_bUseTempCorrection; }
            set
            {
                if ((Cal != null) && (!Cal.RfResponseCal.IsValid))
                {
                    // Translate requested true to false.
                    if (value == true) return;
                }
                this.SetIfPropertyChanged(ref m_bUseTempCorrection, value, PropertyChanged.a_UpdateCalFilter);
            }
        }

        [StateBackup]
        public bool UseShiftIF
        {
            get { return m_UseShiftIF; }
            set
            {
                // Shifting changes the output IF and the cal shift, so the LO is retuned straight
                // away.
                if (SetIfPropertyChanged(ref m_UseShiftIF, value, PropertyChanged.s_RfCenterFrequency))
                {
                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the fe gain state.
        /// </summary>
        /// <value>The fe gain state.</value>
        /// <exception cref="InvalidPropertyValueException">Thrown if the property value is out of limts.</exception>
        public double FeGainState
        {
            get { return m_FeGainState; }
            set
            {
                // The gain state is looked up in the parent's FE gain table. Column 3, taken as a
                // magnitude, becomes ATT8 and column 2 turns the preamp on or off.
                if (SetIfPropertyChanged(ref this.m_FeGainState, value, PropertyChanged.s_FeGainState))
                {
                    // update input Atten value rev A
                    ReceiverModule rcvMod = ((ReceiverModule)ParentModule);
                    int gainIndex = rcvMod.AutoFEGainStateIndex(m_FeGainState);
                    // ATT8 and AMP12 go through their setters, so the power and input path updates
                    // are marked pending.
                    ATT8 = Math.Abs(rcvMod.FEGainStateTable[gainIndex][3]);
                    int ampState = rcvMod.FEGainStateTable[gainIndex][2];
                    AMP12 = Convert.ToBoolean(ampState);
                }
            }
        }
        public RFIOPath PathIn
        {
            get { return m_PathIn; }
            // The input path is passed to the RF response and trigger calibration lookups, so a
            // change marks the cal filter update.
            set { SetIfPropertyChanged(ref m_PathIn, value, PropertyChanged.a_UpdateCalFilter); }
        }

        #region Unsupported ADE Methods
        /// <summary>
        /// Every member in this region throws from Unsupported. The return statements after it are
        /// never reached.
        /// </summary>
        public bool HighPowerProtectionEnabled
        {
            get
            {
                Unsupported();
                return false;
            }
        }

        public bool BypassEnabled
        {
            get
            {
                Unsupported();
                return false;
            }
            set
            {
                Unsupported();
            }
        }

        public LowbandPaths LowbandPath
        {
            get
            {
                Unsupported();
                return (LowbandPaths)0;
            }
            set
            {
                Unsupported();
            }
        }

        public HighbandPaths HighbandPath
        {
            get
            {
                Unsupported();
                return (HighbandPaths)0;
            }
            set
            {
                Unsupported();
            }
        }

        public double LowbandAttenuation
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public double HighbandAttenuation
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public bool UseSecondConverter
        {
            get
            {
                Unsupported();
                return false;
            }
            set
            {
                Unsupported();
            }
        }

        public bool UseHighSideLO
        {
            get
            {
                Unsupported();
                return false;
            }
            set
            {
                Unsupported();
            }
        }

        public double LoPowerLevel
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public double IFCenterFrequency
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public bool AutoAttenuation
        {
            get
            {
                Unsupported();
                return false;
            }
            set
            {
                Unsupported();
            }
        }

        public double RfPowerLevel
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public double RfAttenuation
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public bool IfOutputFilterBypass
        {
            get
            {
                Unsupported();
                return false;
            }
            set
            {
                Unsupported();
            }
        }

        public double IfAttenuation
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public double ActualRfInputLevel
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        public double SettlingTime
        {
            get
            {
                Unsupported();
                return 0;
            }
            set
            {
                Unsupported();
            }
        }

        /// <summary>
        /// Used by the down-converter interface members this board does not implement.
        /// </summary>
        private void Unsupported()
        {
            throw new Exception("Unsupported method or property");
        }
        #endregion Unsupported ADE Methods

        #region Implementation of IDownconverter
        [StateBackup]
        internal ConversionMode ConversionMode
        {
            get { return mConversionMode; }
            set
            {
                // Conversion mode feeds the rejection flag, which changes band selection, so the
                // LO is retuned.
                if (SetIfPropertyChanged(ref mConversionMode, value, PropertyChanged.s_RfCenterFrequency))
                {
                    mConversionMode = value;
                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));
                }
            }
        }


        /// <summary>
        /// do we digitizer the alias(-IF) or not
        /// </summary>
        public bool Rejection
        {
            // Refreshed by UpdateConversionMode each time automatic band selection runs.
            get { return m_rejection; }
        }

        [StateBackup]
        public bool NoiseFigure
        {
            get { return m_noiseFigure; }
            set
            {
                // Noise figure mode changes the band range, the frequency shift and the
                // temperature handling of the trigger gain, so it retunes and asks for a power
                // update.
                if (this.SetIfPropertyChanged(ref m_noiseFigure, value, PropertyChanged.s_RfCenterFrequency))
                {
                    m_noiseFigure = value;

                    LoInputFrequency = Get2LoFrequencyFromPlan(m_dRfCenterFrequency);
                    FrequencyError = GetChannelFrequencyError(m_RfFreqPlanIndex, m_dRfCenterFrequency, VCOCntrl.Vco1.VCOFrequencyNormalized, VCOCntrl.Vco2.VCOFrequencyNormalized, Math.Abs(IfOutCenterFrequency));

                    ReceiverModule rMod = (ReceiverModule)this.ParentModule;
                    rMod.RequestPowerLevelUpdate();
                }
            }
        }

        #endregion

        #region Shadow Backup members
        /// <summary>
        /// Snapshot of the settings Save copies and Recall restores. The trigger hold times,
        /// attenuators, mixer offset, PAPR, FE gain state and noise figure flag are not part of it.
        /// </summary>
        public class DownConverterSubModuleState
        {
            public double RfCenterFrequency = 0;
            public IfOutputFilters IfOutputFilters;
            public double IFBandwidth = 0;
            public RfInputPaths RfInputPath;
            public bool RfTriggerEnable = false;
            public double RfTriggerPower = 0;
            public int LockBand;
            public bool UseLoNulling = false;
            public bool UseVcoTuning = false;
            public bool UseRfTrigger = false;
            public bool UseRfCorrection = false;
            public bool UseExtRfCorrection = false;
            public bool UseTemperatureCorrection = false;
            public bool UseShiftIF = false;
            public bool StepCalSwitch = false;
            public bool LoNullingSwitch = false;
            public bool StepCalHighFreqEnable;
            public bool EnableVCOCombineTuning;
            public ConversionMode ConversionMode;

        }

        [StateBackup]
        internal bool StepCalSwitch
        {
            get { return m_StepCalSwitch; }
            set
            {
                // s_StepCal marks the StepCal bit and the channel update.
                this.SetIfPropertyChanged(ref m_StepCalSwitch, value, PropertyChanged.s_StepCal);
            }
        }

        [StateBackup]
        internal bool LoNullingSwitch
        {
            get { return m_LoNullingSwitch; }
            set
            {
                SetIfPropertyChanged(ref m_LoNullingSwitch, value, PropertyChanged.LoNullingCal);
            }

        }

        internal bool StepCalHighFreqEnable
        {
            get
            {
                return m_StepCalHighFreqEnable;
            }
            set
            {
                SetIfPropertyChanged(ref m_StepCalHighFreqEnable, value, PropertyChanged.s_StepCal);
            }
        }

        //set combine 
        [StateBackup]
        internal bool EnableVCOCombineTuning
        {
            get
            {
                return m_bCombineTuning;
            }
            set
            {
                // Also marks the LO nulling bits. The mode goes straight to the VCO controller,
                // and when combine tuning is off, VCO1 is set to a fixed 3.4 GHz. The LO plan is
                // not recomputed here, so the new first and third LO values apply from the next
                // retune.
                if (SetIfPropertyChanged(ref m_bCombineTuning, value, PropertyChanged.LoNullingCal))
                {
                    VCOCntrl.CombineMode = value;
                    if (m_bCombineTuning == false)
                    {
                        VCOCntrl.Vco1.VCOFrequency = 3.4e9;
                    }
                }
            }
        }
        /// <summary>
        /// Set by UpdateRegValues when the cal filter update is pending.
        /// </summary>
        internal bool CalFilterNeedApply { get; set; }

        internal double IFGainOffset
        {
            get
            {
                return m_dIfGainOffset;
            }
        }

        internal double RfCenterFrequencyShiftForCal { get; set; }

        /// <summary>
        /// Low bits record which property changed, and the a_ bits choose which UpdateRegValues
        /// steps run. The s_ values combine both for setters. For example, s_RfCenterFrequency
        /// queues the channel, RF frequency, IF bandwidth, IF attenuation, cal filter and trigger
        /// updates.
        /// </summary>
        [Flags]
        private enum PropertyChanged : uint
        {
            None = 0x0000,  //AnyRegSettingsDirty = 0
            RfTrigger = 0x0001,
            RfInputPath = 0x0002,
            IfOutputFilter = 0x0004,
            RfCenterFrequency = 0x0008,
            RfInputLevel = 0x0010,
            LoInputFrequency = 0x0020,
            UseRfTrigger = 0x0040,
            LoNullingCal = 0x0080,
            IFBW = 0x0100,
            MixerLevelOffset = 0x0200,
            StepCal = 0x0400,
            UseVcoTuning = 0x0800,
            IfFrequencies = 0x1000,
            FeGainState = 0x2000,
            PAPR = 0x4000,
            a_UpdateIFBW = 0x80000000,
            a_UpdateIFAtt = 0x40000000,
            a_UpdateChannel = 0x20000000,
            a_UpdateRfFreq = 0x10000000,
            a_UpdatePower = 0x8000000,
            a_UpdateCalFilter = 0x4000000,
            a_UpdateTrigger = 0x2000000,

            // Shell update marks. Sum up other marks.
            s_RfTrigger = RfTrigger | a_UpdateTrigger,
            s_RfInputPath = RfInputPath | a_UpdatePower,
            s_IfOutputFilter = IfOutputFilter | a_UpdateChannel | a_UpdateIFBW | a_UpdateIFAtt | a_UpdateCalFilter,
            /// <summary>
            /// Changes to LockBand, UseShiftIF, ConversionMode, NoiseFigure and
            /// ImageProtectionEnabled reuse this mark, since they all change the frequency plan.
            /// </summary>
            s_RfCenterFrequency = RfCenterFrequency | a_UpdateChannel | a_UpdateRfFreq | a_UpdateIFBW | a_UpdateIFAtt | a_UpdateCalFilter | a_UpdateTrigger,
            s_RfInputLevel = RfInputLevel | a_UpdatePower,
            s_LoInputFrequency = LoInputFrequency | a_UpdateRfFreq,
            s_UseRfTrigger = UseRfTrigger | a_UpdateTrigger,
            s_IFBW = IFBW | a_UpdateIFBW,
            s_MixerLevelOffset = MixerLevelOffset | a_UpdateIFAtt ,
            s_StepCal = StepCal | a_UpdateChannel,
            s_IfFrequencies = IfFrequencies | a_UpdateIFAtt | a_UpdateChannel | a_UpdateCalFilter,
            s_FeGainState = FeGainState | a_UpdateCalFilter | a_UpdateTrigger,
            s_PAPR = PAPR | a_UpdateIFAtt,


            /// <summary>
            /// Every bit, used to force a full update.
            /// </summary>
            All = 0xFFFFFFFF
        };


        /// <summary>
        /// make sure do not add an mark pending in set-property when change to setting
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memberVar">property want to change</param>
        /// <param name="newValue">value want set to property</param>
        /// <param name="bit">mark we want set to pending, may be have been zero</param>
        /// <returns></returns>
        private bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, PropertyChanged bit)
        {
            // Typed wrapper so PropertyChanged values can be passed to the base class's change
            // tracking.
            return base.SetIfPropertyChanged(ref memberVar, newValue, bit);
        }

        /// <summary>
        /// if request a property change,first mark pending and than set-property, in update-register, read this mark making better use of cpu, normally this mark may be is old
        /// </summary>
        /// <param name="bit"></param>
        private void SetPropertyChangePending(PropertyChanged bit)
        {
            // Marks bits without changing any value, for example to force an update after a reset.
            base.SetPropertyChangePending(bit);
        }

        private void ClearPropertyChangePending(PropertyChanged bit)
        {
            base.ClearPropertyChangePending(bit);
        }

        private bool PropertyChangePending(PropertyChanged bit)
        {
            return base.PropertyChangePending(bit);
        }



        /// <summary>
        /// Save the complete state of the sub module, including whether prop
        /// changes are pending.
        /// </summary>
        /// <returns></returns>
        public void Save()
        {
            // The backup object is created on first use and reused afterwards.
            if (BackupState == null)
            {
                BackupState = new DownConverterSubModuleState();
            }
            // Values are read through the getters, so LoInputFrequency-style adjustments are not
            // involved here.
            BackupState.RfCenterFrequency = RfCenterFrequency;
            BackupState.IfOutputFilters = IfOutputFilters;
            BackupState.IFBandwidth = IFBandwidth;
            BackupState.RfInputPath = RfInputPath;
            BackupState.RfTriggerEnable = RfTriggerEnable;
            BackupState.RfTriggerPower = RfTriggerPower;
            BackupState.LockBand = LockBand;
            BackupState.UseLoNulling = UseLoNulling;
            BackupState.UseVcoTuning = UseVcoTuning;
            BackupState.UseRfTrigger = UseRfTrigger;
            BackupState.UseRfCorrection = UseRfCorrection;
            BackupState.UseExtRfCorrection = UseExtRfCorrection;
            BackupState.UseTemperatureCorrection = UseTemperatureCorrection;
            BackupState.UseShiftIF = UseShiftIF;
            BackupState.StepCalSwitch = StepCalSwitch;
            BackupState.LoNullingSwitch = LoNullingSwitch;
            BackupState.StepCalHighFreqEnable = StepCalHighFreqEnable;
            BackupState.EnableVCOCombineTuning = EnableVCOCombineTuning;
            BackupState.ConversionMode = ConversionMode;
        }

        /// <summary>
        /// Recall the saved state of the pmbl.
        /// </summary>
        public void Recall()
        {
            // Without an earlier Save there is nothing to restore.
            if (BackupState == null)
            {
                return;
            }

            // Each value is restored through its setter, so bits are marked and retuning happens
            // again. The same guards apply: Use* flags refuse true while their calibration is
            // invalid, and IfOutputFilters is ignored while the latch is locked.
            RfCenterFrequency = BackupState.RfCenterFrequency;
            IfOutputFilters = BackupState.IfOutputFilters;
            IFBandwidth = BackupState.IFBandwidth;
            RfInputPath = BackupState.RfInputPath;
            RfTriggerEnable = BackupState.RfTriggerEnable;
            RfTriggerPower = BackupState.RfTriggerPower;
            LockBand = BackupState.LockBand;
            UseLoNulling = BackupState.UseLoNulling;
            UseVcoTuning = BackupState.UseVcoTuning;
            UseRfTrigger = BackupState.UseRfTrigger;
            UseRfCorrection = BackupState.UseRfCorrection;
            UseExtRfCorrection = BackupState.UseExtRfCorrection;
            UseTemperatureCorrection = BackupState.UseTemperatureCorrection;
            UseShiftIF = BackupState.UseShiftIF;
            StepCalSwitch = BackupState.StepCalSwitch;
            LoNullingSwitch = BackupState.LoNullingSwitch;
            StepCalHighFreqEnable = BackupState.StepCalHighFreqEnable;
            EnableVCOCombineTuning = BackupState.EnableVCOCombineTuning;
            ConversionMode = BackupState.ConversionMode;
        }
        #endregion Shadow

        /// <summary>
        /// Sync Downconverter members to match HW revision.
        /// I tried to push down all differences in behavior to the hw version classes but
        /// it made for confusing design, so we instead sync the members of the objects to make
        /// the numbers match the hardware version no matter what.
        /// </summary>
        private void SyncBoardVersion()
        {
            // Copies the revision's tables into this instance. ReceiverBandSettings and the
            // BandIndexRange arrays are static, so every instance shares whichever board was
            // synced last.
            IFAttenuatorConfigration = HWDownConverter.IFAtt;
            ReceiverBandSettings = HWDownConverter.ReceiverBandSettings;
            m_DoubleDownConversionPlan = HWDownConverter.DoubleDownConversionPlan;
            BandIndexRangeNormal=HWDownConverter.BandIndexRangeNormal;
            BandIndexRangeNF=HWDownConverter.BandIndexRangeNF;
            BandIndexRangeGPSA=HWDownConverter.BandIndexRangeGPSA;
            // Lock band limits run from -1 (automatic) to the last band index.
            mLimitsLockBand = new PropertyLimits<int>(-1, HWDownConverter.ReceiverBandSettings.Length - 1);
        }

        /// <summary>load the freq-dependent optimal mixer offsets</summary>
        /// <param name="fileName">fileName to load the optimal offsets from</param>
        public void LoadOptimalMixerOffsets(string fileName)
        {
            // The mixer offset update is queued even when the table ends up empty, so the IF
            // attenuation is recomputed in any case.
            SetPropertyChangePending(PropertyChanged.s_MixerLevelOffset);
            // A null or empty file name clears the table, and the optimal offset becomes 0.
            if ((fileName == null) || (fileName == string.Empty))
            {
                // Empty the optimals.
                m_dOptMixerFreq = null;
                m_dOptMixerOffset = null;
                return;
            }
            List<double> lstFreq = new List<double>();
            List<double> lstOffsets = new List<double>();
            try
            {
                // The file is read from disk or from an embedded resource, as the module
                // configuration allows.
                using (Stream stream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, TRxConfiguration))
                {
                    CsvReader reader = new CsvReader(stream, 1000);

                    CultureInfo enUSCulture = new CultureInfo("en");

                    // read header
                    reader.Read();
                    // The first row is a header and is skipped.
                    string[] dataFields = reader.GetPopulatedFields();

                    // read data table
                    while (reader.Read() != 0)
                    {
                        // Column 0 holds the frequency and column 1 the offset, both parsed with
                        // English number formatting. Rows must be in ascending frequency for the
                        // lookup to work.
                        dataFields = reader.GetPopulatedFields();
                        lstFreq.Add(double.Parse(dataFields[0], enUSCulture));
                        lstOffsets.Add(double.Parse(dataFields[1], enUSCulture));
                    }
                }
                // The arrays are replaced only after the whole file parses.
                m_dOptMixerFreq = lstFreq.ToArray();
                m_dOptMixerOffset = lstOffsets.ToArray();
            }
            catch
            {
                // Any failure, such as a missing file, a bad number or a short row, leaves no
                // table at all rather than part of one.
                m_dOptMixerFreq = null;
                m_dOptMixerOffset = null;
            }
        }
        #region Board Attributes
        /// <summary>
        /// Plan indexes as produced by GetFreqPlanIndex and used in the plan switch statements.
        /// </summary>
        internal const int RF_PLAN_2MIX_LOW = 0;
        internal const int RF_PLAN_2MIX_LOW_3MIX = 6;
        internal const int RF_PLAN_1MIX_2MIX_LOW = 2;
        internal const int RF_PLAN_2MIX_HIGH = 1;
        internal const int RF_PLAN_2MIX_HIGH_3MIX = 7;
        internal const int RF_PLAN_1MIX_2MIX_HIGH = 3;
        internal const int RF_PLAN_2MIX_LOW_3MIX_LOW = 4;
        internal const int RF_PLAN_2MIX_HIGH_3MIX_LOW = 5;
        /// <summary>Double down conversion plan settings.</summary>
        private DoubleDownConversionSettings[] m_DoubleDownConversionPlan = null;

        #endregion

        #region Hardware independence
        /// <summary>Class object that encapsulates specific hardware related variables.</summary>
        internal HwDownConverterBase HWDownConverter = null;
        #endregion

        #region Internal Members

        private PropertyLimits<double> m_Limits_RfCenterFrequency_Hz;
        private PropertyLimits<double> m_Limits_MixerLevelOffset_dB;
        private PropertyLimits<double> m_Limits_LoInputFrequency_Hz;
        private PropertyLimits<int> mLimitsLockBand;
        private const double MHZ = 1e6;
        private const double LoNullingEndFrequency = 200e6;
        public const double MIN_RF_CORRECTION_FREQ = 10e6;

        private IfFrequencies mIfFrequencies;
        private IfOutputFilters m_eIfOutputFilter;
        private double m_IFBandwidth;
        private double m_dRfCenterFrequency;
        private double m_dMixerInputLevel;
        private double m_dMixerLevelOffset;
        private double m_PeakToAvgPowerRatio;
        private double m_dIfGainOffset;
        private double m_dLoInputFrequency;
        private int m_RfInputAtt;
        private int m_PreIFAtt;
        private double m_FinalIFAtt;
        private double m_2LOAtt;
        private double m_RfTriggerPower;
        private double m_RfTriggerTimePosHold;
        private double m_RfTriggerTimeNegHold;
        private RfInputPaths m_RfInputPath;
        private bool m_RfTriggerEnable;
        private bool m_StepCalSwitch;
        private bool m_StepCalHighFreqEnable;
        private bool m_LoNullingSwitch;
        private bool m_UseLoNulling;
        private bool m_UseRfTrigger;
        private bool m_UseVcoTuning;
        private bool m_bUseRfCorrection;
        private bool m_bUseExtRfCorrection;
        private double m_FeGainState;
        private RFIOPath m_PathIn;
        private bool m_bUseTempCorrection;
        private bool m_UseShiftIF;
        /// <summary>
        /// Set by the LoInputFrequency setter when a negative LO is requested, and read when the
        /// signed 2LO is rebuilt.
        /// </summary>
        private bool m_2LOReverse;
        private bool m_noiseFigure;
        private double[] m_dOptMixerFreq;
        private double[] m_dOptMixerOffset;
        private int m_boardRevision;
        private bool m_needShiftIF;
        private double m_DebugDownconverterTemp;
        private bool m_ImageProtectionEnabled;
        private bool m_bEnableLoDoubler;
        /// <summary>
        /// Band index into ReceiverBandSettings, recomputed on each retune and channel update.
        /// </summary>
        private int m_RfFreqBandIndex;
        /// <summary>
        /// Plan index (0–7) into m_DoubleDownConversionPlan, derived from the band's mixer flags.
        /// </summary>
        private int m_RfFreqPlanIndex;
        private int m_IfAttenIndex;
        private ConversionMode mConversionMode;
        private bool m_rejection;
        private DownConverterSubModuleState BackupState;

        /// <summary>
        /// -1 means the band is chosen automatically from the frequency.
        /// </summary>
        private int m_LockBand = -1;
        private bool m_bCombineTuning = true;
        private bool outdatedCalWarningLogged = false;
        /// <summary>
        /// Marker returned by SearchBand when no band matches.
        /// </summary>
        const int NullBandSetting = 4095;
        #endregion

        // Board Constants (did not change so shared to save DGB mem)
        /// <summary>ReceiverBandSettings(class internal used)</summary>
        internal static ReceiverBandSettings[] ReceiverBandSettings;

        /// <summary>BandIndexRange(class internal used)</summary>
        internal static int [] BandIndexRangeNormal;
        /// <summary>
        /// Two-element [first, last] inclusive band index ranges for noise figure and GPSA
        /// operation. A null table falls back to the normal range.
        /// </summary>
        internal static int[] BandIndexRangeNF;
        internal static int[] BandIndexRangeGPSA;
        // Need to enable the lo filter for low power mode per AR 566.
        private int[] _2LoFilterRegValue = new int[] { 0x8, 0x2, 0xD, 0x7 };
    }

}
