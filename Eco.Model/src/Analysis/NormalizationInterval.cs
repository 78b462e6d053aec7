/*
 * Derives default pre-melt and post-melt windows for an HrmSetting from the wells of one assay,
 * and averages fluorescence over a temperature span. CalculateDefaults fits straight lines to the
 * early and late parts of each component melt curve, finds the point farthest from both lines, and
 * walks outward until the curve meets each line again. The per-well temperatures are averaged,
 * widened to one-unit windows and clamped to the derivative range. CalculateDefaults2 instead
 * walks outward from each curve's fluorescence peak until the slope flattens, then averages the
 * indices it found. The instance form maps a start and end temperature to array indices for
 * GetAverage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Model.AnalysisSettings;

namespace Eco.Model.Analysis
{
    public class NormalizationInterval
    {
        /// <summary>
        /// Curves are split into this many parts: CalculateDefaults fits each line to one tenth of
        /// the points, and CalculateDefaults2 falls back to this index from either end.
        /// </summary>
        private const int NumInterval = 10;
        /// <summary>
        /// First index used for the pre-melt fit and for the region scan; CalculateDefaults never
        /// examines the points before it.
        /// </summary>
        private const int LeftOffsetIndex = 50;
        /// <summary>
        /// Curves shorter than this get default settings; at 100 points each fit uses 10 points and
        /// the pre-melt fit ends at index 59.
        /// </summary>
        private const int MinDataPoints = 100;
        /// <summary>
        /// Distance in points over which CalculateDefaults2's traversals measure slope; a peak at
        /// index 20 or less, or at Length - 21 or more, yields no index on that side.
        /// </summary>
        private const int CycleRange = 20;

        /// <summary>
        /// Temperatures are matched exactly with Equals, taking the first match, so a start or end
        /// not present in meltTemps falls back to the first or last index. For meltStart 70 and
        /// meltEnd 80 the midpoint is 75.
        /// </summary>
        public NormalizationInterval(double[] meltTemps, double meltStart, double meltEnd)
        {
            var index = Array.FindIndex(meltTemps, 0, item => item.Equals(meltStart));
            StartCycle = index == -1 ? 0 : index;

            index = Array.FindIndex(meltTemps, 0, item => item.Equals(meltEnd));
            EndCycle = index == -1 ? meltTemps.Length - 1 : index;

            MidPointTemperature = (meltStart + meltEnd) / 2;
        }

        public int StartCycle { get; set; }
        public int EndCycle { get; set; }
        public double MidPointTemperature { get; set; }

        #region GetAverageMethods
        /// <summary>
        /// Averages the inclusive range StartCycle..EndCycle, so StartCycle 2 and EndCycle 4
        /// average three values, and the absolute value keeps the result non-negative. The range
        /// must lie inside fluorescences, and EndCycle must not precede StartCycle.
        /// </summary>
        public double GetAverage(double[] fluorescences)
        {
            double total = 0;
            for (var cycle = StartCycle; cycle <= EndCycle; cycle++)
            {
                total += fluorescences[cycle];
            }
            return Math.Abs(total / (EndCycle - StartCycle + 1));
        }
        #endregion

        /// <summary>
        /// Leaves the default HrmSetting values when no non-NTC well has melt data or the first
        /// curve is empty. Each curve's peak is the starting point for both traversals; only curves
        /// whose traversal finds a flat stretch contribute an index, and the means are truncated to
        /// int. Temperatures are read from the first curve's Xticks, so all curves are expected to
        /// share its index-to-temperature mapping.
        /// </summary>
        public static HrmSetting CalculateDefaults2(IAnalysisSource analysisSource, Assay selectedAssay)
        {
            var hrmSettings = new HrmSetting();
            IList<WellRow> wellRows = analysisSource.GetWellRowsByAssayIgnorePcr(selectedAssay.Name);
            var componentMeltRows = wellRows.Where(item => item.WellSlot.AssayRole != AssayRole.NTCRole).Select(r => r.MeltCurveData).ToList();

            if (!componentMeltRows.Any() || componentMeltRows[0].Fluorescences.Length == 0)
            {
                return hrmSettings;
            }

            var startIndexPreMelt = new List<int>();
            var startIndexPostMelt = new List<int>();
            foreach (var componentMeldRow in componentMeltRows)
            {
                var maxValue = componentMeldRow.Fluorescences.Max();
                // FindIndex returns the first occurrence, so a flat top uses its leftmost peak
                // index.
                var maxIndex = Array.FindIndex(componentMeldRow.Fluorescences, 0, item => item.Equals(maxValue));

                TraverseLeftSide(componentMeldRow.Fluorescences, maxIndex, startIndexPreMelt);
                TraverseRightSide(componentMeldRow.Fluorescences, maxIndex, startIndexPostMelt);
            }

            // These fallbacks apply when no curve found a flat stretch: index 10 from the start,
            // and for a 200-point curve index 189 from the end.
            int meanPreMeltIndex = startIndexPreMelt.Count > 0 ? (int)startIndexPreMelt.Average() : NumInterval;
            int meanPostMeltIndex = startIndexPostMelt.Count > 0 ? (int)startIndexPostMelt.Average() : componentMeltRows[0].Fluorescences.Length - NumInterval - 1;
            // Noisy curves can put the averaged pre-melt index after the post-melt one; swapping
            // keeps the pre-melt window first.
            SwapingPrePostIndexForNoisyData(ref meanPreMeltIndex, ref meanPostMeltIndex);


            hrmSettings.PreMeltStart = componentMeltRows[0].Xticks[meanPreMeltIndex];
            // Each window spans one temperature unit starting at the chosen tick.
            hrmSettings.PreMeltEnd = hrmSettings.PreMeltStart + 1;
            hrmSettings.PostMeltStart = componentMeltRows[0].Xticks[meanPostMeltIndex];
            hrmSettings.PostMeltEnd = hrmSettings.PostMeltStart + 1;
            return hrmSettings;
        }

        private static void SwapingPrePostIndexForNoisyData(ref int meanPreMeltIndex, ref int meanPostMeltIndex)
        {
            if (meanPreMeltIndex > meanPostMeltIndex)
            {
                int temp = meanPreMeltIndex;
                meanPreMeltIndex = meanPostMeltIndex;
                meanPostMeltIndex = temp;
            }
        }

        /// <summary>
        /// Walks left from the peak while i &gt; CycleRange, so i - CycleRange stays in range.
        /// Because the peak is the maximum, the first slope is never negative; a later negative
        /// slope means the curve rose going left, and the walk stops without a result. The first
        /// index with slope at most 0.0001 is recorded: values of 1.000 at i and 0.999 twenty
        /// points left give 0.00005, so i is recorded.
        /// </summary>
        private static void TraverseLeftSide(double[] fluorescences, int startIndex, List<int> preMeltIndexes)
        {
            for (int i = startIndex; i > CycleRange; i--)
            {
                // The difference is taken over CycleRange points, so this is a per-point slope.
                double result = (fluorescences[i] - fluorescences[i - CycleRange]) / CycleRange; // (Y2-Y1)/(X2-X1)
                if (result < 0)
                {
                    return;
                }
                if (result <= 0.0001)
                {
                    preMeltIndexes.Add(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Mirrors TraverseLeftSide. Here the slope is the drop from cycle to cycle + CycleRange,
        /// which is positive while the curve falls to the right. cycleEnd keeps cycle + CycleRange
        /// inside the array, and the flatness limit of 0.0003 is looser than the left side's.
        /// </summary>
        private static void TraverseRightSide(double[] fluorescences, int startIndex, List<int> postMeltIndexes)
        {
            int cycleEnd = fluorescences.Length - CycleRange - 1;
            for (var cycle = startIndex; cycle < cycleEnd; cycle++)
            {
                double postMeltSlop = (fluorescences[cycle] - fluorescences[cycle + CycleRange]) / CycleRange; // (Y2-Y1)/(X2-X1)
                if (postMeltSlop < 0)
                {
                    return;
                }
                if (postMeltSlop <= 0.0003)
                {
                    postMeltIndexes.Add(cycle);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses every well row of the assay, NTC wells included, and reads their component PCR melt
        /// data. Only the first curve's length is checked and used for dataPoints and startIndex,
        /// so every curve is expected to be at least that long. For 250 points, dataPoints is 25,
        /// the pre-melt line is fitted on indices 50..74 and the post-melt line on 225..249.
        /// </summary>
        public static HrmSetting CalculateDefaults(IAnalysisSource analysisSource, Assay selectedAssay)
        {
            var hrmSettings = new HrmSetting();
            IList<WellRow> wellRows = analysisSource.GetWellRowsByAssayIgnorePcr(selectedAssay.Name);
            List<RowData> componentMeltRows = wellRows.Select(r => r.ComponentPcrMeltData).ToList();
            if (!componentMeltRows.Any())
            {
                return hrmSettings;
            }

            int totalDataPoints = componentMeltRows.First().Fluorescences.Count();
            if (totalDataPoints < MinDataPoints)
            {
                return hrmSettings;
            }

            int dataPoints = totalDataPoints / NumInterval;
            int startIndex = totalDataPoints - dataPoints;

            var listPreMeltEnd = new List<double>();
            var listPostMeltStart = new List<double>();

            foreach (RowData componentMelt in componentMeltRows)
            {
                FitLine leftSidePreMeltLine = CalculateLinearFit(componentMelt, dataPoints, LeftOffsetIndex);
                FitLine rightSidePostMeltLine = CalculateLinearFit(componentMelt, dataPoints, startIndex);
                NormalizationRegion region = CalculateNormalizationRegion(componentMelt, leftSidePreMeltLine, rightSidePostMeltLine);

                listPreMeltEnd.Add(region.GetPreMeltEnd(componentMelt, leftSidePreMeltLine));
                listPostMeltStart.Add(region.GetPostMeltStart(componentMelt, rightSidePostMeltLine));
            }

            // Per-well temperatures are averaged and rounded to one decimal: 64.96 and 65.10
            // average to 65.03, which rounds to 65.0 and gives a pre-melt window of 64.0..65.0.
            hrmSettings.PreMeltEnd = Math.Round(listPreMeltEnd.Average(), 1);
            hrmSettings.PreMeltStart = hrmSettings.PreMeltEnd - 1;

            hrmSettings.PostMeltStart = Math.Round(listPostMeltStart.Average(), 1);
            hrmSettings.PostMeltEnd = hrmSettings.PostMeltStart + 1;

            // Clamping runs after both windows are built, so a clamped window keeps its one-unit
            // width.
            AdjustHrmSettingsWithinDerivativeBoundary(hrmSettings);
            return hrmSettings;
        }

        /// <summary>
        /// Moves a window that starts below DerivativeMeltStart, or ends above DerivativeMeltEnd,
        /// back inside by anchoring it to that boundary and re-deriving its other end. The pre-melt
        /// and post-melt checks are independent.
        /// </summary>
        private static void AdjustHrmSettingsWithinDerivativeBoundary(HrmSetting hrmSetting)
        {
            if (hrmSetting.PreMeltStart < HrmExperiment.DerivativeMeltStart)
            {
                hrmSetting.PreMeltStart = HrmExperiment.DerivativeMeltStart;
                hrmSetting.PreMeltEnd = hrmSetting.PreMeltStart + 1;
            }

            if (hrmSetting.PostMeltEnd > HrmExperiment.DerivativeMeltEnd)
            {
                hrmSetting.PostMeltEnd = HrmExperiment.DerivativeMeltEnd;
                hrmSetting.PostMeltStart = hrmSetting.PostMeltEnd - 1;
            }
        }

        /// <summary>
        /// Scans each index from LeftOffsetIndex to the end and records, for each temperature, its
        /// distance to the nearer of the two lines. Tuple j therefore matches array index
        /// LeftOffsetIndex + j, an offset NormalizationRegion relies on. Xticks and Fluorescences
        /// must have the same length.
        /// </summary>
        private static NormalizationRegion CalculateNormalizationRegion(RowData componentMelt, FitLine preMeltLine, FitLine postMeltLine)
        {
            var region = new NormalizationRegion();
            for (int i = LeftOffsetIndex; i < componentMelt.Xticks.Length; i++)
            {
                double meltDifferenceInPreMelt = preMeltLine.CalculateMeltDifference(componentMelt.Xticks[i], componentMelt.Fluorescences[i]);
                double meltDifferenceInPostMelt = postMeltLine.CalculateMeltDifference(componentMelt.Xticks[i], componentMelt.Fluorescences[i]);

                region.Add(Math.Min(meltDifferenceInPreMelt, meltDifferenceInPostMelt), componentMelt.Xticks[i]);
            }
            return region;
        }

        /// <summary>
        /// Copies dataPoints consecutive (temperature, fluorescence) pairs starting at startIndex
        /// into float arrays for CqAnalysis.LinearFit; FitLine reads the result as intercept, then
        /// slope. startIndex + dataPoints must not exceed the curve length.
        /// </summary>
        private static FitLine CalculateLinearFit(RowData componentMelt, int dataPoints, int startIndex)
        {
            var x = new float[dataPoints];
            var y = new float[dataPoints];

            int i;
            for (i = 0; i < dataPoints; i++)
            {
                x[i] = (float)componentMelt.Xticks[startIndex + i];
                y[i] = (float)componentMelt.Fluorescences[startIndex + i];
            }

            var result = CqAnalysis.LinearFit(x, y);

            return new FitLine(result);
        }

        /// <summary>
        /// Collects (distance to nearer fitted line, temperature) pairs in scan order. The entry
        /// with the largest distance marks the middle of the transition, and the pre-melt end and
        /// post-melt start are searched outward from it.
        /// </summary>
        private class NormalizationRegion
        {
            /// <summary>
            /// Tolerance for the curve meeting the pre-melt line; the post-melt tolerance below is
            /// tighter.
            /// </summary>
            private const double LeftErrorGap = 0.009;
            private const double RightErrorGap = 0.002;
            private readonly List<Tuple<double, double>> _tuples = new List<Tuple<double, double>>();

            public void Add(double data, double temperature)
            {
                _tuples.Add(new Tuple<double, double>(data, temperature));
            }

            public double GetPreMeltEnd(RowData componentMelt, FitLine preMeltLine)
            {
                // Walks left from the transition to the first point within LeftErrorGap of the
                // pre-melt line. If no point qualifies, it returns the first scanned tick, at
                // LeftOffsetIndex.
                for (int i = GetMaxErrorIndex(); i >= 0; i--)
                {
                    double y = preMeltLine.GetYValue(_tuples[i].Item2);
                    double diff = Math.Abs(y - componentMelt.Fluorescences[LeftOffsetIndex + i]);
                    if (diff < LeftErrorGap)
                    {
                        return componentMelt.Xticks[LeftOffsetIndex + i];
                    }
                }
                return componentMelt.Xticks[LeftOffsetIndex];
            }

            public double GetPostMeltStart(RowData componentMelt, FitLine postMeltLine)
            {
                // Walks right to the first point within RightErrorGap of the post-melt line,
                // falling back to the last tick.
                for (int i = GetMaxErrorIndex(); i < _tuples.Count; i++)
                {
                    double y = postMeltLine.GetYValue(_tuples[i].Item2);
                    double diff = Math.Abs(y - componentMelt.Fluorescences[LeftOffsetIndex + i]);
                    if (diff < RightErrorGap)
                    {
                        return componentMelt.Xticks[LeftOffsetIndex + i];
                    }
                }

                return componentMelt.Xticks[componentMelt.Xticks.Length - 1];
            }

            /// <summary>
            /// Max throws on an empty list, so the region needs at least one point; FindIndex then
            /// returns the first of any tied maxima.
            /// </summary>
            private int GetMaxErrorIndex()
            {
                var maxError = _tuples.Max(item => item.Item1);
                return _tuples.FindIndex(item => item.Item1.Equals(maxError));
            }
        }

        private class FitLine
        {
            public FitLine(float[] result)
            {
                Intercept = result[0];
                Slope = result[1];
            }

            private float Slope { get; set; }

            private float Intercept { get; set; }

            public double GetYValue(double x)
            {
                return x * Slope + Intercept;
            }

            /// <summary>
            /// Gives the absolute vertical distance from (x, y) to the line: with slope 0.5,
            /// intercept 1 and x 4 the line gives 3, so y 2.5 is 0.5 away.
            /// </summary>
            public double CalculateMeltDifference(double x, double y)
            {
                return Math.Abs(GetYValue(x) - y);
            }
        }
    }
}
