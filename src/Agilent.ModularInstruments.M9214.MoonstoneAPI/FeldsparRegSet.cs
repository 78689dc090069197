/*
 * Groups a contiguous run of registers in a shared register array so they are applied as a unit.
 * The last register of the run is written whenever any earlier one in the run changed. RegSetCFM
 * names a three-register run as modulus, fine and coarse values.
 */
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <exclude />
    internal class FeldsparRegSet
    {
        protected IRegister[] mRegArray;
        protected int mIndexFirstReg;
        protected int mIndexLastReg;
        /// <summary>
        /// firstIndex and lastIndex are both inclusive, and lastIndex is the register written last.
        /// </summary>
        internal FeldsparRegSet(IRegister[] regArray, int firstIndex, int lastIndex)
        {
            mRegArray = regArray;
            mIndexFirstReg = firstIndex;
            mIndexLastReg = lastIndex;
        }
        public void Apply(IRegDriver regDriver, bool force)
        {
            bool need_apply = force;
            for (int i = mIndexFirstReg; i < mIndexLastReg; i++)
            {
                Reg32 reg = mRegArray[i] as Reg32;
                // NeedApply is read before that register's own Apply, so the pending state is
                // recorded as it stood before the write.
                need_apply |= reg.NeedApply;
                reg.Apply(regDriver, force);
            }
            // The last register is forced out if force was set or any earlier register was
            // pending; for example, a changed Fine alone still rewrites Coarse in a RegSetCFM.
            mRegArray[mIndexLastReg].Apply(regDriver, need_apply);
        }
        public  bool NeedApply
        {
            get
            {
                for (int i = mIndexFirstReg; i <= mIndexLastReg; i++)
                {
                    if ((mRegArray[i] as Reg32).NeedApply)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

    }
    /// <exclude />
    internal class RegSetCFM : FeldsparRegSet
    {
        /// <summary>
        /// The run spans indexOfFineModulusReg through +2, so Coarse at +2 is the last register and
        /// is rewritten whenever Modulus or Fine changes.
        /// </summary>
        internal RegSetCFM(IRegister[] regArray, int indexOfFineModulusReg)
            : base(regArray, indexOfFineModulusReg, indexOfFineModulusReg + 2)
        {}
        internal Reg32 Modulus
        {
            get
            {
                return mRegArray[mIndexFirstReg] as Reg32;
            }
        }
        internal Reg32 Coarse
        {
            get
            {
                return mRegArray[mIndexFirstReg + 2] as Reg32;
            }
        }
        internal Reg32 Fine
        {
            get
            {
                return mRegArray[mIndexFirstReg + 1] as Reg32;
            }
        }
    }
}
