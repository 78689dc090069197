// Stands in for the module framework's analog bus (Agilent.ModularInstruments.Core.ABus: IABusAccess, ABusSlugT<,>).
using System;
using System.Linq;
using System.Threading;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.Core.ABus
{
	/// <summary>Turns an ABus reading (volts) into the node's quantity.</summary>
	public delegate double ABusConversion(double abusReading);

	/// <summary>How to read one ABus node: scaling of its divider, units and an optional conversion.</summary>
	public class ABusNodeInfo
	{
		/// <summary>Node name.</summary>
		public string Name;
		/// <summary>Gain from the node to the ADC (a reading is divided by it).</summary>
		public float Scaling = 1f;
		/// <summary>Units of the converted reading.</summary>
		public string Units = "V";
		/// <summary>Conversion applied after scaling, or null.</summary>
		public ABusConversion Convert;
	}

	/// <summary>Measurement access to a module's analog bus.</summary>
	public interface IABusAccess
	{
		/// <summary>True when a property changed since the register values were last updated.</summary>
		bool AnyPropertyChangePending { get; }
		/// <summary>True when register values are waiting to be written.</summary>
		bool AnyRegSettingsDirty { get; }
		/// <summary>Updates the register values from the properties.</summary>
		void UpdateRegValues(bool forceApply);
		/// <summary>Writes the register values to the hardware.</summary>
		void ApplyRegValuesToHw(bool forceApply);
		/// <summary>Measures the node named <paramref name="nodeName"/> <paramref name="numReadings"/> times, each the mean of <paramref name="numAverages"/> conversions.</summary>
		double[] Measure(string nodeName, int numSamples, int numAverages, int delay, int numReadings);
		/// <summary>Measures <paramref name="node"/> <paramref name="numReadings"/> times; gives the mean and standard deviation of the readings and the units.</summary>
		double[] ReadABusNode(Enum node, int numSamples, int numAverages, int numReadings, out double mean, out double stdDev, out string units);
	}

	/// <summary>
	/// The ABus of a module with slug (plug-in) nodes <typeparamref name="TSlug"/>, routed through carrier node
	/// <c>rfABusNode</c>, and carrier nodes <typeparamref name="TCarrier"/>. A slug node is selected through the
	/// select field, the carrier node through the ABus select register; a conversion is started with the module's
	/// ABusStart command bit, ends with its ABusComplete event, and its result (volts, as a 32-bit float) is read
	/// from the ABus data register. The simulated device converts nothing: the result is whatever that register holds.
	/// </summary>
	public class ABusSlugT<TSlug, TCarrier> : IABusAccess
		where TSlug : struct, Enum
		where TCarrier : struct, Enum
	{
		#region Member Variables
		/// <summary>Reading information of the carrier nodes, indexed by node value.</summary>
		protected ABusNodeInfo[] mNodeInfoArrayCarrier;
		/// <summary>Reading information of the slug nodes, indexed by node value.</summary>
		protected ABusNodeInfo[] mNodeInfoArraySlug;
		private readonly AbstractCoreModule mModule;
		private readonly IBitField mSelectBF;
		private readonly RegBase mSelectReg;
		private readonly TCarrier mRfABusNode;
		private readonly int mSettlingTime;
		private TSlug mNodeSlug;
		private bool mPropertyChangePending;
		private bool mRegDirty;
		#endregion

		/// <summary>Creates the ABus of <paramref name="module"/>, selecting slug nodes through <paramref name="selectBF"/> of
		/// <paramref name="selectReg"/> and the carrier through <paramref name="rfABusNode"/>; a conversion waits
		/// <paramref name="settlingTime"/> ms after a node is selected.</summary>
		public ABusSlugT(AbstractCoreModule module, IBitField selectBF, RegBase selectReg, TCarrier rfABusNode, int settlingTime)
		{
			mModule = module;
			mSelectBF = selectBF;
			mSelectReg = selectReg;
			mRfABusNode = rfABusNode;
			mSettlingTime = settlingTime;
		}

		/// <summary>The slug node the bus rests on between measurements.</summary>
		public TSlug NodeSlug
		{
			get { return mNodeSlug; }
			set
			{
				mNodeSlug = value;
				mPropertyChangePending = true;
			}
		}

		#region IABusAccess
		/// <inheritdoc/>
		public bool AnyPropertyChangePending
		{
			get { return mPropertyChangePending; }
		}

		/// <inheritdoc/>
		public bool AnyRegSettingsDirty
		{
			get { return mRegDirty; }
		}

		/// <inheritdoc/>
		public void UpdateRegValues(bool forceApply)
		{
			if (mPropertyChangePending || forceApply)
				mRegDirty = true;
			mPropertyChangePending = false;
		}

		/// <inheritdoc/>
		public void ApplyRegValuesToHw(bool forceApply)
		{
			if (mSelectBF != null)
				mSelectBF.Value = System.Convert.ToInt32(mNodeSlug);
			if (mSelectReg != null)
				mSelectReg.Apply(mModule.ActiveDriver, mRegDirty || forceApply);
			mRegDirty = false;
		}

		/// <inheritdoc/>
		public double[] Measure(string nodeName, int numSamples, int numAverages, int delay, int numReadings)
		{
			TSlug slug;
			TCarrier carrier;
			if (Enum.TryParse(nodeName, out slug))
				return Readings(slug, numAverages, delay, numReadings);
			if (Enum.TryParse(nodeName, out carrier))
				return Readings(carrier, numAverages, delay, numReadings);
			throw new ArgumentException(string.Format("Unknown ABus node '{0}'.", nodeName));
		}

		/// <inheritdoc/>
		public double[] ReadABusNode(Enum node, int numSamples, int numAverages, int numReadings, out double mean, out double stdDev, out string units)
		{
			double[] readings = Readings(node, numAverages, 0, numReadings);
			mean = 0;
			foreach (double r in readings)
				mean += r / readings.Length;
			double var = 0;
			foreach (double r in readings)
				var += (r - mean) * (r - mean) / readings.Length;
			stdDev = Math.Sqrt(var);
			units = Info(node).Units;
			return readings;
		}
		#endregion

		/// <summary>Reads slug node <paramref name="node"/> once, averaged over <paramref name="averages"/> conversions.</summary>
		public double ReadABusNode(TSlug node, int averages)
		{
			return Readings(node, averages, 0, 1)[0];
		}

		/// <summary>Creates the reading information of every node of <paramref name="nodeEnum"/>, indexed by node value.</summary>
		protected void CreateAndInitializeNodeInfoArray(Type nodeEnum, out ABusNodeInfo[] nodeInfo)
		{
			int size = 0;
			foreach (object v in Enum.GetValues(nodeEnum))
				size = Math.Max(size, System.Convert.ToInt32(v) + 1);
			nodeInfo = new ABusNodeInfo[size];
			foreach (object v in Enum.GetValues(nodeEnum))
				nodeInfo[System.Convert.ToInt32(v)] = new ABusNodeInfo { Name = v.ToString() };
		}

		private ABusNodeInfo Info(Enum node)
		{
			ABusNodeInfo[] table = node is TSlug ? mNodeInfoArraySlug : mNodeInfoArrayCarrier;
			int index = System.Convert.ToInt32(node);
			return table != null && index >= 0 && index < table.Length && table[index] != null ? table[index] : new ABusNodeInfo();
		}

		private double[] Readings(Enum node, int numAverages, int delay, int numReadings)
		{
			ABusNodeInfo info = Info(node);
			bool slug = node is TSlug;
			CommonReg reg = mModule.CommonReg;
			var readings = new double[Math.Max(1, numReadings)];
			lock (mModule.HardwareResources)
			{
				if (slug && mSelectBF != null)
					mSelectBF.Write(mModule.ActiveDriver, System.Convert.ToInt32(node));
				reg.GetRegCommon(eCommonReg.ABusSelect).Write(mModule.ActiveDriver, System.Convert.ToInt32(slug ? (Enum)mRfABusNode : node));
				if (mSettlingTime > 0)
					Thread.Sleep(mSettlingTime);
				for (int i = 0; i < readings.Length; i++)
				{
					if (i > 0 && delay > 0)
						Thread.Sleep(delay);
					double sum = 0;
					int averages = Math.Max(1, numAverages);
					for (int a = 0; a < averages; a++)
						sum += SampleAdc(reg);
					double volts = sum / averages / info.Scaling;
					readings[i] = info.Convert != null ? info.Convert(volts) : volts;
				}
				if (slug && mSelectBF != null)
					mSelectBF.Write(mModule.ActiveDriver, System.Convert.ToInt32(mNodeSlug));
			}
			return readings;
		}

		/// <summary>One conversion: starts it, waits for its ABusComplete event and reads the result word.</summary>
		private double SampleAdc(CommonReg reg)
		{
			Reg32 command = reg.GetRegCommon(eCommonReg.Command);
			IBitField start = command.Fields.First(f => f.Name == "ABusStart");
			IBitField complete = reg.GetRegCommon(eCommonReg.Event).Fields.First(f => f.Name == "ABusComplete");
			AbstractCoreEvents events = (AbstractCoreEvents)mModule.CoreEvents;
			ICoreWaitObject done = events.RegisterWaitForEvent(complete.Mask);
			try
			{
				done.Reset();
				// the command bits are strobes: only the start bit is written
				mModule.ActiveDriver.RegWrite(command.Offset, start.Mask);
				if (!events.WaitForEvent(done, 1000))
					throw new TimeoutException(string.Format("{0}: the ABus conversion did not complete", mModule.ModuleName));
			}
			finally
			{
				events.RemoveSignal(done);
			}
			return BitConverter.Int32BitsToSingle((int)reg.GetRegCommon(eCommonReg.ABusData).ReadValue(mModule.ActiveDriver));
		}
	}
}
