// Stands in for the module framework's simulated session (Agilent.ModularInstruments.Common.IO.MockSession).
using System;
using System.Collections.Generic;

namespace Agilent.ModularInstruments.Common.IO
{
	/// <summary>
	/// A session with no hardware: each address space is a memory of 32-bit words (address to value).
	/// A read returns what was written, or what the hardware simulation put there; every write is
	/// reported through <see cref="WriteNotify"/>.
	/// </summary>
	public class MockSession : ISession
	{
		/// <summary>Signature of the write notification (space 11 is the register BAR).</summary>
		public delegate void WriteNotifyHandler(MockSession session, short bar, int offset, object arg);

		/// <summary>The register space (BAR0).</summary>
		public const short RegisterSpace = 11;

		private readonly Dictionary<short, Dictionary<int, int>> mSpaces = new Dictionary<short, Dictionary<int, int>>();

		/// <summary>Called after each write with the session, space, offset and the value or block written.</summary>
		public WriteNotifyHandler WriteNotify;

		/// <summary>Creates a simulated session for a module of the given model in the given slot.</summary>
		public MockSession(short modelCode, string modelName, short slotNumber)
		{
			ModelCode = modelCode;
			ModelName = modelName;
			SlotNumber = slotNumber;
		}

		/// <summary>The register space memory: byte offset to 32-bit value.</summary>
		public Dictionary<int, int> Memory
		{
			get { return Space(RegisterSpace); }
		}

		/// <inheritdoc/>
		public bool IsSimulated
		{
			get { return true; }
		}

		/// <inheritdoc/>
		public short ModelCode { get; private set; }

		/// <inheritdoc/>
		public string ModelName { get; private set; }

		/// <inheritdoc/>
		public short SlotNumber { get; private set; }

		/// <summary>The resource the session was opened on (null until opened or when opened on none).</summary>
		internal string Resource { get; private set; }

		/// <inheritdoc/>
		public void Open(string resource, int timeout, bool simulated)
		{
			Resource = resource;
		}

		/// <inheritdoc/>
		public void Close()
		{
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			Close();
		}

		/// <inheritdoc/>
		public int In32(short space, int offset)
		{
			lock (this)
			{
				int value;
				Space(space).TryGetValue(offset, out value);
				return value;
			}
		}

		/// <inheritdoc/>
		public void Out32(short space, int offset, int value)
		{
			lock (this)
			{
				Space(space)[offset] = value;
			}
			Notify(space, offset, value);
		}

		/// <inheritdoc/>
		public long In64(short space, int offset)
		{
			return ((long)In32(space, offset + 4) << 32) | (uint)In32(space, offset);
		}

		/// <inheritdoc/>
		public void Out64(short space, int offset, long value)
		{
			lock (this)
			{
				Dictionary<int, int> memory = Space(space);
				memory[offset] = (int)value;
				memory[offset + 4] = (int)(value >> 32);
			}
			Notify(space, offset, value);
		}

		/// <inheritdoc/>
		public void MoveIn32(short space, int offset, int count, int[] data, int index)
		{
			lock (this)
			{
				Dictionary<int, int> memory = Space(space);
				for (int i = 0; i < count; i++)
				{
					int value;
					memory.TryGetValue(offset + 4 * i, out value);
					data[index + i] = value;
				}
			}
		}

		/// <inheritdoc/>
		public void MoveOut32(short space, int offset, int count, int[] data, int index)
		{
			int[] block = new int[count];
			Array.Copy(data, index, block, 0, count);
			lock (this)
			{
				Dictionary<int, int> memory = Space(space);
				for (int i = 0; i < count; i++)
				{
					memory[offset + 4 * i] = block[i];
				}
			}
			Notify(space, offset, block);
		}

		private Dictionary<int, int> Space(short space)
		{
			lock (this)
			{
				Dictionary<int, int> memory;
				if (!mSpaces.TryGetValue(space, out memory))
				{
					memory = new Dictionary<int, int>();
					mSpaces[space] = memory;
				}
				return memory;
			}
		}

		private void Notify(short space, int offset, object arg)
		{
			WriteNotifyHandler handler = WriteNotify;
			if (handler != null)
			{
				handler(this, space, offset, arg);
			}
		}
	}
}
