// Stands in for the module framework's Numonyx parallel flash driver (Agilent.ModularInstruments.Core.Flash.NumonyxFlash).
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.Core.Flash
{
	/// <summary>
	/// A Numonyx parallel flash on the carrier, optionally read by DMA.
	/// </summary>
	public class NumonyxFlash : AbstractFlash
	{
		private readonly bool mFlashSupportsDma;

		/// <summary>Creates the driver for a chip of <paramref name="numBlocks1"/> blocks of <paramref name="blockSize1"/> bytes followed by <paramref name="numBlocks2"/> blocks of <paramref name="blockSize2"/> bytes.</summary>
		public NumonyxFlash(uint flashSizeInBytes, uint blockSize1, uint numBlocks1, uint blockSize2, uint numBlocks2,
			ICoreModule module, IBitField flashError, bool flashSupportsDma,
			IBitField flashBusyBF, IBitField flashCmd, IBitField flashByteAddr,
			IBitField flashRdDestDma, Reg32 flashLength, Buffer32 flashBuf, Buffer32 flashDmaBuf)
			: base(module, blockSize1, numBlocks1, blockSize2)
		{
			mFlashSupportsDma = flashSupportsDma;
		}

		/// <summary>Called after each DMA read has finished.</summary>
		public EndFlashDmaRead EndFlashDmaReadFunc { get; set; }

		/// <summary>Starts a DMA read of <paramref name="numBytesToRead"/> bytes at <paramref name="nextFlashAddr"/> into the flash buffer.</summary>
		protected virtual void InitiateFlashDmaRead(int numBytesToRead, int nextFlashAddr)
		{
			InitiateFlashBufferRead((uint)numBytesToRead, (uint)nextFlashAddr);
		}

		/// <inheritdoc/>
		protected override void ReadFlashBuf_x(byte[] buf, uint index, uint numBytesToRead, uint addressInFlashToReadFrom)
		{
			if (!mFlashSupportsDma)
			{
				base.ReadFlashBuf_x(buf, index, numBytesToRead, addressInFlashToReadFrom);
				return;
			}
			InitiateFlashDmaRead((int)numBytesToRead, (int)addressInFlashToReadFrom);
			try
			{
				PollingDelayLoop(0, 2000, "Flash DMA Read Timeout");
				mFlashBuf.Read(buf, (int)index, (int)numBytesToRead);
			}
			finally
			{
				if (EndFlashDmaReadFunc != null)
					EndFlashDmaReadFunc();
			}
		}

		/// <inheritdoc/>
		protected override string ChipKey
		{
			get { return "parallel"; }
		}
	}
}
