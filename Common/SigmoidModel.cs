using System;
using System.Collections.Generic;

namespace Eco.Common
{
    /// <summary>
    /// A sigmoid fitted to one amplification curve over a given linear baseline:
    /// signal(i) = offset + slope * i + level + amplitude / (1 + exp(-(i - midpoint) / width)),
    /// where i is the zero-based cycle index (cycle number - 1), the unit of every cycle this
    /// class takes or returns. The baseline slope is kept as given; level, amplitude, midpoint and
    /// width are fitted by least squares (Levenberg-Marquardt) on the baseline-subtracted curve.
    /// The level lets a line taken from any stretch of the curve (before the rise or on the
    /// plateau) locate the same rise; a baseline slope that does not suit the curve shows as
    /// fit error.
    /// </summary>
    public class SigmoidModel
    {
        #region [ CONSTANTS ]

        private const int MaxIterations = 200;
        private const double InitialWidth = 1.5;
        private const double MinWidth = 0.05;

        /// <summary>
        /// A fitted rise counts as an amplification only when it is this many times the median
        /// error of the fit.
        /// </summary>
        private const double MinSignalToError = 10.0;

        #endregion

        #region [ FIELDS ]

        /// <summary>
        /// The curve less the given baseline, one value per cycle index.
        /// </summary>
        private readonly double[] _signal;

        private double _level;
        private double _amplitude;
        private double _midpoint;
        private double _width;

        #endregion

        #region [ CONSTRUCTOR ]

        /// <summary>
        /// Fits the sigmoid to the curve less the line baselineOffset + baselineSlope * i
        /// (i the zero-based cycle index).
        /// </summary>
        public SigmoidModel(double[] fluorescences, double baselineOffset, double baselineSlope)
        {
            _signal = new double[fluorescences.Length];
            for (int i = 0; i < fluorescences.Length; i++)
            {
                _signal[i] = fluorescences[i] - (baselineOffset + baselineSlope * i);
            }

            Fit();
        }

        #endregion

        #region [ RESULTS ]

        /// <summary>
        /// Median absolute difference between the curve and the fitted model.
        /// </summary>
        public double ComputeMedianError()
        {
            List<double> errors = new List<double>();
            for (int i = 0; i < _signal.Length; i++)
            {
                errors.Add(Math.Abs(_signal[i] - Sigmoid(i)));
            }
            if (errors.Count == 0)
            {
                return double.NaN;
            }

            errors.Sort();
            int center = errors.Count / 2;
            return errors.Count % 2 == 0 ? 0.5 * (errors[center - 1] + errors[center]) : errors[center];
        }

        /// <summary>
        /// The last cycle index at which the curve still follows its baseline: the last index
        /// before the midpoint where the slope of the fitted sigmoid is at most relSlopeThreshold
        /// times its steepest slope (the slope at the midpoint). Kept within the curve's indices.
        /// </summary>
        public int GetLastLinearCycle(double relSlopeThreshold)
        {
            // The sigmoid's slope relative to its steepest is 4 s (1 - s), s its relative level.
            double level = 0.5 * (1.0 - Math.Sqrt(1.0 - relSlopeThreshold));
            double cycle = Math.Floor(GetCycleAtLevel(level));
            return (int)Math.Max(0.0, Math.Min(_signal.Length - 1, cycle));
        }

        /// <summary>
        /// The cycle index of the sigmoid's midpoint, its point of inflection.
        /// </summary>
        public double GetSigmoidOffset()
        {
            return _midpoint;
        }

