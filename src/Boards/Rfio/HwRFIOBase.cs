using System;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
    /// <summary>
    /// Base class for the RF I/O board hardware: how the <see cref="RFIO_SubModule"/> settings map onto the
    /// source and receive control registers. Hardware versions (HwRFIO_C20, HwRFIO_C25, HwRFIO_4FD) derive from it;
    /// this base serves the two-half-duplex-plus-two-full-duplex board.
    /// </summary>
    internal class HwRFIOBase
    {
        #region members & properties

        protected readonly RFIO_SrcReg mSrcReg;
        protected readonly RFIO_RcvReg mRcvReg;

        /// <summary>Source paths this hardware has.</summary>
        internal PropertyLimits<RFIOSrcPath> LimitSrcPath { get; set; }

        /// <summary>True for the board with four full duplex ports.</summary>
        internal virtual bool Has4FullDuplexPorts { get { return false; } }

        /// <summary>Port the source uses after a reset.</summary>
        internal virtual RFIOPort DefaultSrcPort { get { return RFIOPort.PortHalfDuplex1; } }

        /// <summary>Port the receiver uses after a reset.</summary>
        internal virtual RFIOPort DefaultRcvPort { get { return RFIOPort.PortHalfDuplex2; } }

        #endregion

        #region constructor

        /// <summary>Creates the hardware mapping over the board's registers; either may be null while its module is absent.</summary>
        public HwRFIOBase(RFIO_SrcReg srcReg, RFIO_RcvReg rcvReg)
        {
            // Either register set may be null, and every method checks for this before touching
            // it.
            mSrcReg = srcReg;
            mRcvReg = rcvReg;
            // SrcHiPwrPath clips requests into this range.
            LimitSrcPath = new PropertyLimits<RFIOSrcPath>(RFIOSrcPath.LowPwr, RFIOSrcPath.Through);
        }

        #endregion

        #region methods

        /// <summary>Ports the board has.</summary>
        internal virtual RFIOPort[] GetValidPorts()
        {
            return new RFIOPort[] { RFIOPort.PortHalfDuplex1, RFIOPort.PortHalfDuplex2, RFIOPort.PortFullDuplex1, RFIOPort.PortFullDuplex2 };
        }

        /// <summary>Puts the switches into their power-on state.</summary>
        internal virtual void HWDependentInit()
        {
            if (mSrcReg != null)
            {
                // Only the cached values change here; the next apply writes them.
                mSrcReg.Control.Field(RfioSrcControlBF.PLL_PWR_EN).Value = 1;
                mSrcReg.Control.Field(RfioSrcControlBF.LO_PWR_EN).Value = 1;
            }
        }

        /// <summary>
        /// Bits of the receive control register that connect a port or the loop back; they are opened first
        /// (and the switches given time to settle) when the receive path changes.
        /// </summary>
        internal virtual int SetRcvPortMask(RFIO_RcvReg rcvReg)
        {
            // A zero mask means receive changes are written in a single step, without opening the
            // switches first.
            if (rcvReg == null)
                return 0;
            return rcvReg.Control.Field(RfioRcvControlBF.RecRfio1En).Mask | rcvReg.Control.Field(RfioRcvControlBF.RecRfio2En).Mask
                | rcvReg.Control.Field(RfioRcvControlBF.RecLoopbackEn).Mask | rcvReg.Control.Field(RfioRcvControlBF.RecLoopbackEn2).Mask;
        }

        /// <summary>Computes the control register values from the RF I/O settings and marks what must be written.</summary>
        internal virtual void UpdateRegValue(RFIO_SubModule rfio, bool forceApply)
        {
            if (rfio.SrcReg != null)
            {
                RFIOPort port = rfio.CurrentPortOut;
                bool on = rfio.CurrentPortOutEnabled;
                // Any port that is not a port-1 port and not PortNone drives the port-2 switches;
                // PortNone leaves both sets open.
                bool port1 = IsPort1(port), port2 = !port1 && port != RFIOPort.PortNone;
                RFIOSrcPath path = rfio.SrcHiPwrPath;
                SetSrc(rfio, RfioSrcControlBF.SrcRfio1En, on && port1);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio1PortEn, on && port1);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio2En, on && port2);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio2PortEn, on && port2);
                // The path select follows SrcHiPwrPath even when the output is off or no port is
                // selected.
                SetSrc(rfio, RfioSrcControlBF.SrcPathSel, path == RFIOSrcPath.HighPwr);
                // The path switches ignore the enable, so the chosen path stays set up on a
                // disabled port.
                SetSrc(rfio, RfioSrcControlBF.SrcRfio1HiPwrEn, port1 && path == RFIOSrcPath.HighPwr);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio1LoPwrEn, port1 && path == RFIOSrcPath.LowPwr);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio1ThruEn, port1 && path == RFIOSrcPath.Through);
                SetSrc(rfio, RfioSrcControlBF.SrcRfio2HiPwrEn, port2 && path == RFIOSrcPath.HighPwr);
                // Port 2 is given no through switch here, so on port 2 Through closes the
                // low-power switch.
                SetSrc(rfio, RfioSrcControlBF.SrcRfio2LoPwrEn, port2 && path != RFIOSrcPath.HighPwr);
                SetSrc(rfio, RfioSrcControlBF.EVMSelect, rfio.SrcMixerChannel);
                SetSrc(rfio, RfioSrcControlBF.LO_PWR_EN, rfio.SrcLOAndPLLPower);
                SetSrc(rfio, RfioSrcControlBF.PLL_PWR_EN, rfio.SrcLOAndPLLPower);
                // The attenuators take their 0..31 values as they are; SetSrc only turns a flag
                // into 0 or 1.
                rfio.SetSrcField(RfioSrcControlBF.ATT5, rfio.Att5);
                rfio.SetSrcField(RfioSrcControlBF.ATT6, rfio.Att6);
                // OR-ed in last because each SetSrcField call overwrites the dirty flag with the
                // register's current NeedApply.
                rfio.m_bRegSettingsDirty_PlugInHw_Src |= forceApply;
            }
            if (rfio.RcvReg != null)
            {
                RFIOPort port = rfio.CurrentPortIn;
                bool on = rfio.CurrentPortInEnabled;
                bool port1 = IsPort1(port), port2 = !port1 && port != RFIOPort.PortNone;
                Reg32T<RfioRcvControlBF> control = rfio.RcvReg.Control;
                control.Field(RfioRcvControlBF.RecRfio1En).Value = on && port1 ? 1 : 0;
                control.Field(RfioRcvControlBF.RecRfio1PinEn).Value = on && port1 ? 1 : 0;
                control.Field(RfioRcvControlBF.RecRfio2En).Value = on && port2 ? 1 : 0;
                control.Field(RfioRcvControlBF.RecRfio2PinEn).Value = on && port2 ? 1 : 0;
                control.Field(RfioRcvControlBF.RecLoopbackEn).Value = rfio.LoopBack ? 1 : 0;
                // The second loopback switch closes only when loopback and limiting are both on.
                control.Field(RfioRcvControlBF.RecLoopbackEn2).Value = rfio.LoopBack && rfio.LoopBackLimiting ? 1 : 0;
                control.Field(RfioRcvControlBF.RecPreampEn).Value = rfio.RcvPreampEnabled ? 1 : 0;
                control.Field(RfioRcvControlBF.ATT7).Value = rfio.Att7;
                // Band index 0 selects receive path 0; every higher index selects path 1.
                control.Field(RfioRcvControlBF.RecPathSel).Value = rfio.RcvFrequencyBandIndex > 0 ? 1 : 0;
                // Assigned rather than OR-ed, so the flag shows only whether the cache now differs
                // from hardware, or that a write was forced.
                rfio.m_bRegSettingsDirty_PlugInHw_Rcv = control.NeedApply || forceApply;
            }
        }

        /// <summary>Writes what must follow the other boards' settings; the base board has nothing late.</summary>
        internal virtual void LateApplyRegValues(RFIO_SubModule rfio, bool forceApply)
        {
        }

        private static void SetSrc(RFIO_SubModule rfio, RfioSrcControlBF bf, bool on)
        {
            rfio.SetSrcField(bf, on ? 1 : 0);
        }

        private static bool IsPort1(RFIOPort port)
        {
            // Full-duplex 3 and Tx1 count as port 1, so every other port except PortNone is driven
            // as port 2.
            return port == RFIOPort.PortHalfDuplex1 || port == RFIOPort.PortFullDuplex1 || port == RFIOPort.PortFullDuplex3
                || port == RFIOPort.PortTx1;
        }

        #endregion
    }
}
