/*
 * Keeps the record of ARB waveforms, sequences and lists (scenarios) held by the modulator, each
 * in its own name-keyed dictionary that is locked while it is used. Adding and removing waveforms
 * keeps MemoryUsed in step with a per-waveform byte charge, and FreeSpace compares that against
 * the limit chosen by MemoryAllocation. Waveform changes also drive license bookkeeping: the first
 * licensed waveform raises AssignModule to subscribed listeners, and losing the last one, or
 * clearing, raises UnassignModule.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    [ComVisible(false)]
    public sealed class Catalog
    {
        /// <summary>
        /// Waveforms by reference name; its lock also serialises MemoryUsed updates, and events are
        /// raised while it is held, so the lock order is mArbCatalog then mListener.
        /// </summary>
        private readonly Dictionary<String, ModulationContent> mArbCatalog = new Dictionary<string, ModulationContent>();
        private readonly Dictionary<String, Scenario> mScenarioCatalog = new Dictionary<String, Scenario>();
        private readonly Dictionary<String, ArbSequence> mSequenceCatalog = new Dictionary<String, ArbSequence>();
        /// <summary>
        /// Add, RemoveSequence and RemoveScenario record problems here instead of throwing.
        /// </summary>
        private IErrorLog ErrLog;
        /// <summary>
        /// Ceiling of 50,000,000 samples per second by default; Add logs an error for any entry
        /// whose SampleRate is higher and reports that rate in MSa/s.
        /// </summary>
        private double mMaxSampleRate = 50000000;

        /// <summary>
        /// Byte limits indexed by the integer value of MemoryAllocation; the (Int64) casts keep
        /// 2048*1024*1024 and larger products out of Int32 arithmetic, where they would overflow.
        /// </summary>
        private static readonly Int64[] mMemoryLimits = new Int64[] {128* 1024 * 1024
                                                                    ,256* 1024 * 1024
                                                                    ,512*1024*1024
                                                                    ,1024* 1024*1024
                                                                    ,2048* (Int64)1024*1024
                                                                    ,4096*(Int64)1024 * 1024};

        public Catalog(IErrorLog errLog, String licenseModelName)
        {
            this.MemoryAllocation = MemorySizeOption.M01;
            this.ErrLog = errLog;
            this.mLicenseModelName = licenseModelName;
        }

        /// <summary>
        /// Returns the live dictionary, so callers who change it directly skip the locking and the
        /// MemoryUsed accounting done by Add and RemoveModulationContent.
        /// </summary>
        public Dictionary<String, ModulationContent> ArbCatalog
        {
            get { return mArbCatalog; }
        }

        readonly IList<IModuleAssignmentListener> mListener = new List<IModuleAssignmentListener>();

        internal double MaxSampleRate
        {
            get { return mMaxSampleRate; }
            set { mMaxSampleRate = value; }
        }

        internal MemorySizeOption MemoryAllocation { get; set; }
        public Int64 MemoryUsed { get; private set; }
        /// <summary>
        /// Not clamped at zero, so it turns negative once MemoryUsed exceeds the selected limit.
        /// </summary>
        public Int64 FreeSpace
        {
            get { return mMemoryLimits[(int)MemoryAllocation] - MemoryUsed; }
        }


        /// <summary>
        /// Sizes are divided by 1,000,000, so a 128*1024*1024 limit prints as 134.2 Meg. Each
        /// waveform line holds its name, sample count and sample rate rounded to whole units, and
        /// the sequence and list sections appear only when they have entries.
        /// </summary>
        public String CatalogContentReport()
        {
            var builder = new StringBuilder(mArbCatalog.Count * 128 + 1024);
            builder.AppendLine(String.Format("     Memory Size: {0:#,##0.0} Meg", mMemoryLimits[(int)this.MemoryAllocation] / 1000000.0));
            builder.AppendLine(String.Format("Memory Available: {0:#,##0.0} Meg", this.FreeSpace / 1000000.0));
           
            builder.AppendLine();
            builder.AppendLine("ARB Waveforms in Memory");
            foreach (var entry in mArbCatalog)
                builder.Append("\t").Append(entry.Key).Append(",")
                        .Append(entry.Value.Samples).Append(",")
                        .Append(String.Format("{0:0}", entry.Value.SampleRate)).AppendLine();

            builder.AppendLine();
            if (mSequenceCatalog.Count > 0)
            {
                builder.AppendLine().AppendLine("Defined Sequences");
                foreach (var entry in mSequenceCatalog)
                    builder.Append("\t").AppendLine(entry.Key);
            }

            if (mScenarioCatalog.Count > 0)
            {
                builder.AppendLine().AppendLine("Defined Lists").AppendLine();
                foreach (var world in mScenarioCatalog)
                {
                    builder.AppendLine(world.Key);
                    if (world.Value.Points != null)
                        foreach (var layer in world.Value.Points)
                        {
                            builder.Append("\t").AppendLine(layer.Name);
                            if (layer.Sequence != null)
                            {
                                builder.Append("\t\t").Append(layer.Sequence.Name).Append(": (");
                                foreach (var step in layer.Sequence.Steps)
                                    builder.Append(step.Name).Append(",");
                                // Removes the comma left after the last step name.
                                builder.Length -= 1;
                                builder.AppendLine(")");
                            }

                        }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Empties all three catalogs, each under its own lock, and zeroes MemoryUsed.
        /// UnassignModule is raised whether or not a licensed waveform was present, and sequences
        /// are dropped without the segment reference-count decrements that RemoveSequence performs.
        /// </summary>
        internal void Clear()
        {
            lock (mArbCatalog)
            {
                mArbCatalog.Clear();
                MemoryUsed = 0;
                OnModuleAssignmentEvent(ModuleAssignmentEventEnum.UnassignModule);
            }
            lock (mSequenceCatalog)
            {
                mSequenceCatalog.Clear();
            }
            lock (mScenarioCatalog)
            {
                mScenarioCatalog.Clear();
            }
        }

        public bool EnoughFreeMemory(ModulationContent content)
        {
            return RequiredMemory(content) <= FreeSpace;
        }

        /// <summary>
        /// Charges 8 bytes per sample for IQ64Bit content and 8 bytes per two samples for any other
        /// format, halving with integer division: 1001 samples of another format cost 500*8 = 4000
        /// bytes, and 1001 IQ64Bit samples cost 8008.
        /// </summary>
        private static long RequiredMemory(ModulationContent content)
        {
            Int32 mult = (content.ModulationType == Agilent.ModularInstruments.M9214.MoonstoneAPI.ArbDataFormat.IQ64Bit) ? 1 : 2;
            return ((long)content.Samples / mult) * 8;
        }

        /// <summary>
        /// AnyLicensedContent is checked before the insert, so AssignModule fires only for the
        /// first licensed entry. A name clash, a sample rate that is too high and a shortage of
        /// memory are only logged; the method still charges memory and inserts, and Dictionary.Add
        /// throws ArgumentException for a name that already exists.
        /// </summary>
        public void Add(String referenceName, ModulationContent entry)
        {
            lock (mArbCatalog)
            {
                if ((entry.IsLicensed) && (!this.AnyLicensedContent()))
                    OnModuleAssignmentEvent(ModuleAssignmentEventEnum.AssignModule);
                
                if (mArbCatalog.ContainsKey(referenceName))
                    ErrLog.AddError("Coding error, must call remove via the Vector Modulator to remove from the modulator before adding with the same name!");
                
                if (MaxSampleRate < entry.SampleRate)
                    ErrLog.AddError(String.Format("The sample rate {0:0.00} MSa/s of the IQ data, exceeds the bandwidth licensed option.",
                        entry.SampleRate / 1000000.0));
              
                if (!EnoughFreeMemory(entry))
                    ErrLog.AddError("There is not enough memory on the Modulator to store the IQ data");
                
                MemoryUsed += RequiredMemory(entry);

                mArbCatalog.Add(referenceName, entry);
            }
        }

        /// <summary>
        /// The call from inside Add and RemoveModulationContent takes mArbCatalog a second time,
        /// which works because C# locks are re-entrant on the same thread.
        /// </summary>
        public Boolean AnyLicensedContent()
        {
            lock (mArbCatalog)
            {
                foreach (var entry in mArbCatalog)
                {
                    if (entry.Value.IsLicensed)
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Returns the smallest non-null ExpirationDate, or null when no entry has one or the
        /// catalog is empty.
        /// </summary>
        public DateTime? GetEarliestExpirationDate()
        {
            lock (mArbCatalog)
            {
                DateTime? earliest = null;
                foreach (var entry in mArbCatalog)
                {
                    var exp = entry.Value.ExpirationDate;
                    if (exp != null)
                    {
                        if ((earliest == null) || (earliest.Value > exp.Value))
                            earliest = exp;
                    }
                }
                return earliest;
            }
        }


        private readonly String mLicenseModelName = "";
        /// <summary>
        /// Returns false at the first licensed waveform that fails both its own license
        /// specification and the waveform pack lookup by WaveformIdentifier. Passing either check
        /// is enough, and an empty catalog gives true.
        /// </summary>
        public Boolean VerifyLicenses(ILicenseProxy licenseProxy, WaveformPackCatalog waveformLicenseCatalog)
        {
            lock (mArbCatalog)
            {
                var lic = new WaveformLicense(licenseProxy, mLicenseModelName);

                foreach (var entry in mArbCatalog)
                    if (entry.Value.IsLicensed)
                        if (!lic.EvaluateLicense(entry.Value.LicenseSpecification))
                            if (!waveformLicenseCatalog.IsWaveformLicensed(entry.Value.WaveformIdentifier))
                                return false;
                return true;
            }
        }
         

        /// <summary>
        /// Applies the same test to one name. An unknown name counts as licensed, and any exception
        /// thrown while building or evaluating the license gives false.
        /// </summary>
        public Boolean EvaluateLicense(ILicenseProxy licenseProxy, WaveformPackCatalog waveformLicenseCatalog, String referenceName)
        {
            try
            {
                lock (mArbCatalog)
                {
                    ModulationContent content;
                    if (!mArbCatalog.TryGetValue(referenceName, out content))
                        return true;
                    var lic = new WaveformLicense(licenseProxy, mLicenseModelName);
                    if (content.IsLicensed)
                        if (!lic.EvaluateLicense(content.LicenseSpecification))
                            if (!waveformLicenseCatalog.IsWaveformLicensed(content.WaveformIdentifier))
                                return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refunds the waveform's RequiredMemory charge; an unknown name changes nothing.
        /// UnassignModule fires only when the removed entry was licensed and, after the removal, no
        /// licensed entry remains.
        /// </summary>
        public void RemoveModulationContent(String ReferenceName)
        {
            lock (mArbCatalog)
            {
                Boolean licensed = false;
                ModulationContent con;
                if (mArbCatalog.TryGetValue(ReferenceName, out con))
                {
                    licensed = con.IsLicensed;
                    MemoryUsed -= RequiredMemory(con);
                    mArbCatalog.Remove(ReferenceName);

                }
                if ((licensed) && (!AnyLicensedContent()))
                    OnModuleAssignmentEvent(ModuleAssignmentEventEnum.UnassignModule);
            }
        }
 


        public bool TryGetModulatedContent(String referenceName, out ModulationContent catEntry)
        {
            lock (mArbCatalog)
            {
                return mArbCatalog.TryGetValue(referenceName, out catEntry);
            }
        }

        /// <summary>
        /// A sequence already stored under this name goes through RemoveSequence first. That
        /// removal happens only when the old sequence's ReferenceCount is zero; otherwise the error
        /// is logged and the Add that follows throws for the duplicate key.
        /// </summary>
        public void Add(ArbSequence seq)
        {
            lock (mSequenceCatalog)
            {
                string name = seq.Name;
                if (mSequenceCatalog.ContainsKey(name))
                    RemoveSequence(name);
                mSequenceCatalog.Add(name, seq);
            }
        }

        /// <summary>
        /// Removes a sequence only when its own ReferenceCount is zero. Removal then decrements the
        /// count of every segment in every step; a referenced or unknown name is only logged.
        /// </summary>
        public void RemoveSequence(String name)
        {
            lock (mSequenceCatalog)
            {
                ArbSequence seq;
                if (mSequenceCatalog.TryGetValue(name, out seq))
                {
                    if (seq.ReferenceCount == 0)
                    {
                        foreach (var step in seq.Steps)
                        {
                            foreach (var content in step.Segments)
                                content.DecrementReferenceCount();
                        }

                        mSequenceCatalog.Remove(name);
                    }
                    else
                        ErrLog.AddError(String.Format("Unable to remove the sequence {0} because it is referenced by a List", name));
                }
                else
                    ErrLog.AddError(String.Format("The sequence name {0} has never been created.", name));
            }
        }

        public bool TryGetSequence(String referenceName, out ArbSequence seq)
        {
            lock (mSequenceCatalog)
            {
                return mSequenceCatalog.TryGetValue(referenceName, out seq);
            }
        }

        /// <summary>
        /// A scenario with a name already in use is not replaced: Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public void Add(Scenario scenario)
        {
            lock (mScenarioCatalog)
            {
                mScenarioCatalog.Add(scenario.Name, scenario);
            }
        }


        /// <summary>
        /// Clears the scenario's points before dropping it, so any code still holding it sees no
        /// sequence or ARB links.
        /// </summary>
        public void RemoveScenario(string reference)
        {
            lock (mScenarioCatalog)
            {
                Scenario scenario;
                if (mScenarioCatalog.TryGetValue(reference, out scenario))
                {
                    scenario.Clear();
                    mScenarioCatalog.Remove(reference);
                }
                else
                    ErrLog.AddError(String.Format("The List name {0} has never been created.", reference));
            }
        }

        public bool TryGetScenario(String referenceName, out Scenario scenario)
        {
            lock (mScenarioCatalog)
            {
                return mScenarioCatalog.TryGetValue(referenceName, out scenario);
            }
        }

        public void InvalidateScenarioControlStreams()
        {

        }
 

        #region Listeners
        /// <summary>
        /// Duplicate subscriptions are ignored, so each listener is notified at most once for each
        /// event.
        /// </summary>
        public void Subscribe(IModuleAssignmentListener listener)
        {
            lock (mListener)
            {
                if (!mListener.Contains(listener))
                    mListener.Add(listener);
            }
        }

        public void UnSubscribe(IModuleAssignmentListener listener)
        {
            lock (mListener)
            {
                if (mListener.Contains(listener))
                    mListener.Remove(listener);
            }
        }


        /// <summary>
        /// Runs with both mListener and mArbCatalog held, because all of its callers hold
        /// mArbCatalog. A listener that subscribes or unsubscribes from inside the callback changes
        /// the list during the foreach and gets InvalidOperationException.
        /// </summary>
        private void OnModuleAssignmentEvent(ModuleAssignmentEventEnum action)
        {
            lock (mListener)
            {
                foreach (IModuleAssignmentListener listener in mListener)
                    listener.ModuleAssignmentEvent(action);
            }
        }
        #endregion
    }
}
