// Stands in for the module framework's settings base (Agilent.ModularInstruments.Core.Settings): pending-change bits and the Apply sequence.
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.Core.Settings
{
	/// <summary>Something whose settings are applied to the hardware.</summary>
	public interface ICoreSettings
	{
		/// <summary>Applies the pending settings.</summary>
		void Apply();
		/// <summary>Applies the settings; all of them when forceApply is set.</summary>
		void Apply(bool forceApply);
	}

	/// <summary>
	/// Base of the modules and their boards: tracks which properties changed (as enum flag bits) and applies them
	/// through Validate, BeforeApply, UpdateRegValues and ApplyRegValuesToHw.
	/// </summary>
	public abstract class SettingsBase : ICoreSettings
	{
		#region Fields
		private ulong mPendingChanges;
		#endregion

		#region Properties
		/// <summary>The log that errors and warnings go to.</summary>
		public IErrorLog ErrorLog { get; set; }

		/// <summary>True when the settings must be validated before the next apply.</summary>
		public bool NeedValidate { get; set; }

		/// <summary>True when any property change is pending.</summary>
		public virtual bool AnyPropertyChangePending { get { return mPendingChanges != 0; } }

		/// <summary>True when register values differ from what the hardware holds.</summary>
		public virtual bool AnyRegSettingsDirty { get { return false; } }
		#endregion

		#region Pending changes
		private static ulong Bits(Enum bit) { return unchecked((ulong)Convert.ToInt64(bit)); }

		/// <summary>Marks the property bits as changed.</summary>
		protected void SetPropertyChangePending(Enum bit)
		{
			mPendingChanges |= Bits(bit);
			NeedValidate = true;
		}

		/// <summary>Clears the property bits.</summary>
		protected void ClearPropertyChangePending(Enum bit) { mPendingChanges &= ~Bits(bit); }

		/// <summary>True when any of the property bits is pending.</summary>
		protected bool PropertyChangePending(Enum bit) { return (mPendingChanges & Bits(bit)) != 0; }

		/// <summary>Sets memberVar to newValue and marks bit when the value changes; returns true on a change.</summary>
		protected bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, Enum bit)
		{
			if (EqualityComparer<T>.Default.Equals(memberVar, newValue))
				return false;
			memberVar = newValue;
			SetPropertyChangePending(bit);
			return true;
		}

		/// <summary>Marks the property bits (an enum's flag bits as a number) as changed.</summary>
		protected void SetPropertyChangePending(uint bits) { mPendingChanges |= bits; NeedValidate = true; }

		/// <summary>Clears the property bits.</summary>
		protected void ClearPropertyChangePending(uint bits) { mPendingChanges &= ~(ulong)bits; }

		/// <summary>True when any of the property bits is pending.</summary>
		protected bool PropertyChangePending(uint bits) { return (mPendingChanges & bits) != 0; }

		/// <summary>Sets memberVar to newValue and marks bits when the value changes; returns true on a change.</summary>
		protected bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, uint bits)
		{
			if (EqualityComparer<T>.Default.Equals(memberVar, newValue))
				return false;
			memberVar = newValue;
			SetPropertyChangePending(bits);
			return true;
		}
		#endregion

		#region Apply sequence
		/// <summary>Checks the settings; throws ValidateFailedException when they do not fit together.</summary>
		public virtual void Validate() { NeedValidate = false; }

		/// <summary>Hook run before the register values are computed.</summary>
		public virtual void BeforeApply() { }

		/// <summary>Computes register values from the properties.</summary>
		public virtual void UpdateRegValues(bool forceApply) { }

		/// <summary>Writes the register values to the hardware.</summary>
		public virtual void ApplyRegValuesToHw(bool forceApply) { }

		/// <summary>Applies the pending settings.</summary>
		public virtual void Apply() { Apply(false); }

		/// <summary>Validates, computes and writes the settings; everything when forceApply is set.</summary>
		public virtual void Apply(bool forceApply)
		{
			if (NeedValidate)
				Validate();
			BeforeApply();
			if (forceApply || AnyPropertyChangePending)
				UpdateRegValues(forceApply);
			if (forceApply || AnyRegSettingsDirty)
				ApplyRegValuesToHw(forceApply);
		}

		/// <summary>Sets the properties to their defaults.</summary>
		public virtual void ResetProperties() { }

		/// <summary>Sets the register values to their defaults.</summary>
		public virtual void ResetDefaultRegValues() { }

		/// <summary>Sets the properties, and the register values when resetRegisters is set, to their defaults.</summary>
		public void Reset(bool resetRegisters = true)
		{
			ResetProperties();
			if (resetRegisters)
				ResetDefaultRegValues();
		}
		#endregion
	}
}
