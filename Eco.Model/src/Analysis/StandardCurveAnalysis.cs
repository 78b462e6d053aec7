/*
 * Fits a standard curve for each assay and derives a quantity for every well of that assay.
 * AnalyzeStudy takes each assay's well rows and turns them into row data. If the curves are long
 * enough, it constructs an analysis, whose constructor runs the Cq analysis, fits the curve from
 * standards that have both a Cq and a positive quantity, and maps every row to a quantity. The
 * results are then written back onto the well rows, statistics are computed, unknowns outside the
 * standards' quantity range are flagged, and the efficiency, equation and R² display strings are
 * set. Row data, Cq values and quantities are all indexed in the same row order.
 */
using System.Collections.Generic;
using System.Linq;
using Lorroza.Enumerations;

namespace Eco.Model.Analysis
{
    [System.Serializable]
    public class StandardCurveAnalysis : AnalysisBase
    {
        public const double DefaultAutoThreshold = 0.02;
        /// <summary>
        /// NaN never compares equal to itself, so callers must test for it with double.IsNaN rather
        /// than ==.
        /// </summary>
        public static readonly double NoCqFound = double.NaN;

        private string _efficiency;
        private string _equation;
        private string _rSquared;

        public readonly IEnumerable<RowData> Rows;

        /// <summary>
        /// Gets or sets the setting.
        /// </summary>
        /// <value>The setting.</value>
        public Assay Setting { get; set; }

        public CqAnalysis CqAnalysis;

        public double[] Quantities;
        public StandardCurve StandardCurve;

        public static IEnumerable<StandardCurveAnalysis> AnalyzeStudy(IAnalysisSource analysisSource)
        {
            // Holds one entry per assay in the source's assay order, with null for an assay that
            // cannot be analysed, so callers must expect nulls.
            var results = new List<StandardCurveAnalysis>();

            foreach (var assay in analysisSource.Assays)
            {
                var wellRows = analysisSource.GetWellRowsByAssay(assay.Name);
                var rowdata = ExtractRowData(wellRows);

                if (IsAnalyzable(rowdata, assay))
                {
                    var analysis = new StandardCurveAnalysis(rowdata, assay);
                    PopulateAnalysisResults(wellRows, analysis);
                    analysis.PopulateEfficiencyEquation();
                    results.Add(analysis);
                }
                else
                {
                    // If the baselineEnd is greater than the number of data points of a channel then nothing is populated in that channel of the wellRows.
                    // This lead to a problem in indexing in populateAnayslisResults. So to resolve this issue we are returning null if it is not analyzable.
                    results.Add(null);
                }
            }
            return results;
        }

        /// <summary>
        /// Cq results are populated first, then quantities, and only then statistics and range
        /// flags, which read the quantities just written.
        /// </summary>
        private static void PopulateAnalysisResults(IList<WellRow> wellRows, StandardCurveAnalysis analysis)
        {
            CqAnalysis.PopulateAnalysisResults(wellRows, analysis.CqAnalysis);

            var concentrationResults = analysis.Quantities;
            var num = 0;

            foreach (var wellRow in wellRows)
            {
                // Quantities and wellRows are walked in parallel by position; a NaN quantity
                // becomes null on the well.
                var quantity = double.IsNaN(concentrationResults[num]) ? (double?)null : concentrationResults[num];
                wellRow.WellSlot.Quantity = quantity;
                // Since std curve well row is a wellrow so this is propagated automatically, but not for sample wellrow.
                if (wellRow is StdCurveWellRow)
                {
                    (wellRow as StdCurveWellRow).Quantity = quantity;
                }
                num++;
            }

            StandardCurveStatisticsHandler.CalculateStatistics(wellRows);
            FlagUnknownSampleOutOfRange(wellRows);
        }

        /// <summary>
        /// The range runs from the smallest to the largest standard quantity, with nulls ignored by
        /// Min and Max. Lifted comparisons with null are false, so an unknown with no quantity, or
        /// any unknown when there are no standards, is marked not out of range. For example,
        /// standards from 10 to 1000 put an unknown at 5 or 2000 out of range and one at 1000 in
        /// range. Every row is cast to StdCurveWellRow.
        /// </summary>
        public static void FlagUnknownSampleOutOfRange(IEnumerable<WellRow> wellRows)
        {
            var standardWellRows = wellRows.Cast<StdCurveWellRow>().Where(item => (item.WellSlot.AssayRole.IsStandard));
            var standardWellMinimumQuantity = standardWellRows.Min(item => item.Quantity);
            var standardWellMaximumQuantity = standardWellRows.Max(item => item.Quantity);

            var unknownWellRows = wellRows.Cast<StdCurveWellRow>().Where(wellRow => wellRow.WellSlot.AssayRole.IsUnknown);
            foreach (var unknownWellRow in unknownWellRows)
            {
                if (unknownWellRow.Quantity < standardWellMinimumQuantity || unknownWellRow.Quantity > standardWellMaximumQuantity)
                {
                    unknownWellRow.IsUnknownSampleOutOfRange = true;
                }
                else
                {
                    unknownWellRow.IsUnknownSampleOutOfRange = false;
                }
            }
        }

        /// <summary>
        /// Order matters here: the Cq analysis must exist before GenerateStandardCurve reads its
        /// values, and the curve must be fitted before MapQuantities uses its coefficients.
        /// </summary>
        public StandardCurveAnalysis(IEnumerable<RowData> rowData, Assay setting)
        {
            Rows = rowData;
            Setting = setting;

            StandardCurve = new StandardCurve();

            CqAnalysis = new CqAnalysis(rowData, setting);

            GenerateStandardCurve();
            MapQuantities();
        }