        /// <summary>
        /// The baseline-subtracted curve (interpolated between cycles) at the cycle where the
        /// fitted sigmoid reaches relLevel of its amplitude; NaN when that cycle lies outside the
        /// curve.
        /// </summary>
        public double GetBaselineSubtractedSignalAtThresholdVal(double relLevel)
        {
            double cycle = GetCycleAtLevel(relLevel);
            if (double.IsNaN(cycle) || cycle < 0.0 || cycle > _signal.Length - 1)
            {
                return double.NaN;
            }

            int left = Math.Min((int)Math.Floor(cycle), _signal.Length - 2);
            if (left < 0)
            {
                return _signal[0];
            }
            double fraction = cycle - left;
            return _signal[left] + fraction * (_signal[left + 1] - _signal[left]);
        }

        /// <summary>
        /// The fitted model's baseline-subtracted signal where it has risen by relLevel of its
        /// amplitude.
        /// </summary>
        public double GetPredictedSigmoidSignal(double relLevel)
        {
            return _level + relLevel * _amplitude;
        }

        /// <summary>
        /// True when value, a signal read from this model, can stand for a threshold: it is a
        /// number below the plateau, and the fit found a rise that stands clear of its error and
        /// whose midpoint lies within the curve.
        /// </summary>
        public bool IsValidThreshold(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return false;
            }
            if ((_amplitude <= 0.0) || (value >= _level + _amplitude))
            {
                return false;
            }
            if ((_midpoint < 0.0) || (_midpoint > _signal.Length - 1))
            {
                return false;
            }
            return _amplitude > MinSignalToError * ComputeMedianError();
        }

