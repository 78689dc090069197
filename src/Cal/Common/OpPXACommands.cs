using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Common.IO;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Defines a programmatic interface abstraction to the PXA spectrum analyzer.
    /// </summary>
    public class PXA
    {
        /// <summary>
        /// VISA session handle supplied by the caller; this class neither opens nor closes it.
        /// </summary>
        private int vi;
        private string lastCommand;
        private bool isDebugPrintEnabled;
        public PXA( int session, int timeout )
            : this( session, false, timeout )
        {
        }

        public PXA(int session, bool reset, int timeout ) : this( session, reset, timeout, false, false )
        {}

        /// <summary>
        /// Every instance finishes construction with auto alignment off and DC input coupling,
        /// whatever reset and displayOff are.
        /// </summary>
        public PXA(int session, bool reset, int timeout, bool debugOn, bool displayOff)
        {
            this.isDebugPrintEnabled = debugOn;
            this.vi = session;
            // Set before the first command so the reset and setup writes already use this timeout.
            AgVisa32.viSetAttribute(vi, AgVisa32.VI_ATTR_TMO_VALUE, timeout);
            if (reset)
            {
                this.SendCommand("*RST");
            }
            // This causes problems when talking to remote PXAs.
            if (displayOff)
                SendCommand("DISP:ENAB OFF");
            else
                SendCommand("DISP:ENAB ON");
            SendCommand(":CAL:AUTO OFF");
            SendCommand(":INP:COUP DC");
        }

        /// <summary>
        /// VI_SUCCESS and VI_SUCCESS_MAX_CNT pass; a timeout and any other status throw, naming the
        /// last command sent.
        /// </summary>
        void CheckStatus(int status)
        {
            switch (status)
            {
                case AgVisa32.VI_SUCCESS:
                case AgVisa32.VI_SUCCESS_MAX_CNT:
                    return;
            }
            if( status == AgVisa32.VI_ERROR_TMO )
            {
                throw new Exception("VISA timeout error occurred. Last command is '" + this.lastCommand + "'. May need to change the VISA timeout attribute (VI_ATTR_TMO_VALUE).");
            }
            else
            {
                throw new Exception("VISA communiation error occurred. Last command is '" + this.lastCommand + "'. Error code '" + status.ToString() + "'.");
            }
        }

        public void SendCommand(string line)
        {
            // Each command gets a newline terminator and is sent as UTF-8.
            byte[] ioBuffer = new System.Text.UTF8Encoding().GetBytes(line + "\n");
            int count;
            CheckStatus(AgVisa32.viWrite(this.vi, ioBuffer, ioBuffer.Length, out count));
            // Updated only after the write succeeds, so a failed write reports the command sent
            // before it.
            this.lastCommand = line;
        }

        public string ReadResponse()
        {
            // One read of at most 1024 bytes; a longer response is not fully returned by this
            // call. Trailing CR and LF are removed.
            byte[] inBuffer = new byte[1024];
            int readSize;
            CheckStatus(AgVisa32.viRead(this.vi, inBuffer, 1024, out readSize));
            return new System.Text.UTF8Encoding().GetString(inBuffer, 0, readSize).TrimEnd('\r', '\n');
        }

        /// <summary>
        /// The whole buffer of count bytes is returned whatever readSize is; bytes past the read
        /// stay zero, so callers go by the block header, not the array length.
        /// </summary>
        internal byte[] ReadResponse(int count)
        {
            byte[] inBuffer = new byte[count];
            int readSize;
            CheckStatus(AgVisa32.viRead(this.vi, inBuffer, count, out readSize));
            return inBuffer;
        }

        private double CalcAtten(double expectedLevel)
        {
            // Assume IF gain is max.  Could instead set the ref to overmatch the
            // expected level.
            // This function calculates the attenuation setting appropriate for the expected signal level.
            // Note that we keep IFGain at Maximum, because:
            //  a) it's good idea to set any fixed gain to it's maximum.
            //  b) the other option (increasing the gain as the attenuation is decreased), would cause the noise floor to change.
            // so the attenuation calculation is:
            //  max signal level = ref level (-10dBm for 8600 use) - IF gain  
            //  where IF gain = 60 dB

            double atten = expectedLevel - -10;
            // Clamped to 0–70 dB: −20 dBm gives −10, raised to 0; 65 dBm gives 75, cut to 70.
            if (atten < 0)
                atten = 0;
            if (atten > 70)
                atten = 70;
            // Rounded up to an even dB value: −5 dBm gives 5, which becomes 6.
            atten = Math.Ceiling(atten / 2.0) * 2;
            return atten;
        }

        public bool AutoAlign
        {
            get
            {
                SendCommand(":CAL:AUTO?");
                // Only the exact response "ON" reads as true.
                return (ReadResponse() == "ON");
            }

            set
            {
                this.SendCommand(value ? ":CAL:AUTO ON" : ":CAL:AUTO OFF");
            }
        }

        /// <param name="timeout">Timeout in milliseconds</param>
        public bool Align(int timeout)
        {
            int oldTimeout;
            // The session timeout is swapped for this query only and restored once the response is
            // read.
            AgVisa32.viGetAttribute(this.vi, AgVisa32.VI_ATTR_TMO_VALUE, out oldTimeout);
            AgVisa32.viSetAttribute(this.vi, AgVisa32.VI_ATTR_TMO_VALUE, timeout);

            SendCommand(":CAL:ALL?");
            string result = ReadResponse();
            // Restore the old timeout.
            AgVisa32.viSetAttribute(this.vi, AgVisa32.VI_ATTR_TMO_VALUE, oldTimeout);

            // True only when the response starts with '0'; an empty response counts as failure.
            return result.Length > 0 && result[0] == '0';
        }

        public string[] GetErrors()
        {
            List<string> errors = new List<string>();
            // Queries until a response starts with "+0", collecting every other response in order;
            // the loop has no other exit except an exception from the read.
            while (true)
            {
                SendCommand(":SYST:ERR?");
                string resp = ReadResponse();
                if (resp.StartsWith("+0"))
                    break;
                errors.Add(resp);
            }
            if( errors.Count > 0)
                return errors.ToArray();
            else 
                return new string[0];
        }

        public string GetMaxBandwidthOption()
        {
            SendCommand("*OPT?");
            string resp = ReadResponse();
            // The first match in this order wins, so a response listing both B1Y and B1X gives
            // "B1Y"; no match gives an empty string.
            if (resp.Contains("B1Y"))
                return "B1Y";
            else if (resp.Contains("B1X"))
                return "B1X";
            else if (resp.Contains("B40"))
                return "B40";
            else
                return "";
        }

        public double GetMaxSampleRate ()
        {
            string option = this.GetMaxBandwidthOption();
            if (string.Equals(option, "B1Y"))
                return 200e6;
            else if( string.Equals(option, "B1X"))
                return 175e6;
            else if( string.Equals(option, "B40"))
                return 50e6;
            // No recognised option gives 0, which the second IQCapture rejects.
            return 0;
        }

		/// <summary>
		/// Returns measured power in dBm.
		/// </summary>
		/// <param name="frequency">Frequency, in Hertz.</param>
		/// <param name="expectedLevel">Expected level, in dBm.</param>
		/// <param name="precision">Measurement precision as a value from 1 through 5 (5 is most precise, but slowest).</param>
		public double RcvrPowerMeas(double frequency, double expectedLevel, int precision)
        {
            SendCommand(":COUP ALL");
            SendCommand(":INST:SEL BASIC");
            // Switches to the waveform measurement only when the current configuration does not
            // start with "WAV", skipping a reconfigure.
            SendCommand(":CONF?");
            if (!this.ReadResponse().StartsWith("WAV"))
                SendCommand(":CONF:WAV");
            SendCommand(":INIT:CONT OFF");
            SendCommand(":POW:MW:PATH MPB");
            SendCommand(":FREQ:CENTER " + frequency.ToString(CultureInfo.InvariantCulture));
            SendCommand(":DISP:WAV:VIEW RFEN");
            SendCommand(":DISP:WAV:VIEW:WIND:TRAC:Y:RLEV " + expectedLevel.ToString(CultureInfo.InvariantCulture) + "dBm");
            double atten = this.CalcAtten(expectedLevel);
            SendCommand(":POW:ATT " + atten.ToString(CultureInfo.InvariantCulture));
            // BANDWIDTH IS CAPPED AT 20% OF SAMPLING RATE - 200MSps HERE - 20MHz MAX BANDWIDTH
            string bandwidth = "";
            string sweeptime = "";
            // precision outside 1–5 falls to the default, 100 µs and 20 MHz. From the default
            // through precision 3 each step multiplies the sweep time by 10 and divides the
            // bandwidth by 10; 4 and 5 use 0.5 s with 2 kHz and 1 s with 0.2 kHz.
            switch (precision)
            {
                default:
                    sweeptime = "100us";
                    bandwidth = "20MHz";
                    break;
                case 1:
                    sweeptime = "1ms";
                    bandwidth = "2MHz";
                    break;
                case 2:
                    sweeptime = "10ms";
                    bandwidth = "200kHz";
                    break;
                case 3:
                    sweeptime = "100ms";
                    bandwidth = "20kHz";
                    break;
                case 4:
                    sweeptime = "0.5s";
                    bandwidth = "2kHz";
                    break;
                case 5:
                    sweeptime = "1s";
                    bandwidth = "0.2kHz";
                    break;
            }
            SendCommand(":WAV:SWE:TIME " + sweeptime);
            SendCommand(":WAV:DIF:FILT:TYPE FLAT");
            SendCommand(":WAV:DIF:BAND " + bandwidth);
            SendCommand(":WAV:AVER:TAC 1");
            SendCommand(":WAV:AVER OFF");
            SendCommand(":TRIG:WAV:SOUR IMM");
            // ASCII output so the response can be split on commas and parsed as text.
            SendCommand(":FORM:DATA ASC,8");

            SendCommand(":READ:WAV1?");
            string[] resultString = ReadResponse().Split(',');
            // The response needs at least seven fields, since fields 1 to 6 are all parsed; only
            // field 1, the average power, is returned and field 0 is skipped.
            double avgPower = double.Parse(resultString[1], CultureInfo.InvariantCulture);
            double trigCount = double.Parse(resultString[2], CultureInfo.InvariantCulture);
            double filteredTraceIdx = double.Parse(resultString[3], CultureInfo.InvariantCulture);
            double avgTrace3POI = double.Parse(resultString[4], CultureInfo.InvariantCulture);
            double trigTraceIdx = double.Parse(resultString[5], CultureInfo.InvariantCulture);
            double startTimestamp = double.Parse(resultString[6], CultureInfo.InvariantCulture);
            return avgPower;
        }

		/// <summary>
		/// Capture I/Q data at the specified point on the specified frequency.
		/// </summary>
		/// <param name="frequency">Frequency, in Hertz.</param>
		/// <param name="expectedLevel">Expected power level, in dBm.</param>
		/// <param name="sampleRate">Sample rate, in Hertz.</param>
		/// <param name="blockSize">Number of I/Q samples to capture.</param>
		/// <param name="averages">Number of averages.</param>
		/// <returns></returns>
		public Complex[] IQCapture(double frequency, double expectedLevel, double sampleRate, int blockSize, int averages)
        {
            // Only 0 and 2 are assigned here; 2 selects the EXT2 frame sync below.
            int triggerSource = 0;
            double timeSweep = blockSize / sampleRate;
            double frameLength = blockSize / sampleRate;
            double extTriggerDelay = 0e-6;
            // The sign of averages only picks the trigger delay, 5.1 µs when negative and 1.2 µs
            // when positive; its magnitude is the average count. With a magnitude of 0 or 1 the
            // sweep time stays unquantized and frame sync is off.
            if (Math.Abs(averages) > 1)
            {
                triggerSource = 2;
                // We need to make a slight adjustment to the sweep time to account for the fact that the PXA
                // calculates the capture time internally, and it does so in a way that could result in a slight
                // loss of samples.
                double capTimeQuantum = 0.2e-6;
                // Rounds down to a multiple of 0.2 µs: 1010 samples at 100 MSa/s is 10.1 µs, which
                // becomes 10 µs.
                timeSweep = (int)(timeSweep / capTimeQuantum) * capTimeQuantum;
                // Also it is a float so need to add a fudge factor to nudge it past rounding errors?
                double capTimeFudge = 1e-13;
                timeSweep = timeSweep + capTimeFudge;
                // We need to delay a few microseconds before beginning capture.
                extTriggerDelay = averages < 0 ? 5.1e-6 : 1.2e-6;
            }
            averages = Math.Abs(averages);
            SendCommand(":COUP ALL");
            SendCommand(":INST:SEL BASIC");
            SendCommand(":CONF?");
            if (!this.ReadResponse().StartsWith("WAV"))
                SendCommand(":CONF:WAV");
            SendCommand(":INIT:CONT OFF");
            SendCommand(":POW:MW:PATH MPB");
            SendCommand(":DISP:WAV:VIEW RFEN");
            SendCommand(":DISP:WAV:VIEW:WIND:TRAC:Y:RLEV " + expectedLevel.ToString(CultureInfo.InvariantCulture) + "dBm");
            double atten = this.CalcAtten(expectedLevel);
            SendCommand(":POW:ATT " + atten.ToString(CultureInfo.InvariantCulture));
            SendCommand(":FREQ:CENTER " + frequency.ToString(CultureInfo.InvariantCulture));
            SendCommand(":WAV:DIF:FILT:TYPE FLAT");
            SendCommand(":WAV:SRAT " + sampleRate.ToString(CultureInfo.InvariantCulture));
            SendCommand(":WAV:SWE:TIME " + timeSweep.ToString(CultureInfo.InvariantCulture));
            SendCommand(":WAV:AVER:TAC " + averages.ToString());
            SendCommand(":TRIG:WAV:SOUR FRAM");
            SendCommand(":TRIG:FRAM:PER " + frameLength.ToString(CultureInfo.InvariantCulture));
            SendCommand(":TRIG:FRAM:OFFS 0");
            SendCommand(":TRIG:FRAM:DEL " + extTriggerDelay.ToString(CultureInfo.InvariantCulture));
            switch (triggerSource)
            {
                case 1:
                    SendCommand(":TRIG:FRAM:SYNC EXT1");
                    SendCommand(":TRIG:FRAM:DEL:STAT ON");
                    SendCommand(":TRIG:EXT1:LEV 1.5 V");
                    break;
                case 2:
                    SendCommand(":TRIG:FRAM:SYNC EXT2");
                    SendCommand(":TRIG:FRAM:DEL:STAT ON");
                    SendCommand(":TRIG:EXT2:LEV 1.5 V");
                    break;
                default:
                    SendCommand(":TRIG:FRAM:SYNC OFF");
                    SendCommand(":TRIG:FRAM:DEL:STAT OFF");
                    break;
            }
            SendCommand(":FORM:DATA REAL,64");
            // Byte order follows the host so BitConverter reads the values directly.
            SendCommand(":FORM:BORD " + ( BitConverter.IsLittleEndian ? "SWAP": "NORM" ) );
            SendCommand(":READ:WAV0?");

            // Room for a 20-byte header plus blockSize + 1 samples of 16 bytes: 1000 samples need
            // 20 + 1001·16 = 16036 bytes.
            byte[] inBuffer = this.ReadResponse( 20 + (blockSize + 1) * 8 * 2 );
            int index = 0;
            // The data arrives as an IEEE 488.2 definite-length block: a '#', one digit giving how
            // many length digits follow, then the byte count. "#516000" means 5 digits, 16000
            // bytes, 1000 samples.
            char discardChar = (char)inBuffer[index++];
            int arrayDataHeaderCharCount = int.Parse(((char)inBuffer[index++]).ToString());
            int arrayDataSegmentByteCount = 0;
            for (int i = 0; i < arrayDataHeaderCharCount; i++)
            {
                arrayDataSegmentByteCount = arrayDataSegmentByteCount * 10 + int.Parse(((char)inBuffer[index++]).ToString());
            }
            // Sixteen bytes per sample: an 8-byte real part followed by an 8-byte imaginary part.
            int arrayDataDoubleCount = arrayDataSegmentByteCount / 8 / 2;
            Complex[] iqData = new Complex[arrayDataDoubleCount];
            for (int i = 0; i < arrayDataDoubleCount; i++)
            {
                double realData = BitConverter.ToDouble(inBuffer, index);
                index += 8;
                double imagData = BitConverter.ToDouble(inBuffer, index);
                index += 8;
                iqData[i] = new Complex(realData, imagData);
            }
            return iqData;
        } // end IQCapture

		/// <summary>
		/// Capture I/Q data at the specified point on the specified frequency.
		/// </summary>
		/// <param name="frequency">Frequency, in Hertz.</param>
		/// <param name="expectedLevel">Expected power level, in dBm.</param>
		/// <param name="sampleRate">Sample rate, in Hertz.</param>
		/// <param name="blockSize">Number of I/Q samples to capture.</param>
		/// <param name="averages">Number of averages.</param>
		/// <param name="triggerDelay">External trigger delay in seconds. This is typically no more than about 2us.</param>
		/// <param name="settingFreeze">Freeze the PXA's settings after the first capture.</param>
		public Complex[] IQCapture(double frequency, double expectedLevel, double sampleRate, int blockSize, int averages, double triggerDelay, bool settingFreeze)
        {
            // Positive averages use frame triggering with 64-bit samples; negative averages switch
            // to packet mode, reading |averages| consecutive captures from one EXT2-triggered
            // sweep as 32-bit samples and averaging them.
            bool useFrame = true;
            // For the case of phase noise measurements, the averages parameter is used to vary the time offset in the i/q stream
            // this needs to be turned on and starts with a negative sign, sets number of packets in i/q return stream
            int triggerSource = 0;
            double maxSampleRate = this.GetMaxSampleRate();
            // Requires a maximum rate of at least 175 MSa/s; B40 or no option throws.
            if (maxSampleRate < 175e6)
            {
                throw new Exception("PXA wideband option (B1X or B1Y) not installed.");
            }
            // We only support 175 MSa/s.
            sampleRate = Math.Min(maxSampleRate, sampleRate);
            double timeSweep = blockSize / sampleRate;
            double frameLength = blockSize / sampleRate;
            double captureTime = blockSize / sampleRate;
            int numPackets = 1;
            int readBlocks = averages;
            int storeBlockSize = blockSize;
            // Packet mode example: blockSize 1000 at 200 MSa/s with averages −10 gives a 5 µs
            // capture and a 55 µs sweep covering 11 captures.
            if (averages < 0)
            {

                useFrame = false;
                averages = -1 * averages;
                readBlocks = 1;
                numPackets = averages;
                timeSweep = (numPackets + 1) * captureTime;
                // Using sample rates (such as 100MHz) can result in being unable to acquire all captured
                // I/Q samples. Limiting to 1.75 * (1024 - 1/8) is the most we can handle.
                if ((int)(timeSweep * sampleRate) > 3999900)
                {
                    // Above 3999900 samples the packet count is cut: blockSize 100000 gives
                    // floor(39.999) − 1 = 38 packets and a sweep of 39 captures, 3.9 million
                    // samples.
                    numPackets = (int)(Math.Floor(3.9999e+6 / storeBlockSize) - 1);
                    timeSweep = (numPackets + 1) * captureTime;

                }
            }
            // Only positive averages above 1 get here; they switch to EXT2 frame sync and a
            // quantized sweep time.
            if (readBlocks > 1)
            {
                triggerSource = 2;
                // We need to make a slight adjustment to the sweep time to account for the fact that the PXA
                // calculates the capture time internally, and it does so in a way that could result in a slight
                // loss of samples. NOTE: this quantum and the slight "fudge" added below are interdependent, as the
                // fudging is to compensate for the quantization.
                double capTimeQuantum = GetCaptureTimeQuantum(sampleRate);
                timeSweep = (int)(timeSweep / capTimeQuantum) * capTimeQuantum;
                // Also it is a float so need to add a fudge factor to nudge it past rounding errors?
                double capTimeFudge = 1e-13;
                timeSweep = timeSweep + capTimeFudge;
            }
            // With settingFreeze the coupling mode, measurement selection, reference level and
            // attenuation keep the values from the previous call; frequency, rate, sweep and
            // trigger are sent every time.
            if (!settingFreeze)
                SendCommand(":COUP ALL");
            if (!settingFreeze)
            {
                SendCommand(":INST:SEL BASIC");
                SendCommand(":CONF?");
                if (!this.ReadResponse().StartsWith("WAV"))
                    SendCommand(":CONF:WAV");
            }

            // AC coupling, since the phase noise measurement was triggering on carrier oscillations when
            // a frequency near a passband edge was selected.
            SendCommand(":INP:COUP AC");

            // From here on the input stays AC-coupled: nothing in this class sets DC again after
            // construction.
            SendCommand(":INIT:CONT OFF");
            SendCommand(":POW:MW:PATH MPB");
            SendCommand(":DISP:WAV:VIEW RFEN");
            if (!settingFreeze)
            {
                SendCommand(":DISP:WAV:VIEW:WIND:TRAC:Y:RLEV " + expectedLevel.ToString(CultureInfo.InvariantCulture) + "dBm");
            }
            if (!settingFreeze)
            {
                double atten = this.CalcAtten(expectedLevel);
                SendCommand(":POW:ATT " + atten.ToString(CultureInfo.InvariantCulture));
            }
            SendCommand(":FREQ:CENTER " + frequency.ToString(CultureInfo.InvariantCulture));

            SendCommand(":WAV:DIF:FILT:TYPE FLAT");
            SendCommand(":WAV:SRAT " + sampleRate.ToString(CultureInfo.InvariantCulture));
            SendCommand(":WAV:SWE:TIME " + timeSweep.ToString(CultureInfo.InvariantCulture));
            SendCommand(":WAV:AVER:TAC " + readBlocks.ToString());
            if (useFrame)
            {
                SendCommand(":TRIG:WAV:SOUR FRAM");
                SendCommand(":TRIG:FRAM:PER " + frameLength.ToString(CultureInfo.InvariantCulture));
                SendCommand(":TRIG:FRAM:OFFS 0");
                SendCommand(":TRIG:FRAM:DEL " + triggerDelay.ToString(CultureInfo.InvariantCulture));

                switch (triggerSource)
                {
                    case 1:
                        SendCommand(":TRIG:FRAM:SYNC EXT1");
                        SendCommand(":TRIG:FRAM:DEL:STAT ON");
                        SendCommand(":TRIG:EXT1:LEV 1.5 V");
                        break;
                    case 2:
                        SendCommand(":TRIG:FRAM:SYNC EXT2");
                        SendCommand(":TRIG:FRAM:DEL:STAT ON");
                        SendCommand(":TRIG:EXT2:LEV 1.5 V");
                        break;
                    default:
                        SendCommand(":TRIG:FRAM:SYNC OFF");
                        SendCommand(":TRIG:FRAM:DEL:STAT OFF");
                        break;
                }
                SendCommand(":FORM:DATA REAL,64");
            }
            else
            {
                // Packet mode triggers straight from EXT2 with triggerDelay and uses 32-bit
                // floats, 8 bytes per sample.
                SendCommand(":TRIG:WAV:SOUR EXT2");
                SendCommand(":TRIG:EXT2:DEL " + triggerDelay.ToString(CultureInfo.InvariantCulture));
                SendCommand(":TRIG:EXT2:DEL:STAT ON");
                SendCommand(":TRIG:EXT2:LEV 1.5 V");
                SendCommand(":FORM:DATA REAL,32");
            }
            SendCommand(":FORM:BORD " + (BitConverter.IsLittleEndian ? "SWAP" : "NORM"));
            SendCommand(":READ:WAV0?");
            // Sized for 16 bytes per sample, which also covers the 8-byte samples of packet mode.
            byte[] resultString = this.ReadResponse(20 + (blockSize + 1) * numPackets * 8 * 2);
            int index = 0;
            char discardChar = (char)resultString[index++];
            int arrayDataHeaderCharCount = int.Parse(((char)resultString[index++]).ToString());
            int arrayDataSegmentByteCount = 0;
            for (int i = 0; i < arrayDataHeaderCharCount; i++)
            {
                arrayDataSegmentByteCount = arrayDataSegmentByteCount * 10 + int.Parse(((char)resultString[index++]).ToString());
            }
            Complex[] iqData;
            // Frame mode takes the sample count from the block header, so the result length can
            // differ from blockSize.
            if (useFrame)
            {
                int arrayDataDoubleCount = arrayDataSegmentByteCount / 8 / 2;
                iqData = new Complex[arrayDataDoubleCount];
                for (int i = 0; i < arrayDataDoubleCount; i++)
                {
                    double realData = BitConverter.ToDouble(resultString, index);
                    index += 8;
                    double imagData = BitConverter.ToDouble(resultString, index);
                    index += 8;
                    iqData[i] = new Complex(realData, imagData);
                }
            }
            else
            {
                // The header byte count is not used here; exactly numPackets × blockSize float
                // pairs are read from the start of the data. Sample i becomes the mean of samples
                // i, i + blockSize, …, i + (numPackets − 1)·blockSize, and the last capture of the
                // sweep is not read.
                int arrayDataDoubleCount = arrayDataSegmentByteCount / 8 / 2;
                // The result always has blockSize samples in this mode.
                iqData = new Complex[storeBlockSize];
                for (int p = 0; p < numPackets; p++)
                {
                    for (int i = 0; i < storeBlockSize; i++)
                    {
                        double realData = BitConverter.ToSingle(resultString, index);
                        index += 4;
                        double imagData = BitConverter.ToSingle(resultString, index);
                        index += 4;
                        iqData[i] += new Complex(realData, imagData);
                    }
                }
                for (int i = 0; i < storeBlockSize; i++)
                {
                    iqData[i] /= (double)numPackets;
                }
            }
            return iqData;
        } // end IQCapture

        private double GetCaptureTimeQuantum(double sampleRate)
        {
            // The rate is rounded to whole MHz first, so 175.4e6 counts as 175. The quantum is
            // 1/(g·1e6) s for the returned value g: g = 5 gives 0.2 µs.
            long rate = (long)Math.Round(sampleRate / 1e6);
            long modgcd = Dsp.Gcd(30, rate);
            return 1.0 / (modgcd * 1e6);
        }

    }
}
