/*
 * Signature for a callback that moves length units from srcAddr to dstAddr.
 */
namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    internal delegate void MemoryMoveDelegate(int srcAddr, int dstAddr, int length);
}