        /// <summary>
        /// True when the threshold lies clear of the curve's first numCycles cycles. These cycles
        /// are taken to rise when the straight-line trend of their baseline-subtracted signal climbs
        /// faster than maxLinearSlope per cycle; a curve whose start does not rise clears any
        /// threshold, one whose start rises clears it when its highest early signal stays at
        /// least the fraction margin of the threshold below it.
        /// </summary>
        public bool ClearsFirstNCycles(double threshold, int numCycles, double maxLinearSlope, double margin)
        {
            int count = Math.Min(numCycles, _signal.Length);
            if (count < 2)
            {
                return true;
            }

            double sumX = 0.0, sumY = 0.0, sumXY = 0.0, sumXX = 0.0;
            double highest = double.MinValue;
            for (int i = 0; i < count; i++)
            {
                sumX += i;
                sumY += _signal[i];
                sumXY += i * _signal[i];
                sumXX += i * i;
                highest = Math.Max(highest, _signal[i]);
            }
            double slope = (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
            if (slope <= maxLinearSlope)
            {
                return true;
            }
            return highest <= (1.0 - margin) * threshold;
        }

        #endregion

        #region [ FIT ]

        /// <summary>
        /// The fitted model less the given baseline at cycle index x.
        /// </summary>
        private double Sigmoid(double x)
        {
            return Sigmoid(x, new[] { _level, _amplitude, _midpoint, _width });
        }

        /// <summary>
        /// level + amplitude / (1 + exp(-(x - midpoint) / width)) for the parameters in that order.
        /// </summary>
        private static double Sigmoid(double x, double[] parameters)
        {
            return parameters[0] + parameters[1] / (1.0 + Math.Exp(-(x - parameters[2]) / parameters[3]));
        }

        /// <summary>
        /// Cycle index at which the fitted sigmoid reaches relLevel (between 0 and 1) of its rise.
        /// </summary>
        private double GetCycleAtLevel(double relLevel)
        {
            return _midpoint + _width * Math.Log(relLevel / (1.0 - relLevel));
        }

        private double SumOfSquares(double[] parameters)
        {
            double sum = 0.0;
            for (int i = 0; i < _signal.Length; i++)
            {
                double residual = _signal[i] - Sigmoid(i, parameters);
                sum += residual * residual;
            }
            return sum;
        }

        /// <summary>
        /// Levenberg-Marquardt on level, amplitude, midpoint and width, started from the lowest
        /// signal, the span of the signal, the first cycle reaching half way and a width of 1.5
        /// cycles. The midpoint is kept within one curve length either side of the curve.
        /// </summary>
        private void Fit()
        {
            int n = _signal.Length;
            _level = 0.0;
            _amplitude = 0.0;
            _midpoint = 0.5 * (n - 1);
            _width = InitialWidth;
            if (n == 0)
            {
                return;
            }

            double highest = double.MinValue;
            double lowest = double.MaxValue;
            foreach (double value in _signal)
            {
                highest = Math.Max(highest, value);
                lowest = Math.Min(lowest, value);
            }
            _level = lowest;
            _amplitude = highest - lowest;
            for (int i = 0; i < n; i++)
            {
                if (_signal[i] >= lowest + 0.5 * _amplitude)
                {
                    _midpoint = i;
                    break;
                }
            }

            double[] current = { _level, _amplitude, _midpoint, _width };
            double lambda = 1e-3;
            double error = SumOfSquares(current);
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                // Normal equations J'J p = J'r of the four parameters.
                double[,] jtj = new double[4, 4];
                double[] jtr = new double[4];
                for (int i = 0; i < n; i++)
                {
                    double s = 1.0 / (1.0 + Math.Exp(-(i - current[2]) / current[3]));
                    double ds = s * (1.0 - s);
                    double[] gradient =
                    {
                        1.0,
                        s,
                        -current[1] * ds / current[3],
                        -current[1] * ds * (i - current[2]) / (current[3] * current[3])
                    };
                    double residual = _signal[i] - Sigmoid(i, current);
                    for (int row = 0; row < 4; row++)
                    {
                        jtr[row] += gradient[row] * residual;
                        for (int col = 0; col < 4; col++)
                        {
                            jtj[row, col] += gradient[row] * gradient[col];
                        }
                    }
                }

                bool improved = false;
                while (lambda < 1e10)
                {
                    double[,] system = (double[,])jtj.Clone();
                    for (int k = 0; k < 4; k++)
                    {
                        system[k, k] += lambda * (jtj[k, k] > 0.0 ? jtj[k, k] : 1.0);
                    }
                    double[] step = Solve(system, jtr);
                    double[] trial = new double[4];
                    for (int k = 0; k < 4; k++)
                    {
                        trial[k] = current[k] + step[k];
                    }
                    if (!double.IsNaN(trial[0] + trial[1] + trial[2] + trial[3]) && trial[3] >= MinWidth
                        && trial[2] >= -n && trial[2] <= 2 * n)
                    {
                        double newError = SumOfSquares(trial);
                        if (newError < error)
                        {
                            improved = error - newError > 1e-12 * error;
                            current = trial;
                            error = newError;
                            lambda = Math.Max(lambda / 10.0, 1e-12);
                            break;
                        }
                    }
                    lambda *= 10.0;
                }
                if (!improved)
                {
                    break;
                }
            }

            _level = current[0];
            _amplitude = current[1];
            _midpoint = current[2];
            _width = current[3];
        }

        /// <summary>
        /// Solves a square linear system by Gaussian elimination with partial pivoting; a singular
        /// system gives NaN.
        /// </summary>
        private static double[] Solve(double[,] a, double[] b)
        {
            int size = b.Length;
            double[,] m = (double[,])a.Clone();
            double[] x = (double[])b.Clone();
            for (int col = 0; col < size; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < size; row++)
                {
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                for (int k = 0; k < size; k++)
                {
                    double swap = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = swap;
                }
                double swapB = x[col]; x[col] = x[pivot]; x[pivot] = swapB;

                for (int row = col + 1; row < size; row++)
                {
                    double factor = m[row, col] / m[col, col];
                    for (int k = col; k < size; k++)
                    {
                        m[row, k] -= factor * m[col, k];
                    }
                    x[row] -= factor * x[col];
                }
            }
            for (int row = size - 1; row >= 0; row--)
            {
                for (int k = row + 1; k < size; k++)
                {
                    x[row] -= m[row, k] * x[k];
                }
                x[row] /= m[row, row];
            }
            return x;
        }

        #endregion
    }
}
