/*
 * Presents several Atmel flash chips, each selected by its own SPI address, as one linear
 * calibration-data space of 8,388,608 bytes per chip. The overridden read, write and erase methods
 * pass the caller's address through IdentifySPIAddress. That method picks the chip from the
 * address, writes the chip's SPI address to the RfFlashSpiAddr register when the chip changes, and
 * returns the offset within that chip. The aggregate properties and methods instead loop over all
 * chips, pointing the base field mSpiAddr at each in turn before calling the base member, and
 * leave it on the last chip visited.
 */
using System.Diagnostics;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    // C20 will use 2 external flash for calibration data, each flash has 8MB size,
    // Because flash MUST NOT cross 8MB, so need caller use Q360HeterodyneCalData class 
    // to break up any data > 0x800000 (8MB) into parts.  just call it periodically to
    // break up into small chunks.
    internal class AtmelFlash_CalData : ModularInstruments.Core.Flash.AtmelFlash
    {
        /// <summary>
        /// SPI addresses in address order: entry n serves linear addresses from n × 8,388,608 up to
        /// (n + 1) × 8,388,608 − 1.
        /// </summary>
        private uint[] mAllSpiAddr;
        /// <summary>
        /// Replaced by spiAddr.Length in the constructor before any loop reads it.
        /// </summary>
        private int allFlashCount = 2;

        /// <summary>
        /// normal mode
        /// </summary>
        /// <returns></returns>
        public bool AllPageSizeIsStandard
        {
            get
            {
                // Checks every chip without stopping at the first failure and returns false if any
                // chip is non-standard. mSpiAddr is left on the last chip, and this getter does
                // not rewrite the SPI address register.
                bool b = true;
                for (int i = 0; i < allFlashCount; i++)
                {
                    mSpiAddr = mAllSpiAddr[i];
                    if (base.PageSizeIsStandard == false)
                        b = false;
                }
                return b;
            }
        }

        public bool AllFlashValid
        {
            get
            {
                // Same pattern as AllPageSizeIsStandard: every chip is visited, and the result is
                // false if any single chip is invalid.
                bool b = true;
                for (int i = 0; i < allFlashCount; i++)
                {
                    mSpiAddr = mAllSpiAddr[i];

                    if (base.FlashValid == false)
                        b = false;
                }
                return b;
            }
        }

        /// <summary>
        /// Defaults are 1,024-byte pages and 262,144-byte sectors, with 8,388,608 bytes and 32
        /// sectors per chip (32 × 262,144 = 8,388,608), both scaled by the chip count. For example,
        /// two chips give 16,777,216 bytes in 64 sectors.
        /// </summary>
        public AtmelFlash_CalData(ModularInstruments.Core.Register.Reg32 RfFlashSpiAddr, uint[] spiAddr, ModularInstruments.Core.Register.IBitField RFFlashPageSize,
            bool checkPageSize, 
            ModularInstruments.Core.Module.ICoreModule module, ModularInstruments.Core.Register.IBitField RfFlashError, ModularInstruments.Core.Register.Reg32T<ModularInstruments.Core.Module.SlugFlashCmdBF> RfCmdReg, ModularInstruments.Core.Register.Reg32 RfFlashLockReg, object lockObject)
            : this(1024, (uint)8388608 * (uint)spiAddr.Length,
                262144, (uint)32 * (uint)spiAddr.Length, RfFlashSpiAddr, spiAddr, RFFlashPageSize, checkPageSize, module, RfFlashError, RfCmdReg, RfFlashLockReg, lockObject)
        {
        }
        
        /// <summary>
        /// The base starts on spiAddr[0], so an empty array throws IndexOutOfRangeException at this
        /// point.
        /// </summary>
        public AtmelFlash_CalData(uint PageSize, uint FlashSize, uint SectorSize, uint NumSectors, ModularInstruments.Core.Register.Reg32 RfFlashSpiAddr, uint[] spiAddr, ModularInstruments.Core.Register.IBitField RFFlashPageSize, 
            bool checkPageSize,
            ModularInstruments.Core.Module.ICoreModule module, ModularInstruments.Core.Register.IBitField RfFlashError, ModularInstruments.Core.Register.Reg32T<ModularInstruments.Core.Module.SlugFlashCmdBF> RfCmdReg, ModularInstruments.Core.Register.Reg32 RfFlashLockReg, object lockObject) :
            base(PageSize, FlashSize, SectorSize, NumSectors, RfFlashSpiAddr, spiAddr[0], RFFlashPageSize, checkPageSize, module, RfFlashError, RfCmdReg, RfFlashLockReg, lockObject)
        {
            // mAllSpiAddr and allFlashCount must be set before the page-size check, which indexes
            // both.
            mAllSpiAddr = spiAddr;
            allFlashCount = spiAddr.Length;
            if (checkPageSize == true)
            {
                if (!AllPageSizeIsStandard)
                {
                    // Only chips after the first are converted before the throw. The object is
                    // never returned, and the message requires a power cycle before constructing
                    // again.
                    SetExtPageSizeToStandard();
                    throw new ModularInstruments.Core.Utility.HardwareInitializationException("Power cycle required after FLASH page size changed");
                }
            }
        }
        
        /// <summary>
        /// Used by the erase path, which has no byte count; numBytes of 0 only affects the trace
        /// output.
        /// </summary>
        private int IdentifySPIAddress(int firstFlashAddr)
        {
            return IdentifySPIAddress(firstFlashAddr, 0);
        }

        private int IdentifySPIAddress(int firstFlashAddr, uint numBytes)
        {
            int flashAddrOriginal = firstFlashAddr;

            // find position of 8 megabytes mark  "boundaryNumber * 8388608"
            int boundaryNumber = (int)(System.Math.Floor((double)firstFlashAddr / (double)8388608));

            // firstFlashAddr => value of firstFlashAddr after deduction.
            firstFlashAddr = firstFlashAddr - (boundaryNumber * 8388608);

            // avoid configuring the same way again and again
            if (mSpiAddr != mAllSpiAddr[boundaryNumber])
            {
                mSpiAddr = mAllSpiAddr[boundaryNumber];
                mRfFlashSpiAddr.Value = (int)mSpiAddr;
                mRfFlashSpiAddr.Apply();
            }

            // Traces only start addresses that lie strictly between 1,024 bytes below and 512
            // bytes above the first 8 MB boundary (8,388,608 − 1,024 and 8,388,608 + 512).
            if (flashAddrOriginal > 8387584 && flashAddrOriginal < 8389120)
            {
                Trace.WriteLine(string.Format("mapping flash: start 0x{0:x8}\t mapping  0x{1:x8}, want  0x{2:x8}, final 0x{3:x8},",
                    flashAddrOriginal, flashAddrOriginal + numBytes, firstFlashAddr, mSpiAddr));
            }

            return firstFlashAddr;
        }

        protected void EraseBlock(int addressInSector, ushort spiAddr)
        {
            mSpiAddr = spiAddr;
            EraseBlock(addressInSector);
        }

        /// <summary>
        /// Starts at index 1, leaving the first chip untouched, whereas the public
        /// SetPageSizeToStandard converts every chip.
        /// </summary>
        protected void SetExtPageSizeToStandard()
        {
            for (int i = 0; i < allFlashCount - 1; i++)  // exclude first flash as this is valid
            {
                mSpiAddr = mAllSpiAddr[i + 1];   // remap to correct flash for diagnostic
                if (base.PageSizeIsStandard == false)
                    base.SetPageSizeToStandard();
            }
        }

        protected override void ReadFlashBuf_x(byte[] buf, uint index, uint numBytesToRead, uint addressInFlashToReadFrom)
        {
            // The chip is chosen from the start address alone, so the whole read must lie within
            // one chip. The alignment check runs on the chip offset, which has the same alignment
            // as the linear address because 8,388,608 is a multiple of 4.
            addressInFlashToReadFrom = (uint)IdentifySPIAddress((int)addressInFlashToReadFrom, numBytesToRead);
            Verify32BitAlignment(addressInFlashToReadFrom);
            if (numBytesToRead > BUFF_SIZE_bytes)
                throw new System.ArgumentOutOfRangeException(string.Format("Max Buffer Size for flash read is {0} bytes.", BUFF_SIZE_bytes));

            InitiateFlashBufferRead(numBytesToRead, addressInFlashToReadFrom);
            PollingDelayLoop(0, 2000, "Flash Block Read Timeout");
            mFlashBuf.Read(buf, (int)index, (int)numBytesToRead);
        }

        protected override void WriteFlashBuf_x(byte[] data, int arrayStartIndex, int numBytesToWrite, uint startingAddressOfFlashWrite)
        {
            startingAddressOfFlashWrite = (uint)IdentifySPIAddress((int)startingAddressOfFlashWrite, (uint)numBytesToWrite);
            Verify32BitAlignment(startingAddressOfFlashWrite);
            if (numBytesToWrite > BUFF_SIZE_bytes)
                throw new System.ArgumentOutOfRangeException(string.Format("Max Buffer Size for flash read is {0} bytes.", BUFF_SIZE_bytes));

            // Data is loaded into mFlashBuf before InitiateFlashWrite is issued. The read path
            // works the other way round, copying out of mFlashBuf only after its poll completes.
            mFlashBuf.Write(data, arrayStartIndex, numBytesToWrite);
            InitiateFlashWrite(numBytesToWrite, (int)startingAddressOfFlashWrite);
            PollingDelayLoop(0, 2000, "Flash Block Program Timeout");
        }

        protected override void EraseFlashBlockAndWait_x(int flashAddressInBlock, bool bReLock)
        {
            // Erase passes no byte count, so only the chip selection and offset matter here.
            flashAddressInBlock = IdentifySPIAddress(flashAddressInBlock);
            UnLockBlockAndWait(flashAddressInBlock);
            EraseBlock(flashAddressInBlock);
            PollingDelayLoop(100, 5000, "Flash Block Erase Timeout", mWriteDelayTimes);
            // With bReLock false, the erased block is left unlocked.
            if (bReLock == true)
                LockBlockAndWait(flashAddressInBlock);
        }

        public void SetPageSizeToStandard()
        {
            foreach (uint spiAddr in mAllSpiAddr)
            {
                mSpiAddr = spiAddr;
                base.SetPageSizeToStandard();
            }
        }

        /// <summary>
        /// Queries every chip, leaving mSpiAddr on the last one, and returns true if any chip
        /// reports busy.
        /// </summary>
        public bool FlashBusy()
        {
            bool bFlashBusy = false;
            foreach (uint spiAddr in mAllSpiAddr)
            {
                mSpiAddr = spiAddr;
                if (base.FlashBusy() == true)
                    bFlashBusy = true;
            }
            return bFlashBusy;
        }

        public bool CheckAllFlashID
        {
            get
            {
                bool b = true;
                for (int i = 0; i < allFlashCount; i++)
                {
                    mSpiAddr = mAllSpiAddr[i];

                    // Every chip must return the same expected ID for the property to be true.
                    if (GetFlashID() != 0x1F280001)
                        b = false;
                }
                return b;
            }
        }

        /// <summary>
        /// Reads the unique ID from the first chip only, and leaves mSpiAddr on that chip.
        /// </summary>
        public override void UniqueFlashID(out ulong id)
        {
            mSpiAddr = mAllSpiAddr[0];
            base.UniqueFlashID(out id);
        }
    }
}
