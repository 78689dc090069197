/*
 * Pins the directory header to structure version 1 and a 128-byte slot.
 */
using System.IO;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Service;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Encapsulaton of version 1of a directory available for calibration generators supporting structured calibration flash.
    /// </summary>
    internal class DirectoryHeader_V1 : DirectoryHeader
    {
        /// <summary>
        /// Matches the entry slot size in DirectoryEntry_V1. Both are constants, so the base
        /// constructor can use them while reading flash before this class's constructor body runs.
        /// </summary>
        private const int mDirectoryHeaderStructureVersion = 1;
        
        private const int mBytesAllocatedToEachDirItem = 128;

        public DirectoryHeader_V1(Stream reader) : base(reader)
        {
        }

        public DirectoryHeader_V1()
            : base()
        {
        }

        public override int DirectoryStructureVersion
        {
            get
            {
                return mDirectoryHeaderStructureVersion;
            }
        }

        public override int MaxSizeOfDirectoryItem
        {
            get
            {
                return mBytesAllocatedToEachDirItem;
            }
        }
    }

}
