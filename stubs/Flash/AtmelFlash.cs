// Stands in for the module framework's Atmel SPI DataFlash driver (Agilent.ModularInstruments.Core.Flash.AtmelFlash).
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.Core.Flash
{
	/// <summary>
	/// An Atmel SPI DataFlash (AT45DB family) behind the FPGA's SPI flash interface, selected by its SPI chip address.
	/// </summary>
	public class AtmelFlash : AbstractFlash
	{
		#region Member Variables
		/// <summary>The register that selects the SPI chip.</summary>
		protected Reg32 mRfFlashSpiAddr;
		/// <summary>SPI address of the chip that operations address.</summary>
		protected uint mSpiAddr;
		#endregion

		/// <summary>Creates the driver for a chip of <paramref name="NumSectors"/> sectors of <paramref name="SectorSize"/> bytes at SPI address <paramref name="spiAddr"/>.</summary>
		public AtmelFlash(uint PageSize, uint FlashSize, uint SectorSize, uint NumSectors, Reg32 spiAddrReg, uint spiAddr,
			IBitField plugInHwId, bool useSectorErase, ICoreModule module, IBitField flashError,
			Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, object lockObject = null)
			: base(module, SectorSize, NumSectors, SectorSize)
		{
			mRfFlashSpiAddr = spiAddrReg;
			mSpiAddr = spiAddr;
		}

		/// <summary>Creates the driver with the geometry of the smallest part (512 KB, 8 sectors of 64 KB) to identify the chip.</summary>
		public AtmelFlash(Reg32 spiAddrReg, uint spiAddr, IBitField plugInHwId, bool useSectorErase, ICoreModule module,
			IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, object lockObject = null)
			: this(256, 0x80000, 0x10000, 8, spiAddrReg, spiAddr, plugInHwId, useSectorErase, module, flashError, flashCmdReg, flashLockReg, lockObject)
		{
		}

		/// <summary>True when the chip uses the standard (power of two) page size.</summary>
		public bool PageSizeIsStandard
		{
			get { return Chip.PageSizeIsStandard; }
		}

		/// <summary>Configures the chip for the standard page size (takes effect after a power cycle).</summary>
		public void SetPageSizeToStandard()
		{
			Chip.PageSizeIsStandard = true;
		}

		/// <summary>The JEDEC manufacturer and device ID; the simulated boards carry the AT45DB642D (0x1F280001).</summary>
		public uint GetFlashID()
		{
			return FlashValid ? 0x1F280001u : 0u;
		}

		/// <inheritdoc/>
		protected override string ChipKey
		{
			get { return "spi" + mSpiAddr; }
		}
	}
}
