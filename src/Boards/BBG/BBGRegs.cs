/*
 * Declares the baseband generator's command and status masks. Each member is a single bit, so
 * values combine with OR and are tested with AND.
 */
using System;
using System.Reflection.Emit;
using Agilent.MimeVia.ModuleDriver.Common.IO;


namespace  Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    [System.Flags]
    public enum SourceCommand : int
    {
        SyncAssert = 1<<0,
        ForceSyncIdle = 1<<1,
        ReseedNoiseGen = 1<<2,
        DramSpdRead = 1<<5,
        CmdAbort = 1<<6,
        AbusNext = 1<<8,
        AbusStart = 1<<9,
        AbusAbort = 1<<10,
        RfRegRead = 1<<11,
        UserEvent = 1<<28,
        SyncRefClock = 1<<29,
        UserEvent2 = 1<<30,
        /// <summary>
        /// Bit 31 is the int sign bit, so Resume equals int.MinValue and is negative.
        /// </summary>
        Resume = unchecked((int) (1<<31)),
    }

    [System.Flags]
    public enum SourceStatus : int
    {
        Trig = 1<<4,
        Run = 1<<5,
        Idle = 1<<6,
        Sync = 1<<7,
    }
}
