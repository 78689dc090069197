using System;
using System.Threading;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    // The Feldspar class is the software interface to the code executed on DSP A. It provides a management utility for 
    // Moonstone applications.
    /// <exclude />
    internal class Feldspar
    {
        // Constants
        private const int GATE_LENGTH = 513;
        /// <summary>
        /// Each coefficient array gets half of these lengths: 4096 entries per Filter1 chain and
        /// 1024 per Filter2 chain. A complex coefficient takes two entries, so a Filter1 chain
        /// holds 2048 complex values.
        /// </summary>
        private const int FILT1_COEF_LENGTH = 8192;
        private const int FILT2_COEF_LENGTH = 2048;
        private const int GATEA_ADDR = 0;
        private const int GATEB_ADDR = 1;
        private const int FILT1_ADDR = 2;
        private const int FILT2_ADDR = 3;
        private const int FILT1_REGION_OFFSET = (32 << 9);      // 32 Blocks (16 kW of data) from the Filter1 mapping 
        private const int FILT2_REGION_OFFSET = (16 << 9);      // 16 Blocks (8 kW of data) from the Filter2 mapping 
        private const int NO_INCREMENT = 2;
        private const int FELDSPAR_BASE = 0;                    // Register base address from code
        private const int FELDSPAR_OFFSET = (16 << 9);          // Register offset from Feldspar BAR

        // Fields 

        // Flags for initialization and update.
        // Note: Burst Gating Profiles are not user visible registers; therefore, require special handling, not through the RegisterCache.
        [Flags]
        internal enum PropertyChanged : uint
        {
            /// <summary>
            /// filter1 and filter2 each cover both the A and B coefficient chains of that filter,
            /// while each gate profile has its own flag.
            /// </summary>
            None = 0,
            filter1 = 0x01,
            filter2 = 0x02,
            BurstGatingProfileA = 0x04,
            BurstGatingProfileB = 0x08,
            /// <summary>
            /// All sets every bit, including undefined ones, so a forced Apply marks every buffer
            /// pending; each buffer is still written only when its mode check passes.
            /// </summary>
            All = 0xffffffff
        }
        // Flags for triggering.
        [Flags]
        public enum TriggerBits
        {
            Immediate0 = 0x01,
            Immediate1 = 0x02,
            Arm0 = 0x04,
            Arm1 = 0x08,
            ClearMark0 = 0x10,
            ClearMark1 = 0x20,
            StartStateOutput = 0x40,
            StartStatusOutput = 0x80,
            AlignOut0 = 0x200,
            AlignOut1 = 0x400,
            CancelAlignOut = 0x800,
            AlignIn0 = 0x1000,
            AlignIn1 = 0x2000,
            CancelAlignIn = 0x4000
        }
        // Indexes for the escorted interrupt mode.
        [Flags]
        internal enum MarkBit
        {
            DelayFilt1Coef = 0x01,
            DelayFilt2Coef = 0x02,
            DelayLO1Freq = 0x04,
            DelayLO1Phase = 0x08,
            DelayLO2Freq = 0x10,
            DelayLO2Phase = 0x20,
            DelayResRatio = 0x40,
            DelayResTime = 0x80,
            DelayClkRatio = 0x100,
            DelayClkTime = 0x200,
            DelayModulation = 0x400,
            DelayScale = 0x800,
            DelayDCOffset = 0x1000,
            ResetLO1Phase = 0x2000,
            ResetLO2Phase = 0x4000,
            ResetResTime = 0x8000,
            ResetUserClkTime = 0x10000,
            ResetDeciCounter = 0x40000,
            ResetFilt1FFTCnt = 0x80000,
            ResetFilt2FFTOFDMCnt = 0x100000,
            ResetFilt2DeciCnt = 0x200000,
            CaptureStatus = 0x400000,
            AutoArm = 0x800000
        }
       public enum FeldsparFilter
        {
            Filter1,
            Filter2,
        }
        public enum FilterModes
        {
            Real,
            Complex,
            DualReal,
            General,
        }

        // Variables
        public int[] BurstGatingProfileA
        {
            // Getters return copies, so editing the result never reaches hardware; changes must go
            // through the setter, which raises the pending flag.
            get
            {
                return (int[])gateA.Clone();
            }
            set
            {
                // Copies into a fixed 513-entry array. A longer or null value throws, and a
                // shorter one leaves the remaining entries as they were.
                value.CopyTo(gateA, 0);
                SetPropertyChangePending(PropertyChanged.BurstGatingProfileA);
            }
        }
        public int[] BurstGatingProfileB
        {
            get
            {
                return (int[])gateB.Clone();
            }
            set
            {
                value.CopyTo(gateB, 0);
                SetPropertyChangePending(PropertyChanged.BurstGatingProfileB);
            }
        }
        public int[] Filter1ACoefficients
        {
            get
            {
                return (int[])filt1ACoef.Clone();
            }
            set
            {
                value.CopyTo(filt1ACoef, 0);
                // Both Filter1 chains share the filter1 flag, so setting either one makes the next
                // Apply rewrite A, and B as well in modes above 1.
                SetPropertyChangePending(PropertyChanged.filter1);
            }
        }
        public int[] Filter1BCoefficients
        {
            get
            {
                return (int[])filt1BCoef.Clone();
            }
            set
            {
                value.CopyTo(filt1BCoef, 0);
                SetPropertyChangePending(PropertyChanged.filter1);
            }
        }
        public int[] Filter2ACoefficients
        {
            get
            {
                return (int[])filt2ACoef.Clone();
            }
            set
            {
                value.CopyTo(filt2ACoef, 0);
                SetPropertyChangePending(PropertyChanged.filter2);
            }
        }
        public int[] Filter2BCoefficients
        {
            get
            {
                return (int[])filt2BCoef.Clone();
            }
            set
            {
                value.CopyTo(filt2BCoef, 0);
                SetPropertyChangePending(PropertyChanged.filter2);
            }
        }

        #region Private Variables
        int[] gateA;
        int[] gateB;
        int[] filt1ACoef;
        int[] filt1BCoef;
        int[] filt2ACoef;
        int[] filt2BCoef;
        /// <summary>
        /// Marks buffers that were set but not yet written to hardware; a bit is cleared only after
        /// the matching buffer write in Apply or WriteFilter1.
        /// </summary>
        PropertyChanged m_ePropertyChangePending;
        FeldsparReg m_fsRegs;
        IRegDriver mDriver;
        #endregion

        /// <summary>
        /// helper methods that's equivalent to C++ boolean operators are explicit
        /// </summary>
        private static int BoolToInt(bool b)
        {
            return b ? 1 : 0;
        }

        #region Internal Methods
        private void SetPropertyChangePending(PropertyChanged bits)
        {
            m_ePropertyChangePending |= bits;
        }
        private void ClearPropertyChangePending(PropertyChanged bits)
        {
            m_ePropertyChangePending &= ~bits;
        }
        internal bool PropertyChangePending(PropertyChanged bits)
        {
            return (m_ePropertyChangePending & bits) != 0;
        }
        #endregion
        public Feldspar(AbstractCoreModule module, FeldsparReg feldsparRegisters)
        {
            m_fsRegs = feldsparRegisters;
            mDriver = module.RegDriver;

            gateA = new int[GATE_LENGTH];
            gateB = new int[GATE_LENGTH];

            filt1ACoef = new int[FILT1_COEF_LENGTH / 2];
            filt1BCoef = new int[FILT1_COEF_LENGTH / 2];
            filt2ACoef = new int[FILT2_COEF_LENGTH / 2];
            filt2BCoef = new int[FILT2_COEF_LENGTH / 2];

        }

        #region Public Methods

        public override string ToString()
        {
            return "Feldspar";
        }
        public void Apply()
        {
            Apply(mDriver, false);
        }
        public void Apply(bool force)
        {
            Apply(mDriver, force);
        }
        /// <summary>
        /// Apply handles all Feldspar register access.  Only registers that have changed values are sent to the device, with the exception
        /// being that register groups that affect latency are all applied together to assure that the correct timing is planted.
        /// </summary>
        public void Apply(IRegDriver driver, bool force)
        {
            // The driver mutex is held across all register sets and buffers, so writes from
            // PreApply or TimeShift on the same resource cannot interleave with them.
            driver.Resource.WaitOne();
            if (force)
            {
                // Forcing sets every pending flag before the register sets are applied with force,
                // so buffers are rewritten along with all registers.
                m_ePropertyChangePending = PropertyChanged.All;
            }
            try
            {
                // Latency related registers
                m_fsRegs.Mark0.Apply(driver, force);
                m_fsRegs.Mark1.Apply(driver, force);
                m_fsRegs.FilterMode1.Apply(driver, force);
                m_fsRegs.FilterMode2.Apply(driver, force);
                m_fsRegs.Ofdm.Apply(driver, force);
                m_fsRegs.ModeA.Apply(driver, force);
                m_fsRegs.LO1A.Apply(driver, force);
                m_fsRegs.LO2A.Apply(driver, force);
                m_fsRegs.PhaseNoiseA.Apply(driver, force);
                m_fsRegs.ResamplerA.Apply(driver, force);
                m_fsRegs.ScaleA.Apply(driver, force);
                m_fsRegs.MagThresholdA_0.Apply(driver, force);
                m_fsRegs.MagThresholdA_1.Apply(driver, force);
                m_fsRegs.DCOffsetAin.Apply(driver, force);
                m_fsRegs.DCOffsetAout.Apply(driver, force);
                m_fsRegs.ModeB.Apply(driver, force);
                m_fsRegs.LO1B.Apply(driver, force);
                m_fsRegs.LO2B.Apply(driver, force);
                m_fsRegs.PhaseNoiseB.Apply(driver, force);
                m_fsRegs.ResamplerB.Apply(driver, force);
                m_fsRegs.ScaleB.Apply(driver, force);
                m_fsRegs.MagThresholdB_0.Apply(driver, force);
                m_fsRegs.MagThresholdB_1.Apply(driver, force);
                m_fsRegs.DCOffsetBin.Apply(driver, force);
                m_fsRegs.DCOffsetBout.Apply(driver, force);
                m_fsRegs.UserClockResampler.Apply(driver, force);
                m_fsRegs.UClk_Period.Apply(driver, force);
                m_fsRegs.NoiseConfig.Apply(driver, force);
                m_fsRegs.NoiseSeed.Apply(driver, force);
                // Coefficient and gate buffers go out after all register sets, and their write
                // sizes and conditions come from the FilterMode and Mode values just applied.
                WriteFilter1(driver);
                // When Function is not 1 the filter2 flag stays set, so the coefficients are
                // written by the first later Apply that sees Function 1.
                if ((m_fsRegs.FilterMode2.Field(FilterMode2BF.Function).Value == 1) && PropertyChangePending(PropertyChanged.filter2))
                {
                    // The write count is 2*(2^lg2 + 2^lg2) for odd Mode and 2*(2^lg2 + 1) for even
                    // Mode. TapCount 2 gives lg2 3, so 32 entries for Mode 1 or 3 and 18 for Mode
                    // 0 or 2.
                    int lg2 = m_fsRegs.FilterMode2.Field(FilterMode2BF.TapCount).Value + 1;
                    int mode = m_fsRegs.FilterMode2.Field(FilterMode2BF.Mode).Value;
                    int interpCount = ((1 << lg2) + ((mode & 1) != 0 ? (1 << lg2) : 1)) * 2;
                    Buffer32 filt2Buf = m_fsRegs.GetBuffer_Feldspar(FeldsparBuf.Filter2);
                    // Store first coefficient in the last filter column
                    filt2ACoef[0] ^= (1 << 22);                              // Quick range fix for first coefficient
                    filt2Buf.Write(driver, filt2ACoef, interpCount);           // Filter2A
                    // Restores the cached first coefficient, so the getter returns what the caller
                    // set and the next Apply toggles from the same value. With values clamped to
                    // 22 bits, the toggle sets bit 22 on a nonnegative value (1048576 becomes
                    // 5242880) and clears it on a negative one.
                    filt2ACoef[0] ^= (1 << 22);
                    // Mode values above 1 also write the B chain. The flag is cleared either way,
                    // so B coefficients set under Mode 0 or 1 are sent only after another set or a
                    // forced Apply.
                    if (mode > 1)
                    {
                        filt2Buf.Write(driver, filt2BCoef, interpCount);       // Filter2B
                    }
                    ClearPropertyChangePending(PropertyChanged.filter2);
                }
                // A gate profile is written only while Mult1Select is 3; otherwise its flag stays
                // set and the profile goes out once a later Apply sees 3.
                if (PropertyChangePending(PropertyChanged.BurstGatingProfileA) && (m_fsRegs.ModeA.Field(ModeBF.Mult1Select).Value == 3))
                {
                    Buffer32 burstGatingBufA = m_fsRegs.GetBuffer_Feldspar(FeldsparBuf.GateA);
                    burstGatingBufA.Write(driver, gateA, 512);
                    burstGatingBufA.Write(driver, gateA, 1, 512);
                    ClearPropertyChangePending(PropertyChanged.BurstGatingProfileA);
                }
                if (PropertyChangePending(PropertyChanged.BurstGatingProfileB) && (m_fsRegs.ModeB.Field(ModeBF.Mult1Select).Value == 3))
                {
                    Buffer32 burstGatingBufB = m_fsRegs.GetBuffer_Feldspar(FeldsparBuf.GateB);
                    burstGatingBufB.Write(driver, gateB, 512);
                    burstGatingBufB.Write(driver, gateB, 1, 512);
                    ClearPropertyChangePending(PropertyChanged.BurstGatingProfileB);
                }
            }
            finally
            {
                // Released in finally so a failing register or buffer write does not leave the
                // mutex held; it must be released by the thread that took it.
                driver.Resource.ReleaseMutex();
            }
        }
        /// <summary>
        /// Takes no lock of its own; both callers hold driver.Resource around it.
        /// </summary>
        private void WriteFilter1(IRegDriver driver)
        {
            if ((m_fsRegs.FilterMode1.Field(FilterMode1BF.Function).Value == 1) && PropertyChangePending(PropertyChanged.filter1))
            {
                // lg2 is TapCount + 3 here, so TapCount 0 gives 8 taps: 32 entries for odd Mode
                // and 18 for even Mode.
                int lg2 = m_fsRegs.FilterMode1.Field(FilterMode1BF.TapCount).Value + 3;
                int mode = m_fsRegs.FilterMode1.Field(FilterMode1BF.Mode).Value;
                int interpCount = ((1 << lg2) + ((mode & 1) != 0 ? (1 << lg2) : 1)) * 2;
                Buffer32 filt1Buf = m_fsRegs.GetBuffer_Feldspar(FeldsparBuf.Filter1);
                // Store first coefficient in the last filter column
                filt1ACoef[0] ^= 1 << 22;                         // Quick range fix for first coefficient only
                filt1Buf.Write(driver, filt1ACoef, interpCount);   // Filter1A
                // Same restore as for Filter2: bit 22 stays toggled only for the duration of the
                // write.
                filt1ACoef[0] ^= 1 << 22;
                if (mode > 1)
                {
                    filt1Buf.Write(driver, filt1BCoef, interpCount);   // Filter1B
                }
                ClearPropertyChangePending(PropertyChanged.filter1);
            }
        }

        /// <summary>
        /// Handles the limited number of registers that a channel might need to update before it triggers.
        /// </summary>
        internal void PreApply(IRegDriver driver)
        {
            driver.Resource.WaitOne();
            try
            {
                // DelayFilt1Coef is written in Mark1 before the coefficients, and it is written
                // even when WriteFilter1 then finds nothing to send.
                m_fsRegs.Mark1.Field(MarkBF.DelayFilt1Coef).Write(driver, 1);
                WriteFilter1(driver);
            }
            finally
            {
                driver.Resource.ReleaseMutex();
            }
        }

        /// <summary>
        /// Adds a modifier to the LO phases.
        /// </summary>
        /// <param name="delta">Phase modification</param>
        /// <param name="channel">0 for A, 1 for B</param>
        /// <param name="whichLO">1 for LO1, 2 for LO2</param>
        public void PhaseShift(double delta, int channel, int whichLO)
        {
            // Wrap back to -1 .. 1
            delta -= (delta >= 0.0) ? Math.Floor(delta) : Math.Ceiling(delta);
            // Truncation keeps the signed fractional part, so 2.75 becomes 0.75 and -1.25 becomes
            // -0.25; 0.25 then gives 4194304.
            int phaseVal = (int)Math.Round(delta * 16777216.0); // 2^24 conversion to 6.18 format
            eFeldsparReg reg;
            // Any channel other than 0 selects B, and any whichLO other than 1 selects LO2.
            if (channel == 0)
                reg = (whichLO == 1) ? eFeldsparReg.LOfa0 : eFeldsparReg.LOfa2;
            else
                reg = (whichLO == 1) ? eFeldsparReg.LOfb0 : eFeldsparReg.LOfb2;
            // Writes the phase register directly rather than through Apply.
            m_fsRegs.GetReg_Feldspar(reg).Write(phaseVal);
        }

        /// <summary>
        /// Changes the resampler time.
        /// Note: It's the caller's responsibility to bring the resampler time back down after wrapping
        /// so as to maintain the total shift value. We do not adjust the time-base counter.
        /// </summary>
        /// <param name="delta">Time modification</param>
        /// <param name="channel">0 for A, 1 for B</param>
        /// <param name="limit">Point at which the modifier wraps rather than changes</param>
        public void TimeShift(double delta, int channel, double limit)
        {
            int increment;
            // Times are in units of 2^-22: limit 2.0 gives wrapLimit 8388608, and delta 0.5 gives
            // 2097152.
            int wrapLimit = Convert.ToInt32(Math.Floor(limit * 4194304.0));
            delta = Math.Round(delta * 4194304.0);
            int tb;
            IRegister regFineUp, regCoarseUp;
            if (channel == 0)
            {
                tb = m_fsRegs.ResamplerA.Coarse.Value;
                regFineUp = m_fsRegs.GetRegArray_Feldspar[17];
                regCoarseUp = m_fsRegs.GetRegArray_Feldspar[16];
            }
            else
            {
                tb = m_fsRegs.ResamplerB.Coarse.Value;
                regFineUp = m_fsRegs.GetRegArray_Feldspar[40];
                regCoarseUp = m_fsRegs.GetRegArray_Feldspar[39];
            }
            // The increment is the step from the coarse time tb to a wrap target. That target is
            // wrapLimit when it lies in the direction of travel, otherwise 0 going down or 2^24-1
            // going up. The step is clamped to [-2^23, 2^23-1].
            if (delta < 0.0)
            {
                increment = ((wrapLimit < tb) ? wrapLimit : 0) - tb;
                if (increment < -(int)(1 << 23))
                {
                    increment = -(int)(1 << 23);
                }
            }
            else
            {
                increment = ((wrapLimit > tb) ? wrapLimit : ((int)(1 << 24) - 1)) - tb;
                if (increment >= (int)(1 << 23))
                {
                    increment = (int)((1 << 23) - 1);
                }
            }
            // Example: tb 4194304, wrapLimit 8388608 and delta 3.0 (12582912) give increment
            // 4194304, fineRepeats 3 and remainder 0. For a negative delta both delta and
            // increment are negative, so fineRepeats is still nonnegative.
            double fineRepeats = Math.Floor(delta / increment);
            // Checked before taking the mutex, so an out-of-range delta writes nothing.
            if (fineRepeats > (1 << 24) - 1)
            {
                throw new ArgumentException("TimeShift delta argument is out of range.");
            }
            mDriver.Resource.WaitOne();
            try
            {   // Use the PLL "Fine Up" settings
                // The remainder keeps the sign of delta: delta -5 with increment -2 gives
                // fineRepeats 2 and remainder -1.
                int remainder = (int)(delta - (fineRepeats * increment));
                // Coarse is the number of times to update the restart time by the Fine value
                regCoarseUp.Write32(1);
                // Fine is the size of that step
                regFineUp.Write32(remainder);
                // The remainder step goes out first as a single repeat; the full increments follow
                // only when fineRepeats is positive.
                if (fineRepeats > 0.0)
                {
                    regCoarseUp.Write32((int)fineRepeats);
                    regFineUp.Write32(increment);
                }
            }
            finally
            {
                mDriver.Resource.ReleaseMutex();
            }

        }
        internal void SetCfmRegisters(RegSetCFM cmfRegGroup, double x)
        {
            int c, f, m;
            CalculateCFM(x, out c, out f, out m);
            SetCfmRegisters(cmfRegGroup, c, f, m);
        }
        internal void SetCfmRegisters(RegSetCFM cmfRegGroup, int c, int f, int m)
        {
            cmfRegGroup.Coarse.Value = c;
            cmfRegGroup.Fine.Value = f;
            cmfRegGroup.Modulus.Value = m;
        }
        /// <summary>
        /// Translate a requested overall resampling ratio into equivalent registers.
        /// </summary>
        /// <param name="rr">variable bandwidth ratio.</param>
        /// <param name="channel">Logical channel 0,1</param>
        public void SetResamplerRatio(double rr, int channel)
        {
            RegSetCFM cfmRegSet = (channel == 0) ? m_fsRegs.ResamplerA : m_fsRegs.ResamplerB;
            // The ratio is scaled by 2^22, so rr 1.5 gives coarse 6291456 with zero fine and
            // modulus.
            SetCfmRegisters(cfmRegSet, rr * 4194304.0);
        }
        /// <summary>
        /// Translate a requested frequency ratio into an equivalent clock ratio and period counter
        /// </summary>
        /// <param name="frequencyRatio">ratio of user clock frequency to ADC</param>
        public void SetUserClockFrequency(double frequencyRatio)
        {
            // A zero or negative ratio sets period 2^23 and zero coarse and fine; Modulus keeps
            // its previous value.
            if (frequencyRatio <= 0)
            {
                m_fsRegs.UClk_Period.Value = (int)(1 << 23);
                m_fsRegs.UserClockResampler.Coarse.Value = (int)(0);
                m_fsRegs.UserClockResampler.Fine.Value = (int)(0);
                return;
            }
            // Ratios above 0.4 are clamped to 0.4.
            if (frequencyRatio > (1.0 / 2.5))
            {
                frequencyRatio = (1.0 / 2.5);
            }
            uint counter;
            // Above 1/6 the period counter stays 0. At or below 1/6 the quotient is at least 2, so
            // counter is at least 1 and the uint subtraction cannot wrap.
            if (frequencyRatio > (1.0 / 6.0))
            {
                counter = 0;
            }
            else
            {
                // User Clock period period := 2 * frequencyRatio
                // Find lowest counter value such that period > 2.0/3.0,  period = 2 * (counter + 1) * frequencyRatio
                counter = ((uint)Math.Floor((1.0 / 3.0) / frequencyRatio)) - 1;
                if (counter > (1 << 23) - 1)
                {
                    counter = (1 << 23) - 1;
                }
            }
            // Example: ratio 0.1 gives counter 2 and periodRatio 2*3*0.1 = 0.6; ratio 0.4 gives
            // counter 0 and 0.8.
            double periodRatio = 2u * (counter + 1) * frequencyRatio;

            int c, f, m;
            CalculateCFM(periodRatio * 4194304.0, out c, out f, out m);
            m_fsRegs.UserClockResampler.Coarse.Value = c;
            m_fsRegs.UserClockResampler.Fine.Value = f;
            m_fsRegs.UserClockResampler.Modulus.Value = m;
            m_fsRegs.UClk_Period.Value = (int)counter;
        }
        /// <summary>
        /// Returns short approximations of coefficients.
        /// </summary>
        /// <param name="x">Value to represent.</param>
        /// <param name="c">Returned coarse adjustment integer.</param>
        /// <param name="f">Returned fine adjustment integer.</param>
        /// <param name="m">Returned modulus integer.</param>
        public void CalculateCFM(double x, out int c, out int f, out int m)
        {
            // The 2^-25 bias lets a value just below an integer take that integer as coarse, with
            // zero fine and modulus, instead of a fraction near 1.
            c = (int)(Math.Floor(x + (1.0 / (1 << 25))));
            if (x > c)
            {
                // Example: x 4194304.5 gives c 4194304 and fraction 1/2, so f is 1 and m is 2^24 -
                // 2 = 16777214. The modulus holds 2^24 minus the denominator.
                DoubleToRational(x - c, 1 << 24, out f, out m);
                m = (1 << 24) - m;
            }
            else
            {
                f = m = 0;
            }
        }
        // Attempts to approximate a double value with a ratio of two integers.
        // 'number' should be nonnegative, as the formulae have not been tested for negative numbers.
        // 'dmax' must be greater than 1.
        public void DoubleToRational(double number, int dmax, out int numerator, out int denominator)
        {
            // Continued-fraction expansion: each step forms the next convergent. When its
            // denominator would pass dmax, the largest semiconvergent within dmax is kept if it is
            // closer. 0.75 yields 3/4 and 2.5 yields 5/2.
            double d, dj, Nj;
            Int32 i1 = 1, i2 = 0;        // current and previous denominator
            Int32 nj, n2 = 1, Dj;        // current and previous numerator
            d = Math.Abs(number);
            nj = (Int32)Math.Floor(d);
            d -= nj;
            while (d > 0)
            {
                d = 1.0 / d;
                dj = Math.Floor(d);
                if (dj == 0)
                {
                    break;
                }
                Nj = i2 + dj * i1;
                if (Nj > dmax)
                {
                    Int32 q;
                    q = (dmax - i2) / i1;
                    if (q == 0)
                    {
                        break;
                    }
                    Int32 N1 = i2 + q * i1;
                    Int32 D1 = n2 + q * nj;
                    if ((Math.Abs((double)D1 / N1 - number)) < (Math.Abs((double)nj / i1 - number)))
                    {
                        nj = D1;
                        i1 = N1;
                    }
                    break;
                }
                i2 = i1;
                i1 = (Int32)Nj;
                Dj = n2 + (Int32)dj * nj;
                n2 = nj;
                nj = Dj;
                d -= dj;
            }
            // The expansion runs on the absolute value; only the numerator takes the sign back.
            numerator = number < 0.0 ? -nj : nj;
            denominator = i1;
        }
        public static void FractionExponent(double x, out double fraction, out int exponent)
        {
            Int64 raw = BitConverter.DoubleToInt64Bits(x);
            // Zero is handled separately as fraction 0 and exponent 0.
            if (x == 0.0)
            {
                fraction = 0.0;
                exponent = 0;
            }
            else
            {
                // host conversion can be told to only report (for normal number) the binary (.5, 1) fraction
                fraction = BitConverter.Int64BitsToDouble((raw & ~(9218868437227405312L)) | 4602678819172646912);
                // Exponent is the IEEE 754 biased exponent minus 1022, so x = fraction *
                // 2^exponent; 8.0 gives fraction 0.5 and exponent 4.
                exponent = ((int)(raw >> 52) & 0x7ff) - 1022;
            }
        }
        /// <summary>
        /// Set the registers to properly configure local oscillator phase noise.
        /// </summary>
        /// <param name="Lmid">Phase noise power of LOfs at frequency offset f1, in dBc/Hz.</param>
        /// <param name="Fs">Sample rate. </param>
        /// <param name="f1">Frequency offset   at which phase noise is known.</param>
        /// <param name="f2">Frequency offset at which phase noise rolls off.</param>
        /// <param name="channel">Logical channel 0,1</param>
        public void SetPhaseNoise(bool enable, double Lmid, double Fs, double f1, double f2, int channel)
        {
            int oct1 = 0, oct2 = 0, oct3 = 0, man1 = 0, man2 = 0, man3 = 0;
            double coeffa, coeffb, coeffc, intgratorConstant, scale;
            double exponentB;
            int exponentHolder;

            // When disabled, all six fields are written as 0.
            if (enable)
            {
                // The f2 integrator constant is encoded as (man1 + 8) / 2^(oct1 + 4): a mantissa
                // in sixteenths from 8/16 to 15/16, with oct1 as a negative power of two.
                coeffa = (1 - Math.Cos(2 * Math.PI * f2 / Fs));
                intgratorConstant = (Math.Sqrt(coeffa * (coeffa + 2)) - coeffa);
                FractionExponent(intgratorConstant, out exponentB, out exponentHolder);
                oct1 = -exponentHolder;
                // Example: a constant of 0.1 is 0.8 * 2^-3, so oct1 is 3 and man1 is 13 - 8 = 5,
                // encoding 13/128 = 0.1015625.
                man1 = (int)Math.Floor(exponentB * 16.0 + 0.5) - 8;
                // A mantissa that rounds up to 16/16 is carried into one more power of two.
                if (man1 >= 8)
                {
                    oct1--;
                    man1 = 0;
                }
                // oct1 is held to 0..31. Below 0 the largest value, 15/16, is used; above 31 the
                // smallest, 8/2^35.
                if (oct1 < 0)
                {
                    oct1 = 0;
                    man1 = 7;
                }
                else if (oct1 > 31)
                {
                    oct1 = 31;
                    man1 = 0;
                }
                // scale and the f1 coefficient are computed from this rounded constant, so they
                // follow the value the registers actually receive.
                intgratorConstant = (double)(man1 + 8) / (1 << (oct1 + 4));
                scale = intgratorConstant * (Math.Sqrt(3 * Fs)) / Math.PI * Math.Pow(10, (Lmid / 20));
                coeffa = (1 - Math.Cos(2 * Math.PI * f1 / Fs));
                coeffb = (Math.Sqrt(coeffa * (coeffa + 2)) - coeffa) / intgratorConstant;

                if (coeffb == 0)
                {
                    oct2 = man2 = 0;
                }
                else
                {
                    FractionExponent(coeffb, out exponentB, out exponentHolder);
                    // The f1 coefficient uses the same sixteenths mantissa with oct2 = exponent +
                    // 14, capped at 15 with the largest mantissa.
                    oct2 = 18 + exponentHolder - 4;
                    man2 = (int)(Math.Floor(exponentB * 16.0 + 0.5)) - 8;
                    if (man2 >= 8)
                    {
                        oct2++;
                        man2 = 0;
                    }
                    if (oct2 > 15)
                    {
                        oct2 = 15;
                        man2 = 7;
                    }
                }

                if (scale == 0)
                    oct3 = man3 = 0;
                else
                {
                    FractionExponent(scale, out exponentB, out exponentHolder);
                    // scale uses a mantissa in 32nds, man3 from 0 to 15 over a base of 16, with
                    // oct3 = exponent + 32 held to 0..31.
                    oct3 = 37 + exponentHolder - 5;
                    man3 = (int)(Math.Floor(exponentB * 32.0 + 0.5)) - 16;
                    if (man3 >= 16)
                    {
                        oct3++;
                        man3 = 0;
                    }
                    if (oct3 > 31)
                    {
                        oct3 = 31;
                        man3 = 15;
                    }
                    if (oct3 < 0)
                    {
                        oct3 = 0;
                        man3 = 0;
                    }
                }
            }
            Reg32T<PhaseNoiseBF> regSet;
            if (channel == 0)
                regSet = m_fsRegs.PhaseNoiseA;
            else
                regSet = m_fsRegs.PhaseNoiseB;
            // Field names do not follow the local numbering: the f1 coefficient goes to Ma/Na, the
            // f2 integrator constant to Mb/Nb and the scale to Mc/Nc. PhaseNoiseA/B are among the
            // sets Apply sends.
            regSet.Field(PhaseNoiseBF.Ma).Value = oct2;
            regSet.Field(PhaseNoiseBF.Na).Value = man2;
            regSet.Field(PhaseNoiseBF.Mb).Value = oct1;
            regSet.Field(PhaseNoiseBF.Nb).Value = man1;
            regSet.Field(PhaseNoiseBF.Mc).Value = oct3;
            regSet.Field(PhaseNoiseBF.Nc).Value = man3;
        }
        /// <summary>
        /// Computes the temperature in C associated with the junction temperature status.
        /// </summary>
        /// <param name="statusJ"></param>
        /// <returns></returns>
        public static double ComputeTemperature(int statusJ)
        {
            // Only the low 10 bits are used, so statusJ 512 gives about 32.0 C and 0 gives -82.57
            // C.
            double statusTemp = (int)(statusJ & 0x3ff);  // following "Spartan-6 FPGA System Monitor" guideline in user's guide
            return statusTemp * (3.906e-5 * statusTemp + 0.2038) - 82.57;
        }
        /// <summary>
        /// Converts coefficients to 17.20 bit form, store in hardware-compatible format.  Flags and reports any coefficients out of hardware range.
        /// </summary>
        /// <param name="coef">Natural coefficients in double form.</param>
        /// <param name="intCoef">Array of 32 bit integers that the coefficients are written into.  Overrange coefficient fields are clamped.</param>
        /// <param name="overrange">Reports if any coefficient was out of range [-2.0, 2.0) of hardware capability.</param>
        public static void ConvertFilterCoefToInt(double[] coef, int[] intCoef, out bool overrange)
        {
            // Scaled by 2^20 and clamped to [-2097152, 2097151], that is [-2.0, 2.0): 1.5 becomes
            // 1572864, and 2.0 is clamped to 2097151 with overrange set. Entries past the shorter
            // length keep their previous values.
            overrange = false;
            int length = Math.Min(coef.Length, intCoef.Length);

            for (int i = 0; i < length; i++)
            {
                double temp1 = Math.Round(coef[i] * 1048576.0);
                int temp2 = Math.Min(Math.Max((int)temp1, -2097152), 2097151);
                overrange |= temp2 != temp1;// Report if coef was out of range
                intCoef[i] = temp2;
            }
        }
        /// <summary>
        /// Converts coefficients to 17.20 bit form, store in hardware-compatible format.  Flags and reports any coefficients out of hardware range.
        /// </summary>
        /// <param name="coef">Natural coefficients in Complex form.</param>
        /// <param name="intCoef">Array of 32 bit integers that the coefficients are written into.  Overrange coefficient fields are clamped.</param>
        /// <param name="overrange">Reports if any coefficient was out of range [-2.0, 2.0) of hardware capability.</param>
        public static void ConvertFilterCoefToInt(Complex[] coef, int[] intCoef, out bool overrange)
        {

            overrange = false;
            // Real and imaginary parts are interleaved, so intCoef takes intCoef.Length / 2
            // complex values, and an odd last entry is never written.
            int length = Math.Min(coef.Length, intCoef.Length / 2);
            int j = 0;
            for (int i = 0; i < length; i++)
            {
                double temp1 = Math.Round(coef[i].re * 1048576.0);
                int temp2 = Math.Min(Math.Max((int)temp1, -2097152), 2097151);
                overrange |= temp2 != temp1;
                intCoef[j++] = temp2;

                temp1 = Math.Round(coef[i].im * 1048576.0);
                temp2 = Math.Min(Math.Max((int)temp1, -2097152), 2097151);
                overrange |= temp2 != temp1;
                intCoef[j++] = temp2;
            }

        }
        /// <summary>
        /// Converts coefficients to 17.20 bit form, store in hardware-compatible format.  Clamps and logs overrange coefficient values.  Returns max overrange value.
        /// </summary>
        /// <param name="coef">Natural coefficients in Complex form.</param>
        /// <param name="intCoef">Array of 32 bit integers that the coefficients are written into.  Overrange coefficient fields are clamped.</param>
        /// <param name="overrange">Reports if any coefficient was out of range [-2.0, 2.0) of hardware capability.</param>
        /// <param name="maxvalue">Returns the largest abs value of the out-of-range coefficient.</param>
        public static void ConvertFilterCoefToInt(Complex[] coef, int[] intCoef, out bool overrange, out double maxvalue)
        {
            // maxvalue starts at 1.0 and grows only on a clamped part, so it stays 1.0 when
            // nothing was out of range.
            maxvalue = 1.0;
            overrange = false;
            int length = Math.Min(coef.Length, intCoef.Length / 2);
            int j = 0;
            bool clamp;
            for (int i = 0; i < length; i++)
            {
                double temp1 = Math.Round(coef[i].re * 1048576.0);
                int temp2 = Math.Min(Math.Max((int)temp1, -2097152), 2097151);
                clamp = temp2 != temp1;
                overrange |= clamp;
                if (clamp && (Math.Abs(coef[i].re) > maxvalue))
                    maxvalue = Math.Abs(coef[i].re);
                intCoef[j++] = temp2;

                temp1 = Math.Round(coef[i].im * 1048576.0);
                temp2 = Math.Min(Math.Max((int)temp1, -2097152), 2097151);
                clamp = temp2 != temp1;
                overrange |= clamp;
                if (clamp && (Math.Abs(coef[i].im) > maxvalue))
                    maxvalue = Math.Abs(coef[i].im);
                intCoef[j++] = temp2;
            }

        }

        /// <summary>
        /// Set filter coefficient values, to be popped at next Apply.
        /// </summary>
        /// <param name="coefA">Complex values that serve as Filter A chain coefficients.</param>
        /// <param name="coefB">Complex values that serve as Filter B chain coefficients.</param>
        /// <param name="filterSelect">Selection of Filter 1 or Filter 2 for updated coefficents.</param>
        /// <returns>Reports if any coefficients were out of range.</returns>
        public bool SetFilterCoefficients(Complex[] coefA, Complex[] coefB, FeldsparFilter filterSelect)
        {
            // The pending flag is set even if both arrays are null. A null array leaves that
            // chain's cached values unchanged, and a shorter one leaves its tail unchanged.
            int[] A, B;
            if (filterSelect == FeldsparFilter.Filter1)
            {
                A = filt1ACoef;
                B = filt1BCoef;
                SetPropertyChangePending(PropertyChanged.filter1);
            }
            else
            {
                A = filt2ACoef;
                B = filt2BCoef;
                SetPropertyChangePending(PropertyChanged.filter2);
            }
            bool overrange1 = false, overrange2 = false;
            if (coefA != null)
            {
                ConvertFilterCoefToInt(coefA, A, out overrange1);
            }
            if (coefB != null)
            {
                ConvertFilterCoefToInt(coefB, B, out overrange2);
            }
            return overrange1 | overrange2;
        }
        /// <summary>
        /// Initiates the configured trigger behavior.
        /// </summary>
        /// <param name="trig">Trigger code, composed of pairs of 0x10000*s + 1<<n, where s specifies SW(1) vs. HW(0) and n is the channel #.</param>
        public void Trigger(int trig)
        {
            Trigger(mDriver, trig);
        }

        public void Trigger(IRegDriver port, int trig)
        {
            // Trig is written at once, not through Apply.
            m_fsRegs.Trig.Write(port, trig);
        }
        #endregion

        #region latency calculations

        internal static int EstimateInputFilterLatency(FilterModes mode, int tapCount)
        {
            // Only General mode is counted: TapCount 0 gives 3*8 + 6*3 + 15 = 57, and TapCount 1
            // gives 87.
            int lg2 = tapCount + 3;
            int interpolate = 1 << lg2;
            if (mode == FilterModes.General)
            {
                return 3 * interpolate + 6 * lg2 + 15;
            }
            return 0;
        }
        /// <summary>
        /// Compute latency contributions for resampler part of digital processing.
        /// </summary>
        /// <param name="delay"></param>
        /// <param name="resampleRatio"></param>
        /// <returns></returns>
        internal static double EstimateResamplerLatency(double delay, double resampleRatio)
        {
            // Example: delay 100 at ratio 2 gives (100 - 29) / 2 = 35.5; ratio 1 leaves delay
            // unchanged.
            delay -= (resampleRatio - 1.0) * 29;
            delay /= resampleRatio;
            return delay;
        }
        /// <summary>
        /// Compute latency contributions for decimation part of digital processing.
        /// </summary>
        /// <param name="delay"></param>
        /// <param name="decimations"></param>
        /// <returns></returns>
        internal static double EstimateDecimatorLatency(double delay, int decimations)
        {
            // Entries are indexed by decimation count, with counts above 5 using the last one;
            // delay 100 with 2 decimations gives (100 - 7 + 28) / 4 = 30.25.
            int[] dLatencies = { 0, 22, 28, 30, 30, 31 };
            delay -= 7.0;
            delay = (delay + dLatencies[Math.Min(decimations,5)]) * (1.0 / (1 << decimations));
            return delay;
        }
        #endregion
    }
}
