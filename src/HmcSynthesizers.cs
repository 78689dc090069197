using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Base of the Hittite fractional-N PLL synthesiser drivers (HMC704, HMC83x). It turns a requested frequency into the
    /// chip's integer/fractional divider words and hands the SPI words to the board through ApplyLoHook.
    /// SPI word: bit 31 read(1)/write(0), bits 29..24 register address, bits 23..0 data.
    /// </summary>
    public abstract class AbstractHMCBase
    {
        /// <summary>Direction of an SPI access.</summary>
        public enum RW
        {
            /// <summary>
            /// These values are the bit-31 value of the SPI word.
            /// </summary>
            W = 0,
            R = 1
        }

        #region Registers
        protected const int REG_RST = 0x01;
        protected const int REG_REFDIV = 0x02;
        protected const int REG_NINT = 0x03;
        protected const int REG_NFRAC = 0x04;
        protected const int REG_VCO_SPI = 0x05;
        protected const int REG_SD_CFG = 0x06;
        protected const int REG_LOCK_DETECT = 0x07;
        protected const int REG_CHARGE_PUMP = 0x09;
        protected const int REG_AUTOCAL = 0x0A;
        /// <summary>
        /// This is the width of the fractional word, so one NFRAC step is the phase detector
        /// frequency / 2^24, about 2.98 Hz at 50 MHz.
        /// </summary>
        protected const int FRAC_BITS = 24;
        #endregion

        #region Member Variables
        private double m_VCOFrequency;
        private int m_Nint;
        private int m_Nfrac;
        private bool m_ChargePumpHigh;
        private List<int> m_LastApplied;
        #endregion

        protected AbstractHMCBase()
        {
            // These defaults give a reference divider of 2.
            InputRefFrequency = 100e6;
            PhaseDetectFrequcy = 50e6;
            RegDataList = new List<int>();
        }

        /// <summary>Reference input frequency in Hz.</summary>
        public double InputRefFrequency { get; set; }

        /// <summary>Phase detector frequency in Hz (reference divided by R).</summary>
        public double PhaseDetectFrequcy { get; set; }

        /// <summary>
        /// Requested output frequency in Hz (the sign carries a reversed LO); setting it computes the divider words.
        /// </summary>
        public double VCOFrequency
        {
            get { return m_VCOFrequency; }
            set
            {
                m_VCOFrequency = value;
                // The sign is dropped for the divider math. It is kept in m_VCOFrequency and
                // reapplied by VCOFrequencyNormalized.
                FundamentalFreq = ToFundamental(Math.Abs(value));
                double n = FundamentalFreq / PhaseDetectFrequcy;
                m_Nint = (int)Math.Floor(n);
                // Example: 3.21e9 / 50e6 = 64.2, so Nint = 64 and Nfrac = round(0.2 * 16777216) =
                // 3355443.
                m_Nfrac = (int)Math.Round((n - m_Nint) * (1 << FRAC_BITS));
                // Rounding can reach 2^24 when the fraction is just below 1. The carry into Nint
                // keeps Nfrac within its 24 bits.
                if (m_Nfrac == (1 << FRAC_BITS))
                {
                    m_Nint++;
                    m_Nfrac = 0;
                }
            }
        }

        /// <summary>The frequency the VCO itself runs at for the requested output, in Hz.</summary>
        public double FundamentalFreq { get; private set; }

        /// <summary>Integer part of the feedback divider.</summary>
        public int Nint { get { return m_Nint; } }

        /// <summary>The output frequency the divider words really give, in Hz, with the sign of the request.</summary>
        public double VCOFrequencyNormalized
        {
            get
            {
                // Continuing the example, 3355443 gives 0.19999998, so the frequency delivered is
                // about 0.6 Hz below 3.21e9 and ErrorFreq is about -0.6.
                double fundamental = (m_Nint + (double)m_Nfrac / (1 << FRAC_BITS)) * PhaseDetectFrequcy;
                return (m_VCOFrequency < 0 ? -1 : 1) * FromFundamental(fundamental);
            }
        }

        /// <summary>Difference between the frequency given and the one requested, in Hz.</summary>
        public double ErrorFreq { get { return VCOFrequencyNormalized - m_VCOFrequency; } }

        /// <summary>Lock state as the board's lock-detect events last reported it.</summary>
        public bool UnLocked { get; set; }

        /// <summary>The board's sending of RegDataList to the chip.</summary>
        public Action ApplyLoHook { get; set; }

        /// <summary>The stored VCO switch (band) setting for a fundamental frequency, used when auto-calibration is off.</summary>
        public Func<double, int> QueryVcoCalDataHook { get; set; }

        /// <summary>The SPI words of the last Apply.</summary>
        public List<int> RegDataList { get; protected set; }

        /// <summary>The SPI words that bring the chip to its initial state.</summary>
        public List<int> InitRegValue
        {
            get
            {
                // Order: reset first, then the reference divider, the sigma-delta configuration
                // and the charge pump, with the tuning words last.
                var words = new List<int>
                {
                    CombineLOData(RW.W, REG_RST, 0x000002),
                    CombineLOData(RW.W, REG_REFDIV, ReferenceDivider),
                    CombineLOData(RW.W, REG_SD_CFG, 0x200B4A),
                    CombineLOData(RW.W, REG_CHARGE_PUMP, ChargePumpWord),
                };
                words.AddRange(TuningWords());
                return words;
            }
        }

        /// <summary>
        /// Builds one SPI word.
        /// </summary>
        public int CombineLOData(RW rw, int address, int data)
        {
            // A read sets bit 31, so its word is a negative int. The address is masked to 6 bits
            // and the data to 24 bits; wider values are cut off.
            return ((int)rw << 31) | ((address & 0x3F) << 24) | (data & 0xFFFFFF);
        }

        /// <summary>
        /// Sends the divider words of the current frequency through ApplyLoHook when they changed, or always when forced.
        /// </summary>
        public virtual void Apply(bool force = false)
        {
            var words = new List<int> { CombineLOData(RW.W, REG_REFDIV, ReferenceDivider) };
            words.AddRange(TuningWords());
            // The first Apply always sends because m_LastApplied starts null. Words sent by
            // EnableUnlockEvent and ChangeChargePump do not update m_LastApplied.
            if (!force && m_LastApplied != null && m_LastApplied.SequenceEqual(words))
            {
                return;
            }
            m_LastApplied = words;
            Send(words);
        }

        /// <summary>
        /// Routes lock detect to the lock-detect output, so that a loss of lock raises the board's event.
        /// </summary>
        public void EnableUnlockEvent()
        {
            Send(new List<int> { CombineLOData(RW.W, REG_LOCK_DETECT, 0x00094D) });
        }

        /// <summary>
        /// Selects the high (true) or normal charge-pump current.
        /// </summary>
        public void ChangeChargePump(bool high)
        {
            m_ChargePumpHigh = high;
            Send(new List<int> { CombineLOData(RW.W, REG_CHARGE_PUMP, ChargePumpWord) });
        }

        protected int ReferenceDivider
        {
            // Uses the rounded ratio, never below 1; the defaults of 100 MHz / 50 MHz give 2.
            get { return Math.Max(1, (int)Math.Round(InputRefFrequency / PhaseDetectFrequcy)); }
        }

        protected int ChargePumpWord
        {
            get { return m_ChargePumpHigh ? 0x547FFF : 0x403264; }
        }

        /// <summary>The words that set the dividers for the current frequency.</summary>
        protected virtual List<int> TuningWords()
        {
            return new List<int>
            {
                CombineLOData(RW.W, REG_NINT, m_Nint),
                CombineLOData(RW.W, REG_NFRAC, m_Nfrac),
            };
        }

        /// <summary>The VCO frequency for an output frequency.</summary>
        protected virtual double ToFundamental(double output)
        {
            return output;
        }

        /// <summary>The output frequency for a VCO frequency.</summary>
        protected virtual double FromFundamental(double fundamental)
        {
            return fundamental;
        }

        private void Send(List<int> words)
        {
            // Set before the hook runs, because the hook sends RegDataList.
            RegDataList = words;
            if (ApplyLoHook != null)
            {
                ApplyLoHook();
            }
        }
    }

    /// <summary>
    /// HMC83x PLL with integrated VCO: a 1.5 - 3 GHz fundamental, an output divider (1 or even 2..62), and VCO band
    /// auto-calibration that can be replaced by a stored switch setting.
    /// </summary>
    public abstract class AbstractHMC83X : AbstractHMCBase
    {
        protected const double FUNDAMENTAL_MIN = 1.5e9;
        protected const double FUNDAMENTAL_MAX = 3.0e9;
        private const int VCO_REG_TUNING = 0x0;
        private const int VCO_REG_DIVIDER = 0x2;

        protected AbstractHMC83X()
        {
            AutoCal = true;
            OutputDivider = 1;
        }

        /// <summary>Whether the chip selects its VCO band itself; if not, QueryVcoCalDataHook gives it.</summary>
        public bool AutoCal { get; set; }

        /// <summary>The output divider of the current frequency.</summary>
        public int OutputDivider { get; protected set; }

        protected override double ToFundamental(double output)
        {
            OutputDivider = 1;
            // A zero request leaves the divider at 1 and the fundamental at 0.
            if (output > 0)
            {
                // The divider steps through 1, 2, 4, ..., 62 until the VCO reaches 1.5 GHz.
                // Example: 100 MHz gives divider 16 and a 1.6 GHz VCO. Below about 24.2 MHz the
                // cap at 62 leaves the VCO under its minimum.
                while (output * OutputDivider < FUNDAMENTAL_MIN && OutputDivider < 62)
                {
                    OutputDivider = OutputDivider == 1 ? 2 : OutputDivider + 2;
                }
            }
            return output * OutputDivider;
        }

        protected override double FromFundamental(double fundamental)
        {
            return fundamental / OutputDivider;
        }

        protected override List<int> TuningWords()
        {
            var words = new List<int>
            {
                CombineLOData(RW.W, REG_VCO_SPI, VcoSubsystemWord(VCO_REG_DIVIDER, OutputDivider)),
                CombineLOData(RW.W, REG_AUTOCAL, AutoCal ? 0x002205 : 0x002A05),
            };
            // The stored band setting is sent only when auto-calibration is off and a hook is set.
            if (!AutoCal && QueryVcoCalDataHook != null)
            {
                words.Add(CombineLOData(RW.W, REG_VCO_SPI, VcoSubsystemWord(VCO_REG_TUNING, QueryVcoCalDataHook(FundamentalFreq))));
            }
            // The divider words come after the VCO subsystem settings.
            words.AddRange(base.TuningWords());
            return words;
        }

        private static int VcoSubsystemWord(int vcoRegister, int value)
        {
            // The 9-bit value sits in bits 15..7 and the VCO register in bits 6..3. Example:
            // register 2 with divider 16 gives 0x810.
            return ((value & 0x1FF) << 7) | ((vcoRegister & 0xF) << 3);
        }
    }
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards
{
    /// <summary>HMC704: fractional-N PLL for an external VCO, which runs at the output frequency.</summary>
    public class HMC704 : AbstractHMCBase
    {
    }

    /// <summary>HMC830: PLL with integrated VCO, 25 MHz - 3 GHz output.</summary>
    public class HMC830 : AbstractHMC83X
    {
    }

    /// <summary>The HMC830 as the receiver's downconverter fits it; programmed as the HMC830.</summary>
    public class HMC830R : HMC830
    {
    }

    /// <summary>HMC833: PLL with integrated VCO, 25 MHz - 6 GHz output; above 3 GHz the doubler follows the VCO.</summary>
    public class HMC833 : AbstractHMC83X
    {
        protected override double ToFundamental(double output)
        {
            // Above 3 GHz the doubler is used with divider 1, so a 5 GHz request runs the VCO at
            // 2.5 GHz.
            if (output > FUNDAMENTAL_MAX)
            {
                OutputDivider = 1;
                m_Doubler = true;
                return output / 2;
            }
            // FromFundamental relies on this flag from the latest ToFundamental, so it is cleared
            // for every lower request.
            m_Doubler = false;
            return base.ToFundamental(output);
        }

        protected override double FromFundamental(double fundamental)
        {
            return m_Doubler ? fundamental * 2 : base.FromFundamental(fundamental);
        }

        private bool m_Doubler;
    }

    /// <summary>The HMC833 as the receiver's downconverter fits it; programmed as the HMC833.</summary>
    public class HMC833R : HMC833
    {
    }
}
