namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;

    /// <summary>
    /// Stepping item in Arb sequence construction
    /// </summary>
    [ComVisible(false)]
    public class SequenceStep
    {
        /// <summary>
        /// 10 is only the initial capacity; any number of segments can be added.
        /// </summary>
        private readonly IList<ModulationContent> mSegments = new List<ModulationContent>(10);

        public SequenceStep(String name)
        {
            this.Name = name;
            // Defaults to a single pass. An empty NextSequenceStep means no successor is linked.
            this.Repetitions = 1;
            this.NextSequenceStep = string.Empty;
        }

        public String Name { get; private set; }

        /// <summary>
        /// Repetitions are only valid if followed by another step 
        /// else it gets ignored.
        /// </summary>
        public UInt32 Repetitions { get; set; }

        public String NextSequenceStep { get; set; }

        public IEnumerable<ModulationContent> Segments
        {
            get { return this.mSegments; }
        }

        public void AddModulationSegment(ModulationContent segment)
        {
            this.mSegments.Add(segment);
        }
    }
}
