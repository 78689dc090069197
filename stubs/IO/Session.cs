// Stands in for the module framework's device I/O session interfaces (Agilent.ModularInstruments.Common.IO).
using System;

namespace Agilent.ModularInstruments.Common.IO
{
	/// <summary>
	/// The address spaces reached through a register driver; the value is the session space number.
	/// Space 11 (PXI BAR0) holds the registers, 12 (BAR1) the peer/playback port.
	/// </summary>
	public enum AddressSpace : short
	{
		RegInBar2 = 13,
		Memory = 14,
		MemoryFifo = 15,
		Cap0Output = 16,
		Cap1Output = 17,
		FeldsparOutput = 18,
	}

	/// <summary>
	/// An I/O session to one PXI module: 32/64-bit accesses and block moves into numbered address spaces.
	/// </summary>
	public interface ISession : IDisposable
	{
		/// <summary>Opens the session to the given resource.</summary>
		void Open(string resource, int timeout, bool simulated);
		/// <summary>Closes the session.</summary>
		void Close();
		/// <summary>True when the session talks to no hardware.</summary>
		bool IsSimulated { get; }
		/// <summary>The module's model (PCI device) code.</summary>
		short ModelCode { get; }
		/// <summary>The module's model name.</summary>
		string ModelName { get; }
		/// <summary>The chassis slot of the module.</summary>
		short SlotNumber { get; }
		/// <summary>Reads a 32-bit word.</summary>
		int In32(short space, int offset);
		/// <summary>Writes a 32-bit word.</summary>
		void Out32(short space, int offset, int value);
		/// <summary>Reads a 64-bit word.</summary>
		long In64(short space, int offset);
		/// <summary>Writes a 64-bit word.</summary>
		void Out64(short space, int offset, long value);
		/// <summary>Reads count consecutive 32-bit words from offset into data[index..].</summary>
		void MoveIn32(short space, int offset, int count, int[] data, int index);
		/// <summary>Writes count 32-bit words from data[index..] to consecutive addresses from offset.</summary>
		void MoveOut32(short space, int offset, int count, int[] data, int index);
	}

	/// <summary>
	/// Peer-to-peer transfers between two VISA sessions.
	/// </summary>
	public interface ISessionPeerToPeer
	{
		/// <summary>Starts an asynchronous peer move; returns a VISA status.</summary>
		int MoveToPeerAsync(int sessionId, int sourceSessionId, short sourceSpace, ulong sourceOffset,
			int destinationSessionId, short destinationSpace, ulong destinationOffset, long length, out int jobId);
		/// <summary>Terminates a peer move; returns a VISA status.</summary>
		int Terminate(int sessionId, short degree, int jobId);
		/// <summary>Describes the last error of the session.</summary>
		string LastErrorDescription(int sessionId);
	}
}
