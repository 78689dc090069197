/*
 * Generates arrays of frequency points across a range. The dynamic-step method fits an even
 * spacing no wider than the requested step. The equal-step method keeps the requested step and may
 * add a final point set to stop. The single method wraps one value in an array.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;

    /// <summary>
    /// used to build slope frequencies according to specified start, stop, and maximum steps.
    /// </summary>
    public class SlopFreuenyBuilder
    {
        private static int minimumPoints = 3;

        public static double[] BuilderFrequenciesDynamicStep(double start, double stop, double step)
        {
            // An empty or reversed range, or a zero step, gives null.
            if (stop <= start || step == 0.0)
            {
                return null;
            }

            // For example, start 0, stop 10 and step 3: the ceiling of 3.33 gives 4 intervals of
            // 2.5, so five values 0, 2.5, 5, 7.5 and 10, with both ends included.
            int points = (int)(Math.Ceiling((stop - start) / step));
            // At least three intervals, that is four values, are produced even when the step is
            // wider than the range.
            points = minimumPoints >= points ? minimumPoints : points;

            double actualStepSize = (stop - start) / points;
            double[] array = new double[points + 1];

            for (int i = 0; i < array.Length; i++)
            {
                array[i] = start + i * actualStepSize;
            }

            return array;
        }

        public static double[] BuilderFrequenciesEqualStep(double start, double stop, double step)
        {
            if (stop <= start || step == 0.0)
            {
                return null;
            }

            int points = (int)(Math.Floor((stop - start) / step));

            bool flag = false;
            if (start + (points - 1.0 * step) < stop)
            {
                points++;
                flag = true;
            }

            double[] array = new double[points];
            for (int i = 0; i < points; i++)
            {
                array[i] = start + step * i;
            }

            if (flag)
            {
                // When the extra point was added, the last element is set to stop, so the range
                // ends exactly at stop.
                array[points - 1] = stop;
            }

            return array;
        }

        public static double[] BuilderFrequenciesSingle(double start)
        {
            return new double[] { start };
        }
    }
}
