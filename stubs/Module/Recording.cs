// Stands in for the module framework's register recording (Agilent.ModularInstruments.Core.Recording); nothing records here.
using System;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.Core.Recording
{
	/// <summary>A recorded control stream.</summary>
	public interface IRecordingBuffer
	{
		/// <summary>The stream in the ARB's embedded control format.</summary>
		int[] ConvertToArbEmbeddedControlStream();
	}

	/// <summary>Controls the recording of register writes and waits.</summary>
	public interface IRecordingControl
	{
		/// <summary>The state of the recorder.</summary>
		RecordingStatus Status { get; }
		/// <summary>Waits (or records a wait of) the given seconds.</summary>
		void Wait(double seconds);
		/// <summary>Waits (or records a wait) for the event; true when it occurred.</summary>
		bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs);
		/// <summary>Clears (or records the clearing of) the event.</summary>
		void ClearEvent(ICoreWaitObject waitObject);
	}

	/// <summary>The register driver used while recording.</summary>
	public interface IRecordingDriver
	{
		void EnablePeerForwarding();
		void DisablePeerForwarding();
	}

	/// <summary>A recorder that never records: waits and events happen at once.</summary>
	public class RecordingControl : IRecordingControl
	{
		/// <inheritdoc/>
		public RecordingStatus Status { get { return RecordingStatus.Inactive; } }
		/// <inheritdoc/>
		public void Wait(double seconds) { HiPerfTimer.BusyWait(seconds); }
		/// <inheritdoc/>
		public bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs) { return waitObject.Wait(timeoutMs); }
		/// <inheritdoc/>
		public void ClearEvent(ICoreWaitObject waitObject) { waitObject.Reset(); }
	}
}
