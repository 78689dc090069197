/*
 * Stores complex responses in a jagged array indexed by path, attenuator index and data point,
 * with element, per-path and whole-table access. The base constructor calls the abstract Create,
 * so a subclass's Create runs before that subclass's constructor body. The Get overloads return
 * null for out-of-range indices, while the element accessors throw on bad indices. Arrays passed
 * in or returned are shared by reference, not copied.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// The data base which holds the ifattendata for both the Receiver and Source modules. 
    /// </summary>
    [Serializable]
    abstract class IFAttDataBase
    {
        /// <summary>
        /// Layout is [path][attenuator index][data point]; Create or Set must fill it before any
        /// element access.
        /// </summary>
        protected Complex[][][] mResponse;

        internal abstract int DataNumber { get; }
        internal abstract int AttNumber { get; }
        internal abstract int PathNumber { get; }
        
        internal abstract bool isCreated { get; }
        internal abstract bool Create();

        internal IFAttDataBase()
        {
            this.Create();
        }
        internal virtual void SetRe(int PathIndex, int AttIndex, int dataIndex, double data)
        {
            mResponse[PathIndex][AttIndex][dataIndex].re = data;
        }
        internal virtual void SetIm(int PathIndex, int AttIndex, int dataIndex, double data)
        {
            mResponse[PathIndex][AttIndex][dataIndex].im = data;
        }
        internal virtual double GetIm(int PathIndex, int AttIndex, int dataIndex)
        {
            return mResponse[PathIndex][AttIndex][dataIndex].im;
        }
        internal virtual double GetRe(int PathIndex, int AttIndex, int dataIndex)
        {
            return mResponse[PathIndex][AttIndex][dataIndex].re;
        }
        /// <summary>
        /// A path is replaced only if its slot already holds an array and the new data is non-null;
        /// otherwise the method returns false and nothing changes.
        /// </summary>
        internal virtual bool Set(int PathIndex, Complex[][] data)
        {
            if (data != null && mResponse[PathIndex] != null)
            {
                mResponse[PathIndex] = data;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the whole table without checks, even with null, and always returns true.
        /// </summary>
        internal virtual bool Set(Complex[][][] data)
        {
            mResponse = data;
            return true;
        }
        internal virtual Complex[][] Get(int PathIndex)
        {
            if (PathIndex >= 0 && PathIndex < mResponse.Length)
            {
                return mResponse[PathIndex];
            }
            return null;
        }
        /// <summary>
        /// Both indices are range-checked, but a null path entry would still throw when its Length
        /// is read.
        /// </summary>
        internal virtual Complex[] Get(int PathIndex, int AttIndex)
        {
            if (PathIndex >= 0 && PathIndex < mResponse.Length && AttIndex >= 0 && AttIndex < mResponse[PathIndex].Length)
            {
                return mResponse[PathIndex][AttIndex];
            }
            return null;
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        internal virtual void Reset()
        {
        }
    }
}
