/*
 * Exposes a baseband generator's DRAM as a peer-to-peer port that either streams a stored waveform
 * out or takes one in. Prepare looks up the named waveform in the source module's modulation
 * catalog. It sizes the transfer from the sample count and format, rounded up to 32 bytes, and
 * reports that size and the data layout back through the argument. It then routes DRAM to the
 * processor and programs a read length, or routes the processor into DRAM, depending on Role.
 * ReadDram and GetNumBytes reuse the same catalog lookup for a direct readback and for an unpadded
 * size query.
 */
using System;
using System.Runtime.InteropServices;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG.Peer2Peer
{
    [ComVisible(true)]
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    class BBG_SubModulePeerToPeerPort : AbstractPeerToPeerPort
    {
        /// <summary>
        /// Owning submodule: source of the registers, the register driver and the modulation
        /// catalog.
        /// </summary>
        private readonly BBG_SubModule mDriver;
        private PeerToPeerPortRoleEnum mRole;

        /// <summary>
        /// A null driver throws InternalApplicationError; the role is assigned through the setter
        /// so its check also runs here.
        /// </summary>
        public BBG_SubModulePeerToPeerPort(BBG_SubModule driver, VisaSession session, Int16 space, ulong offset, int portId, PeerToPeerPortRoleEnum role) : base(session, space, offset, portId)
        {
            if (driver == null)
            {
                throw new ComErrorException((int)TRxModuleErrorEnums.InternalApplicationError, "Driver parameter must be provided.");
            }
            mDriver = driver;
            Role = role;
        }

        public override PeerToPeerPortRoleEnum Role
        {
            get
            {
                return mRole;
            }
            set
            {
                // Only the enum's zero value and MasterConsumer pass; any other role throws with
                // its description text and leaves the stored role unchanged.
                if (value != 0 && value != PeerToPeerPortRoleEnum.MasterConsumer)
                {
                    throw new ComErrorException((int)TRxModuleErrorEnums.InternalApplicationError, String.Format("{0} is not supported.", Description.GetAttribute(value)));
                }

                mRole = value;
            }
        }

        public override void Prepare(IPeerToPeerArgs args)
        {
            PeerToPeerVectorModulatorArgs vectorModArgs = args as PeerToPeerVectorModulatorArgs;

            if (vectorModArgs == null)
            {
                throw new ComErrorException(-2147205118,
                    "Incorrect argument type.");
            }

            // Reset first so that any throw below leaves NumBytes at 0 rather than holding an
            // earlier size.
            vectorModArgs.NumBytes = 0;

            ModulationContent modulation;
            // The return value is ignored; a missing entry is caught by the null test below, along
            // with an entry that has no DRAM references.
            mDriver.SourceModule.ModulationCatalog.TryGetModulatedContent(vectorModArgs.ReferenceName, out modulation);

            if ((modulation == null) || (modulation.DramMemoryReferences.Count == 0))
            {
                throw new ComErrorException(-2147205118,
                    String.Format("Invalid reference name, {0}", vectorModArgs.ReferenceName));
            }

            // Only the first DRAM reference is used as the start address.
            int memoryAddress = modulation.DramMemoryReferences[0].MemoryAddress;
            long numBytes = modulation.Samples* GetNumBytesPerSample(modulation.ModulationType);
            // For example, 1001 IQ32Bit samples give 4004 bytes; 4004 % 32 = 4, so the size
            // becomes 4032.
            numBytes = GetNumBytesAsA32ByteMultiple(numBytes);
            vectorModArgs.NumBytes = numBytes;
            vectorModArgs.ModulationType = modulation.ModulationType;
            // Any type other than IQ32Bit would already have thrown in GetNumBytesPerSample, so
            // only IQ64Bit gets the DSP layout and only IQ32Bit gets S2p13B.
            vectorModArgs.DataFormat = modulation.ModulationType == ArbDataFormat.IQ64Bit 
                ? PeerToPeerDataFormatEnum.S10p11B4DspLayout : PeerToPeerDataFormatEnum.S2p13B;

            switch (Role)
            {
                // Producer: select the DRAM-to-processor route at the waveform address, then
                // program the read length.
                case PeerToPeerPortRoleEnum.MasterProducer:
                    EnableDramRead(memoryAddress);
                    InitiateDramRead(modulation);
                    break;
                // Consumer: select the processor-to-DRAM route at the waveform address; no length
                // is written on this path.
                case PeerToPeerPortRoleEnum.MasterConsumer:
                    EnableDramWrite(memoryAddress);
                    break;
                default:
                    throw new ComErrorException(-2147205118,
                        String.Format("Unsupported role, {0}.", Description.GetAttribute(Role)));
            }
        }

        /// <summary>
        /// Only IQ32Bit (4 bytes) and IQ64Bit (8 bytes) are accepted; ASCII and IQ16BitSigned alias
        /// these values, so they also match, and any other format throws.
        /// </summary>
        private int GetNumBytesPerSample(ArbDataFormat arbFormat)
        {
            int numBytesPerSample;
            switch (arbFormat)
            {
                case ArbDataFormat.IQ32Bit:
                    numBytesPerSample = 4;
                    break;
                case ArbDataFormat.IQ64Bit:
                    numBytesPerSample = 8;
                    break;
                default:
                    throw new ComErrorException(-2147205118,
                        String.Format("Invalid format, {0}", arbFormat));
            }
            return numBytesPerSample;
        }

        /// <summary>
        /// Clears five processor-bound mux routes in one Apply, writes Abort to Dma3Control4, then
        /// enables only the DRAM-to-processor route and sets the read address.
        /// </summary>
        private void EnableDramRead(int memoryAddress)
        {
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromDram_ToProc).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromArb_ToProc).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromFeldA_ToProc).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromFeldB_ToProc).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromFlash_ToProc).Value = 0;
            mDriver.Reg.MuxEnable.Apply(false);

            mDriver.Reg.Dma3Control4.Field(DmaControl4BF.Abort).Write(1);

            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromDram_ToProc).Write(1);
            // DRAM enable is written only when it is off, followed by a 1 µs busy wait before the
            // address is written.
            if (mDriver.Reg.Control.Field(ControlBF_BBG.DramEn).Value == 0)
            {
                mDriver.Reg.Control.Field(ControlBF_BBG.DramEn).Write(1);
                HiPerfTimer.BusyWait(1e-6);
            }
            mDriver.Reg.DramReadAddress.Write(memoryAddress);
        }

        /// <summary>
        /// Matches EnableDramRead for the write path: it clears four processor-sourced routes,
        /// selects only processor-to-DRAM, enables DRAM if needed and sets the write address, with
        /// no DMA abort.
        /// </summary>
        private void EnableDramWrite(int memoryAddress)
        {
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToDram).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToFade).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToFeldA).Value = 0;
            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToFeldB).Value = 0;
            mDriver.Reg.MuxEnable.Apply(false);

            mDriver.Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToDram).Write(1);

            if (mDriver.Reg.Control.Field(ControlBF_BBG.DramEn).Value == 0)
            {
                mDriver.Reg.Control.Field(ControlBF_BBG.DramEn).Write(1);
                HiPerfTimer.BusyWait(1e-6);
            }
            mDriver.Reg.DramWriteAddress.Write(memoryAddress);
        }

        /// <summary>
        /// Reads contents of the segment that is being used as the Dram memory.
        /// </summary>
        /// <param name="data"></param>
        internal void ReadDram(string referenceName, out Int32[] data)
        {
            // Stays null when the name is not in the catalog.
            data = null;
            ModulationContent modulation;
            mDriver.SourceModule.ModulationCatalog.TryGetModulatedContent(referenceName, out modulation);
            if (modulation != null)
            {
                // Requires at least one DRAM reference on the entry.
                int memoryAddress = modulation.DramMemoryReferences[0].MemoryAddress;
                EnableDramRead(memoryAddress);
                int readLength = Get64BitWordLength(modulation);
                // Here the full 64-bit word count is written, whereas InitiateDramRead writes the
                // count minus 4.
                mDriver.Reg.DramReadLength.Write(readLength);
                // Each 64-bit word comes back as two Int32 values, so 504 words fill 1008 entries.
                int wordLength = readLength * 2;
                data = new Int32[wordLength];
                mDriver.RegDriver.ReadFifo(AddressSpace.RegInBar2, 0, wordLength, data);
            }
        }

        private long InitiateDramRead(ModulationContent modulationContent)
        {
            int numBytesPerSample = GetNumBytesPerSample(modulationContent.ModulationType);
            long numBytes = modulationContent.Samples*numBytesPerSample;
            // The instrument can only read out DRAMs in 32-byte blocks.
            numBytes = GetNumBytesAsA32ByteMultiple(numBytes);
            // The register counts 8-byte words and is written minus 4; for example, 4032 bytes are
            // 504 words, so 500 is written and 504 is returned.
            var registerSetting = (int)numBytes / 8;
            mDriver.Reg.DramReadLength.Write(registerSetting - 4);
            return registerSetting;
        }

        /// <summary>
        /// Rounds up to the next multiple of 32; exact multiples and 0 are unchanged.
        /// </summary>
        private long GetNumBytesAsA32ByteMultiple(long numBytes)
        {
            if (numBytes%32 != 0)
            {
                numBytes += 32 - (numBytes%32);
            }
            return numBytes;
        }

        private int Get64BitWordLength(ModulationContent modulationContent)
        {
            int numBytesPerSample = GetNumBytesPerSample(modulationContent.ModulationType);
            var numBytes = (int)modulationContent.Samples * numBytesPerSample;
            // Integer division drops leftover bytes before the count is rounded up to 4 words (32
            // bytes); for example, 1002 IQ32Bit samples are 4008 bytes, 501 words, rounded up to
            // 504.
            var wordLength = numBytes / 8;
            if ((wordLength % 4 != 0))
            {
                wordLength += 4 - (wordLength % 4);
            }
            return wordLength;
        }

        /// <summary>
        /// Returns the unpadded size (samples × bytes per sample), or 0 when the name is not found;
        /// no 32-byte rounding is applied.
        /// </summary>
        internal long GetNumBytes(string referenceName)
        {
            long numBytes = 0;
            ModulationContent modulation;
            mDriver.SourceModule.ModulationCatalog.TryGetModulatedContent(referenceName, out modulation);
            if (modulation != null)
            {
                numBytes = GetNumBytesPerSample(modulation.ModulationType) * modulation.Samples;
            }
            return numBytes;
        }

    }
}
