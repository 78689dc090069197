using System;
using System.Linq;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Adds only the mux handling around DMA reads; all other flash operations are inherited
    /// unchanged.
    /// </summary>
    class NumonyxFlash_Digitizer : NumonyxFlash
    {
        /// <summary>
        /// Class to handle flash interface on digitizer (SCDMA) module.
        /// </summary>

        BitField mMuxBitField_FlashToProc;

        /// <summary>
        /// Constructor for digitizer (SCDMA) flash interface.
        /// </summary>
        /// <param name="flashSizeInBytes">Total size of the flash chip in bytes.
        /// This really just matters from a constructor's point of view when 
        /// calling the base class constructor.</param>
        /// <param name="blockSize1">First block size in bytes (includes main and parameter sections.
        /// This also just matters to the constructor only.</param>
        /// <param name="numBlocks1">Number of blocks of size 1 in the flash (includes main and parameter sections.
        /// This just matters to the constructor only.</param>
        /// <param name="blockSize2">Second block size in bytes.
        /// This just matters to the constructor only.</param>
        /// <param name="numBlocks2">Number of blocks of size 2 in the flash.
        /// This parameter can be, and most likely, zero if there is only one size block.
        /// This just matters to the constructor only.</param>
        /// <param name="module">Reference to digitizer (SCDMA) module.</param>
        /// <param name="flashError">Bit field that tells us we have a flash error.</param>
        /// <param name="flashSupportsDma">Tells us that this flash has the DMA bit field, allowing it to be read via DMA.</param>
        /// <param name="flashBusyBF">Flash busy bit field.</param>
        /// <param name="flashCmd">Flash command bit field for writing operation commands.</param>
        /// <param name="flashByteAddr">Byte address register to use when addressing the flash for write (program) and Erase type of operations.
        /// When the DMA is used for reading, it stores the address internally state machines in it, so this value is not used.</param>
        /// <param name="flashRdDestDma">Destination register for a DMA based flash read.</param>
        /// <param name="flashLength">DMA length value.</param>
        /// <param name="flashBuf">Flash target register for use in addressing registers when writing/programming/erasing the flash.
        /// Handled by the constructor via the module barg.</param>
        /// <param name="flashDmaBuf">Flash target register when using DMA for reading the flash.</param>
        public NumonyxFlash_Digitizer(uint flashSizeInBytes, uint blockSize1, uint numBlocks1,
                uint blockSize2, uint numBlocks2,
                CommonSubModule module,
                IBitField flashError, bool flashSupportsDma,
                IBitField flashBusyBF, IBitField flashCmd, IBitField flashByteAddr,
                IBitField flashRdDestDma, Reg32 flashLength,
                Buffer32 flashBuf, Buffer32 flashDmaBuf) :
            base(flashSizeInBytes, blockSize1, numBlocks1, blockSize2, numBlocks2,
                module.ParentModule, flashError, flashSupportsDma,
                flashBusyBF, flashCmd, flashByteAddr,
                flashRdDestDma,  flashLength,
                flashBuf, flashDmaBuf)
        {
            // The base constructor gets module.ParentModule, but the mux register comes from this
            // submodule's CommonReg, which must be a DigitizerReg.
            DigitizerReg reg = module.CommonReg as DigitizerReg;
            
            // Construction fails here rather than leaving the mux field unset for later DMA reads.
            if (reg == null) // should never happen - mistake in code if it does occur
                throw new Exception("Unrecoverable type cast failure during digitizer construction.");

            // Only the FromFlash_ToProc2 stream bit of MuxEnable is toggled; other mux streams are
            // left as they are.
            IBitField f = reg.MuxEnable.Field(MuxStreamBF.FromFlash_ToProc2);
            mMuxBitField_FlashToProc = f as BitField;

            // The end-of-DMA callback closes the mux that InitiateFlashDmaRead opened, so each
            // enable is paired with a clear.
            this.EndFlashDmaReadFunc = new EndFlashDmaRead(ClearMuxEnableBit);
        }

        /// <summary>
        /// When performing a flash DMA, we need to unlock the DMA mux.
        /// </summary>
        /// <param name="numBytesToRead"></param>
        protected override void InitiateFlashDmaRead(int numBytesToRead, int nextFlashAddr)
        {
            // Enable FLASH-SRAM Mux before starting DMA read
            mMuxBitField_FlashToProc.Write(1);

            // The mux is written before the base starts the transfer, so the path is open from the
            // first byte of the DMA read.
            base.InitiateFlashDmaRead(numBytesToRead, nextFlashAddr);
        }

        /// <summary>
        /// When the flash DMA is done, we need to lock the mux again to avoid data collisions.
        /// </summary>
        private void ClearMuxEnableBit()
        {
            // Writing 0 disables the flash-to-processor stream again, keeping it from colliding
            // with other traffic on the mux.
            mMuxBitField_FlashToProc.Write(0);
        }
    }
}
