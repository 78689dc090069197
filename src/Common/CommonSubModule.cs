/*
 * Represents one board of a parent module. It keeps the board name, type and lock object, and
 * forwards bus access, drivers, events, file system, recording and settings lookups to the parent
 * CommonModule. A board comes into being through CreateBoard, whose overridable form returns null
 * unless a derived class builds one. Hardware revision values are read from the board info and
 * split into ID and revision bits. A single dirty flag backs the carrier, plug-in and any-settings
 * dirty properties.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.ABus.Memory;
using Agilent.ModularInstruments.Core.Properties;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Flash.File;
using Agilent.ModularInstruments.Core.Recording;
using Agilent.ModularInstruments.Core.Subsystems;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.FileSystem;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class CommonSubModule:SettingsBase
    {
        #region Member Variables

        private string mBoardName;
        private int mBoardType;
        private CommonModule mParentModule;
        private AbstractBoard mBoard;
        protected HardwareSimulation mHardwareSimulation;
        #endregion

        public CommonSubModule(string boardName, int boardType, CommonModule parentModule, object lockObject, Dictionary<string, string> options)
        {
            mBoardName = boardName;
            mBoardType = boardType;
            mParentModule = parentModule;
            LockObject = lockObject;
            // Only ErrorLog is guarded against a null parent; the forwarding members below
            // dereference the parent and throw when it is null.
            if (mParentModule != null)
                this.ErrorLog = mParentModule.ErrorLog;
            IsFinishedConstruction = false;
        }

        public bool IsFinishedConstruction { get; set; }

        #region overrides
        /// <summary>
        /// The default returns null, which leaves Board null; a derived class overrides it and may
        /// hand back the header flash through the ref parameter.
        /// </summary>
        public virtual AbstractBoard CreateBoard(ref AbstractFlash headerFlash, IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            return null;
        }

        public AbstractBoard CreateBoard(IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            AbstractFlash Flash=null;
            // The header flash returned through the ref parameter is discarded; only the board is
            // kept in Board.
            Board = (CreateBoard(ref Flash, plugInJtagEnable, flashError, flashCmdReg, flashLockReg, flashSpiAddrReg));
            return Board;
        }

        public abstract void FinishConstruction();
        public abstract void InitializeHardware();

        public virtual string GetValue(string key)
        {
            return mParentModule.GetValue(key);
        }
        public virtual void Wait(double waitTime)
        {
            // When recording, the wait is handed to the recording control instead of
            // HiPerfTimer.BusyWait.
            if (IsRecording)
                RecordingControl.Wait(waitTime);
            else
                HiPerfTimer.BusyWait(waitTime);
        }
        #endregion
        #region properties
        public IABusAccess ABus { get { return mParentModule.ABus; } }

        public IRegDriver ActiveDriver { get { return mParentModule.ActiveDriver; } }
        /// <summary>
        /// Starts true. AnyRegSettingsDirty, m_bRegSettingsDirty_CarrierHw and
        /// m_bRegSettingsDirty_PlugInHw all use this one flag, so a write through either setter
        /// changes all three.
        /// </summary>
        private bool mRegSettingsDirty = true;
        public override bool AnyRegSettingsDirty
        {
            get { return mRegSettingsDirty; }
        }
        public AbstractBoard Board
        {
            get { return mBoard; }
            protected set { mBoard = value; }
        }
        public string BoardName { get { return mBoardName; } }
        /// <summary>
        /// Throws when Board is null, and throws InvalidCastException when the board info is not a
        /// WbuBoardInfo.
        /// </summary>
        public WbuBoardInfo BoardInfo { get { return (WbuBoardInfo)Board.BoardInfo; } }

        /// <summary>
        /// Gets the Hardware Revision
        /// </summary>
        public UInt16 HardwareRevision
        {
            get
            {
                // Returns 0 when no board or board info exists yet.
                if (mBoard == null || mBoard.BoardInfo == null)
                    return 0;
                return BoardInfo.PendingHardwareRevision;
            }
        }

        public UInt16 HardwareID
        {
            get
            {
                // Keeps the bits above the low five: 0x0123 (291) gives an ID of 291 >> 5 = 9.
                return (UInt16)(HardwareRevision >> 5);
            }
        }
        public UInt16 BoardRevision
        {
            get
            {
                // Keeps the low five bits: 0x0123 gives 291 & 0x1F = 3, so 9 * 32 + 3 rebuilds
                // 291.
                return (UInt16)(HardwareRevision & 0x1F);
            }
        }

        public UInt16 MaterialRevision
        {
            get
            {

                try
                {
                    if (mBoard == null || mBoard.BoardInfo == null)
                        return 0;
                    // Any exception from reading or converting the pending value, such as a value
                    // out of UInt16 range, yields 0.
                    return Convert.ToUInt16(BoardInfo.PendingMaterialRevision);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Null when RegManager is not a CommonReg.
        /// </summary>
        public CommonReg CommonReg { get { return RegManager as CommonReg; } }
        public ICoreEvents CoreEvents { get { return mParentModule.CoreEvents; } }
        public IFileSystem FileSystem { get { return mParentModule.FileSystem; } }
        public bool IsRecording { get { return mParentModule.IsRecording; } }
        public bool m_bRegSettingsDirty_CarrierHw
        {
            get { return mRegSettingsDirty; }
            set { mRegSettingsDirty = value; }
        }
        public bool m_bRegSettingsDirty_PlugInHw
        {
            get { return mRegSettingsDirty; }
            set { mRegSettingsDirty = value; }
        }

        public IRecordingControl RecordingControl { get { return mParentModule.RecordingControl; } }
        public IRegDriver RegDriver { get { return mParentModule.RegDriver; } }
        public IRegManager RegManager { get; protected set; }
        public CommonModule ParentModule { get { return mParentModule; } }
        public object LockObject { get; private set; }
        /// <summary>
        /// Throws InvalidCastException when the parent is not a CommonParentModule.
        /// </summary>
        public TRxConfig TRxConfiguration { get { return ((CommonParentModule)mParentModule).TRxConfiguration; } }
        #endregion
    }
}
