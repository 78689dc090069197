using System;

using Agilent.MimeVia.ModuleDriver.Core;

using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Event Classes for the Digitizer Board
    ///    Changes in this file should be carefully coordinated.  This file includes declarations from the Agilent.ModularInstruments.Core.Events
    ///    namespace.  A generated file, Events.cs, is also included from the Agilent.BasebandStudio.BaseboardControl.Board.Digitizer namespace.
    /// </summary>
    /// <threadsafety concurrency_safe="false" />
    public sealed class DigitizerEvents : CommonCoreEvents
    {
        #region Constructors


        /// <summary>
        /// Every event configured below shares one option set: TrigState0's defaults, except that
        /// ClearPending is forced on. Events not configured here keep their own defaults from
        /// GetEventConfiguration.
        /// </summary>
        internal DigitizerEvents(ICoreModule module)
            : base(module.CommonReg)
        {
            CoreEventOptions commonOpts = new CoreEventConfiguration();
            // TrigState0's configuration is the template, so changing its defaults elsewhere
            // changes all nine events configured here.
            CoreEventOptions tempOptions = GetEventConfiguration((int)DigitizerEventBits.TrigState0);
            commonOpts.AutoDisable = tempOptions.AutoDisable;
            commonOpts.AutoEnable = tempOptions.AutoEnable;
            commonOpts.EventArgs = tempOptions.EventArgs;
            commonOpts.Priority = tempOptions.Priority;
            commonOpts.ClearPending = true;
            commonOpts.ClearPendingOnFirstSubscription = tempOptions.ClearPendingOnFirstSubscription;

            // The same commonOpts instance goes to all nine calls, so these events end up
            // configured alike. An event added to this list gets the same options, including
            // ClearPending.
            this.ConfigureEvent((int)DigitizerEventBits.UserEvent, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.IdleState0, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.TrigState0, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.RunState0, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.Done0, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.IdleState1, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.TrigState1, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.RunState1, commonOpts);
            this.ConfigureEvent((int)DigitizerEventBits.Done1, commonOpts);
        }
        #endregion

        #region IBaseboardEvents 

        /// <summary>
        /// Clear the specified event  
        /// </summary>
        /// <param name="eventMask">A mask value that clears the event registers for which bits are 1.</param>
        public void ClearEvent(DigitizerEventBits eventMask)
        {
            // Forwards to the Int32 overload. Every bit set in eventMask is cleared, so OR-ed
            // DigitizerEventBits values clear several events in one call.
            ClearEvent((Int32)eventMask);
        }

        /// <summary>
        /// Casts the typed mask to Int32 for the base overload. A mask with several bits set gives
        /// one wait object covering all of them.
        /// </summary>
        public ICoreWaitObject RegisterWaitForEvent(DigitizerEventBits eventMask)
        {
            return base.RegisterWaitForEvent((Int32)eventMask);
        }

        /// <summary>
        /// Status of the DR status register; always reports false.
        /// </summary>
        /// <threadsafety concurrency_safe="true" />
        public Boolean EventStatus(DigitizerStatusBits mask)
        {
            // This status bits may have since been cleared by use of one of the wait objects.  Thus we
            // don't want to clear the status here.
            return false;
        }
        #endregion

        #region Handwritten Event Implementations
        #region Common Events, not used by Wolf
        /// <summary>
        /// Event fired when ABus Dig-Wfm transfer has completed.
        /// </summary>
        public override event EventHandler ABusCollectionComplete
        {
            add { AddHandler(DigitizerEventBits.ABusComplete, value, false); }
            remove { RemoveHandler((Int32)DigitizerEventBits.ABusComplete, value); }
        }

        /// <summary>
        /// Event fired when a cal or firmware installation command has completed.
        /// </summary>
        public override event EventHandler FlashCmdComplete
        {
            add { AddHandler((Int32)DigitizerEventBits.FlashComplete, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.FlashComplete, value); }
        }

        /// <summary>
        /// Event fired when a user event occurs  
        /// </summary>
        public override event EventHandler UserEvent
        {
            // UserEvent is also one of the nine events configured in the constructor, so it gets
            // the shared options with ClearPending forced on.
            add { AddHandler((Int32)DigitizerEventBits.UserEvent, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.UserEvent, value); }
        }

        /// <summary>
        ///  This event is fired when an internal timer expires.
        /// </summary>
        public override event EventHandler TimerExpired
        {
            add { AddHandler((Int32)DigitizerEventBits.Timer, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Timer, value); }
        }


        /// <summary>
        /// Occurs when there is a transition event detected on TRIG1
        /// </summary>
        public override event EventHandler Trig1TransitionDetected
        {
            add { AddHandler((Int32)DigitizerEventBits.Trig1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Trig1, value); }
        }

        /// <summary>
        /// Occurs when there is a transition event detected on TRIG2
        /// </summary>
        public override event EventHandler Trig2TransitionDetected
        {
            add { AddHandler((Int32)DigitizerEventBits.Trig2, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Trig2, value); }
        }

        /// <summary>
        /// Occurs when there is a transition event detected on TRIG3
        /// </summary>
        public override event EventHandler Trig3TransitionDetected
        {
            add { AddHandler((Int32)DigitizerEventBits.Trig3, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Trig3, value); }
        }

        /// <summary>
        /// Occurs when there is a transition event detected on TRIG4
        /// </summary>
        public override event EventHandler Trig4TransitionDetected
        {
            // No digitizer bit backs this event. Subscribing throws NotImplementedException, while
            // unsubscribing does nothing and never throws.
            add { throw new NotImplementedException("No Trig4TransitionDetected event"); }
            remove { }
        }

        /// <summary>
        ///  When receiving a slug, signifies the slug flash operation has completed.
        /// </summary> 
        public override event EventHandler SlugFlashCmdComplete
        {
            add { AddHandler((Int32)DigitizerEventBits.SlugFlashComplete, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.SlugFlashComplete, value); }
        }

        /// <summary>
        /// Event fired when the SlugFlashCmd completes with an error
        /// </summary>
        public override event EventHandler SlugFlashError
        {
            add { mCarrierErrors.AddHandler((Int32)DigitizerEventBits.FlashComplete, value); }
            remove { mCarrierErrors.RemoveHandler((Int32)DigitizerEventBits.FlashComplete, value); }
        }

        /// <summary>
        /// Event raised when an error occurs during a Flash command
        /// </summary> 
        public override event EventHandler FlashError
        {
            // Error handlers are registered in mCarrierErrors rather than in this class's own
            // handler table, so they are raised through that set.
            add { mCarrierErrors.AddHandler((Int32)DigitizerEventBits.FlashError, value); }
            remove { mCarrierErrors.RemoveHandler((Int32)DigitizerEventBits.FlashError, value); }
        }

        /// <summary>
        /// Event fired when the module attempts to execute flash command that will overwrite locked memory
        /// </summary>
        public override event System.EventHandler FlashLockedError
        {
            // Same pattern as Trig4TransitionDetected: add throws, remove does nothing.
            add { throw new NotImplementedException("FlashLockedError not implemented"); }
            remove { }
        }

        /// <summary>
        /// Event raised when an error occurs during a Blazeram install
        /// </summary>
        public override event EventHandler BlazeError
        {
            // add throws and remove does nothing, so code that only unsubscribes keeps working.
            add { throw new NotImplementedException("BlazeError not implemented"); }
            remove { }
        }
        #endregion common events, not used by Wolf

        #region Tagged Ovld Done RunState TrigState IdleState
        /// <summary>
        /// Event fired when Tagged1 event bit is set 
        /// </summary>
        public event EventHandler Tagged1
        {
            // Done, RunState, TrigState and IdleState got the shared options in the constructor.
            // Tagged and Ovld did not, so they keep their own defaults.
            add { AddHandler((Int32)DigitizerEventBits.Tagged1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Tagged1, value); }
        }

        /// <summary>
        /// Event fired when Ovld1 event bit is set 
        /// </summary>
        public event EventHandler Ovld1
        {
            add { AddHandler((Int32)DigitizerEventBits.Ovld1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Ovld1, value); }
        }

        /// <summary>
        /// Event fired when Done1 event bit is set  
        /// </summary>
        public event EventHandler Done1Handled  
        {
            add { AddHandler((Int32)DigitizerEventBits.Done1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Done1, value); }
        }

        /// <summary>
        /// Done1 and Done1Handled register on the same Done1 bit, so one Done1 occurrence runs the
        /// handlers of both events.
        /// </summary>
        public event EventHandler Done1
        {
            add { AddHandler((Int32)DigitizerEventBits.Done1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Done1, value); }
        }

        /// <summary>
        /// Event fired when RunState1 event bit is set 
        /// </summary>
        public event EventHandler RunState1
        {
            add { AddHandler((Int32)DigitizerEventBits.RunState1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.RunState1, value); }
        }

        /// <summary>
        /// Event fired when TrigState1 event bit is set 
        /// </summary>
        public event EventHandler TrigState1
        {
            add { AddHandler((Int32)DigitizerEventBits.TrigState1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.TrigState1, value); }
        }

        /// <summary>
        /// Event fired when IdleState1 event bit is set  
        /// </summary>
        public event EventHandler IdleState1
        {
            add { AddHandler((Int32)DigitizerEventBits.IdleState1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.IdleState1, value); }
        }

        /// <summary>
        /// Event fired when Tagged0 event bit is set                              
        /// </summary>
        public event EventHandler Tagged0
        {
            add { AddHandler((Int32)DigitizerEventBits.Tagged0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Tagged0, value); }
        }

        /// <summary>
        /// Event fired when Ovld0 event bit is set                                
        /// </summary>
        public event EventHandler Ovld0
        {
            add { AddHandler((Int32)DigitizerEventBits.Ovld0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Ovld0, value); }
        }

        /// <summary>
        /// Event fired when Done0 event bit is set                                
        /// </summary>
        public event EventHandler Done0Handled
        {
            add { AddHandler((Int32)DigitizerEventBits.Done0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Done0, value); }
        }

        /// <summary>
        /// Done0 and Done0Handled share the Done0 bit, as the channel-1 pair does, so handlers on
        /// either run for the same occurrence.
        /// </summary>
        public event EventHandler Done0
        {
            add { AddHandler((Int32)DigitizerEventBits.Done0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Done0, value); }
        }

        /// <summary>
        /// Event fired when RunState0 event bit is set                           
        /// </summary>
        public event EventHandler RunState0
        {
            add { AddHandler((Int32)DigitizerEventBits.RunState0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.RunState0, value); }
        }

        /// <summary>
        /// Event fired when TrigState0 event bit is set                           
        /// </summary>
        public event EventHandler TrigState0
        {
            add { AddHandler((Int32)DigitizerEventBits.TrigState0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.TrigState0, value); }
        }

        /// <summary>
        /// Event fired when IdleState0 event bit is set                           
        /// </summary>
        public event EventHandler IdleState0
        {
            add { AddHandler((Int32)DigitizerEventBits.IdleState0, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.IdleState0, value); }
        }

        /// <summary>
        /// Event fired when Stall event bit is set                                
        /// </summary>
        public event EventHandler Stall
        {
            // Stall is not configured in the constructor and keeps its default options.
            add { AddHandler((Int32)DigitizerEventBits.Stall, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Stall, value); }
        }
        #endregion Tagged Ovld Done RunState TrigState IdleState

        #region Sync FeldStat Feld and ADC status bits
        /// <summary>
        /// Event fired when Sync event bit is set
        /// </summary>
        public event EventHandler Sync
        {
            add { AddHandler((Int32)DigitizerEventBits.Sync, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.Sync, value); }
        }

        /// <summary>
        /// Event fired when FeldStat event bit is set
        /// </summary>
        public event EventHandler FeldStat
        {
            add { AddHandler((Int32)DigitizerEventBits.FeldStat, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.FeldStat, value); }
        }

        /// <summary>
        /// Event fired when FeldDcm event bit is set
        /// </summary>
        public event EventHandler FeldDcm
        {
            add { AddHandler((Int32)DigitizerEventBits.FeldDcm, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.FeldDcm, value); }
        }

        /// <summary>
        /// Event fired when FeldInPll event bit is set
        /// </summary>
        public event EventHandler FeldInPll
        {
            add { AddHandler((Int32)DigitizerEventBits.FeldInPll, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.FeldInPll, value); }
        }

        /// <summary>
        /// Event fired when FeldPll event bit is set
        /// </summary>
        public event EventHandler FeldPll
        {
            add { AddHandler((Int32)DigitizerEventBits.FeldPll, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.FeldPll, value); }
        }

        /// <summary>
        /// Event fired when AdcOvld event bit is set
        /// </summary>
        public event EventHandler AdcOvld
        {
            add { AddHandler((Int32)DigitizerEventBits.AdcOvld, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.AdcOvld, value); }
        }

        /// <summary>
        /// Event fired when AdcDrop event bit is set
        /// </summary>
        public event EventHandler AdcDrop
        {
            add { AddHandler((Int32)DigitizerEventBits.AdcDrop, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.AdcDrop, value); }
        }
        #endregion Sync FeldStat FIdeld and ADC status bits

        #region Events UserEvent2 ScheduleDetect RfFlashError

        /// <summary>
        /// Event fired when S2C_User1 event bit is set
        /// </summary>
        public event EventHandler S2C_User1
        {
            add { AddHandler((Int32)DigitizerEventBits.S2C_User1, value); }
            remove { RemoveHandler((Int32)DigitizerEventBits.S2C_User1, value); }
        }

        /// <summary>
        /// Event fired when SchedDet event bit is set
        /// </summary>
        public event EventHandler ScheduleDetect
        {
            add { AddHandler((Int32)DigitizerEventBits.SchedDet, value); }
            // ScheduleDetect is the public name for the SchedDet bit; GetEventMask maps
            // EventBF_Digitizer.SchedDet to the same bit.
            remove { RemoveHandler((Int32)DigitizerEventBits.SchedDet, value); }
        }
#endregion

        /// <summary>
        /// Maps an EventBF_Digitizer id to its DigitizerEventBits mask for the base class. Every
        /// event bit that can be subscribed to or waited on needs a case here; an id without a case
        /// throws InvalidParameterException instead of returning an empty mask.
        /// </summary>
        public override Int32 GetEventMask(Enum EventId)
        {
            switch ((EventBF_Digitizer)EventId)
            {
                // Each case pairs an id with the DigitizerEventBits member of the same name. Only
                // the pairing matters, not the order of the cases; it is what keeps this mask
                // equal to the bit the event accessors register.
                case EventBF_Digitizer.Timer: return (Int32)DigitizerEventBits.Timer;
                case EventBF_Digitizer.Trig1: return (Int32)DigitizerEventBits.Trig1;
                case EventBF_Digitizer.Trig2: return (Int32)DigitizerEventBits.Trig2;
                case EventBF_Digitizer.Trig3: return (Int32)DigitizerEventBits.Trig3;
                case EventBF_Digitizer.S2C_User1: return (Int32)DigitizerEventBits.S2C_User1;
                case EventBF_Digitizer.UserEvent: return (Int32)DigitizerEventBits.UserEvent;
                case EventBF_Digitizer.SlugFlashComplete: return (Int32)DigitizerEventBits.SlugFlashComplete;
                case EventBF_Digitizer.FlashComplete: return (Int32)DigitizerEventBits.FlashComplete;
                case EventBF_Digitizer.ABusComplete: return (Int32)DigitizerEventBits.ABusComplete;

                case EventBF_Digitizer.Tagged1: return (Int32)DigitizerEventBits.Tagged1;
                case EventBF_Digitizer.Ovld1: return (Int32)DigitizerEventBits.Ovld1;
                case EventBF_Digitizer.Done1: return (Int32)DigitizerEventBits.Done1;
                case EventBF_Digitizer.RunState1: return (Int32)DigitizerEventBits.RunState1;
                case EventBF_Digitizer.TrigState1: return (Int32)DigitizerEventBits.TrigState1;
                case EventBF_Digitizer.IdleState1: return (Int32)DigitizerEventBits.IdleState1;

                case EventBF_Digitizer.Tagged0: return (Int32)DigitizerEventBits.Tagged0;
                case EventBF_Digitizer.Ovld0: return (Int32)DigitizerEventBits.Ovld0;
                case EventBF_Digitizer.Done0: return (Int32)DigitizerEventBits.Done0;
                case EventBF_Digitizer.RunState0: return (Int32)DigitizerEventBits.RunState0;
                case EventBF_Digitizer.TrigState0: return (Int32)DigitizerEventBits.TrigState0;
                case EventBF_Digitizer.IdleState0: return (Int32)DigitizerEventBits.IdleState0;
                case EventBF_Digitizer.Stall: return (Int32)DigitizerEventBits.Stall;

                case EventBF_Digitizer.FlashError: return (Int32)DigitizerEventBits.FlashError;
                case EventBF_Digitizer.Sync: return (Int32)DigitizerEventBits.Sync;
                case EventBF_Digitizer.FeldStat: return (Int32)DigitizerEventBits.FeldStat;
                case EventBF_Digitizer.FeldDcm: return (Int32)DigitizerEventBits.FeldDcm;
                case EventBF_Digitizer.FeldInPll: return (Int32)DigitizerEventBits.FeldInPll;
                case EventBF_Digitizer.FeldPll: return (Int32)DigitizerEventBits.FeldPll;
                case EventBF_Digitizer.AdcOvld: return (Int32)DigitizerEventBits.AdcOvld;
                case EventBF_Digitizer.AdcDrop: return (Int32)DigitizerEventBits.AdcDrop;
                case EventBF_Digitizer.UserEvent2: return (Int32)DigitizerEventBits.UserEvent2;
                case EventBF_Digitizer.SchedDet: return (Int32)DigitizerEventBits.SchedDet;
                case EventBF_Digitizer.RfFlashError: return (Int32)DigitizerEventBits.RfFlashError;

                // Any id with no case ends up here, including ids added to EventBF_Digitizer
                // later, so adding an event also means adding its case.
                default:
                    throw new InvalidParameterException(string.Format("Unhandled EventId: {0}", EventId));
            }
        }

        #endregion Handwritten Event Implementations
    }
}
