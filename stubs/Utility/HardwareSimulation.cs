// Stands in for the module framework's hardware simulation base (Agilent.ModularInstruments.Core.Utility.HardwareSimulation).
using System;
using System.Diagnostics;
using System.Threading;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.ModularInstruments.Core.Utility
{
	/// <summary>
	/// Answers the register writes of a simulated module that need an answer: keeps the event register
	/// (write 1 to clear), the interrupt mask, and the timers that set an event bit when they expire; signals the
	/// interrupt when an unmasked event is set.
	/// A module's own simulation derives from it and hands the writes it does not handle to <see cref="WriteNotify"/>.
	/// </summary>
	public class HardwareSimulation
	{
		#region Constants
		/// <summary>Byte offset of the event register in the register space.</summary>
		public const int EVENT_ADDRESS = 0x460;
		/// <summary>Byte offset of the interrupt mask register in the register space.</summary>
		public const int INTERRUPT_MASK_ADDRESS = 0x464;
		#endregion

		#region Member Variables
		/// <summary>The session the simulation answers.</summary>
		protected MockSession mSession;
		/// <summary>The events that are set.</summary>
		protected int mShadowEvent;
		/// <summary>The events that raise the interrupt.</summary>
		protected int mShadowEventMask;
		/// <summary>Set when an unmasked event is set.</summary>
		protected AutoResetEvent mInterruptSignal = new AutoResetEvent(false);
		#endregion

		/// <summary>Simulates the hardware behind <paramref name="session"/>.</summary>
		public HardwareSimulation(MockSession session)
		{
			mSession = session;
		}

		/// <summary>Set when an unmasked event is set; the module's interrupt service waits on it.</summary>
		public WaitHandle InterruptSignal
		{
			get { return mInterruptSignal; }
		}

		/// <summary>Sets <paramref name="eventBits"/> in the event register as the device does when they occur
		/// (its temperature and alarm monitors, for instance), raising the interrupt when one of them is unmasked.</summary>
		public void RaiseEvent(int eventBits)
		{
			lock (mSession)
			{
				mShadowEvent |= eventBits;
				mSession.Memory[EVENT_ADDRESS] = mShadowEvent;
				if ((mShadowEvent & mShadowEventMask) != 0)
					mInterruptSignal.Set();
			}
		}

		/// <summary>Answers a write of <paramref name="arg"/> to <paramref name="offset"/> in space <paramref name="bar"/>.</summary>
		public virtual void WriteNotify(MockSession session, short bar, int offset, object arg)
		{
			if (bar != MockSession.RegisterSpace)
				return;
			lock (session)
			{
				switch (offset)
				{
				case EVENT_ADDRESS:
					mShadowEvent &= ~(int)ConvertArgToLong(arg);
					session.Memory[EVENT_ADDRESS] = mShadowEvent;
					break;
				case INTERRUPT_MASK_ADDRESS:
					mShadowEventMask = (int)ConvertArgToLong(arg);
					if ((mShadowEvent & mShadowEventMask) != 0)
						mInterruptSignal.Set();
					break;
				}
			}
		}

		/// <summary>The value written: the word itself, or the first word of a block.</summary>
		protected long ConvertArgToLong(object arg)
		{
			Array block = arg as Array;
			if (block != null)
				return block.Length > 0 ? Convert.ToInt64(block.GetValue(0)) : 0;
			return arg == null ? 0 : Convert.ToInt64(arg);
		}

		/// <summary>The event bit that the timer at <paramref name="timerOffset"/> sets when it expires.</summary>
		protected virtual int GetTimerMask(int timerOffset)
		{
			return 0;
		}

		/// <summary>Runs a timer: <paramref name="arg"/> is { session, duration in ns, event mask }.</summary>
		protected void SimulateTimer(object arg)
		{
			object[] args = (object[])arg;
			MockSession session = (MockSession)args[0];
			long duration_ns = Convert.ToInt64(args[1]);
			int mask = Convert.ToInt32(args[2]);
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed.TotalMilliseconds * 1e6 < duration_ns)
				Thread.Sleep(1);
			mSession = session;
			RaiseEvent(mask);
		}
	}
}
