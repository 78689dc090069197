/*
 * Declares access to a latch (lock, value, element count, single and bulk set, bulk get) and two
 * enums that describe a latch's kind and how it may be accessed.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public interface ITRxModuleLatchAccess
    {
        bool Lock { get; set; }

        int NumberOfElements { get; }

        bool ContinuousDataStream { get; }

        ulong Value { get; }

        bool Set(ulong value);

        // Bulk-write support
        bool Set(ulong[] buffer);

        bool Get(ulong[] buffer);
    }

    public enum LatchType
    {
        Register,
        BitField,
        Software
    }

    /// <summary>
    /// The access values are distinct powers of two, so they combine with |; for example, RW |
    /// Buffer is 0x201. Read is another name for RO, and the largest value, 0x1000, fits the short
    /// base type.
    /// </summary>
    public enum LatchAccessType : short
    {
        None = 0x00,
        RW = 0x01,
        RO = 0x02,
        Read = RO,
        WO = 0x04,
        Feldspar = 0x08,
        Cmd = 0x10,
        Flash = 0x20,
        Event = 0x40,
        Int = 0x80,
        VolatileRw = 0x100,
        Buffer = 0x200,
        NoValueFilter = 0x400,
        NoValue = 0x800,
        NoForce = 0x1000
    }
}
