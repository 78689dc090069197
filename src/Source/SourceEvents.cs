using Agilent.ModularInstruments.Core.Events;
using System;
using System.Linq;
using Agilent.ModularInstruments.Core.Module;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
  /// <summary>
  /// Source-side event set built on the module's common register. It maps SourceEventBits onto the
  /// common core event handling, and routes the flash error events through mCarrierErrors.
  /// </summary>
  public sealed class SourceEvents : CommonCoreEvents
  {
    private const int FlashErrorMask = 0x00000800;

    public SourceEvents(ICoreModule module)
      : base(module.CommonReg)
    {
      CoreEventConfiguration eventConfig = new CoreEventConfiguration();
      // Read the FlashCmdComplete settings first so the slug flash event can reuse them. Only
      // AutoEnable is set differently.
      CoreEventConfiguration eventConfigFlashCmdComplete = GetEventConfiguration(CommonCoreEventBits.FlashCmdComplete);

      // Auto-disable, event args, priority and pending-clear behaviour are copied field by field.
      // A new setting added to CoreEventConfiguration has to be copied here too, or the slug event
      // falls back to the default for it.
      eventConfig.AutoDisable = eventConfigFlashCmdComplete.AutoDisable;
      // This event should not be enabled by default.
      eventConfig.AutoEnable = false;
      eventConfig.EventArgs = eventConfigFlashCmdComplete.EventArgs;
      eventConfig.Priority = eventConfigFlashCmdComplete.Priority;
      eventConfig.ClearPending = eventConfigFlashCmdComplete.ClearPending;
      eventConfig.ClearPendingOnFirstSubscription = eventConfigFlashCmdComplete.ClearPendingOnFirstSubscription;
      // This runs in the constructor, so the settings are in place before any handler can be added
      // through SlugFlashCmdComplete.
      ConfigureEvent(CommonCoreEventBits.SlugFlashCmdComplete, eventConfig);
    }

    /// <summary>
    /// The enum is cast to its integer bit value, which is what the base wait registration takes.
    /// </summary>
    public ICoreWaitObject RegisterWaitForEvent(SourceEventBits eventBits)
    {
      return base.RegisterWaitForEvent((int)eventBits);
    }

    /// <summary>
    /// The mask is passed to the base as its integer bit value, unchanged.
    /// </summary>
    public void ClearEvent(SourceEventBits eventMask)
    {
      base.ClearEvent((int)eventMask);
    }

    public Boolean EventStatus(SourceEventBits eventMask)
    {
      return false;
    }

    public Boolean EventStatus(SourceErrorBits errorMask)
    {
      return false;
    }

    #region Common Core Events

    /// <summary>
    /// Source specific implementation of the A bus collection Complete.
    /// <see cref="CommonCoreEvents.ABusCollectionComplete">ABusCollectionComplete </see> 
    /// </summary>
    public override event EventHandler ABusCollectionComplete
    {
      add
      {
        // This passes the enum itself with no int cast and no third argument, while the matching
        // remove casts to int.
        AddHandler(SourceEventBits.ABusComplete, value);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.ABusComplete, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the Flash Command Complete.
    /// <see cref="CommonCoreEvents.FlashCmdComplete">FlashCmdComplete </see> 
    /// </summary>
    public override event EventHandler FlashCmdComplete
    {
      add
      {
        // The third argument is true here and on most events below. ABusCollectionComplete,
        // UserEvent2, Arm, Run and Trig leave it out and take the base default.
        AddHandler((int)SourceEventBits.FlashCmdComplete, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.FlashCmdComplete, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the A User Event Interrupt.
    /// <see cref="CommonCoreEvents.UserEvent">UserEvent </see> 
    /// </summary>
    public override event EventHandler UserEvent
    {
      add
      {
        AddHandler((int)SourceEventBits.UserEvent, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.UserEvent, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the A Timer Expired.
    /// <see cref="CommonCoreEvents.TimerExpired">TimerExpired </see> 
    /// </summary>
    public override event EventHandler TimerExpired
    {
      add
      {
        AddHandler((int)SourceEventBits.TimerExpired, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.TimerExpired, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the event for transition(s) detected on
    /// the corresponding Trigger signal.
    /// <see cref="CommonCoreEvents.Trig1TransitionDetected">Trig1TransitionDetected </see> 
    /// </summary>
    public override event EventHandler Trig1TransitionDetected
    {
      add
      {
        AddHandler((int)SourceEventBits.Trig1TransitionDetected, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Trig1TransitionDetected, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the event for transition(s) detected on
    /// the corresponding Trigger signal.
    /// <see cref="CommonCoreEvents.Trig2TransitionDetected">Trig2TransitionDetected </see> 
    /// </summary>
    public override event EventHandler Trig2TransitionDetected
    {
      add
      {
        AddHandler((int)SourceEventBits.Trig2TransitionDetected, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Trig2TransitionDetected, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the event for transition(s) detected on
    /// the corresponding Trigger signal.
    /// <see cref="CommonCoreEvents.Trig3TransitionDetected">Trig3TransitionDetected </see> 
    /// </summary>
    public override event EventHandler Trig3TransitionDetected
    {
      add
      {
        AddHandler((int)SourceEventBits.Trig3TransitionDetected, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Trig3TransitionDetected, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the event for transition(s) detected on
    /// the corresponding Trigger signal.
    /// <see cref="CommonCoreEvents.Trig4TransitionDetected">Trig4TransitionDetected </see> 
    /// </summary>
    public override event EventHandler Trig4TransitionDetected
    {
      add
      {
        AddHandler((int)SourceEventBits.Trig4TransitionDetected, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Trig4TransitionDetected, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the Flash Command has completed.
    /// <see cref="CommonCoreEvents.SlugFlashCmdComplete">SlugFlashCmdComplete </see> 
    /// </summary>
    public override event EventHandler SlugFlashCmdComplete
    {
      add
      {
        AddHandler((int)SourceEventBits.SlugFlashCmdComplete, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.SlugFlashCmdComplete, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the SlugFlashError.
    /// An error occurred during the execution of a slug flash command sequence.
    /// Reasons may include:
    ///Requesting a Slug transfer from a non-zero top address
    ///Requesting a Slug transfer of (15 words - 30 bytes) or less
    ///Requesting a Slug transfer that goes past the maximum capacity of DAC FIFO
    ///Requesting a Slug transfer without reseting prior to that transfer
    ///Requesting a Slug transfer during a normal flash command
    /// <see cref="CommonCoreEvents.SlugFlashError">SlugFlashError </see> 
    /// </summary>
    public override event EventHandler SlugFlashError
    {
      add
      {
        // Added to mCarrierErrors rather than to this instance. Removal has to use the same
        // collection and the same bit, as the remove accessor does.
        mCarrierErrors.AddHandler((int)SourceEventBits.SlugFlashCmdComplete, value, true);
      }
      remove
      {
        mCarrierErrors.RemoveHandler((int)SourceEventBits.SlugFlashCmdComplete, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the None available in the Blaze TRX.
    /// The FlashErrors are not applicable to the BBG, however, they should not
    /// cause the driver to crash if a user uses it with default parameters on these events.
    /// <see cref="CommonCoreEvents.FlashError">FlashError </see> 
    /// </summary>
    public override event EventHandler FlashError
    {
      add
      {
        // FlashErrorMask is a local constant, not a SourceEventBits member. Add and remove must
        // keep using the same constant, or a handler cannot be removed.
        mCarrierErrors.AddHandler(FlashErrorMask, value, true);
      }
      remove
      {
        mCarrierErrors.RemoveHandler(FlashErrorMask, value);
      }
    }

    /// <summary>
    /// Source specific implementation of the None available in the Blaze TRX.
    /// <see cref="CommonCoreEvents.FlashLockedError">FlashLockedError </see> 
    /// </summary>
    public override event EventHandler FlashLockedError
    {
      add
      {
        throw new NotImplementedException("FlashLockedError not implemented");
      }
      // Removal does nothing, so code that unsubscribes from every event does not throw here even
      // though add does.
      remove
      {
      }
    }

    /// <summary>
    /// Source specific implementation of the None available in the Blaze TRX.
    /// <see cref="CommonCoreEvents.BlazeError">BlazeError </see> 
    /// </summary>
    public override event EventHandler BlazeError
    {
      add
      {
        throw new NotImplementedException("BlazeError not implemented");
      }
      // Removal does nothing, matching FlashLockedError, so a blanket unsubscribe does not throw.
      remove
      {
      }
    }

    #endregion Common Core Events
    #region BBG Specific Core Events

    // ALDEB specific events
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler AecStall
    {
      add
      {
        AddHandler((int)SourceEventBits.AecStall, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.AecStall, value);
      }
    }

    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler UserEvent2
    {
      add
      {
        // Added without the third argument, so it takes the base default for it.
        AddHandler((int)SourceEventBits.UserEvent2, value);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.UserEvent2, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler FeldStat
    {
      add
      {
        AddHandler((int)SourceEventBits.FeldStat, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.FeldStat, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Stall
    {
      add
      {
        AddHandler((int)SourceEventBits.Stall, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Stall, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler User1
    {
      add
      {
        AddHandler((int)SourceEventBits.User1, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.User1, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler User0
    {
      add
      {
        AddHandler((int)SourceEventBits.User0, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.User0, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Arm
    {
      add
      {
        // Added without the third argument, so it takes the base default for it.
        AddHandler((int)SourceEventBits.Arm, value);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Arm, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Pause
    {
      add
      {
        AddHandler((int)SourceEventBits.Pause, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Pause, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Stop
    {
      add
      {
        AddHandler((int)SourceEventBits.Stop, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Stop, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Sync
    {
      add
      {
        AddHandler((int)SourceEventBits.Sync, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Sync, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Idle
    {
      add
      {
        AddHandler((int)SourceEventBits.Idle, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Idle, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Run
    {
      add
      {
        // Added without the third argument, so it takes the base default for it.
        AddHandler((int)SourceEventBits.Run, value);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Run, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler Trig
    {
      add
      {
        // Added without the third argument, so it takes the base default for it.
        AddHandler((int)SourceEventBits.Trig, value);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.Trig, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler S2C_User1
    {
      add
      {
        AddHandler((int)SourceEventBits.S2C_User1, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.S2C_User1, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler OverTemp
    {
      add
      {
        AddHandler((int)SourceEventBits.OverTemp, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.OverTemp, value);
      }
    }
    /// <summary>
    /// ALDEB specific event.
    /// </summary>
    public event EventHandler ALM0
    {
      add
      {
        AddHandler((int)SourceEventBits.ALM0, value, true);
      }
      remove
      {
        RemoveHandler((int)SourceEventBits.ALM0, value);
      }
    }
    #endregion BBG Specific Core Events

    /// <summary>
    /// Gets the event bit to be masked for the given EventId.
    /// </summary>
    public override int GetEventMask(Enum EventId)
    {
      // EventId is treated as an EventBF_BBG. Each case returns the matching SourceEventBits value
      // as an int mask, which is the same bit the event accessors above subscribe with.
      switch ((EventBF_BBG)EventId)
      {
          case EventBF_BBG.Timer:
              return (int)SourceEventBits.TimerExpired;
          case EventBF_BBG.Trig1:
              return (int)SourceEventBits.Trig1TransitionDetected;
          case EventBF_BBG.Trig2:
              return (int)SourceEventBits.Trig2TransitionDetected;
          case EventBF_BBG.Trig3:
              return (int)SourceEventBits.Trig3TransitionDetected;
          case EventBF_BBG.Trig4:
              return (int)SourceEventBits.Trig4TransitionDetected;
          case EventBF_BBG.UserEvent:
              return (int)SourceEventBits.UserEvent;
          // Error has a mask here but no event accessor in this class.
          case EventBF_BBG.Error:
              return (int)SourceEventBits.Error; 
          case EventBF_BBG.SlugFlashComplete:
              return (int)SourceEventBits.SlugFlashCmdComplete;
          case EventBF_BBG.FlashComplete:
              return (int)SourceEventBits.FlashCmdComplete;
          case EventBF_BBG.ABusComplete:
              return (int)SourceEventBits.ABusComplete;
          // The three Sync-prefixed ids map to bits without the prefix: SyncTrig to Trig, SyncRun
          // to Run and SyncIdle to Idle. Sync alone maps to Sync.
          case EventBF_BBG.SyncTrig:
              return (int)SourceEventBits.Trig;
          case EventBF_BBG.SyncRun:
              return (int)SourceEventBits.Run;
          case EventBF_BBG.SyncIdle:
              return (int)SourceEventBits.Idle;
          case EventBF_BBG.Sync:
              return (int)SourceEventBits.Sync;
          case EventBF_BBG.Stop:
              return (int)SourceEventBits.Stop;
          case EventBF_BBG.Pause:
              return (int)SourceEventBits.Pause;
          case EventBF_BBG.Arm:
              return (int)SourceEventBits.Arm;
          case EventBF_BBG.User0:
              return (int)SourceEventBits.User0;
          case EventBF_BBG.User1:
              return (int)SourceEventBits.User1;
          case EventBF_BBG.Stall:
              return (int)SourceEventBits.Stall;
          case EventBF_BBG.FeldStat:
              return (int)SourceEventBits.FeldStat;
          case EventBF_BBG.AecStall:
              return (int)SourceEventBits.AecStall;
          case EventBF_BBG.UserEvent2:
              return (int)SourceEventBits.UserEvent2;
          case EventBF_BBG.OverTemp:
              return (int)SourceEventBits.OverTemp;
          case EventBF_BBG.ALM0:
              return (int)SourceEventBits.ALM0;
      }
      // Any EventBF_BBG value without a case ends up here. A new member of that enum needs a case
      // above, or asking for its mask throws InvalidParameterException.
      throw new InvalidParameterException(String.Format("Unhandled EventId: {0}", EventId));
    }
  }
}
