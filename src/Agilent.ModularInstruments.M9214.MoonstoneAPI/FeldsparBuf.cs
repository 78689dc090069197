/*
 * Names the five Feldspar buffers; the last five members are aliases that reuse the first five
 * values pairwise.
 */
namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    [System.Reflection.Obfuscation(Exclude = true)]
    enum FeldsparBuf
    {
        GateA,
        GateB,
        Filter1,
        Filter2,
        StateStatus,
        bufIngest0 = GateA,
        bufIngest1 = GateB,
        bufHQ = Filter1,
        bufPlayback = Filter2,
        bufState = StateStatus
    }
}
