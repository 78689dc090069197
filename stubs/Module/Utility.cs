// Stands in for the module framework's utilities (Agilent.ModularInstruments.Core.Utility): limits, timer, units, self-test log, exceptions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Agilent.ModularInstruments.Core.Utility
{
	#region Exceptions
	/// <summary>An error inside the driver's own logic.</summary>
	public class InternalApplicationException : Exception
	{
		public InternalApplicationException(string message) : base(message) { }
		public InternalApplicationException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>The hardware could not be brought to the state asked for.</summary>
	public class HardwareInitializationException : Exception
	{
		public HardwareInitializationException(string message) : base(message) { }
		public HardwareInitializationException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>A parameter outside its allowed range or set.</summary>
	public class InvalidParameterException : ArgumentException
	{
		public InvalidParameterException() : base("Invalid parameter.") { }
		public InvalidParameterException(string message) : base(message) { }
	}

	/// <summary>The settings failed their consistency check.</summary>
	public class ValidateFailedException : Exception
	{
		public ValidateFailedException(string message) : base(message) { }
	}

	/// <summary>A clock the hardware needs is missing.</summary>
	public class MissingClockException : Exception
	{
		public MissingClockException(string message) : base(message) { }
	}

	/// <summary>An error of the recording buffer.</summary>
	public class RecordingBufferException : Exception
	{
		public RecordingBufferException(string message) : base(message) { }
	}

	/// <summary>The hardware did not answer in time.</summary>
	public class HardwareTimeoutException : TimeoutException
	{
		public HardwareTimeoutException(string message) : base(message) { }
	}

	/// <summary>An operation was aborted.</summary>
	public class AbortException : Exception
	{
		public AbortException(string message) : base(message) { }
	}

	/// <summary>COM error codes used with COMException.</summary>
	public static class COMError
	{
		/// <summary>One or more arguments are invalid.</summary>
		public const int E_INVALIDARG = unchecked((int)0x80070057);
	}
	#endregion

	#region PropertyLimits
	/// <summary>The allowed range of a property value.</summary>
	public class PropertyLimits<T>
	{
		/// <summary>Creates the range [minimum, maximum].</summary>
		public PropertyLimits(T minimum, T maximum) : this(minimum, maximum, default(Units)) { }

		/// <summary>Creates the range [minimum, maximum] in the given units.</summary>
		public PropertyLimits(T minimum, T maximum, Units units)
		{
			Minimum = minimum;
			Maximum = maximum;
			Units = units;
		}

		/// <summary>The smallest allowed value.</summary>
		public T Minimum { get; set; }
		/// <summary>The largest allowed value.</summary>
		public T Maximum { get; set; }
		/// <summary>The units of the range.</summary>
		public Units Units { get; private set; }

		/// <summary>True when value lies inside the range.</summary>
		public bool IsValid(T value)
		{
			return Comparer<T>.Default.Compare(value, Minimum) >= 0 && Comparer<T>.Default.Compare(value, Maximum) <= 0;
		}

		/// <summary>The value limited to the range.</summary>
		public T Clip(T value)
		{
			if (Comparer<T>.Default.Compare(value, Minimum) < 0) return Minimum;
			if (Comparer<T>.Default.Compare(value, Maximum) > 0) return Maximum;
			return value;
		}

		/// <summary>Throws InvalidParameterException (logged too when a log is given) if value lies outside the range.</summary>
		public void CheckValidity(T value, string propertyName, IErrorLog errorLog)
		{
			if (IsValid(value))
				return;
			var ex = new InvalidParameterException(string.Format("{0} value {1} is outside the range [{2}, {3}]",
				propertyName ?? "Parameter", value, Minimum, Maximum));
			if (errorLog != null)
				errorLog.AddError(ex.Message);
			throw ex;
		}
	}
	#endregion

	#region Timing
	/// <summary>High resolution timing: busy waits and a per-thread stopwatch.</summary>
	public static class HiPerfTimer
	{
		[ThreadStatic] private static long mMark;

		/// <summary>The current time stamp in Stopwatch ticks.</summary>
		public static long TimeStamp { get { return Stopwatch.GetTimestamp(); } }

		/// <summary>Waits the given number of seconds (sleeping for the coarse part).</summary>
		public static void BusyWait(double seconds)
		{
			long end = TimeStamp + (long)(seconds * Stopwatch.Frequency);
			if (seconds > 0.02)
				Thread.Sleep((int)((seconds - 0.01) * 1000));
			while (TimeStamp < end)
				Thread.SpinWait(50);
		}

		/// <summary>Marks the start time for ElapsedTime() on this thread.</summary>
		public static void MarkTime() { mMark = TimeStamp; }

		/// <summary>Seconds since the last MarkTime() on this thread.</summary>
		public static double ElapsedTime() { return ElapsedTime(mMark); }

		/// <summary>Seconds since the given time stamp.</summary>
		public static double ElapsedTime(long timeStamp) { return (TimeStamp - timeStamp) / (double)Stopwatch.Frequency; }

		/// <summary>Milliseconds since the last MarkTime() on this thread.</summary>
		public static double ElapsedTime_mS() { return ElapsedTime() * 1000.0; }

		/// <summary>Milliseconds between two time stamps.</summary>
		public static double ElapsedTime_mS(long startTimeStamp, long stopTimeStamp) { return (stopTimeStamp - startTimeStamp) * 1000.0 / Stopwatch.Frequency; }
	}
	#endregion

	#region Units
	/// <summary>Units of measure.</summary>
	public enum Units
	{
		None, Volts, DBm, DBmV, DBV,
		VOLTS_RMS = Volts, DBM = DBm
	}

	/// <summary>Unit conversions (power into 50 ohm).</summary>
	public static class UnitUtil
	{
		private const double Impedance = 50.0;

		/// <summary>Converts value from one unit to another.</summary>
		public static double Convert(double value, Units from, Units to)
		{
			if (from == to) return value;
			double volts;
			switch (from)
			{
				case Units.Volts: volts = value; break;
				case Units.DBm: volts = Math.Sqrt(Math.Pow(10.0, value / 10.0) * 1e-3 * Impedance); break;
				case Units.DBmV: volts = Math.Pow(10.0, value / 20.0) * 1e-3; break;
				case Units.DBV: volts = Math.Pow(10.0, value / 20.0); break;
				default: throw new InvalidParameterException(string.Format("Cannot convert from {0}", from));
			}
			switch (to)
			{
				case Units.Volts: return volts;
				case Units.DBm: return 10.0 * Math.Log10(volts * volts / Impedance / 1e-3);
				case Units.DBmV: return 20.0 * Math.Log10(volts / 1e-3);
				case Units.DBV: return 20.0 * Math.Log10(volts);
				default: throw new InvalidParameterException(string.Format("Cannot convert to {0}", to));
			}
		}
	}
	#endregion

	#region Support
	/// <summary>Operating system constants.</summary>
	public class OS
	{
		/// <summary>Boolean register values.</summary>
		public enum BOOLEAN { FALSE = 0, TRUE = 1 }
	}

	/// <summary>Small helpers: parsing, version compare, directories.</summary>
	public static class Support
	{
		/// <summary>Parses "true/false", "1/0", "yes/no", "on/off".</summary>
		public static bool ParseBoolean(string text)
		{
			switch ((text ?? "").Trim().ToLowerInvariant())
			{
				case "true": case "1": case "yes": case "on": return true;
				case "false": case "0": case "no": case "off": case "": return false;
				default: throw new FormatException(string.Format("'{0}' is not a boolean value", text));
			}
		}

		/// <summary>Compares dotted versions; negative, zero or positive as a is older, equal or newer than b.</summary>
		public static int CompareFpgaVersion(string a, string b)
		{
			string[] pa = (a ?? "").Split('.'), pb = (b ?? "").Split('.');
			for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
			{
				long va = 0, vb = 0;
				if (i < pa.Length) long.TryParse(pa[i], out va);
				if (i < pb.Length) long.TryParse(pb[i], out vb);
				if (va != vb) return va < vb ? -1 : 1;
			}
			return 0;
		}

		/// <summary>Returns rootFolder/subDirectory/fileName, creating the directory when create is set.</summary>
		public static string CreateDirectory(bool create, string subDirectory, string fileName, string rootFolder)
		{
			string dir = Path.Combine(rootFolder ?? Path.GetTempPath(), subDirectory ?? "");
			if (create)
				Directory.CreateDirectory(dir);
			return Path.Combine(dir, fileName ?? "");
		}
	}

	/// <summary>A worker thread that can be asked to exit.</summary>
	public class ThreadWrapper
	{
		private readonly Thread mThread;
		private readonly ManualResetEvent mExit = new ManualResetEvent(false);

		/// <summary>Creates the (background) thread.</summary>
		public ThreadWrapper(ParameterizedThreadStart start)
		{
			mThread = new Thread(start) { IsBackground = true };
		}

		/// <summary>Starts the thread with the argument.</summary>
		public void Start(object argument) { mThread.Start(argument); }

		/// <summary>Waits up to timeout ms; true when an exit was asked for.</summary>
		public bool IsExiting(int timeout) { return mExit.WaitOne(timeout); }

		/// <summary>Asks the thread to exit and waits up to timeout ms for it.</summary>
		public void Exit(int timeout)
		{
			mExit.Set();
			if (mThread.IsAlive && mThread != Thread.CurrentThread)
				mThread.Join(timeout);
		}
	}
	#endregion

	#region Logs
	/// <summary>The module's error/warning log.</summary>
	public interface IErrorLog
	{
		void AddError(string message);
		void AddError(Exception error);
		void AddWarning(string message);
		void AddInformation(string message);
		/// <summary>Logs the error and throws it as an exception.</summary>
		void ThrowException(string message);
		/// <summary>Logs the error and throws it again.</summary>
		void ThrowException(Exception error);
	}

	/// <summary>The error log kept in memory and echoed to the trace.</summary>
	public class ErrorLog : IErrorLog
	{
		private readonly List<string> mEntries = new List<string>();

		private void Add(string kind, string message)
		{
			lock (mEntries) mEntries.Add(kind + ": " + message);
			Trace.WriteLine(kind + ": " + message);
		}

		public void AddError(string message) { Add("Error", message); }
		public void AddError(Exception error) { Add("Error", error.ToString()); }
		public void AddWarning(string message) { Add("Warning", message); }
		public void AddInformation(string message) { Add("Information", message); }
		public void ThrowException(string message)
		{
			AddError(message);
			throw new InternalApplicationException(message);
		}
		public void ThrowException(Exception error)
		{
			AddError(error);
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}
	}

	/// <summary>One self-test measurement with its limits.</summary>
	public class SelfTestMeasurement
	{
		public SelfTestMeasurement(bool passed, string model, string serialNumber, string name,
			double lowerLimit, double upperLimit, double value, double temperature)
		{
			Passed = passed; Model = model; SerialNumber = serialNumber; Name = name;
			LowerLimit = lowerLimit; UpperLimit = upperLimit; Value = value; Temperature = temperature;
		}

		public bool Passed { get; private set; }
		public string Model { get; private set; }
		public string SerialNumber { get; private set; }
		public string Name { get; private set; }
		public double LowerLimit { get; private set; }
		public double UpperLimit { get; private set; }
		public double Value { get; private set; }
		public double Temperature { get; private set; }

		public override string ToString()
		{
			return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", Passed ? "Pass" : "Fail", Model, SerialNumber, Name,
				LowerLimit, UpperLimit, Value, Temperature);
		}
	}

	/// <summary>Collects the self-test results of a module.</summary>
	public class SelfTestManager
	{
		private readonly StringBuilder mLog = new StringBuilder();

		/// <summary>The folder for self-test files.</summary>
		public string RootFolder { get; set; }

		/// <summary>Starts a new log.</summary>
		public void Clear() { lock (mLog) mLog.Clear(); }

		/// <summary>Adds a line to the log.</summary>
		public void Add(string line) { lock (mLog) mLog.AppendLine(line); }

		/// <summary>Adds a measurement to the log.</summary>
		public void Add(SelfTestMeasurement measurement) { Add(measurement.ToString()); }

		/// <summary>The log text.</summary>
		public string GetLog() { lock (mLog) return mLog.ToString(); }
	}
	#endregion
}

namespace Agilent.ModularInstruments.Core.Utility.Log
{
	/// <summary>Logging levels.</summary>
	public enum LogLevel { MINIMUM_LOG_LEVEL = 0, ERROR_MESSAGE = 1, WARNING_MESSAGE = 2, INFORMATIONAL_MESSAGE = 3 }

	/// <summary>A logger with a level.</summary>
	public class Logger
	{
		/// <summary>Messages above this level are dropped.</summary>
		public LogLevel LoggingLevel { get; set; }
	}

	/// <summary>The process-wide loggers.</summary>
	public static class LogManager
	{
		private static readonly Logger mRoot = new Logger { LoggingLevel = LogLevel.MINIMUM_LOG_LEVEL };

		/// <summary>The root logger.</summary>
		public static Logger RootLogger { get { return mRoot; } }
	}
}
