/*
 * Base for per-well result readouts that pull Cq, Cq statistics, threshold, baseline bounds and up
 * to three Tm peaks out of one result row. Subclasses pass a map from column name to index in
 * data, plus the row itself. The constructor unboxes each named cell, and subclasses add their own
 * columns the same way.
 */
using System;
using System.Collections.Generic;

namespace Eco.Model
{
    [Serializable]
    public abstract class WellColumnDescriptor
    {
        #region const
        public const string CqIdx = "Cq";
        public const string CqMeanIdx = "Cq Mean";
        public const string CqStdDevIdx = "Cq StdDev";
        public const string ThresholdIdx = "Threshold";
        public const string BaselineStartIdx = "Baseline Start";
        public const string BaselineEndIdx = "Baseline End";
        public const string TmPeakListIdx = "Tm Peak List";
        #endregion


        public Double Cq { get; set; }
        public Double CqMean { get; set; }
        public Double CqStdDev { get; set; }

        public Double Threshold { get; set; }

        public Int32 BaselineStart { get; set; }
        public Int32 BaselineEnd { get; set; }

        public Double Tm1 { get; set; }
        public Double Tm2 { get; set; }
        public Double Tm3 { get; set; }

        /// <summary>
        /// Every name below must be a key in columnDescriptors, and each cell must hold the exact
        /// boxed type, Double or Int32, or construction throws.
        /// </summary>
        protected WellColumnDescriptor(IDictionary<string, int> columnDescriptors, object[] data)
        {
            Cq = (Double)data[columnDescriptors[CqIdx]];
            CqMean = (Double)data[columnDescriptors[CqMeanIdx]];
            CqStdDev = (Double)data[columnDescriptors[CqStdDevIdx]];
            Threshold = (Double)data[columnDescriptors[ThresholdIdx]];
            BaselineStart = (Int32)data[columnDescriptors[BaselineStartIdx]];
            BaselineEnd = (Int32)data[columnDescriptors[BaselineEndIdx]];
            // The Tm peak cell holds a two-dimensional array whose rows are peaks; the first
            // column of each row supplies a Tm.
            var obj = (object[,])data[columnDescriptors[TmPeakListIdx]];
            Tm1 = GetTm(obj, 0);
            Tm2 = GetTm(obj, 1);
            Tm3 = GetTm(obj, 2);
        }
        /// <summary>
        /// Returns NaN when the array is null or has too few rows. For example, two peak rows give
        /// Tm1 and Tm2 and leave Tm3 as NaN.
        /// </summary>
        double GetTm(object[,] obj, int index)
        {
            return obj != null && obj.GetLongLength(0) >= (index + 1) ? (Double)obj[index, 0] : Double.NaN;
        }
    }
}
