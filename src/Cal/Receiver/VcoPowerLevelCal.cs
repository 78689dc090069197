/*
 * Keeps a table of LO frequencies, each paired with a second-LO attenuation in 0.5 dB units, and
 * answers lookups against it through QueryLoAttenuation and QueryFinalLOAttenuation. The table is
 * loaded from the CSV defaults, stored with the calibration bytes, and shown as DataSet table
 * number 1, whose update methods write straight back into the array. Align tunes the table on the
 * hardware. It reads the second-LO power node at two anchor frequencies and draws a straight line
 * through them. Then, for each entry between the anchors, it steps the attenuator until the
 * reading sits near that line. Other option values run measurement sweeps that only save CSV text.
 * m_LoAttCofig must be filled, by FinishConstruction or Deserialize, before any lookup or table
 * call.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Agilent.ModularInstruments;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.ModularInstruments.Core.Events;
    using Agilent.ModularInstruments.Core.Utility;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

    /// <summary>
    /// Vco Power level calibration
    /// </summary>
    [Serializable]
    public class VcoPowerLevelCal : BaseCal
    {
        #region Fields
        /// <summary>
        /// store attenuation for all LO band
        /// </summary>
        private LOAttenuationBandConfiguration[] m_LoAttCofig;

        /// <summary>
        /// Keeps track of the version of this file (not exposed)
        /// </summary>
        private int m_fileVersion;

        /// <summary>
        /// limits on what the module can do
        /// </summary>
        [NonSerialized]
        private PropertyLimits<double> m_Limits_LoAtt_dB = new PropertyLimits<double>(0, 31.5); 
        #endregion

        #region Constructor and Initializer

        /// <summary>
        /// Initializes a new instance of the VcoPowerLevelCal class
        /// </summary>
        public VcoPowerLevelCal()
        {
        }

        /// <summary>
        /// Init property when constructed
        /// </summary>
        protected override void InitializeProperties()
        {
            // DataSource starts as Default and TimeStamp as the construction time; a completed
            // Align run replaces both and also records the receiver temperature.
            this.Name = "VcoPowerLevel";
            this.ID = 2;
            this.Version = 1;
            this.DataSource = CalDataSources.Default;
            this.TimeStamp = DateTime.Now;
            this.DataSize = 0;
            this.Temperature = 0;
        }

        /// <summary>
        /// Init align option
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            // Align gets this object back through its AlignmentOptionsBase parameter and casts it
            // with "as", so the options created here must stay of this type or opt would be null
            // there.
            this.AlignOptions = new VcoPowerLevelAlignmentOptions();
        }

        /// <summary>
        /// Init NoNserilized object
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            this.m_dataSet = null;
            // The limits are NonSerialized, so they are rebuilt here instead of coming from the
            // serialized bytes; every attenuation written through the table update methods is
            // clipped to this 0 to 31.5 range, the same span AdjustAttenuator steps within.
            this.m_Limits_LoAtt_dB = new PropertyLimits<double>(0, 31.5);
        }

        /// <summary>
        /// Init construction
        /// </summary>
        public override void FinishConstruction()
        {
            // The CSV defaults are loaded only when no table exists yet, so a table restored from
            // calibration bytes keeps its aligned values; every lookup and table method indexes
            // m_LoAttCofig directly, so this method or Deserialize must run before them.
            if (this.m_LoAttCofig == null)
            {
                m_LoAttCofig = this.InitializeLOAttCfgFromFile();
            }
        }

        /// <summary>
        /// Nothing here yet,still need it
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            // Nothing here yet
        }
        #endregion

        #region Serializaion

        /// <summary>
        /// Serialize it
        /// </summary>
        /// <returns></returns>
        internal override byte[] Serialize()
        {
            // The whole object is written, including m_LoAttCofig with its aligned attenuations;
            // NonSerialized fields such as the attenuation limits are left out and rebuilt by
            // InitializeNonSerializedObjects.
            var stream = new MemoryStream();
            ObjectFormatter.Serialize(stream, this);
            // return the byte array
            return stream.ToArray();
        }

        /// <summary>
        /// Deserialize it 
        /// </summary>
        /// <param name="data">data to deserialize</param>
        /// <returns>VcoPowerLevelCal object</returns>
        internal static VcoPowerLevelCal Deserialize(byte[] data)
        {
            // Attempt to deserialize the data
            MemoryStream stream = new MemoryStream(data);
            // The "as" cast gives null when the bytes hold some other type, and that null is
            // returned without the follow-up steps below.
            var ret = ObjectFormatter.Deserialize(stream) as VcoPowerLevelCal;
            if (ret != null)
            {
                ret.OnDeserialized();
                // Data stored without a table gets the CSV defaults, the same fallback
                // FinishConstruction uses, so lookups on a deserialized object always have an
                // array to index.
                if (ret.m_LoAttCofig == null)
                    ret.m_LoAttCofig = ret.InitializeLOAttCfgFromFile();
             }

            return ret;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Feed limiter module frequency,and get second lo attenuation.
        /// </summary>
        /// <param name="loFrequency">LO frequency</param>
        /// <param name="error">error margin.no neccerry stand for VCO frequency error,it can be a array boundary checking or any else</param>
        /// <returns>2ndLo attenuation</returns>
        public double QueryLoAttenuation(double loFrequency, double error)
        {
            // The sign of error does not matter; GotAttenuation takes its absolute value and moves
            // every band boundary down by that amount.
            double value = this.GotAttenuation(loFrequency, error);
            return value;
        }

        /// <summary>
        /// Feed LO frequency,and get second lo attenuation.
        /// caution:return value is 2 times the LO attenuation
        /// </summary>
        /// <param name="loFrequency"></param>
        /// <param name="error">error margin.no neccerry stand for VCO frequency error,it can be a array boundary checking or any else</param>
        /// <returns>2ndLo attenuation </returns>
        internal int QueryFinalLOAttenuation(double loFrequency, double error)
        {
            // Turns dB into a count of 0.5 dB steps, the integer unit that Set2ndLOAtt is given in
            // this class. For example, 12.3 dB / 0.5 = 24.6, which rounds to 25. Math.Round
            // defaults to banker's rounding, so 12.25 dB gives 24.5, which rounds to the even
            // value 24.
            int value = (int)Math.Round(this.QueryLoAttenuation(loFrequency, error) / 0.5);
            return value;
        }

        /// <summary>
        /// Get attenuationfield according to frequency
        /// </summary>
        /// <param name="frequency">specify frequency</param>
        /// <param name="error">error margin,use abs</param>
        /// <returns>attenuation value</returns>
        private double GotAttenuation(double frequency, double error)
        {
            // Each entry covers the span from its own frequency up to the next entry's frequency.
            // The table must be non-empty, because index 0 is read unconditionally, and must be in
            // ascending frequency order for the search below to pick the right band.
            double value = 0;
            // AdjustAttenuator passes the LO frequency minus the normalized VCO frequency, which
            // can be negative, so only the magnitude is used as the shift.
            error = Math.Abs(error);
            // Frequencies below the first shifted boundary clamp to the first entry's attenuation.
            if (frequency < m_LoAttCofig[0].Frequency - error)
            {
                value = m_LoAttCofig[0].Attenuation;
            }
            else if (frequency >= m_LoAttCofig.Last().Frequency - error)
            {
                // Frequencies at or above the last shifted boundary clamp to the last entry's
                // attenuation.
                value = m_LoAttCofig.Last().Attenuation;
            }
            else
            {
                // Here the frequency lies between the first and last shifted boundaries, so a
                // match is found before i + 1 passes the end. Example with entries at 1.5e9, 1.6e9
                // and 1.7e9 and error 2e6: a frequency of 1.599e9 is at or above 1.598e9 and below
                // 1.698e9, so the 1.6e9 entry's attenuation is returned.
                for (int i = 0; i < m_LoAttCofig.Length; i++)
                {
                    if (frequency >= m_LoAttCofig[i].Frequency - error && frequency < m_LoAttCofig[i + 1].Frequency - error)
                    {
                        value = m_LoAttCofig[i].Attenuation;
                        break;
                    }
                   }
            }
            return value;
        }

        #endregion

        #region Align

        /// <summary>
        /// Align Vco Power level
        /// </summary>
        /// <param name="exec">Execution Engine</param>
        /// <param name="resources">drivers to align</param>
        /// <param name="options">For unalgined module , App will prepare options,Otherwise, call Read in Options after ModuleDriver.ArtVersion Check</param> 
        /// <param name="eventArgs">event for align done</param>
        [AlignmentMethod("Vco Power Level Alignment", 3)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // options must be a VcoPowerLevelAlignmentOptions; otherwise opt is null and the first
            // opt.SpecialTest read below throws NullReferenceException.
            VcoPowerLevelAlignmentOptions opt = options as VcoPowerLevelAlignmentOptions;
            // resources[0] must be the receiver and resources[1] the source; the direct casts
            // throw InvalidCastException otherwise. The source is driven only by special test 1.
            ReceiverModule pReceiver = (ReceiverModule)resources[0];
            SourceModule pSource = (SourceModule)resources[1];

            // ValidationMode 2 returns before any hardware, table or eventArgs change.
            if (options.ValidationMode == 2)
                return;

            // Both arrays are assigned to pReceiver.IFBandwidth one value at a time in the special
            // tests, and the tuple lists hold the sweep points.
            double[] vcoFrequencies;
            double[] tuningVoltages;
            List<Tuple<double, int>> loPerBand;
            List<Tuple<int, double>> loUndBw;
            int index;

            // SpecialTest is a double truncated toward zero, so any value above -1 and below 1,
            // such as 0.7 or -0.5, runs case 0. Values that truncate to anything other than 0 or 1
            // fall out of the switch, and the method ends without changing anything.
            if (opt.SpecialTest > -1)//special test insert here
            {
                switch ((int)opt.SpecialTest)
                {
                    case 0:
                        exec.ReportStatus(this, "start test receiver ifbw filter");
                        var sb = new StringBuilder();
                        // The receiver is reset and switched to the shifted IF before the sweep,
                        // so every recorded point starts from the same configuration.
                        pReceiver.Reset();
                        pReceiver.UseShiftIF = true;
                        pReceiver.Apply();
                        sb.AppendLine("freq, band, ifbw, iffreq,");
                        
                        // The outer loop applies each of these three IF bandwidths, and the inner
                        // loop walks every frequency point under that bandwidth, giving three rows
                        // per point.
                        vcoFrequencies = new double[] { 1.6e8, 8e7, 4e7 };
                        loPerBand = new List<Tuple<double, int>>();
                        index = 0;
                        
                        foreach (var bd in pReceiver.DownConverter.HWDownConverter.ReceiverBandSettings)
                        {
                            // Points are spaced 10 MHz apart from the band's minimum and include
                            // the minimum. For example, a band from 100e6 to 135e6 gives
                            // floor(3.5) + 1 = 4 points: 100, 110, 120 and 130 MHz.
                            var step1 = (int)Math.Floor((bd.MaxFreq_Hz - bd.MinFreq_Hz) / 1e7) + 1;
                            for (int i = 0; i < step1; i++)
                            {
                                loPerBand.Add(new Tuple<double, int>(bd.MinFreq_Hz + i * 1e7, index));
                            }
                            // index is the band's position in ReceiverBandSettings, and it is
                            // stored with each point for use as LockBand.
                            index++;
                        }
                        foreach(var fq in vcoFrequencies)
                        {
                            pReceiver.IFBandwidth = fq;
                            for (int i = 0; i < loPerBand.Count; i++)
                            {
                                pReceiver.Frequency = loPerBand[i].Item1;
                                // Each point is applied with the band position it was generated
                                // from, so a frequency that appears in two bands is recorded once
                                // for each band.
                                pReceiver.LockBand = loPerBand[i].Item2;
                                pReceiver.Apply();
                                // Row: frequency in MHz, band index read back from the down
                                // converter, the IF output filter chosen, and the digitizer IF
                                // center in MHz; rows end with a bare newline.
                                sb.AppendFormat("{0}, {1},{2},{3}\n", pReceiver.Frequency / 1e6, pReceiver.DownConverter.RfFreqBandIndex, pReceiver.DownConverter.IfOutputFilters, pReceiver.Digitizer.IfCenterFrequency / 1e6);
                            }
                        }
                        // The receiver is left in the last swept state; nothing resets it after
                        // saving.
                        DataSaveUtil.Save("receiverStatus", sb.ToString());
                        return;
                    case 1:
                        
                        // These four values are applied as IF bandwidths at every sweep point,
                        // giving one column triple per value.
                        tuningVoltages = new double[] { 1.6e8, 8e7, 4e7,8e6 };
                        loUndBw = new List<Tuple<int, double>>();
                        var bctive = DownConverterSubModule.ReceiverBandSettings;
                        // The first point is fixed at band 0 and 60 MHz, and each band's start is
                        // raised to at least 60 MHz.
                        loUndBw.Add(Tuple.Create(0, 60e6));
                        for (int i =0;i< DownConverterSubModule.ReceiverBandSettings.Length;i++)
                        {
                            // Because the do-while adds 10 MHz before storing and tests
                            // afterwards, the band's start is not stored and the last point can
                            // exceed MaxFreq_Hz. For example, a band from 100e6 to 125e6 gives
                            // 110, 120 and 130 MHz.
                            double half = bctive[i].MinFreq_Hz < 60e6 ? 60e6 : bctive[i].MinFreq_Hz;
                            do
                            {
                                half = half + 1e7;
                                loUndBw.Add(Tuple.Create(i, half));
                            } while (half <= bctive[i].MaxFreq_Hz);
                        }
                        // The source is set up first, in loopback with a constant IQ waveform, and
                        // the receiver is then set up for loopback IQ capture with its digitizer
                        // triggered.
                        SourceSetup(pSource);
                        SetupDefaultIQAnalyzerSettings(pReceiver);
                        pReceiver.UseShiftIF = true;
                        pReceiver.Apply();
                        var sb2 = new StringBuilder(loUndBw.Count() * tuningVoltages.Count());
                        // The header has freq and band, then one "ifbw, iffilter, power" triple
                        // for each bandwidth, in the same order the data columns are appended
                        // below.
                        sb2.AppendFormat("freq, band,");
                        foreach(var bw in tuningVoltages)
                        {
                            sb2.AppendFormat("ifbw, iffilter, power,");
                        }
                        sb2.AppendLine();
                        foreach (var ux in loUndBw)
                        {
                            var btBws = new double[tuningVoltages.Count()];
                            var btFilters = new IfOutputFilters[tuningVoltages.Count()];
                            var btPowers = new double[tuningVoltages.Count()];
                            int btIndex = 0;
                            pSource.Frequency = ux.Item2;
                            pSource.Apply();
                            // The receiver is tuned to the frequency the source reports plus its
                            // frequency error, so the capture centers on the tone the source
                            // actually produces.
                            pReceiver.Frequency = (pSource.ActualFrequency + pSource.FrequencyError);
                            // ux.Item1 is the band position stored with the point, not a band read
                            // from the hardware. For revision 20 and above, positions below 12 and
                            // from 38 up run with NoiseFigure off, and positions 12 to 37 run with
                            // it on; positions from 38 up, like positions from 12 up on revisions
                            // 11 to 19, use the complex-track conversion.
                            if (pReceiver.DownConverter.BoardRevision >= 20)//LMH4 board check
                            {
                                if (ux.Item1 < 12)
                                {
                                    pReceiver.DownConverter.NoiseFigure = false;
                                    pReceiver.ConversionMode = ConversionMode.ConvertToIf;
                                }

                                else if (ux.Item1 >= 12 && ux.Item1 < 38)
                                {
                                    pReceiver.DownConverter.NoiseFigure = true;
                                    pReceiver.ConversionMode = ConversionMode.ConvertToIf;
                                }

                                else
                                {
                                    pReceiver.DownConverter.NoiseFigure = false;
                                    pReceiver.ConversionMode = ConversionMode.ConvertToIfCmplxTrack;
                                }
                            }
                            else if (pReceiver.DownConverter.BoardRevision >= 11 && pReceiver.DownConverter.BoardRevision < 20) //higher than lmh3 adaptor
                            {
                                pReceiver.DownConverter.NoiseFigure = false;
                                if (ux.Item1 < 12)
                                {
                                    pReceiver.ConversionMode = ConversionMode.ConvertToIf;
                                }

                                else
                                {
                                    pReceiver.ConversionMode = ConversionMode.ConvertToIfCmplxTrack;
                                }

                            }
                            else
                                return;

                            pReceiver.Apply();
                            sb2.AppendFormat("{0}, {1},", pReceiver.Frequency / 1e6, pReceiver.DownConverter.RfFreqBandIndex);
                            foreach (var dg in tuningVoltages)
                            {
                                // For each bandwidth the receiver is re-applied before the power
                                // read, and the bandwidth and filter are then read back from the
                                // hardware state, not copied from the requested value.
                                pReceiver.IFBandwidth = dg;
                                pReceiver.Apply();
                                btPowers[btIndex] = ReadDUTPower(pReceiver);
                                btBws[btIndex] = pReceiver.IFBandwidth;
                                btFilters[btIndex++] = pReceiver.DownConverter.IfOutputFilters;
                            }
                            // Columns are appended only after all bandwidths are measured, so each
                            // row holds the point's frequency and band followed by every triple.
                            for (int i = 0; i < btBws.Length; i++)
                                sb2.AppendFormat("{0},{1},{2:f2},", btBws[i] / 1e6, btFilters[i], btPowers[i]);
                            sb2.AppendLine();
                        }
                        DataSaveUtil.Save("ifbwlist", sb2.ToString(),false);
                        return;
                }
            }
            else
            {
                {
                    // TestLoVoltage is checked before ResetToDefault, so when both are set only
                    // this voltage sweep runs and the table is left as it is.
                    if (opt.TestLoVoltage)
                    {
                        try
                        {
                            exec.ReportStatus(this, "start measure Lo Power in voltage!");
                            var sb = new StringBuilder();

                            // The sweep runs from a reset receiver over the current table
                            // frequencies, so it reports the stored attenuation for each entry
                            // without changing any of them.
                            pReceiver.Reset();
                            pReceiver.Apply();
                            sb.AppendLine("LO,Norm,Delta,Att10,V");
                            double pergress = 0;
                            // Progress runs toward 99 in equal steps, one per entry, with (int)(x
                            // + 0.5) rounding. For example, 70 entries give steps of about 1.414,
                            // and the first report is 1.
                            double delta = 99 - pergress;
                            var step2 = delta / this.m_LoAttCofig.Count();
                            foreach (var att in m_LoAttCofig)
                            {
                                pReceiver.DownConverter.LoInputFrequency = att.Frequency;
                                pReceiver.DownConverter.Apply();
                                var voltage = ReadSecondLOPowerVoltage(pReceiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                                // Row: LO input in MHz, the normalized VCO2 frequency in MHz, the
                                // difference in Hz, ATT10 read back from the down converter, the
                                // stored table attenuation, and the voltage reading.
                                sb.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},",
                                   pReceiver.DownConverter.LoInputFrequency / 1e6,
                                   pReceiver.DownConverter.VCOCntrl.Vco2.VCOFrequencyNormalized / 1e6,
                                   pReceiver.DownConverter.LoInputFrequency - pReceiver.DownConverter.VCOCntrl.Vco2.VCOFrequencyNormalized,
                                   pReceiver.DownConverter.ATT10,
                                   att.Attenuation,
                                   voltage));
                                pergress += step2;
                                exec.ReportProgress((int)(pergress + 0.5));
                            }
                            DataSaveUtil.Save("LoPowerVoltage", sb.ToString());
                            // The source and timestamp are set to mark this run, although the
                            // table itself is not altered.
                            this.DataSource = CalDataSources.Align;
                            this.TimeStamp = DateTime.Now;
                        }
                        catch (Exception why)
                        {
                            // The exception is rethrown to the caller, and the finally block still
                            // resets the receiver first.
                            throw why;
                        }
                        finally
                        {
                            // The reset and apply run after both success and failure, so the
                            // receiver never stays on the last swept LO frequency.
                            pReceiver.Reset();
                            pReceiver.Apply();
                        }
                        return;
                    }
                    if (opt.ResetToDefault)
                    {
                        // The array is reloaded from the CSV, but the DataSet rows keep their old
                        // values until RefreshTables or ResetTable regenerates them.
                        this.m_LoAttCofig = this.InitializeLOAttCfgFromFile();
                        return;
                    }
                    // For board revisions below 11, the method returns without touching the table
                    // or eventArgs.
                    if (pReceiver.DownConverter.BoardRevision >= 11)
                    {
                        try
                        {
                            // The two anchors define the target line; only entries strictly
                            // between them are adjusted, so entries at or outside these
                            // frequencies keep their CSV default values.
                            double startFrequncy = 1.45e9;
                            double stopFrequncy = 1.8e9;

                            // The old array is kept for a cancelled run. The reload creates new
                            // entry objects, so adjustments made to them never reach the saved
                            // array.
                            var previousLoAttCofig = m_LoAttCofig;
                            m_LoAttCofig = this.InitializeLOAttCfgFromFile();
                            pReceiver.Reset();
                            pReceiver.Apply();
                            // Both hardware checks run after Reset and Apply; a failure throws
                            // into the catch below, which reports the Error status.
                            if (pReceiver.Digitizer.ClockSource != ClockSources.Internal)
                            {
                                throw new HardwareInitializationException("Digitizer fail to lock to external reference");
                            }

                            if (pReceiver.DownConverter.VCOCntrl.Vco1.UnLocked || pReceiver.DownConverter.VCOCntrl.Vco2.UnLocked)
                            {
                                throw new HardwareInitializationException("DownConverter PLL unlocked!");
                            }
                            exec.ReportStatus(this, "start measure start Lo Power in voltage!");
                            pReceiver.DownConverter.LoInputFrequency = startFrequncy;
                            pReceiver.DownConverter.Apply();
                            // The anchor readings are taken before any entry is adjusted, so all
                            // later targets come from the same pair of readings.
                            var bg = ReadSecondLOPowerVoltage(pReceiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                            exec.ReportStatus(this, "start measure stop Lo Power in voltage!");
                            pReceiver.DownConverter.LoInputFrequency = stopFrequncy;
                            pReceiver.DownConverter.Apply();
                            var end = ReadSecondLOPowerVoltage(pReceiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));

                            // The target is the line through the two readings, with a as the slope
                            // per Hz and b as the intercept. For example, readings of 1.0 and 1.35
                            // give a = 0.35 / 0.35e9 = 1e-9 and b = 1.0 - 1.45e9 * 1e-9 = -0.45,
                            // so the target at 1.6e9 is 1.15.
                            var para1 = (end - bg) / (stopFrequncy - startFrequncy);
                            var para2 = bg - startFrequncy * para1;

                           exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { string.Format("startVol {0}, stop{1}, a {2}, b{3}", bg, end, para1, para2) });

                            // Where returns the same entry objects held in m_LoAttCofig, so
                            // assigning Attenuation on an entry in bctiveLO also changes the
                            // reloaded table.
                            var bctiveLO = m_LoAttCofig.Where(em => em.Frequency > startFrequncy && em.Frequency < stopFrequncy).ToArray();

                            exec.ReportStatus(this, "start measure stop Lo Power in voltage!");
                            
                            var pregrs = 0.0;
                            var dletax = (99 - pregrs);
                            // Progress is spread toward 99 over the adjusted entries only; with
                            // none, the loop body never runs.
                            var step3 = dletax / bctiveLO.Length;
                            for (int i = 0; i < bctiveLO.Length; i++)
                            {
                                // Cancellation is checked before each entry, so an entry that has
                                // started is always finished.
                                if (exec.CancellationPending)
                                    break;
                                bctiveLO[i].Attenuation = AdjustAttenuator(exec,  pReceiver, bctiveLO[i].Frequency, para1, para2);
                                pregrs += step3;
                                exec.ReportProgress((int)(pregrs + 0.5));
                            }
                            // Each adjusted entry is reported as a "frequency,attenuation," string
                            // from ToString.
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, bctiveLO.Select(bd => bd.ToString()).ToArray());
                            if (!exec.CancellationPending)
                            {
                                foreach (var re in bctiveLO)
                                {
                                    // The class defines no Equals, so Contains and IndexOf match
                                    // by reference; every entry in bctiveLO came from this array,
                                    // so each one is found.
                                    if (this.m_LoAttCofig.Contains(re))
                                    {
                                          var fakeIndex = Array.IndexOf(this.m_LoAttCofig, re);
                                            this.m_LoAttCofig[fakeIndex].Attenuation = re.Attenuation;
                                    } 
                                }
                                // The DataSet rows are rebuilt from the updated array, so table
                                // views show the aligned values.
                                this.RefreshTables();
                                this.DataSource = CalDataSources.Align;
                                this.TimeStamp = DateTime.Now;
                                this.Temperature = pReceiver.Temperature;
                                eventArgs.Status = AlignDoneStatusEnum.Complete;
                            }
                            else
                            {
                                // Restoring the kept array drops both the reloaded defaults and
                                // any partial adjustments from the cancelled run.
                                this.m_LoAttCofig = previousLoAttCofig;
                                eventArgs.Status = AlignDoneStatusEnum.Cancel;
                            }
                        }
                        catch (Exception eex)
                        {
                            // Any exception, including the clock and PLL checks, lands here.
                            // m_LoAttCofig then keeps the reloaded array with whatever entries
                            // were adjusted before the failure, and the previous array is not put
                            // back on this path.
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { string.Format("Alignment error! errormessage is {0}", eex.Message) });
                            eventArgs.Status = AlignDoneStatusEnum.Error;
                        }
                    }
                }
            }

         }

        #endregion

        #region DataSet:Tables Methods

        #region Tables

        /// <summary>
        /// Reset all tables
        /// </summary>
        /// <returns>whether it is successfull</returns>
        protected override bool ResetTables()
        {
            // Table numbers are 1-based, so position i resets table i + 1; each ResetTable call
            // reloads the CSV again.
            if (this.m_dataSet.Tables != null)
            {
                for (int i = 0; i < this.m_dataSet.Tables.Count; i++)
                {
                    this.ResetTable(i + 1);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset specefied table
        /// </summary>
        /// <param name="tableNumber">the number of needed table</param>
        /// <returns>whether it is successfull</returns>
        protected override bool ResetTable(int tableNumber)
        {
            // tableNumber is 1-based, and the DataTable collection index is one lower.
            int tableIndex = tableNumber - 1;
            if (this.m_dataSet.Tables != null)
            {
                if (this.m_dataSet.Tables[tableIndex] != null)
                {
                    this.m_dataSet.Tables[tableIndex].Rows.Clear();
                    // Resetting discards every aligned attenuation, because the array is reloaded
                    // from the CSV before the rows are regenerated from it.
                    this.m_LoAttCofig = this.InitializeLOAttCfgFromFile();
                    this.GenerateTableRows(this.m_dataSet.Tables[tableIndex]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refrech all tables
        /// </summary>
        /// <returns>whether it is successfull</returns>
        internal bool RefreshTables()
        {
            // Returns false without touching anything when no DataSet has been built yet.
            if (this.m_dataSet != null)
            {
                if (this.m_dataSet.Tables != null)
                {
                    for (int i = 0; i < this.m_dataSet.Tables.Count; i++)
                    {
                        this.RefreseTable(i + 1);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refresh Selected table
        /// </summary>
        /// <param name="tableNumber">the number of needed table</param>
        /// <returns>whether it is successfull</returns>
        internal bool RefreseTable(int tableNumber)
        {
            int tableIndex = tableNumber - 1;
            if (this.m_dataSet.Tables != null)
            {
                if (this.m_dataSet.Tables[tableIndex] != null)
                {
                    // Rows are regenerated from the current array without reloading, so edits and
                    // aligned values written to m_LoAttCofig become visible.
                    this.m_dataSet.Tables[tableIndex].Rows.Clear();
                    this.GenerateTableRows(this.m_dataSet.Tables[tableIndex]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Generate Table according to userinput
        /// </summary>
        protected override void GenerateTables()
        {
            // The base generation runs first, and then every table is cleared, so only this one
            // table exists; its TableNumber of 1 is what the update methods match against.
            base.GenerateTables();
            this.m_dataSet.Tables.Clear();
            var table1 = this.m_dataSet.Tables.Add("2ndLOATTDefault");
            table1.ExtendedProperties.Add("TableNumber", 1);
            // Frequency is in Hz as stored (the CSV value times 1e6), and LOATT is the attenuation
            // in dB.
            table1.Columns.Add("Frequency", typeof(double));
            table1.Columns.Add("LOATT", typeof(double));
            this.GenerateTableRows(table1);
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Generate TableRows according to module: 
        /// </summary>
        private void GenerateTableRows(DataTable Table)
        {
            // One row per entry in array order, so a row number equals the array index that the
            // update methods write to.
            for (int i = 0; i < this.m_LoAttCofig.Length; i++)
            {
                Table.Rows.Add(new object[] { this.m_LoAttCofig[i].Frequency, this.m_LoAttCofig[i].Attenuation });
            }
        }

        #endregion

        #region Data getter and setter methods

        /// <summary>
        /// update single value in a single table in dataSet.
        /// </summary>
        /// <param name="tableNumber">table number</param>
        /// <param name="rowNumber">row number</param>
        /// <param name="ColumnNumber">column number</param>
        /// <param name="value">update value</param>
        /// <returns>true for success</returns>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool retStatus = false;
            // Tables are matched by their TableNumber property, not by position, and only table 1
            // is editable. Edits go into m_LoAttCofig only; the DataTable rows change only when
            // RefreshTables or RefreseTable runs.
            foreach (DataTable Table in this.m_dataSet.Tables)
            {
                if (this.m_dataSet.Tables != null)
                {
                    if (tableNumber == (int)Table.ExtendedProperties["TableNumber"])
                    {
                        if (tableNumber == 1)
                        {
                            if (this.m_LoAttCofig != null)
                            {
                                // rowNumber is zero-based, the same index as the array entry, and
                                // values at or beyond the row count are ignored and return false.
                                if (rowNumber < Table.Rows.Count)
                                {
                                    switch (ColumnNumber)
                                    {
                                        case 0:
                                            // Frequency is written unclipped, and nothing here
                                            // keeps the entries ascending, which GotAttenuation
                                            // relies on.
                                            this.m_LoAttCofig[rowNumber].Frequency = value;
                                            retStatus = true;
                                            break;
                                        case 1:
                                            this.m_LoAttCofig[rowNumber].Attenuation = value;
                                            // Attenuation is clipped to the 0 to 31.5 range, so
                                            // writing 40 stores 31.5 and writing -1 stores 0.
                                            this.m_LoAttCofig[rowNumber].Attenuation = this.m_Limits_LoAtt_dB.Clip(this.m_LoAttCofig[rowNumber].Attenuation);
                                            retStatus = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retStatus;
        }

        /// <summary>
        /// Implemented: update single row in a single table in dataSet
        /// </summary>
        /// <param name="tableNumber">table number</param>
        /// <param name="rowNumber">row number</param>
        /// <param name="values">update values</param>
        /// <returns>true for success</returns>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool retStatus = false;
            foreach (DataTable Table in this.m_dataSet.Tables)
            {
                if (this.m_dataSet.Tables != null)
                {
                    if (tableNumber == (int)Table.ExtendedProperties["TableNumber"])
                    {
                        if (this.m_LoAttCofig != null)
                        {
                            switch (tableNumber)
                            {
                                case 1:
                                    {
                                        if (rowNumber < Table.Rows.Count)
                                        {
                                            // values must hold exactly two items, and both must be
                                            // boxed doubles; unboxing another numeric type, such
                                            // as a boxed int, throws InvalidCastException.
                                            if (values.Length == 2)
                                            {
                                                this.m_LoAttCofig[rowNumber].Frequency = (double)values[0];
                                                this.m_LoAttCofig[rowNumber].Attenuation = (double)values[1];
                                                this.m_LoAttCofig[rowNumber].Attenuation = this.m_Limits_LoAtt_dB.Clip(this.m_LoAttCofig[rowNumber].Attenuation);
                                                retStatus = true;
                                            }
                                        }

                                        break;
                                    }

                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            return retStatus;
        }

        /// <summary>
        /// Implemented: Update Single column in a single table in dataSet
        /// </summary>
        /// <param name="tableNumber">table number</param>
        /// <param name="ColumnNumber">column number</param>
        /// <param name="values">update values</param>
        /// <returns>true for success</returns>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool retStatus = false;
            foreach (DataTable Table in this.m_dataSet.Tables)
            {
                if (this.m_dataSet.Tables != null)
                {
                    if (tableNumber == (int)Table.ExtendedProperties["TableNumber"])
                    {
                        if (tableNumber == 1)
                        {
                            if (this.m_LoAttCofig != null)
                            {
                                switch (ColumnNumber)
                                {
                                    case 0:
                                        // values is indexed by entry, so it needs at least one
                                        // item per table row; extra items are ignored, and each
                                        // attenuation is clipped as in the single-value update.
                                        for (int i = 0; i < this.m_LoAttCofig.Length; i++)
                                        {
                                            this.m_LoAttCofig[i].Frequency = values[i];
                                        }

                                        retStatus = true;
                                        break;
                                    case 1:
                                        for (int i = 0; i < this.m_LoAttCofig.Length; i++)
                                        {
                                            this.m_LoAttCofig[i].Attenuation = values[i];
                                            this.m_LoAttCofig[i].Attenuation = this.m_Limits_LoAtt_dB.Clip(this.m_LoAttCofig[i].Attenuation);
                                        }
                                        retStatus = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            return retStatus;
        }
        #endregion
        #endregion

        #region loLimiter

          #region InnerClass

        /// <summary>
        /// define LO attenuation data structure
        /// </summary>
        [Serializable]
        private class LOAttenuationBandConfiguration
        {
            #region Constructors
            /// <summary>
            ///  Initializes a new instance of the LOAttenuationBandConfiguration class
            /// </summary>
            /// <param name="frequency">low limiter module Frequency</param>
            /// <param name="attenuation">low limiter module attenuation</param>
            internal LOAttenuationBandConfiguration(double frequency, double attenuation)
            {
                // This is a reference type, so several arrays can hold the same entry; Align
                // relies on that to write results through a filtered subset.
                this.Frequency = frequency;
                this.Attenuation = attenuation;
            }
            #endregion

            #region Fields
            /// <summary>
            /// Low limiter module frequency
            /// </summary>
            internal double Frequency;

            /// <summary>
            /// Low limiter module Attenuation
            /// </summary>
            internal double Attenuation;
            #endregion

            /// <summary>
            /// ToString => "double, double"
            /// </summary>
            /// <returns>string represent current instance</returns>
            public override string ToString()
            {
                // The trailing comma lets several entries be joined into one comma-separated line.
                return string.Format("{0},{1},", Frequency, Attenuation);
            }

        }

        #endregion

        /// <summary>
        /// Alignment Option
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class VcoPowerLevelAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            ///  Initializes a new instance of the VcoPowerLevelAlignmentOptions class
            /// </summary>
            public VcoPowerLevelAlignmentOptions()
            {
                // -1 selects the normal path, so a fresh options object runs the voltage sweep,
                // the reset or the alignment, depending on the two flags.
                this.SpecialTest = -1;
            }
            ///<summary>
            /// Test and maesure Lo input power in voltage mode
            ///</summary>
            public bool TestLoVoltage { get; set; }

            /// <summary>
            /// reset lo attnuation,for special occasion
            /// </summary> 
            public bool ResetToDefault { get; set; }

            /// <summary>
            /// Values above -1 are truncated to an int in Align: 0 runs the IF filter sweep, 1 runs
            /// the bandwidth and power sweep, and other values do nothing.
            /// </summary>
            public double SpecialTest { get; set; }

        }

        /// <summary>
        /// Read itemfrom txt file.
        /// </summary>
        /// <returns> LO attuantion data structure </returns>
        private LOAttenuationBandConfiguration[] InitializeLOAttCfgFromFile()
        {
            // The stream comes from a file or from an embedded resource chosen by the module
            // configuration, and the using block disposes it once all rows are read.
            string loCfgFileName = "VcoPowerLevel.csv";
            var loAttConfigList = new List<LOAttenuationBandConfiguration>();
            using (var s = TRxModuleUtility.ReadFromFileOrEmbeddedResource(loCfgFileName, this.TRxConfiguration))
            {
                CsvReader rdr = new CsvReader(s, 1000);
                var ic = new System.Globalization.CultureInfo("en");
                // The first Read consumes the header row, and its fields are discarded.
                rdr.Read();
                var fields = rdr.GetPopulatedFields();
                // Rows are read until Read returns 0, so every remaining row becomes one entry in
                // file order.
                while (rdr.Read() != 0)
                {
                    fields = rdr.GetPopulatedFields();
                    // The first field is parsed with English-culture rules and multiplied by 1e6,
                    // so "1500.5" becomes 1.5005e9 Hz; the attenuation is taken as written and is
                    // not clipped to the limits.
                    loAttConfigList.Add(new LOAttenuationBandConfiguration(double.Parse(fields[0], ic) * 1e6, double.Parse(fields[1], ic)));
                }

            }
            return loAttConfigList.ToArray();
        }

        /// <summary>
        /// Read second lo power in voltage mode.
        /// </summary>
        /// <param name="receiver">reiver module</param>
        /// <returns>second lo power voltage </returns>
        private double ReadSecondLOPowerVoltage(ReceiverModule receiver, string name)
        {
            // Only the element at index 9 of the measurement result is used, so that result must
            // hold at least ten values.
            var res = receiver.ABus.Measure(name, 800, 1024, 0, 10);
            return res[9];
        }

        /// <summary>
        /// calculate a examiple attuantion to adjust voltage
        /// </summary>
        /// <param name="exec">Execution Engine</param>
        /// <param name="receiver">receiver module</param>
        /// <param name="loFrequency"> loFrequency </param>
        /// <param name="para1">  y = a*x +b, para1 = a </param>
        /// <param name="para2">  y = a*x +b, para2 = b </param>
        /// <returns> adjust attuantion </returns>
        private double AdjustAttenuator(AlignMgr exec, ReceiverModule receiver, double loFrequency, double para1, double para2)
        {
            // The target reading for this LO comes from the line fitted between the two anchors in
            // Align.
            double expectVoltage = para1 * loFrequency + para2;
            receiver.DownConverter.LoInputFrequency = loFrequency;
            receiver.DownConverter.Apply();

            // The starting attenuation comes from the stored table, with the LO minus the
            // normalized VCO2 frequency passed as the boundary shift.
            var att = this.QueryLoAttenuation(loFrequency, loFrequency - receiver.DownConverter.VCOCntrl.Vco2.VCOFrequencyNormalized);

            // A positive vl means the reading is above the line, and a negative vl means it is
            // below.
            double vl = ReadSecondLOPowerVoltage(receiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR)) - expectVoltage;
          
            // Within 0.2 of the target the table value is kept, and no attenuator write happens in
            // this call.
            if (Math.Abs(vl) < 0.2)
            {
                return att;
            }
            else
            {
                double activeHMC = att;
                double activeVol = 0;

                // The reading is below the target, so attenuation is lowered in 0.5 dB steps, at
                // most down to 0.
                if (vl<0)
                { 
                       // The step count reaches 0 from the start. For example, 3.0 dB gives 6
                       // steps.
                       int step1 =(int)( Math.Round((activeHMC - 0) / 0.5));
                       for (int i = 0; i < step1; i++)
                       {
                        activeHMC -= 0.5;
                        // Set2ndLOAtt takes half-dB counts, and the cast truncates. A starting
                        // value off the 0.5 grid, such as 10.2, steps to 9.7 and is written as 19.
                        receiver.DownConverter.Set2ndLOAtt((int)(activeHMC * 2));
                        var growVol = ReadSecondLOPowerVoltage(receiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, new string[] { string.Format("set originalAtt {0}, got vol {1},", activeHMC, growVol) });
                        // The search stops once the reading is no more than 0.2 below the target,
                        // including any overshoot above it, or when attenuation hits 0.
                        if ((expectVoltage - growVol <= 0.2 )|| activeHMC <= 0)
                        {
                            activeVol = growVol; 
                            var previous = expectVoltage - growVol;
                            // The previous step is tried again, and it replaces the current one
                            // only when its reading is closer to the target.
                            receiver.DownConverter.Set2ndLOAtt((int)((activeHMC + 0.5)*2));
                            growVol = ReadSecondLOPowerVoltage(receiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                            if (Math.Abs(expectVoltage - growVol) < Math.Abs(previous))
                            {
                                activeVol = growVol;
                                activeHMC += 0.5;
                                break;
                            }
                            break;
                        }
                       }
                }
                else
                {
                   
                        // The reading is above the target, so attenuation is raised in 0.5 dB
                        // steps up to 31.5. For example, 30 dB gives 3 steps.
                        int step1 = (int)Math.Round((31.5 - activeHMC)/0.5);
                        for (int i = 0; i < step1; i++)
                        {
                            activeHMC += 0.5;
                            receiver.DownConverter.Set2ndLOAtt((int)(activeHMC * 2));
                            var descVol = ReadSecondLOPowerVoltage(receiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, new string[] { string.Format("set originalAtt {0}, got vol {1},", activeHMC, descVol) });
                            // Example: with the target at 1.0 and a start of 10 dB, readings of
                            // 1.35 at 10.5 and 1.18 at 11 stop the search at 11. Retrying 10.5
                            // gives |1.0 - 1.35| = 0.35, which is not below 0.18, so 11 is
                            // returned.
                            if ((descVol - expectVoltage <= 0.2) || activeHMC >= 31.5 ){
                                activeVol = descVol;
                                var previous = expectVoltage - descVol;
                                receiver.DownConverter.Set2ndLOAtt((int)((activeHMC - 0.5)*2));
                                descVol = ReadSecondLOPowerVoltage(receiver, Enum.GetName(typeof(ReceiverSlugABusNode), ReceiverSlugABusNode.DC_2LO_PWR));
                                if (Math.Abs(descVol - expectVoltage) < Math.Abs(previous))
                                {
                                    activeVol = descVol;
                                    activeHMC -= 0.5;
                                    break;
                                }
                                break;
                            }
                        }
                  }
                    // The target, starting and final attenuation, and the last accepted reading go
                    // to the data tab; activeVol stays 0 if no stop condition was met.
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { string.Format("expevol {0}, originalAtt {1}, finalAtt {2}, finalVol {3}", expectVoltage, att, activeHMC, activeVol) });
                    // The returned value becomes the entry's attenuation in Align, in dB and not
                    // clipped here.
                    return activeHMC;
            }
        }
        #endregion
        #region use for special test


        private void SourceSetup(SourceModule mSource)
        {
            // The source is reset and then put at 0 power and 1 GHz before the waveform and
            // corrections are configured.
            mSource.Reset();
            mSource.PowerLevel = 0;
            mSource.Frequency = 1e9;
            // All 512 samples are 1 + 0i, a constant IQ waveform that is passed to the chirp setup
            // with a 200e6 rate.
            Complex[] data = new Complex[512];
            for (int i = 0; i < data.Length; i++)
            {
                data[i].re = 1;
                data[i].im = 0;
            }
            TxAlignUitl.SetupForChirpMeas(mSource, 1, false, 200e6, data);
            // Loopback is on, and all four corrections are off, so the receiver sees the raw
            // source output through the loopback path.
            mSource.LoopBack = true;
            mSource.OutputEnabled = true;
            mSource.IQModulationOn = true;
            mSource.UseIfCorrection = false;
            mSource.UseResidualErrorCorrection = false;
            mSource.UseTemperatureCorrection = false;
            mSource.UseRfResponseCorrection = false;

            // Trigger 3 is set as a level output fed from Remote3, and it is applied before the
            // BBG is started.
            int TriggerIndex = 3;
            // Do the rest of the trigger setup
            mSource.Triggers[TriggerIndex].OutputPortSource = Agilent.ModularInstruments.Trigger.TriggerSource.Remote3;
            mSource.Triggers[TriggerIndex].Direction = Agilent.ModularInstruments.Trigger.TriggerDirection.Out;
            mSource.Triggers[TriggerIndex].Mode = Agilent.ModularInstruments.Trigger.TriggerMode.Level;
            mSource.Triggers[TriggerIndex].Duration = 3e-6;
            mSource.Triggers[TriggerIndex].Enabled = true;
            mSource.Triggers[TriggerIndex].Apply(true);

            // Start the BBG
            mSource.BBG.Reg.Event.Write(-1);
            // The event register is written and read here, and again before the stop/start pair
            // below, so each start begins after a cleared register.
            mSource.BBG.Reg.Event.Read();
            mSource.BBG.Channels[0].SampleRate = 200e6;
            mSource.Apply();

            mSource.BBG.RegFeldspar.ModeA.Field(Agilent.ModularInstruments.M9214.MoonstoneAPI.ModeBF.Mult1Select).Write(1);
            mSource.BBG.RegFeldspar.ScaleA.Q.Write(0);
            mSource.BBG.RegFeldspar.ScaleA.I.Write(1 << 21);

            // Clear the event registers then start
            mSource.BBG.Reg.Event.Read();
            // Clear the event register
            mSource.BBG.Reg.Event.Write(-1);
            mSource.BBG.Reg.Event.Read();
            mSource.BBG.Stop();
            mSource.BBG.Start();
        }

        private void SetupDefaultIQAnalyzerSettings(ReceiverModule mAnalyzer)
        {
            // The receiver is reset first, so every setting below starts from defaults; it runs in
            // loopback with limiting at 1 GHz, and VCO combine tuning is off.
            mAnalyzer.Reset();
            mAnalyzer.LoopBack = true;
            mAnalyzer.RFIO.LoopBackLimiting = true;
            mAnalyzer.Frequency = 1e9;
            mAnalyzer.DownConverter.EnableVCOCombineTuning = false;

            // Any failure to switch to the internal clock is rethrown as
            // HardwareInitializationException, and the clock is checked again afterwards in case
            // the switch did not hold.
            if (mAnalyzer.Digitizer.ClockSource != ClockSources.Internal)
            {
                try
                {
                    mAnalyzer.Digitizer.SetClockSource(ClockSources.Internal);
                }
                catch
                {
                    throw new HardwareInitializationException("Set Clock source to Front Pannel Fail");
                }
            }

            if (mAnalyzer.Digitizer.ClockSource != ClockSources.Internal)
            {
                throw new HardwareInitializationException("Digitizer fail to lock to external reference");
            }

            // A capture is not attempted while either down-converter PLL reports unlocked.
            if (mAnalyzer.DownConverter.VCOCntrl.Vco1.UnLocked || mAnalyzer.DownConverter.VCOCntrl.Vco2.UnLocked)
            {
                throw new HardwareInitializationException("DownConverter PLL unlocked!");
            }

            DigitizerChannel digChannel = mAnalyzer.Digitizer.Channels[0];

            // BlockSize 512 also sets the length of the buffer IqCapture allocates and therefore
            // the FFT size in ReadDUTPower.
            digChannel.SampleRate = 200e6;
            digChannel.BlockSize = 512;
            digChannel.BlocksPerCapture = Math.Abs(1024);
            digChannel.TriggerPeriod = 512;
            digChannel.TriggerMode = TriggerModes.PerCapture;
            int iqTriggerBit = 2;

            // Set all the trigger config
            mAnalyzer.Triggers[iqTriggerBit].Direction = Agilent.ModularInstruments.Trigger.TriggerDirection.Out;
            // Trigger 2 is driven out from ARB3 as a positive pulse, while the digitizer channel
            // below listens on Trigger3.
            mAnalyzer.Triggers[iqTriggerBit].OutputPortSource = Agilent.ModularInstruments.Trigger.TriggerSource.ARB3;
            mAnalyzer.Triggers[iqTriggerBit].Mode = Agilent.ModularInstruments.Trigger.TriggerMode.Pulse;
            mAnalyzer.Triggers[iqTriggerBit].Polarity = Agilent.ModularInstruments.Trigger.TriggerPolarity.Positive;
            mAnalyzer.Triggers[iqTriggerBit].Enabled = true;
            mAnalyzer.Triggers[iqTriggerBit].Apply(true);

            // Do the rest of the digitizer setup
            digChannel.TriggerSource = TriggerSources.Trigger3;
            digChannel.TriggerDelay = 291;
            digChannel.TriggerArmRequired = true;
            // The channel uses vector averaging, continuous mode and a required arm, so IqCapture
            // must arm it before each capture.
            digChannel.Accumulation.Mode = AccumulationModes.VectorAverage;
            digChannel.ContinuousMode = true;
            mAnalyzer.Apply();

        }


        public double ReadDUTPower(ReceiverModule receiver)
        {
            bool overload = false;
            // The capture has BlockSize samples, 512 after SetupDefaultIQAnalyzerSettings.
            Complex[] res = IqCapture(receiver, ref overload);

            // The transform is run over the whole capture, and the bins are read back from the
            // same array afterwards.
            Dsp.fft(res, res.Length, 1);
            var max = double.MinValue;
            // Only the first ten bins are searched. An all-zero capture gives -Infinity for every
            // bin, so no bin beats the start value and double.MinValue is returned.
            for(int i =0;i<10;i++)
            {
                // Each bin's magnitude is divided by the capture length, converted to dB, and
                // raised by a fixed offset.
                double t = 20 * Math.Log10(res[i].Mag() / res.Length) + 13.016;
                max = t > max ? t : max;
            }
            return max;
        }

        /// <summary>
        /// Capture IQ
        /// </summary>
        /// <returns>IQ (from digitizer)</returns>
        private Complex[] IqCapture(ReceiverModule receiver, ref bool overload)
        {
            Complex[] iQData;

            // The buffer length follows channel 0's BlockSize at call time, so the setup must run
            // first.
            iQData = new Complex[receiver.Digitizer.Channels[0].BlockSize];

            overload = false;
            // Both wait objects are registered before the stop/start/arm sequence, and the finally
            // block removes them even when a wait times out and throws.
            ICoreWaitObject TrigState = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject Done = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);

            try
            {
                // The digitizer is stopped, restarted and armed once, so each call makes a fresh
                // capture and not a leftover one.
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);
               
                receiver.Digitizer.TriggerArm(1);
                // A missing trigger or a missing done event within the 1000 wait limit throws
                // InternalApplicationException, which ends the calling sweep.
                if (!receiver.CoreEvents.WaitForEvent(TrigState, 1000))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }

                if (!receiver.CoreEvents.WaitForEvent(Done, 1000, null))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }

                // The receiver's input level is converted from dBmV to dBV and passed with the
                // read, and the overload flag is returned through the ref argument.
                double refLevel_dBV = UnitUtil.Convert(receiver.ActualRfInputLevel, Units.DBmV, Units.DBV);
                // Read Data
                receiver.Digitizer.GetData(0, new ArraySegment<Complex>(iQData, 0, iQData.Length),
                  refLevel_dBV, null, out overload);
            }
            finally
            {
                // Removing both signals here keeps repeated captures from piling up registrations.
                receiver.CoreEvents.RemoveSignal(TrigState);
                receiver.CoreEvents.RemoveSignal(Done);
            }

            return iQData;
        }


        #endregion

    }
}
