/*
 * Enumerates the sync hardware type, sync connection routing, master or slave role, trigger edge,
 * and a flags set of transmit mux routes.
 */
using System;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    public enum HardwareType
    {
        Scb = 0,
    }

    public enum SyncConnections
    {
        None = 0,
        Backplane = 1,
        FrontPanel = 2,
        /// <summary>
        /// FrontAndBack is 3, the bitwise OR of Backplane and FrontPanel, even though this enum has
        /// no Flags attribute.
        /// </summary>
        FrontAndBack = 3,
        Local = 4,
    }

    public enum SyncModes
    {
        Slave = 0,
        Master = 1,
    }

    public enum TriggerSlopes
    {
        Positive = 0,
        Negative = 1,
    }

    /// <summary>
    /// Routes combine with bitwise OR; for example, FromArb_ToFeldA | FromFeldA_ToDac is 0x000C.
    /// </summary>
    [Flags]
    public enum TxMuxConnections
    {
        None = 0x0000,
        FromProc2_ToCtrl = 0x0001,
        FromProc1_ToDram = 0x0002,
        FromArb_ToFeldA = 0x0004,
        FromFeldA_ToDac = 0x0008,
        FromDram_ToProc = 0x0100,
        FromFeldA_ToProc = 0x0200,
        FromFeldB_ToProc = 0x0400,
        FromArb_ToProc = 0x0800,
        FromProc1_ToFeldA = 0x1000,
        FromProc1_ToFeldB = 0x2000,
    }
}
