/*
 * Holds one standard-curve measurement, a quantity with its Cq value, and orders points by
 * quantity.
 */
using System;

namespace Eco.Model.Analysis
{
    /// <summary>
    /// Represents a point in a low copy standard curve
    /// </summary>
    [Serializable]
    public class StandardCurvePoint : IComparable
    {
        public double Quantity;
        public double Cq;

        public StandardCurvePoint(double quantity, double cq)
        {
            Quantity = quantity;
            Cq = cq;
        }

        /// <summary>
        /// Only Quantity decides the order; a null argument or one that is not a StandardCurvePoint
        /// compares as 1, so this point sorts after it.
        /// </summary>
        public int CompareTo(object obj)
        {
            var point = obj as StandardCurvePoint;
            var result = point == null
                             ? 1
                             : Quantity.CompareTo(point.Quantity);
            return result;
        }
    }
}
