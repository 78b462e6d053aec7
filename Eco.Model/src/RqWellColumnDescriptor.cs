/*
 * Extends the common well column readout with the delta Cq and RQ values of a relative
 * quantification result row. The base constructor reads the shared columns first. This constructor
 * then looks up each RQ column name in columnDescriptors to find its index into data, and unboxes
 * the value as Double.
 */
using System;
using System.Collections.Generic;

namespace Eco.Model
{
    [Serializable]
    public class RqWellColumnDescriptor : WellColumnDescriptor
    {

        /// <summary>
        /// Column names used as keys into the columnDescriptors map; a missing name raises
        /// KeyNotFoundException during construction.
        /// </summary>
        public const string DeltaCqIdx = "Delta Cq";
        public const string DeltaCqMeanIdx = "Delta Cq Mean";
        public const string DeltaCqStdDevIdx = "Delta Cq StdDev";
        public const string DeltaDeltaCqIdx = "Delta Delta Cq";
        public const string RqIdx = "RQ";
        public const string RqLowerBoundIdx = "RQ Lower Bound";
        public const string RqUpperBoundIdx = "RQ Upper Bound";

        public Double DeltaCq { get; set; }
        public Double DeltaCqMean { get; set; }
        public Double DeltaCqStdDev { get; set; }
        public Double DeltaDeltaCq { get; set; }
        public Double Rq { get; set; }
        public Double RqLowerBound { get; set; }
        public Double RqUpperBound { get; set; }


        public RqWellColumnDescriptor(IDictionary<string, int> columnDescriptors, object[] data)
            : base(columnDescriptors, data)
        {
            // Unboxing needs a boxed Double in each cell. A boxed int or float throws
            // InvalidCastException, and null throws NullReferenceException.
            DeltaCq = (Double)data[columnDescriptors[DeltaCqIdx]];
            DeltaCqMean = (Double)data[columnDescriptors[DeltaCqMeanIdx]];
            DeltaCqStdDev = (Double)data[columnDescriptors[DeltaCqStdDevIdx]];
            DeltaDeltaCq = (Double)data[columnDescriptors[DeltaDeltaCqIdx]];

            Rq = (Double)data[columnDescriptors[RqIdx]];
            RqLowerBound = (Double)data[columnDescriptors[RqLowerBoundIdx]];
            RqUpperBound = (Double)data[columnDescriptors[RqUpperBoundIdx]];
        }
    }
}
