/*
 * Holds calibration data as one flat list of doubles and parses it on every query into records of
 * optional band, frequency and polynomial coefficients. The Update methods append raw values and
 * ResetToDefault clears them. GetCoefficients picks the layout from the first value, cuts the list
 * into records and returns deep copies. Query filters the records by band and uses CurveFit to
 * pick the coefficient sets around a frequency, returning either one set or both neighbours with
 * an interpolation ratio. GetValuesAsString prints the parsed records one per line.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [Serializable]
    abstract class PolymialCoefficient
    {
        /// <summary>
        /// Raw values in load order. Records are rebuilt from this list on every call.
        /// </summary>
        internal List<double> mLists;

        internal PolymialCoefficient()
        {
            mLists = new List<double>();
        }

        private PlynomialCoefficient[] GetCoefficients()
        {
            return GetCoefficients(mLists);
        }

        /// <summary>
        /// A positive first value selects layout 1: frequency, count, then count coefficients,
        /// repeated. A negative first value is a marker whose negation picks the layout, and layout
        /// 2 adds a leading band field. Any other layout number falls back to layout 1. A null or
        /// empty list returns null.
        /// </summary>
        protected PlynomialCoefficient[] GetCoefficients(List<double> lists)
        {
            if (lists != null && lists.Count > 0)
            {
                int index = 0;
                List<PlynomialCoefficient> plynomialCoefficients = new List<PlynomialCoefficient>();
                PlynomialCoefficient plynomialCoefficient = new PlynomialCoefficient();
                int sequenceFasion = 1;
                if (lists[0] > 0)
                    sequenceFasion = 1;
                else
                    sequenceFasion = (int)(lists[0] * -1);

                int bandIndex;
                int frequencyIndex;
                int numberIndex;
                int firstIndex;
                switch (sequenceFasion)
                {
                    case 1:
                        bandIndex = -1;
                        frequencyIndex = (int)sequenceIndex.Frequency;
                        numberIndex = (int)sequenceIndex.CofficientsNumber;
                        firstIndex = (int)sequenceIndex.FisrtCoefficient;
                        break;
                    case 2:
                        bandIndex = (int)sequenceIndex_Version2.Band;
                        frequencyIndex = (int)sequenceIndex_Version2.Frequency;
                        numberIndex = (int)sequenceIndex_Version2.CoefficientsNumber;
                        firstIndex = (int)sequenceIndex_Version2.FirstCoefficient;
                        break;
                    default:
                        bandIndex = -1;
                        frequencyIndex = (int)sequenceIndex.Frequency;
                        numberIndex = (int)sequenceIndex.CofficientsNumber;
                        firstIndex = (int)sequenceIndex.FisrtCoefficient;
                        break;
                }

                int lastCofficient = 0;
                foreach (double item in lists)
                {
                    // Only the first negative value in layout 2 is skipped, as the version marker.
                    // Later negative values, such as coefficients, are kept because lastCofficient
                    // is then -1. Example: -2, 1, 900, 2, 0.5, 0.1 gives band 1, frequency 900 and
                    // coefficients 0.5 and 0.1.
                    if (item < 0 && lastCofficient == 0 && bandIndex >= 0)
                    {
                        lastCofficient = -1;
                        continue;
                    }
                    if (index == bandIndex)
                    {
                        plynomialCoefficient.Band = item;
                        index++;
                        continue;
                    }
                    if (index == frequencyIndex)
                    {
                        plynomialCoefficient.Frequency = item;
                        index++;
                        continue;
                    }
                    if (index == numberIndex)
                    {
                        // The count is truncated to int and fixes how many of the following values
                        // belong to this record.
                        plynomialCoefficient.Coefficients = new double[(int)item];
                        index++;
                        continue;
                    }
                    if (index - firstIndex < plynomialCoefficient.Coefficients.Length)
                    {
                        plynomialCoefficient.Coefficients[index - firstIndex] = item;
                        index++;
                        // When the record is full, index goes back to 0 so the next value starts a
                        // new record. A trailing record that never fills is not added.
                        if (index - firstIndex >= plynomialCoefficient.Coefficients.Length)
                        {
                            index = 0;
                            plynomialCoefficients.Add(plynomialCoefficient);
                            plynomialCoefficient = new PlynomialCoefficient();
                        }
                    }
                }

                //Transfer the List to Array
                return TransToArray(plynomialCoefficients);
            }

            return null;
        }

        /// <summary>
        /// Copies each record and clones its coefficient array, so changes to the result do not
        /// reach the list built during parsing.
        /// </summary>
        private PlynomialCoefficient[] TransToArray(List<PlynomialCoefficient> lists)
        {
            PlynomialCoefficient[] temp = new PlynomialCoefficient[lists.Count];
            for (int i = 0; i < temp.Length; i++)
            {
                temp[i] = new PlynomialCoefficient();
                temp[i].Band = lists[i].Band;
                temp[i].Frequency = lists[i].Frequency;
                temp[i].Coefficients = (double[])lists[i].Coefficients.Clone();
            }
            return temp;
        }
        /// <summary>
        /// Expects records in ascending frequency. Below the first point only highCoeff is set, and
        /// above the last only lowCoeff, both with ratio 0. Otherwise the first point at or above
        /// the frequency becomes highCoeff and its predecessor becomes lowCoeff. The ratio is the
        /// linear position between them: points 900 and 1800 at 1350 give (1350 - 900) / (1800 -
        /// 900) = 0.5. An exact hit on the first point leaves lowCoeff null and ratio 0.
        /// </summary>
        protected virtual double CurveFit(double frequency, PlynomialCoefficient[] coefficients, out double[] lowCoeff, out double[] highCoeff)
        {
            double ratio  = 0;

            lowCoeff = null;
            highCoeff = null;
            if (coefficients != null && coefficients.Length > 0)
            {
                if (frequency < coefficients[0].Frequency)//比coefficments里第一个频点小的情形
                {
                    highCoeff = coefficients[0].Coefficients;
                    return ratio;
                }
                if (frequency > coefficients[coefficients.Length - 1].Frequency)//比coefficments里最后个个频点大的情形
                {
                    lowCoeff = coefficients[coefficients.Length - 1].Coefficients;
                    return ratio;
                }
                for (int i = 0; i < coefficients.Length; i++)
                {
                    if (frequency <= coefficients[i].Frequency)
                    {
                        highCoeff = coefficients[i].Coefficients;
                        if (i <= 0)
                            break;
                        lowCoeff = coefficients[i - 1].Coefficients;
                        ratio  =
                                     (frequency - coefficients[i - 1].Frequency)
                                     / (coefficients[i].Frequency - coefficients[i - 1].Frequency);
                        break;
                    }
                }

            }
            return ratio;
        }

        protected virtual double[] CurveFit(double frequency, PlynomialCoefficient[] coefficients)
        {
            double[] lowCoeff, highCoeff;
            CurveFit(frequency, coefficients, out lowCoeff, out highCoeff);
            // There is no interpolation here and the upper neighbour wins. So 1350, between 900
            // and 1800, returns the 1800 set, and the lower set is used only beyond the last
            // point.
            return highCoeff == null ? lowCoeff : highCoeff;
        }

        protected virtual PlynomialCoefficient[] GetInBandCoefficients(PlynomialCoefficient[] allCoefficients, int band)
        {
            // Band -1 on the first record marks layout 1, which has no bands, so all records
            // apply. A single record is used whatever its band. Otherwise records are kept only on
            // an exact band match, which may leave an empty array.
            if (allCoefficients == null || allCoefficients[0].Band == -1 || allCoefficients.Length == 1)
            {
                return allCoefficients;
            }

            return allCoefficients.Where(elem => elem.Band == band).ToList().ToArray();
        }

        internal double[] Query(double frequency, int band)
        {
            PlynomialCoefficient[] allCoefficients = GetCoefficients();
            PlynomialCoefficient[] InBandCoefficients = GetInBandCoefficients(allCoefficients, band);

            // Returns null when there is no data or no record in the requested band.
            if (InBandCoefficients != null && InBandCoefficients.Count() > 0)
            {
                return CurveFit(frequency, InBandCoefficients);
            }

            return null;
        }

        internal double Query(double frequency, int band, out double[] lowCoeff, out double[] highCoeff)
        {
            double ratio = 0.0;

            lowCoeff = null;
            highCoeff = null;
            PlynomialCoefficient[] allCoefficients = GetCoefficients();
            PlynomialCoefficient[] InBandCoefficients = GetInBandCoefficients(allCoefficients, band);

            // An empty band result still reaches CurveFit, which then returns 0 with both sets
            // null.
            if (InBandCoefficients != null)
            {
                ratio = CurveFit(frequency, InBandCoefficients, out lowCoeff, out highCoeff);
            }

            return ratio;
        }

        internal bool UpdateSingleValue(double value)
        {
            double doubleValue = value;

            mLists.Add(doubleValue);

            return true;
        }

        internal bool UpdateSingleRows(object[] values)
        {
            if (values == null)
            {
                return false;
            }

            // Only the first element is taken, and it must be a boxed double or the cast throws.
            mLists.Add((double)values[0]);

            return true;
        }

        internal bool UpdateSingleColumn(double[] values)
        {
            if (values == null)
            {
                return false;
            }

            for (int i = 0; i < values.Length; i++)
            {
                mLists.Add((double)values[i]);
            }

            return true;
        }

        internal bool ResetToDefault()
        {
            mLists.Clear();
            return true;
        }

        internal string GetValuesAsString()
        {
            // Missing data prints as an empty string. Each record becomes one line: band,
            // frequency, then every coefficient, each followed by a comma. Invariant culture keeps
            // the decimal point fixed.
            PlynomialCoefficient[] items = GetCoefficients() ?? new PlynomialCoefficient[0];
            StringBuilder sb = new StringBuilder(items.Count());
            foreach (PlynomialCoefficient item in items)
            {

                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},", item.Band, item.Frequency);
                foreach (double c in item.Coefficients)
                {

                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", c);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        protected class PlynomialCoefficient
        {
            /// <summary>
            /// -1 stays for layout 1 data, which has no band field.
            /// </summary>
            internal double Band = -1;
            internal double Frequency = 0;
            internal double[] Coefficients;
        }
        /// <summary>
        /// Position of each field within a layout 1 record. Index counts from the start of the
        /// current record.
        /// </summary>
        private enum sequenceIndex
        {
            Frequency = 0,
            CofficientsNumber = 1,
            FisrtCoefficient = 2,
        };
        /// <summary>
        /// Field positions for layout 2, where the band comes first.
        /// </summary>
        private enum sequenceIndex_Version2
        {
            Band = 0,
            Frequency = 1,
            CoefficientsNumber = 2,
            FirstCoefficient = 3,
        }
    }
}
