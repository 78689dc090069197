/*
 * Simulates the source module's FPGA registers on a mock session. The constructor seeds status
 * registers. WriteNotify runs each write under a lock on the session and routes it by bar. Bar 11
 * offsets can raise event bits in the shadow event register mirrored at 0x460, and they signal the
 * interrupt only when the bit is enabled in the shadow mask. Bar 12 writes of an Int32 array queue
 * SimulatePlayback, which replays single-word register writes from the instruction list.
 */
using System;
using System.Linq;
using Agilent.ModularInstruments.Common.IO;
using System.Threading;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
  public class SourceHardwareSimulation : HardwareSimulation
  {
    public const Int32 CARRIER_ERROR_ADDRESS = 0x00000458;
    public const Int32 CARRIER_ERROR_MASK_ADDRESS = 0x0000045C;
    public const Int32 MUX_ENABLE_ADDRESS = 0x00000008;
    public const Int32 CS_TIMER_ADDRESS = 0x00000018;
    public const Int32 SOURCE_TIMER_ADDRESS = 0x000000F4;
    public const Int32 CLOCK_GEN_ADDRESS = 0x00000414;
    public const Int32 PEER_FORWARD_ADDRESS = 0x0000224;

    public const Int32 CLOCK_GEN_READBACK_ADDRESS = 0x00000414;
    public const Int32 FROM_PROC_TO_CTRL_MASK = 0x10000000;

    private const Int32 SOURCE_TIMER_EVENT_MASK = 0x00008000;

    public SourceHardwareSimulation(MockSession session)
      : base(session)
    {
      // The literal is above Int32.MaxValue, so the cast must be unchecked.
      session.Memory[0x450] = unchecked((int)0xD000000F);    // Set FPGA version as an arbitrary value
      session.Memory[0x454] = 0x10000000;    // Module status: the modulator (slug) board is present
      session.Memory[0x6B4] = 0x00000001;    // Modulator RF status: the RFIO board is present
    }

    public override void WriteNotify(MockSession session, Int16 bar, Int32 offset, Object arg)
    {
      // The lock is held for the whole dispatch. The CS timer branch releases and re-acquires it,
      // so other writes can proceed during its waits.
      lock (session)
      {
        switch (bar)
        {
          case 11:  // configuration registers
            {
              Int64 data = ConvertArgToLong(arg);
              switch (offset)
              {
                case 0:  // return a test event
                  {
                    // Each event raise follows the same steps: OR the bit into the shadow event,
                    // mirror it into 0x460, then signal only if the shadow mask enables it.
                    // mSession is stored here so that SimulatePlayback can later read it.
                    if ((data & FROM_PROC_TO_CTRL_MASK) != 0)
                    {
                      mShadowEvent |= (int)SourceEventBits.UserEvent;
                      session.Memory[0x460] = mShadowEvent;
                      mSession = session;
                      if ((mShadowEvent & mShadowEventMask) != 0)
                      {
                        mInterruptSignal.Set();
                      }
                    }
                    if ((data & 0x200) != 0)
                    {
                      mShadowEvent |= (int)SourceEventBits.ABusComplete;
                      session.Memory[0x460] = mShadowEvent;
                      mSession = session;
                      if ((mShadowEvent & mShadowEventMask) != 0)
                      {
                        mInterruptSignal.Set();
                      }
                    }
                    break;
                  }
                case CS_TIMER_ADDRESS:
                  {
                    // Convert to 200 Mhz 5ns tics
                    long count = data / ((long)10000);
                    // Waits repeat count/100 + 1 times. For data 100000, count is 10 and there is
                    // one wait. For data 99999, count is 9 and there is no wait at all.
                    if (count >= 10)  // Less than 10 takes too long
                    {
                      for (long i = 0; i <= count; i += 100)
                      {
                        if ((session.Memory[MUX_ENABLE_ADDRESS] & FROM_PROC_TO_CTRL_MASK) == 0)
                        {
                          // processor disabled so we stop to mimic the FPGA in this situation
                          break;
                        }
                        // Exit and Enter stay paired, so the lock is held again at each mux check
                        // and at the end of the lock block.
                        Monitor.Exit(session);
                        HiPerfTimer.BusyWait(0.1);    // 100 microseconds
                        Monitor.Enter(session);
                      }
                    }
                    break;
                  }
                case SOURCE_TIMER_ADDRESS:
                  {
                    // Short periods raise the timer event at once. Longer ones are handed to
                    // SimulateTimer on the thread pool with the session, the period and the timer
                    // bit.
                    if (data < 100000)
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
                      Object[] workerArg = { session, data, GetTimerMask(offset) };
                      ThreadPool.QueueUserWorkItem(new WaitCallback(this.SimulateTimer), workerArg);
                    }
                    break;
                  }
                case CARRIER_ERROR_ADDRESS:
                  {
                    // clear out the carrier errors in session.memory if convenient, not required
                    if (session.Memory.ContainsKey(CARRIER_ERROR_ADDRESS))
                    {
                      // Bits written as ones are cleared. Stored 0x6 with a write of 0x2 leaves
                      // 0x4. If no entry exists yet, one is created as 0.
                      session.Memory[CARRIER_ERROR_ADDRESS] = session.Memory[CARRIER_ERROR_ADDRESS] & ~((Int32)data);
                    }
                    else
                    {
                      session.Memory[CARRIER_ERROR_ADDRESS] = 0;
                    }
                  }
                  break;
                case CARRIER_ERROR_MASK_ADDRESS:
                  {
                    // Error is raised when the written mask overlaps the pending carrier error
                    // bits, e.g. errors 0x4 with mask 0x4. Unlike the other branches, this one
                    // does not store mSession.
                    if (session.Memory.ContainsKey(CARRIER_ERROR_ADDRESS)
                      && (session.Memory[CARRIER_ERROR_ADDRESS] & (Int32)data) != 0)
                    {
                      mShadowEvent |= (int)SourceEventBits.Error;
                      session.Memory[0x460] = mShadowEvent;
                      if ((mShadowEvent & mShadowEventMask) != 0)
                      {
                        mInterruptSignal.Set();
                      }
                    }

                    break;
                  }
                case CLOCK_GEN_ADDRESS:
                  {
                    // Keeping only the low 32 bits lets the value match the case constants, which
                    // exceed Int32 range. Other values leave the readback unchanged.
                    Int64 data2 = data & 0xFFFFFFFF;
                    switch (data2)
                    {
                      case 0x80030000:    // from internal reference source
                        {
                          session.Memory[0x414] = 0x0000E3;    // ADF4350 stabilized
                          break;
                        }
                      case 0x801F0000:    // from external reference source
                        {
                          session.Memory[0x414] = 0x000041;    // ADF4350 not locked
                          break;
                        }
                    }
                    break;
                  }
                default:
                  {
                    base.WriteNotify(session, bar, offset, arg);
                    break;
                  }
              }
            }
            break;

          case 12:  // peer read register (write actually)
            {
              // Only an Int32 array written at offset 0 starts playback. It runs on the thread
              // pool, outside the session lock.
              if (offset == 0)
              {
                // For simulating playback of instructions
                if (arg is Int32[])
                {
                  ThreadPool.QueueUserWorkItem(new WaitCallback(this.SimulatePlayback), arg);
                }
              }
            }
            break;

          // Bar 13 writes, like writes to any unlisted bar, change nothing.
          case 13:  // peer forward register for route messages from other modules or IDLE messages
            break;
        }
      }
    }

    #region SimulatePlayback

    // Ctrl code bits 17-30 reserved for future but account for them now by allowing
    // only 13 bits for addr and word count fields.
    private void SimulatePlayback(Object arg)
    {
      // SimulatePlayback reads mSession, which this class assigns in WriteNotify's event branches.
      // Any exception during playback is swallowed.
      try
      {
        Int32[] save = arg as Int32[];
        if (save != null)
        {
          for (Int32 i = 0; i < save.Length; i++)
          {
            // Check for mux_enabled
            if ((mSession.Memory[MUX_ENABLE_ADDRESS] & FROM_PROC_TO_CTRL_MASK) == 0)
            {
              // processor disabled so we stop to mimic the FPGA in this situation
              break;
            }

            Int32 data = save[i];
            // The low 13 bits give a word address, which is scaled to a byte offset. Bits 18 to 30
            // hold the word count minus one. For 0x00000006, addr is 0x18 (CS_TIMER_ADDRESS) and
            // words is 1.
            Int32 addr = (data & 0x1FFF) << 2;
            Int32 words = ((data >> 18) & 0x1FFF) + 1;
            // A write is replayed only when bit 17 is clear, the target is not the peer forward
            // register, there is exactly one payload word, and that word exists in the array.
            if ((data & (1 << 17)) == 0 && addr != PEER_FORWARD_ADDRESS && words == 1 && i < save.Length - 1)
            {
              mSession.Out32(11, addr, save[i + 1]);
            }

            // advance to the next instruction
            i += words;
          }
        }
      }
      catch
      {
      }
    }

    #endregion SimulatePlayback

    protected override Int32 GetTimerMask(Int32 timerOffset)
    {
      // Only the source timer offset maps to an event bit. Any other offset gives 0, so no event
      // is raised for it.
      if (timerOffset == SOURCE_TIMER_ADDRESS)
      {
        return SOURCE_TIMER_EVENT_MASK;
      }
      else
      {
        return 0;
      }
    }
  }
}
