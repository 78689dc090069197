/*
 * Models a carrier board sub-module: it builds the board object over the carrier flash, reports
 * temperature, brings up clocks and works out a zero-based module index from the board's slot
 * value. The constructor reads the CanUseBackplaneReference option and creates the Feldspar
 * register set and device, which Temperature, the refresh methods and AddRegisterGroups then
 * share. Clock setup goes through the abstract InitializeClocks, either from SetClockSource, which
 * calls Apply afterward, or from TryInitializeClocksToFrontPanel, which can fall back to the
 * backplane. Derived classes supply the temperature register, trigger, command, status and
 * user-register access, DRAM self-test and alignment.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class AbstractCommonCarrier : CommonSubModule
    {
        public abstract Reg32 TemperatureReg { get; }
        public abstract ClockSources ClockSource { get; }

        internal double Clk200vs100 { get; set; }

        internal Feldspar Feldspar => mFeldspar;

        internal FeldsparReg RegFeldspar { get => mFeldsparReg; private set => mFeldsparReg = value; }

        internal FeldsparStatusRegisters RegFeldsparStatus => mFeldsparReg.StatusRegisters;
        public double Temperature
        {
            get
            {
                // A raw 400 gives 25.0 °C; only the raw value -4096 switches the reading to the
                // Feldspar junction temperature.
                int rawTemp = TemperatureReg.Read();
                if (rawTemp != -4096)
                    return rawTemp * 0.0625;   // convert from 1/16th degs C to degs C

                // FPGA temp reads back an invalid value. Read the temp from feldspar instead.
                RefreshFeldsparStatusRegs();    
                int feldsparRawTemp = RegFeldspar.GetReg_FeldsparStatus(eFeldsparStatusReg.JuncTemp).Read();
                // The Feldspar raw value goes through a quadratic: raw 500 gives 9.765 + 101.9 -
                // 82.57 ≈ 29.1 °C, while a raw 0 is reported as -256.0.
                return feldsparRawTemp == 0
                    ? -256.0
                    : (3.906e-05 * feldsparRawTemp * feldsparRawTemp +
                       (0.2038 * feldsparRawTemp - 82.57));
            }
        }
        public BaseCal Cal { get; set; }

        /// <summary>
        /// Creates the carrier board: the module's carrier files (header, secure settings, ...) in the carrier flash,
        /// which is handed on in <paramref name="headerFlash"/> to the plug-ins that keep their headers there; the FPGA
        /// version (one number per byte) comes from the version register.
        /// </summary>
        public override AbstractBoard CreateBoard(ref AbstractFlash headerFlash, IBitField plugInJtagEnable, IBitField flashError,
            Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            // The flash is created first and returned through headerFlash, and the same object
            // backs the carrier flash file system handed to the board.
            headerFlash = CreateCarrierFlash(flashError);
            int version = CommonReg.GetRegCommon(eCommonReg.Version).Read();
            Board = new WbuBoardPlugIn(ParentModule.CreateCarrierFlashFileSystem(headerFlash), ParentModule,
                string.Format("{0}.{1}.{2}.{3}", (version >> 24) & 0xFF, (version >> 16) & 0xFF, (version >> 8) & 0xFF, version & 0xFF));
            return Board;
        }

        /// <summary>The carrier's 32 MB parallel flash: 256 blocks of 128 KB.</summary>
        protected virtual AbstractFlash CreateCarrierFlash(IBitField flashError)
        {
            return new NumonyxFlash(0x2000000, 0x20000, 256, 0, 0, ParentModule, flashError, false,
                null, null, null, null, null, null, null);
        }

        internal void RefreshFeldsparStatusRegs()
        {
            mFeldsparReg.RefreshFeldsparStatusRegs();
        }

        internal void RefreshFeldsparStateRegs()
        {
            mFeldsparReg.RefreshFeldsparStateRegs();
        }

        protected static int[] AD9518_4_RegSequence =
        {
            0x40001, 0x10007C, 0x110003, 0x120000, 0x130000, 0x140006, 0x150000, 0x160004, 0x170001, 0x180076, 0x190000, 0x1A0000, 0x1B0000, 0x1C0026, 0x1D0000,
            0xF0000C, 0xF1000B, 0xF20008, 0xF30008, 0xF40008, 0xF5000B, 0x1900000, 0x1910080, 0x1920000, 0x1930011, 0x1940000, 0x1950000, 0x1960011, 0x1970000, 0x1980000,
            0x1E00002, 0x1E10002, 0x2320001, 0x180077, 0x2320001
        };

        private FeldsparReg mFeldsparReg;
        private Feldspar mFeldspar;

        protected bool mCalFilterNeedApply;
        protected bool mCanUseBackplaneReference;

        public AbstractCommonCarrier(string boardName, int boardType, CommonModule parentModule, Dictionary<string, string> options)
            : base(boardName, boardType, parentModule, null, options)
        {
            bool canUseBackplaneReference = false;

            // An option value that bool.TryParse cannot read leaves the flag false.
            if (options != null)
            {
                if (options.ContainsKey("CanUseBackplaneReference"))
                {
                    if (bool.TryParse(options["CanUseBackplaneReference"], out canUseBackplaneReference))
                    {
                        mCanUseBackplaneReference = canUseBackplaneReference;
                    }
                }
            }
            // A true from either the option or Transceiver.CanUseBackplaneReference enables the
            // backplane fallback in TryInitializeClocksToFrontPanel.
            mCanUseBackplaneReference = mCanUseBackplaneReference || Transceiver.CanUseBackplaneReference;

            // The register set is created before the Feldspar device and handed to it, so both
            // share one FeldsparReg.
            mFeldsparReg = new FeldsparReg(parentModule);
            mFeldspar = new Feldspar(parentModule, mFeldsparReg);
        }

        /// <summary>
        /// Clocks are set up before Apply(true), and an exception from InitializeClocks skips the
        /// apply.
        /// </summary>
        public void SetClockSource(ClockSources clockSource)
        {
            InitializeClocks(clockSource);
            Apply(true);
        }

        public int GetZeroIndexModuleNumber()
        {
            // A simulated module reports index 0 without reading hardware.
            if (ParentModule.IsSimulated)
            {
                return 0;
            }
            else
            {
                // Slot values map in groups to indices 0 to 3, e.g. slot 9 gives 1 and slot 15
                // gives 3.
                int slot = CommonReg.GetRegCommon(eCommonReg.BoardID).Field(4u).Read();

                switch (slot)
                {
                    case 2:
                    case 5:
                        return 0;
                    case 6:
                    case 7:
                    case 9:
                    case 10:
                        return 1;
                    case 11:
                    case 14:
                        return 2;
                    case 15:
                    case 18:
                        return 3;
                    default:
                        // You can't "make" a module look like a different module on a VIO. So if you
                        // are on a standalone module, and you don't get any of the slots defined above,
                        // fall through here (DON'T BREAK!), and return the module number for standalone module.
                        if (Transceiver.TrxGenericName.Equals("M9420A") || Transceiver.TrxGenericName.Equals("M9421A"))
                        {
                            return 0;
                        }

                        throw new Exception(string.Format("Unknown module detected with slot value of {0}", slot));
                }
            }
        }

        /// <summary>
        /// Busy-polls the bit, with no sleep, until it equals desiredBitValue; the timeout is
        /// checked before each read, so a bit that never changes ends in MissingClockException
        /// after about timeout_secs.
        /// </summary>
        protected void PollingForBitChange(BitField bit, int desiredBitValue, double timeout_secs, string errorMsgIfFail)
        {
            HiPerfTimer.MarkTime();

            int bitVal;
            do
            {
                if (HiPerfTimer.ElapsedTime() > timeout_secs)
                {
                    throw new MissingClockException(errorMsgIfFail);
                }

                bitVal = bit.Read();

            } while (bitVal != desiredBitValue);
        }

        /// <summary>
        /// Waits for statusBit to read 1. Each time the timeout runs out, resetBit is pulsed (1, 10
        /// µs, 0) and the timer restarts; the 12th expiry, after 11 pulses, throws
        /// MissingClockException, so the total wait can reach about 12 times timeout.
        /// </summary>
        protected void CheckLockStatus(BitField statusBit, BitField resetBit, double timeout, string errorMsg)
        {
            int i = 0;
            HiPerfTimer.MarkTime();
            do
            {
                if (HiPerfTimer.ElapsedTime() > timeout)
                {
                    if (i > 10)
                        throw new MissingClockException(errorMsg);
                    else
                    {
                        i++;
                        resetBit.Write(1);
                        HiPerfTimer.BusyWait(0.00001);
                        resetBit.Write(0);
                        HiPerfTimer.MarkTime();
                    }
                }
            } while (statusBit.Read() != 1);
        }

        /// <summary>
        /// On a front-panel failure the message is logged as a warning, and only when
        /// mCanUseBackplaneReference is set is the backplane tried, whose own failure propagates;
        /// without the flag the original exception is rethrown.
        /// </summary>
        internal void TryInitializeClocksToFrontPanel()
        {
            try
            {
                InitializeClocks(ClockSources.FrontPanel);
            }
            catch (System.Exception ex)
            {
                ErrorLog.AddWarning(ex.Message);
                if (mCanUseBackplaneReference)
                {
                    InitializeClocks(ClockSources.Backplane);
                }
                else
                {
                    throw;
                }
            }
        }

        public virtual bool SelfTest()
        {
            return true;
        }

        /// <summary>
        /// Used by SetClockSource and TryInitializeClocksToFrontPanel; the backplane fallback
        /// happens only if a failed setup throws.
        /// </summary>
        public abstract void InitializeClocks(ClockSources clockSource);

        public abstract bool DramSelfTest(out string log);
        public abstract void Trigger();
        public abstract void SendCommand(int value);
        public abstract int ReadStatus();
        public abstract void ClearEvent(int value);
        public abstract int ReadUserRegister(int index);
        public abstract void WriteUserRegister(int index, int value);
        internal abstract void RunAlignment(BaseCal resources, int setup);

        #region register group
        public void AddRegisterGroups()
        {
            CommonReg.AddGroup("Feldspar", mFeldsparReg.mRegArray_Feldspar);
            CommonReg.AddGroup("FeldsparStatus", mFeldsparReg.mRegArray_FeldsparStatus);
        }
        #endregion

        #region dsp function

        /// <summary>
        /// Returns length samples normalized to 1 at center. When taper equals length, Dsp.Window
        /// fills the whole window with a tapering length cut by center's distance from the middle:
        /// length 100, center 60 gives 100 - 10 = 90. Otherwise a taper-point window is split
        /// around a flat run of ones.
        /// </summary>
        protected double[] GetWindow(int style, int length, int taper, int center)
        {
            double[] window = new double[taper];
            if (taper == length)
            {
                int semiLength = System.Math.Abs(length / 2 - center);
                int actualTaperingLength = length - semiLength;
                Dsp.Window(window, length, style, 0, 1.0, actualTaperingLength, center);
            }
            else
            {
                // center is replaced by taper / 2 here, and the array allocated above is replaced
                // by Dsp.Window's result.
                center = taper / 2;
                window = Dsp.Window(taper, style, 0, 1.0);
            }

            // Normalize the window so center value is 1. Filter center RRC in cal block Filter will have 0 atten.
            double standard = 1 / window[center];
            for (int i = 0; i < taper; i++)
            {
                window[i] *= standard;
            }

            if (taper == length)
                return window;
            // Example: length 10, taper 4 gives ones at 2..7, window[0..1] at 0..1 and
            // window[2..3] at 8..9; with an odd taper the last window sample is not copied.
            double[] windowFull = new double[length];
            for (int i = taper / 2; i < length - taper / 2; i++)
            {
                windowFull[i] = 1.0;
            }
            for (int i = 0; i < taper / 2; i++)
            {
                windowFull[i] = window[i];
                windowFull[length - taper / 2 + i] = window[taper / 2 + i];
            }   // end of adding taering to the center flat window 

            return windowFull;
        }
        #endregion
    }
}
