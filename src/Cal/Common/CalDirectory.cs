#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

#endregion

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    // //---------------------------------------------------------------------
    /// <summary>
    /// The Directory keeps track of all of the files stored in the NVStorage.
    /// There is a single DirectoryHeader entry ({DirectoryStructureVersion + nominal flags}) 
    /// at the start of the directory.  It is immediately followed by a listing of all
    /// DirectoryEntries (i.e. files) stored in non-volatile memory.
    /// </summary>
    internal class CalDirectory : Dictionary<int, DirectoryEntry>
    {
        #region Data members

        /// <summary>
        /// Null until ReadDirectoryFromNVStorage runs; DirectorySize_Bytes and both read and write
        /// depend on it.
        /// </summary>
        private DirectoryHeader mDirHeader;
        protected string mName;
        private int mTotalFileSystemSize_Bytes;

        #endregion


        #region Construction

        /// <summary>
        /// Creates a cal directory with the given name
        /// </summary>
        /// <param name="name">The cal directory name</param>
        public CalDirectory(string name)
        {
            mName = name;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// This shouldn't be used: use the indexer instead.
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="dirEntry"></param>
        public new void Add(int fileID, DirectoryEntry dirEntry)
        {
            // Because this hides Add with new rather than overriding it, a caller holding a
            // Dictionary<int, DirectoryEntry> reference reaches the base Add instead.
            throw new NotImplementedException("use item instead.");
        }

        /// <summary>
        /// The total size of all files in the file system.
        /// </summary>
        public int FileSystemSize
        {
            get
            {
                return mTotalFileSystemSize_Bytes;
            }
        }
        #endregion Properties

        protected void ReadDirectoryFromNVStorage(bool bIgnoreDataInFlash, Stream stream)
        {
            // Clear first, so no entries from an earlier read survive any of the paths below.
            Clear();

            //bIgnoreDataInFlash is ONLY true when making a new, clean directory
            if (bIgnoreDataInFlash)
            {
                mDirHeader = new DirectoryHeader_V1();
            }
            else
            {
                //Create a DirectoryHeader object from what is stored on the device.
                //This object models what is stored in the flash memory, and mirrors
                //what we want the flash memory to look like.
                mDirHeader = new DirectoryHeader_V1(stream);

                //If the flash is unprogrammed, all we can do is return
                if (mDirHeader.FlashIsUnProgrammed)
                {
                    // Unprogrammed flash leaves the directory empty, with the header already read.
                    return;
                }

                // Only corruption is caught, and it leaves the directory empty instead of failing.
                // Other exceptions, such as a duplicate FileID from base.Add, propagate.
                try
                {
                    //Do a quick initial check to see if the directory structure version in the directory header (object) matches that in flash.
                    //This will simply confirm the location the directory information is stored in the flash is what the software expects.
                    if (!mDirHeader.MatchesDirectoryStructureVersionInFlash)
                    {
                        throw new CalDirectoryCorruptedException(DirCorruptExceptionString("The directory area is programmed but the DirectoryStructure version is unrecognized."));
                    }

                    ReadDirectoryEntriesFromNVStorage(stream);
                }
                catch (CalDirectoryCorruptedException)
                {
                    //Something went wrong reading the directory from flash... completely clear the directory
                    Clear();
                }
            }
        }

        /// <summary>
        /// This only includes the size required to store the directory itself. (no cal files)
        /// NOTE: the extra one is for the directory header itself.
        /// </summary>
        protected int DirectorySize_Bytes
        {
            get
            {
                // Example: 3 entries with 64-byte items give (3 + 1) * 64 = 256 bytes.
                return (Count + 1) * mDirHeader.MaxSizeOfDirectoryItem;
            }
        }

        protected void WriteDirectoryToFlash(Stream flashStreamWriter)
        {
            //Determine the amount of memory required to hold all of the directory information.
            int totalSize_Bytes = DirectorySize_Bytes;
            // Layout: slot 0 holds the header and slots 1..n hold the entries, each
            // MaxSizeOfDirectoryItem bytes. Bytes not written by serialization stay 0xff.
            byte[] wholeDirectoryByteArray = new byte[totalSize_Bytes];

            //Fill the whole directory area with 0xff before the header and entries are serialized into it.
            for (int i = 0; i < totalSize_Bytes; i++)
            {
                wholeDirectoryByteArray[i] = 0xff;
            }

            Dictionary<int, DirectoryEntry>.ValueCollection entries = this.Values;

            int numBytesInDirEntry = mDirHeader.MaxSizeOfDirectoryItem;
            int byteIndex = numBytesInDirEntry;  //Initially skip past the header data.

            foreach (DirectoryEntry dirEntry in entries)
            {
                //Put all of the directory data into a single buffer. //This is ok since they are all the same size.
                dirEntry.SerializeToByteArray(wholeDirectoryByteArray, byteIndex);
                byteIndex += numBytesInDirEntry; //Increment the next index by the universally set size of the dir header.
            }
            // The count must be set before the first header serialization, because bytes of the
            // header past offset 20 are covered by the hash.
            this.mDirHeader.NumDirectoryEntries = entries.Count;

            //Tell the Header about the number of DirectoryEntries that are about to be written 
            //and then put its data into the buffer (w/o the hash in that buffer).
            mDirHeader.SerializeToByteArray(wholeDirectoryByteArray, 0, true);

            //Hash the directory contents (starting after the first 20 bytes of the header).
            MD5 hashFunction = MD5.Create();
            // The first 20 bytes are left out of the hash, so the stored hash must lie within
            // them. ReadDirectoryEntriesFromNVStorage hashes the same range, so both must change
            // together.
            byte[] directoryDataHash = hashFunction.ComputeHash(wholeDirectoryByteArray, 20, wholeDirectoryByteArray.Length - 20);
            hashFunction.Dispose();

            //Tell the directory about its MD5 hash of its contents (not including the header data)
            this.mDirHeader.MD5Hash = directoryDataHash;

            //Update the header again now that the Hash is set.
            mDirHeader.SerializeToByteArray(wholeDirectoryByteArray, 0, false);

            //Now that all of the data and hash are set, write it to the file.
            flashStreamWriter.Seek(0, SeekOrigin.Begin);
            // Truncating discards all file data after the directory. Files must therefore be
            // written after this call, as WriteToNvStorage does.
            flashStreamWriter.SetLength(0);
            flashStreamWriter.Write(wholeDirectoryByteArray, 0, wholeDirectoryByteArray.Length);

            return;
        }

        /// <summary>
        /// Compares the bytes in the 2 arrays.  If they do not have the same contents and length,
        /// returns false.
        /// </summary>
        protected bool ByteArraysAreEqual(byte[] a, byte[] b)
        {
            // Compare sizes
            if (a.Length != b.Length)
            {
                return false;
            }

            // Compare data
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            // Byte arrays are equal
            return true;
        }      

        private void ReadDirectoryEntriesFromNVStorage(Stream reader)
        {
            DirectoryEntry_V1 dirEntry = null;

            //Get the number of bytes in flash from the 1st directory entry.
            //NumBytesInDirEntry * (NumDirectoryEntries + 1 for the dir header)
            int totalNumBytes = (this.mDirHeader.NumDirectoryEntries + 1) * this.mDirHeader.MaxSizeOfDirectoryItem;

            // For a non-positive size nothing is read, and FileSystemSize keeps its previous
            // value.
            if (totalNumBytes > 0)
            {
                //Read in the number of bytes in the contiguous block of flash holding all dir entries - including the directory header.
                reader.Seek(0, SeekOrigin.Begin);
                byte[] totalByteArray = new byte[totalNumBytes];
                reader.Read(totalByteArray, 0, totalNumBytes);

                //Hash the data starting after the first 20 bytes of the header
                MD5 hashFunction = MD5.Create();
                byte[] directoryDataHash = hashFunction.ComputeHash(totalByteArray, 20, totalNumBytes - 20);
                hashFunction.Dispose();

                //Make sure that hash was stored correctly
                if (!ByteArraysAreEqual(directoryDataHash, this.mDirHeader.MD5Hash))
                {
                    throw new CalDirectoryCorruptedException(DirCorruptExceptionString("Directory hash stored in flash does not match computed."));
                }

                //Skip past the directory header to the first directory item.
                reader.Seek(this.mDirHeader.MaxSizeOfDirectoryItem, SeekOrigin.Begin);
                for (int i = 0; i < this.mDirHeader.NumDirectoryEntries; i++)    //Number of DirectoryEntries (i.e. the number of files stored in flash)
                {
                    //Deserialize the directory
                    dirEntry = new DirectoryEntry_V1(reader);

                    //Validate the directory
                    if (!dirEntry.MatchesDirectoryStructureVersionInFlash)
                    {
                        throw new CalDirectoryCorruptedException(DirCorruptExceptionString("DirectoryEntry/DirectoryStructure version mismatch."));
                    }

                    //Add the dir entry to our internal directory dictionary - note base.Add to get around new.Add exception above
                    base.Add(dirEntry.FileID, dirEntry);   
 
                } //for iterating the directory entries.

                //Use the last dir entry to compute the total filesystem size used.  If there are no dir entries,
                //the total file system size used is zero.
                if (dirEntry != null)
                {
                    // This relies on the last stored entry having the highest address, which holds
                    // for a directory written by WriteToNvStorage. Example: start 4096 and size
                    // 1000 give 5096. Padding after that file is not counted.
                    this.mTotalFileSystemSize_Bytes = dirEntry.FileStartAddress + dirEntry.FileSize_Bytes;
                }
                else
                {
                    this.mTotalFileSystemSize_Bytes = 0;
                }
            }
        }

        private string DirCorruptExceptionString(string suffix)
        {
            return string.Format("{0} Directory Corruption.\n", Name) + suffix;
        }
    }
}
