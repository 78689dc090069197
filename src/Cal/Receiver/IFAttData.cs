/*
 * Holds a complex response for each path, attenuator step and data point, filled at construction
 * with flat defaults derived from the dB-per-step value. Callers read one attenuator's points
 * through Query, overwrite them through the Copy overloads, and restore defaults with Reset.
 * QueryRelativeIfGain turns two stored attenuator responses into a gain difference at one
 * frequency; it needs the IFCenterFrequency delegate. That delegate is not serialized, so it must
 * be assigned again after deserialization.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    class IFAttData: IFAttDataBase 
    {
        #region member variables
        [NonSerialized]
        GetIFCenterFrequency m_ifCenterFrequency;
        int mDataNumber;
        int mAttNumber;
        int mPathNumber;
        bool mCreated;
        int mDbPerStep;
        #endregion 

        #region constructor
        /// <summary>
        /// If any of the three counts is zero or negative, nothing is assigned: mResponse is not
        /// built and isCreated stays false. Reset must run after mResponse is allocated because it
        /// only overwrites existing elements.
        /// </summary>
        internal IFAttData(int pathNumber, int attNumber, int datanumber, int dbPerStep)
        {
            if (pathNumber > 0 && attNumber > 0 && datanumber > 0)
            {                
                mPathNumber = pathNumber;
                mDataNumber = datanumber;
                mAttNumber = attNumber;
                mDbPerStep = dbPerStep;
                mResponse = Create(pathNumber, attNumber, datanumber);
                Reset();
                mCreated = true;
            }           
        }
        #endregion
        
        #region private methods 
        private Complex[] Create(int length)
        {
            Complex[] cs = new Complex[length];
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i] = new Complex();
            }
            return cs;
        }

        private Complex[][] Create(int attLength, int length)
        {
            Complex[][] cs = new Complex[attLength][];
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i] = Create(length);
            }
            return cs;
        }

        /// <summary>
        /// Builds a jagged array indexed [path][attenuator][point], with every element constructed,
        /// so later code can write .re and .im in place.
        /// </summary>
        private Complex[][][] Create(int pathNumber, int attLength, int length)
        {
            Complex[][][] cs = new Complex[pathNumber][][];
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i] = Create(attLength, length);
            }
            return cs;
        }

        /// <summary>
        /// Uses a fixed 2 per step, not mDbPerStep. For example, numerator 1 and denominator 4 give
        /// (4 - 1) * 2 = 6.
        /// </summary>
        private double DefaultRelativeIFGain(int numeratorIndex, int denominatorIndex)
        {
            return (denominatorIndex - numeratorIndex) * 2;
        }

        /// <summary>
        /// Gives the linear amplitude of a loss of attenIndex * mDbPerStep dB. For example, index 3
        /// at 2 dB per step is -6 dB, which gives 10^(-0.3), about 0.501.
        /// </summary>
        private double DefaultVaule(int attenIndex)
        {
            double re = Math.Pow(10, (-(attenIndex * mDbPerStep)) / 20d);
            return re;
        }

        /// <summary>
        /// Maps the frequency onto a span of 2e8 centred on the path's centre frequency across the
        /// point array. With 401 points: a frequency at the centre gives 0.5 * 401 = 200.5, which
        /// Math.Round takes to 200 and then 199; centre + 1e8 gives 401, then 400, the last point;
        /// centre - 1e8 gives 0, which stays 0.
        /// </summary>
        private double RelativeIFGain(double frequency, int path, int numeratorIndex, int denominatorIndex)
        {
            int length = mResponse[path][numeratorIndex].Length;
            double centerFrequency = IFCenterFrequency(path);
            int index = (int)Math.Round(((Math.Abs(frequency) - centerFrequency) / 2e8 + 0.5) * length);
            index = index > 0 ? index - 1 : index;
            Complex num = mResponse[path][numeratorIndex][index];
            Complex denom = mResponse[path][denominatorIndex][index];
            Complex diff =  num / denom;
            // Only the real part of the dB logarithm of the ratio is returned; the angle part is
            // dropped.
            return diff.Log(Complex.LogBase.dB, Complex.LogAngle.Degrees).re;
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Sets every point of each attenuator row to the same real default for that row's index,
        /// with zero imaginary part.
        /// </summary>
        internal override void Reset()
        {
            for (int i = 0; i < mResponse.Length; i++)
            {
                for (int j = 0; j < mResponse[i].Length; j++)
                {
                    double re = DefaultVaule(j);                   
                    for (int m = 0; m < mResponse[i][j].Length; m++)
                    {
                        mResponse[i][j][m] = new Complex(re, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the computed default when Get yields null. Otherwise it returns a cloned
        /// array, so replacing entries in the result leaves the stored array unchanged.
        /// </summary>
        internal Complex[] Query(int path, int attenIndex)
        {
            Complex[] data = Get(path, attenIndex);
            if (data == null)
            {
                data = QueryDefault(attenIndex);
            }
            else
            {
                data = (Complex[])data.Clone();
            }
            return data;
        }

        /// <summary>
        /// Independent of stored data: builds mDataNumber points, all equal to the default
        /// amplitude for attenIndex.
        /// </summary>
        internal Complex[] QueryDefault(int attenIndex)
        {
            Complex[] data = null;

            data = new Complex[mDataNumber];
            double re = DefaultVaule(attenIndex);            
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new Complex(re, 0);
            }
            return data;
        }

        internal double QueryRelativeIfGain(double frequency, int path, int numeratorIndex, int denominatorIndex)
        {
            double relativeIfGain = 0;
            // Falls back to the default formula when storage was never built, the path is out of
            // range, or either attenuator row is null. The two attenuator indices are not
            // range-checked here.
            if (mResponse == null
                || path >= mResponse.Length
                || path < 0
                || mResponse[path][numeratorIndex] == null
                || mResponse[path][denominatorIndex] == null)
            {
                relativeIfGain = DefaultRelativeIFGain(numeratorIndex, denominatorIndex);
            }
            else
            { 
                relativeIfGain = RelativeIFGain(frequency, path, numeratorIndex, denominatorIndex);
            }           
            return relativeIfGain;
        }

        internal double QueryRelativeIfGainDefault(int numeratorIndex, int denominatorIndex)
        {
            return DefaultRelativeIFGain(numeratorIndex, denominatorIndex);
        }
        #endregion

        #region Copy data
        internal bool Copy(int pathIndex, int AttIndex, Complex[] data)
        {
            bool re = true;
            try
            {
                // A length mismatch rejects the whole row before any point is written.
                if (data.Length != mResponse[pathIndex][AttIndex].Length)
                {   
                    return false;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    // Writes into the existing elements instead of replacing them.
                    mResponse[pathIndex][AttIndex][i].re = data[i].re;
                    mResponse[pathIndex][AttIndex][i].im= data[i].im;
                }
            }
            catch
            {
                re = false;
            }
            return re;
        }  

        internal bool Copy(int pathIndex, Complex[][] data)
        {
            bool re = true;
            try
            {
                if (data.Length != mResponse[pathIndex].Length)
                {   
                    return false;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    // Null rows are skipped, which leaves those attenuator responses as they were.
                    if( data[i] != null)
                    {                   
                        re = Copy(pathIndex, i, data[i]);
                    }
                }
            }
            catch
            {
               re = false;
            }
            return re;
        }

        internal bool Copy(Complex[][][] data)
        {
            bool re = true;
            try
            {
                if (data.Length != mResponse.Length)
                {
                    return false;
                }

                for (int i = 0; i < data.Length; i++)
                {
                    // Null path entries are skipped, which leaves those paths as they were.
                    if (data[i] != null)
                    {                    
                        re = Copy(i, data[i]);
                    }
                }
            }
            catch
            {
                re = false;
            }
            return re;
        }
        #endregion

        #region property
        internal override int DataNumber
        {
            get 
            {
                return mDataNumber;            
            }
        }

        internal override int AttNumber
        {
            get 
            {
                  return mAttNumber;           
            }
        }

        internal override int PathNumber
        {
            get 
            { 
                return mPathNumber;         
            }
        }

        internal override bool isCreated
        {
            get
            {
                return mCreated;
            }
        }

        /// <summary>
        /// Must be assigned before any stored-data gain query. It is [NonSerialized], so after
        /// deserialization it is null until it is set again.
        /// </summary>
        internal GetIFCenterFrequency IFCenterFrequency
        {
            get
            {
                return m_ifCenterFrequency;
            }
            set
            {
                m_ifCenterFrequency = value;
            }
        }

        /// <summary>
        /// Storage is built only in the constructor; this override reports false.
        /// </summary>
        internal override bool Create()
        {
            return false;
        }
        #endregion
    }
}
