/*
 * Packs seven marker settings into one integer register image, mValue. Four one-bit fields sit in
 * bits 0 to 3, and three four-bit fields sit in bits 4–7, 8–11 and 12–15. Each property reads or
 * writes its field through GetField and SetField. Any write or ClearMask that changes the packed
 * word sets NeedApply, which nothing in this class sets back to false after construction. Value
 * exposes the packed word read-only.
 */
using System;
using Agilent.ModularInstruments.Core.Exceptions;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    public class FeldMark0Mask
    {
        #region private consts - bit fields
        private const int UserEventShift = 0;
        private const int UserEventMask = 0x1;
        
        private const int TrigMarkShift = 1;
        private const int TrigMarkMask = 0x1;
        
        private const int SrcEnMarkShift = 2;
        private const int SrcEnMarkMask = 0x1;
        
        private const int PeriodMarkShift = 3;
        private const int PeriodMarkMask = 0x1;
        
        private const int DataMarkShift = 4;
        private const int DataMarkMask = 0xF;
        
        private const int FieldMarkShift = 8;
        private const int FieldMarkMask = 0xF;
        
        private const int SequenceMarkShift = 12;
        private const int SequenceMarkMask = 0xF;

        #endregion

        /// <summary>
        /// Packed register image. Because it is internal, code elsewhere in the assembly can write
        /// it directly without raising NeedApply.
        /// </summary>
        internal int mValue;

        private int GetField(int shift, int mask)
        {
            // Shifts the field down to bit 0 and masks it to its width; with mValue 0x0350,
            // DataMark reads (0x0350 >> 4) & 0xF = 5.
            return (mValue >> shift) & mask;
        }

        private void SetField(int value, int shift, int mask)
        {
            // Clears the field's bits, then ORs in the value truncated to the field width, so
            // out-of-range input is cut rather than rejected: DataMark = 0x13 stores 3, and a
            // negative value keeps only its low bits.
            int newValue = (mValue & ~(mask << shift)) | ((value & mask) << shift);
            // The whole word is compared, so writing a field's current value leaves NeedApply
            // unchanged.
            if (newValue != mValue)
            {
                mValue = newValue;
                this.NeedApply = true;
            }
        }

        internal FeldMark0Mask()
        {
            this.NeedApply = false;
            mValue = 0;
        }

        public int UserEventMark
        {
            get { return GetField(UserEventShift, UserEventMask); }
            set { SetField(value, UserEventShift, UserEventMask); }
        }

        public int TrigMark
        {
            get { return GetField(TrigMarkShift, TrigMarkMask); }
            set { SetField(value, TrigMarkShift, TrigMarkMask); }
        }

        public int SrcEnMark
        {
            get { return GetField(SrcEnMarkShift, SrcEnMarkMask); }
            set { SetField(value, SrcEnMarkShift, SrcEnMarkMask); }
        }

        public int PeriodMark
        {
            get { return GetField(PeriodMarkShift, PeriodMarkMask); }
            set { SetField(value, PeriodMarkShift, PeriodMarkMask); }
        }

        public int DataMark
        {
            get { return GetField(DataMarkShift, DataMarkMask); }
            set { SetField(value, DataMarkShift, DataMarkMask); }
        }

        public int FieldMark
        {
            get { return GetField(FieldMarkShift, FieldMarkMask); }
            set { SetField(value, FieldMarkShift, FieldMarkMask); }
        }

        public int SequenceMark
        {
            get { return GetField(SequenceMarkShift, SequenceMarkMask); }
            set { SetField(value, SequenceMarkShift, SequenceMarkMask); }
        }

        public void ClearMask()
        {
            if (mValue != 0)
            {
                mValue = 0;
                this.NeedApply = true;
            }
        }

        internal Boolean NeedApply { get; set; }

        internal int Value
        {
            get { return mValue; }
        }
    }
}
