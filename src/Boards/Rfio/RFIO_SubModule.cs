namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
	using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
	using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
	using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
	using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
	using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
	using System;
	using System.Collections.Generic;
	using Agilent.ModularInstruments.Core.Board;
	using Agilent.ModularInstruments.Core.Flash;
	using Agilent.ModularInstruments.Core.Module;
	using Agilent.ModularInstruments.Core.Register;
	using Agilent.ModularInstruments.Core.Settings;
	using Agilent.ModularInstruments.Core.Utility;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
	/// <summary>
	/// Common elements of Source and Receiver on RF I/O Board
	/// </summary>
	/// <since>A.03.00</since>
	public class RFIO_SubModule : CommonSubModule
	{
		#region Nested Classes

		/// <summary>
		/// To indicate which property has been changed.
		/// If the property is changed, but the object doesn't receive the Exception (due to application error or exception handling), 
		/// the subsequent call to <code>Apply()</code> will not write to the register.
		/// This bit is used to indicate the property change status.
		/// </summary>
		/// <remarks>
		/// To resolve the problem where the use forget to call <code>Apply()</code> or caused by exception handling,
		/// the object internally registers the property has changed. When <code>Apply()</code> is called, the internal buffer will be checked again to compare what has been pending to write.
		/// If the internal property change bit is cleared by <code>Apply()</code>, the object methods may be used to indicated the property is changed.
		/// This may be useful to insert a wait state(when time critical programming is to be used).
		/// </remarks>
		[Flags]
		internal enum PropertyChanged : uint
		{
			None = 0x00000000,
			All = 0xffffffff,
			PortOut = 0x00000001,
			SrcAtt = 0x00000002,
			/// <summary>
			/// Includes the PortOut bit, so a mixer-channel change also recomputes the port and
			/// path switches.
			/// </summary>
			SrcMixerChannel = 0x00000004 | PortOut,
			PortIn = 0x00000100,
			RcvPreampEnabled = 0x00000400,
			RcvAtt = 0x00000800,
			RcvFrequency = 0x00001000,
			LoopBackEnabled = 0x00010000,
			LoopBackLimitEnabled = 0x00020000,
            HDLoopBackEnable = 0x00040000,

			#region convenience combinations

			PortAny = PortIn | PortOut,
			SrcMask = PortOut | SrcAtt | SrcMixerChannel,
			/// <summary>
			/// Clearing these masks after an update leaves other pending bits untouched.
			/// </summary>
			RcvMask = PortIn | RcvAtt | RcvPreampEnabled | RcvFrequency | LoopBackEnabled | LoopBackLimitEnabled,

			#endregion
		}

		#endregion

		#region Constants

		private const int MaxAttNum = 31;

		#endregion

		#region Member Variables

		/// <summary>
		/// Special assumption by plug-in hardware:
		/// High-Power Path: &gt; -10 dBm
		/// Low-Power Path : &lt;= -10 dBm
		/// </summary>
		/// <remarks>Read/write via <see cref="PortOut">PortOut</see> property</remarks>
		private RFIOPort mPortOut;

		/// <summary>
		/// indicates whether the OUT port is enabled or not
		/// </summary>
		/// <remarks>Read/write via <see cref="PortOutEnabled">PortOutEnabled</see> property</remarks>
		private bool mPortOutEnabled;

		/// <summary>
		/// Source-path: high or low power path selection
		/// </summary>
		/// <remarks>Read/write via <see cref="SrcHiPwrPath">SrcHiPwrPath</see> property</remarks>
		private RFIOSrcPath mSrcHiPwrPath;

		/// <summary>
		/// Source-path: enable mixer channel if <b>true</b>
		/// </summary>
		/// <remarks>Read/write via <see cref="SrcMixerChannel">SrcMixerChannel</see> property</remarks>
		private bool mSrcMixerChannel;

		/// <summary>
		/// Source-path LO and PLL Power setting
		/// </summary>
		/// <remarks>Read/write via <see cref="SrcLOAndPLLPower">SrcLOAndPLLPower</see> property</remarks>
		private bool mSrcLOAndPLLPower;

		/// <summary>
		/// Source-path: attenuator 1 (0..30db)
		/// </summary>
		/// <remarks>Read/write via <see cref="Att5">Att5</see> property</remarks>
		private int mSrcAtt5;
		/// <summary>
		/// Source-path: attenuator 2 (0..30db)
		/// </summary>
		/// <remarks>Read/write via <see cref="Att6">Att6</see> property</remarks>
		private int mSrcAtt6;

		/// <summary>
		/// The IN port.
		/// Special assumption by plug-in hardware:
		/// </summary>
		/// <remarks>Read/write via <see cref="PortIn">PortIn</see> property</remarks>
		private RFIOPort mPortIn;
		/// <summary>
		/// indicate whether the IN port is enabled or not
		/// </summary>
		/// <remarks>Read/write via <see cref="PortInEnabled">PortInEnabled</see> property</remarks>
		private bool mPortInEnabled;

		/// <summary>
		/// Receive-path: preamp
		/// </summary>
		/// <remarks>Read/write via <see cref="RcvPreampEnabled">RcvPreampEnabled</see> property</remarks>
		private bool mRcvPreampEnabled;
		/// <summary>
		/// Receive-path: attenuator (0..31dB)
		/// </summary>
		/// <remarks>Read/write via <see cref="Att7">Att7</see> property</remarks>
		private int mRcvAtt7;

        double m_RcvFeGainState = 0.0;  // phase input path FE gain state for switched gate amp
		/// <summary>
		/// Receiver: frequency range index
		/// </summary>
		int m_RcvFrequencyBandIndex;

		/// <summary>
		/// Loop-back path: Enable internal loop back path instead of through RF ports
		/// </summary>
		/// <remarks>Read/write via <see cref="LoopBack">LoopBack</see> property</remarks>
		private bool mLoopBackEnabled;
		/// <summary>
		/// Loop-back path: Enable internal loop back path instead of through RF ports
		/// </summary>
		/// <remarks>Read/write via <see cref="LoopBackLimiting">LoopBackLimiting</see> property</remarks>
		private bool mLoopBackLimitEnabled;

		/// <summary>
		/// Loop-back Half duplex port1 path
		/// </summary>
		/// <remarks>Read/write via <see cref="HD1LoopBackEnable">HD1LoopBackEnable</see> property</remarks>
		private bool mHD1LoopBackEnable;
		/// <summary>
		/// Loop-back Half duplex port2 path
		/// </summary>
		/// <remarks>Read/write via <see cref="HD2LoopBackEnable">HD2LoopBackEnable</see> property</remarks>
		private bool mHD2LoopBackEnable;

		/// <summary>
		/// Limits Source atts
		/// </summary>
		private PropertyLimits<int> mLimitSrcAtt;
		/// <summary>
		/// Limits Receiver atts
		/// </summary>
		private PropertyLimits<int> mLimitRcvAtt;
		/// <summary>
		/// Limits: source-path
		/// </summary>
		private PropertyLimits<RFIOSrcPath> mLimitSrcPath;

		/// <summary>
		/// Board object
		/// </summary>
		private WbuBoardPlugIn mRfioBoard;


		/// <summary>
		/// Whether the board has 4 full duplex ports or not
		/// </summary>
		bool mHas4FullDuplexPorts = false;
		/// <summary>
		/// CompactHeader checked or not (to verify with ComactHeader that board has Full Duplex ports or not)
		/// </summary>
		/// <remarks>Has4FullDuplexPorts needs to be updated every time property PortOut or PortIn is called, but this will recreate Flash File System and
		///   needs to find BoardHeader (sometimes need to find more than once, which seems waste of time), so we should find BoardHeader only once.</remarks>
		bool mBoardHeaderChecked = false;

		/// <summary>
		/// Reference to the receiver module
		/// </summary>
		private CommonModule mReceiverModule;

		/// <summary>
		/// Reference to the source module
		/// </summary>
		private CommonModule mSourceModule;

		/// <summary>
		/// Indicates whether the finish is done or not
		/// </summary>
		private bool mFinishDone = false;
		/// <summary>
		/// Did InitializeHardware before?
		/// </summary>
		private int mInitCount = 0;
        int mOldControlRegRcv;
        int mBlankMask;
		#endregion

		/// <summary>
		/// Determines whether hardware has 4 full duplex ports or not.
		/// </summary>
		/// <remarks>Maybe should compare the last 2 digits of PartNumber (Mxxx44095xx-01 has 4 full duplex ports, otherwise 2 duplex and 2 halfduplex ports)</remarks>
		public bool Has4FullDuplexPorts
		{
			get
			{
				try
				{
					// Checked once, after the board header is read. An exception returns false
					// without caching, so the check runs again on the next call.
					if (!mBoardHeaderChecked && this.mRfioBoard.BoardInfo != null)
					{
						mHas4FullDuplexPorts = HWRFIO.Has4FullDuplexPorts;
						mBoardHeaderChecked = true;
					}
				}
				catch
				{
					// hardware is not ready. Return the default value.
					return false;
				}

				return this.mHas4FullDuplexPorts;
			}
		}

		#region Port Property

        internal bool m_bRegSettingsDirty_PlugInHw_Src;
        internal bool m_bRegSettingsDirty_PlugInHw_Rcv;

		/// <summary>
		/// Gets or sets the transmit port of RFIO
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PortOut">PortOut</see> when making any changes</remarks>
		[StateBackup]
		public RFIOPort PortOut
		{
			get
			{
				return mPortOut;
			}
			set
			{
				lock (mLockObject)
				{
					// CheckPort maps ports this board lacks onto ports it has before the value is
					// stored.
					RFIOPort port = CheckPort(value);

					// Marks both directions, because each side falls back to a default port chosen
					// from the other side's port.
					this.SetIfPropertyChanged(ref mPortOut, port, PropertyChanged.PortAny);
				}
			}
		}

		/// <summary>
		/// The effecitve out port used by RFIO
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.RFIOPath">RFIOPath</see> when making any changes</remarks>
		public RFIOPath PathOut
		{
			get
			{
				if (mLoopBackEnabled)
				{
					return RFIOPath.PathLoopback;
				}
				// This cast relies on RFIOPath sharing numeric values with RFIOPort.
				return (RFIOPath)mPortOut;
			}
		}

		internal RFIOPort CurrentPortOut
		{
			get
			{
				if (this.CurrentPortOutEnabled)
				{
					return this.mPortOut;
				}
				else
				{
					// With the output inactive, the source switches are parked on a default port
					// that avoids the active receive port.
					return this.DefaultPort(this.CurrentPortInEnabled, this.mPortIn);
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating whether the RFIO port is enabled or not
		/// </summary>
		/// <remarks>Link to Software-reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PortOutEnabled">PortOutEnabled</see> when making any changes</remarks>
		[StateBackup]
		public bool PortOutEnabled
		{
			get
			{
				return this.mPortOutEnabled;
			}
			set
			{
				lock (mLockObject)
				{
					this.SetIfPropertyChanged(ref mPortOutEnabled, value, PropertyChanged.PortAny);
				}
			}
		}

		internal bool CurrentPortOutEnabled
		{
			get
			{
				// The output counts as active only when it is enabled, not in loopback and a port
				// is selected.
				return mPortOutEnabled && !mLoopBackEnabled && (mPortOut != RFIOPort.PortNone);
			}
		}

		/// <summary>
		/// Gets or set the source path selection (High or Low power)
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.SrcHiPwrPath">SrcHiPwrPath</see> when making any changes</remarks>
		[StateBackup]
		public RFIOSrcPath SrcHiPwrPath
		{
			get
			{
				return mSrcHiPwrPath;
			}
			set
			{
				lock (mLockObject)
				{
					RFIOSrcPath path;
					if (HWRFIO != null)
					{
						// Clipping applies only once the hardware mapping exists; before that, the
						// value is stored as given.
						path = HWRFIO.LimitSrcPath.Clip(value);
					}
					else
					{
						path = value;
					}
					// Uses the PortOut bit because the path switches are computed together with
					// the port switches.
					SetIfPropertyChanged(ref mSrcHiPwrPath, path, PropertyChanged.PortOut);
				}
			}
		}

		/// <summary>
		/// Gets or set the source mixer channel setup
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.SrcMixerChannel">SrcMixerChannel</see> when making any changes</remarks>
		[StateBackup]
		public bool SrcMixerChannel
		{
			get
			{
				return mSrcMixerChannel;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref mSrcMixerChannel, value, PropertyChanged.SrcMixerChannel);
				}
			}
		}

		/// <summary>
		/// Gets or set the source LO and PLL power setup
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.SrcLOAndPLLPower">SrcLOAndPLLPower</see> when making any changes</remarks>
		[StateBackup]
		public bool SrcLOAndPLLPower
		{
			get
			{
				return mSrcLOAndPLLPower;
			}
			set
			{
				lock (mLockObject)
				{
					// Shares the mixer-channel bit, so this change also marks PortOut pending.
					SetIfPropertyChanged(ref mSrcLOAndPLLPower, value, PropertyChanged.SrcMixerChannel);
				}
			}
		}

		/// <summary>
		/// Gets or sets the source attenuator1 property
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.Att5">Att5</see> when making any changes</remarks>
		public int Att5
		{
			get
			{
				return mSrcAtt5;
			}
			set
			{
				lock (mLockObject)
				{
					// Clipped to 0..31 to fit the 5-bit field; for example, 40 becomes 31 and -3
					// becomes 0.
					int val = mLimitSrcAtt.Clip(value);
					SetIfPropertyChanged(ref mSrcAtt5, val, PropertyChanged.SrcAtt);
				}
			}
		}

		/// <summary>
		/// Gets or sets the source attenuator2 property
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.Att6">Att6</see> when making any changes</remarks>
		public int Att6
		{
			get
			{
				return mSrcAtt6;
			}
			set
			{
				lock (mLockObject)
				{
					int val = mLimitSrcAtt.Clip(value);
					SetIfPropertyChanged(ref mSrcAtt6, val, PropertyChanged.SrcAtt);
				}
			}
		}

		/// <summary>
		/// Gets or sets the receive port of RFIO
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PortIn">PortIn</see> when making any changes</remarks>
		[StateBackup]
		public RFIOPort PortIn
		{
			get
			{
				return mPortIn;
			}
			set
			{
				lock (mLockObject)
				{
					RFIOPort port = CheckPort(value);

					this.SetIfPropertyChanged(ref mPortIn, port, PropertyChanged.PortAny);
				}
			}
		}

		/// <summary>
		/// The effecitve in port used by RFIO
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.RFIOPath">RFIOPath</see> when making any changes</remarks>
		public RFIOPath PathIn
		{
			get
			{
				if (mLoopBackEnabled)
				{
					return RFIOPath.PathLoopback;
				}
				return (RFIOPath)mPortIn;
			}
		}

		internal RFIOPort CurrentPortIn
		{
			get
			{
				if (this.CurrentPortInEnabled)
				{
					return this.mPortIn;
				}
				else
				{
					// Passes true so the receiver fallback always avoids the output port, whether
					// or not the output is enabled.
					return this.DefaultPort(true, this.mPortOut);
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating whether the RFIO port is enabled or not
		/// </summary>
		/// <remarks>Link to Software-reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PortInEnabled">PortInEnabled</see> when making any changes</remarks>
		[StateBackup]
		public bool PortInEnabled
		{
			get
			{
				return this.mPortInEnabled;
			}
			set
			{
				lock (mLockObject)
				{
					this.SetIfPropertyChanged(ref mPortInEnabled, value, PropertyChanged.PortAny);
				}
			}
		}

		internal bool CurrentPortInEnabled
		{
			get
			{
				if (!mPortInEnabled || mLoopBackEnabled || mPortIn == RFIOPort.PortNone)
				{
					return false;
				}

				// A receive port that differs from the active output port, or any port while the
				// output is inactive, receives.
				if (mPortIn != mPortOut || !CurrentPortOutEnabled)
				{
					return true;
				}

				//mPortIn == mPortOut && CurrentPortOutEnabled

				if (IsHalfDuplex(this.mPortIn))
				{
					//PortIn is controlled by HD port loop back flag
					if (CurrentHalfPortLookBackEnable(this.mPortIn))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
		}

		#endregion

		#region Preamp Property

		/// <summary>
		/// Gets or sets the preamp mode for received signal path
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.RcvPreampEnabled">RcvPreampEnabled</see> when making any changes</remarks>
		public bool RcvPreampEnabled
		{
			get
			{
				return mRcvPreampEnabled;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref mRcvPreampEnabled, value, PropertyChanged.RcvPreampEnabled);
				}
			}
		}

		/// <summary>
		/// Gets or sets the preamp mode for received signal path
		/// </summary>
		/// <remarks>
		/// Tricky: the hardware preamp control is named Amp11 because destiny's
		/// preamp signal is connected to the 11-amp-amp in the hardware.
		/// </remarks>
		public bool Amp11
		{
			get
			{
				return RcvPreampEnabled;
			}
			set
			{
				RcvPreampEnabled = value;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the receive attenuator property
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.Att7">Att7</see> when making any changes</remarks>
		public int Att7
		{
			get
			{
				return mRcvAtt7;
			}
			set
			{
				lock (mLockObject)
				{
					int val = mLimitRcvAtt.Clip(value);
					SetIfPropertyChanged(ref mRcvAtt7, val, PropertyChanged.RcvAtt);
				}
			}
		}

		/// <summary>
		/// Gets or sets frequency range index property
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.RcvFrequencyBandIndex">RcvFrequencyBandIndex</see> when making any changes</remarks>
		public int RcvFrequencyBandIndex
		{
			get
			{
				return m_RcvFrequencyBandIndex;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref m_RcvFrequencyBandIndex, value, PropertyChanged.RcvFrequency);
				}
			}
		}

		#region LoopBack Property & Temperature Property

		/// <summary>
		/// Gets or sets the flag, setting whether internal loop back is used in receive and transmit path 
		/// (false) Use external loop back in RF IO
		/// (true)  Use internal loop back in RF IO
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.LoopBack">LoopBack</see> when making any changes</remarks>
		[StateBackup]
		public bool LoopBack
		{
			get
			{
				return mLoopBackEnabled;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref mLoopBackEnabled, value, PropertyChanged.LoopBackEnabled);
					// A loopback change alters both effective ports, so both port sides are marked
					// for recomputation.
					if (PropertyChangePending(PropertyChanged.LoopBackEnabled))
					{
						//make sure the flag is copied to relative Ports
						SetPropertyChangePending(PropertyChanged.PortAny);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag setting whether internal loop back signal levels are limiting or not 
		/// (true) internal loop back signal levels are simulating device port signal power constraints
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.LoopBackLimiting">LoopBackLimiting</see> when making any changes</remarks>
		[StateBackup]
		public bool LoopBackLimiting
		{
			get
			{
				return mLoopBackLimitEnabled;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref mLoopBackLimitEnabled, value, PropertyChanged.LoopBackLimitEnabled);
				}
			}
		}

		/// <summary>
		/// Reads the averaged temperature of the RFIO board
		/// </summary>
		/// <param name="averages">Valid ranges <= 256.</param>
		/// <returns>the temperature of the RFIO board</returns>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.TemperatureQ">TemperatureQ</see> when making any changes</remarks>
		public double TemperatureQ(ushort averages = 1)
		{
            // Any nonzero debug value replaces the hardware reading.
            if (this.DebugRfioTemp != 0) return this.Temperature;
			double result;
			try 
			{
				// The ABus reading needs a source module; any failure, including its absence,
				// falls to the catch.
				result = ((SourceABus)mSourceModule.ABus).ReadABusNode(SourceSlugABusNode.TEMP_RFIO, averages);
			}
			catch
			{
				// On failure the last value is returned unchanged.
				return this.Temperature; //ABus not accesable
			}
			this.Temperature = Math.Round(result, 3);
			return this.Temperature;
		}

		/// <summary>
		/// Gets the last sampled temperature of the RFIO board.
		/// </summary>
		/// <returns>Gets the last sampled temperature of the RFIO board.</returns>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.Temperature">Temperature</see> when making any changes</remarks>
		public double Temperature { get; private set; }

        double m_DebugRfioTemp;
        public double DebugRfioTemp
        {
            get { return m_DebugRfioTemp; }
            set
            {
                m_DebugRfioTemp = value;
                // Stored with an offset of 100, so 135 reads as 35.0 degrees; 0 turns the override
                // off.
                this.Temperature = this.m_DebugRfioTemp - 100.0;
            }
        }

		#endregion

		#region LoopBack Half-Duplex Property

		/// <summary>
		/// Loop-back Half duplex port1 path
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.HD1LoopBackEnable">HD1LoopBackEnable</see> when making any changes</remarks>
		public bool HD1LoopBackEnable
		{
			get
			{
				return mHD1LoopBackEnable;
			}
			set
			{
				lock (mLockObject)
				{
					// Both half-duplex loopback flags share one pending bit.
					SetIfPropertyChanged(ref mHD1LoopBackEnable, value, PropertyChanged.HDLoopBackEnable);
				}
			}
		}

		/// <summary>
		/// Loop-back Half duplex port2 path
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.HD2LoopBackEnable">HD2LoopBackEnable</see> when making any changes</remarks>
		public bool HD2LoopBackEnable
		{
			get
			{
				return mHD2LoopBackEnable;
			}
			set
			{
				lock (mLockObject)
				{
					SetIfPropertyChanged(ref mHD2LoopBackEnable, value, PropertyChanged.HDLoopBackEnable);
				}
			}
		}

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the RFIO_SubModule class
		/// </summary>
		/// <param name="boardName">Board identifier/name</param>
		/// <param name="boardType">Board version expected 0 1.0 1 1.1 ...</param>
		/// <param name="parentModule">The receiver module, source module</param>
		/// <param name="lockObject">Thread lock object</param>
		/// <param name="options">The initialization arguments</param>
		/// <seealso cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.RFIO_SubModule">RFIO_SubModule</seealso>
		public RFIO_SubModule(string boardName, int boardType, CommonModule parentModule, object lockObject, Dictionary<string, string> options)
			: base(boardName, boardType, parentModule, lockObject, options)
		{
			// The limits of 0..31 match the 5-bit attenuator fields.
			mLimitSrcAtt = new PropertyLimits<int>(0, MaxAttNum);
			mLimitRcvAtt = new PropertyLimits<int>(0, MaxAttNum);
			mFinishDone = false;
			mInitCount = 0;
			// Nothing is pending after construction; ResetProperties marks everything.
			ClearPropertyChangePending(PropertyChanged.All);
			m_bRegSettingsDirty_PlugInHw_Src = false;
			m_bRegSettingsDirty_PlugInHw_Rcv = false;
		}

		#endregion

		#region Port Type

		/// <summary>
		/// Is the current port a half Duplex port
		/// </summary>
		/// <param name="port">The RFIO port</param>
		/// <returns>the port Is HalfDuplex</returns>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.IsHalfDuplex">IsHalfDuplex</see> when making any changes</remarks>
		public static bool IsHalfDuplex(RFIOPort port)
		{
			return port == RFIOPort.PortHalfDuplex1 || port == RFIOPort.PortHalfDuplex2;
		}

		/// <summary>
		/// Current HalfDuplex Port LoopBackEnable
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.CurrentHalfPortLookBackEnable">CurrentHalfPortLookBackEnable</see> when making any changes</remarks>
		public bool CurrentHalfPortLookBackEnable(RFIOPort port)
		{
			if (port == RFIOPort.PortHalfDuplex1 && this.mHD1LoopBackEnable)
			{
				return true;
			}
			else if (port == RFIOPort.PortHalfDuplex2 && this.mHD2LoopBackEnable)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// gets a list of ports supported by the current RFIO HW.
		/// Some rfio supports only 2, some support 4 ports
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.GetValidPorts">GetValidPorts</see> when making any changes</remarks>
		public RFIOPort[] GetValidPorts()
		{
			return this.HWRFIO.GetValidPorts();
		}

		#endregion

		#region Set Reference of the Complementary Physics Modules

		/// <summary>
		/// Sets the source physics module which will be tightly coupled with the current RFIO physics module
		/// </summary>
		/// <param name="sourceModule">Reference to source physics module</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.SetSourceModule">SetSourceModule</see> when making any changes</remarks>
		public void SetSourceModule(CommonModule sourceModule)
		{
			// Only the first source module is used. RegManager holds the source registers and
			// RegManager2 the receive registers.
			if (mSourceModule != null)
			{
				return;
			}

			mSourceModule = sourceModule;
			RegManager = new RFIO_SrcReg(BoardName + "-Src", mSourceModule, (CommonRegServer)mSourceModule.CommonReg, ((SourceModule)mSourceModule).SubLockObject);
		}

		/// <summary>
		/// After set source Physics module routine
		/// </summary>
		/// <param name="sourceModule">Source Physics module</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PostSetSourceModule">PostSetSourceModule</see> when making any changes</remarks>
		public void PostSetSourceModule(CommonModule sourceModule)
		{
			// Settings made before the source was attached are still pending, so the cache is
			// reloaded from hardware and then those settings are applied.
			if (PropertyChangePending(PropertyChanged.SrcMask))
			{
				SrcReg.RefreshPlugInRegs();
				Apply();
			}
		}

		/// <summary>
		/// Sets the receiver physics module which will be tightly coupled with the current RFIO physics module
		/// </summary>
		/// <param name="receiverModule">Reference to receiver physics module</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.SetReceiverModule">SetReceiverModule</see> when making any changes</remarks>
		public void SetReceiverModule(CommonModule receiverModule)
		{
			if (mReceiverModule != null)
			{
				return;
			}

			mReceiverModule = receiverModule;
			RegManager2 = new RFIO_RcvReg(BoardName + "-Rcv", mReceiverModule, (CommonRegServer)mReceiverModule.CommonReg, ((ReceiverModule)mReceiverModule).SubLockObject);
		}

		/// <summary>
		/// After set receiver Physics module routine
		/// </summary>
		/// <param name="receiverModule">Receiver Physics module</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.PostSetReceiverModule">PostSetReceiverModule</see> when making any changes</remarks>
		public void PostSetReceiverModule(CommonModule receiverModule)
		{
            // Must run before any receive apply, because the break-before-make sequence reads this
            // mask; HWRFIO must already exist here.
            mBlankMask = HWRFIO.SetRcvPortMask(RcvReg);
			if (PropertyChangePending(PropertyChanged.RcvMask))
			{
				RcvReg.RefreshPlugInRegs();
				Apply();
			}
		}

		#endregion

		#region Default Setting Routines

		/// <summary>
		/// Resets all settings of this object to their default values
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.ResetProperties">ResetProperties</see> when making any changes</remarks>
		public override void ResetProperties()
		{
			// Marked pending first, so settings whose values do not change are still written.
			SetPropertyChangePending(PropertyChanged.All);

            // The port setters pass through CheckPort, so the defaults are mapped onto this
            // board's ports.
            this.PortOut = HWRFIO.DefaultSrcPort;
			this.PortOutEnabled = true;
			this.SrcHiPwrPath = RFIOSrcPath.LowPwr;
            this.PortIn = HWRFIO.DefaultRcvPort;
			this.PortInEnabled = true;
			this.RcvPreampEnabled = false;
			this.SrcMixerChannel = false;
			this.SrcLOAndPLLPower = true;
			this.LoopBack = false;
			this.LoopBackLimiting = false;
		}

		/// <summary>
		/// Validates all settings of this object
		/// </summary>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.Validate">Validate</see> when making any changes</remarks>
		public override void Validate()
		{
		}

		#endregion

		#region Register R/W Routines

		/// <summary>
		/// Updates the chached registers
		/// </summary>
		/// <param name="ForceApply"><b>True</b> to force apply register values to hardware</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.UpdateRegValues">UpdateRegValues</see> when making any changes</remarks>
		public override void UpdateRegValues(bool ForceApply)
		{
			lock (mLockObject)
			{
				UpdateRegValuesLocked(ForceApply);
			}
		}

		internal bool EnableLateApply
		{
			get
			{
				// Requires a source module, because the cast of a null mSourceModule leaves
				// nothing to read.
				return ((SourceModule)mSourceModule).EnableLateApply;
			}
		}

		/// <summary>
		/// Updates the chached registers
		/// </summary>
		/// <param name="ForceApply"><b>True</b> to force apply register values to hardware</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.UpdateRegValuesLocked">UpdateRegValuesLocked</see> when making any changes</remarks>
		private void UpdateRegValuesLocked(bool ForceApply)
		{
			// If apply was requested, describe all properties as dirty
			if (ForceApply)
			{
				// Forcing marks every setting dirty, so UpdateRegValue recomputes every field.
				SetPropertyChangePending(PropertyChanged.All);
			}

            HWRFIO.UpdateRegValue(this, ForceApply);
            //clear flags of constant place
            if (this.SrcReg != null)
            {
                // Bits are cleared only for sides whose registers exist, so a side attached later
                // still sees its settings pending.
                ClearPropertyChangePending(PropertyChanged.SrcMask);
            }
            if (this.RcvReg != null)
            {
                ClearPropertyChangePending(PropertyChanged.RcvMask);
            }
		}

        public void LateApplyRegValues(bool forceApply)
        {
            HWRFIO.LateApplyRegValues(this, forceApply);
        }

		/// <summary>
		/// Applies all cached register values to hardware
		/// </summary>
		/// <param name="ForceApply">Force apply register values in a local cache to hardware</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.ApplyRegValuesToHw">ApplyRegValuesToHw</see> when making any changes</remarks>
		public override void ApplyRegValuesToHw(bool ForceApply)
		{
			lock (mLockObject)
			{
				ApplyRegValuesToHwLocked(ForceApply);
			}
		}


		/// <summary>
		/// Applies all cached register values to hardware
		/// </summary>
		/// <param name="ForceApply">Force apply register values in a local cache to hardware</param>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.ApplyRegValuesToHwLocked">ApplyRegValuesToHwLocked</see> when making any changes</remarks>
		private void ApplyRegValuesToHwLocked(bool ForceApply)
		{
            if (!m_bRegSettingsDirty_PlugInHw_Src && !m_bRegSettingsDirty_PlugInHw_Rcv && !ForceApply)
            {
                return;
            }
            if(m_bRegSettingsDirty_PlugInHw_Src)
            {
				// Written unforced; ForceApply reaches the source only through the dirty flag that
				// UpdateRegValue sets.
				SrcReg.Control.Apply(mSourceModule.ActiveDriver, false);
            }

            if (m_bRegSettingsDirty_PlugInHw_Rcv)
            {
                IRegDriver drv = this.mReceiverModule.ActiveDriver;
                int oldReg = this.mOldControlRegRcv;
                int realReg = this.RcvReg.Control.Value;
                // Break before make: if the last value written closed a port or loopback switch,
                // those switches are opened first. For example, with mask 0x3, last 0x5 and new
                // 0x6, 0x4 is written and then 0x6.
                if ((this.mOldControlRegRcv & this.mBlankMask) != 0)
                {
                    oldReg &= ~this.mBlankMask;
                    this.RcvReg.Control.Write(drv, oldReg);
                }
                // When the new value closes a mask switch and its other bits differ from what is
                // now written, those bits are set with the switches still open, then left to
                // settle for mWaitTime.
                if ((realReg & this.mBlankMask) != 0 && ((realReg & ~this.mBlankMask) != oldReg))
                {
                    oldReg = realReg & ~this.mBlankMask;
                    this.RcvReg.Control.Write(drv, oldReg);
                    this.Wait(mWaitTime);
                }
                // mOldControlRegRcv records only the final value of this sequence.
                if (realReg != oldReg)
                {
                    this.RcvReg.Control.Write(drv, realReg);
                    this.mOldControlRegRcv = realReg;
                }
            }
            m_bRegSettingsDirty_PlugInHw_Src = false;
            m_bRegSettingsDirty_PlugInHw_Rcv = false;
		}
        /// <summary>
        /// Settle time of 50 µs.
        /// </summary>
        private double mWaitTime = 50e-6;
        private object mLockObject = new object();

        public double GetSettleWaitTime()
        {
            int oldControlRegRcv = this.mOldControlRegRcv;
            int value = RcvReg.Control.Value;
            // Returns mWaitTime when the pending receive value closes a port or loopback switch
            // and its other bits differ from the last value written; otherwise 0.
            if (((value & mBlankMask) == 0) || ((value & ~mBlankMask) == oldControlRegRcv))
            {
                return 0.0;
            }
            return mWaitTime;
        }

		#endregion

		#region Create Board

		/// <summary>
		/// Factory method Creating RF IO Board and embedded flash file system and returns its
		/// </summary>
		/// <param name="headerFlash">Flash for header</param>
		/// <param name="plugInJtagEnable">Bit field to enable JTag port</param>
		/// <param name="flashError">Flash status</param>
		/// <param name="flashCmdReg">Controls flash read or write action</param>
		/// <param name="flashLockReg">Flash lock</param>
		/// <param name="flashSpiAddrReg">Flash address</param>
		/// <returns>RF iO Board</returns>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.CreateBoard(AbstractFlash,IBitField,IBitField,Reg32T&lt;SlugFlashCmdBF&gt;,Reg32,Reg32)">CreateBoard</see> when making any changes</remarks>
		public override AbstractBoard CreateBoard(ref AbstractFlash headerFlash,
											IBitField plugInJtagEnable,
											IBitField flashError,
											Reg32T<SlugFlashCmdBF> flashCmdReg,
											Reg32 flashLockReg,
											Reg32 flashSpiAddrReg)
		{
			// Block 125 is used for a flash passed in; the flash created below uses block 6.
			ushort headerBlock = 125;
            IFlashFileSystem rfioFlashFileSystem;

            if (headerFlash == null)
            {
                IBitField platformSelect = null;
                if (Support.CompareFpgaVersion(this.ParentModule.GetBoard(0).BoardInfo.FpgaVersion, "2.0.0.4") >= 0)
                {
                    platformSelect = RcvReg.GetRegForCarrier(0)[RcvCarrierCtrlBF.PlatformSel0];
                }
                // headerFlash is passed by reference, so the flash created here is handed back to
                // the caller.
                headerFlash = new AtmelFlash(
                    0x100,						// pageSize
                    0x00080000,					// moduleSize = 512K
                    0x00010000,					// sectorSize = 64K
                    8,							// numRsvdBlocks
                    flashSpiAddrReg,			// Address register
                    2,							// addrRegMsb
                    platformSelect,				// PlugInHwId
					true,						// useSectorErase
                    this.ParentModule,			// Parent module
                    flashError,
                    flashCmdReg,
                    flashLockReg);
                headerBlock = 6;
            }

			if (!headerFlash.FlashValid)
			{
				// ignore ObtHw18 hardware design error
			}

			// create the flash file system of the RF IO module
			rfioFlashFileSystem = CreateRfioFlashFileSystem(headerFlash, headerBlock);

			// create the WBU board including the flash file system
			string ver = String.Format("{0}_{1}_0.0.3.0", ParentModule.ModelNumber, ParentModule.GetBoardTypeVersion(0));
			mRfioBoard = new WbuBoardPlugIn(rfioFlashFileSystem, this.ParentModule, ver);
			
			this.Board = mRfioBoard;
			// The hardware mapping is chosen from the header, using whichever register sets exist
			// at this point.
			CreateHwDependence(mRfioBoard.BoardInfo);

            // CreateBoard needs the receiver module, because RcvReg is used here and for the
            // platform select.
            RcvReg.FinishConstruction();
			return mRfioBoard;
		}
		#endregion

		#region Virtual Methods

		/// <summary>
		/// Create the flash file information within the Rfio Board.
		/// This is for derived classes to override, if necessary
		/// </summary>
		/// <param name="headerFlash">Flash for header</param>
		/// <param name="headerBlock">Block holding the board header</param>
		/// <returns>Flash file system for RF IO Board</returns>
		/// <remarks>Link to Software-Reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.CreateRfioFlashFileSystem">CreateRfioFlashFileSystem</see> when making any changes</remarks>
        public virtual IFlashFileSystem CreateRfioFlashFileSystem(AbstractFlash headerFlash, ushort headerBlock)
		{
            System.Collections.Generic.List<FlashFileInfo> plugInFileInfo = this.ParentModule.CreatePlugInFlashFileInfo(headerBlock);

			// create the flash file system of the RF IO module
            IFlashFileSystem flashFileSystem = new FlashFileSystem(headerFlash, plugInFileInfo);
            
            return flashFileSystem;
		}

		#endregion

		#region Define Other Methods

		/// <summary>Complete construction after open driver session (construction confirmation)</summary>
		/// <remarks>Link to Software-reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.FinishConstruction">FinishConstruction</see> when making any changes</remarks>
		public override void FinishConstruction()
		{
			if (mFinishDone)
			{
				return;
			}
			// Keeps a mapping that CreateBoard chose, and only fills the gap when none exists.
			if (HWRFIO == null)
			{
				// a source opened alone has no RF IO board of its own: the default RF IO hardware
				this.HWRFIO = new HwRFIOBase(SrcReg, RcvReg);
			}
		}

		/// <summary>Called after flash file system is downloaded to module hardware.</summary>
		/// <remarks>Link to Software-reference <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule.InitializeHardware">InitializeHardware</see> when making any changes</remarks>
		public override void InitializeHardware()
		{
			// With both modules present, this runs once per module; the first call returns and the
			// work runs on the second and every later call.
			if (SrcReg != null && RcvReg != null)
			{
				mInitCount = mInitCount + 1;
				if (mInitCount < 2) return;
			}
			if (SrcReg != null)
			{
				// Writing 0 straight to hardware opens every switch and zeroes the attenuators
				// before the power-on state is set up in the cache.
				SrcReg.RefreshPlugInRegs();
				((Reg32)SrcReg.Control).Write(0);
			}
			if (RcvReg != null)
			{
				RcvReg.RefreshPlugInRegs();
				((Reg32)RcvReg.Control).Write(0);
			}

			HWRFIO.HWDependentInit();
			if (mSourceModule != null)
			{
				((SourceModule)mSourceModule).Modulator.HWModulator.RFIOHWDependentInit();
			}
			// The reset defaults are then forced out to hardware.
			Reset(true);
			Apply(true);
			// A preset temperature until TemperatureQ reads the board.
			this.Temperature = 58.0;
		}
		#endregion

		#region non-COM methods

		/// <summary>
		/// Basically update the source state machine with the new frequency and power level
		/// </summary>
		/// <param name="Frequency"></param>
		/// <param name="PowerLevel"></param>
		/// <param name="CommonNodePower"></param>
		/// <param name="RFPath"></param>
		internal void UpdateSrcPowerLevelSettings(double Frequency, int PowerLevel, out int CommonNodePower, out Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator.eOutputChannel RFPath, out int residualPortCorrection, out int residualCommonNodePower)
		{
			RFPath = eOutputChannel.Low;
			CommonNodePower = 0; //added to avoid two warnings, not really initializing the local to 0
			residualPortCorrection = 0;
			residualCommonNodePower = 0;
			// Restore the mixer channel path
			SrcMixerChannel = ((SourceModule)mSourceModule).IsUsingC25MixerChannel;

			// Requires a source module: every branch reads it, and the calibration tables come
			// from it.
			if (((SourceModule)mSourceModule).UseRfCalTables)
			{
				// look up frequency information
				FilterSelection filterSelection = ((SourceModule)mSourceModule).Modulator.GetBandInformation(Frequency, ((SourceModule)mSourceModule).PowerLevel);

				// Find row in frequency table that corresponds to this input frequency
				double RFrow;

				// LockBand -1 lets the filter selection pick the band. When locked,
				// LockSoftwareBand -1 means the software band follows LockBand.
				if (((SourceModule)mSourceModule).LockBand == -1)
				{
					RFrow = SrcCal.RfResponseCal.QueryFrequencyIndex(filterSelection.HardwareBandNumber, filterSelection.SoftwareBandNumber, Frequency);
				}
				else
				{
                    int swBand = 0;
                    if (((SourceModule)mSourceModule).LockSoftwareBand == -1)
                    {
                        swBand = ((SourceModule)mSourceModule).LockBand;
                    }
                    else
					{
                        swBand = ((SourceModule)mSourceModule).LockSoftwareBand;
                    }
                    RFrow = SrcCal.RfResponseCal.QueryFrequencyIndex(((SourceModule)mSourceModule).LockBand, swBand, Frequency);
				}

				// Determine SourcePathLoBand based on desired output to CommonNode, using an intermediate level
				// Since CommonNode=PowerLevel-PortCorrectionFactor, and PowerLevel is the desired GUI setting,
				// the intermediate level is PowerLevel-PortCorrectionFactor. However, we don't know which 
				// PortCorrectionFactor setting we will use until we know the HiPowerPath(based on PowerLevel)
				// and PathSetting (based on freq and commonnode power). Therefore, we use a conservative
				// port correction factor (highest value of .5 (11 amp path) or 3.5 (no 11 amp path) dB in the
				// Port Correction Factor table and then resolve the rest when we determine RF and Att settings.

				int corPortCorrectionFactor = 0;

				if (((SourceModule)mSourceModule).UseRfGainCorrection)
				{                    
                    // Half-duplex ports and Tx1 take their path from calibration; other ports are
                    // corrected as high-power. This first pass assumes Att6 is 0.
                    if (IsHalfDuplex(PortOut) || PortOut == RFIOPort.PortTx1)
                    {
                        SrcHiPwrPath = SrcCal.RfResponseCal.QueryHDPortPath(RFrow, PowerLevel, PortOut);
                        corPortCorrectionFactor = SrcCal.RfResponseCal.QueryPortCorrectionFactor(PortOut, RFrow, 0, SrcHiPwrPath);
                    }
                    else
                    {
                        corPortCorrectionFactor = SrcCal.RfResponseCal.QueryPortCorrectionFactor(PortOut, RFrow, 0, RFIOSrcPath.HighPwr);
                    }
				}

				if (LoopBack)
				{
					CommonNodePower = PowerLevel;
				}
				else
				{
					// CommonNodePower is the requested power plus the port correction; loopback
					// adds none.
					CommonNodePower = PowerLevel + corPortCorrectionFactor;
				}

				RFPath = SrcCal.RfResponseCal.QueryRFPath(RFrow, CommonNodePower);

				// look up temperature information

				if (((SourceModule)mSourceModule).UseTemperatureCorrection)
				{
					int correctedCommonNodePower = SrcCal.SourceOffsetCal.QuerySourceAlignOffset(RFPath, RFrow);
					CommonNodePower = CommonNodePower + correctedCommonNodePower;
				}

				//Make sure common node not outside the normalized range of the power row.
				if (((SourceModule)mSourceModule).UseRfGainCorrection)
				{
					int commonNodeMaxOffsetDB = 0;
					int commonNodeMinOffsetDB = 0;

					SrcCal.RfGainCal.QueryAmplitudeBase(ref commonNodeMaxOffsetDB, ref commonNodeMinOffsetDB);
					// Clamped into the table range, and the excess is returned. For example, with
					// a maximum of 10 and 13 requested, 10 is used and 3 is returned as residual.
					if (CommonNodePower > commonNodeMaxOffsetDB)
					{
						residualCommonNodePower = CommonNodePower - commonNodeMaxOffsetDB;
						CommonNodePower = commonNodeMaxOffsetDB;
					}
					else if (CommonNodePower < commonNodeMinOffsetDB)
					{
						residualCommonNodePower = CommonNodePower - commonNodeMinOffsetDB;
						CommonNodePower = commonNodeMinOffsetDB;
					}
					else
					{
						residualCommonNodePower = 0;
					}
				}
				// Determine PowerRow, ATT5 and ATT6 based on source path and commonnode power
				int PowerRow = SrcCal.RfGainCal.QueryPowerRow(RFPath, CommonNodePower, RFrow);
				Att5 = SrcCal.RfGainCal.QueryATT5(RFPath, RFrow, PowerRow);

				Att6 = SrcCal.RfGainCal.QueryATT6(RFPath, RFrow, PowerRow);

				// Repeated with the Att6 actually chosen; the difference from the first pass
				// becomes residualPortCorrection.
				int actPortCorrectionFactor = 0;
				if (((SourceModule)mSourceModule).UseRfGainCorrection)
				{
					if (IsHalfDuplex(PortOut) || PortOut == RFIOPort.PortTx1)
					{
						SrcHiPwrPath = SrcCal.RfResponseCal.QueryHDPortPath(RFrow, PowerLevel, PortOut);
						actPortCorrectionFactor = SrcCal.RfResponseCal.QueryPortCorrectionFactor(PortOut, RFrow, Att6, SrcHiPwrPath);
					}
					else
					{
						actPortCorrectionFactor = SrcCal.RfResponseCal.QueryPortCorrectionFactor(PortOut, RFrow, Att6, RFIOSrcPath.HighPwr);
					}
				}

				// look up residual power information
				if (LoopBack == false)
				{
					residualPortCorrection = actPortCorrectionFactor - corPortCorrectionFactor;
				}
				else
				{
					residualPortCorrection = 0;
				}
			}
			else
			{
				int attnFor30dBForeveryoneElse;
				// C# integer division truncates toward zero, so -3999 / 1000 is -3.
				attnFor30dBForeveryoneElse = PowerLevel / 1000; //rounded div
				SrcHiPwrPath = (PowerLevel / 1000) > -40 ? RFIOSrcPath.HighPwr : RFIOSrcPath.LowPwr;
				int extraAtt = 0;
				// For example, -20000 gives -20: the high-power path, extraAtt 23, total 28, so
				// Att5 is 0 and Att6 is 28. -35000 gives a total of 43, so Att6 is 31 and Att5 is
				// 12.
				if (attnFor30dBForeveryoneElse < -3)
				{
					extraAtt = 3 - attnFor30dBForeveryoneElse;
				}

				int total = 5 + extraAtt;
				if (total >= MaxAttNum)
				{
					Att6 = MaxAttNum;
					Att5 = total - MaxAttNum;
				}
				else
				{
					Att5 = 0;
					Att6 = total;
				}

				if (LoopBack)
				{
					// Loopback overrides Att6 after the split and leaves Att5 as computed.
					Att6 = 20;
				}
			}
		}

		internal void SetSourceAttsToMaximum()
		{
			lock (mLockObject)
			{
				this.Att5 = this.mLimitSrcAtt.Maximum;
				this.Att6 = this.mLimitSrcAtt.Maximum;

				// The path select is written straight into the cache. Marking PortOut pending
				// makes the next update recompute it from SrcHiPwrPath.
				this.SrcReg.Control.Field(RfioSrcControlBF.SrcPathSel).Value = 0; //low Path
				this.SetPropertyChangePending(PropertyChanged.PortOut);
				this.SrcReg.Control.Field(RfioSrcControlBF.ATT5).Value = this.Att5;
				this.SrcReg.Control.Field(RfioSrcControlBF.ATT6).Value = this.Att6;
				((Reg32)this.SrcReg.Control).Apply(false);
			}
		}
		#endregion

		#region Receiver Alignment

		internal void UpdateRcvProperty(double frequency, int freqBandIndex)
		{
			
			this.RcvFrequencyBandIndex = freqBandIndex;
		}

        /// <summary>
        /// Control FE Gain block
        /// Receiver Alignment
        /// </summary>
        public double RcvFeGainState
        {
            get { return this.m_RcvFeGainState; }
            set
            {
                this.m_RcvFeGainState = value;
                // Column 0 of the table row, made positive, sets Att7 and is clipped to 0..31; a
                // nonzero column 1 turns the preamp on.
                int gainState = ((ReceiverModule)this.ParentModule).AutoFEGainStateIndex(this.m_RcvFeGainState);
                this.Att7 = Math.Abs(((ReceiverModule)this.ParentModule).FEGainStateTable[gainState][0]);
                int bit = ((ReceiverModule)this.ParentModule).FEGainStateTable[gainState][1];
                this.Amp11 = Convert.ToBoolean(bit);
            }
        }

		#endregion

		#region Create HwRFIO Dependence

		private void CreateHwDependence(WbuBoardInfo boardInfo)
		{
			WbuBoardInfo bdInfo = boardInfo;
			// For example, rev 175 matches PendingHardwareRevision 5600..5631, and rev 193 matches
			// 6176..6207.
			int rev = bdInfo.PendingHardwareRevision >> 5; //Removes Platform
			
			string hwRevision = bdInfo.PartNumber;
			string HWRFIOVersion = ""; //Default
			try
			{
                // The part-number match wins over the revision checks.
                if (hwRevision == "M943063058") //M943063058-01 (4PortDuplex)
                {
                    HWRFIOVersion = "4FD";
                }
                else if (rev == 175) //HW 44095 (PendingHardwareRevision = 175, Fpga version 2.30 / above, C20)
                {
                    HWRFIOVersion = "C20";
                }
                else if (rev == 193) //HW 44095 (PendingHardwareRevision = 193, Fpga version 2.30 / above, C25)
                {
                    HWRFIOVersion = "C25";
                }

				// Looked up by name in this namespace, so HwRFIO_ classes must keep these names
				// and take (RFIO_SrcReg, RFIO_RcvReg) constructors.
				Type hwRFIOType = Type.GetType(String.Format("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.HwRFIO_{0}", HWRFIOVersion));
				if (hwRFIOType == null)
				{
					// Any board with no matching class gets the base mapping.
					hwRFIOType = Type.GetType("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.HwRFIOBase");
				}
				this.HWRFIO = (HwRFIOBase)Activator.CreateInstance(hwRFIOType, new object[] { SrcReg, RcvReg });
			}
			catch
			{
				//Object will be created through another method call maybe, once more info from this objecst needed
			}
		}
		#endregion

		#region Helper Functions

		private RFIOPort CheckPort(RFIOPort port)
		{
			// Depending on subBoard (Mxxx4096), different ports are possible.
			// Ensure port is in valid range
			if ((port == RFIOPort.PortHalfDuplex1 || port == RFIOPort.PortHalfDuplex2) && this.Has4FullDuplexPorts)
			{
				// On the four-full-duplex board, half-duplex requests become PortNone. On other
				// boards, full-duplex 1 and 2 both become full-duplex 1.
				return RFIOPort.PortNone;
			}
			if ((port == RFIOPort.PortFullDuplex1 || port == RFIOPort.PortFullDuplex2) && !this.Has4FullDuplexPorts)
			{
				return RFIOPort.PortFullDuplex1;
			}
			return port;
		}

		private RFIOPort DefaultPort(bool otherEnabled, RFIOPort otherPort)
		{
			RFIOPort port1 = RFIOPort.PortHalfDuplex1;
			RFIOPort port2 = RFIOPort.PortHalfDuplex2;
			if (this.Has4FullDuplexPorts)
			{
				port1 = RFIOPort.PortFullDuplex1;
				port2 = RFIOPort.PortFullDuplex2;
			}
			// Picks the first default port unless the other side is active on it. For example,
			// with the receiver on half-duplex 1, the source falls back to half-duplex 2.
			if (otherEnabled && otherPort == port1)
			{
				return port2;
			}
			return port1;
		}

		#endregion

		#region Access Hardware Methods

        internal void SetSrcField(RfioSrcControlBF bf, int val)
        {
            if (this.SrcReg != null)
            {
                this.SrcReg.Control.Field(bf).Value = val;
                // Each call overwrites the dirty flag with the state of the whole register, not
                // just this field.
                this.m_bRegSettingsDirty_PlugInHw_Src = this.SrcReg.Control.NeedApply;
            }
        }

        internal int GetSrcField(RfioSrcControlBF bf)
        {
            if (this.SrcReg != null)
            {
                return this.SrcReg.Control.Field(bf).Value;
            }
            // Without source registers every field reads 0.
            return 0;
        }

		/// <summary>
		///  Source-Path registers of the RF I/O board.
		/// </summary>
		internal RFIO_SrcReg SrcReg
		{
			get
			{
				return (RFIO_SrcReg)RegManager;
			}
		}

		/// <summary>
		/// Receiver Path registers of the RF I/O board.
		/// </summary>
		internal RFIO_RcvReg RcvReg
		{
			get
			{
				return (RFIO_RcvReg)RegManager2;
			}
		}


		private IRegManager RegManager2 { get; set; }

		#endregion

		#region Access Module Methods

		private SourceCal SrcCal
		{
			get
			{
				return ((SourceModule)mSourceModule).SourceCalibrationModel;
			}
		}

		private ReceiverCal RcvCal
		{
			get
			{
				return ((ReceiverModule)mReceiverModule).ReceiverCalibrationModel;
			}
		}



		#endregion

		#region Save and Recall Values

		public class RFIO_SubModuleState
		{
			public RFIOPort PortOut;
			public bool PortOutEnabled;
			public RFIOSrcPath SrcHiPwrPath;
			public RFIOPort PortIn;
			public bool PortInEnabled;
			public bool LoopBack;
			public bool LoopBackLimiting;


		}

		/// <summary>
		/// The object containing the saved state
		/// </summary>
		private RFIO_SubModuleState BackupState;

		public void Save()
		{

			// Only ports, path and loopback are kept; attenuators, preamp and band index are not.
			if (this.BackupState == null) this.BackupState = new RFIO_SubModuleState();
			this.BackupState.PortOut = this.PortOut;
			this.BackupState.PortOutEnabled = this.PortOutEnabled;
			this.BackupState.SrcHiPwrPath = this.SrcHiPwrPath;
			this.BackupState.PortIn = this.PortIn;
			this.BackupState.PortInEnabled = this.PortInEnabled;
			this.BackupState.LoopBack = this.LoopBack;
			this.BackupState.LoopBackLimiting = this.LoopBackLimiting;
		}
		public void Recall()
		{
			if (this.BackupState == null) return;
			// Goes through the setters, so ports pass CheckPort, the path is clipped and pending
			// bits are set; Apply still has to run to reach hardware.
			this.PortOut = this.BackupState.PortOut;
			this.PortOutEnabled = this.BackupState.PortOutEnabled;
			this.SrcHiPwrPath = this.BackupState.SrcHiPwrPath;
			this.PortIn = this.BackupState.PortIn;
			this.PortInEnabled = this.BackupState.PortInEnabled;
			this.LoopBack = this.BackupState.LoopBack;
			this.LoopBackLimiting = this.BackupState.LoopBackLimiting;
		}
		#endregion

		#region Helpers for Hardware/Software interface ordering

		internal HwRFIOBase HWRFIO;

		internal bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, PropertyChanged bit)
		{
			return base.SetIfPropertyChanged(ref memberVar, newValue, bit);
		}

		internal void SetPropertyChangePending(PropertyChanged bit)
		{
			base.SetPropertyChangePending(bit);
		}

		internal void ClearPropertyChangePending(PropertyChanged bit)
		{
			base.ClearPropertyChangePending(bit);
		}

		internal bool PropertyChangePending(PropertyChanged bit)
		{
			return base.PropertyChangePending(bit);
		}
		#endregion

		public void Close()
		{
			// Close runs once and only drops the module references; the registers stay in place.
			if (_isClosing) return;
			_isClosing = true;
			if (mSourceModule != null) mSourceModule =null;
			if (mReceiverModule != null) mReceiverModule= null;
		}

		private bool _isClosing = false;
	}
}
