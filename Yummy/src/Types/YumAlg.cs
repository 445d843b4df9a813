/*
 * Adds a sample standard deviation over a sequence of doubles, found in one pass that keeps a
 * running mean.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Types
{
    public static class YumAlg
    {
        /// <summary>
        /// Divides by n-1 and returns 0 for fewer than two values. For 2 and 4 the mean is 3, the
        /// sum is 2, and the result is sqrt(2/1) ≈ 1.414.
        /// </summary>
        public static double StdDev(this IEnumerable<double> values)
        { // calculate standard deviation
            double mean = 0.0;
            double sum = 0.0;
            double stdDev = 0.0;
            int n = 0;
            foreach (double val in values)
            {
                n++;
                double delta = val - mean;
                mean += delta / n;
                sum += delta * (val - mean);
            }
            if (1 < n)
            {
                stdDev = Math.Sqrt(sum / (n - 1));
            }

            return stdDev;
        }


    }
}
