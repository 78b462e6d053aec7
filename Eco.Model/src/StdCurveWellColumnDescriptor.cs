/*
 * Extends the well column descriptor with a quantity, a quantity mean and a quantity standard
 * deviation, each read from a data row by column name.
 */
using System;
using System.Collections.Generic;

namespace Eco.Model
{
    [Serializable]
    public class StdCurveWellColumnDescriptor : WellColumnDescriptor
    {
        public const string QuantityIdx = "Quantity";
        public const string QuantityMeanIdx = "Quantity Mean";
        public const string QuantityStdDevIdx = "Quantity StdDev";

        public double Quantity { get; set; }

        public double QuantityMean { get; set; }

        public double QuantityStdDev { get; set; }

        public StdCurveWellColumnDescriptor(IDictionary<string, int> columnDescriptors, object[] data)
            : base(columnDescriptors, data)
        {
            // Each name must be in the map and its cell must hold a boxed double; otherwise the
            // lookup or the unboxing cast throws.
            Quantity = (double) data[columnDescriptors[QuantityIdx]];
            QuantityMean = (double) data[columnDescriptors[QuantityMeanIdx]];
            QuantityStdDev = (double) data[columnDescriptors[QuantityStdDevIdx]];
        }
    }
}
