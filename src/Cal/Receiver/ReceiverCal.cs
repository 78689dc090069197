/*
 * Holds the receiver calibration models. The constructor registers each model; when a module with
 * a register driver is present, it also runs power-up initialization and logs a warning naming any
 * calibration that has neither factory nor user data. Typed properties fetch each model from the
 * collection by its ID. GetAlignmentInfo maps a calibration ID to its model, its Align method and
 * its options type, then reads either alignment or verification options from the TRx
 * configuration. RunAlignmentOperation hands an operation to the transceiver module.
 */
using System;
using System.Text;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.PersistenceManager;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Module.ErrorLogging;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Settings;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using System.Security.Cryptography;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// RxCal class holds all of the CalModel objects in the rx section. modules or sections can have multiple instances of calmodels but all calmodels objects on a
    /// module or section must all inherit from the corresponding parent object.
    /// </summary>
    /// 
    public class ReceiverCal : CalModelCollection<CalIDs_Receiver>
    {
        internal ReceiverCal(AbstractCoreModule pmb, TRxConfig trxConfig, FlashBlocks FactoryCal_StartBlock, FlashBlocks FactoryCal_NumBlocks)
            : base(pmb, trxConfig, FactoryCal_StartBlock, FactoryCal_NumBlocks, (FlashBlocks)(-1), (FlashBlocks)0)
        {
            //the abus calibration is not specific to rx but was created to reside under this header. RxA-Bus naming was used to prevent collisions. 
            ABusCal abusCal = new ABusCal();
            abusCal.Name = "RxA-Bus";
            AddCalModel(abusCal);
            // All models are registered before the power-up steps below, which walk the collection
            // through IsUserCalMissingAnyData.
            AddCalModel(new RxVcoTuningCal());
            AddCalModel(new VcoPowerLevelCal());
            AddCalModel(new LoNullingCal());
            AddCalModel(new StepCal());
            AddCalModel(new IfAttenCal());
            AddCalModel(new RfResponseAlignment());
            AddCalModel(new RfResponseCal());
            AddCalModel(new RfResponseDynamic());
            AddCalModel(new RfResponseFastDynamic());
            AddCalModel(new IfSlopeCal());
            AddCalModel(new RfBurstCal());
            AddCalModel(new RfDanlCal());
            AddCalModel(new ConversionGain());
            // Power-up initialization and the missing-data check run only with a module that has a
            // register driver; without one, only InitializeCalModels runs.
            if (pmb != null && pmb.RegDriver != null)
            {
                PowerUpInitCalModels();
                string missingCalNames;
                if (IsUserCalMissingAnyData(out missingCalNames))
                {
                    // Missing data produces only a warning, and construction continues.
                    pmb.ErrorLog.AddWarning(string.Format("{0} is missing calibration contents for {1}. Using default.", pmb.ModuleName, missingCalNames));
                }
            }

            // InitializeCalModels runs on both paths, with or without a register driver.
            InitializeCalModels();
        }

        /// <summary>
        /// Check the contents of the current loaded Calibration collection (from Flash or xml) 
        /// and warns if user cal data is missing from the actual calibration.
        /// NOTE: This ignores calibrations whose data may be intentionally absent, like A-Bus, VCO power level,
        /// LO Nulling or DANL.
        /// </summary>
        /// <param name="missingCalNames">Names of the missing calibrations</param>
        /// <returns> true if there are any missing user calibrations</returns>
        bool IsUserCalMissingAnyData(out string missingCalNames)
        {
            // Calibrations whose data may be absent are skipped. Any other model with neither a
            // factory nor a user file present is listed.
            bool hit = false;
            StringBuilder sb = new StringBuilder();

            foreach (BaseCal cal in mCalModelCollection)
            {
                switch ((CalIDs_Receiver)cal.ID)
                {
                    case CalIDs_Receiver.ABusCal:
                    case CalIDs_Receiver.VcoPowerLevelCal:
                    case CalIDs_Receiver.LoNulling:
                    case CalIDs_Receiver.RfDanlCalcIndex:
                        continue;
                    default:
                        if (!mCalFilesPresent_Factory[cal.ID] && !mCalFilesPresent_User[cal.ID])
                        {
                            hit = true;
                            sb.Append(cal.Name);
                            sb.Append(';');
                        }
                        break;
                }
            }

            // Names are joined with a trailing semicolon, so two missing models give "A;B;". The
            // string is empty and the result false when none are missing.
            missingCalNames = sb.ToString();
            return hit;
        }

        internal CalTestStatusEnum RunAlignmentOperation(AlignMgr exec, BaseCal calObject, int operationNumber)
        {
            // Casts the module base to ReceiverModule and lets its transceiver run the operation;
            // any other module type throws InvalidCastException.
            return ((ReceiverModule)mModuleBase).TransceiverModule.RunCalibrationAlignment(exec, calObject, operationNumber);
        }


        /// <summary>
        /// Each property looks up the collection by calibration ID and casts with as, so a slot
        /// holding another type yields null.
        /// </summary>
        internal RxVcoTuningCal RxVcoTuningCal { get { return this[(int)CalIDs_Receiver.RxVcoTuningCal] as RxVcoTuningCal; } }
        internal VcoPowerLevelCal VcoPowerLevelCal { get { return this[(int)CalIDs_Receiver.VcoPowerLevelCal] as VcoPowerLevelCal; } }
        internal RfResponseCal RfResponseCal { get { return this[(int)CalIDs_Receiver.RfResponse] as RfResponseCal; } }
        internal LoNullingCal LoNullingCal { get { return this[(int)CalIDs_Receiver.LoNulling] as LoNullingCal; } }
        internal StepCal StepCal { get { return this[(int)CalIDs_Receiver.StepCal] as StepCal; } }
        internal IfAttenCal IfAttenCal { get { return this[(int)CalIDs_Receiver.AttenCal] as IfAttenCal; } }
        internal IfSlopeCal IfSlopeCal { get { return this[(int)CalIDs_Receiver.IfSlopeCal] as IfSlopeCal; } }
        internal RfBurstCal RfBurstCal
        {
            get { return this[(int)CalIDs_Receiver.RfBurstCal] as RfBurstCal; }
        }
        internal RfResponseAlignment RfResponseAlignment
        { get { return this[(int)CalIDs_Receiver.RfResponseAlignment] as RfResponseAlignment; } }
        internal RfResponseDynamic RfResponseDynamic
        { get { return this[(int)CalIDs_Receiver.RfResponseDyn] as RfResponseDynamic; } }
        internal RfResponseFastDynamic RfResponseFastDynamic
        { get { return this[(int)CalIDs_Receiver.RfResponseFastDyn] as RfResponseFastDynamic; } }
        internal ConversionGain ConversionGain
        {
            get { return this[(int)CalIDs_Receiver.ConversionGain] as ConversionGain; }
        }

        internal RfDanlCal RfDanlCal
        {
            get { return this[(int)CalIDs_Receiver.RfDanlCalcIndex] as RfDanlCal; }
        }

        bool IsConnected(int setup)
        {
            return false;
        }

        /// <summary>
        /// For the given CalId, this method will extract the BaseCal, AlignmentMethodDelegate, and the AlignmentOptions for the given calibration.
        /// This method will also set the AlignmentOptions type for the given calibration at the time of call.
        /// </summary>
        /// <param name="calId">Calibration ID</param>
        /// <param name="setup">0 for alignment options, -1 for verification options</param>
        /// <param name="baseCal">BaseCal corresponding to the calId</param>
        /// <param name="alignmentMethod">AlignmentMethodDelegate corresponding to the calId</param>
        /// <param name="options">AlignmentOptions corresponding to the calId</param>
        protected override Boolean GetAlignmentInfo(Int32 calId, Int32 setup, out BaseCal baseCal,
            out AlignMgr.AlignmentMethodDelegate alignmentMethod, out AlignmentOptionsBase options)
        {
            baseCal = null;
            alignmentMethod = null;
            options = null;
            Type optionType;
            // IDs are tested in this fixed order. RfBurstCal, RfDanlCal and the A-Bus model have
            // no branch, so they fall through to false with all outputs null.
            if (RxVcoTuningCal.ID == calId)
            {
                baseCal = RxVcoTuningCal;
                alignmentMethod = this.RxVcoTuningCal.Align;
                optionType = typeof(RxVcoTuningCal.RxVcoTuningAlignmentOptions);
            }
            else if (VcoPowerLevelCal.ID == calId)
            {
                baseCal = VcoPowerLevelCal;
                alignmentMethod = VcoPowerLevelCal.Align;
                optionType = typeof(VcoPowerLevelCal.VcoPowerLevelAlignmentOptions);
            }
            else if (LoNullingCal.ID == calId)
            {
                baseCal = LoNullingCal;
                alignmentMethod = LoNullingCal.Align;
                optionType = typeof(LoNullingCal.LoNullingAlignmentOptions);
            }
            else if (StepCal.ID == calId)
            {
                baseCal = StepCal;
                alignmentMethod = StepCal.Align;
                optionType = typeof(StepCal.StepCalAlignmentOptions);
            }
            else if (IfAttenCal.ID == calId)
            {
                baseCal = IfAttenCal;
                alignmentMethod = IfAttenCal.Align;
                optionType = typeof(IfAttenCal.IfAttenuatorAlignmentOptions);
            }
            else if (RfResponseAlignment.ID == calId)
            {
                baseCal = RfResponseAlignment;
                alignmentMethod = RfResponseAlignment.Align;
                optionType = typeof(RfResponseAlignment.RfResponseAlignmentOptions);
            }
            else if (RfResponseDynamic.ID == calId)
            {
                baseCal = RfResponseDynamic;
                alignmentMethod = RfResponseDynamic.Align;
                optionType = typeof(RfResponseDynamic.RfResponseFullAlignmentOptions);
            }
            else if (RfResponseFastDynamic.ID == calId)
            {
                baseCal = RfResponseFastDynamic;
                alignmentMethod = RfResponseFastDynamic.Align;
                optionType = typeof(RfResponseFastDynamic.RfResponseFastAlignmentOptions);
            }
            else if (ConversionGain.ID == calId)
            {
                baseCal = ConversionGain;
                alignmentMethod = ConversionGain.Align;
                optionType = typeof(ConversionGain.ConversionGainAlignmentOptions);
            }
            else if (IfSlopeCal.ID == calId)
            {
                baseCal = IfSlopeCal;
                alignmentMethod = IfSlopeCal.Align;
                optionType = typeof(IfSlopeCal.IfSlopeAlignmentOptions);
            }
            else if (RfResponseCal.ID == calId)
            {
                baseCal = RfResponseCal;
                alignmentMethod = RfResponseCal.Align;
                optionType = typeof(RfResponseCal.RfResponseCalAlignmentOptions);
            }
            else
            {
                return false;
            }

            // Options are read as an instance of optionType. Setup 0 reads alignment options and
            // -1 reads verification options; any other setup still returns true but leaves options
            // null.
            if (setup == 0)
                options = TRxModuleUtility.ReadAlignmentOptions(optionType, TRxConfiguration);
            else if (setup == -1)
                options = TRxModuleUtility.ReadAlignmentVerifyOptions(optionType, TRxConfiguration);


            return true;
        }
    }
}
