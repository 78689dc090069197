/*
 * Declares a COM-visible contract for a set of waveform slots addressed by integer index, which
 * can be read, locked, updated or restored from a directory.
 */
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation {

    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IWaveformPack {
        
        string PackSummary { get; }

        /// <summary>
        /// Returns the slot's details through out parameters alongside a boolean result.
        /// </summary>
        bool ReadSlot(int Index, out string Status, out string Time, out string Filename, out string WaveformId);

        bool LockSlot(int Index);

        bool UpdateSlot(int Index, string Filename, string WaveformId);

        bool RestoreSlot(int Index, string DirectoryName);

    }
}
