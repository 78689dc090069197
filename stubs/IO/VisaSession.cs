// Stands in for the module framework's VISA session (Agilent.ModularInstruments.Common.IO.VisaSession); no VISA library here.
using System;

namespace Agilent.ModularInstruments.Common.IO
{
	/// <summary>
	/// A session to a PXI module through VISA. No VISA library is installed on this machine,
	/// so opening fails as it does on a PC without the IO libraries.
	/// </summary>
	public class VisaSession : ISession, ISessionPeerToPeer
	{
		private const string NoVisa = "VISA library (visa32/visa64) not found: cannot open resource '{0}'. Install the IO Libraries or use simulation mode.";

		/// <summary>The VISA session handle; 0 while not open.</summary>
		public int SessionID { get; private set; }

		/// <inheritdoc/>
		public bool IsSimulated
		{
			get { return false; }
		}

		/// <inheritdoc/>
		public short ModelCode { get; private set; }

		/// <inheritdoc/>
		public string ModelName { get; private set; }

		/// <inheritdoc/>
		public short SlotNumber { get; private set; }

		/// <inheritdoc/>
		public void Open(string resource, int timeout, bool simulated)
		{
			throw new InvalidOperationException(string.Format(NoVisa, resource));
		}

		/// <summary>Opens another session to the same resource (for the DMA pipes).</summary>
		public ISession NewSession()
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public void Close()
		{
			SessionID = 0;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Close();
		}

		/// <inheritdoc/>
		public int In32(short space, int offset)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public void Out32(short space, int offset, int value)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public long In64(short space, int offset)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public void Out64(short space, int offset, long value)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public void MoveIn32(short space, int offset, int count, int[] data, int index)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public void MoveOut32(short space, int offset, int count, int[] data, int index)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public int MoveToPeerAsync(int sessionId, int sourceSessionId, short sourceSpace, ulong sourceOffset,
			int destinationSessionId, short destinationSpace, ulong destinationOffset, long length, out int jobId)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public int Terminate(int sessionId, short degree, int jobId)
		{
			throw NotOpen();
		}

		/// <inheritdoc/>
		public string LastErrorDescription(int sessionId)
		{
			return "VISA library not found";
		}

		private static Exception NotOpen()
		{
			return new InvalidOperationException("VISA session is not open (no VISA library installed).");
		}
	}
}
