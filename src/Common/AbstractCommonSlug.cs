/*
 * Drives a slug sub-module that sends VCO register data over register-backed SPI writes and reads,
 * converts attenuator settings to and from latch values, and raises LO-lock and external-reference
 * events. Writes and reads run in two modes picked by CommandTrigger: with it set, data goes out
 * between setting a mask-on-trigger bit and setting CommandTrig; without it, words are written or
 * read at once. Reads wait on StatusSPICompelete before every word, so a derived class must assign
 * that bit, CommandTrig and the VCO register pairs. VCOCntrl supplies the register lists that
 * ApplyLo1, ApplyLo2 and the init methods send.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class AbstractCommonSlug : CommonSubModule
    {
        /// <summary>
        /// Values are bit masks; ExtRefMissing needs unchecked because 0x80000000 exceeds
        /// int.MaxValue, so it is stored as int.MinValue.
        /// </summary>
        public enum SlugEventBits
        {
            ExtRefMissing = unchecked((int)0x80000000),
            ExtRefRecover = (0x40000000),
            Lo1Unlock = (0x8),
            Lo1Lock = (0x4),
            Lo2Unlock = (0x2),
            Lo2Lock = (0x1)
        }

        public AbstractCommonSlug(string boardName, int boardType, CommonModule parentModule, object lockObject, Dictionary<string, string> options)
            : base(boardName, boardType, parentModule, lockObject, options)
        {
        }
        protected internal Reg32 SlugSoftwareRestFPGA { get; set; }
        protected internal bool CommandTrigger { get; set; }
        internal CommonLOCntrl VCOCntrl { get; set; }

        public double FrequencyError { get; set; }

        /// <summary>
        /// Groups one VCO's data register with its mask-on-trigger bit; VCO1Reg and VCO2Reg use
        /// this layout.
        /// </summary>
        public struct LoBitAndReg
        {
            public Reg32 Reg;
            public IBitField MaskOnTrigger;
            public IBitField CommandReadPointer;
        }

        protected IBitField StatusSPICompelete;
        protected IBitField CommandTrig;
        protected LoBitAndReg VCO1Reg;
        protected LoBitAndReg VCO2Reg;
        protected CalModelCollection dz;

        /// <summary>
        /// Any null argument throws before hardware is touched. In command-trigger mode the order
        /// is mask bit, data words, trigger bit; otherwise the words are written straight away.
        /// Each list entry is one register write, in list order.
        /// </summary>
        internal void SendData(IBitField maskOnTrigger, List<int> data, Reg32 dest)
        {
            if (data == null || dest == null || maskOnTrigger == null)
            {
                throw new InvalidParameterException("SendData:Input null data.");
            }
            if (CommandTrigger)
            {
                maskOnTrigger.Write(ActiveDriver, 1);
                SendInstanData(data, dest);
                CommandTrig.Write(ActiveDriver, 1);
            }
            else
            {
                SendInstanData(data, dest);
            }
        }

        private void SendInstanData(List<int> data, Reg32 dest)
        {
            foreach (int i in data)
            {
                dest.Write(ActiveDriver, i);
            }
        }

        /// <summary>
        /// For each word ReadStatus must see SPI completion, then commandReadP is set, the code
        /// waits 10 ms and reads src, so n words take at least n × 10 ms. A simulated module
        /// returns a single 0 whatever size is.
        /// </summary>
        private List<int> ReadInstantData(IBitField commandReadP, Reg32 src, int size)
        {
            List<int> retVal = new List<int>();
            if (ParentModule.IsSimulated)
            {
                retVal.Add(0);
                return retVal;
            }
            for (int i = 0; i < size; i++)
            {
                if (ReadStatus())
                {
                    commandReadP.Write(1);
                    HiPerfTimer.BusyWait(0.01);
                    retVal.Add(src.Read());
                }
                else
                {
                    throw new HardwareTimeoutException("SPI is not completed.");
                }
            }
            return retVal;
        }

        /// <summary>
        /// spiMode is set to 1 for the transfer and back to 0 before returning. In command-trigger
        /// mode every command word is written to src, the trigger is set and as many words are read
        /// as commands were sent, so an empty list returns an empty result. Instant mode takes
        /// exactly one command: more throws AbortException, and an empty list fails at
        /// readCommand[0].
        /// </summary>
        internal List<int> ReadData(IBitField maskOnTrigger, IBitField commandReadP, IBitField spiMode, List<int> readCommand, Reg32 src)
        {
            if (readCommand == null || src == null || maskOnTrigger == null || commandReadP == null)
            {
                throw new InvalidParameterException("Input null data.");
            }

            spiMode.Write(1);
            List<int> retVal = new List<int>();
            if (CommandTrigger)
            {
                maskOnTrigger.Write(1);
                SendInstanData(readCommand, src);
                CommandTrig.Write(1);
                retVal = ReadInstantData(commandReadP, src, readCommand.Count);
            }
            else
            {
                if (readCommand.Count > 1)
                {
                    throw new AbortException("Only one data can be read under instant mode.");
                }
                else
                {
                    src.Write(readCommand[0]);
                    retVal = ReadInstantData(commandReadP, src, 1);
                }
            }
            spiMode.Write(0);
            return retVal;
        }

        /// <summary>
        /// Wraps the single command in a list and returns the first word read, which is 0 on a
        /// simulated module.
        /// </summary>
        internal int ReadData(IBitField maskOnTrigger, IBitField commandReadP, IBitField spiMode, int readCommand, Reg32 src)
        {
            List<int> input = new List<int>();
            input.Add(readCommand);
            List<int> output = ReadData(maskOnTrigger, commandReadP, spiMode, input, src);
            return output[0];
        }

        /// <summary>
        /// Reads one word without writing a command or touching spiMode; in command-trigger mode
        /// the mask and trigger bits are set first.
        /// </summary>
        internal int ReadData(IBitField maskOnTrigger, IBitField commandReadP, Reg32 src)
        {
            List<int> retVal = new List<int>();
            if (src == null || maskOnTrigger == null || commandReadP == null)
            {
                throw new InvalidParameterException("Input null data.");
            }
            if (CommandTrigger)
            {
                maskOnTrigger.Write(1);
                CommandTrig.Write(1);
                retVal = ReadInstantData(commandReadP, src, 1);
            }
            else
            {
                retVal = ReadInstantData(commandReadP, src, 1);
            }
            return retVal[0];
        }

        /// <summary>
        /// Polls the SPI-complete bit up to 10 times with 1 µs waits, about 10 µs in all. With no
        /// bit assigned it returns false at once, so every non-simulated read throws
        /// HardwareTimeoutException.
        /// </summary>
        private bool ReadStatus()
        {
            if (StatusSPICompelete == null)
            {
                return false;
            }
            for (int i = 0; i < 10; i++)
            {
                if (Convert.ToBoolean(StatusSPICompelete.Read()))
                {
                    return true;
                }
                else
                {
                    HiPerfTimer.BusyWait(0.000001);
                }
            }
            return false;
        }

        #region Events
        public event EventHandler Lo1Unlock;
        public event EventHandler Lo1Lock;
        public event EventHandler Lo2Unlock;
        public event EventHandler Lo2Lock;
        public event EventHandler ExtRefMissing;
        public event EventHandler ExtRefRecover;

        /// <summary>
        /// Only single flag values match a case; a combined value such as Lo1Lock | Lo2Lock, or any
        /// other value, raises nothing. Handlers get this object and an empty EventArgs.
        /// </summary>
        public void RaiseSlugEvent(SlugEventBits slugEvent)
        {
            switch (slugEvent)
            {
                case SlugEventBits.Lo1Lock:
                {
                    if (Lo1Lock != null)
                        Lo1Lock(this, new EventArgs());
                    break;
                }
                case SlugEventBits.Lo1Unlock:
                {
                    if (Lo1Unlock != null)
                        Lo1Unlock(this, new EventArgs());
                    break;
                }
                case SlugEventBits.Lo2Lock:
                {
                    if (Lo2Lock != null)
                        Lo2Lock(this, new EventArgs());
                    break;
                }
                case SlugEventBits.Lo2Unlock:
                {
                    if (Lo2Unlock != null)
                        Lo2Unlock(this, new EventArgs());
                    break;
                }
                case SlugEventBits.ExtRefMissing:
                {
                    if (ExtRefMissing != null)
                        ExtRefMissing(this, new EventArgs());
                    break;
                }
                case SlugEventBits.ExtRefRecover:
                {
                    if (ExtRefRecover != null)
                        ExtRefRecover(this, new EventArgs());
                    break;
                }
            }
        }

        /// <summary>
        /// The registers are stored in mEvent and mEventMask; InitEvent and DisableEvent both write
        /// 0xFF to the event register and differ only in the mask value, 0xC here and 0x00 there.
        /// </summary>
        internal virtual void InitEvent(Reg32 Event, Reg32 EventMask)
        {
            mEventMask = EventMask;
            mEvent = Event;
            mEventMask.Write(0xC);
            mEvent.Write(0xFF);
        }

        internal virtual void DisableEvent(Reg32 Event, Reg32 EventMask)
        {
            mEventMask = EventMask;
            mEvent = Event;
            mEventMask.Write(0x00);
            mEvent.Write(0xFF);
        }

        private Reg32 mEvent;
        private Reg32 mEventMask;
        #endregion

        #region for tuning
        internal abstract void CombineTuningFreq(double secondVcoFreq);
        /// <summary>
        /// Each VCO object is locked only while its own Apply runs, Vco1 before Vco2, so other code
        /// locking the same VCO object waits for that apply.
        /// </summary>
        internal void ApplyLo(bool ForceApply)
        {
            lock (VCOCntrl.Vco1) { VCOCntrl.Vco1.Apply(ForceApply); }
            lock (VCOCntrl.Vco2) { VCOCntrl.Vco2.Apply(ForceApply); }
        }

        /// <summary>
        /// Microseconds waited after ApplyLo1 sends VCO1 data; the default 20 makes Wait get 20e-6
        /// seconds.
        /// </summary>
        internal ushort DelayBetweenVCO12Apply_us
        {
            get { return mDelayBetweenVCO12Apply_us; }
            set { mDelayBetweenVCO12Apply_us = value; }
        }

        private ushort mDelayBetweenVCO12Apply_us = 20;
        /// <summary>
        /// Calling ApplyLo1 then ApplyLo2 puts this delay between the two VCO writes; ApplyLo2 adds
        /// no delay of its own.
        /// </summary>
        internal void ApplyLo1()
        {
            SendData(VCO1Reg.MaskOnTrigger, VCOCntrl.Vco1.RegDataList, VCO1Reg.Reg);
            Wait(DelayBetweenVCO12Apply_us * 1e-6);
        }

        internal void ApplyLo2()
        {
            SendData(VCO2Reg.MaskOnTrigger, VCOCntrl.Vco2.RegDataList, VCO2Reg.Reg);
        }

        /// <summary>
        /// Same as InitVCO1 followed by InitVCO2: each VCO gets its initial register values, with a
        /// 1 ms busy wait after each.
        /// </summary>
        internal void InitLo()
        {
            SendData(VCO1Reg.MaskOnTrigger, VCOCntrl.Vco1.InitRegValue, VCO1Reg.Reg);
            HiPerfTimer.BusyWait(0.001);
            SendData(VCO2Reg.MaskOnTrigger, VCOCntrl.Vco2.InitRegValue, VCO2Reg.Reg);
            HiPerfTimer.BusyWait(0.001);
        }

        internal void InitVCO1()
        {
            SendData(VCO1Reg.MaskOnTrigger, VCOCntrl.Vco1.InitRegValue, VCO1Reg.Reg);
            HiPerfTimer.BusyWait(0.001);
        }
        internal void InitVCO2()
        {
            SendData(VCO2Reg.MaskOnTrigger, VCOCntrl.Vco2.InitRegValue, VCO2Reg.Reg);
            HiPerfTimer.BusyWait(0.001);
        }
        #endregion

        #region attenuator methods

        public enum eAttenuator
        {
            ATT1, ATT2, ATT3X, ATT3, ATT4, ATT5, ATT6, ATT7, ATT8, ATT9, ATT10, ATT11
        }

        /// <summary>
        /// Scale per latch count: ATT1, ATT2, ATT10 0.5 dB; ATT5 to ATT9 1 dB; ATT4, ATT11 2 dB;
        /// ATT3 30 dB. ATT3X adds 30 dB per count above the low four bits to 2 dB per count in
        /// them, so 0x13 gives 30 + 6 = 36 dB. A value outside the enum gives 0.
        /// </summary>
        public double AttenValue(int attenLatchVal, eAttenuator whichAtten)
        {
            // Given the latched value of the attenuator register, returns the corresponding atten value (dB).
            // Different attenuator have different bit assignments, latched values,...So we need this translation.
            double retVal = 0.0;
            int dbValue = 0;
            int lastBitsValue = 0;

            switch (whichAtten)
            {
                case eAttenuator.ATT1:
                case eAttenuator.ATT2:
                case eAttenuator.ATT10:
                {
                    retVal = attenLatchVal * 0.5;
                    break;
                }
                case eAttenuator.ATT5:
                case eAttenuator.ATT6:
                case eAttenuator.ATT7:
                case eAttenuator.ATT8:
                case eAttenuator.ATT9:
                {
                    retVal = attenLatchVal;
                    break;
                }
                case eAttenuator.ATT4:
                case eAttenuator.ATT11:
                {
                    retVal = attenLatchVal * 2;
                    break;
                }
                case eAttenuator.ATT3:
                {
                    retVal = attenLatchVal * 30;
                    break;
                }
                case eAttenuator.ATT3X:
                {
                    dbValue = (attenLatchVal >> 4) * 30;
                    lastBitsValue = (attenLatchVal & 15) * 2;
                    retVal = dbValue + lastBitsValue;
                    break;
                }
                default:
                break;
            }
            return retVal;
        }

        /// <summary>
        /// Inverse of AttenValue, truncating toward zero: ATT1 at 2.7 dB gives latch 5, which reads
        /// back as 2.5 dB. A value outside the enum gives 0.
        /// </summary>
        public int AttenLatchVal(double attenVal, eAttenuator whichAtten)
        {
            // Given a atten value (dB), returns the corresponding latched value of the attenuator register.
            // Different attenuator have different bit assignments, latched values,...So we need this translation.
            int retVal = 0;

            switch (whichAtten)
            {
                case eAttenuator.ATT1:
                case eAttenuator.ATT2:
                case eAttenuator.ATT10:
                {
                    retVal = (int)(attenVal * 2);
                    break;
                }
                case eAttenuator.ATT5:
                case eAttenuator.ATT6:
                case eAttenuator.ATT7:
                case eAttenuator.ATT8:
                case eAttenuator.ATT9:
                {
                    retVal = (int)(attenVal * 1);
                    break;
                }
                case eAttenuator.ATT4:
                case eAttenuator.ATT11:
                {
                    retVal = (int)(attenVal / 2);
                    break;
                }
                case eAttenuator.ATT3:
                {
                    retVal = (int)(attenVal / 30);
                    break;
                }
                case eAttenuator.ATT3X:
                {
                    // The 30 dB step is set only above 30 dB: 36 dB gives 1 and (36 - 30) / 2 = 3,
                    // so 0x13, while exactly 30 dB gives 0x0F. From 62 dB up the low count reaches
                    // 16, which ORs into bit 4 and no longer fits the low four bits.
                    int isBiggerThan30dbVal = attenVal > 30 ? 1 : 0;
                    int bitsUnder5Val = (int)(attenVal - isBiggerThan30dbVal * 30) / 2;
                    retVal = isBiggerThan30dbVal << 4 | bitsUnder5Val;
                    break;
                }
            }
            return retVal;
        }

        #endregion

        #region Alignment steps
        /// <summary>
        /// The alignment and self-test hooks do nothing or pass by default; derived slugs override
        /// them.
        /// </summary>
        internal virtual void VcoPower(bool on)
        {
        }
        #endregion

        #region Alignment call backs

        internal virtual void RunAlignment(BaseCal resources, int setup)
        {
        }
        #endregion

        internal virtual bool SelfTest()
        {
            return true;
        }

        /// <summary>
        /// Writes 1 only if a derived class assigned the reset register; the bit is not cleared
        /// here.
        /// </summary>
        internal virtual void FPGAReset()
        {
            if (SlugSoftwareRestFPGA != null)
            {
                SlugSoftwareRestFPGA.Write(1);
            }
        }

    }
}
