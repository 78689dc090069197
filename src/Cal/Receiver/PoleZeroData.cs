/*
 * Holds a set of complex poles and a set of complex zeros, and duplicates them in three ways.
 * Clone builds a new object through Create. Copy pulls another object's arrays into this one, and
 * CopyTo pushes this object's arrays into another. Copy and CopyTo reuse the destination array
 * when its length matches and allocate a fresh one when it doesn't. Both property setters ignore
 * null, so once an array is set it can't be cleared through the property.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Text;
    using global::Agilent.ModularInstruments.Core.DspLib;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

    [Serializable]
    public class PoleZeroData
    {

        /// <summary>
        /// ToString reads these fields directly rather than going through the properties.
        /// </summary>
        protected Complex[] mPole;
        protected Complex[] mZero;
        public Complex[] Pole
        {
            get { return this.mPole; }
            set
            {
                if (value != null)
                {
                    this.mPole = value;
                }
            }
        }

        public Complex[] Zero
        {
            get { return this.mZero; }
            set
            {
                if (value != null)
                {
                    this.mZero = value;
                }
            }
        }

        /// <summary>
        /// Used only by Clone. The new object receives NewAndCopy results for both arrays instead
        /// of sharing this object's arrays.
        /// </summary>
        private PoleZeroData Create(PoleZeroData data)
        {
            return new PoleZeroData()
            {
                Pole = data.Pole.NewAndCopy(),
                Zero = data.Zero.NewAndCopy()
            };
        }

        public PoleZeroData Clone()
        {
            return Create(this);
        }

        public bool Copy(PoleZeroData data)
        {
            // Returns false and leaves this object untouched when the source, or either of its
            // arrays, is null.
            if ((data != null) && (data.Pole != null) && (data.Zero != null))
            {
                // Allocates when the lengths differ and reuses otherwise. For example, 3 local
                // poles against 4 source poles gives a new 4-element array, while 4 against 4
                // keeps the existing array.
                if ((this.Pole == null) || this.Pole.Length != data.Pole.Length)
                {
                    this.Pole = data.Pole.NewAndCopy();
                }
                else
                {
                    data.Pole.Copy(this.Pole);
                }
                if ((this.Zero == null) || this.Zero.Length != data.Zero.Length)
                {
                    this.Zero = data.Zero.NewAndCopy();
                }
                else
                {
                    data.Zero.Copy(this.Zero);
                }
                return true;
            }
            return false;
        }

        public void CopyTo(PoleZeroData data)
        {
            // Mirrors Copy in the other direction. The target's arrays are reused only when they
            // exist and match this object's lengths.
            if ((data != null) && (this.Pole != null) && (this.Zero != null))
            {
                if ((data.Pole != null) && (data.Pole.Length == this.Pole.Length))
                {
                    this.Pole.Copy(data.Pole);
                }
                else
                {
                    data.Pole = this.Pole.NewAndCopy();
                }
                if ((data.Zero != null) && this.Zero.Length == data.Zero.Length)
                {
                    this.Zero.Copy(data.Zero);
                }
                else
                {
                    data.Zero = this.Zero.NewAndCopy();
                }
            }
            else
            {
                data = Create(this);
            }
        }

        public override string ToString()
        {
            var tmp = new StringBuilder();
            if (mPole != null)
            {
                foreach (var e in mPole)
                {
                    // Poles and zeros are written one "re,im" line each, with no marker between
                    // the two groups. Splitting the text back apart needs the pole count.
                    tmp.AppendLine(string.Format("{0},{1}", e.re, e.im));
                }

            }
            if (mZero != null)
            {
                foreach (var e in mZero)
                {
                    tmp.AppendLine(string.Format("{0},{1}", e.re, e.im));
                }

            }
            if (tmp.Length > 0)
            {

                return tmp.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
