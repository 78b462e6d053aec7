namespace Eco.Model.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Used by Curve fit method to calculate standard curve
    /// </summary>
    [Serializable]
    public class StandardCurve
    {
        /// <summary>
        /// The current list of points
        /// </summary>
        private readonly List<StandardCurvePoint> _points;

        #region Public Properties

        /// <summary>
        /// Gets or sets the curve coefficients array.
        /// </summary>
        /// <value>The curve coefficients array.</value>
        public float[] CurveCoefficients;

        /// <summary>
        /// Gets or sets the minimum X point.
        /// </summary>
        /// <value>The minimum X point.</value>
        public double MinX;

        /// <summary>
        /// Gets or sets the maximum X point.
        /// </summary>
        /// <value>The maximum X point.</value>
        public double MaxX;

        #endregion

        #region Public methods
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardCurve"/> class.
        /// </summary>
        public StandardCurve()
        {
            _points = new List<StandardCurvePoint>();
        }

        /// <summary>
        /// Add a point the standard curve
        /// </summary>
        /// <param name="p">The standard curve point</param>
        public void Add(StandardCurvePoint p)
        {
            _points.Add(p);
        }

        /// <summary>
        /// Gets a count of the points
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return _points.Count; }
        }

        /// <summary>
        /// Gets the efficiency from the slope
        /// </summary>
        /// <value>The efficiency.</value>
        public double Efficiency
        {
            // CurveCoefficients[1] is the slope of Cq against log10 quantity, so FitStandardCurve
            // must have run first. Example: a slope of -3.32 gives 10^(1/3.32) - 1 ≈ 1.0, which is
            // 100%.
            get { return (Math.Pow(10, -1 / CurveCoefficients[1]) - 1); }
        }

        /// <summary>
        /// Calculates the efficiency error.
        /// </summary>
        /// <returns>The error</returns>
        public double CalculateEfficiencyError()
        {
            var k = CurveCoefficients[1];

            // Carries the fit's standard error through the derivative of the efficiency with
            // respect to the slope.
            return (Efficiency + 1) * Math.Log(10) * CalculateStandardError() / Math.Pow(k, 2);
        }

        private double CalculateStandardError()
        {
            var quantitymean = CalculateQuantityMean();

            var k = CurveCoefficients[1];
            var b = CurveCoefficients[0];

            double num = 0;
            double denomenator = 0;

            foreach (var point in _points)
            {
                num += Math.Pow(point.Cq - k * Math.Log10(point.Quantity) - b, 2);
                denomenator += Math.Pow(Math.Log10(point.Quantity) - quantitymean, 2);
            }

            // With two points or fewer this factor is zero, and the division yields Infinity or
            // NaN.
            denomenator = (_points.Count - 2) * denomenator;
            return Math.Sqrt(num / denomenator);
        }

        private double CalculateQuantityMean()
        {
            var totalquantity = _points.Sum(point => Math.Log10(point.Quantity));

            return totalquantity / _points.Count;
        }

        /// <summary>
        /// Calculates the  R squared statistic.  This is a measure of how well the curve fits the data.
        /// </summary>
        public double CalculateRSquared()
        {
            double xsumvalues = 0;
            double ysumvalues = 0;
            double xysumvalues = 0;
            double xsquaredsumvalues = 0;
            double ysquaredsumvalues = 0;

            var n = _points.Count;

            var rsquared = 0.0;

            foreach (var point in _points)
            {
                var x = Math.Log10(point.Quantity);
                var y = point.Cq;

                xsumvalues += x;
                ysumvalues += y;
                xysumvalues += x * y;
                xsquaredsumvalues += x * x;
                ysquaredsumvalues += y * y;
            }

            // Pearson correlation of log10 quantity against Cq; squaring it gives R². If every
            // point has the same quantity, this is 0/0 and gives NaN.
            var correlationcoefficient = (n * xysumvalues - xsumvalues * ysumvalues) /
                   Math.Sqrt((n * xsquaredsumvalues - xsumvalues * xsumvalues) * (n * ysquaredsumvalues - ysumvalues * ysumvalues));
            rsquared = correlationcoefficient * correlationcoefficient;
            return rsquared;
        }

        /// <summary>
        /// Fits a line to the all of the points. 
        /// </summary>
        public void FitStandardCurve()
        {
            // The bounds are taken over log10 quantity. With no points they stay infinite.
            MinX = Double.PositiveInfinity;
            MaxX = Double.NegativeInfinity;
            var numberOfSamples = _points.Count();
            var cqvalues = new float[numberOfSamples];
            var quantitylogarithms = new float[numberOfSamples];
            var i = 0;
            foreach (var point in _points)
            {
                var cq = (float)point.Cq;
                // Quantities must be positive, because log10 of zero is negative infinity.
                var quantityLog = (float)Math.Log10(point.Quantity);

                cqvalues[i] = cq;
                quantitylogarithms[i] = quantityLog;

                MinX = Math.Min(MinX, quantityLog);
                MaxX = Math.Max(MaxX, quantityLog);
                i++;
            }
            CurveCoefficients = CqAnalysis.LinearFit(quantitylogarithms, cqvalues);
        }

        /// <summary>
        /// Gets the equation string.
        /// </summary>
        public string GetEquationString()
        {
            // Needs FitStandardCurve to have run first.
            double slope = CurveCoefficients[1];
            double intercept = CurveCoefficients[0];

            if (
                double.IsInfinity(slope) || double.IsNaN(slope) || 
                double.IsInfinity(intercept) || double.IsNaN(intercept) || 
                (slope <= 0 && slope == 0))
            {
                return "N/A";
            }
            // The "#.##" format rounds to two decimals. Example: slope -3.3219 and intercept 38.5
            // give "y=-3.32x+38.5".
            return String.Format("y={0:#.##}x+{1:#.##}", slope, intercept);
        }
        #endregion
    }
}
