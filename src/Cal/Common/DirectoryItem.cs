/*
 * Base for fixed-size directory records in calibration flash. Each record is a slot of
 * MaxSizeOfDirectoryItem bytes that starts with an Int32 structure version, a 16-byte MD5 hash and
 * an 8-byte DateTime, followed by the derived class's own fields. Constructing with a stream reads
 * the slot at once through the derived ReadFromNVStorage, which calls ReadFromNV_CommonItems to
 * load the slot, detect erased flash and check the version before parsing further. Writing goes
 * through SerializeToByteArray and the CopyToByteArray helpers, and reading through the matching
 * ParseFromArray helpers; both advance a shared offset by each field's size.
 */
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Service;






namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    //////////////////////////////////////////////////////////////////////////
    //
    //  Class DirectoryItem_
    //
    //  This is the base class for how calibration directories are
    //  maintained in flash memory.
    //  Derived classes historically need to support two different
    //  types of directory items:
    //      One type contains a directory of cal files, so the user
    //      can query/see what cal files are available.
    //      The other type is focused more on a single specific cal
    //      file, providing details about that specific cal file.
    //
    //
    internal abstract class DirectoryItem
    {
        protected DateTime mTimeLastModified = DateTime.MinValue;        
        /// <summary>
        /// Fixed at 16 bytes; reads and writes move exactly this many bytes.
        /// </summary>
        protected byte[] mMD5Hash = new byte[16];

        bool m_bStructureVersionMatch;
        /// <summary>
        /// Starts true, so an item built without a stream reports unprogrammed flash and no version
        /// match.
        /// </summary>
        bool m_bFlashIsUnprogrammed = true;
        
        /// <summary>
        /// Calls the abstract ReadFromNVStorage before the derived constructor body runs, so
        /// overrides can rely only on constants and on fields of this class.
        /// </summary>
        public DirectoryItem(Stream flashReader)
        {                   
            ReadFromNVStorage(flashReader);
        }

        public DirectoryItem()
        {
        }

        public abstract int DirectoryStructureVersion { get; }

        public abstract int MaxSizeOfDirectoryItem { get; }


        protected bool ReadFromNV_CommonItems(Stream reader, 
            out byte[] bytes, 
            out int arrayOffset)
        {
            int arrayOffset_ = 0;
            bool structureVersionMatch = false;

            // Read directory item from flash, and then confirm all expected bits get deserialized
            // properly.
            byte[] tempBytes = ReadDirectoryItemContentsFromNV(reader);
            // Erased flash reads as 0xFF. Only when the first four bytes (the version field) are
            // all 0xFF is the slot treated as empty and left unparsed.
            m_bFlashIsUnprogrammed = IsFlashUnProgrammed(tempBytes);

            if (!m_bFlashIsUnprogrammed)
            {
                // On a match the hash and time are read, which leaves the offset at 28 for the
                // derived class's fields.
                if (ParseFromArray_Int32(tempBytes, ref arrayOffset_) == DirectoryStructureVersion)
                {
                    m_bStructureVersionMatch = true;

                    structureVersionMatch = true;

                    ParseFromArray_Bytes(tempBytes, mMD5Hash, ref arrayOffset_);
                    mTimeLastModified = ParseFromArray_DateTime(tempBytes, ref arrayOffset_);
                }
                else
                {
                    // Well, we might be able to read that data from the NV in a backward compatible manor.
                    // Starts system version 13.5.0
                    arrayOffset_ = 0;
                    // The retry rereads from the stream's start, so it only differs from the first
                    // read when the stream was not at position 0 on entry. It needs a seekable
                    // stream.
                    reader.Seek(0, SeekOrigin.Begin);
                    tempBytes = ReadDirectoryItemContentsFromNV(reader);
                    m_bFlashIsUnprogrammed = IsFlashUnProgrammed(tempBytes);
                    if (!m_bFlashIsUnprogrammed)
                    {
                        if (ParseFromArray_Int32(tempBytes, ref arrayOffset_) == DirectoryStructureVersion)
                        {

                            m_bStructureVersionMatch = true;

                            structureVersionMatch = true;

                            ParseFromArray_Bytes(tempBytes, mMD5Hash, ref arrayOffset_);
                            mTimeLastModified = ParseFromArray_DateTime(tempBytes, ref arrayOffset_);

                        }
                    }
                }
            }
            
            bytes = tempBytes;
            arrayOffset = arrayOffset_;

            // Callers parse their own fields only when this is true. On false the returned offset
            // may be 0 or 4, and the bytes may be erased or come from another version.
            return structureVersionMatch;
        }

        protected abstract void ReadFromNVStorage(Stream reader);

        public virtual void SerializeToByteArray(byte[] byteArray, ref int flashRegionOffset)
        {
            // The order here must mirror ReadFromNV_CommonItems: version, hash, then time, 28
            // bytes in total.
            CopyToByteArray_Int32(DirectoryStructureVersion, byteArray, ref flashRegionOffset);
            CopyToByteArray_Bytes(mMD5Hash, byteArray, ref flashRegionOffset);
            CopyToByteArray_DateTime(mTimeLastModified, byteArray, ref flashRegionOffset);
        }

        private void ValidateFlashRegionOffset(int flashRegionOffset)
        {
            // For a 128-byte slot, an offset of 0x100 passes while 0x140 throws.
            if ((flashRegionOffset % MaxSizeOfDirectoryItem) != 0)
            {
                throw new Exception(string.Format(
                    "The flash region offset for a directory item: 0x{0:x} " + 
                    "must be a multiple of 0x{1:x}.", 
                    flashRegionOffset,
                    MaxSizeOfDirectoryItem));
            }
        }

        public DateTime TimeLastModified
        {
            get
            {
                return mTimeLastModified;
            }
            protected set
            {
                mTimeLastModified = value;
            }
        }


        /// <summary>
        /// Be aware that the calculation/setting of the MD5 Hash isn't done by this class
        /// as its kind of annoying to pull the hash out of a header file.
        /// </summary>
        public byte[] MD5Hash
        {
            get
            {
                return mMD5Hash;
            }
            set
            {
                // Copies into the existing 16-byte array: a longer value throws, and a shorter one
                // replaces only the leading bytes. The getter returns that same array, so edits
                // made through it change the stored hash.
                Buffer.BlockCopy(value, 0, mMD5Hash, 0, value.Length);
            }
        }

        public bool MatchesDirectoryStructureVersionInFlash
        {
            get
            {
                return m_bStructureVersionMatch;
            }
        }

        public bool FlashIsUnProgrammed
        {
            get
            {
                return m_bFlashIsUnprogrammed;
            }
        }


        // Protected and private methods
        protected byte[] ReadDirectoryItemContentsFromNV(Stream reader)
        {
            byte[] byteArray = new byte[MaxSizeOfDirectoryItem];
            // if reader returns 0 read count, the NV must be un-programed
            // set data to be max value in 4 bytes at least
            if (reader.Read(byteArray, 0, MaxSizeOfDirectoryItem) == 0)
            {
                for (int index = 0; index < byteArray.Length; index++)
                {
                    byteArray[index] = 0xFF;
                }
            }
            return byteArray;
        }

        private bool IsFlashUnProgrammed(byte[] byteArray)
        {
            bool rc = true;

            if (byteArray == null)
            {
                return rc;
            }

            // Checks only the four bytes of the version field; a null array counts as
            // unprogrammed.
            for (int index = 0; index < 4; index++)
            {
                if (byteArray[index] != 0xFF)
                {
                    rc = false;
                    break;
                }
            }
            return rc;
        }

        protected void WriteToFlash_DateTime(FlashStreamWriter flashWriter, DateTime time)
        {
            // Writes the same 8-byte ToBinary form that CopyToByteArray_DateTime and
            // ParseFromArray_DateTime use.
            byte[] flashTimeBytes = BitConverter.GetBytes(time.ToBinary());
            flashWriter.Write(flashTimeBytes);
        }


        protected void CopyToByteArray_Int32(int value, byte[] array, ref int arrayOffset)
        {
            // BitConverter uses the host's byte order, so data written here must be read back with
            // the matching ParseFromArray helpers on a host of the same order.
            byte[] tempBytes = BitConverter.GetBytes(value);
            Buffer.BlockCopy(tempBytes, 0, array, arrayOffset, tempBytes.Length);
            arrayOffset += tempBytes.Length;
        }

        protected void CopyToByteArray_DateTime(DateTime dt, byte[] array, ref int arrayOffset)
        {
            // ToBinary keeps the DateTime's Kind, and FromBinary restores it on read.
            byte[] tempBytes = BitConverter.GetBytes(dt.ToBinary());
            Buffer.BlockCopy(tempBytes, 0, array, arrayOffset, tempBytes.Length);
            arrayOffset += tempBytes.Length;
        }

        protected void CopyToByteArray_Bytes(byte[] bytes, byte[] array, ref int arrayOffset)
        {
            Buffer.BlockCopy(bytes, 0, array, arrayOffset, bytes.Length);
            arrayOffset += bytes.Length;
        }


        protected int ParseFromArray_Int32(byte[] array, ref int offset)
        {
            int result = BitConverter.ToInt32(array, offset);
            offset += sizeof(int);
            return result;
        }

        protected DateTime ParseFromArray_DateTime( byte[] array, ref int offset)
        {
            long binVal = BitConverter.ToInt64(array, offset);
            offset += sizeof(Int64);
            return System.DateTime.FromBinary(binVal);            
        }

        protected void ParseFromArray_Bytes( byte[] src, byte[] dest, ref int srcOffset)
        {
            // Fills dest completely, so dest.Length sets how many bytes are consumed.
            Buffer.BlockCopy(src, srcOffset, dest, 0, dest.Length);
            srcOffset += dest.Length;
        }

        protected byte[] ParseFromArray_Bytes(byte[] src, int bytesToParse, ref int srcOffset)
        {
            // Unlike the overload above, this allocates a new array of bytesToParse bytes.
            byte[] dest = new byte[bytesToParse];
            Buffer.BlockCopy(src, srcOffset, dest, 0, bytesToParse);
            srcOffset += bytesToParse;
            return dest;
        }
    }
}