        /// <summary>
        /// Finds the shortest fluorescence curve, starting from short.MaxValue, so empty input
        /// counts as analysable. With a manual baseline, a curve shorter than BaselineEnd fails:
        /// BaselineEnd 15 with a 12-point curve returns false. With an auto baseline the method
        /// returns true.
        /// </summary>
        private static bool IsAnalyzable(IEnumerable<RowData> rowData, Assay setting)
        {
            var minFluorescence = rowData.Aggregate((int)short.MaxValue, (current, r) => System.Math.Min(current, (r.Fluorescences.Length)));

            if (!setting.IsAutoBaseline && minFluorescence < setting.BaselineEnd)
            {
                return false;
            }
            return true;
        }

        #region Standard Curve

        /// <summary>
        /// calcCount indexes CqValues in step with Rows, so non-standard rows advance it too, at
        /// the bottom of the loop.
        /// </summary>
        private void GenerateStandardCurve()
        {
            var calcCount = 0;
            foreach (var rowData in Rows)
            {
                if (rowData.WellSlot.AssayRole.IsStandard)
                {
                    // A standard without a quantity has no concentration to fit.
                    var concentration = rowData.WellSlot.Quantity ?? 0;

                    // Standards without a Cq or a positive quantity (an analysis stores 0 for a
                    // missing one) are left out of the fit, but calcCount still advances to stay
                    // aligned with the rows.
                    if (double.IsNaN(CqAnalysis.CqValues[calcCount]) || !(rowData.WellSlot.Quantity > 0))
                    {
                        calcCount++;
                        continue;
                    }
                    var standardCurvePoint = new StandardCurvePoint(concentration, CqAnalysis.CqValues[calcCount]);
                    StandardCurve.Add(standardCurvePoint);
                }

                calcCount++;
            }
            StandardCurve.FitStandardCurve();
        }

        /// <summary>
        /// Standards keep their entered quantity, or 0 if none; other rows invert the fitted line
        /// Cq = c0 + c1 * log10(quantity). For example, c0 = 35, c1 = -3.3 and Cq 28.4 give (28.4 -
        /// 35) / -3.3 = 2, so the quantity is 10^2 = 100. A NaN Cq gives NaN, which is later stored
        /// on the well as null.
        /// </summary>
        private void MapQuantities()
        {
            Quantities = new double[Rows.Count()];
            var index = 0;

            foreach (var rowData in Rows)
            {
                if (rowData.WellSlot.AssayRole.IsStandard)
                {
                    Quantities[index] = rowData.WellSlot.Quantity ?? default(double);
                }
                else
                {
                    var concentration = CqAnalysis.CqValues[index] - StandardCurve.CurveCoefficients[0];
                    concentration = concentration / StandardCurve.CurveCoefficients[1];
                    concentration = System.Math.Pow(10, concentration);
                    Quantities[index] = concentration;
                }

                index++;
            }
        }
        #endregion

        /// <summary>
        /// Usable means the analysis is non-null, has at least one curve point and has a selected
        /// assay setting.
        /// </summary>
        public static bool IsUsable(StandardCurveAnalysis analysis)
        {
            return analysis != null &&
                   analysis.Rows.Count() >= 0 &&
                   analysis.StandardCurve.Count > 0 &&
                   analysis.Setting.IsSelected;
        }

        public string Efficiency
        {
            get { return _efficiency; }
            set
            {
                _efficiency = value;
                RaisePropertyChanged(() => Efficiency);
            }
        }


        public string Equation
        {
            get { return _equation; }
            set
            {
                _equation = value;
                RaisePropertyChanged(() => Equation);
            }
        }

        public string RSquared
        {
            get { return _rSquared; }
            set
            {
                _rSquared = value;
                RaisePropertyChanged(() => RSquared);
            }
        }

        /// <summary>
        /// Sets the three display strings through their properties, raising a change notification
        /// for each.
        /// </summary>
        private void PopulateEfficiencyEquation()
        {
            Efficiency = GetEfficiencyString(StandardCurve.Efficiency, StandardCurve.CalculateEfficiencyError());
            Equation = StandardCurve.GetEquationString();
            RSquared = GetRSquaredString(StandardCurve.CalculateRSquared());
        }

        /// <summary>
        /// A negative, infinite or NaN efficiency shows "N/A". Otherwise the efficiency appears as
        /// a percentage number and its error with a percent sign, so 0.95 and 0.012 give "95 ±
        /// 1.2%".
        /// </summary>
        private string GetEfficiencyString(double efficiency, double efficiencyError)
        {
            if (efficiency < 0 || double.IsInfinity(efficiency) || double.IsNaN(efficiency))
            {
                return "N/A";
            }
            return string.Format("{0:#.##} ± {1:0.##%}", efficiency * 100, efficiencyError);
        }

        /// <summary>
        /// Uses three decimals, so 0.98765 becomes "0.988"; an infinite or NaN value shows "N/A".
        /// </summary>
        private string GetRSquaredString(double rSquared)
        {
            if (double.IsInfinity(rSquared) || double.IsNaN(rSquared))
            {
                return "N/A";
            }
            return string.Format("{0:0.000}", rSquared);
        }

    }
}
