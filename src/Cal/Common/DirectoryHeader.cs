/*
 * Directory header that stores how many entries follow. The count is written after the common
 * directory-item fields and read back only when the stored structure version matches.
 */
using System.IO;
using System;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Service;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Base class encapsulating creating, managing, and updating directories for calibrations supporting structured calibration flash.
    /// </summary>
    internal abstract class DirectoryHeader : DirectoryItem
    {
        /// <summary>
        /// Stays 0 when flash is unprogrammed or holds another structure version.
        /// </summary>
        int mNumDirectoryEntries;
        
        public DirectoryHeader(Stream reader)
            : base(reader)
        {
        }

        public DirectoryHeader()
            : base()
        {
        }

        

        public int NumDirectoryEntries
        {
            get
            {
                return mNumDirectoryEntries;
            }            
            set
            {
                mNumDirectoryEntries = value;
            }
        }

        public void SerializeToByteArray(byte[] byteArray, int flashRegionOffset, bool bUpdateTimeToNow)
        {
            // The timestamp is set before the base fields are written, so the serialized header
            // carries the current local time. The count then lands at bytes 28 to 31 past
            // flashRegionOffset.
            if (bUpdateTimeToNow)
            {
                TimeLastModified = DateTime.Now;
            }

            base.SerializeToByteArray(byteArray, ref flashRegionOffset);
            
            CopyToByteArray_Int32(mNumDirectoryEntries, byteArray, ref flashRegionOffset);
        }

        protected override void ReadFromNVStorage(Stream reader)
        {
            byte[] bytes;
            int arrayOffset;
            if (ReadFromNV_CommonItems(reader, out bytes, out arrayOffset))
            {
                mNumDirectoryEntries = ParseFromArray_Int32(bytes, ref arrayOffset);
            }            
        }
    }

}
