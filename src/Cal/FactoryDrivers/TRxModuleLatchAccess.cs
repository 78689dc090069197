/*
 * LatchDef names a hardware register, a bit field or a software latch, and its identity rests only
 * on the composed Name. LatchBase holds a definition, a lock flag and a stream flag, and works out
 * how many bytes the latch spans, while its reads and writes do nothing. TRxModuleLatchAccess
 * sends lock queries, lock changes, reads and single-value writes to the module's service,
 * choosing the call by latch type. Set checks only the cached m_Lock, so the Lock getter or setter
 * has to run before Set can see the current lock state.
 */
using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public class LatchDef : IComparable, IComparable<LatchDef>
    {
        /// <summary>
        /// Shared instance returned by Empty, with every property at the defaults set by the
        /// parameterless constructor.
        /// </summary>
        static LatchDef s_empty = new LatchDef();
        public string Name { get; private set; }
        public string BitFieldName { get; private set; }
        public string GroupName { get; private set; }
        public string RegisterName { get; private set; }
        public LatchAccessType AccessType { get; private set; }
        public int StartBit { get; private set; }
        public int SizeInBits { get; private set; }
        public int ElementNum { get; private set; }
        public LatchType LatchType { get; private set; }

        public LatchDef()
        {
            Name = "";
            BitFieldName = "";
            GroupName = "";
            RegisterName = "";
            AccessType = LatchAccessType.Buffer;
            StartBit = 0;
            SizeInBits = 0;
            ElementNum = 0;
            LatchType = LatchType.Register;
        }

        public LatchDef(string name)
        {
            Name = name;
            BitFieldName = "";
            GroupName = "";
            RegisterName = "";
            AccessType = LatchAccessType.Buffer;
            StartBit = 0;
            SizeInBits = 0;
            ElementNum = 0;
            LatchType = LatchType.Register;
        }

        /// <summary>
        /// Name is composed by type: for Register with regName "CTRL", an empty name gives "CTRL"
        /// and name "GAIN" gives "CTRL-GAIN"; BitField always joins them, so an empty name gives
        /// "CTRL-"; Software uses name alone.
        /// </summary>
        public LatchDef(string name, string groupName, string regName, LatchAccessType access, int startBit, int sizeInBits, int elementNum, LatchType latchType)
        {
            switch ((latchType))
            {      
                case LatchType.Register:
                    if (string.IsNullOrEmpty(name))
                        Name = regName;
                    else
                        Name = string.Format("{0}-{1}", regName, name);
                    break;
                case LatchType.BitField:
                    Name = string.Format("{0}-{1}", regName, name);
                    break;
                case LatchType.Software:
                    Name = name;
                    break;
            }
            // The raw name is kept for every type, because the service's field calls take the bit
            // field name apart from the register name.
            BitFieldName = name;
            GroupName = groupName;
            RegisterName = regName;
            AccessType = access;
            StartBit = startBit;
            SizeInBits = sizeInBits;
            ElementNum = elementNum;
            LatchType = latchType;
        }

        /// <summary>
        /// Hashes only Name, matching Equals, so two definitions with the same composed name fall
        /// into the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Requires the exact runtime type, so a subclass instance is never equal to a plain
            // LatchDef with the same Name.
            if (this.GetType() != obj.GetType()) return false;

            LatchDef other = (LatchDef)obj;
            // Only Name is compared; definitions that differ in start bit, size or access type but
            // share a composed name count as equal.
            if (!this.Name.Equals(other.Name)) return false;

            return true;
        }

        /// <summary>
        /// object.Equals handles null on either side before calling the override, so two nulls are
        /// equal and a null never reaches Equals.
        /// </summary>
        public static bool operator ==(LatchDef item1, LatchDef item2)
        {
            return object.Equals(item1, item2);
        }

        public static bool operator !=(LatchDef item1, LatchDef item2)
        {
            return !(item1 == item2);
        }

        public override string ToString()
        {
            return Name;
        }

        public static LatchDef Empty { get { return s_empty; } }

        #region IComparable Members

        /// <summary>
        /// The non-generic path casts obj to LatchDef, so passing any other type throws
        /// InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return ((IComparable<LatchDef>)this).CompareTo((LatchDef)obj);
        }

        #endregion

        #region IComparable<LatchDef> Members

        int IComparable<LatchDef>.CompareTo(LatchDef rhs)
        {
            // String.CompareTo is culture-sensitive, so the sort order of names follows the
            // current culture and is not ordinal.
            return Name.CompareTo(rhs.Name);
        }

        #endregion
    }

    /// <summary>
    /// Lets a list of LatchDef be sorted through the explicit IComparable&lt;LatchDef&gt;
    /// implementation, by Name.
    /// </summary>
    public class LatchDefComparer : IComparer<LatchDef>
    {
        #region IComparer<LatchDef> Members

        public int Compare(LatchDef x, LatchDef y)
        {
            return ((IComparable<LatchDef>)x).CompareTo(y);
        }

        #endregion
    }

    public class LatchBase : ITRxModuleLatchAccess
    {
        protected LatchDef m_LatchDef;
        private bool m_ContinuousDataStream;
        protected bool m_Lock;
        protected int m_NumberOfBytes;

        public LatchBase()
        {
            m_Lock = false;
            m_ContinuousDataStream = false;
            // With an empty definition, both NumberOfBytes and NumberOfElements come out as 0.
            m_LatchDef = new LatchDef();
            m_NumberOfBytes = 0;
        }

        public LatchBase(LatchDef ld)
        {
            m_Lock = false;
            m_ContinuousDataStream = false;
            this.m_LatchDef = ld;
            // Rounds bits up to whole bytes: 12 bits gives 12/8 = 1 with remainder 4, so 2 bytes;
            // 16 bits gives exactly 2; 0 bits gives 0.
            m_NumberOfBytes = ld.SizeInBits / 8;
            if (ld.SizeInBits % 8 != 0)
                m_NumberOfBytes++;
        }
        #region ILatchAccess Members

        /// <summary>
        /// In the base class this only stores the flag; it is virtual so a derived class can read
        /// and change the real lock state instead.
        /// </summary>
        public virtual bool Lock
        {
            get
            {
                return m_Lock;
            }
            set
            {
                m_Lock = value;
            }
        }

        public bool ContinuousDataStream
        {
            get
            {
                return m_ContinuousDataStream;
            }
            set
            {
                m_ContinuousDataStream = value;
            }
        }

        public int NumberOfBytes
        {
            get
            {
                return m_NumberOfBytes;
            }
        }

        public int NumberOfElements
        {
            get
            {
                return m_LatchDef.ElementNum;
            }
        }

        /// <summary>
        /// The base class has no hardware behind it: Value reads 0, and every Set and Get below
        /// returns false to signal that nothing was done.
        /// </summary>
        public virtual ulong Value
        {
            get
            {
                return 0;
            }
        }

        public virtual bool Set(ulong value)
        {
            return false;
        }

        public virtual bool Set(ulong[] buffer)
        {
            return false;
        }

        public virtual bool Get(ulong[] buffer)
        {

            return false;
        }

        #endregion
    }

    /// <summary>
    /// The module is supplied at construction, and every property and method below goes through its
    /// Service.
    /// </summary>
    public class TRxModuleLatchAccess : LatchBase
    {
        ModularInstruments.IModule m_module;
              
        public TRxModuleLatchAccess(LatchDef ld, ModularInstruments.IModule module)
            : base(ld)
        {            
            m_module = module;
        }


        public override bool Lock
        {
            get
            {
                // Every read asks the service afresh and overwrites the cached m_Lock, and Set
                // later relies on that cached flag.
                switch (m_LatchDef.LatchType)
                {

                    case LatchType.Register:
                        m_Lock = m_module.Service.RegisterLockedByName(m_LatchDef.GroupName, m_LatchDef.RegisterName);
                        break;

                    case LatchType.BitField:
                        m_Lock = m_module.Service.FieldLocked(m_LatchDef.GroupName, m_LatchDef.RegisterName, m_LatchDef.BitFieldName);
                        break;

                    case LatchType.Software:
                        // Software latches are looked up by the full Name, while registers and
                        // fields are looked up by group, register and, for fields, bit field name.
                        m_Lock = m_module.Service.GetSoftwareLatchLockStatus(m_LatchDef.Name);
                        break;

                    default:
                        m_Lock = false;
                        break;
                }

                return m_Lock;
            }
            set
            {
                // The cache is updated only after the service call for that type has been made;
                // for an unrecognised latch type, neither the service nor m_Lock changes.
                ModularInstruments.IModuleService service = m_module.Service;
                switch (m_LatchDef.LatchType)
                {

                    case LatchType.Register:
                        if (value == true)
                            service.LockRegisterByName(m_LatchDef.GroupName, m_LatchDef.RegisterName);
                        else
                            service.UnlockRegisterByName(m_LatchDef.GroupName, m_LatchDef.RegisterName);
                        m_Lock = value;
                        break;
                    case LatchType.BitField:
                        if (value == true)
                            service.LockField(m_LatchDef.GroupName, m_LatchDef.RegisterName, m_LatchDef.BitFieldName);
                        else
                            service.UnlockField(m_LatchDef.GroupName, m_LatchDef.RegisterName, m_LatchDef.BitFieldName);
                        m_Lock = value;
                        break;

                    case LatchType.Software:
                        service.SetSoftwareLatchLockStatus(m_LatchDef.Name, value);
                        m_Lock = value;
                        break;
                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// Reads the live value from the service every time, with nothing cached, and casts the
        /// service result to ulong; any other latch type reads 0.
        /// </summary>
        public override ulong Value
        {
            get
            {
                switch (m_LatchDef.LatchType)
                {

                    case LatchType.Register:
                        return (ulong)m_module.Service.ReadRegisterByName(m_LatchDef.GroupName, m_LatchDef.RegisterName);

                    case LatchType.BitField:
                        return (ulong)m_module.Service.ReadField(m_LatchDef.GroupName, m_LatchDef.RegisterName, m_LatchDef.BitFieldName);

                    case LatchType.Software:
                        return (ulong)m_module.Service.ReadSoftwareLatchValue(m_LatchDef.Name);

                    default:
                        break;
                }
                return 0;
            }
        }

        public override bool Set(ulong value)
        {
            // Only the cached flag is checked here: a locked latch returns true without writing,
            // so the caller sees success. A lock applied elsewhere is not seen until Lock is read
            // or set.
            if (m_Lock == true)
                return true;

            switch (m_LatchDef.LatchType)
            {
                case LatchType.Register:
                    // The value is cast to long; in the default unchecked context, values above
                    // long.MaxValue reach the service as negative numbers.
                    m_module.Service.WriteRegisterByName(m_LatchDef.GroupName, m_LatchDef.RegisterName, (long)value, true);
                    break;

                case LatchType.BitField:
                    m_module.Service.WriteField(m_LatchDef.GroupName, m_LatchDef.RegisterName, m_LatchDef.BitFieldName, (long)value);
                    break;

                case LatchType.Software:
                    m_module.Service.WriteSoftwareLatchValue(m_LatchDef.Name, (long)value, true);
                    break;

                default:
                    break;
            }

            // True is returned even when the latch type matched no case and nothing was written.
            return true;
        }

        /// <summary>
        /// A locked latch reports true, and an unlocked one reports false; in neither case is the
        /// buffer written.
        /// </summary>
        public override bool Set(ulong[] buffer)
        {
            if (m_Lock == true)
                return true;

            return false;
        }

        /// <summary>
        /// Always reports false and leaves the buffer unchanged.
        /// </summary>
        public override bool Get(ulong[] buffer)
        {
            return false;
        }
    }
}
