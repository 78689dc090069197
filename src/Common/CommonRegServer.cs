/*
 * Holds the register arrays shared by a parent module and its CommonRegClient objects: a single
 * carrier array, plus jagged arrays with one 32-bit and one 64-bit plug-in slot per plug-in. The
 * server's own RegArrayPlugIn and RegArrayPlugIn64 map to slot 0. Hardware reads of the plug-in
 * registers can be serialized through a lock object supplied by the caller.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class CommonRegServer : CommonCarrierReg
    {
        #region Construct Function
        protected CommonRegServer(string moduleName, ICoreModule module, int plugInCount)
            : base(moduleName, module)
        {
            // Every slot starts null until a setter fills it; with a plugInCount of 0, even slot 0
            // is inaccessible.
            mRegArrayPlugIn = new IRegister[plugInCount][];
            mRegArrayPlugIn64 = new IRegister[plugInCount][];
        }
        #endregion
        
        public bool IsFinishedConstruction { get; set; }

        public abstract void FinishConstruction();
       
        #region Multi-threading operations
        /// <summary>
        /// Updates the plugin registers from hardware, holding the given lock object while doing so when one is supplied.
        /// </summary>
        public void UpdatePlugInRegistersFromHw_x(object lockObject)
        {
            // Clients that pass the same lock object cannot run their updates at the same time.
            if (lockObject != null)
            {
                lock (lockObject)
                {
                    this.UpdatePlugInRegistersFromHw();
                }
            }
            else
            {
                this.UpdatePlugInRegistersFromHw();
            }
        }
        #endregion

        #region Shadow RegArray business
        public CommonRegDefs commonRegDefs { get; set; }

        public virtual IRegister[] RegArrayCarrier_x
        {
            get { return mRegArrayCarrier; }
            set { mRegArrayCarrier = value; }
        }

        private IRegister[][] mRegArrayPlugIn;
        public virtual IRegister[][] RegArrayPlugIn_x
        {
            get { return mRegArrayPlugIn; }
        }
        public override IRegister[] RegArrayPlugIn
        {
            get
            {
                // Slot 0 belongs to the server itself; a client created with plug-in number 0
                // shares it.
                return RegArrayPlugIn_x[0];
            }
            protected set
            {
                AddGroup("Plugin", value);
                // The dirty bit is looked up for the "Plugin" group right after that group is
                // added.
                RegArrayPlugInDirtyBit = GetGroupDirtyBit("Plugin");

                RegArrayPlugIn_x[0] = value;
            }
        }

        private IRegister[][] mRegArrayPlugIn64;
        public virtual IRegister[][] RegArrayPlugIn64_x
        {
            get { return mRegArrayPlugIn64; }
        }
        public override IRegister[] RegArrayPlugIn64
        {
            get
            {
                return RegArrayPlugIn64_x[0];
            }
            protected set
            {
                AddGroup("Plugin64", value);
                RegArrayPlugIn64DirtyBit = GetGroupDirtyBit("Plugin64");

                RegArrayPlugIn64_x[0] = value;
            }
        }
        #endregion
        
    }
    
}
