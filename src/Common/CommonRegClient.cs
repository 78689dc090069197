/*
 * Acts as a per-sub-module register view that keeps no register arrays of its own; groups, the
 * common and carrier arrays and the definitions are read from and written to a shared
 * CommonRegServer. Its plug-in arrays sit in the server slot chosen by the plug-in number, so
 * clients with different numbers keep separate plug-in registers, while all clients share the
 * single carrier array. Bulk apply, refresh and buffer creation throw here. Reading plug-in
 * registers from hardware is done by the server under the client's lock object.
 */
using System;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Driver.Register;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class CommonRegClient : CommonReg
    {
        #region Member Variables

        protected CommonRegServer mParentReg;
        /// <summary>
        /// Index into the server's plug-in slots. It must be less than the plug-in count the server
        /// was built with, or every plug-in array access throws IndexOutOfRangeException.
        /// </summary>
        private int mPluginNum;
        /// <summary>
        /// Passed to the server on each hardware update; null means the update runs without a lock.
        /// </summary>
        private object mLockObject;
        #endregion
        #region Construct/Destruct/Initialize Functions
        protected CommonRegClient(string subModuleName, ICoreModule parentModule, CommonRegServer parentReg, int pluginNum, object lockObject)
            : base(subModuleName, parentModule)
        {
            mParentReg = parentReg;

            mPluginNum = pluginNum;

            mLockObject = lockObject;

            // Nothing in this class sets the flag to true; FinishConstruction belongs to the
            // derived class.
            IsFinishedConstruction = false;
        }

        /// <summary>
        /// Indicates whether construction of the registers has finished; false after the constructor.
        /// </summary>
        public bool IsFinishedConstruction { get; set; }

        public abstract void FinishConstruction();
        #endregion
        #region CommonReg implementation

        /// <summary>
        /// This member and the following apply, refresh and buffer members all throw
        /// Exception("Unsupported method"), so those operations have to be run on the server.
        /// </summary>
        public override void ApplyAllCommonReg(IRegDriver driver, bool bForceApply)
        {
            throw new Exception("Unsupported method");
        }
        public override void ApplyAllRegs(IRegDriver driver, bool bForceApply)
        {
            throw new Exception("Unsupported method");
        }
        public override void ApplyCommonReg(IRegDriver driver, bool bForceApply)
        {
            throw new Exception("Unsupported method");
        }

        public override void ApplyCommonCarrierRegs(IRegDriver driver, bool bForceApply)
        {
            throw new Exception("Unsupported method");
        }

        public override void ApplyJtagRegs()
        {
            throw new Exception("Unsupported method");
        }
        protected override void CreateBuffers()
        {
            throw new Exception("Unsupported method");
        }
        protected override void RefreshCommonReg()
        {
            throw new Exception("Unsupported method");
        }

        public override void RefreshCommonCarrierRegs()
        {
            throw new Exception("Unsupported method");
        }

        public override void RefreshAllRegs()
        {
            throw new Exception("Unsupported method");
        }

        public override void RefreshAllRegs(bool includePlugIn)
        {
            throw new Exception("Unsupported method");
        }

        /// <summary>
        /// Groups live in the server, so every client and the server see one shared set of group
        /// names.
        /// </summary>
        public override void AddGroup(string groupName, IRegister[] group)
        {
            mParentReg.AddGroup(groupName, group);
        }
        public override void RemoveGroup(string groupName)
        {
            mParentReg.RemoveGroup(groupName);
        }
        public override IRegister[] GetGroup(string groupName)
        {
            return mParentReg.GetGroup(groupName);
        }

        /// <summary>
        /// Casts the plug-in register at that index; an element that is not a Reg32 throws
        /// InvalidCastException.
        /// </summary>
        internal Reg32 GetRegForPlugIn(int reg)
        {
            return (Reg32)RegArrayPlugIn[reg];
        }

        internal Reg32 GetRegForCarrier(int reg)
        {
            return (Reg32)RegArrayCarrier[reg];
        }

        internal Reg64 GetRegForPlugIn64(int reg)
        {
            return (Reg64)(this.RegArrayPlugIn64[reg]);
        }

        public override Buffer32[] BuffersCommon
        {
            get { return mParentReg.BuffersCommon; }
        }
        public override IRegister[] RegArrayCommon
        {
            get { return mParentReg.RegArrayCommon; }
        }
        public override IRegister[] RegArrayCommonCarrier
        {
            get { return mParentReg.RegArrayCommonCarrier; }
        }
        public override IRegister[] RegArrayJtag
        {
            get { return mParentReg.RegArrayJtag; }
        }    
        /// <summary>
        /// Carrier register array, shared through the parent register server.
        /// </summary>
        public override IRegister[] RegArrayCarrier
        {
            get { return mParentReg.RegArrayCarrier_x; }
            // Registers the array as a group under the module name before storing it. All clients
            // write the same server slot, so the last assignment wins.
            set { AddGroup(mModuleName, value); mParentReg.RegArrayCarrier_x = value; }
        }
        public override IRegister[] RegArrayPlugIn
        {
            get { return mParentReg.RegArrayPlugIn_x[mPluginNum]; }
            // Stores into this client's own plug-in slot, after adding the array as a group under
            // the module name.
            protected set { AddGroup(mModuleName, value); mParentReg.RegArrayPlugIn_x[mPluginNum] = value; }
        }
        public override IRegister[] RegArrayPlugIn64
        {
            get { return mParentReg.RegArrayPlugIn64_x[mPluginNum]; }
            // The 64-bit array is grouped under the module name with "64" appended, which keeps it
            // apart from the 32-bit group.
            protected set { AddGroup(mModuleName + "64", value); mParentReg.RegArrayPlugIn64_x[mPluginNum] = value; }
        }
        public CommonRegDefs commonRegDefs
        {
            get { return mParentReg.commonRegDefs; }
        }
        #endregion
        public override void UpdatePlugInRegistersFromHw()
        {
            mParentReg.UpdatePlugInRegistersFromHw_x(mLockObject);
        }
    }
}
