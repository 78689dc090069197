using System;
using System.Globalization;
using System.Text;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    #region class USBPwrSensor
    public class USBPwrSensor
    {
        #region PwrSensor Local Variables
        /// <summary>Resource Manager session</summary>
        public int rm;
        /// <summary>instrument session</summary>
        public int vi;
        /// <summary>Used to indicate whether instrument is an E-Series or U2000 series</summary>
        public bool mIsEPM = true;
        /// <summary>mConfigState indicates that pm has been configured.  
        /// must be re-configured if anything has changed such as the averaging.  
        /// Sensor configuration only done during initialization and changes.
        /// </summary>
        private pm_ConfigState mConfigState;
        private double mLastPower = -9876;
        private double mLastAccuracy = 88;
        private double mLastFreq = -132; 
        #endregion

        #region Local Methods
        // C'tor
        public USBPwrSensor(int session)
        {
            this.vi = session;
        }

        /// <summary>
        /// Convert a string to a UTF8Encoded byte array 
        /// </summary>
        private byte[] StrToBytes(string str)
        {
            return new UTF8Encoding().GetBytes(str);
        }


        /// <summary>
        /// Used to zero the power sensor.  
        /// 
        /// To be used BEFORE attaching the sensors head to the interface 
        /// to be measured.
        /// </summary>
        public void Zero(bool external)
        {
            int retCount;
            string myBuffer;
            byte[] tx_buffer;
            // Clear the device
            tx_buffer = StrToBytes("\n*CLS\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // Reset instrument
            tx_buffer = StrToBytes("*RST\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            mLastPower = -9876;
            mLastAccuracy = 88;
            mLastFreq = -132;
            mConfigState = pm_ConfigState.pm_NotConfigured;

            if (external)
            {
                tx_buffer = StrToBytes("CAL:ZERO:TYPE EXT\n");
            }
            else
            {
                tx_buffer = StrToBytes("CAL:ZERO:TYPE INT\n");
            }

            // set zero type
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // initialize zero operation
            tx_buffer = StrToBytes("CAL:ZERO:AUTO ONCE\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);

            do
            {
                tx_buffer = StrToBytes("*OPC?\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                if (AgVisa32.viRead(vi, out myBuffer, 1024) < AgVisa32.VI_SUCCESS)
                {
                    throw new Exception("The power sensor did not answer while zeroing.");
                }
            } while (myBuffer.Trim().TrimStart('+') != "1");

            tx_buffer = StrToBytes("CAL:ZERO:TYPE INT\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
        }

        /// <summary>
        /// Measures power, using the EPM or the U2004 routine depending on the instrument.
        /// </summary>
        public double PowerMeas(double freq, double expected_level, double accuracy)
        {
            // If we haven't configured the power sensor yet, do the config now:
            // -- we always need to know whether this is an EPM or U2004...
            if                    (mConfigState == pm_ConfigState.pm_NotConfigured)
            {
                int retCount;
                byte[] tx_buffer = StrToBytes("*IDN?\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                string Response;
                AgVisa32.viRead(vi, out Response, 1024);
                // check the instrument string for an EPM series meter
                if (Response.Contains("N1913") || Response.Contains("N1914")
                    || Response.Contains("E4418B") || Response.Contains("E4419B"))
                {
                    mIsEPM = true;
                }
                else
                {
                    // U2000 series sensor
                    mIsEPM = false;
                }
            }

            if                    (mIsEPM)
            {
                return PowerMeasEPM(freq, expected_level, accuracy);
            }
            else
            {
                return PowerMeasU2004(freq, expected_level, accuracy);
            }

        }//PowerMeas

        /// <summary>
        /// Takes a single power measurement with a U2000 series sensor.
        /// </summary>
        public double PowerMeasU2004(double freq, double expected_level, double accuracy)
        {
            int retCount;
            byte[] tx_buffer;

            // if we get a -999 level, then it's time to shut down the meter!
            if                    (expected_level < -999)
            {
                // Clear the device
                tx_buffer = StrToBytes("\n*CLS\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // Reset instrument
                tx_buffer = StrToBytes("*RST\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);

                // ...and go back to normal!
                return -999;
            }            // if                  -999

            // If it's too high, we need to calibrate:
            if                    (expected_level > 999)
            {
                // Calibrate the power sensor
                Zero(false);
                return 999;
            }            // if                  too hot

            // read out any errors so they don't pop up later:
            tx_buffer = StrToBytes("SYST:ERR?\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            string rx;
            // read it and ignore it
            AgVisa32.viRead(vi, out rx, 1024);

            // names for commands to the dynamic measurement setting section:
            StringBuilder FetchCommand = new StringBuilder();

            FetchCommand.Append("CONF:POW:AC ");
            FetchCommand.Append((int)Math.Round(expected_level));
            FetchCommand.Append(", ");
            FetchCommand.Append((int)Math.Round(accuracy));
            FetchCommand.Append('\n');			// return response

            // Set normal frequency, high range, and then immediately get a reading. 
            // We will use this value if the level is high, since the filter is already done
            tx_buffer = StrToBytes(FetchCommand.ToString());
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // Configure the power meter:
            tx_buffer = StrToBytes(":FREQ " + ((freq * 1e-6).ToString("F1", CultureInfo.InvariantCulture)) + " MHz\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // decide which range we should be in:
            tx_buffer = expected_level < -10 ? StrToBytes("SENS:POW:AC:RANG 0\n") : StrToBytes("SENS:POW:AC:RANG 1\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // now take our measurement...
            tx_buffer = StrToBytes("INIT:IMM\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            // and read the value:
            tx_buffer = StrToBytes("FETC?\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            for                   (int i = 0; i < 20; i++)
            {
                if                (0 == AgVisa32.viRead(vi, out rx, 1024))
                {
                    // exit when we get the command response...
                    break;
                }
            }            // for                  i

            double ret = 1000;
            try { ret = Convert.ToDouble(rx, CultureInfo.InvariantCulture); }
            catch // trap for Bad Value exception
            {
                // read out any errors so they don't pop up later:
                tx_buffer = StrToBytes("*CLS\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            }
            return ret;
        }//PowerMeasU2004

        /// <summary>
        /// Takes up to two measurements with an EPM series meter;
        /// the measurement is repeated while the reading is 37 dBm or above.
        /// </summary>
        public double PowerMeasEPM(double freq, double expected_level, double accuracy)
        {
            int retCount;
            byte[] tx_buffer;

            // if we get a -999 level, then it's time to shut down the meter!
            if                    (expected_level < -999)
            {
                // Clear the device
                tx_buffer = StrToBytes("\n*CLS\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // Reset instrument
                tx_buffer = StrToBytes("*RST\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);

                mLastPower = -9876;
                mLastAccuracy = 88;
                mLastFreq = -123;
                mConfigState = pm_ConfigState.pm_NotConfigured;
                // ...and go back to normal!
                return -999;
            }            // if                  -999

            // read out any errors so they don't pop up later:
            tx_buffer = StrToBytes("SYST:ERR?\n");
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
            string rx;
            // read it and ignore it
            AgVisa32.viRead(vi, out rx, 1024);

            // check to see if the accuracy or expected power has changed from last setting:
            // In v1.06, need different config for U2004 and EPM!
            if                    (accuracy != mLastAccuracy || expected_level != mLastPower)
            {
                // EPM-P or EPM-E SERIES: 
                // we need to reconfigure using a different command string
                StringBuilder FetchCommand = new StringBuilder();
                FetchCommand.Append("CONF:POW:AC ");
                FetchCommand.Append((int)Math.Round(expected_level));
                FetchCommand.Append(", ");
                FetchCommand.Append((int)Math.Round(accuracy));
                FetchCommand.Append('\n');			// return response

                // Set normal frequency, high range, and then immediately get a reading. 
                // We will use this value if the level is high, since the filter is already done
                tx_buffer = StrToBytes(FetchCommand.ToString());
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);

                // reset # averages if necessary
                if                (mIsEPM)
                {
                    SetNumAvgs(expected_level, accuracy);
                }
                mLastAccuracy = accuracy;
            }
            if                    (mLastFreq != freq)
            {
                StringBuilder FreqCommand = new StringBuilder();
                FreqCommand.Append(":FREQ ");
                FreqCommand.Append(freq.ToString(CultureInfo.InvariantCulture));
                FreqCommand.Append("\n");
                tx_buffer = StrToBytes(FreqCommand.ToString());
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                mLastFreq = freq;
            }
            if                    (mIsEPM && (mConfigState != pm_ConfigState.pm_ConfiguredAsEpm))
            {
                // Do one-time setup command for EPM series - turn ON autoranging, 
                // which must be done first because averaging command depends on the range:
                StringBuilder RangeCommand = new StringBuilder();
                RangeCommand.Append(":SENS:POWER:AC:RANGE:AUTO ON");
                RangeCommand.Append("\n");
                tx_buffer = StrToBytes(RangeCommand.ToString());
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // now set # averages to 4
                StringBuilder AvgCommand = new StringBuilder();
                AvgCommand.Append(":SENS:AVER:COUN 4");
                AvgCommand.Append("\n");
                tx_buffer = StrToBytes(AvgCommand.ToString());
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // turn ON settling detect to speed up range-setting:
                tx_buffer = StrToBytes(":SENS:AVER:SDET ON\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                mConfigState = pm_ConfigState.pm_ConfiguredAsEpm;
            }

            if                    (expected_level != mLastPower)
            {
                // decide which range we should be in:
                tx_buffer = expected_level < -10 ? StrToBytes("SENS:POW:AC:RANG 0\n") : StrToBytes("SENS:POW:AC:RANG 1\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // E-Series: set # averages manually
                if                (mIsEPM)
                {
                    SetNumAvgs(expected_level, accuracy);
                }
                mLastPower = expected_level;
            }

            // Local vars for keeping track of progress and temporary result:
            int count = 0;
            double curRes = 1000;

            // Loop here at most twice: 
            // a reading below 37 ends the loop, otherwise the range is fixed and we measure again
            for                   (; count < 2; count++)
            {
                // now take our measurement...
                tx_buffer = StrToBytes("INIT:IMM\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                // and read the value:
                tx_buffer = StrToBytes("FETC?\n");
                AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                for                   (int i = 0; i < 20; i++)
                {
                    if                (0 == AgVisa32.viRead(vi, out rx, 1024))
                    {
                        // exit when we get the command response...
                        break;
                    }
                }            // for                  i

                // make sure you can convert the return value:
                curRes = 1000;
                try
                {
                    curRes = Convert.ToDouble(rx, CultureInfo.InvariantCulture);
                }
                catch // trap for Bad Value exception
                {
                    // read out any errors so they don't pop up later:
                    tx_buffer = StrToBytes("\n*CLS\n");
                    AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                }

                // now check for problems:
                if                (curRes < 37)
                {
                    break;
                }

                // our reading is out of range -- let's try again!
                if                (expected_level > -11)
                {
                    // Switch to range 1 since we got an invalid reading at this expected level:
                    tx_buffer = StrToBytes("SENS:POW:AC:RANG 1\n");
                    AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
                }

            }            // for                  count 

            return curRes;
        }//PowerMeasEPM

        /// <summary>
        /// Sets the number of averages for an E-Series power sensor.  
        /// This overrides the auto-averaging that happens on new instruments, 
        /// since we want to make sure the measurements are done correctly. 
        /// </summary>
        public void SetNumAvgs(double expectedPower, double resolution)
        {
            // default value -- 1
            int numAv = 1;
            // resolution should be in dB -- if < 1, assume it's in linear ratio
            if                    (resolution < 1)
            {
                if      (resolution > 0.09)
                {
                    resolution = 2;
                }
                else if (resolution > 0.009)
                {
                    resolution = 3;
                }
                else
                {
                    resolution = 4;
                }

            }

            // limit it:
            int index = (int)(Math.Round(resolution) - 1);
            if                    (index > 3)
            {
                index = 3;
            }
            if                    (index < 0)
            {
                index = 0;
            }

            if                    (expectedPower > 10)
            {
                // we need to get the high power down because it can cause 
                // spurs to be elevated above levels that are correct - average both sweeps...
                numAv = Convert.ToInt32(new int[] { 1, 1, 1, 4 }.GetValue(index));
            }
            else if               (expectedPower > 2)
            {
                numAv = Convert.ToInt32(new int[] { 1, 1, 4, 16 }.GetValue(index));
            }
            else if               (expectedPower > -4)
            {
                numAv = Convert.ToInt32(new int[] { 1, 1, 8, 32 }.GetValue(index));
            }
            else if               (expectedPower > -10)
            {
                numAv = Convert.ToInt32(new int[] { 1, 4, 16, 128 }.GetValue(index));
            }
            else
            {
                numAv = Convert.ToInt32(new int[] { 1, 16, 64, 128 }.GetValue(index));
            }
            byte[] tx_buffer;
            int retCount;
            // build the averages command
            StringBuilder s = new StringBuilder();
            s.Append(":SENS:AVER:COUN ");
            s.Append(numAv.ToString());
            s.Append("\n");				// return response
            tx_buffer = StrToBytes(s.ToString());
            AgVisa32.viWrite(vi, tx_buffer, tx_buffer.Length, out retCount);
        }//SetNumAvgs
        #endregion

        private enum pm_ConfigState { pm_NotConfigured, pm_ConfiguredAsEpm, pm_ConfiguredAsU2004 }
    }
    #endregion PwrSensor Class
}
