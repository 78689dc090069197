/*
 * Gives named access to fixed slots of a status register array. Ten slots are exposed as plain
 * Reg32 properties, looked up on each read. Four slots are wrapped once in the constructor as
 * Reg32T bit-field views. Slots 0 through 13 are used, so the array needs at least 14 entries.
 */
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <exclude />
    internal class FeldsparStatusRegisters
    {
        private IRegister[] mRegArray;
        internal FeldsparStatusRegisters(IRegister[] statusRegArray)
        {
            mRegArray = statusRegArray;
            // The bit-field wrappers are built once here and kept in readonly fields, so they keep
            // referring to the registers that were in the array at construction.
            Overload = new Reg32T<OverloadBF>(mRegArray[0] as Reg32);
            InputFilter = new Reg32T<InputFilterBF>(mRegArray[9] as Reg32);
            OutputFilter = new Reg32T<OutputFilterBF>(mRegArray[10] as Reg32);
            UsrCk_Count = new Reg32T<UsrCk_CountBF>(mRegArray[12] as Reg32);
        }
        /// <summary>
        /// Slots 1 to 4 hold the B-side values (P2b, Db, Tb, P1b), and slots 5 to 8 hold the A-side
        /// values in the same order (P2a, Da, Ta, P1a).
        /// </summary>
        internal Reg32 P2b
        {
            get
            {
                return mRegArray[1] as Reg32;
            }
        }
        internal Reg32 P2a
        {
            get
            {
                return mRegArray[5] as Reg32;
            }
        }
        internal Reg32 P1b
        {
            get
            {
                return mRegArray[4] as Reg32;
            }
        }
        internal Reg32 P1a
        {
            get
            {
                return mRegArray[8] as Reg32;
            }
        }
        internal Reg32 Tb
        {
            get
            {
                return mRegArray[3] as Reg32;
            }
        }
        internal Reg32 Ta
        {
            get
            {
                return mRegArray[7] as Reg32;
            }
        }
        internal Reg32 Db
        {
            get
            {
                return mRegArray[2] as Reg32;
            }
        }
        internal Reg32 Da
        {
            get
            {
                return mRegArray[6] as Reg32;
            }
        }
        internal Reg32 UsrCk_ResTA
        {
            get
            {
                return mRegArray[11] as Reg32;
            }
        }
        /// <summary>
        /// Feldspar.ComputeTemperature converts a junction-temperature status value into degrees
        /// Celsius using only its low 10 bits.
        /// </summary>
        internal Reg32 JuncTemp
        {
            get
            {
                return mRegArray[13] as Reg32;
            }
		}
		internal readonly Reg32T<OverloadBF> Overload;
		internal readonly Reg32T<InputFilterBF> InputFilter;
		internal readonly Reg32T<OutputFilterBF> OutputFilter;
		internal readonly Reg32T<UsrCk_CountBF> UsrCk_Count;
    }
}
