/*
 * Describes one calibration file in flash by adding four Int32 fields (ID, version, start address,
 * size in bytes) after the common directory-item fields. ReadFromNVStorage runs from the base
 * constructor that takes a stream and fills them only when the stored structure version matches;
 * otherwise they stay 0. SerializeToByteArray writes the same fields in the same order, so the two
 * must change together.
 */
using System.IO;
using System;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Service;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Base class for calibration directory entries used for programs structured calibration flash.
    /// </summary>
    internal abstract class DirectoryEntry : DirectoryItem
    {

        public DirectoryEntry(Stream reader)
            : base(reader)
        {
        }

        public DirectoryEntry()
            : base()
        {
        }

        int mFileID;
        public int FileID
        {
            get 
            {
                return mFileID; 
            }
            set 
            {
                mFileID = value; 
            }
        }

        int mFileVersion;
        public int FileVersion
        {
            get
            {
                return mFileVersion;
            }
            set
            {
                mFileVersion = value;
            }
        }

        int mFileStartAddress_FlashRegionBased;
        public int FileStartAddress
        {
            get
            {
                return mFileStartAddress_FlashRegionBased;
            }
            set
            {
                mFileStartAddress_FlashRegionBased = value;
            }
        }

        int mFileSize_Bytes;
        public int FileSize_Bytes
        {
            get
            {
                return mFileSize_Bytes;
            }
            set
            {
                mFileSize_Bytes = value;
            }
        }

        /// <summary>
        /// Wraps the inherited TimeLastModified so it can be set from outside, since the base
        /// setter is protected.
        /// </summary>
        public DateTime LastFileModificationTime
        {
            get
            {
                return TimeLastModified;
            }
            set
            {
                TimeLastModified = value;
            }
        }
        
        protected override void ReadFromNVStorage(Stream reader)
        {            
            byte[] bytes;
            int arrayOffset;
            if (ReadFromNV_CommonItems(reader, out bytes, out arrayOffset))
            {
                // arrayOffset starts just past the common fields (28 bytes: version, 16-byte hash,
                // 8-byte time), so these four reads take bytes 28 to 43 of the slot.
                mFileID = ParseFromArray_Int32(bytes, ref arrayOffset);
                mFileVersion = ParseFromArray_Int32(bytes, ref arrayOffset);
                mFileStartAddress_FlashRegionBased = ParseFromArray_Int32(bytes, ref arrayOffset);
                mFileSize_Bytes = ParseFromArray_Int32(bytes, ref arrayOffset);
            }
        }

        /// <summary>
        /// flashRegionOffset is taken by value, so the caller's offset is not advanced; the entry
        /// fills 44 bytes starting at that offset.
        /// </summary>
        public void SerializeToByteArray(byte[] byteArray, int flashRegionOffset)
        {
            base.SerializeToByteArray(byteArray, ref flashRegionOffset);
            
            CopyToByteArray_Int32(mFileID, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(mFileVersion, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(mFileStartAddress_FlashRegionBased, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(mFileSize_Bytes, byteArray, ref flashRegionOffset);
        }
    }

}
