/*
 * Simulates receiver hardware for a mock session by reacting to register writes. Under a lock on
 * the session, WriteNotify turns command, timer and clock-generator writes on bar 11 into event
 * bits and readback values, and hands other bar 11 offsets to the base. An int array written to
 * bar 12 is replayed on a pool thread, which feeds single-word writes back to bar 11 until the
 * mux-enable control bit is cleared.
 */
using System;
using System.Threading;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
	public class ReceiverHardwareSimulation : HardwareSimulation
	{
		/// <summary>
		/// Each offset is a register word index times four, and the same values index
		/// session.Memory.
		/// </summary>
		public const int MUX_ENABLE_ADDRESS = 0x002 * 0x04;
		public const int CS_TIMER_ADDRESS = 0x006 * 0x04;
		public const int RECEIVER_TIMER_ADDRESS = 0x03D * 0x04;
		public const int CLOCK_GEN_ADDRESS = 0x082 * 0x04;
		public const int PEER_FORWARD_ADDRESS = 0x089 * 0x04;
		public const int CLOCK_GEN_READBACK_ADDRESS = 0x105 * 0x04;

		public const int FROM_PROC_TO_CTRL_MASK = 1 << 28;

		// Command bits of the digitizer's measurements and the events they raise (TrigState0|Done0, TrigState1|Done1)
		public const int SYNC_ASSERT_MASK = (int)Boards.Digitizer.ReceiverCommand.SyncAssert;
		public const int MEAS0_ARM_MASK = 0x80;
		public const int MEAS1_ARM_MASK = 0x100;
		public const int TRIG_DONE0_EVENTS = (1 << 21) | (1 << 23);
		public const int TRIG_DONE1_EVENTS = (1 << 27) | (1 << 29);

		public ReceiverHardwareSimulation(MockSession session) : base(session)
		{
		}

		public override void WriteNotify(MockSession session, short bar, int offset, object arg)
		{
			lock (session)
			{
				switch (bar)
				{
				case 11:	// slug
					{
						long val = ConvertArgToLong(arg);
						switch (offset)
						{
						case 0x000:
							// Each event branch ORs its bit into mShadowEvent without clearing the
							// others, writes the total to Memory[0x460] and sets the interrupt
							// signal only if some set bit is enabled in mShadowEventMask.
							if ((val & 0x800) != 0)
							{
								mShadowEvent |= 0x1000;
								session.Memory[0x460] = mShadowEvent;
								mSession = session;
								if ((mShadowEvent & mShadowEventMask) != 0)
								{
									mInterruptSignal.Set();
								}
							}
							if ((val & 0x400000) != 0)
							{
								mShadowEvent |= 0x40;
								session.Memory[0x460] = mShadowEvent;
								mSession = session;
								if ((mShadowEvent & mShadowEventMask) != 0)
								{
									mInterruptSignal.Set();
								}
							}
							// SyncAssert or Meas0ArmEn / Meas1ArmEn: the measurement triggers and its capture (what capture memory holds) is done
							if ((val & (SYNC_ASSERT_MASK | MEAS0_ARM_MASK | MEAS1_ARM_MASK)) != 0)
							{
								// SyncAssert or Meas0 arm adds bits 21 and 23, and Meas1 arm adds
								// 27 and 29; a value containing 0x180 adds all four.
								mShadowEvent |= ((val & (SYNC_ASSERT_MASK | MEAS0_ARM_MASK)) != 0 ? TRIG_DONE0_EVENTS : 0) | ((val & MEAS1_ARM_MASK) != 0 ? TRIG_DONE1_EVENTS : 0);
								session.Memory[0x460] = mShadowEvent;
								mSession = session;
								if ((mShadowEvent & mShadowEventMask) != 0)
								{
									mInterruptSignal.Set();
								}
							}
							break;
						case CS_TIMER_ADDRESS:
							{
								// For example, val 3,000,000 gives delay 300, so the loop runs for
								// i = 0, 100, 200 and 300 and waits four times; val 50,000 gives
								// 5, which is under the cut-off, so nothing waits.
								long delay = val / 10000;	// ns into us
								if (delay >= 10)			// cut-off pulse width under which pattern doesn't work
								{
									for (long i = 0; i <= delay; i += 100)	// 100 us
									{
										if ((session.Memory[MUX_ENABLE_ADDRESS] & FROM_PROC_TO_CTRL_MASK) == 0)
											break;
										// The lock is released around each wait so other writes,
										// including one that clears the control bit, can proceed.
										Monitor.Exit(session);
										HiPerfTimer.BusyWait(0.1);
										Monitor.Enter(session);
									}
								}
							}
							break;
						case RECEIVER_TIMER_ADDRESS:
							// Short timers raise their event at once; longer ones go to
							// SimulateTimer on a pool thread.
							if (val < 100 * 1000)			// 100 us cut-off
							{
								mShadowEvent |= GetTimerMask(offset);
								session.Memory[0x460] = mShadowEvent;
								mSession = session;
								if ((mShadowEvent & mShadowEventMask) != 0)
								{
									mInterruptSignal.Set();
								}
							}
							else
							{
								object[] arguments = { session, val, GetTimerMask(offset) };
								ThreadPool.QueueUserWorkItem(new WaitCallback(SimulateTimer), arguments);
							}
							break;
						case CLOCK_GEN_ADDRESS:
							// Only the low 32 bits are compared, and any other command word leaves
							// the readback register unchanged.
							switch(val & 0x0FFFFFFFF)
							{
							case 0x80030000:
								session.Memory[CLOCK_GEN_READBACK_ADDRESS] = 0x61;
								break;
							case 0x801F0000:
								session.Memory[CLOCK_GEN_READBACK_ADDRESS] = 0x41;
								break;
							}
							break;
						default:
							base.WriteNotify(session, bar, offset, arg);
							break;
						}
					}
					break;
				case 12:	// user space 0
					// Only an int array written at offset 0 starts playback; other bar 12 writes,
					// and writes to any other bar, are ignored.
					if (offset == 0x000 && arg is int[])
					{
						ThreadPool.QueueUserWorkItem(new WaitCallback(SimulatePlayback), arg);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Reads mSession, which this class assigns only when raising an event; any exception ends
		/// playback silently.
		/// </summary>
		private void SimulatePlayback(object arg)
		{
			try
			{
				int[] qaddresses = arg as int[];
				if (qaddresses != null)
				{
					int i = 0;
					while (i < qaddresses.Length)
					{
						if ((mSession.Memory[MUX_ENABLE_ADDRESS] & FROM_PROC_TO_CTRL_MASK) == 0)
							break;
						int addr = qaddresses[i++];

						// Each header word holds a word index in bits 0-12 and a count minus one
						// in bits 18-30; for example, 0x0006 gives address 0x18 and count 1.
						int address = (addr & 0x1FFF) << 2;
						int count = ((addr >> 18) & 0x1FFF) + 1;
						// A data word is written only when bit 17 is clear, the count is 1, the
						// target is not the peer-forward register and a word follows; the data
						// words are skipped either way.
						if ((addr & 0x20000) == 0 && address != PEER_FORWARD_ADDRESS &&
							count == 1 && i < qaddresses.Length)
						{
							mSession.Out32(11, address, qaddresses[i]);
						}
						i += count;
					}
				}
			}
			catch
			{
			}
		}

		protected override int GetTimerMask(int timerOffset)
		{
			switch (timerOffset)
			{
			case RECEIVER_TIMER_ADDRESS:
				return 1 << 15;
			default:
				return 0;
			}
		}
	}
}
