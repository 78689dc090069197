/*
 * Fixes the directory-entry layout at structure version 1, with a 128-byte slot per item.
 */
using System.IO;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Service;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Encapsulation of the first version of calibration directory entries in the structured calibration flash.
    /// </summary>
    internal class DirectoryEntry_V1 : DirectoryEntry
    {
        /// <summary>
        /// Both values are constants, so they are valid when the base constructor reads flash
        /// before this class's constructor body runs. The version is compared with the first Int32
        /// in the slot.
        /// </summary>
        private const int mDirectoryEntryStructureVersion = 1;
        private const int mBytesAllocatedToEachDirItem = 128;

        public override int DirectoryStructureVersion
        {
            get
            {
                return mDirectoryEntryStructureVersion;
            }
        }

        public override int MaxSizeOfDirectoryItem
        {
            get
            {
                return mBytesAllocatedToEachDirItem;
            }
        }


        public DirectoryEntry_V1(Stream reader) : base(reader)
        {
        }

        public DirectoryEntry_V1()
            : base()
        {
        }
    }

}
