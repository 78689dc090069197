// Stands in for the module framework's register driver over an I/O session (Agilent.ModularInstruments.Core.Register).
using System.Threading;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>
	/// Register access through an <see cref="ISession"/>: registers live in space 11 (BAR0),
	/// the other address spaces in the session space their <see cref="AddressSpace"/> value names.
	/// </summary>
	public class SessionRegDriver : IRegDriver
	{
		private const short RegisterSpace = 11;
		private readonly ISession mSession;
		private readonly Mutex mResource = new Mutex();

		/// <summary>Creates a register driver on <paramref name="session"/>.</summary>
		public SessionRegDriver(ISession session)
		{
			mSession = session;
		}

		/// <summary>The session the registers are reached through.</summary>
		public ISession Session
		{
			get { return mSession; }
		}

		/// <inheritdoc/>
		public Mutex Resource
		{
			get { return mResource; }
		}

		/// <inheritdoc/>
		public int RegRead(int offset)
		{
			return mSession.In32(RegisterSpace, offset);
		}

		/// <inheritdoc/>
		public void RegWrite(int offset, int value)
		{
			mSession.Out32(RegisterSpace, offset, value);
		}

		/// <inheritdoc/>
		public long RegRead64(int offset)
		{
			return mSession.In64(RegisterSpace, offset);
		}

		/// <inheritdoc/>
		public void RegWrite64(int offset, long value)
		{
			mSession.Out64(RegisterSpace, offset, value);
		}

		/// <inheritdoc/>
		public void ArrayRead(int offset, int[] data, int count, int index = 0)
		{
			mSession.MoveIn32(RegisterSpace, offset, count, data, index);
		}

		/// <inheritdoc/>
		public void ArrayWrite(int offset, int[] data, int count = -1, int index = 0)
		{
			mSession.MoveOut32(RegisterSpace, offset, count < 0 ? data.Length - index : count, data, index);
		}

		/// <inheritdoc/>
		public void ArrayWrite(AddressSpace space, int offset, int[] data, int count, int index = 0)
		{
			mSession.MoveOut32((short)space, offset, count, data, index);
		}

		/// <inheritdoc/>
		public void ReadFifo(AddressSpace space, int offset, int count, int[] data, int index = 0)
		{
			mSession.MoveIn32((short)space, offset, count, data, index);
		}
	}
}
