/*
 * Builds per-assay melt analyses for a study and, as a side effect, normalizes the selected
 * assay's melt curves on its well rows. AnalyzeStudy returns one analysis per assay, each wrapping
 * a Cq analysis, but only when the first raw amplification trace has more than ten readings. When
 * raw melt data exists, it then fills in default HRM intervals for the selected assay and runs
 * CalculateMeltData. That step subtracts an exponential background from each well's component melt
 * curve, rescales the result to 0–100 and then computes each well's difference from the reference
 * well. The melt results are stored on WellRow objects, not in the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    /// <summary>
    /// Analysis for HighResolutionMelt experiment
    /// </summary>
    [Serializable]
    public class HighResolutionMeltAnalysis : AnalysisBase
    {
        /// <summary>
        /// row analysis
        /// </summary>
        public readonly IEnumerable<RowData> Rows;

        /// <summary>
        ///   Settings
        /// </summary>
        public Assay Setting { get; set; }

        public CqAnalysis CqAnalysis;

        /// <summary>
        ///   Analyzes the high resolution melt data of the provided study.
        /// </summary>
        /// <param name="analysisSource"> study data </param>
        public static IEnumerable<HighResolutionMeltAnalysis> AnalyzeStudy(IAnalysisSource analysisSource)
        {
            var analyses = new List<HighResolutionMeltAnalysis>();

            // Only the first selected assay drives the melt processing, whereas the amplification
            // analyses below cover every assay.
            var selectedAssay = analysisSource.Assays.FirstOrDefault(assay => assay.IsSelected);

            if (selectedAssay == null ||
                !analysisSource.WellRows.Any())
                return analyses;

            // The cast throws if the source is not a Study.
            var study = ((Study) analysisSource);

            if (study.WellTable != null
                && study.WellTable.RawDatas != null
                && study.WellTable.RawDatas.Count > 0
                && study.WellTable.RawDatas[0].Fluorescences != null
                && study.WellTable.RawDatas[0].Fluorescences.Length > 10)
            {
                foreach (var assay in analysisSource.Assays)
                {
                    var wellRow = analysisSource.GetWellRowsByAssay(assay.Name);

                    var rowData = ExtractRowData(wellRow);

                    var analysis = new HighResolutionMeltAnalysis(rowData, assay);

                    PopulateAnalysisResults(wellRow, analysis);

                    analyses.Add(analysis);
                }
            }

            if (study.WellTable != null
                && study.WellTable.RawMeltDatas != null
                && study.WellTable.RawMeltDatas.Count > 0
                && study.WellTable.RawMeltDatas[0].Fluorescences != null)
            {

                // The defaults must be in place before CalculateMeltData reads the pre-melt and
                // post-melt temperatures.
                DefineHrmSetting(analysisSource, selectedAssay);

                CalculateMeltData(analysisSource, selectedAssay);
            }


            return analyses;
        }

        public static void DefineHrmSetting(IAnalysisSource analysisSource, Assay assay)
        {
            // An interval setting that is already defined is kept; only an undefined one is
            // replaced by computed defaults.
            if (!assay.HrmSetting.IsDefined)
            {
                assay.HrmSetting = NormalizationInterval.CalculateDefaults2(analysisSource, assay);
            }
        }

        public static void CalculateMeltData(IAnalysisSource analysisSource, Assay assay)
        {
            // All temperature axes are taken from the first well row, so every row is treated as
            // sharing them. An empty source or an empty component axis leaves all rows untouched.
            if (analysisSource.WellRows.Count == 0 ||
                analysisSource.WellRows.First().ComponentPcrMeltData.Xticks.Length == 0)
                return;

            var componentTemperature = analysisSource.WellRows.First().ComponentPcrMeltData.Xticks;
            var meltCurveTemperature = analysisSource.WellRows.First().MeltCurveData.Xticks;

            // Converts the pre-melt start temperature into an index on the component axis at ten
            // ticks per degree, rounded: a start of 70.0 with a minimum tick of 55.0 gives index
            // 150.
            var componentMeltStartIndex = (int) Math.Round((assay.HrmSetting.PreMeltStart - analysisSource.WellRows.First()
                                                                                                 .ComponentPcrMeltData.Xticks.Min())*10);

            var leftNormInterval = new NormalizationInterval(meltCurveTemperature, assay.HrmSetting.PreMeltStart,
                                                             assay.HrmSetting.PreMeltEnd);
            var rightNormInterval = new NormalizationInterval(meltCurveTemperature, assay.HrmSetting.PostMeltStart,
                                                              assay.HrmSetting.PostMeltEnd);

            // The span runs inclusively from the left interval's first cycle to the right
            // interval's last: StartCycle 5 and EndCycle 40 give 36 points. The same span of
            // melt-curve temperatures becomes the X axis of every normalized and difference curve.
            var totalNormalizationCycles = rightNormInterval.EndCycle - leftNormInterval.StartCycle + 1;
            var normalizeTemps = meltCurveTemperature.Skip(leftNormInterval.StartCycle).Take(totalNormalizationCycles).ToArray();

            // The query is deferred, so it is re-run both in the loop below and inside
            // PopulateDifferenceMeltData. NTC and excluded wells get no normalized or difference
            // data.
            IEnumerable<WellRow> wellRows = analysisSource.WellRows.Where(item => item.WellSlot.Assay.Name == assay.Name && 
                                                                                  item.WellSlot.AssayRole != AssayRole.NTCRole &&
                                                                                  !item.WellSlot.Well.Excluded);

            // apply background subtraction and normalization
            foreach (var wellRow in wellRows)
            {
                var subtractions = BackgroundSubtraction(wellRow, totalNormalizationCycles, componentMeltStartIndex, 
                                                                                            componentTemperature, 
                                                                                            rightNormInterval, 
                                                                                            leftNormInterval);
                RescaleAndPopulateNormalizedData(wellRow, subtractions, normalizeTemps);
            }

            PopulateDifferenceMeltData(wellRows, assay, normalizeTemps);
        }

        /// <summary>
        /// Populates the difference data.
        /// </summary>
        /// <param name="wellRows">The well rows.</param>
        /// <param name="selectedAssay">The selected assay.</param>
        /// <param name="normalizeTemps">The normalize temps.</param>
        private static void PopulateDifferenceMeltData(IEnumerable<WellRow> wellRows, Assay selectedAssay, double[] normalizeTemps)
        {
            // Without a reference well that has normalized data, no difference curves are produced
            // and any existing ones are left as they were.
            WellRow referenceWellRow = wellRows.FirstOrDefault(item => item.WellSlot.Assay.Name == selectedAssay.Name && item.WellSlot.Well.IsReference);
            if (referenceWellRow == null || referenceWellRow.NormalizedMeltData == null)
                return;

            var referenceFluorescences = referenceWellRow.NormalizedMeltData.Fluorescences;

            foreach (var wellRow in wellRows)
            {
                var fluorescences = wellRow.NormalizedMeltData.Fluorescences;

                var fluorescencesDifference = new double[fluorescences.Length];
                // The reference array is indexed by each well's length, so the reference curve
                // must be at least as long as every other curve.
                for (int i = 0; i < fluorescences.Count(); i++)
                    fluorescencesDifference[i] = fluorescences[i] - referenceFluorescences[i];

                wellRow.DifferenceMeltData = new RowData(wellRow.WellSlot, fluorescencesDifference) { Xticks = normalizeTemps };
            }
        }

        /// <summary>
        /// subtracts an exponential background from the component melt data
        /// y = A * e^(BX)
        /// </summary>
        /// <param name="wellRow"></param>
        /// <param name="totalNormalizationCycles"></param>
        /// <param name="componentMeltStartIndex"></param>
        /// <param name="componentTemp"></param>
        /// <param name="rightNormInterval"></param>
        /// <param name="leftNormInterval"></param>
        /// <returns></returns>

        private static double[] BackgroundSubtraction(WellRow wellRow, int totalNormalizationCycles, int componentMeltStartIndex, 
                                                                       double[] componentTemp, NormalizationInterval rightNormInterval, NormalizationInterval leftNormInterval)
        {
            var leftMeltCurveAverage = leftNormInterval.GetAverage(wellRow.MeltCurveData.Fluorescences);
            var rightMeltCurveAverage = rightNormInterval.GetAverage(wellRow.MeltCurveData.Fluorescences);

            // lambda = (log2 - log1) / (x2 - x1)
            // This is the lambda of the known equation
            var lambdaX = (Math.Log(rightMeltCurveAverage) - Math.Log(leftMeltCurveAverage)) / (rightNormInterval.MidPointTemperature - leftNormInterval.MidPointTemperature);

            // The scale is the left average divided by lambda, made positive with Math.Abs, so the
            // subtracted background is positive whatever the sign of lambda.
            double y0 = Math.Abs(leftMeltCurveAverage / lambdaX);

            var fluorescences = wellRow.ComponentPcrMeltData.Fluorescences;

            var subtractedComponentData = new double[totalNormalizationCycles];
            var fluorIndex = componentMeltStartIndex;
            // Walks the component curve from the pre-melt start index. If the component axis ends
            // first, the loop stops and the remaining output entries stay zero.
            for (var i = 0; i < totalNormalizationCycles; i++)
            {
                var substractFluor = y0 * Math.Exp(lambdaX * (componentTemp[fluorIndex] - leftNormInterval.MidPointTemperature));
                subtractedComponentData[i] = fluorescences[fluorIndex] - substractFluor;
                fluorIndex++;
                if (fluorIndex >= componentTemp.Length) break;
            }
            return subtractedComponentData;
        }

        private static void RescaleAndPopulateNormalizedData(WellRow wellRow, double[] fluorescences, double[] normalizeTemps)
        {
            if (!fluorescences.Any())
                return;

            // Min-max scaling is done in place on the subtraction array: with min 10 and max 60, a
            // value of 35 becomes 50. If all values are equal, diff is zero and every point
            // becomes NaN.
            var minF = fluorescences.Min();
            var maxF = fluorescences.Max();

            double diff = maxF - minF;

            // Normalize to 100 region
            for (var i = 0; i < fluorescences.Count(); i++)
                fluorescences[i] = (fluorescences[i] - minF) / diff * 100;

            wellRow.NormalizedMeltData = new RowData(wellRow.WellSlot, fluorescences) { Xticks = normalizeTemps };
        }

        public HighResolutionMeltAnalysis(IEnumerable<RowData> rowData, Assay setting)
        {
            Rows = rowData;
            Setting = setting;

            // The Cq analysis is built from the same row data and assay, so both results for the
            // assay travel together in one object.
            CqAnalysis = new CqAnalysis(rowData, setting);
        }

        private static void PopulateAnalysisResults(IList<WellRow> wellRows, HighResolutionMeltAnalysis analysis)
        {
            CqAnalysis.PopulateAnalysisResults(wellRows, analysis.CqAnalysis);

            // Genotyping statistics are computed on the same well rows with single plexity, after
            // the Cq results are written.
            HrmGenotypingStatisticsHandler.CalculateStatistics(wellRows, Well.Plexity.Single);
        }

        public static bool IsUsable(HighResolutionMeltAnalysis analysis)
        {
            // Returns true only for a non-null analysis whose assay is selected.
            if (analysis == null
                || analysis.Rows.Count() < 0
                || !analysis.Setting.IsSelected)
                return false;

            return true;
        }
    }
}
