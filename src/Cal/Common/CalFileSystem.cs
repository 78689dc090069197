using System;
using System.IO;
using Agilent.ModularInstruments.Core.Utility;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal class CalFileSystemException : Exception
    {
        public CalFileSystemException() : base() { }
        public CalFileSystemException(string msg) : base(msg) { }
        public CalFileSystemException(string msg, Exception inner) : base(msg, inner) { }
    }

    internal class CalFileDataException : Exception
    {
        public CalFileDataException() : base() { }
        public CalFileDataException(string msg) : base(msg) { }
        public CalFileDataException(string msg, Exception inner) : base(msg, inner) { }
    }

    internal class CalFileVersionException : Exception
    {
        public CalFileVersionException() : base() { }
        public CalFileVersionException(string msg) : base(msg) { }
        public CalFileVersionException(string msg, Exception inner) : base(msg, inner) { }
    }

    /// <summary>
    /// Derived from CalFileSystemException, so a handler for that type also catches directory
    /// corruption.
    /// </summary>
    internal class CalDirectoryCorruptedException : CalFileSystemException
    {
        public CalDirectoryCorruptedException() : base() { }
        public CalDirectoryCorruptedException(string msg) : base(msg) { }
        public CalDirectoryCorruptedException(string msg, Exception inner) : base(msg, inner) { }
    }
    // //---------------------------------------------------------------------
    /// <summary>
    /// Provides a binary read/write mechanism for calibration files kept in non-volatile storage.
    /// Each file is stored compressed and checked against an MD5 hash kept in its directory entry.
    /// 
    /// The CalFileSystem constructor is passed stream objects to read and write the storage.
    /// </summary>
    internal class CalFileSystem : CalDirectory, IDisposable
    {
        //These streams model the flash.
        private Stream mReadStream;
        /// <summary>
        /// May be the same object as mReadStream; Dispose then closes it only once.
        /// </summary>
        private Stream mWriteStream;

        /// <summary>
        /// "Working area" stores the file data in the form of
        /// a byte array for each file as they are read in through the 
        /// ReadFilesFromNVStorage function.
        /// </summary>
        private Dictionary<int, byte[]> mSerializedFileArrays;

        //To detect redundant calls
        private bool _disposed = false;
        private IErrorLog errorLog;

        #region Factory and Construction - types are internal to the module.
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates the file system and reads the directory and files from the NV storage,
        /// or starts with an empty directory.
        /// </summary>
        /// <param name="binaryReadStream">The stream used to read the storage</param>
        /// <param name="binaryWriteStream">The stream used to write the storage</param>
        /// <param name="CalSystemName">The name of the calibration file system</param>
        /// <param name="bCreateNewEmptyDirectory">If true, the data stored in flash is ignored and a new, empty directory is created.</param>
        /// <param name="errorLog">The error log</param>
        public CalFileSystem(Stream binaryReadStream, Stream binaryWriteStream, string CalSystemName, bool bCreateNewEmptyDirectory, IErrorLog errorLog)
            : base(CalSystemName)
        {
            this.mReadStream = binaryReadStream;
            this.mWriteStream = binaryWriteStream;
            this.errorLog = errorLog;

            this.mSerializedFileArrays = new Dictionary<int, byte[]>();

            try
            {
                // Any failure while reading is handed to errorLog.ThrowException.
                this.RefreshFromNvStorage(bCreateNewEmptyDirectory);
            }
            catch (Exception ex)
            {
                this.errorLog.ThrowException(ex);
            }
        }

        /// <summary>
        /// Creates the file system and reads only the directory from the NV storage.
        /// </summary>
        public CalFileSystem(Stream binaryReadStream, Stream binaryWriteStream, string CalSystemName, IErrorLog errorLog)
            : base(CalSystemName)
        {
            this.mReadStream = binaryReadStream;
            this.mWriteStream = binaryWriteStream;
            this.errorLog = errorLog;

            this.mSerializedFileArrays = new Dictionary<int, byte[]>();

            //Read the current directory from the NV storage
            mReadStream.Seek(0, SeekOrigin.Begin);
            // Only the directory is read, so no file data is held. GetFileData returns false, and
            // WriteToNvStorage cannot find data for an entry until each file is added through Add
            // or RefreshFromNvStorage is called.
            base.ReadDirectoryFromNVStorage(false, mReadStream);
        }

        internal void Close()
        {
            this.Dispose();
        }

        #endregion Factory

        #region IDisposable methods
        //Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                // If the read and write streams are the same object,
                // this will close both.
                if (mReadStream == mWriteStream)
                {
                    this.mReadStream.Close();
                }
                else
                {
                    if (this.mReadStream != null)
                    {
                        this.mReadStream.Close();
                    }
                    if (this.mWriteStream != null)
                    {
                        this.mWriteStream.Close();
                    }
                }
            }

            // After disposal WriteToNvStorage without a stream throws CalFileSystemException.
            this.mReadStream = null;
            this.mWriteStream = null;

            this._disposed = true;
        }

        #endregion

        internal void RefreshFromNvStorage()
        {
            this.RefreshFromNvStorage(false);
        }

        private void RefreshFromNvStorage(bool bCreateEmptyDirectory)
        {
            // The directory is read first because file locations come from its entries.
            mReadStream.Seek(0, SeekOrigin.Begin);
            this.ReadDirectoryFromNVStorage(bCreateEmptyDirectory, mReadStream);
            this.ReadFilesFromNVStorage(mReadStream);
        }

        private void ReadFilesFromNVStorage(Stream stream)
        {
            Dictionary<int, DirectoryEntry>.ValueCollection dataElements = this.Values;
            mSerializedFileArrays.Clear();
            mSerializedFileArrays = new Dictionary<int, byte[]>(dataElements.Count);
            int fileID;
            int fileOffset;
            int fileSize;
            byte[] serializedFileData;
            byte[] computedDataHash;
            // Compute hash
            MD5 hashFunction = MD5.Create();
            try
            {
                bool restart;
                // Removing an entry invalidates the enumerator over Values, so the pass breaks and
                // starts again from the first entry. Files already read are read and hashed again.
                // The loop ends after a pass with no failure.
                do
                {
                    restart = false;
                    foreach (DirectoryEntry dirEntry in dataElements)
                    {
                        fileID = dirEntry.FileID;
                        fileOffset = dirEntry.FileStartAddress;
                        fileSize = dirEntry.FileSize_Bytes;
                        //Read the data into the serializedFileArray for fileID.
                        serializedFileData = new byte[fileSize];
                        stream.Seek(fileOffset, SeekOrigin.Begin);
                        stream.Read(serializedFileData, 0, fileSize);

                        // Ensure data is valid
                        computedDataHash = hashFunction.ComputeHash(serializedFileData);
                        if (!ByteArraysAreEqual(computedDataHash, dirEntry.MD5Hash))
                        {
                            // The hash may be wrong on the first read but pass on a re-read, so re-read once.
                            stream.Seek(fileOffset, SeekOrigin.Begin);
                            stream.Read(serializedFileData, 0, fileSize);
                            // Ensure data is valid
                            computedDataHash = hashFunction.ComputeHash(serializedFileData);
                        }
                        if (!ByteArraysAreEqual(computedDataHash, dirEntry.MD5Hash))
                        {
                            string unknownMessage = "Hash of FileData Read from storage does not match Hash stored in Directory.";
                            string messageString = string.Format("{0}, FileID:{1}. {2}", this.Name, fileID.ToString(), unknownMessage);

                            //We have detected data corruption.  Throw the file away.
                            //Remove from both parts of the data.
                            this.Remove(dirEntry.FileID);
                            errorLog.AddWarning(messageString + " Cal data will need to be regenerated.");
                            restart = true;
                            break;
                        }

                        mSerializedFileArrays[fileID] = serializedFileData;
                    }
                } while (restart);

                // Every surviving entry should now have data; the counts differ only if the two
                // dictionaries drifted apart.
                if (this.Count != mSerializedFileArrays.Count)
                {
                    throw new Exception("mismatch between number of elements in file and data dictionaries.");
                }
            }
            finally
            {
                if (hashFunction != null)
                    hashFunction.Dispose();
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Remove a value from the file collection and from the persistent file data collection.
        /// </summary>
        internal bool Remove(int fileID)
        {
            bool b1 = base.Remove(fileID);
            bool b2 = this.mSerializedFileArrays.Remove(fileID);
            // Both removals always run; the result is true only if the ID was in both.
            return b2 & b1;
        }

        #region Add/Set/Open/Write/Flush operations.
        internal bool Add(BaseCal calModel)
        {
            DirectoryEntry dirEntry = new DirectoryEntry_V1();

            if (ContainsKey(calModel.ID))
            {
                // Reusing the existing entry keeps its other fields, such as FileStartAddress,
                // until the next write recomputes them.
                dirEntry = base[calModel.ID];
            }

            dirEntry.FileID = calModel.ID;
            dirEntry.FileVersion = calModel.Version;
            dirEntry.LastFileModificationTime = calModel.TimeStamp;

            byte[] serializedFileData = calModel.Serialize();

            // compress serialized data
            using (MemoryStream ms = new MemoryStream(serializedFileData))
            using (MemoryStream outStream = new MemoryStream())
            {
                using (GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress))
                    ms.CopyTo(zipStream);
                
                // The GZipStream must be disposed before ToArray so the compressed output is
                // complete. MemoryStream.ToArray still works after the GZipStream has closed
                // outStream.
                serializedFileData = outStream.ToArray();
            }

            dirEntry.FileSize_Bytes = serializedFileData.Length;

            using(MD5 md5Hash = MD5.Create())
                dirEntry.MD5Hash = md5Hash.ComputeHash(serializedFileData);
            this.mSerializedFileArrays[dirEntry.FileID] = serializedFileData;
            this[dirEntry.FileID] = dirEntry;
            return true;
        }

        internal void WriteToNvStorage()
        {
            WriteToNvStorage(null);
        }

        internal void WriteToNvStorage(Stream wStream)
        {
            /* Recompute the starting address for each directory entry
             * Directory: MAX | index 0 entry | index 1 entry | ... | index n entry
             * Dataspace: index 0 data | index 1 data | ... | index n data
             * 
             * By recomputing the entire directory on a write, we hopefully can 
             * optimize the space used in flash.
            */
            Stream theWriteStream = wStream != null ? wStream : this.mWriteStream;
            if (theWriteStream == null)
            {
                throw new CalFileSystemException(string.Format("{0}: Attempt to write a null stream.", Name));
            }

            MD5 md5Hash = MD5.Create();
            Dictionary<int, DirectoryEntry>.ValueCollection entries = this.Values;
            byte[] serializedData;
            // The first file starts right after the directory, whose size depends on the current
            // entry count.
            int fileStartAddress = DirectorySize_Bytes;
                     
            foreach (DirectoryEntry dirEntry in entries)
            {                                
                serializedData = mSerializedFileArrays[dirEntry.FileID];
                if (serializedData == null)
                    throw new Exception("Data was null on file write.");
                // Set hash value in directory entry
                dirEntry.MD5Hash = md5Hash.ComputeHash(serializedData);
                // Set start address on directory entry
                dirEntry.FileStartAddress = fileStartAddress;

                // Update file entry size in flash
                dirEntry.FileSize_Bytes = serializedData.Length;

                // Update starting address for dir entry
                fileStartAddress += serializedData.Length;
                // Pad after every file to 16byte boundry
                int tmp = fileStartAddress;
                do
                {
                    fileStartAddress += 16;
                    // The next file starts at the first 16-byte boundary at least 16 bytes past
                    // the end, leaving a gap of 16 to 31 bytes. Example: an end at 1000 gives
                    // 1024, and an end at 1008 also gives 1024.
                    fileStartAddress &= ~0xF; //Align to 16byte boundary
                } while (fileStartAddress < tmp + 16);  //15 byte alignment padding                
            }

            // The directory goes first because WriteDirectoryToFlash truncates the stream. The
            // second loop walks Values in the same order, so each file lands at the address just
            // computed.
            this.WriteDirectoryToFlash(theWriteStream);

            foreach (DirectoryEntry dirEntry in entries)
            {
                //WriteFile to flash....
                serializedData = this.mSerializedFileArrays[dirEntry.FileID];
                if (serializedData == null)
                    throw new Exception("Data was null on file write.");
                
                // Write serialized data to flash -- fileStartAddress and fileSize are already computed
                int writeAddress = dirEntry.FileStartAddress;

                theWriteStream.Seek(writeAddress, SeekOrigin.Begin);
                theWriteStream.Write(serializedData, 0, serializedData.Length);              
            }
            theWriteStream.Flush();
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// For the data associated with fileID, serialize it into the byte[] fileData object.
        /// </summary>
        public bool GetFileData(Int32 fileID, out byte[] fileData)
        {
            byte[] serializedFileData = null;
            bool dataIsValid = false;
            if (mSerializedFileArrays.ContainsKey(fileID))
            {
                // The hash is checked against the stored, compressed bytes before decompression.
                serializedFileData = mSerializedFileArrays[fileID];

                // validate data
                byte[] computedDataHash;
                using (MD5 hashFunction = MD5.Create())
                {
                    computedDataHash = hashFunction.ComputeHash(serializedFileData);
                }

                try
                {
                    // deserialize data with possible decompression
                    using (var ms = new MemoryStream(serializedFileData))
                    using (var outStream = new MemoryStream())
                    {
                        using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress))
                            zipStream.CopyTo(outStream);
                        // If the bytes are not gzip data, decompression throws and the stored
                        // bytes are returned as they are.
                        serializedFileData = outStream.ToArray();
                    }
                }
                catch { }


                dataIsValid = true;

                // Assumes every ID with data also has a directory entry; otherwise the indexer
                // throws KeyNotFoundException.
                DirectoryEntry curEntry = this[fileID];
                if (!ByteArraysAreEqual(computedDataHash, curEntry.MD5Hash))
                {
                    string mString = "Failed to read file data. Data Hash does not match directory value.";
                    string messageString = string.Format("{0} FileID:{1}. {2}", this.Name, fileID.ToString(), mString);
                    dataIsValid = false;
                }

            }

            // For an unknown fileID, fileData is null and the result is false.
            fileData = serializedFileData;
            return dataIsValid;
        }

        /// <summary>
        /// Returns the size in bytes of the file given by fileID
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public int GetFileSize(int fileID)
        {
            int fileSize = 0;

            if (this.ContainsKey(fileID))
            {
                // This is the stored, compressed size. An unknown ID gives 0.
                fileSize = this[fileID].FileSize_Bytes;
            }

            return fileSize;
        }

        /// <summary>
        /// Returns the version of the file given by fileID
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public int GetFileVersion(int fileID)
        {
            int fileVersion = 0;

            if (this.ContainsKey(fileID))
            {
                fileVersion = this[fileID].FileVersion;
            }

            return fileVersion;
        }
        #endregion


        #region Diagnostic and Test

        public bool TestNvStorage(int start, int testSize)
        {
            int i = 0;
            byte[] sourceData = new byte[testSize];
            // The pattern repeats 0..255; for example, testSize 300 gives 0..255 followed by
            // 0..43. Whatever was stored in that range is overwritten.
            for (; i < testSize; i++) sourceData[i] = (byte)(i % 256);

            this.mWriteStream.Seek(start, SeekOrigin.Begin);
            HiPerfTimer.MarkTime();
            this.mWriteStream.Write(sourceData, 0, sourceData.Length);
            this.mReadStream.Seek(start, SeekOrigin.Begin);
            HiPerfTimer.MarkTime();
            byte[] readData = new byte[testSize];
            this.mReadStream.Read(readData, 0, readData.Length);
 
            for (i = 0; i < testSize; i++)
            {
                if (sourceData[i] != readData[i]) 
                    return false;
            }
            
            return true;
        }


        #endregion

    }
}
