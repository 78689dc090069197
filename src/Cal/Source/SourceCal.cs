/*
 * Builds the source side's calibration collection from ten cal models in a fixed order and exposes
 * each one through a typed accessor that reads a fixed position. When a register driver is
 * present, the constructor loads cal data from hardware and then warns about models that have
 * neither factory nor user files. GetAlignmentInfo maps a cal ID to its model, its Align delegate
 * and the options read for the requested setup. RunAlignmentOperation hands a single alignment
 * step to the transceiver module.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments.Core.Module;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.MimeVia.ModuleDriver.Interfaces;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Flash;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    public class SourceCal : CalModelCollection<CalIDs_Source>
    {
        #region Ctor

        internal SourceCal(AbstractCoreModule pmb, TRxConfig trxConfig)
            : base(pmb, trxConfig, FlashBlocks.None, FlashBlocks.CoreCardCal | FlashBlocks.FrontEndCardCal, FlashBlocks.All, FlashBlocks.None)          
        {
            
            // The order of these calls sets each model's position, and the typed accessors below
            // read fixed positions, so reordering or inserting a model here changes what those
            // accessors return.
            AddCalModel(new ABusCal());
            AddCalModel(new TxVcoTuningCal());
            AddCalModel(new CModeVoltageCal());
            AddCalModel(new IqMapCal());
            AddCalModel(new RfResponseCal());
            AddCalModel(new RfGainCal());
            AddCalModel(new IfResponseCal());
            AddCalModel(new SourceOffsetCal());
            AddCalModel(new AttLoopbackCal());
            AddCalModel(new SourceExternalLoopbackCal());

            // With a null module or no register driver, the hardware load and the missing-data
            // warning are skipped, and WithoutGenerateTable keeps its default of false.
            if (pmb != null && pmb.RegDriver != null)
            {
				// The direct cast throws InvalidCastException if pmb is not a SourceModule.
				WithoutGenerateTable = ((SourceModule)pmb).WithoutGenerateTable;
                
                // Go get the cal info from the hardware (after initializing all the default information)
                this.PowerUpInitCalModels();

                // Check if user cal is incomplete or missing
                string calNames;
                // calNames is a semicolon-terminated list, for example "A;B;" when two models lack
                // data, so the warning names every affected model.
                if (IsUserCalMissingAnyData(out calNames))
                {
                    pmb.ErrorLog.AddWarning(string.Format("{0} is missing calibration contents for {1}. " +
                        "Using  default.", pmb.ModuleName, calNames));
                }
            }

            // Runs on both paths, after PowerUpInitCalModels when hardware was read.
            this.InitializeCalModels();

        }

        /// <summary>
        /// Reports true when at least one checked model has neither factory nor user cal files, and
        /// returns their names through missingCalNames.
        /// </summary>
        private bool IsUserCalMissingAnyData(out string missingCalNames)
        {
            // Scan the collection of cal models for any 'missing' data items
            //
            // Error indication is handled by the caller
            //
            bool bMissingData = false;
            StringBuilder sb = new StringBuilder();

            foreach (BaseCal calModel in this.mCalModelCollection)
            {
                // Models with ID 0, 8 or 9 are never reported as missing.
                if (calModel.ID == 0 || calModel.ID == 8 || calModel.ID == 9) continue;

                // A model counts as present if either the factory or the user file exists. Both
                // presence tables are indexed by ID, so each ID must be within their range.
                if (!this.mCalFilesPresent_Factory[calModel.ID] && !this.mCalFilesPresent_User[calModel.ID])
                {
                    bMissingData = true;
                    sb.Append(calModel.Name);
                    sb.Append(";");
                }
            }

            // tack on the meaningful message portion
            missingCalNames = sb.ToString();
            return bMissingData;
        }

        #endregion

        #region Alignment

        /// <summary>
        /// The as-cast yields null if the module is not a SourceModule, and the member access that
        /// follows would then throw NullReferenceException.
        /// </summary>
        internal CalTestStatusEnum RunAlignmentOperation(AlignMgr exec, BaseCal calObject, int operationNumber)
        {
            return ((this.mModuleBase as SourceModule).TransceiverModule.RunCalibrationAlignment(exec, calObject, operationNumber));
        }

        #endregion

        #region Objects To Calibrate
        /// <summary>
        /// Each accessor returns the model at its construction position, or null if the entry there
        /// is not of the expected type.
        /// </summary>
        internal ABusCal ABusCal
        {
            get
            {
                return this[0] as ABusCal;
            }
        }
        internal CModeVoltageCal CModeVoltageCal
        {
            get
            {
                return this[2] as CModeVoltageCal;
            }
        }
        internal IfResponseCal IfResponseCal
        {
            get
            {
                return this[6] as IfResponseCal;
            }
        }
        internal IqMapCal IqMapCal
        {
            get
            {
                return this[3] as IqMapCal;
            }
        }
        internal RfGainCal RfGainCal
        {
            get
            {
                return this[5] as RfGainCal;
            }
        }
        internal RfResponseCal RfResponseCal
        {
            get
            {
                return this[4] as RfResponseCal;
            }
        }
        internal TxVcoTuningCal TxVcoTuningCal
        {
            get
            {
                return this[1] as TxVcoTuningCal;
            }
        }
        internal SourceOffsetCal SourceOffsetCal
        {
            get
            {
                return this[7] as SourceOffsetCal;
            }
        }
        internal AttLoopbackCal AttLoopbackCal
        {
            get
            {
                return this[8] as AttLoopbackCal;
            }
        }
        internal SourceExternalLoopbackCal SourceExternalLoopbackCal
        {
            get
            {
                return this[9] as SourceExternalLoopbackCal;
            }
        }

        #endregion

        private bool IsConnected(int setup)
        {
            

            return false;
        }

        /// <summary>
        /// Set once in the constructor, from the SourceModule, only when a register driver exists.
        /// </summary>
        public bool WithoutGenerateTable { get; set; }

        /// <summary>
        /// Returns false for any ID not handled here, including the ABus model's ID. On success it
        /// fills all three outputs.
        /// </summary>
        protected override bool GetAlignmentInfo(int calId, int setup, out BaseCal baseCal, out AlignMgr.AlignmentMethodDelegate alignmentMethod, out AlignmentOptionsBase options)
        {

            // Outputs are cleared first so that a false return leaves them all null.
            baseCal = null;
            alignmentMethod = null;
            options = null;

            Type optionsType = null;

            // The first matching ID wins, and each test reads its model through the position-based
            // accessor.
            if (TxVcoTuningCal.ID == calId)
            {
                baseCal = TxVcoTuningCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.TxVcoTuningCal.Align);
                optionsType = typeof(TxVcoTuningCal.TxVcoTuningAlignmentOptions);

            }
            else if (CModeVoltageCal.ID == calId)
            {
                baseCal = CModeVoltageCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.CModeVoltageCal.Align);
                optionsType = typeof(CModeVoltageCal.CModeVoltageAlignmentOptions);

            }
            else if (IqMapCal.ID == calId)
            {
                baseCal = IqMapCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.IqMapCal.Align);
                optionsType = typeof(IqMapCal.IqMapAlignmentOptions);

            }
            else if (IfResponseCal.ID == calId)
            {
                baseCal = IfResponseCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.IfResponseCal.Align);
                optionsType = typeof(IfResponseCal.IfResponseAlignmentOptions);

            }
            else if (SourceOffsetCal.ID == calId)
            {
                baseCal = SourceOffsetCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.SourceOffsetCal.Align);
                optionsType = typeof(SourceOffsetCal.SourceOffsetAlignmentOptions);

            }
            else if (AttLoopbackCal.ID == calId)
            {
                baseCal = AttLoopbackCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.AttLoopbackCal.Align);
                optionsType = typeof(AttLoopbackCal.AttLoopbackAlignmentOptions);

            }
            else if (RfGainCal.ID == calId)
            {
                baseCal = RfGainCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.RfGainCal.Align);
                optionsType = typeof(RfGainCal.RfGainAlignmentOptions);
            }
            else if (SourceExternalLoopbackCal.ID == calId)
            {
                baseCal = SourceExternalLoopbackCal;
                alignmentMethod = new AlignMgr.AlignmentMethodDelegate(this.SourceExternalLoopbackCal.Align);
                optionsType = typeof(SourceExternalLoopbackCal.SourceExternalLoopbackAlignmentOption);
            }
            else
            {
                return false;
            }

            // Setup 0 reads the normal alignment options and -1 reads the verify options. Any
            // other value, for example 3, still returns true but leaves options null.
            if (setup == 0)
            {
                options = TRxModuleUtility.ReadAlignmentOptions(optionsType, TRxConfiguration);
            }
            else if (setup == -1)
            {
                options = TRxModuleUtility.ReadAlignmentVerifyOptions(optionsType, TRxConfiguration);
            }

            // True means baseCal and alignmentMethod are set. Callers must still allow for a null
            // options value.
            return true;
        }


    }
}
