using System;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using Xunit;

namespace Eco.Tests.Model
{
    /// <summary>
    /// Cq analysis with automatic baseline and threshold on made-up amplification curves.
    /// </summary>
    public class CqAnalysisTests
    {
        private const int Cycles = 40;
        private const double Width = 1.5;

        /// <summary>
        /// A logistic rise of the given height, half way at the given cycle, over a sloped baseline,
        /// with a little noise; x ticks are the cycle numbers 1..40.
        /// </summary>
        private static RowData Curve(double height, double midCycle, double offset, double slope, Random noise)
        {
            var cycles = Enumerable.Range(1, Cycles).Select(c => (double)c).ToArray();
            var signal = cycles.Select(c => offset + slope * c + height / (1 + Math.Exp(-(c - midCycle) / Width))
                                            + 0.002 * (noise.NextDouble() - 0.5)).ToArray();
            return new RowData { Fluorescences = signal, Xticks = cycles };
        }

        [Fact]
        public void AutomaticBaselineAndThresholdGiveEachRiseItsCq()
        {
            var noise = new Random(1);
            double[] heights = { 0.8, 1.0, 1.2, 1.4 };
            double[] midCycles = { 16, 20, 24, 28 };
            var rows = heights.Select((h, i) => Curve(h, midCycles[i], 0.3 + 0.1 * i, 0.001 + 0.002 * i, noise)).ToList();
            rows.Add(Curve(0, 0, 0.4, 0.002, noise));
            var assay = new Assay { IsAutoBaseline = true, IsAutoThreshold = true };

            var analysis = new CqAnalysis(rows, assay);

            double threshold = assay.DeltaRnThreshold;
            Assert.InRange(threshold, 0.02, 0.5);
            for (int i = 0; i < heights.Length; i++)
            {
                // The cycle where the rise above the baseline reaches the threshold.
                double expected = midCycles[i] + Width * Math.Log(threshold / (heights[i] - threshold));
                Assert.InRange(analysis.CqValues[i], expected - 0.5, expected + 0.5);
            }
            Assert.True(double.IsNaN(analysis.CqValues[4]));
        }
    }
}
