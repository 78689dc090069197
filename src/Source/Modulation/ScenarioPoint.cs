/*
 * Describes one named playback point in a scenario, which plays either an arb sequence or a single
 * modulation content, never both. Each setter first releases whatever the point held before,
 * decrementing the reference count on the old sequence and on the old content. It then adds a
 * reference on the new value if that value is not null. As a result, the counts on those objects
 * follow how many points use them.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    using System;
    using System.Runtime.InteropServices;

    #region Scenario Point structure

    [ComVisible(false)]
    public class ScenarioPoint
    {
        #region private members
        private ArbSequence mSequence;

        private ModulationContent mModulationContent;
        #endregion

        #region constructor
        public ScenarioPoint(String name)
        {
            this.Name = name;
        }
        #endregion

        public String Name { get; private set; }

        /// <summary>
        /// Sequence to be playback
        /// </summary>
        public ArbSequence Sequence
        {
            get
            {
                return mSequence;
            }

            set
            {
                // Setting Sequence also clears Arb. For example, a point holding content A that is
                // given sequence S leaves A's count one lower, S's count one higher, and Arb null.
                if (mSequence != null)
                {
                    this.mSequence.DecrementReferenceCount();
                    this.mSequence = null;
                }

                if (mModulationContent != null)
                {
                    this.mModulationContent.DecrementReferenceCount();
                    this.mModulationContent = null;
                }

                this.mSequence = value;
                if (this.mSequence != null)
                {
                    this.mSequence.IncrementReferenceCount();
                }
            }
        }

        /// <summary>
        /// Arb sample to be playback
        /// </summary>
        public ModulationContent Arb
        {
            get
            {
                return this.mModulationContent;
            }

            set
            {
                // This mirrors the Sequence setter, so setting Arb drops any sequence. Assigning
                // null only releases what was held.
                if (mSequence != null)
                {
                    this.mSequence.DecrementReferenceCount();
                    this.mSequence = null;
                }

                if (this.mModulationContent != null)
                {
                    this.mModulationContent.DecrementReferenceCount();
                    this.mModulationContent = null;
                }

                this.mModulationContent = value;
                if (mModulationContent != null)
                {
                    this.mModulationContent.IncrementReferenceCount();
                }
            }
        }
    }
    #endregion
}
