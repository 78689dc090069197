using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply
{
    /// <summary>
    /// Driver of the transceiver's power-supply board: switches the DC-DC, RF I/O, downconverter and source rails in
    /// their power-on order. It is built by the receiver module and shared with the source module through the transceiver.
    /// </summary>
    public class PowerSupplySubModule : CommonSubModule
    {
        #region Constants
        /// <summary>Flash block that holds the power-supply board header in the plug-in flash.</summary>
        private const ushort HeaderBlock = 124;
        /// <summary>Settling time after switching a rail, seconds.</summary>
        private const double RailSettleTime = 0.005;
        #endregion

        #region Member Variables
        /// <summary>
        /// Stays null until SetSourceModule runs, so every use of it must allow for a transceiver
        /// without a source module.
        /// </summary>
        private PowerSupplySrcReg mSrcReg;
        #endregion

        #region Construction
        /// <summary>Creates the power-supply driver on the receiver module's plug-in registers.</summary>
        public PowerSupplySubModule(string boardName, int boardType, CommonModule parentModule, object lockObject, Dictionary<string, string> options)
            : base(boardName, boardType, parentModule, lockObject, options)
        {
            RegManager = new PowerSupplyReg(boardName, parentModule, (CommonRegServer)parentModule.CommonReg, lockObject);
        }

        /// <summary>Gives the board access to the source module, whose plug-in registers show the source-side rail state.</summary>
        public void SetSourceModule(CommonModule sourceModule)
        {
            // Only the first source module is used; later calls keep the registers built for it.
            if (mSrcReg == null)
                mSrcReg = new PowerSupplySrcReg(BoardName + "-Src", sourceModule, (CommonRegServer)sourceModule.CommonReg, ((SourceModule)sourceModule).SubLockObject);
        }

        /// <summary>Completes construction.</summary>
        public override void FinishConstruction()
        {
            Reg.FinishConstruction();
            // With no source module set, only the receiver-side registers are finished.
            if (mSrcReg != null)
                mSrcReg.FinishConstruction();
        }

        /// <summary>Creates the board object over the plug-in header flash that the RF I/O board created.</summary>
        public override AbstractBoard CreateBoard(ref AbstractFlash headerFlash, IBitField plugInJtagEnable, IBitField flashError,
            Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            // Without a header flash no board is created, and Board keeps its previous value.
            if (headerFlash == null)
                return null;
            IFlashFileSystem fileSystem = new FlashFileSystem(headerFlash, ParentModule.CreatePlugInFlashFileInfo(HeaderBlock));
            string ver = String.Format("{0}_{1}_0.0.3.0", ParentModule.ModelNumber, ParentModule.GetBoardTypeVersion(0));
            Board = new WbuBoardPlugIn(fileSystem, ParentModule, ver);
            return Board;
        }

        /// <summary>Switches all rails on in their order.</summary>
        public override void InitializeHardware()
        {
            RePowerOnRefInit();
        }
        #endregion

        #region Accessors
        /// <summary>The power-supply registers of the receiver module.</summary>
        internal PowerSupplyReg Reg { get { return (PowerSupplyReg)RegManager; } }

        /// <summary>The power-supply registers seen from the source module; null until <see cref="SetSourceModule"/>.</summary>
        internal PowerSupplySrcReg SrcReg { get { return mSrcReg; } }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the power-on sequence again (after the reference came back or the plug-in FPGA was reset): the 5 V digital
        /// DC-DC first, then the RF I/O, downconverter and source rails, each given time to settle.
        /// </summary>
        public void RePowerOnRefInit()
        {
            // The array order is the power-on order, so the DC-DC rail always comes up before the
            // RF I/O, downconverter and source rails.
            foreach (SlugPowerSupplyBF rail in new[] { SlugPowerSupplyBF.DCDC_PWR_EN, SlugPowerSupplyBF.RFIO_PWR_EN,
                SlugPowerSupplyBF.DOWNCONVERTER_PWR_EN, SlugPowerSupplyBF.SOURCE_PWR_EN })
            {
                // Written straight to hardware rather than through the cache, so each rail is on
                // before the next one starts.
                Reg.pwrCntrl.Field(rail).Write(1);
                // RailSettleTime gives each rail 5 ms, so the whole sequence waits at least 20 ms.
                Wait(RailSettleTime);
            }
            // Reload the cache from hardware so the next apply does not rewrite the rails that
            // were just switched on.
            Reg.RefreshPlugInRegs();
            m_bRegSettingsDirty_PlugInHw = false;
        }

        /// <summary>The rails default to on.</summary>
        public override void ResetDefaultRegValues()
        {
            // Sets every field of the enum in the cache only, not just the four sequenced rails;
            // nothing reaches hardware until ApplyRegValuesToHw runs.
            foreach (SlugPowerSupplyBF rail in Enum.GetValues(typeof(SlugPowerSupplyBF)))
                Reg.pwrCntrl.Field(rail).Value = 1;
            m_bRegSettingsDirty_PlugInHw = true;
        }

        /// <summary>Writes the rail register when it changed.</summary>
        public override void ApplyRegValuesToHw(bool forceApply)
        {
            if (forceApply || m_bRegSettingsDirty_PlugInHw)
                Reg.ApplyPlugInRegs(ActiveDriver, forceApply);
            // Cleared even when nothing was written, so a change is written at most once unless
            // forced.
            m_bRegSettingsDirty_PlugInHw = false;
        }

        /// <summary>Drops the link to the source module when the transceiver closes.</summary>
        public void Close()
        {
            // Drops only the source-side registers; the receiver registers stay in place.
            mSrcReg = null;
        }
        #endregion
    }
}
