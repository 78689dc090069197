// Stands in for the module framework's events (Agilent.ModularInstruments.Core.Events): handlers and wait objects on the event register, software latches.
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.Core.Events
{
	#region Enums
	/// <summary>Event bits every module's event register has.</summary>
	[Flags]
	public enum CommonCoreEventBits
	{
		Timer = 0x00002000, ABusCollectionComplete = 0x00010000, SlugFlashCmdComplete = 0x00020000,
		FlashCmdComplete = 0x00040000, Trig4 = 0x02000000, Trig3 = 0x04000000, UserEvent = 0x08000000,
		Trig2 = 0x10000000, Trig1 = 0x20000000, FlashError = 0x40000000,
	}

	/// <summary>Carrier event bits.</summary>
	[Flags]
	public enum CarrierEventBits { AlarmEvent = 0x1, OverTempEvent = 0x2 }

	/// <summary>Plug-in (slug) event bits.</summary>
	[Flags]
	public enum PlugInEventBits { User1Event = 0x8 }

	/// <summary>Plug-in board event masks in a carrier's event register.</summary>
	public static class BoardPlugInEvents
	{
		/// <summary>The slug-to-carrier user event 1.</summary>
		public const int User1 = 1 << 2;
	}

	/// <summary>Status events of a module.</summary>
	public enum StatusEvent { None = 0 }
	#endregion

	#region Configuration
	/// <summary>How an event is handled.</summary>
	public class CoreEventOptions
	{
		/// <summary>Disable the event after it fired.</summary>
		public bool AutoDisable { get; set; }
		/// <summary>Enable the event when it gets a subscriber.</summary>
		public bool AutoEnable { get; set; }
		/// <summary>Arguments handed to the handlers.</summary>
		public EventArgs EventArgs { get; set; }
		/// <summary>Dispatch priority.</summary>
		public int Priority { get; set; }
		/// <summary>Clear the pending bit after dispatch.</summary>
		public bool ClearPending { get; set; }
		/// <summary>Clear the pending bit when the first handler subscribes.</summary>
		public bool ClearPendingOnFirstSubscription { get; set; }
	}

	/// <summary>The configuration of one event.</summary>
	public class CoreEventConfiguration : CoreEventOptions
	{
		public CoreEventConfiguration()
		{
			AutoEnable = true;
			ClearPending = true;
			ClearPendingOnFirstSubscription = true;
			EventArgs = EventArgs.Empty;
		}

		/// <summary>A copy of the options.</summary>
		public CoreEventConfiguration(CoreEventOptions options)
		{
			AutoDisable = options.AutoDisable; AutoEnable = options.AutoEnable; EventArgs = options.EventArgs;
			Priority = options.Priority; ClearPending = options.ClearPending;
			ClearPendingOnFirstSubscription = options.ClearPendingOnFirstSubscription;
		}
	}
	#endregion

	#region Interfaces
	/// <summary>A registration to wait for an event.</summary>
	public interface ICoreWaitObject
	{
		/// <summary>The event bits waited for.</summary>
		int Mask { get; }
		/// <summary>Waits up to timeoutMs for the event; true when it occurred.</summary>
		bool Wait(int timeoutMs);
		/// <summary>Forgets an occurrence.</summary>
		void Reset();
	}

	/// <summary>The events of a module.</summary>
	public interface ICoreEvents
	{
		ICoreWaitObject RegisterWaitForEvent(Enum eventBits);
		bool WaitForEvent(ICoreWaitObject waitObject);
		bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs);
		bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs, WaitHandle abort);
		void RemoveSignal(ICoreWaitObject waitObject);
		void ClearEvent(Enum eventBits);
		void EnableSubscribedEvents();
	}
	#endregion

	#region Events
	/// <summary>
	/// Events read from a module's event register: handlers per event mask, wait objects that poll the register,
	/// and the enable mask of the subscribed events (written to the interrupt mask). The module calls
	/// <see cref="DispatchEvents"/> when its interrupt is raised.
	/// </summary>
	public abstract class AbstractCoreEvents : ICoreEvents
	{
		#region Nested types
		private sealed class WaitObject : ICoreWaitObject
		{
			private readonly AbstractCoreEvents mOwner;
			public WaitObject(AbstractCoreEvents owner, int mask) { mOwner = owner; Mask = mask; }
			public int Mask { get; private set; }
			// the bits of the mask that a dispatch cleared from the register before the wait saw them
			public int Occurred;
			public bool Wait(int timeoutMs) { return mOwner.Poll(this, timeoutMs, null); }
			public void Reset() { Interlocked.Exchange(ref Occurred, 0); mOwner.ClearEvent(Mask); }
		}
		#endregion

		#region Fields
		private readonly Reg32 mEventReg;
		/// <summary>The interrupt mask register that the enabled events are written to, or null.</summary>
		protected Reg32 mInterruptMaskReg;
		private readonly Dictionary<int, EventHandler> mHandlers = new Dictionary<int, EventHandler>();
		private readonly Dictionary<int, CoreEventConfiguration> mConfigs = new Dictionary<int, CoreEventConfiguration>();
		private readonly List<ICoreWaitObject> mWaitObjects = new List<ICoreWaitObject>();
		private int mEnabled;
		#endregion

		/// <summary>Events on the event register of the module's common registers.</summary>
		protected AbstractCoreEvents(CommonReg reg)
		{
			mEventReg = reg != null ? reg.GetRegCommon(eCommonReg.Event) : null;
		}

		#region Configuration
		/// <summary>The mask of an event identifier.</summary>
		public virtual int GetEventMask(Enum eventId) { return Convert.ToInt32(eventId); }

		/// <summary>The configuration of the event mask.</summary>
		public CoreEventConfiguration GetEventConfiguration(int mask)
		{
			lock (mConfigs)
			{
				CoreEventConfiguration config;
				return mConfigs.TryGetValue(mask, out config) ? new CoreEventConfiguration(config) : new CoreEventConfiguration();
			}
		}

		public CoreEventConfiguration GetEventConfiguration(Enum eventId) { return GetEventConfiguration(MaskOf(eventId)); }

		// the framework's own event bits and a module's [Flags] event bits are masks already; a module's event identifiers go through its GetEventMask
		private int MaskOf(Enum eventId) { return eventId is CommonCoreEventBits || eventId.GetType().IsDefined(typeof(FlagsAttribute), false) ? Convert.ToInt32(eventId) : GetEventMask(eventId); }

		/// <summary>Sets the configuration of the event mask.</summary>
		public void ConfigureEvent(int mask, CoreEventOptions options)
		{
			lock (mConfigs) mConfigs[mask] = new CoreEventConfiguration(options);
		}

		public void ConfigureEvent(Enum eventId, CoreEventOptions options) { ConfigureEvent(MaskOf(eventId), options); }
		#endregion

		#region Handlers
		/// <summary>Subscribes a handler to the event mask.</summary>
		public void AddHandler(int mask, EventHandler handler) { AddHandler(mask, handler, GetEventConfiguration(mask).AutoEnable); }

		/// <summary>Subscribes a handler; enables the event when enable is set.</summary>
		public void AddHandler(int mask, EventHandler handler, bool enable)
		{
			bool first;
			lock (mHandlers)
			{
				EventHandler current;
				mHandlers.TryGetValue(mask, out current);
				first = current == null;
				mHandlers[mask] = current + handler;
			}
			if (first && GetEventConfiguration(mask).ClearPendingOnFirstSubscription)
				ClearEvent(mask);
			if (enable)
				EnableEvent(mask);
		}

		public void AddHandler(Enum eventId, EventHandler handler) { AddHandler(MaskOf(eventId), handler); }
		public void AddHandler(Enum eventId, EventHandler handler, bool enable) { AddHandler(MaskOf(eventId), handler, enable); }

		/// <summary>Unsubscribes a handler; the event is disabled when its last handler leaves.</summary>
		public void RemoveHandler(int mask, EventHandler handler)
		{
			bool last;
			lock (mHandlers)
			{
				EventHandler current;
				mHandlers.TryGetValue(mask, out current);
				current -= handler;
				last = current == null;
				if (last) mHandlers.Remove(mask); else mHandlers[mask] = current;
			}
			if (last)
				DisableEvent(mask);
		}

		/// <summary>Calls the handlers of the enabled events whose bits are set in the event register.</summary>
		public void DispatchEvents()
		{
			int pending = ReadEvents() & mEnabled;
			if (pending == 0) return;
			var fire = new List<KeyValuePair<int, EventHandler>>();
			lock (mHandlers)
				foreach (var pair in mHandlers)
					if ((pair.Key & pending) != 0)
						fire.Add(pair);
			foreach (var pair in fire)
			{
				CoreEventConfiguration config = GetEventConfiguration(pair.Key);
				if (config.ClearPending)
				{
					// a wait registered for these bits still sees the occurrence
					lock (mWaitObjects)
						foreach (WaitObject w in mWaitObjects)
							if ((w.Mask & pending & pair.Key) != 0)
								Interlocked.Exchange(ref w.Occurred, w.Occurred | (w.Mask & pending & pair.Key));
					ClearEvent(pair.Key);
				}
				if (config.AutoDisable) DisableEvent(pair.Key);
				pair.Value(this, config.EventArgs ?? EventArgs.Empty);
			}
		}
		#endregion

		#region Event register
		private int ReadEvents() { return mEventReg != null ? mEventReg.Read() : 0; }

		/// <summary>Enables the event mask: its events raise the module's interrupt.</summary>
		public void EnableEvent(int mask) { WriteInterruptMask(Interlocked.Exchange(ref mEnabled, mEnabled | mask) | mask); }
		public void EnableEvent(Enum eventId) { EnableEvent(MaskOf(eventId)); }

		/// <summary>Disables the event mask.</summary>
		public void DisableEvent(int mask) { WriteInterruptMask(Interlocked.Exchange(ref mEnabled, mEnabled & ~mask) & ~mask); }

		private void WriteInterruptMask(int enabled)
		{
			if (mInterruptMaskReg != null)
				mInterruptMaskReg.Write(enabled);
		}
		public void DisableEvent(Enum eventId) { DisableEvent(MaskOf(eventId)); }

		/// <summary>Enables every event that has a subscriber.</summary>
		public void EnableSubscribedEvents()
		{
			lock (mHandlers)
				foreach (int mask in mHandlers.Keys)
					EnableEvent(mask);
		}

		/// <summary>Clears the event bits in the event register (write 1 to clear).</summary>
		public void ClearEvent(int mask)
		{
			if (mEventReg != null)
				mEventReg.Write(mask);
		}

		public void ClearEvent(Enum eventId) { ClearEvent(MaskOf(eventId)); }
		#endregion

		#region Waiting
		/// <summary>Registers a wait for the event mask.</summary>
		public ICoreWaitObject RegisterWaitForEvent(int mask)
		{
			var w = new WaitObject(this, mask);
			lock (mWaitObjects) mWaitObjects.Add(w);
			return w;
		}

		public ICoreWaitObject RegisterWaitForEvent(Enum eventId) { return RegisterWaitForEvent(MaskOf(eventId)); }

		/// <summary>Waits up to 10 s for the event; true when it occurred.</summary>
		public bool WaitForEvent(ICoreWaitObject waitObject) { return WaitForEvent(waitObject, 10000, null); }

		/// <summary>Waits up to timeoutMs for the event; true when it occurred.</summary>
		public bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs) { return WaitForEvent(waitObject, timeoutMs, null); }

		/// <summary>Waits up to timeoutMs for the event or the abort handle; true when the event occurred.</summary>
		public bool WaitForEvent(ICoreWaitObject waitObject, int timeoutMs, WaitHandle abort)
		{
			return Poll(waitObject, timeoutMs, abort);
		}

		/// <summary>Removes a wait registration.</summary>
		public void RemoveSignal(ICoreWaitObject waitObject)
		{
			lock (mWaitObjects) mWaitObjects.Remove(waitObject);
		}

		private bool Poll(ICoreWaitObject waitObject, int timeoutMs, WaitHandle abort)
		{
			int mask = waitObject.Mask;
			WaitObject own = waitObject as WaitObject;
			long start = HiPerfTimer.TimeStamp;
			while (true)
			{
				if ((own != null && Interlocked.Exchange(ref own.Occurred, 0) != 0) || (ReadEvents() & mask) != 0)
				{
					ClearEvent(mask);
					return true;
				}
				if (HiPerfTimer.ElapsedTime(start) * 1000.0 >= timeoutMs)
					return false;
				if (abort != null)
				{
					if (abort.WaitOne(1)) return false;
				}
				else
					Thread.Sleep(1);
			}
		}
		#endregion
	}

	/// <summary>The events every module has; a module's events class overrides them with its own bits.</summary>
	public class CommonCoreEvents : AbstractCoreEvents
	{
		/// <summary>Events of the errors the carrier reports.</summary>
		protected AbstractCoreEvents mCarrierErrors;

		private sealed class ErrorEvents : AbstractCoreEvents
		{
			public ErrorEvents(CommonReg reg) : base(reg) { }
		}

		public CommonCoreEvents(CommonReg reg) : base(reg)
		{
			mInterruptMaskReg = reg != null ? reg.GetRegCommon(eCommonReg.InterruptMask) : null;
			mCarrierErrors = new ErrorEvents(reg);
		}

		public virtual event EventHandler ABusCollectionComplete
		{
			add { AddHandler(CommonCoreEventBits.ABusCollectionComplete, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.ABusCollectionComplete, value); }
		}
		public virtual event EventHandler FlashCmdComplete
		{
			add { AddHandler(CommonCoreEventBits.FlashCmdComplete, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.FlashCmdComplete, value); }
		}
		public virtual event EventHandler UserEvent
		{
			add { AddHandler(CommonCoreEventBits.UserEvent, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.UserEvent, value); }
		}
		public virtual event EventHandler TimerExpired
		{
			add { AddHandler(CommonCoreEventBits.Timer, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.Timer, value); }
		}
		public virtual event EventHandler Trig1TransitionDetected
		{
			add { AddHandler(CommonCoreEventBits.Trig1, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.Trig1, value); }
		}
		public virtual event EventHandler Trig2TransitionDetected
		{
			add { AddHandler(CommonCoreEventBits.Trig2, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.Trig2, value); }
		}
		public virtual event EventHandler Trig3TransitionDetected
		{
			add { AddHandler(CommonCoreEventBits.Trig3, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.Trig3, value); }
		}
		public virtual event EventHandler Trig4TransitionDetected
		{
			add { AddHandler(CommonCoreEventBits.Trig4, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.Trig4, value); }
		}
		public virtual event EventHandler SlugFlashCmdComplete
		{
			add { AddHandler(CommonCoreEventBits.SlugFlashCmdComplete, value); }
			remove { RemoveHandler((int)CommonCoreEventBits.SlugFlashCmdComplete, value); }
		}
		public virtual event EventHandler SlugFlashError
		{
			add { mCarrierErrors.AddHandler(CommonCoreEventBits.FlashError, value); }
			remove { mCarrierErrors.RemoveHandler((int)CommonCoreEventBits.FlashError, value); }
		}
		public virtual event EventHandler FlashError
		{
			add { mCarrierErrors.AddHandler(CommonCoreEventBits.FlashError, value); }
			remove { mCarrierErrors.RemoveHandler((int)CommonCoreEventBits.FlashError, value); }
		}
		public virtual event EventHandler FlashLockedError
		{
			add { mCarrierErrors.AddHandler(CommonCoreEventBits.FlashError, value); }
			remove { mCarrierErrors.RemoveHandler((int)CommonCoreEventBits.FlashError, value); }
		}
		public virtual event EventHandler BlazeError
		{
			add { mCarrierErrors.AddHandler(CommonCoreEventBits.FlashError, value); }
			remove { mCarrierErrors.RemoveHandler((int)CommonCoreEventBits.FlashError, value); }
		}
	}
	#endregion

	#region Software latches
	/// <summary>
	/// A named software value ("latch") registered per class with a default. It can be read, written, locked
	/// (writes through the module are then ignored) and reset to its default.
	/// </summary>
	public class SoftwareLatchPropertyBacking
	{
		private SoftwareLatchPropertyBacking(string name, Type owner, object defaultValue)
		{
			Name = name;
			OwnerType = owner;
			DefaultValue = defaultValue;
			Value = defaultValue;
		}

		/// <summary>Registers a latch of the owner class.</summary>
		public static SoftwareLatchPropertyBacking Register(string name, Type owner, object defaultValue)
		{
			return new SoftwareLatchPropertyBacking(name, owner, defaultValue);
		}

		/// <summary>The latch's name.</summary>
		public string Name { get; private set; }
		/// <summary>The class the latch belongs to.</summary>
		public Type OwnerType { get; private set; }
		/// <summary>The default value.</summary>
		public object DefaultValue { get; private set; }
		/// <summary>The current value.</summary>
		public object Value { get; set; }
		/// <summary>True while the latch is locked.</summary>
		public bool Locked { get; set; }

		/// <summary>Unlocks the latch and brings its default back.</summary>
		public void Reset()
		{
			Locked = false;
			Value = DefaultValue;
		}
	}
	#endregion
}
