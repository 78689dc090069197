/*
 * Records one waveform license slot: its status, the waveform it is bound to, when it was locked,
 * and trial-time bookkeeping. AllowWaveformPlay answers whether a given waveform may play under
 * the slot. The constructor that takes SerializationInfo reads back the four named values that
 * GetObjectData writes.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    [Serializable]
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
    public class WaveformLicenseSlot
    {
        #region Constructors

        public WaveformLicenseSlot()
        {
            // A fresh slot is NotLicensed with no waveform. DateTime.MaxValue marks the times that
            // have not been set.
            Status = WaveformSlotStatus.NotLicensed;
            WaveformId = 0;
            WaveformName = "";
            TimeLocked = DateTime.MaxValue;
            TrialTimeLastWrite = DateTime.MaxValue;
            TrialTimeRemaining = TimeSpan.Zero;
        }

        public WaveformLicenseSlot(WaveformSlotStatus status, uint id, string name, DateTime time)
        {
            Status = status;
            WaveformId = id;
            WaveformName = name;
            TimeLocked = time;
            TrialTimeLastWrite = DateTime.MaxValue;
            TrialTimeRemaining = TimeSpan.Zero;
        }

        #endregion // Constructors

        #region Properties

        public WaveformSlotStatus Status { get; set; }
        public uint WaveformId { get; set; }
        public string WaveformName { get; set; }
        public DateTime TimeLocked { get; set; }
        public DateTime TrialTimeLastWrite { get; set; }
        public TimeSpan TrialTimeRemaining { get; set; }

        #endregion // Properties

        #region Methods

        public WaveformLicenseSlot(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones in GetObjectData exactly. The trial-time properties
            // are not among them, so after this constructor they hold their type defaults,
            // DateTime.MinValue and TimeSpan.Zero, not the values the other constructors set.
            Status = (WaveformSlotStatus)info.GetValue("WaveformLicenseSlot+Status", typeof(WaveformSlotStatus));
            WaveformId = (uint)info.GetValue("WaveformLicenseSlot+WaveformID", typeof(uint));
            WaveformName = (string)info.GetValue("WaveformLicenseSlot+WaveformName", typeof(string));
            TimeLocked = (DateTime)info.GetValue("WaveformLicenseSlot+TimeLocked", typeof(DateTime));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("WaveformLicenseSlot+Status", Status);
            info.AddValue("WaveformLicenseSlot+WaveformID", WaveformId);
            info.AddValue("WaveformLicenseSlot+WaveformName", WaveformName);
            info.AddValue("WaveformLicenseSlot+TimeLocked", TimeLocked);
        }

        public override string ToString()
        {
            // Produces the status, then TimeLocked as short date and short time, then the waveform
            // id and name, separated by commas.
            return string.Format("{0}, {1} {2}, {3}, {4}",
                                 Status,
                                 TimeLocked.ToShortDateString(), TimeLocked.ToShortTimeString(),
                                 WaveformId,
                                 WaveformName);
        }

        public bool AllowWaveformPlay(uint waveformId)
        {
            // Both conditions must hold: the same id, and a status of Trial or Locked. A different
            // id, NotLicensed, or any other status returns false.
            return (WaveformId == waveformId) && (Status == WaveformSlotStatus.Trial || Status == WaveformSlotStatus.Locked);
        }

        #endregion // Methods
    }
}
