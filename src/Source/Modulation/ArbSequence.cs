/*
 * Holds an arbitrary-waveform playback sequence: an ordered list of steps, each holding modulation
 * segments, a repetition count and the name of the step that follows. It also carries playback
 * settings such as sample rate, RMS power and marker choices. AddStep appends a step and chains it
 * from the previous one. NextStep, StepRepetitions and AddModulationSegment all act on the most
 * recently added step, so AddStep has to be called first. A reference count records how many
 * scenario points currently use the sequence.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    using System;
    using System.Runtime.InteropServices;
    using Agilent.ModularInstruments.Core.Utility;
    using System.Collections.Generic;

    /// <summary>
    /// Describe playback sequence.
    /// </summary>
    [ComVisible(false)]
    public class ArbSequence
    {
        #region private members
        IErrorLog ErrLog;
        /// <summary>
        /// Steps are kept in insertion order, and the last node is the one the step-editing members
        /// change.
        /// </summary>
        private readonly LinkedList<SequenceStep> mSteps = new LinkedList<SequenceStep>();
        #endregion

        #region constructor
        public ArbSequence(IErrorLog errLog, string name)
        {
            this.ErrLog = errLog;
            this.Name = name;
            // Both markers start as Marker.None, so a new sequence selects no RF blanking or ALC
            // hold marker until one is assigned.
            this.RfBlankingMarker = Marker.None;
            this.AlcHoldMarker = Marker.None;
        }

        public ArbSequence(IErrorLog errLog)
        {
            this.ErrLog = errLog;
            this.Name = null;
            this.RfBlankingMarker = Marker.None;
            this.AlcHoldMarker = Marker.None;
        }
        #endregion

        /// <summary>
        /// Name of the arb sequence
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// A reference count of the number of scenario that are referencing this arb sequence
        /// </summary>
        public int ReferenceCount { get; private set; }

        /// <summary>
        /// Increment reference count to the arb segment
        /// </summary>
        public void IncrementReferenceCount()
        {
            this.ReferenceCount++;
        }

        /// <summary>
        /// Decrement reference count to the arb segment
        /// </summary>
        public void DecrementReferenceCount()
        {
            // The count is floored at zero, so an extra release on a count of 0 leaves it at 0
            // instead of going negative.
            if (this.ReferenceCount > 0)
            {
                this.ReferenceCount--;
            }
        }

        public double SampleRate { get; set; }

        public double RmsPower { get; set; }

        public Marker RfBlankingMarker { get; set; }

        public Marker AlcHoldMarker { get; set; }

        public UInt16 MarkerPolarity { get; set; }

        public IEnumerable<SequenceStep> Steps
        {
            get { return this.mSteps; }
        }

        public void ClearSequence()
        {
            this.mSteps.Clear();
        }

        #region Arb segment playback sequence management
        /// <summary>
        /// Define a new step in arbitrary waveform playback.
        /// </summary>
        /// <param name="referenceName">Name of the references, used to link different steps together.</param>
        public void AddStep(String referenceName)
        {
            SequenceStep step = new SequenceStep(referenceName);
            if (mSteps.Count > 0)
            {
                // Links the previous tail to the new step by name. For example, after AddStep("A")
                // and AddStep("B"), A's NextSequenceStep is "B", while B keeps the empty string
                // set by SequenceStep until another step is added or NextStep changes it.
                mSteps.Last.Value.NextSequenceStep = step.Name;
            }
            this.mSteps.AddLast(step);
        }

        /// <summary>
        /// Step to the new sequence step
        /// </summary>
        public void NextStep(String referenceName)
        {
            if(this.mSteps.Count < 1)
            {
                ErrLog.AddError("No Step is defined. Call Modulation.Sequence.AddStep first to define a Step.");
            }
            // Overwrites the link that AddStep set on the last step, so it can name any step,
            // including an earlier one.
            this.mSteps.Last.Value.NextSequenceStep = referenceName;
        }

        /// <summary>
        /// Arb playback repetition
        /// </summary>
        public UInt32 StepRepetitions
        {
            get 
            {
                if(this.mSteps.Count < 1)
                {
                    ErrLog.AddError("No Step is defined. Call Modulation.Sequence.AddStep first to define a Step.");
                }
                // Only the last step is read or written, so a value set before the next AddStep
                // stays with the earlier step.
                return this.mSteps.Last.Value.Repetitions;
            }

            set 
            {
                if(this.mSteps.Count < 1)
                {
                    ErrLog.AddError("No Step is defined. Call Modulation.Sequence.AddStep first to define a Step.");
                }

                this.mSteps.Last.Value.Repetitions = value;
            }
        }

        /// <summary>
        /// Define to playback modulation data
        /// </summary>
        /// <param name="entry"></param>
        public void AddModulationSegment(ModulationContent entry)
        {
            if (this.mSteps.Count < 1)
            {
                ErrLog.AddError("No Step is defined. Segment should be in a Step. Call Modulation.Sequence.AddStep before calling Modulation.Sequence.AddSegment.");
            }
            this.mSteps.Last.Value.AddModulationSegment(entry);
            // The segment is counted once per addition, so adding the same entry twice raises its
            // count by two.
            entry.IncrementReferenceCount();
        }

        public bool TryGetStep(String referenceName, out SequenceStep step)
        {
            foreach (SequenceStep s in this.mSteps)
            {
                // string.Equals here is ordinal and case-sensitive, and the scan stops at the
                // first match, so with duplicate names only the earliest step is returned.
                if (s.Name.Equals(referenceName))
                {
                    step = s;
                    return true;
                }
            }
            step = null;
            return false;
        }
        #endregion
    }

}
