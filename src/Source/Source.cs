/*
 * Manages arbitrary waveform data for the source module's first baseband channel. Upload methods
 * validate rate and power, pad short IQ arrays by repetition, record a ModulationContent in
 * ModulationCatalog and, unless simulated, write the samples into a DRAM segment. Sequences are
 * built in steps through the explicit IArbSequence members, which share the in-progress
 * CurrentSequence across Create, AddStep, AddSegment, NextStep and End; End is what moves it into
 * the catalog. Playback helpers turn a catalog entry or sequence into hardware Field and Sequence
 * lists, set sample rate and RMS power, and route the RF blanking marker to a trigger output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.BackusDsp;
using Agilent.LogFramework;
using System.IO;
using IQSourceWave;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.T93000;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.M9210.MoonstoneAPI;
using Agilent.ModularInstruments.M9211.MoonstoneAPI;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Receiver;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.Common.IO;
using S93000.Common;
using Agilent.ModularInstruments.Core.RF;
using Agilent.ModularInstruments.FeldsparAPI;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public partial class SourceModule : CommonParentModule, IImpairments, IArbSequence, ISource
    {
        #region Public API - Purpose of API is to map to typical functionality that the end-user would use.

        /// <summary>
        ///    Uploads a new modulation file to be used for arbitrary waveform generation. 
        /// </summary>
        /// <param name="referenceName">Unique identifier for the ARB.  Used by the SetupState to play a specific ARB.</param>
        /// <param name="interleavedIQ">
        ///      Array of alternating I, Q samples to be uploaded. <br/>
        ///      The array should be structured as: { I0 Q0 I1 Q1 I2 Q2 In Qn ... }
        /// </param>
        /// <param name="sampleRate">
        ///     The rate at which the samples should be played back. <br/>
        ///     Sample Rates up to 200 MHz are supported with console firmware version 2.0.9 or above.
        /// </param>
        /// <param name="rmsPower">
        ///     The value in dBm that corresponds to the root mean square power of all the samples.
        /// </param>
        /// <param name="scaleFactor">
        ///     A factor that should be multiplied by each sample in order to get the requested rmsPower
        /// </param>
        /// <param name="markers">
        ///     An array of byte values with same size as interleavedIQ for every samples.
        /// </param>
        /// <param name="rfBlankingMarker">
        ///     Indicates which byte bit used to RF blanking.
        /// </param>
        /// <param name="alcHoldMarker">
        ///     Indicates which byte bit used to ALC Hold.
        /// </param>
        public void UploadArbDoublesWithMarkers(
            string referenceName,
            ref double[] interleavedIQ,
            ref double sampleRate,
            double rmsPower,
            double scaleFactor,
            byte[] markers,
            Marker rfBlankingMarker,
            Marker alcHoldMarker,
            bool isLicensed = false,
            string licenseSpecification = "",
            uint waveformIdentifier = 0
        )
        {
            // Wrapper for backwards compatibility.
            UploadArbDm(referenceName, interleavedIQ, sampleRate, rmsPower, scaleFactor, markers, rfBlankingMarker, alcHoldMarker, isLicensed, licenseSpecification, waveformIdentifier);
        }

        /// <summary>
        ///    Uploads a new modulation file to be used for arbitrary waveform generation. 
        /// </summary>
        /// <param name="referenceName">Unique identifier for the ARB.  Used by the SetupState to play a specific ARB.</param>
        /// <param name="interleavedIQ">
        ///      Array of alternating I, Q samples to be uploaded. <br/>
        ///      The array should be structured as: { I0 Q0 I1 Q1 I2 Q2 In Qn ... }
        /// </param>
        /// <param name="sampleRate">
        ///     The rate at which the samples should be played back. <br/>
        ///     Sample Rates up to 200 MHz are supported with console firmware version 2.0.9 or above.
        /// </param>
        /// <param name="rmsPower">
        ///     The value in dBm that corresponds to the root mean square power of all the samples.
        /// </param>
        /// <param name="scaleFactor">
        ///     The value used to scale down the values in interleavedIQ by in order to get the requested rmsPower settings.
        /// </param>
        public void UploadArbD(string referenceName, double[] interleavedIQ, double sampleRate, double rmsPower, double scaleFactor)
        {
            // Rejects a bad rate or power before anything is padded, allocated or added to the
            // catalog, so a failed call leaves no state behind.
            ValidateUploadParameters(sampleRate, rmsPower, scaleFactor);

            if (interleavedIQ.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
            {
                interleavedIQ = AppendArray(interleavedIQ, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
            }

            // Sample count is half the array length because each sample is an I, Q pair. The same
            // segment object is held by both the catalog entry and the DRAM segment list.
            MemorySegment memorySegment = new MemorySegment((uint) (interleavedIQ.Length / 2), ArbDataFormat.IQ64Bit);
            var modulationContent = new ModulationContent(sampleRate, rmsPower, ArbDataFormat.IQ64Bit, memorySegment)
            {
                Name = referenceName,
                ScaleFactor = scaleFactor
            };
            
            try
            {
                // The catalog entry is added before the hardware write so the rollback below can
                // remove it. In simulation only the catalog is updated.
                ModulationCatalog.Add(referenceName, modulationContent);
                if (IsSimulated == false)
                {
                    // Only channel 0 of the baseband generator receives ARB data in these uploads.
                    var channel = m_BBG.Channels[0];
                    channel.Arb.DramSegmentList.Add(memorySegment);
                    // The segment is registered in DramSegmentList before SetMemory writes the
                    // whole array starting at sample offset 0.
                    channel.Arb.SetMemory(memorySegment, sampleOffset: 0, arbData: new ArraySegment<double>(interleavedIQ));
                }
            }
            catch (OutOfMemoryException oException)
            {
                // Only OutOfMemoryException undoes the catalog entry. It is then rethrown wrapped,
                // with the original kept as the inner exception.
                ModulationCatalog.RemoveModulationContent(referenceName);
                throw new Exception("Not enough physical host memory to transform IQ data.", oException);
            }
        }

        /// <summary>
        /// Follows the same flow as UploadArbD, but for single-precision samples; both the segment
        /// and the catalog entry are tagged IQ32Bit.
        /// </summary>
        public void UploadArbF(string referenceName, float[] interleavedIQ, double sampleRate, double rmsPower, double scaleFactor)
        {
            ValidateUploadParameters(sampleRate, rmsPower, scaleFactor);

            if (interleavedIQ.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
            {
                interleavedIQ = AppendArray(interleavedIQ, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
            }

            MemorySegment memorySegment = new MemorySegment((uint) (interleavedIQ.Length / 2), ArbDataFormat.IQ32Bit);
            var modulationContent = new ModulationContent(sampleRate, rmsPower, ArbDataFormat.IQ32Bit, memorySegment)
            {
                Name = referenceName,
                ScaleFactor = scaleFactor,
            };
            
            try
            {
                ModulationCatalog.Add(referenceName, modulationContent);
                if (IsSimulated == false)
                {
                    var channel = m_BBG.Channels[0];
                    channel.Arb.DramSegmentList.Add(memorySegment);
                    channel.Arb.SetMemory(memorySegment, sampleOffset: 0, arbData: new ArraySegment<float>(interleavedIQ));
                }
            }
            catch (OutOfMemoryException oException)
            {
                ModulationCatalog.RemoveModulationContent(referenceName);
                throw new Exception("Not enough physical host memory to transform IQ data.", oException);
            }
        }

        /// <summary>
        /// Follows the same flow as UploadArbD for 16-bit integer samples. The segment and catalog
        /// entry are tagged IQ32Bit, the same format UploadArbF uses.
        /// </summary>
        public void UploadArbS(string referenceName, short[] interleavedIQ, double sampleRate, double rmsPower, double scaleFactor)
        {
            ValidateUploadParameters(sampleRate, rmsPower, scaleFactor);

            if (interleavedIQ.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
            {
                interleavedIQ = AppendArray(interleavedIQ, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
            }

            MemorySegment memorySegment = new MemorySegment((uint) (interleavedIQ.Length / 2), ArbDataFormat.IQ32Bit);
            var modulationContent = new ModulationContent(sampleRate, rmsPower, ArbDataFormat.IQ32Bit, memorySegment)
            {
                Name = referenceName,
                ScaleFactor = scaleFactor,
            };
            
            try
            {
                ModulationCatalog.Add(referenceName, modulationContent);
                if (IsSimulated == false)
                {
                    var channel = m_BBG.Channels[0];
                    channel.Arb.DramSegmentList.Add(memorySegment);
                    channel.Arb.SetMemory(memorySegment, sampleOffset: 0, arbData: new ArraySegment<short>(interleavedIQ));
                }
            }
            catch (OutOfMemoryException oException)
            {
                ModulationCatalog.RemoveModulationContent(referenceName);
                throw new Exception("Not enough physical host memory to transform IQ data.", oException);
            }
        }

        /// <summary>
        ///    Gets information about the baseband arbitrary waveform. 
        /// </summary>
        /// <param name="ReferenceName">Unique identifier for the ARB.  </param>
        /// <param name="sampleRate">
        ///     The rate at which the samples should be played back. 
        ///     Sample Rates up to 200 MHz are supported with console firmware version 2.0.9 or above.
        /// </param>
        /// <param name="rmsPower">
        ///     The value in dBm that corresponds to the root mean square power of all the samples.
        /// </param>
        public void ArbInformation(string ReferenceName, ref double sampleRate, ref double rmsPower)
        {
            // An unknown name is logged, not thrown, and the ref arguments keep whatever values
            // the caller passed in.
            if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out var modulationContent))
            {
                string msg = string.Format("The name {0} is not in the uploaded ARB waveform catalog", ReferenceName);
                ErrorLog.AddError(msg);
                return;
            }

            sampleRate = modulationContent.SampleRate;
            rmsPower = modulationContent.RmsPower;
        }

        /// <summary>
        /// This extended form also returns the scale factor and the two marker assignments. It
        /// handles a missing name the same way as the short overload.
        /// </summary>
        public void ArbInformation(
            string ReferenceName,
            ref double arbSampleRate,
            ref double arbRmsValue,
            ref double arbScale,
            ref Marker rfMarker,
            ref Marker alcMarker
        )
        {
            if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out var modulationContent))
            {
                string msg = string.Format("The name {0} is not in the uploaded ARB waveform catalog", ReferenceName);
                ErrorLog.AddError(msg);
                return;
            }

            arbSampleRate = modulationContent.SampleRate;
            arbRmsValue = modulationContent.RmsPower;
            arbScale = modulationContent.ScaleFactor;
            rfMarker = modulationContent.RfBlankingMarker;
            alcMarker = modulationContent.AlcHoldMarker;
        }


        /// <summary>
        /// Each non-null argument overwrites the matching field of the stored entry in place, and
        /// null leaves that field as it is. An unknown name is logged without throwing.
        /// </summary>
        public void EditArbInformation(
            string referenceName,
            double? arbSampleRate = null,
            double? arbRmsValue = null,
            double? arbScaleFactor = null
        )
        {
            if (!ModulationCatalog.TryGetModulatedContent(referenceName, out ModulationContent modulationContent))
            {
                string msg = string.Format("The name {0} is not in the uploaded ARB waveform catalog", referenceName);
                ErrorLog.AddError(msg);
                return;
            }

            if (arbSampleRate != null)
            {
                modulationContent.SampleRate = (double) arbSampleRate;
            }

            if (arbRmsValue != null)
            {
                modulationContent.RmsPower = (double) arbRmsValue;
            }

            if (arbScaleFactor != null)
            {
                modulationContent.ScaleFactor = (double) arbScaleFactor;
            }
        }

        // Return a report of all modulated content contained within the current catalog.
        public string CatalogContents()
        {
            return ModulationCatalog.CatalogContentReport();
        }

        /// <summary>
        /// Resets all uploaded waveforms and sequences: it stops generation, empties the software
        /// catalog, then on hardware drops every DRAM segment and packs DRAM.
        /// </summary>
        public void ClearModulationCatalog()
        {
            // why stop? because of a bug in Feldspar, for modulation contents and sequences referencing the same data,
            // clearing dram data segments first, and then clearing the modulation catalog from SW, leaves some sequences still referencing data segments with length > 0, 
            // and the length of the segments from the modulation contents referencing the segments are marked as zero.
            m_BBG.Stop();

            ModulationCatalog.Clear();
            
            // A simulated module skips the DRAM work, but m_BBG.Stop above runs in both modes.
            if (IsSimulated == false)
            {
                var channel = m_BBG.Channels[0];
                channel.Arb.DramSegmentList.Clear();
                channel.Arb.PackDram();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shared precondition check for every upload overload. The sample rate must lie in (0,
        /// MaxSampleRate] and the RMS power within the inclusive mLimitsRmsModulation range; each
        /// failure throws a plain Exception.
        /// </summary>
        private void ValidateUploadParameters(double sampleRate, double rmsPower, double scaleFactor)
        {
            if (sampleRate <= 0)
            {
                throw new Exception($"The requested sample rate ({sampleRate} Hz) has to be positive.");
            }
            if (sampleRate > ModulationCatalog.MaxSampleRate)
            {
                // The message reports MHz: a request of 250e6 Hz is shown as 250.
                throw new Exception($"The sample rate ({sampleRate / 1e6} MHz) exceeds the limit ({ModulationCatalog.MaxSampleRate / 1e6} MHz).");
            }

            if ((rmsPower < mLimitsRmsModulation.Minimum) || (rmsPower > mLimitsRmsModulation.Maximum))
            {
                throw new Exception(
                    $"The specified RMS value of {rmsPower:0.0} is out of the range of {mLimitsRmsModulation.Minimum:0.0} and {mLimitsRmsModulation.Maximum:0.0} dBm"
                );
            }
        }

        /// <summary>
        /// Make the target list size bigger by appending copies of the original.
        /// </summary>
        /// <typeparam name="T">Element data type.</typeparam>
        /// <param name="original">Original list.</param>
        /// <param name="minimumSize">Minimum number of elements the final list needs to have.</param>
        /// <returns>A list with the new size with a copy of the elements in original.</returns>
        private static List<T> AppendArray<T>(IEnumerable<T> original, int minimumSize)
        {
            // The result starts as one full copy of the original, so it always holds at least the
            // original elements.
            List<T> target = new List<T>(original);
            // The Count > 0 test stops an empty input from looping forever; an empty input comes
            // back empty. Growth is by whole copies, so the result can exceed minimumSize: 3
            // elements with a minimum of 8 grow 3, 6, 9.
            while (target.Count > 0 && target.Count < minimumSize)
            {
                target.AddRange(original);
            }
            return target;
        }

        /// <summary>
        /// Converts a byte into a Marker only when that numeric value is a defined enum member; any
        /// other value throws.
        /// </summary>
        private static Marker Byte2MarkerType(byte n)
        {
            if (Enum.IsDefined(typeof(Marker), (int) n))
            {
                return (Marker) n;
            }
            else
            {
                throw new Exception(n + " is not defined Marker");
            }
        }

        /// <summary>
        /// Loads a single catalog entry as the active playback sequence on channel 0. A positive
        /// shortTime, in seconds, limits the field length to the start of the waveform; the default
        /// of -1 keeps the full sample count.
        /// </summary>
        private void ConfigureArbPlayback(ModulationContent content, double shortTime = -1)
        {
            var channel = m_BBG.Channels[0];
            channel.SampleRate = content.SampleRate;

            // RmsModulation takes the entry's stored RMS power, so the output level follows the
            // value given at upload.
            RmsModulation = content.RmsPower;

            // Marker routing is configured from the entry's marker settings before the channel's
            // sequence list is replaced.
            SetupMarker((byte) content.RfBlankingMarker, (byte) content.AlcHoldMarker, content.MarkerPolarity);
            uint totalSamples = content.Samples;
            if (shortTime > 0)
            {
                // Converts the entry's length to seconds: 1000 samples at 1 MHz is 1 ms. A subset
                // longer than that throws.
                double wholeArbTime = content.Samples / content.SampleRate;
                if (shortTime > wholeArbTime)
                {
                    throw new Exception("Arb subset time is larger than ARB length");
                }

                // Converts seconds back to samples with rounding: 0.5 ms at 1 MHz gives 500
                // samples.
                totalSamples = (uint) Math.Round(shortTime * content.SampleRate);
            }

            FieldList fieldList = new FieldList();
            bool first = true;
            // Each DRAM segment of the entry becomes one field, and every field is given the same
            // totalSamples length.
            foreach (MemorySegment m in content.DramMemoryReferences)
            {
                // Turn on Burst once for each fieldList
                int opt = ((first) ? 1 : 0);
                // Only the first field carries marks 1; every later field carries 0.
                var field = new Field(
                    constant: false,
                    dataFormat: content.ModulationType,
                    dataSource: ArbDataSource.Dram,
                    length: totalSamples,
                    marks: opt,
                    mapSelect: 0,
                    memorySegment: m);
                first = false;
                fieldList.Add(field);
            }

            // Stored in mLastSequenceList as well as loaded onto the channel below. It is one
            // sequence with marks 1, next index 0 and repeat 1.
            mLastSequenceList = new SequenceList()
            {
                new Sequence(
                    fieldList,
                    marks: 1,
                    nextSeq: 0,
                    repeat: 1)
            };

            // A CW sequence wrapping mCwField is rebuilt and stored in mCwSequenceList on each
            // call, but it is not loaded onto the channel here.
            FieldList fieldListCw = new FieldList() {mCwField};
            mCwSequenceList = new SequenceList()
            {
                new Sequence(
                    fieldList: fieldListCw,
                    marks: 0,
                    nextSeq: 0,
                    repeat: 1)
            };

            // Clearing first leaves the channel holding only the new sequence instead of appending
            // to an earlier one.
            channel.Arb.SequenceList.Clear();
            channel.Arb.SequenceList.AddRange(mLastSequenceList);
        }

        /// <summary>
        /// Sequence counterpart of ConfigureArbPlayback. It routes channel 0 from ARB to DAC,
        /// applies the sequence's sample rate, RMS power and markers, and loads the list produced
        /// by BuildSequenceList.
        /// </summary>
        private void ConfigureSequencePlayback(ArbSequence sequence)
        {
            InitializeFeldsparChanel();

            // This rate is the one End stored, taken from the first segment of the first step.
            m_BBG.Channels[0].SampleRate = sequence.SampleRate;

            RmsModulation = sequence.RmsPower;

            SetupMarker((byte) sequence.RfBlankingMarker, (byte) sequence.AlcHoldMarker, sequence.MarkerPolarity);
            var sequenceList = BuildSequenceList(sequence);

            // The built list is also kept in mLastSequenceList, as in single-waveform playback.
            mLastSequenceList = sequenceList;

            FieldList fieldListCw = new FieldList() {mCwField};
            mCwSequenceList = new SequenceList()
            {
                new Sequence(
                    fieldList: fieldListCw,
                    marks: 0,
                    nextSeq: 0,
                    repeat: 1)
            };

            m_BBG.Channels[0].Arb.SequenceList.Clear();
            m_BBG.Channels[0].Arb.SequenceList.AddRange(sequenceList);
        }

        /// <summary>
        /// Sets channel 0 input to ARB and output to DAC; in this code only the sequence path calls
        /// it.
        /// </summary>
        private void InitializeFeldsparChanel()
        {
            var channel = m_BBG.Channels[0];
            channel.Input = BBG_SubModule.Inputs.Arb;
            channel.Output = BBG_SubModule.Outputs.Dac;
        }

        /// <summary>
        /// Turns an ArbSequence into hardware Sequence entries, one per step in step order, plus
        /// one extra entry appended after the last step. An empty sequence yields an empty list.
        /// </summary>
        private static SequenceList BuildSequenceList(ArbSequence sequence)
        {
            var sequenceList = new SequenceList();
            // The first pass maps each step name to its index so NextSequenceStep names can be
            // resolved in the second pass. A repeated name would make Dictionary.Add throw, which
            // AddStep's duplicate check prevents.
            var stepNameLookUp = new Dictionary<string, int>();

            int sequenceFieldCounter = 0;
            foreach (var step in sequence.Steps)
            {
                // Indices follow step order, starting at 0.
                stepNameLookUp.Add(step.Name, sequenceFieldCounter++);
            }

            int numberOfSteps = sequenceFieldCounter;
            sequenceFieldCounter = 0;

            bool first = true;
            foreach (var step in sequence.Steps)
            {
                FieldList fieldList = new FieldList();

                // Reset for each step, so bit 1 goes to the first content of every step, not only
                // of the first step.
                bool marksSet = true;

                foreach (var content in step.Segments)
                {
                    // Turn on Burst once for each field
                    int opt = (1);

                    // Bit 0 is set on each content's first field, and bit 1 only on the step's
                    // first content. The step's first field therefore gets 3, and the first fields
                    // of its other contents get 1.
                    if (marksSet)
                    {
                        opt |= 0x2;
                        marksSet = false;
                    }

                    bool firstSegment = true;
                    foreach (MemorySegment m in content.DramMemoryReferences)
                    {
                        // Within one content only its first DRAM segment carries marks; the rest
                        // get 0. Field length here is each segment's own length, unlike in
                        // ConfigureArbPlayback.
                        int optForSegment = (firstSegment ? opt : 0);
                        var field = new Field(
                            constant: false,
                            dataFormat: content.ModulationType,
                            dataSource: ArbDataSource.Dram,
                            length: m.Length,
                            marks: optForSegment,
                            mapSelect: 0,
                            memorySegment: m);
                        firstSegment = false;
                        fieldList.Add(field);
                    }
                }

                // An empty NextSequenceStep means next index 0. A name missing from the lookup
                // would throw KeyNotFoundException, which End's check guards against.
                int nextSequence = 0;
                if (step.NextSequenceStep != string.Empty)
                {
                    nextSequence = stepNameLookUp[step.NextSequenceStep];
                }

                int marks = 0;
                // Sequence-level marks are 1 only on the first step.
                if (first)
                {
                    marks = 1;
                    first = false;
                }

                // For the last step the next index is numberOfSteps, the slot the extra entry
                // below is appended into, rather than its named target.
                if (++sequenceFieldCounter == numberOfSteps)
                {
                    sequenceList.Add(
                        new Sequence(
                            fieldList: fieldList,
                            marks: marks,
                            nextSeq: sequenceFieldCounter,
                            repeat: (int) step.Repetitions));

                    // The extra entry copies the target step's fields, next index and repeat
                    // count, with bit 1 added to its marks. Example: steps A, B, C with C pointing
                    // to A give 0 A, 1 B, 2 C with next 3, and 3 a copy of A with marks 1 | 2 = 3
                    // and A's next index.
                    Sequence currSeq = sequenceList[nextSequence];
                    marks = currSeq.Marks | 0x2;
                    var newSeq = new Sequence(currSeq.FieldList, marks, currSeq.NextSequence, currSeq.RepeatCount);
                    sequenceList.Add(newSeq);
                }
                else
                {
                    sequenceList.Add(
                        new Sequence(
                            fieldList: fieldList,
                            marks: marks,
                            nextSeq: nextSequence,
                            repeat: (int) step.Repetitions));
                }
            }

            return sequenceList;
        }

        /// <summary>
        /// Routes the RF blanking marker to the RF_BLANKING trigger. The low byte of markerPolarity
        /// holds one polarity bit per marker, bit 0 for marker 1. If any bit of the high byte is
        /// set, the mask is treated as zero.
        /// </summary>
        private void SetupMarker(byte rfBlankMrkNum, byte alcHoldMrkNum, ushort markerPolarity)
        {
            bool useUltraSubsystemSwitching = (markerPolarity & 0xFF00) != 0x0000;
            byte altMarkerPolarity = (byte) (markerPolarity & 0x00FF);
            byte bitMask = useUltraSubsystemSwitching ? (byte) 0 : altMarkerPolarity;

            // Setup Marker Routing for RF_Blanking signal
            // Trigger config

            var trigger = GetTrigger(TriggerAliases.RF_BLANKING);
            // Set on every call, whether or not a blanking marker is used.
            m_BBG.DataDelayCount = 400;

            // Only markers 1 to 4 drive blanking. Any other number takes the else branch, which
            // turns the trigger into a disabled input.
            if (rfBlankMrkNum >= 1 && rfBlankMrkNum <= 4)
            {
                this.RfBlankingMode = SourceModule.eRfBlankingMode.Fast;
                this.RfBlankingTriggerSource = SourceModule.eRfBlankingTriggerSource.C2S_USER4;
                trigger.Duration = 1e-6;
                trigger.Polarity = TriggerPolarity.Positive;
                trigger.Mode = TriggerMode.Normal;
                trigger.Direction = TriggerDirection.Output;
                trigger.Enabled = true;

                // Markers 1 to 4 map in order to GPFirmware17 to GPFirmware20.
                switch (rfBlankMrkNum)
                {
                    case 1:
                        trigger.OutputPortSource = TriggerSource.GPFirmware17;
                        break;
                    case 2:
                        trigger.OutputPortSource = TriggerSource.GPFirmware18;
                        break;
                    case 3:
                        trigger.OutputPortSource = TriggerSource.GPFirmware19;
                        break;
                    case 4:
                        trigger.OutputPortSource = TriggerSource.GPFirmware20;
                        break;
                }

                // Selects this marker's polarity bit. With polarity 0x0005, marker 3 gives (5 >>
                // 2) & 1 = 1, negative logic, and marker 2 gives 0, positive logic. A zero mask
                // always gives positive logic.
                bool typeOfMarker = Convert.ToBoolean(((bitMask >> (rfBlankMrkNum - 1)) & 1));

                if (typeOfMarker == true) //Negative logic
                {
                    // In Feldspar, "invert" does not mean OPPOSITE Polarity above, or 
                    // the default IDLE.  In Feldspar, Invert means to apply the Idle 
                    // Polarity Level on each individual bit.
                    // i.e. if IDLE = Low, Invert = "0000 0000".
                    // OR, if IDLE = High, Invert = "1111 1111".
                    //
                    // rfBlankMrkNum=negative < 0x08> -> rfBlankMrkNum=positive < 0x10> -> Invert == False
                    // -> Pattern: IDLE, then rfBlankMrkNum=Low, IDLE, then Rf Burst
                    trigger.Invert = false;
                }
                else //Positive logic
                {
                    // In Feldspar, "invert" does not mean OPPOSITE Polarity above, or 
                    // the default IDLE.  In Feldspar, Invert means to apply the Idle 
                    // Polarity Level on each individual bit.
                    // i.e. if IDLE = Low, Invert = "0000 0000".
                    // OR, if IDLE = High, Invert = "1111 1111".
                    //
                    // rfBlankMrkNum=positive < 0x10 -> rfBlankMrkNum=negative < 0x08> -> Invert == True
                    // -> Pattern: IDLE, then rfBlankMrkNum=LOW, IDLE, then Rf Burst
                    trigger.Invert = true; // true for positive logic
                }
            }
            else
            {
                // The no-delay mark mask is cleared when blanking is off.
                m_BBG.NoDelayMarkMask = 0;
                this.RfBlankingMode = SourceModule.eRfBlankingMode.None;
                this.RfBlankingTriggerSource = SourceModule.eRfBlankingTriggerSource.C2S_USER4;

                trigger.Direction = TriggerDirection.Input;
                trigger.Enabled = false;
                trigger.OutputPortSource = TriggerSource.NoneAndIdle;
            }

            // Whichever branch ran, its trigger settings are written with this one Apply call.
            trigger.Apply();
        }

        #region ISource Members
        /// <summary>
        /// Returns the module itself, whose explicit IArbSequence members build sequences in
        /// CurrentSequence.
        /// </summary>
        public IArbSequence Sequence
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Holds the sequence being built. Create sets it and End clears it back to null.
        /// </summary>
        private ArbSequence CurrentSequence { get; set; }
        #endregion

        /// <summary>
        /// Starts a new sequence, rejecting empty names and names already used by a catalog
        /// sequence. An unfinished CurrentSequence is replaced without being added.
        /// </summary>
        void IArbSequence.Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("The Sequence name must not be null or empty.");
            }

            if (ModulationCatalog.TryGetSequence(name, out var _))
            {
                throw new Exception(string.Format("The Sequence named {0} already exists.", name));
            }

            CurrentSequence = new ArbSequence(ErrorLog, name);
        }

        /// <summary>
        /// Catalog errors are logged and then rethrown unchanged.
        /// </summary>
        void IArbSequence.Remove(string name)
        {
            try
            {
                ModulationCatalog.RemoveSequence(name);
            }
            catch (Exception e)
            {
                ErrorLog.AddError(e);
                throw;
            }
        }

        /// <summary>
        /// Validates the in-progress sequence, stamps it with the first segment's rate and power,
        /// adds it to the catalog and closes it.
        /// </summary>
        void IArbSequence.End()
        {
            if (CurrentSequence == null)
            {
                ErrorLog.AddError("No active Sequence to End.");
                throw new Exception("No active Sequence to End.");
            }

            // These defaults survive only when there are no steps, leaving a sample rate of 0 and
            // an RMS of 1.0.
            bool firstContent = true;
            double sampleRate = 0.0;
            double RMS = 1.0;

            foreach (var step in CurrentSequence.Steps)
            {
                // Every non-empty NextSequenceStep must name an existing step, which lets
                // BuildSequenceList resolve it without a missing-key error.
                if (!step.NextSequenceStep.Equals(string.Empty) &&
                    !CurrentSequence.TryGetStep(step.NextSequenceStep, out var _))
                {
                    string msg = string.Format(
                        "Unable to end the current Sequence, step {0} refers to step {1} which doesn't exist.",
                        step.Name,
                        step.NextSequenceStep
                    );
                    ErrorLog.AddError(msg);
                    throw new Exception(msg);
                }

                // check that each step contains at least one segment
                if (!step.Segments.GetEnumerator().MoveNext())
                {
                    var msg = string.Format("Unable to end the current Sequence. Step {0} has to have at least one Segment in it.", step.Name);
                    ErrorLog.AddError(msg);
                    throw new Exception(msg);
                }

                // Verify that the sample rates are the same for all the modultated contents
                foreach (var modulationContent in step.Segments)
                {
                    if (firstContent)
                    {
                        sampleRate = modulationContent.SampleRate;
                        RMS = modulationContent.RmsPower;
                        firstContent = false;
                    }
                    else
                    {
                        // A differing sample rate is logged but does not stop End; the first
                        // content's rate is still used for the whole sequence.
                        if (sampleRate != modulationContent.SampleRate)
                        {
                            string msg =
                                "The default sample rate of the ARB '{0}' ({1} MHz) is different from that of the first one ({2} MHz).";
                            msg = string.Format(msg, modulationContent.Name, modulationContent.SampleRate / 1e6, sampleRate / 1e6);
                            ErrorLog.AddError(msg);
                        }
                    }
                }
            }

            // These overwrite any RmsPower set earlier through the IArbSequence property with the
            // first content's value.
            CurrentSequence.SampleRate = sampleRate;
            CurrentSequence.RmsPower = RMS;
            ModulationCatalog.Add(CurrentSequence);
            // Clearing CurrentSequence ends the build, so further AddStep or AddSegment calls need
            // a new Create.
            CurrentSequence = null;
        }

        /// <summary>
        /// Empties the in-progress sequence but keeps it open; with no active sequence it does
        /// nothing.
        /// </summary>
        void IArbSequence.Clear()
        {
            if (CurrentSequence != null)
            {
                CurrentSequence.ClearSequence();
            }

            return;
        }

        /// <summary>
        /// Step names must be unique within the sequence; a reused name is logged and thrown.
        /// </summary>
        void IArbSequence.AddStep(string ReferenceName)
        {
            if (CurrentSequence == null)
            {
                ErrorLog.AddError("No active sequence to AddStep to.");
                throw new Exception("No active sequence to AddStep to.");
            }

            if (CurrentSequence.TryGetStep(ReferenceName, out var _))
            {
                string msg = string.Format("The step reference name {0} has been used.", ReferenceName);
                ErrorLog.AddError(msg);
                throw new Exception(msg);
            }

            CurrentSequence.AddStep(ReferenceName);
        }

        void IArbSequence.NextStep(string ReferenceName)
        {
            if (CurrentSequence == null)
            {
                ErrorLog.AddError("No active sequence to apply a NextStep to.");
                throw new Exception("No active sequence to apply a NextStep to.");
            }

            try
            {
                CurrentSequence.NextStep(ReferenceName);
            }
            catch (Exception e)
            {
                ErrorLog.AddError(e);
                throw;
            }
        }

        /// <summary>
        /// Delegates to CurrentSequence.StepRepetitions; errors from it are logged and rethrown.
        /// </summary>
        uint IArbSequence.StepRepetitions
        {
            get
            {
                if (CurrentSequence == null)
                {
                    ErrorLog.AddError("No active sequence to get Repetition count from.");
                    throw new Exception("No active sequence to get Repetition count from.");
                }

                try
                {
                    return CurrentSequence.StepRepetitions;
                }
                catch (Exception e)
                {
                    ErrorLog.AddError(e);
                    throw;
                }
            }
            set
            {
                // The 1 to 65535 range is checked before the active-sequence check, so an
                // out-of-range value fails first.
                if ((value < 1U) || (value > 65535U))
                {
                    ErrorLog.AddError("The Sequence StepRepetitions value must be in the range of [1,65535]");
                    throw new Exception("The Sequence StepRepetitions value must be in the range of [1,65535]");
                }

                if (CurrentSequence == null)
                {
                    ErrorLog.AddError("No active sequence to apply Repetition count to.");
                    throw new Exception("No active sequence to apply Repetition count to.");
                }

                try
                {
                    CurrentSequence.StepRepetitions = value;
                }
                catch (Exception e)
                {
                    ErrorLog.AddError(e);
                    throw;
                }
            }
        }

        double IArbSequence.RmsPower
        {
            get
            {
                if (CurrentSequence == null)
                {
                    ErrorLog.AddError("No active sequence to get RMS Power from.");
                    throw new Exception("No active sequence to get RMS Power from.");
                }

                try
                {
                    return CurrentSequence.RmsPower;
                }
                catch (Exception e)
                {
                    ErrorLog.AddError(e);
                    throw;
                }
            }
            set
            {
                // Uses the same inclusive range as the uploads. This error is thrown without being
                // logged, unlike the others in these members.
                if ((value < mLimitsRmsModulation.Minimum) || (value > mLimitsRmsModulation.Maximum))
                {
                    throw new Exception(
                        string.Format(
                            "Tne specified RMS value of {0:0.0} is out of the range of {1:0.0} and {2:0.0} dBm",
                            value,
                            mLimitsRmsModulation.Minimum,
                            mLimitsRmsModulation.Maximum)
                    );
                }

                if (CurrentSequence == null)
                {
                    ErrorLog.AddError("No active sequence to apply RMS Power to.");
                    throw new Exception("No active sequence to apply RMS Power to.");
                }

                try
                {
                    CurrentSequence.RmsPower = value;
                }
                catch (Exception e)
                {
                    ErrorLog.AddError(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Appends a catalog waveform to the in-progress sequence, keeping one RF blanking marker
        /// and one ALC hold marker for the whole sequence.
        /// </summary>
        void IArbSequence.AddSegment(string ReferenceName)
        {
            if (CurrentSequence == null)
            {
                ErrorLog.AddError("No active sequence to AddSegment to.");
                throw new Exception("No active sequence to AddSegment to.");
            }

            // Only waveform entries are accepted as segments, looked up by name.
            if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out ModulationContent content))
            {
                string msg = string.Format("The reference '{0}' wasn't found in the ARB catalog", ReferenceName);
                ErrorLog.AddError(msg);
                throw new Exception(msg);
            }

            // The first non-None marker is adopted, and later contents must match it or use None.
            // After a content with marker 2, one with None passes and one with 3 throws.
            if (CurrentSequence.RfBlankingMarker == Marker.None)
            {
                CurrentSequence.RfBlankingMarker = content.RfBlankingMarker;
            }
            else if (content.RfBlankingMarker != Marker.None && CurrentSequence.RfBlankingMarker != content.RfBlankingMarker)
            {
                string msg = "RF blanking marker of the specified modulated content '{0}' doesn't match other contents' setting.";
                msg = string.Format(msg, ReferenceName);
                ErrorLog.AddError(msg);
                throw new Exception(msg);
            }

            // The ALC hold marker follows the same adopt-then-match rule.
            if (CurrentSequence.AlcHoldMarker == Marker.None)
            {
                CurrentSequence.AlcHoldMarker = content.AlcHoldMarker;
            }
            else if (content.AlcHoldMarker != Marker.None && CurrentSequence.AlcHoldMarker != content.AlcHoldMarker)
            {
                string msg = "ALC hold marker of the specified modulated content '{0}' doesn't match other contents' setting.";
                msg = string.Format(msg, ReferenceName);
                ErrorLog.AddError(msg);
                throw new Exception(msg);
            }

            try
            {
                CurrentSequence.AddModulationSegment(content);
            }
            catch (Exception e)
            {
                ErrorLog.AddError(e);
                throw;
            }
        }


        /// <summary>
        /// The default rate 2e8 is 200 MHz.
        /// </summary>
        public void PlayArbFile(string FileName, StartTriggerType StartEvent)
        {
            PlayArbFile(FileName, StartEvent, 2e8);
        }

        public void PlayArbFile(string FileName, StartTriggerType StartEvent, double sampleRate)
        {
            int portNumber = 0;
            int testModel = 0;
            // Trigger port and test model are gathered first but passed on only in the non-WFM
            // branch.
            CollectArbTriggerInformation(ref portNumber, ref testModel);
            // The extension check is case-insensitive through ToUpper.
            if (Path.GetExtension(FileName).ToUpper().Equals(".WFM"))
            {
                // The file name without its directory becomes the catalog key.
                var encryptedName = Path.GetFileName(FileName);
                // Need to remove first since the arbs uploaded through IVI only through 
                // ClearModulationCatalog
                RemoveArb(encryptedName, modulationStop: true);
                UploadEncryptedArb(encryptedName, FileName);
                // This branch always plays with StartTriggerType.Start; the StartEvent and
                // sampleRate arguments are not used here.
                PlayArb(encryptedName, StartTriggerType.Start);
            }
            else
            {
                PlayArbFile(FileName, StartEvent, sampleRate, portNumber, testModel);
            }
        }

        /// <summary>
        /// Only .WFM files are accepted. The file goes through the same remove-then-upload order as
        /// PlayArbFile, then only the first shortTime seconds play, using the caller's StartEvent.
        /// </summary>
        public void PlayArbFileSubset(string FileName, StartTriggerType StartEvent, double sampleRate, double shortTime)
        {
            if (!Path.GetExtension(FileName).ToUpper().Equals(".WFM"))
            {
                throw new Exception("the ARB file is not a WFM file, use play shortwaveform");
            }

            var encryptedName = Path.GetFileName(FileName);
            // Need to remove first since the arbs uploaded through IVI only through 
            // ClearModulationCatalog
            RemoveArb(encryptedName, modulationStop: true);
            UploadEncryptedArb(encryptedName, FileName);
            PlayArbSubset(encryptedName, shortTime, StartEvent);
        }

        #endregion
    }
}
