/*
 * Computes the mean and the sample standard deviation of a list of values, and returns both as
 * null when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    public class StatisticsHandlerBase
    {
        public static Tuple<double?, double?> CalculateMeanAndStd(IList<double> values)
        {
            if (!values.Any())
            {
                return new Tuple<double?, double?>(null, null);
            }

            var sumvalues = values.Sum();
            var mean = sumvalues / values.Count();
            // The sum of squares is divided by Count - 1. For {2, 4} the mean is 3 and the
            // deviation is √2; a single value gives 0/0, which is NaN.
            var total = Math.Sqrt(values.Sum(v => Math.Pow(v - mean, 2)) / (values.Count - 1));

            return new Tuple<double?, double?>(mean, total);
        }
    }
}
