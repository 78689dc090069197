/*
 * Describes one ARB waveform: its sample count, rate, power, data format, marker settings and
 * license settings, plus the memory segments that store it. Catalog charges memory and checks
 * licenses from these fields, and sequences raise and lower ReferenceCount as they use the
 * waveform.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    /// <summary>
    /// Defines data stored within the M9384B
    /// </summary>
    [ComVisible(false)]
    public sealed class ModulationContent
    {             
        /// <summary>
        /// Constructor to support hardware storage
        /// </summary>
        public ModulationContent(Double sampleRate, Double rmsPower, ArbDataFormat modType, MemorySegment dramBlock)
        {
            // Samples comes from the segment length, or 0 for a null block; both constructors
            // start ScaleFactor at 1.
            SampleRate = sampleRate;
            RmsPower = rmsPower;
            Samples = (UInt32)(dramBlock != null ? dramBlock.Length : 0);
            ModulationType = modType;
            mDramBlockReferences.Add(dramBlock);
            ScaleFactor = 1;
        }
        /// <summary>
        /// Populated object without a DRAM memory location.
        /// </summary>
        public ModulationContent(double sampleRate, double rmsPower, ArbDataFormat modType, UInt32 samples)
        {
            // No segment is recorded, so DramMemoryReferences starts empty and IsMultiPart is
            // false.
            SampleRate = sampleRate;
            RmsPower = rmsPower;
            Samples = samples;
            ModulationType = modType;
            ScaleFactor = 1;
        }

        /// <summary>
        /// Always 8 bytes per sample, whatever the format: 1000 samples give 8000 bytes, while
        /// Catalog charges only 4000 for content that is not IQ64Bit.
        /// </summary>
        public UInt64 SizeInBytes
        {
            get { return (UInt64)Samples * 8; }
        }

        private readonly List<MemorySegment> mDramBlockReferences = new List<MemorySegment>();

        public List<MemorySegment> DramMemoryReferences
        {
            get { return this.mDramBlockReferences; }
        }

        public void AddDramMemoryReference(MemorySegment segment)
        {
            this.mDramBlockReferences.Add(segment);
        }

        /// <summary>
        /// True only once at least two segments are recorded.
        /// </summary>
        public Boolean IsMultiPart
        {
            get { return mDramBlockReferences.Count > 1; }
        }


        public ArbDataFormat ModulationType { get; private set; }
        public Int32 ReferenceCount { get; private set; }
        public void IncrementReferenceCount()
        {
            ReferenceCount++;
        }

        /// <summary>
        /// Stops at zero, so extra decrements never make the count negative.
        /// </summary>
        public void DecrementReferenceCount()
        {
            if (ReferenceCount > 0)
                ReferenceCount--;
        }

        public String Name { get; set; }
        public UInt32 Samples { get; private set; }
        public Double SampleRate { get; set; }
        public Double RmsPower { get; set; }
        public Marker RfBlankingMarker { get; set; }
        public Marker AlcHoldMarker { get; set; }
        public Boolean IsLicensed { get; set; }
        public String LicenseSpecification { get; set; }
        public UInt32 WaveformIdentifier { get; set; }
        public Double ScaleFactor { get; set; }
        public UInt16 MarkerPolarity { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
