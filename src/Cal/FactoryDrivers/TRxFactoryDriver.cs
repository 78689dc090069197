/*
 * Adapts one transceiver module to the factory calibration interfaces it implements, so test code
 * can drive its source, receiver and latches through a single object. The constructor builds an
 * instrument driver over the transceiver, an IQ analyzer over the receiver module and that driver,
 * and a source driver over the source module; most members forward straight to the instrument
 * driver. Settings that touch hardware write properties on the source or receiver module and call
 * Apply at once. FE gain and Tx path settings can instead write named latch tables, and fields
 * record which set was written so the next setting can unlock it first. A static cache keeps one
 * driver per transceiver, created by GetInstance and released by DisposeInstance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Settings;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public class TRxFactoryDriver : Component, IM9430xDutDriver, IInstrument, Agilent.CalTest.ModuleCommon.IDUTInfoService
    {
        /// <summary>
        /// Cache keyed by transceiver, so GetInstance hands back the same driver, with its cached
        /// path and gain state, for repeated requests. Entries leave the cache only through
        /// DisposeInstance.
        /// </summary>
        private static Dictionary<Transceiver, TRxFactoryDriver> m_instances = new Dictionary<Transceiver, TRxFactoryDriver>();

        /// <summary>
        /// Board number that marks the transceiver board itself. GetModuleAndBoard returns it for
        /// one id without a lookup, BoardHwRev skips the hardware query for it, and GetHeaderInfo
        /// passes it on unchanged.
        /// </summary>
        private const int TransceiverBoardNumber = 256;

        /// <summary>
        /// The transceiver and the three helper drivers built over it in the constructor. The
        /// source and receiver fields are the transceiver's own modules, and Dispose nulls all of
        /// them.
        /// </summary>
        private Transceiver m_transceiverModule;
        private TRxModuleInstrumentDriver m_InstrumentDriver;
        private TRxModuleIqWfmAnalyzerImplement m_IqWfmAnalyzer;
        private TRxModuleCrfsImplement m_CrfsDriver;
        private SourceModule m_SourceModule;
        private ReceiverModule m_ReceiverModule;


        /// <summary>
        /// True after a starred FE gain value has written the four FEGainLatchNames latches. The
        /// next non-starred set uses it to unlock them once and then clears it.
        /// </summary>
        private bool mFEGainLatchesLocked = false;
        // This list defines all of the FE Gain latches that need to be written and locked when exercising particular gain configurations
        private List<string> FEGainLatchNames = new List<string>()
        {
            "Receiver RfioControl-ATT7",
            "Receiver RfioControl-RecPreampEn",
            "Receiver RfAtten-PreampEnable",
            "Receiver RfAtten-ATT8"

        };
        // This dictionary defines latch settings corresposned to each gain setting.
        // This list should match with the FEGainLatchNames list above
        private Dictionary<string, List<int>> FEGainLatchSettings = new Dictionary<string, List<int>>()
        {
            {"32*", new List<int>{30, 1, 1,0}},
            {"16*", new List<int>{30, 1, 2,0}},
            {"30*", new List<int>{30, 1, 1,2}},
            {"28*", new List<int>{30, 1, 1,4}},
            {"26*", new List<int>{30, 1, 1,6}},
            {"24*", new List<int>{30, 1, 1,8}},
            {"22*", new List<int>{30, 1, 1,10}}
        };

        /// <summary>
        /// Last FE gain value set here. It stays empty until the first set, which makes the getter
        /// read from the receiver module instead.
        /// </summary>
        private string mFEGainState = "";
        /// <summary>
        /// Last Rx and Tx path strings accepted by the setters, starting at "2". The setters
        /// compare them to LOOPBACK1 and LOOPBACK2 to know when loopback must be switched off, and
        /// each setter checks only its own field.
        /// </summary>
        private string mRfPathSettingRx = "2";
        private string mRfPathSettingTx = "2";

        /// <summary>
        /// Set once WriteRfPathSettingTxLatches has run and cleared by
        /// UnlockRfPathSettingTxLatches. mRfPathSettingTxLatches points at the table last written,
        /// so the same names can be unlocked before the next Tx path is applied.
        /// </summary>
        private bool mRfPathSettingTxLatchesLocked = false;
        private LatchNameValue[] mRfPathSettingTxLatches = null;

        /// <summary>
        /// One latch name and the integer written to it. WriteRfPathSettingTxLatches writes the
        /// tables below in array order.
        /// </summary>
        private struct LatchNameValue
        {
            internal string Name;
            internal int Value;
        }

        /// <summary>
        /// Tx half-duplex 1 low-power table. It sets the output channel and the three switches,
        /// enables the port-1 receive pin and the low-power source path, and turns every port-2
        /// enable off.
        /// </summary>
        private LatchNameValue[] Tx_HD1_LOOPBACK_Latches =
        {
            new LatchNameValue() { Name = "Source RfControl-OutputChannel", Value = 7},
            new LatchNameValue() { Name = "Receiver RfioControl-SW21", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SW22", Value = 1},
            new LatchNameValue() { Name = "Receiver RfioControl-SW31", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio1PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 1},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 0}
        };
        /// <summary>
        /// High-power variant for half-duplex 1. It holds only the six enable latches, so this
        /// table never writes the output channel or switch latches, and the high-power enable takes
        /// the place of the low-power one.
        /// </summary>
        private LatchNameValue[] Tx_HD1_LOOPBACK_HIPWR_Latches =
        {
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio1PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 0}
        };

        /// <summary>
        /// Half-duplex 2 low-power table, the mirror of the port-1 table. It uses different SW22
        /// and SW31 values, turns the port-2 receive pin and low-power path on, and turns the
        /// port-1 enables off.
        /// </summary>
        private LatchNameValue[] Tx_HD2_LOOPBACK_Latches =
        {
            new LatchNameValue() { Name = "Source RfControl-OutputChannel", Value = 7},
            new LatchNameValue() { Name = "Receiver RfioControl-SW21", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SW22", Value = 3},
            new LatchNameValue() { Name = "Receiver RfioControl-SW31", Value = 2},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio1PinEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 1}
        };
        /// <summary>
        /// Variant of the half-duplex 2 low-power table, chosen by the model check in
        /// RfPathSettingTx. Besides the routing latches it clears the receiver's shift-IF and RF
        /// correction entries and sets the source port enables. Latches that other hardware lacks
        /// fail one at a time and are skipped.
        /// </summary>
        private LatchNameValue[] M9421A_Tx_HD2_LOOPBACK_Latches =
        {
            new LatchNameValue() { Name = "Source RfControl-OutputChannel", Value = 7},
            new LatchNameValue() { Name = "Receiver RfioControl-SW21", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SW22", Value = 3},
            new LatchNameValue() { Name = "Receiver RfioControl-SW31", Value = 2},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 1},
            new LatchNameValue() { Name = "Receiver UseShiftIF", Value = 0},
            new LatchNameValue() { Name = "Receiver UseRfCorrection", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2PortEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1PortEn", Value = 0},
    new LatchNameValue() { Name = "Source RfioControl-SrcRfio1ThruEn", Value = 0}
};

        /// <summary>
        /// High-power half-duplex 2 table. It holds only the six enables and turns the port-2
        /// high-power path on.
        /// </summary>
        private LatchNameValue[] Tx_HD2_LOOPBACK_HIPWR_Latches =
        {
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio1PinEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 0}
        };
        /// <summary>
        /// Model-specific high-power half-duplex 2 table. It names SrcRfio2HiPwrEn and
        /// SrcRfio2LoPwrEn twice. Entries are written in order, so the later pair wins: HiPwrEn
        /// ends at 1 and LoPwrEn at 0, replacing the earlier 0 and 1.
        /// </summary>
        private LatchNameValue[] M9421A_Tx_HD2_LOOPBACK_HIPWR_Latches =
        {
            new LatchNameValue() { Name = "Source RfControl-OutputChannel", Value = 7},
            new LatchNameValue() { Name = "Receiver RfioControl-SW21", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SW22", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-SW31", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1LoPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio1ThruEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecRfio2PinEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 0},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 1},
            new LatchNameValue() { Name = "Receiver RfioControl-RecPreampEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2PortEn", Value = 0},
            new LatchNameValue() { Name = "Receiver RfioControl-RecPathSel", Value = 1},
            new LatchNameValue() { Name = "Receiver RfioControl-NFPath", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2HiPwrEn", Value = 1},
            new LatchNameValue() { Name = "Source RfioControl-SrcRfio2LoPwrEn", Value = 0},
        };
        /// <summary>
        /// Builds the helpers. The instrument driver wraps the whole transceiver, the IQ analyzer
        /// uses the receiver module plus that driver, and the source driver uses the source module.
        /// </summary>
        public TRxFactoryDriver(Transceiver transceiverModule)
        {
            m_transceiverModule = transceiverModule;

            m_InstrumentDriver = new TRxModuleInstrumentDriver(m_transceiverModule);
            m_IqWfmAnalyzer = new TRxModuleIqWfmAnalyzerImplement(m_transceiverModule.ReceiverModule,
                                                                  m_InstrumentDriver);
            m_CrfsDriver = new TRxModuleCrfsImplement(m_transceiverModule.SourceModule);
            // The as casts yield null when the transceiver's modules are not these concrete types.
            // Members that use the fields then fail with NullReferenceException.
            m_SourceModule = m_transceiverModule.SourceModule as SourceModule;
            m_ReceiverModule = m_transceiverModule.ReceiverModule as ReceiverModule;

        }

        /// <summary>
        /// Returns the cached driver for this transceiver, or creates, caches and returns a new
        /// one. This keeps calibration state, such as locked latch sets, with one object per
        /// transceiver.
        /// </summary>
        public static TRxFactoryDriver GetInstance(Transceiver transceiver)
        {
            if (m_instances.ContainsKey(transceiver))
            {
                return m_instances[transceiver];
            }
            else
            {
                TRxFactoryDriver newDriver = new TRxFactoryDriver(transceiver);
                m_instances.Add(transceiver, newDriver);
                return newDriver;
            }
        }

        /// <summary>
        /// Disposes the cached driver, which runs the Dispose(bool) override below, and then drops
        /// the entry. Transceivers that are not in the cache are ignored.
        /// </summary>
        public static void DisposeInstance(Transceiver tranceiver)
        {
            if (m_instances.ContainsKey(tranceiver))
            {
                m_instances[tranceiver].Dispose();
                m_instances[tranceiver] = null;
                m_instances.Remove(tranceiver);
            }
        }

        public IIqWaveformAnalyzer Analyzer { get { return m_IqWfmAnalyzer; } }

        /// <summary>
        /// Converts an attenuation in dB to a latch value through the modulator. The enum cast
        /// keeps the numeric value, so the two attenuator enums must keep matching members at the
        /// same values.
        /// </summary>
        public int AttenLatchVal(double attenVal, M9430xAttenuator whichAtten)
        {
            return m_SourceModule.Modulator.AttenLatchVal(attenVal, (TRxModule.Common.AbstractCommonSlug.eAttenuator)whichAtten);
        }

        /// <summary>
        /// Reverse of AttenLatchVal: turns a latch value back into dB through the same modulator,
        /// with the same enum cast.
        /// </summary>
        public double AttenValue_dB(int attenLatchVal, M9430xAttenuator whichAtten)
        {
            return m_SourceModule.Modulator.AttenValue(attenLatchVal, (TRxModule.Common.AbstractCommonSlug.eAttenuator)whichAtten);
        }

        /// <summary>
        /// FE gain as text. Plain numbers go to the receiver module, while values containing '*'
        /// select a fixed row of FEGainLatchSettings that is written straight to latches.
        /// </summary>
        public string FEGainState
        {
            get
            {
                // Starred values are returned as cached, because the receiver module does not hold
                // them. For any other value, or before any set, the current state is read back
                // from the receiver module and formatted as a string.
                if (mFEGainState == "" || !this.mFEGainState.Contains<char>('*'))
                {
                    mFEGainState = m_ReceiverModule.FEGainState.ToString();
                }
                return mFEGainState; 
            }
            set
            {
                try
                {
                    // Example: "16*" writes 30, 1, 2 and 0 to ATT7, RecPreampEn, PreampEnable and
                    // ATT8, matched by index. A starred string missing from the dictionary throws
                    // KeyNotFoundException before any latch is written. In this branch the
                    // receiver module is neither changed nor applied.
                    if (value.Contains("*"))
                    {
                        //if we have received a 'fixed gain setting' which needs to lock a bunch of latches then do that.
                        for (int i = 0; i < FEGainLatchNames.Count; i++)
                        {
                            WriteLatch(FEGainLatchNames[i], FEGainLatchSettings[value][i]);
                        }
                        mFEGainLatchesLocked = true;
                    }else
                    {
                        //unlock all of the FE gain latches if they have already been locked in a previous call
                        if (mFEGainLatchesLocked)
                        {
                            foreach (string latchname in FEGainLatchNames)
                            {
                                UnlockLatch(latchname);
                            }
                            mFEGainLatchesLocked = false;
                        }
                        m_ReceiverModule.FEGainState = Convert.ToDouble(value);
                        m_ReceiverModule.Apply();
                    }
                    // The value is cached only after every step succeeds, so a failed set leaves
                    // the previous value for the getter.
                    mFEGainState = value;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Turning auto mode off also turns the analyzer's auto-range off, while turning it on
        /// leaves auto-range as it was. The receiver is applied either way.
        /// </summary>
        public bool FEGainStateAutoMode
        {
            get
            {
                return m_ReceiverModule.FEGainModeAuto;
            }
            set
            {
                m_ReceiverModule.FEGainModeAuto = value;
                if (value == false)
                {
                    m_IqWfmAnalyzer.AutoRange = false;
                }
                m_ReceiverModule.Apply();
            }
        }

        /// <summary>
        /// Builds a stamp from local time: four-digit year, two-digit month and day, a dot, and a
        /// two-digit hour, eleven characters in all.
        /// </summary>
        public string GenerateDateOfCalString()
        {
            string dateOfCal =
                            "" +
                            DateTime.Now.Year.ToString("D4") +
                            DateTime.Now.Month.ToString("D2") +
                            DateTime.Now.Day.ToString("D2") + "." +
                            DateTime.Now.Hour.ToString("D2");
            return dateOfCal;
        }

        /// <summary>
        /// This and the cal array members below pass straight through to the instrument driver with
        /// their arguments unchanged.
        /// </summary>
        public List<double> GetCalArray(string calArrayName)
        {
            return m_InstrumentDriver.GetCalArray(calArrayName);
        }

        public int GetCalArraySize<T>(T calArrayName)
        {
            return m_InstrumentDriver.GetCalArraySize(calArrayName);
        }

        public List<double> GetCalRow(string calArrayName, int start, int length)
        {
            return m_InstrumentDriver.GetCalRow(calArrayName, start, length);
        }

        public List<List<double>> GetTwoDimCalArray(string calArrayName)
        {
            return m_InstrumentDriver.GetTwoDimCalArray(calArrayName);
        }

        public void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value)
        {
            m_InstrumentDriver.InitAndWriteCalArray(calArrayName, calArray, value);
        }

        public void InitAndWriteCalArray(string calArrayName, List<List<double>> calArray, double value)
        {
            m_InstrumentDriver.InitAndWriteCalArray(calArrayName, calArray, value);
        }

        public void InitCalArray(int calfile)
        {
            m_InstrumentDriver.InitCalArray(calfile);
        }

        public IDirectIO InstrumentDirectIO
        {
            get { return m_InstrumentDriver.InstrumentDirectIO; }
        }

        /// <summary>
        /// The IQ drive level is read and written as the named source latch, and the getter returns
        /// that latch value as a double.
        /// </summary>
        public double IqPowerSetting_mdB
        {
            get
            {
                double latchVal = ReadLatch("Source IQDriveLevel_nmdB");
                return latchVal;
            }
            set
            {
                WriteLatch("Source IQDriveLevel_nmdB", value);
            }
        }

        /// <summary>
        /// Latch locking calls also pass straight through. AssertLatch returns the driver's lock
        /// status text.
        /// </summary>
        public void LockLatch(string latchName)
        {
            m_InstrumentDriver.LockLatch(latchName);
        }

        public bool LockLatchState(string latchName)
        {
            return m_InstrumentDriver.LockLatchState(latchName);
        }

        public string AssertLatch()
        {
            return m_InstrumentDriver.AssertLockStatus();
        }

        /// <summary>
        /// Locks the receiver to a band number and applies at once. UnlockRxFrequencyBand writes -1
        /// to clear the lock.
        /// </summary>
        public void LockRxFrequencyBand(int bandNumber)
        {
            m_ReceiverModule.LockBand = bandNumber;
            m_ReceiverModule.Apply();
        }

        /// <summary>
        /// Tx locks both a hardware and a software band before a single Apply.
        /// UnlockTxFrequencyBand resets both to -1.
        /// </summary>
        public void LockTxFrequencyBand(int HWBandNumber, int SWBandNumber)
        {
            m_SourceModule.LockBand = HWBandNumber;
            m_SourceModule.LockSoftwareBand = SWBandNumber;
            m_SourceModule.Apply();
        }

        public bool OptionPresent(string optionName)
        {
            return m_InstrumentDriver.OptionPresent(optionName);
        }

        /// <summary>
        /// The query and read overloads forward to the instrument driver and differ only in how the
        /// reply is returned.
        /// </summary>
        public void QueryDevice(string command, ref List<double> readBuf)
        {
            m_InstrumentDriver.QueryDevice(command, ref readBuf);
        }

        public void QueryDevice(string command, out double readBuf)
        {
            m_InstrumentDriver.QueryDevice(command, out readBuf);
        }

        public void QueryDevice(string command, out int readBuf)
        {
            m_InstrumentDriver.QueryDevice(command, out readBuf);
        }

        public string QueryDevice(string command)
        {
            return m_InstrumentDriver.QueryDevice(command);
        }

        public double ReadAbus(string abusName, int numSamples, double period, double delayMs)
        {
            return m_InstrumentDriver.ReadAbus(abusName, numSamples, period, delayMs);
        }

        public double ReadCal<T>(T calArrayName, int index)
        {
            return m_InstrumentDriver.ReadCal(calArrayName, index);
        }

        public string ReadCardHeader(int bus, int slot, int sub)
        {
            return m_InstrumentDriver.ReadCardHeader(bus, slot, sub);
        }

        public string ReadDevice()
        {
            return m_InstrumentDriver.ReadDevice();
        }

        public byte[] ReadDeviceBytes(int length)
        {
            return m_InstrumentDriver.ReadDeviceBytes(length);
        }

        /// <summary>
        /// ReadLatch also supplies the value for IqPowerSetting_mdB.
        /// </summary>
        public double ReadLatch(string latchName)
        {
            return m_InstrumentDriver.ReadLatch(latchName);
        }

        public void RefreshCals()
        {
            m_InstrumentDriver.RefreshCals();
        }

        public void RestoreCalArray<T>(T calArrayName)
        {
            m_InstrumentDriver.RestoreCalArray(calArrayName);
        }

        /// <summary>
        /// Rx path selector. Each accepted string maps to one receiver port or to loopback and is
        /// applied right away.
        /// </summary>
        public string RfPathSettingRx
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                // Leaving loopback, meaning the last value was LOOPBACK1 or LOOPBACK2 and the new
                // one is neither, first turns loopback off on both modules and applies them. An
                // invalid new value still goes through this step before the default case throws,
                // and the stored path stays the old one.
                if( mRfPathSettingRx == "LOOPBACK1" || mRfPathSettingRx == "LOOPBACK2" )
                {
                    if( value != "LOOPBACK1" && value != "LOOPBACK2" )
                    {
                        m_SourceModule.LoopBack = false;
                        m_ReceiverModule.LoopBack = false;
                        m_SourceModule.Apply();
                        m_ReceiverModule.Apply();
                    }
                }
                // Several names share ports: "RFIO3" and "RFHD" both select half duplex 2, and "2"
                // and "RFFD" both select full duplex 1, while "1" selects full duplex 2.
                switch (value)
                {
                    case "RFIO4": m_ReceiverModule.PortIn = RFIOPort.PortHalfDuplex1; 
                        m_ReceiverModule.Apply(); break;
                    case "RFIO3": m_ReceiverModule.PortIn = RFIOPort.PortHalfDuplex2; 
                        m_ReceiverModule.Apply(); break;
                    // Loopback sets both modules. LOOPBACK2 enables limiting on the receiver RFIO
                    // path and LOOPBACK1 disables it. The source is applied before the receiver.
                    case "LOOPBACK2": m_SourceModule.LoopBack = true; 
                                      m_ReceiverModule.LoopBack = true; 
                                      m_ReceiverModule.RFIO.LoopBackLimiting = true;
                                      m_SourceModule.Apply(); 
                                      m_ReceiverModule.Apply(); break;
                    case "LOOPBACK1": m_SourceModule.LoopBack = true; 
                                      m_ReceiverModule.LoopBack = true; 
                                      m_ReceiverModule.RFIO.LoopBackLimiting = false;
                                      m_SourceModule.Apply(); 
                                      m_ReceiverModule.Apply(); break;
                    case "2": m_ReceiverModule.PortIn = RFIOPort.PortFullDuplex1; 
                        m_ReceiverModule.Apply(); break;
                    case "1": m_ReceiverModule.PortIn = RFIOPort.PortFullDuplex2; 
                        m_ReceiverModule.Apply(); break;
                    case "3": m_ReceiverModule.PortIn = RFIOPort.PortFullDuplex3; 
                        m_ReceiverModule.Apply(); break;
                    case "4": m_ReceiverModule.PortIn = RFIOPort.PortFullDuplex4; 
                        m_ReceiverModule.Apply(); break;

                    case "RFIN": m_ReceiverModule.PortIn = RFIOPort.PortRx1; 
                        m_ReceiverModule.Apply(); break;
                    case "RFHD": m_ReceiverModule.PortIn = RFIOPort.PortHalfDuplex2; 
                        m_ReceiverModule.Apply(); break;
                    case "RFFD": m_ReceiverModule.PortIn = RFIOPort.PortFullDuplex1; 
                        m_ReceiverModule.Apply(); break;

                    default:
                        throw new Exception("Invalid Port selected");
                }

                // The value is stored only after a valid case has run, for the next loopback
                // check.
                mRfPathSettingRx = value;
            }
        }

        /// <summary>
        /// Tx path selector. It works like the Rx one but sets the source output, and it also
        /// accepts named latch-table settings.
        /// </summary>
        public string RfPathSettingTx
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                // Any latch table written by an earlier call is unlocked first, so switching to a
                // port or loopback value does not leave those latch values locked.
                if (mRfPathSettingTxLatchesLocked)
                {
                    UnlockRfPathSettingTxLatches();
                }

                if( mRfPathSettingTx == "LOOPBACK1" || mRfPathSettingTx == "LOOPBACK2" )
                {
                    if( value != "LOOPBACK1" && value != "LOOPBACK2" )
                    {
                        m_SourceModule.LoopBack = false;
                        m_ReceiverModule.LoopBack = false;
                        m_SourceModule.Apply();
                        m_ReceiverModule.Apply();
                    }
                }

                // Names share ports as in the Rx setter: "RFIO3" and "RFHD" give half duplex 2,
                // and "2" and "RFFD" give full duplex 1.
                switch (value)
                {
                    case "RFIO4": m_SourceModule.PortOut = RFIOPort.PortHalfDuplex1; 
                                  m_SourceModule.Apply(); break;
                    case "RFIO3": m_SourceModule.PortOut = RFIOPort.PortHalfDuplex2; 
                                  m_SourceModule.Apply(); break;
                    case "LOOPBACK2": m_SourceModule.LoopBack = true; 
                                      m_ReceiverModule.LoopBack = true; 
                                      m_ReceiverModule.RFIO.LoopBackLimiting = true;
                                      m_SourceModule.Apply(); 
                                      m_ReceiverModule.Apply(); break;
                    case "LOOPBACK1": m_SourceModule.LoopBack = true;
                                      m_ReceiverModule.LoopBack = true; 
                                      m_ReceiverModule.RFIO.LoopBackLimiting = false;
                                      m_SourceModule.Apply(); 
                                      m_ReceiverModule.Apply(); break;

                    case "2": m_SourceModule.PortOut = RFIOPort.PortFullDuplex1; 
                                  m_SourceModule.Apply(); break;
                    case "1": m_SourceModule.PortOut = RFIOPort.PortFullDuplex2; 
                                  m_SourceModule.Apply(); break;
                    case "3": m_SourceModule.PortOut = RFIOPort.PortFullDuplex3; 
                                  m_SourceModule.Apply(); break;
                    case "4": m_SourceModule.PortOut = RFIOPort.PortFullDuplex4; 
                                  m_SourceModule.Apply(); break;

                    // For M942A/B version, latch control distinguishes between HD1 and HD2.  In addition, a 
                    // high power option and a low power option will be provided.
                    case "Latch Control HD1 LOPWR":
                        // The HD1 tables are written without changing PortOut. The low-power table
                        // sets the routing latches itself, while the high-power table writes only
                        // the enables.
                        mRfPathSettingTxLatches = Tx_HD1_LOOPBACK_Latches;
                        WriteRfPathSettingTxLatches();
                        break;
                    case "Latch Control HD1 HIPWR":
                        mRfPathSettingTxLatches = Tx_HD1_LOOPBACK_HIPWR_Latches;
                        WriteRfPathSettingTxLatches();
                        break;
                    case "Latch Control HD2 LOPWR":
                        // The HD2 settings first route the output to half duplex 2 and apply it.
                        // They then overlay a latch table chosen by the transceiver's model
                        // number.
                        m_SourceModule.PortOut = RFIOPort.PortHalfDuplex2;
                        m_SourceModule.Apply();
                        string model = m_transceiverModule.ModelNumber;
                        if (model == "M9421A")
                        {
                            mRfPathSettingTxLatches =
                                M9421A_Tx_HD2_LOOPBACK_Latches;
                        }
                        else
                        {
                            mRfPathSettingTxLatches =
                                Tx_HD2_LOOPBACK_Latches;
                        }
                        WriteRfPathSettingTxLatches();
                        break;
                    case "Latch Control HD2 HIPWR":
                        m_SourceModule.PortOut = RFIOPort.PortHalfDuplex2;
                        m_SourceModule.Apply();
                        // model was declared in the previous case section. It shares the switch
                        // block's scope, so this section assigns it again rather than declaring
                        // it.
                        model = m_transceiverModule.ModelNumber;
                        if (model == "M9421A")
                        {
                            mRfPathSettingTxLatches =
                                M9421A_Tx_HD2_LOOPBACK_HIPWR_Latches;
                        }
                        else
                        {
                            mRfPathSettingTxLatches =
                                Tx_HD2_LOOPBACK_HIPWR_Latches;
                        }
                        WriteRfPathSettingTxLatches();
                        break;
                    // "OFF" re-enters this setter with "1". The inner call finds the lock flag
                    // already cleared, selects full duplex 2 and stores "1". The outer call then
                    // stores "OFF", which is the value the next call compares against.
                    case "OFF": RfPathSettingTx = "1"; break;

                    case "RFOut": m_SourceModule.PortOut = RFIOPort.PortTx1; 
                                  m_SourceModule.Apply(); break;
                    case "RFHD": m_SourceModule.PortOut = RFIOPort.PortHalfDuplex2; 
                                  m_SourceModule.Apply(); break;
                    case "RFFD": m_SourceModule.PortOut = RFIOPort.PortFullDuplex1; 
                                  m_SourceModule.Apply(); break;

                    default:
                        throw new Exception("Invalid Port selected");
                }

                // The value is stored last, after a valid case has run.
                mRfPathSettingTx = value;
            }
        }

        /// <summary>
        /// Unlocks every name in the table last written. The flag is cleared even when no table was
        /// ever set.
        /// </summary>
        private void UnlockRfPathSettingTxLatches()
        {
            if (mRfPathSettingTxLatches != null)
            {
                foreach (LatchNameValue latchNameValuePair in mRfPathSettingTxLatches)
                {
                    UnlockLatch(latchNameValuePair.Name);
                }
            }

            mRfPathSettingTxLatchesLocked = false;
        }

        /// <summary>
        /// Writes the selected table in order. Each write has its own catch, so a latch that a
        /// model lacks only skips that entry. The locked flag is set afterward even if every write
        /// failed.
        /// </summary>
        private void WriteRfPathSettingTxLatches()
        {
            if (mRfPathSettingTxLatches != null)
            {
                foreach (LatchNameValue latchNameValuePair in mRfPathSettingTxLatches)
                {
                    try
                    {
                        WriteLatch(latchNameValuePair.Name,
                            latchNameValuePair.Value);
                    }
                    catch (Exception)
                    {
                        // Write M9421A-specific latches will always produce an 
                        // exception on other hardware models. Do nothing and
                        // continue with other latch writes.
                    }
                }
            }

            mRfPathSettingTxLatchesLocked = true;
        }

        /// <summary>
        /// The correction switches below write one receiver or source flag and apply immediately.
        /// Their getters read the module flag back.
        /// </summary>
        public bool RxFlatnessComp
        {
            get
            {
                return m_ReceiverModule.UseRfCorrection;
            }
            set
            {
                m_ReceiverModule.UseRfCorrection = value;
                m_ReceiverModule.Apply();
            }
        }

        public bool RxTempComp
        {
            get
            {
                return m_ReceiverModule.UseTemperatureCorrection;
            }
            set
            {
                m_ReceiverModule.UseTemperatureCorrection = value;
                m_ReceiverModule.Apply();
            }
        }

        public void SetCalArraySize(string calArrayName, int numerOfElements)
        {
            m_InstrumentDriver.SetCalArraySize(calArrayName, numerOfElements);
        }

        /// <summary>
        /// Exposes the source driver built over the source module.
        /// </summary>
        public IObtSource Source { get { return m_CrfsDriver; } }

        public void StoreCal<T>(T calArrayName)
        {
            m_InstrumentDriver.StoreCal(calArrayName);
        }

        /// <summary>
        /// Also used to release the FE gain and Tx path latch tables. Reset passes "ALL".
        /// </summary>
        public void UnlockLatch(string latchName)
        {
            m_InstrumentDriver.UnlockLatch(latchName);
        }

        public void UnlockRxFrequencyBand()
        {
            m_ReceiverModule.LockBand = -1;
            m_ReceiverModule.Apply();
        }

        public void UnlockTxFrequencyBand()
        {
            m_SourceModule.LockBand = -1;
            m_SourceModule.LockSoftwareBand = -1;
            m_SourceModule.Apply();
        }

        public bool UseTxIqMapCorrection
        {
            get
            {
                return m_SourceModule.UseIQMapCalOffsetCorrection;
            }
            set
            {
                m_SourceModule.UseIQMapCalOffsetCorrection = value;
                m_SourceModule.Apply();
            }
        }

        public bool UseTxRfGainCorrection
        {
            get
            {
                return m_SourceModule.UseRfGainCorrection;
            }
            set
            {
                m_SourceModule.UseRfGainCorrection = value;
                m_SourceModule.Apply();
            }
        }

        public bool UseTxTemperatureCorrection
        {
            get
            {
                return m_SourceModule.UseTemperatureCorrection;
            }
            set
            {
                m_SourceModule.UseTemperatureCorrection = value;
                m_SourceModule.Apply();
            }
        }

        public void WriteCal<T>(T calArrayName, int index, double value)
        {
            m_InstrumentDriver.WriteCal(calArrayName, index, value);
        }

        public void WriteCalArray(string calArrayName, List<double> calArray)
        {
            m_InstrumentDriver.WriteCalArray(calArrayName, calArray);
        }

        public void WriteCalArray(string calArrayName, List<List<double>> calArray)
        {
            m_InstrumentDriver.WriteCalArray(calArrayName, calArray);
        }

        public void WriteCardHeader(int bus, int slot, int sub, string header)
        {
            m_InstrumentDriver.WriteCardHeader(bus, slot, sub, header);
        }

        public void WriteDevice(string command)
        {
            m_InstrumentDriver.WriteDevice(command);
        }

        public void WriteDeviceBytes(byte[] bytes)
        {
            m_InstrumentDriver.WriteDeviceBytes(bytes);
        }

        public bool FindLatch(string latchName)
        {
            return m_InstrumentDriver.FindLatch(latchName);
        }

        /// <summary>
        /// The ulong value is converted to double, so values above 2^53 are rounded to the nearest
        /// representable double.
        /// </summary>
        public void WriteLatch(string latchName, ulong value)
        {
            m_InstrumentDriver.WriteLatch(latchName, (double)value);
        }

        public void WriteLatch(string latchName, string value)
        {
            m_InstrumentDriver.WriteLatch(latchName, value);
        }

        public void WriteLatch(string latchName, int value)
        {
            m_InstrumentDriver.WriteLatch(latchName, value);
        }

        public void WriteLatch(string latchName, double value)
        {
            m_InstrumentDriver.WriteLatch(latchName, value);
        }

        public void ClearErrorQueue()
        {
            m_InstrumentDriver.ClearErrorQueue();
        }

        public void ClearStatus()
        {
            m_InstrumentDriver.ClearStatus();
        }

        /// <summary>
        /// The identification and status members forward to the instrument driver. FWRevision
        /// returns the same FWRev.
        /// </summary>
        public string FWRev { get { return m_InstrumentDriver.FWRev; } }

        public string GetError()
        {
            return m_InstrumentDriver.GetError();
        }

        public int GetErrorNumber()
        {
            return m_InstrumentDriver.GetErrorNumber();
        }

        public string GetErrorText()
        {
            return m_InstrumentDriver.GetErrorText();
        }

        public string ModelNumber { get { return m_InstrumentDriver.ModelNumber; } }

        public bool OperationComplete(int Timeout_ms)
        {
            return m_InstrumentDriver.OperationComplete(Timeout_ms);
        }

        public bool OperationComplete()
        {
            return m_InstrumentDriver.OperationComplete();
        }

        /// <summary>
        /// Unlocks all latches, then resets the source driver, the analyzer and finally the
        /// instrument driver. The FE gain and Tx latch flags in this class are left as they were.
        /// </summary>
        public void Reset()
        {
            UnlockLatch("ALL");
            m_CrfsDriver.Reset();
            m_IqWfmAnalyzer.Reset();
            m_InstrumentDriver.Reset();
        }

        public string SerialNumber { get { return m_InstrumentDriver.SerialNumber; } }

        public int TimeOut_ms
        {
            get
            {
                return m_InstrumentDriver.TimeOut_ms;
            }
            set
            {
                m_InstrumentDriver.TimeOut_ms = value;
            }
        }

        public string FWRevision
        {
            get { return m_InstrumentDriver.FWRev; }
        }

        public bool DevicePresent(string deviceName)
        {
            // This would only be applicable to drivers with eeProm card reads
            // But this interface is being used by all ModuleDrivers TRx, TX, RX, and Fsw
            return true;
        }

        /// <summary>
        /// Taken from the source modulator's hardware revision.
        /// </summary>
        public int RfioHwRev
        {
            get { return m_SourceModule.Modulator.HardwareRevision; }
        }

        public void RunAlignmentPiece(string alignment)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports true only when all three correction flags are on. Setting it writes the same
        /// value to all three and then applies.
        /// </summary>
        public bool UseTxIfCompCorrection
        {
            get
            {
                return (m_SourceModule.UseIfCorrection && m_SourceModule.UseRfResponseCorrection && m_SourceModule.UseResidualErrorCorrection);
            }
            set
            {
                m_SourceModule.UseIfCorrection = value;
                m_SourceModule.UseRfResponseCorrection = value;
                m_SourceModule.UseResidualErrorCorrection = value;
                m_SourceModule.Apply();
                
            }
        }

        /// <summary>
        /// Stores two named source cal arrays, the loopback measurements first.
        /// </summary>
        public void StoreTxCalArrays()
        {          
            StoreCal("Source_LOOPBACK_MEASUREMENTS");   
            StoreCal("Source_PORT_HD1_SWITCHPOINT");
        }

        public void InitializeAbus()
        {
            // Not applicable to our module
        }

        /// <summary>
        /// Returns -1 for an unrecognised id, and 0 for the transceiver board, where no query is
        /// made. Otherwise it masks the board's revision to its low five bits; for example, 0x45
        /// gives 5.
        /// </summary>
        public int BoardHwRev(int hwId)
        {
            // find the board/module hardware revision
            IModule module;
            int boardNum;
            int hardwareRevision = 0;
            if (!GetModuleAndBoard(hwId, out module, out boardNum))
            {
                return -1;
            }

            if ( boardNum != TransceiverBoardNumber )
            {
                hardwareRevision = module.Service.GetBoardHardwareRevision(boardNum);
            }
            return hardwareRevision & 0x1F;
        }

        /// <summary>
        /// Returns null for an unrecognised id. Otherwise it returns the header text from the
        /// shared utility for that module and board.
        /// </summary>
        public string GetHeaderInfo(int hwId)
        {
            // get module and board for Rfio (M9420A...)
            IModule module;
            int boardNum;
            if (!GetModuleAndBoard(hwId, out module, out boardNum))
            {
                return null;
            }

            // use the shared module code
            return TRxModuleFactoryUtility.GetAssemblyHeader(module, boardNum);
        }

        /// <summary>
        /// Maps a hardware id to the source or receiver module and a board index. 0x88 and 0x89
        /// pick the source module, and 0x8a to 0x8d, 0xaf and 0xc1 pick the receiver. 0x8e returns
        /// at once with the receiver and TransceiverBoardNumber, skipping the index lookup. Any
        /// other id returns false with module null and board 0.
        /// </summary>
        private bool GetModuleAndBoard(int hwId, out IModule module, out int boardNum)
        {
            // default to no module
            module = null;
            boardNum = 0;

            switch (hwId)
            {
                case 0x88:
                case 0x89:
                    module = this.m_SourceModule;
                    break;
                case 0x8a:
                case 0x8b:
                case 0x8c:
                case 0x8d:
                case 0xaf:
                case 0xc1:
                    module = this.m_ReceiverModule;
                    break;
                case 0x8e:
                    module = this.m_ReceiverModule;
                    boardNum = TransceiverBoardNumber;
                    return true;
            }

            // could be null if no match to switch
            if (module != null)
            {
                // For the other matched ids, the board index comes from the utility lookup on the
                // chosen module and id.
                boardNum = TRxModuleFactoryUtility.GetBoardIndex(module, hwId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Guards Dispose, so a second call does nothing.
        /// </summary>
        bool _isSelfDisposed = false;

        /// <summary>
        /// Disposes the three helper drivers this object created, then drops every reference. The
        /// source and receiver modules belong to the transceiver and are only nulled, not disposed.
        /// After this, members that use these fields throw NullReferenceException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isSelfDisposed)
            {
                // Release all unmanaged stuff.
                m_InstrumentDriver.Dispose();
                m_IqWfmAnalyzer.Dispose();
                m_CrfsDriver.Dispose();

                if (Tx_HD1_LOOPBACK_Latches != null)
                    Tx_HD1_LOOPBACK_Latches = null;
                if (Tx_HD1_LOOPBACK_HIPWR_Latches != null)
                    Tx_HD1_LOOPBACK_HIPWR_Latches = null;
                if (Tx_HD2_LOOPBACK_Latches != null)
                    Tx_HD2_LOOPBACK_Latches = null;
                if (M9421A_Tx_HD2_LOOPBACK_Latches != null)
                    M9421A_Tx_HD2_LOOPBACK_Latches = null;
                if (Tx_HD2_LOOPBACK_HIPWR_Latches != null)
                    Tx_HD2_LOOPBACK_HIPWR_Latches = null;
                if (M9421A_Tx_HD2_LOOPBACK_HIPWR_Latches != null)
                    M9421A_Tx_HD2_LOOPBACK_HIPWR_Latches = null;

                m_InstrumentDriver = null;
                m_IqWfmAnalyzer = null;
                m_CrfsDriver = null;
                m_SourceModule = null;
                m_ReceiverModule = null;
                m_transceiverModule = null;
                mRfPathSettingTxLatches = null;

                _isSelfDisposed = true;
            }
        }



    }
}
