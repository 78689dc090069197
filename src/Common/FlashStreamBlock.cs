using System;
using System.IO;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    class FlashStreamBlock : FlashStream
    {// Provides a Read/Write Stream interface onto the Flash: can seek anywhere in flash, and read/write anywhere in flash.

        private int mBlockSize;       // Size of one block for the flash
        private byte[] mBuffer;     // A block of memory that is buffering reads, or writes
        private int mBufferIndex;   // Current position in mBuffer
        private long mFlashPos;     // Current position in flashstream, split into block address,
        private long mBufferPos;    // and position in buffer.
        private bool mBufferValid; // True if the buffer contains valid data

        public FlashStreamBlock(int blockSize, AbstractFlash flash, int startBlock, int numBlocks, System.IO.FileAccess readWrite) : base(flash, startBlock, numBlocks, readWrite)
        { // Constructor: saves buffer size and allocates buffer array;
            mBlockSize = blockSize;
            mBuffer = new byte[blockSize];
            // The FlashPos setter divides by mBlockSize, so the block size must be assigned first.
            FlashPos = 0;
            mBufferValid = false;
        }//Constructor

        private long FlashPos
        { // Provides a proeprty accessor for the file position of the stream, into the mFlashPos member variable.  Setting FlashPos also sets BufferPos and BufferIndex.
            get
            {
                return mFlashPos;
            }
            set
            {
                mFlashPos = value;
                // Example: with a block size of 4096, position 10000 gives index 1808 and block
                // start 8192.
                mBufferIndex = (int)(mFlashPos % mBlockSize);
                mBufferPos = (mFlashPos / mBlockSize) * mBlockSize;
            }

        }

        private int BufferIndex
        { // Provides a property accessor for the offset within the block into mBufferIndex.  Setting BufferIndex also sets FlashPos.
            get
            {
                return mBufferIndex;
            }
            set
            {
                mBufferIndex = value;
                // This moves only within the current block and leaves mBufferPos unchanged, so
                // callers keep the index at or below mBlockSize.
                mFlashPos = mBufferPos + mBufferIndex;
            }
        }

        public override int Read(byte[] buffer, int bufferOffset, int bytesToRead)
        { // Read bytes from the stream (can launch over block boundaries into other blocks).
            if (CanWrite)
                throw new FlashStreamException("FlashStreamBlock: Stream is write only.");
            if (bytesToRead == 0)
                return 0;
            int bytesToReadFinal = bytesToRead;
            while (bytesToRead > 0)
            { // Loop to copy all bytes into the caller's buffer, reading new blocks from flash until all bytes are copied
                if (!mBufferValid)
                    Fill();
                // Copies at most to the end of the current block; the loop refills for the rest.
                int bytesToCopy = Math.Min(bytesToRead, mBlockSize - mBufferIndex); // copy from current position to end of block
                Buffer.BlockCopy(mBuffer, mBufferIndex, buffer, bufferOffset, bytesToCopy);
                bufferOffset += bytesToCopy;
                bytesToRead -= bytesToCopy;
                FlashPos += bytesToCopy;
                // When a read ends exactly on a block end, the index wraps to 0, the buffer
                // becomes stale, and the next pass reads the following block.
                mBufferValid = mBufferIndex > 0; //If we are able to read all the way through the last byte, it is valid buffer for later
            }
            return bytesToReadFinal;
        }
        public override void Write(byte[] buffer, int offset, int count)
        { // Write bytes to the stream (can launch over block boundaries into other blocks).
            if (!CanWrite)  
                throw new FlashStreamException("FlashStreamBlock: Stream is read only.");
            if (count == 0)
                return;
            while (count > 0)
            { // Loop to copy all bytes from the caller's buffer to flash, writing new blocks to flash until all bytes are copied
                int bytesToCopy = Math.Min(count, mBlockSize - mBufferIndex); // copy from current position to end of block
                Buffer.BlockCopy(buffer, offset, mBuffer, mBufferIndex, bytesToCopy);
                mBufferValid = true;
                offset += bytesToCopy;
                count -= bytesToCopy;
                // The setter keeps mFlashPos in step. Reaching mBlockSize triggers the Flush
                // below.
                BufferIndex += bytesToCopy;
                if (mBufferIndex == mBlockSize) // We filled the block with new data, so write that block out
                    Flush();
            }
        }
        private void Fill()
        { //Fills the buffer with a new block
            if (CanRead)
            {
                base.Seek(mBufferPos, SeekOrigin.Begin);
                if (base.Read(mBuffer, 0, mBlockSize) != mBlockSize)
                    throw new FlashStreamException("FlashStreamBlock: FLASH read error");
                mBufferValid = true;
            }
        }
        public override void Flush()
        { // Uses mBuffer, mBufferPos and mBufferIndex to flush out any cached values by writing to the flash.
            if (!CanWrite)
                return;
            if (mBufferValid)
            {
                base.Seek(mBufferPos, SeekOrigin.Begin);
                // Bytes after the index are padded with 255, so a whole block is always written.
                while (mBufferIndex != mBlockSize)
                {
                    mBuffer[mBufferIndex++] = 255;
                }
                base.Write(mBuffer, 0, mBlockSize);
                // After padding, the index equals mBlockSize, so the position moves to the start
                // of the next block with index 0.
                FlashPos = mBufferPos + mBufferIndex;
                mBufferValid = false;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        { // Seeks around the flashBlockStream: only can seek forward in the Write only mode.
            if (origin == SeekOrigin.End)
                throw new FlashStreamException("FlashStreamBlock: Seeking from end not supported.");
            long oldPos = mFlashPos;
            long newPos = offset;
            if (origin == SeekOrigin.Current)
                newPos += oldPos;
            if (CanWrite)
                SeekWrite(oldPos, newPos);
            else
                SeekRead(oldPos, newPos);
            return newPos;
        }

        private void SeekRead(long oldPos, long newPos)
        { // Handles seek when we can read
            // A seek to 0 while the stream is further on forces block 0 to be re-read, even though
            // it is the buffered block.
            if (newPos < mBufferPos || newPos >= mBufferPos + mBlockSize || newPos == 0 && mFlashPos > newPos)
            { // If new position is not inside mFlashBlock, we're reading a new block so fill it, set the buffer index, flash pos, etc.
                FlashPos = newPos; //This takes care of all the buffer index & block start computation
                Fill();
            }
            else
            { // We are continuing in the same block as before, so just set buffer index and flash position, valid handled in this method.
                // Within the same block the buffer is reused and only reloaded when stale.
                mBufferIndex = (int)(newPos - mBufferPos);
                mFlashPos = newPos;
                if (!mBufferValid)
                    Fill();
            }
        }

        private void SeekWrite(long oldPos, long newPos)
        { // Handles seek when we can write.
            // In write mode only forward seeks are allowed; written blocks are never read back.
            if (newPos < oldPos)
                throw new FlashStreamException("FlashStreamBlock: Cannot seek backwards.");
            if (newPos >= mBufferPos + mBlockSize)
            {
                Flush();
                FlashPos = newPos;
                // The index is now newPos's offset in its block. Bytes before it are set to 255,
                // so the later Flush writes them as 255.
                for (int i = 0; i < mBufferIndex; i++)
                { // Set the buffer to the default value (so it looks valid, but unchanged), from the start of the block up to the current index
                    mBuffer[i] = 255;
                }
            }
            else
            {
                // Within the same block, the skipped gap is filled with 255 up to newPos.
                while (mBufferPos + mBufferIndex < newPos)
                {
                    mBuffer[mBufferIndex++] = 255;
                }
                mFlashPos = newPos;
            }
            // The buffer counts as holding data only when some bytes precede the index in the
            // block.
            mBufferValid = mBufferIndex > 0;// Buffer isn't valid it's empty
        }
    }
}
