/*
 * Interpolates polynomial coefficient sets between calibration frequencies for the IF slope
 * correction. CurveFit picks the entries around a frequency and blends their coefficients element
 * by element.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

    
    [Serializable()]
    class IFSlopeXAStyle:PolymialCoefficient 
    {
        internal IFSlopeXAStyle():base()
        { 
        }

        /// <summary>
        /// Expects entries sorted by ascending Frequency. At or below the first point only
        /// highCoeff is set, and at or above the last point only lowCoeff is set. An exact interior
        /// match sets only highCoeff. Otherwise highCoeff is an interpolated clone and the return
        /// value is the fraction between the two points: points 1e9 (coefficient 2) and 2e9
        /// (coefficient 6) at 1.25e9 give 0.25 and a coefficient of 3. Null input returns 0 with
        /// both outputs null.
        /// </summary>
        protected override double CurveFit(double frequency, PlynomialCoefficient[] coefficients, out double[] lowCoeff, out double[] highCoeff)
        {
            double deltafrequency = 0;
            lowCoeff = null;
            highCoeff = null;
            if (coefficients != null)
            { 
                if (frequency <= coefficients[0].Frequency) highCoeff = coefficients[0].Coefficients; 
                else if (frequency >= coefficients[coefficients.Length - 1].Frequency) lowCoeff = coefficients[coefficients.Length - 1].Coefficients;
                else
                    for (int i = 0; i < coefficients.Length; i++)
                    {
                        if (frequency == coefficients[i].Frequency) { highCoeff = coefficients[i].Coefficients; break; }
                        if (frequency < coefficients[i].Frequency)
                        {
                            lowCoeff = coefficients[i - 1].Coefficients;                       //low
                            highCoeff = (double[])coefficients[i].Coefficients.Clone();        // high
                            deltafrequency = (frequency - coefficients[i - 1].Frequency) / (coefficients[i].Frequency - coefficients[i - 1].Frequency);
                            for (int j = 0; j < highCoeff.Length; j++)
                                highCoeff[j] = lowCoeff[j] + ((highCoeff[j] - lowCoeff[j]) * (frequency - coefficients[i - 1].Frequency) / (coefficients[i].Frequency - coefficients[i - 1].Frequency));
                            break;
                        }
                    }
            }
            return deltafrequency;
        }
    }
}
