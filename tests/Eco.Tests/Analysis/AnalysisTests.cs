/*
 * Builds studies from generated run files and checks each analysis the model runs on them: the
 * standard-curve fit and quantification, relative quantity by two algorithms, melt normalization
 * and difference curves, per-allele genotyping, and the Cq-variation check across plates. Each
 * test creates its study through NewFile, which records every StudyFile so Dispose can release
 * them afterwards. Dispose also resets Messenger, so handlers that a MainViewModel registers do
 * not reach later tests in the shared collection. Row looks up a well row by well index, and by
 * assay name where a well holds more than one assay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.Model.AnalysisSettings;
using Eco.Model.Messages;
using Eco.Tests.ViewModel;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Lorroza.Enumerations;
using Xunit;

namespace Eco.Tests.Analysis
{
    /// <summary>
    /// The analyses that MainViewModel starts, each on a study opened from run files written from made-up
    /// curves. One collection with the view-model tests, since the Cq-variation check talks through
    /// Messenger.Default.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class AnalysisTests : IDisposable
    {
        /// <summary>Cycles per ten-fold dilution at 100 % efficiency.</summary>
        private static readonly double Log2Of10 = Math.Log(10, 2);

        /// <summary>
        /// Every StudyFile created during a test, so Dispose can release them all together.
        /// </summary>
        private readonly List<StudyFile> _files = new List<StudyFile>();

        public void Dispose()
        {
            // The Cq-variation test registers a MainViewModel on Messenger.Default; resetting here
            // keeps its handlers away from later tests.
            Messenger.Reset();
            _files.ForEach(file => file.Dispose());
        }

        private StudyFile NewFile(string experimentClass, bool melt = false, string experimentAttributes = "")
        {
            var file = new StudyFile(experimentClass, 40, melt, experimentAttributes);
            // Registering the file here is what lets Dispose release it.
            _files.Add(file);
            return file;
        }

        private static WellRow Row(Study study, int well, string assay = null)
        {
            // Single throws on zero or several matches, so for wells with two assays (genotyping)
            // the assay name must be given.
            return study.WellRows.Single(r => r.WellSlot.Well.Index == well && (assay == null || r.WellSlot.Assay.Name == assay));
        }

        [Fact]
        public void StandardCurveFitsTheStandardsAndQuantifiesTheUnknownWithManualAndAutomaticSettings()
        {
            var file = NewFile("StdCurveExperiment");
            file.Sample("S1").Target("GAPDH", "FAM");
            var run = file.Run("Plate");
            // Standards 1e5..1e2 copies one dilution (log2 10 cycles) apart, off the line by +-0.05 cycles (which
            // leaves the fit as it is); the unknown holds 10^3.5.
            var offsets = new[] { 0.05, -0.05, -0.05, 0.05, 0 };
            // The offsets sum to zero, and their products with x - 3.5 (1.5, 0.5, -0.5, -1.5) also
            // sum to zero, so slope and intercept match the noise-free line.
            for (var well = 0; well < 5; well++)
            {
                // Wells 0 to 3 are standards at log10 quantity 5, 4, 3, 2; well 4 is the unknown
                // at 3.5.
                var log = well < 4 ? 5.0 - well : 3.5;
                file.Well("Plate", well, "S1", well < 4 ? "Standard" : "Unknown", well < 4 ? Math.Pow(10, log) : (double?)null, null, "GAPDH");
                // For example, well 1 (log 4) gets 14 + 3.3219 - 0.05 = 17.27, and the unknown
                // gets 14 + 1.5 × 3.3219 = 18.98.
                run.AddAmplification(well, enumReporter.FAM, file.Amplification(14 + (5 - log) * Log2Of10 + offsets[well]));
            }
            // A standard with no quantity entered stays out of the fit.
            file.Well("Plate", 5, "S1", "Standard", "GAPDH");
            // This well has a curve but no quantity, so the fit still counts 4 standards.
            run.AddAmplification(5, enumReporter.FAM, file.Amplification(14 + Log2Of10));
            var study = Study.Open(file.Write());
            var assay = study.Assays.Single();
            // Manual baseline 3 to 8 and threshold 0.2 are used on the first pass; the second pass
            // switches both to automatic.
            assay.IsAutoBaseline = false;
            assay.BaselineStart = 3;
            assay.BaselineEnd = 8;
            assay.IsAutoThreshold = false;
            assay.ManualDeltaRnThreshold = 0.2;

            // The same assertions must hold for manual and for automatic baseline and threshold.
            foreach (var automatic in new[] { false, true })
            {
                assay.IsAutoBaseline = automatic;
                assay.IsAutoThreshold = automatic;

                var analysis = StandardCurveAnalysis.AnalyzeStudy(study).Single();

                Assert.True(StandardCurveAnalysis.IsUsable(analysis));
                Assert.Equal(4, analysis.StandardCurve.Count);
                // A slope of -log2 10 ≈ -3.32 cycles per decade means the product doubles each
                // cycle.
                Assert.InRange(analysis.StandardCurve.CurveCoefficients[1], -Log2Of10 - 0.05, -Log2Of10 + 0.05);
                Assert.InRange(analysis.StandardCurve.Efficiency, 0.98, 1.02);
                Assert.InRange(analysis.StandardCurve.CalculateRSquared(), 0.999, 1.0);
                // Formatting 1.0 the same way keeps the expected text in the current culture's
                // decimal separator; "1.000" needs r² of at least 0.9995.
                Assert.Equal(1.0.ToString("0.000"), analysis.RSquared);
                // Slope error from log10 quantity, as the fit: sqrt(residuals² / (n - 2) / Σ(x - mean x)²).
                var points = Enumerable.Range(0, 4).Select(well => Tuple.Create(5.0 - well, Row(study, well).Cq.Value)).ToList();
                double slope = analysis.StandardCurve.CurveCoefficients[1], intercept = analysis.StandardCurve.CurveCoefficients[0];
                // Each residual is 0.05 in size, so 4 × 0.0025 / 2 / 5 = 0.001, and the root is
                // about 0.0316; 5 is Σ(x - 3.5)² = 2.25 + 0.25 + 0.25 + 2.25.
                var slopeError = Math.Sqrt(points.Sum(p => Math.Pow(p.Item2 - slope * p.Item1 - intercept, 2)) / 2 / points.Sum(p => Math.Pow(p.Item1 - 3.5, 2)));
                Assert.InRange(slopeError, 0.01, 0.05);
                // With efficiency ≈ 1 and slope ≈ -3.32, this gives 2 × 2.3026 × 0.0316 / 11.04 ≈
                // 0.0132, compared to six decimals.
                Assert.Equal((analysis.StandardCurve.Efficiency + 1) * Math.Log(10) * slopeError / (slope * slope), analysis.StandardCurve.CalculateEfficiencyError(), 6);
                var unknown = (StdCurveWellRow)Row(study, 4);
                // 10^3.5 ≈ 3162, so the quantity must fall within about 3067 to 3257.
                Assert.InRange(unknown.Quantity.Value, Math.Pow(10, 3.5) * 0.97, Math.Pow(10, 3.5) * 1.03);
                // 3.5 lies between the lowest (2) and highest (5) standard.
                Assert.False(unknown.IsUnknownSampleOutOfRange);
            }
        }

        /// <summary>
        /// Single-plex RQ study: target TGT and reference assay REF in the reference sample Ctrl and in Treated,
        /// where TGT comes up two cycles earlier (four times as much).
        /// </summary>
        private Study OpenRqStudy()
        {
            // The experiment attributes choose the single-plex RQ method and ΔΔCq as the starting
            // algorithm.
            var file = NewFile("RqExperiment", experimentAttributes: "rqSingleplexMethod=\"true\" rqAlgorithm=\"DeltaDeltaCq\"");
            // The true arguments make Ctrl the reference sample and REF the reference assay.
            file.Sample("Ctrl", true).Sample("Treated").Target("TGT", "FAM").Target("REF", "HEX", true);
            var run = file.Run("Plate");
            run.ExperimentType = enumExperimentType.RELATIVE_QUANTIFICATION;
            // ΔCq is 22 - 18 = 4 for Ctrl and 20 - 18 = 2 for Treated, so ΔΔCq = -2 and 2^2 =
            // 4-fold.
            var wells = new[] { Tuple.Create("Ctrl", "TGT", 22.0), Tuple.Create("Ctrl", "REF", 18.0), Tuple.Create("Treated", "TGT", 20.0), Tuple.Create("Treated", "REF", 18.0) };
            for (var well = 0; well < wells.Length; well++)
            {
                file.Well("Plate", well, wells[well].Item1, "Unknown", wells[well].Item2);
                run.AddAmplification(well, wells[well].Item2 == "TGT" ? enumReporter.FAM : enumReporter.HEX, file.Amplification(wells[well].Item3));
            }
            return Study.Open(file.Write());
        }

        [Fact]
        public void RelativeQuantityGivesFourFoldForBothAlgorithmsAndNothingWithoutAReferenceSample()
        {
            var study = OpenRqStudy();

            // Both algorithms are expected to give the same four-fold result on these curves.
            foreach (var algorithm in new[] { RqAlgorithm.DeltaDeltaCq, RqAlgorithm.EfficiencyCorrected })
            {
                study.AnalysisSetting.RqSetting.RqAlgorithm = algorithm;

                var analysis = RelativeQuantityAnalysis.AnalyzeStudy(study);

                // Relative quantities are keyed by technical replicate and assay name.
                var rq = analysis.RelativeQuantities.Single(pair => pair.Key.TechnicalReplicate.Sample == "Treated" && pair.Key.AssayName == "TGT");
                Assert.InRange(rq.Value.Value, 3.9, 4.1);
                Assert.InRange(((RqWellRow)Row(study, 2)).Rq.Value, 3.9, 4.1);
                // Well 0 is Ctrl with TGT, the reference sample itself, so its RQ is 1.
                Assert.InRange(((RqWellRow)Row(study, 0)).Rq.Value, 0.99, 1.01);
            }

            // With no reference sample left, the analysis returns null and the validator explains
            // why.
            study.Samples.Single(sample => sample.Name == "Ctrl").IsReference = false;

            Assert.Null(RelativeQuantityAnalysis.AnalyzeStudy(study));
            var message = new AnalysisValidator(study).Message;
            Assert.Equal(AnalysisValidatorMessage.AnalysisValidationType.NotAnalyzable, message.Type);
            Assert.Equal("Select reference assay and sample in Analysis Settings to display histogram.", message.Message);
        }

        [Fact]
        public void HighResolutionMeltNormalizesTheCurvesAndSetsApartTheWellThatMeltsOneDegreeHigher()
        {
            var file = NewFile("HrmExperiment", true);
            file.Sample("S1").Target("HRM", "FAM");
            var run = file.Run("Plate");
            // This gives 201 temperatures from 70.0 to 90.0 in 0.1 °C steps, rounded so that
            // summed steps do not drift off one decimal.
            var temperatures = Enumerable.Range(0, 201).Select(i => Math.Round(70 + i * 0.1, 1)).ToArray();
            // Melt at 80, 80 (more product, more background) and 81 °C, over an exponential background.
            var wells = new[] { Tuple.Create(80.0, 1.0), Tuple.Create(80.0, 1.3), Tuple.Create(81.0, 1.0) };
            for (var well = 0; well < wells.Length; well++)
            {
                double tm = wells[well].Item1, scale = wells[well].Item2;
                // A falling logistic that is at half height at tm and 0.5 °C wide.
                Func<double, double> melt = t => scale / (1 + Math.Exp((t - tm) / 0.5));
                Func<double, double> background = t => scale * 0.2 * Math.Exp(-0.05 * (t - 70));
                var fluorescence = temperatures.Select(t => melt(t) + background(t)).ToArray();
                // Minus the temperature derivative of melt plus background: the logistic gives
                // melt × (scale - melt) / scale / 0.5, and the exponential gives +0.05 ×
                // background.
                var derivative = temperatures.Select(t => melt(t) * (scale - melt(t)) / scale / 0.5 + 0.05 * background(t)).ToArray();
                file.Well("Plate", well, "S1", "Unknown", "HRM");
                // The derivative is stored as the melt curve, and the fluorescence as both the
                // component and the raw curve.
                run.AddCurve(well, enumResultType.MeltCurveFluorescence, enumReporter.FAM, derivative, temperatures);
                run.AddCurve(well, enumResultType.MeltCurveComponentPcr, enumReporter.FAM, fluorescence, temperatures);
                run.AddCurve(well, enumResultType.MeltCurveRaw, enumReporter.FAM, fluorescence, temperatures);
            }
            var study = Study.Open(file.Write());
            // Well 0 becomes the reference that the difference curves are taken against.
            study.AllExperiments[0].PlateLayout.Wells[0].IsReference = true;
            var assay = study.Assays.Single();

            // The result list is empty here, yet the run still fills in the assay's melt windows
            // and each row's normalized and difference data checked below.
            Assert.Empty(HighResolutionMeltAnalysis.AnalyzeStudy(study));

            var setting = assay.HrmSetting;
            Assert.True(setting.IsDefined);
            Assert.InRange(setting.PreMeltStart, 70.0, 78.0);
            Assert.InRange(setting.PostMeltStart, 82.0, 89.0);
            // Both automatic windows span exactly 1 °C.
            Assert.Equal(1.0, setting.PreMeltEnd - setting.PreMeltStart, 6);
            Assert.Equal(1.0, setting.PostMeltEnd - setting.PostMeltStart, 6);
            foreach (var well in new[] { 0, 1, 2 })
            {
                var normalized = Row(study, well).NormalizedMeltData;
                Assert.Equal(setting.PreMeltStart, normalized.Xticks.First(), 6);
                Assert.Equal(setting.PostMeltEnd, normalized.Xticks.Last(), 6);
                // Normalization runs from about 100 at the start of the pre-melt window to about 0
                // at the end of the post-melt window.
                Assert.InRange(normalized.Fluorescences.First(), 95.0, 100.0);
                Assert.InRange(normalized.Fluorescences.Last(), 0.0, 5.0);
            }
            // The reference well differs from itself by exactly zero everywhere.
            Assert.All(Row(study, 0).DifferenceMeltData.Fluorescences, value => Assert.Equal(0.0, value));
            // Well 1 melts at the same temperature with a larger signal, so it stays within 2;
            // well 2 melts 1 °C higher, so it differs by 20 to 100.
            Assert.InRange(Row(study, 1).DifferenceMeltData.Fluorescences.Max(Math.Abs), 0.0, 2.0);
            Assert.InRange(Row(study, 2).DifferenceMeltData.Fluorescences.Max(Math.Abs), 20.0, 100.0);

            // A window starting at 73.3 °C, where (73.3 - 70) * 10 falls just below 33: the component data must
            // still start at index 33, so the curve stays at half height at its melting temperature.
            setting.PreMeltStart = 73.3;
            // A manual 1 °C window, after which the analysis is run again.
            setting.PreMeltEnd = 74.3;
            HighResolutionMeltAnalysis.AnalyzeStudy(study);

            var curve = Row(study, 0).NormalizedMeltData;
            Assert.Equal(73.3, curve.Xticks.First(), 6);
            // Half height at 80 °C is 50 on the 0 to 100 scale, so this checks that the window
            // start does not shift the curve.
            Assert.InRange(curve.Fluorescences[Array.FindIndex(curve.Xticks, t => Math.Abs(t - 80) < 0.01)], 48.0, 53.0);
        }

        [Fact]
        public void GenotypingGivesEachAlleleRowItsCqAndEndPointDeltaR()
        {
            var file = NewFile("GenotypingExperiment");
            // The marker pairs the two allele targets, with allele 1 on FAM and allele 2 on HEX.
            file.Sample("S1")
                .Add("  <marker id=\"M1\" color=\"ff00ff00\" allele1=\"M1-Allele 1\" allele2=\"M1-Allele 2\" />")
                .Target("M1-Allele 1", "FAM", extra: "base=\"A\"")
                .Target("M1-Allele 2", "HEX", extra: "base=\"G\"");
            var run = file.Run("Plate");
            run.Application = enumApplicationOptions.enumGenotyping;
            run.ExperimentType = enumExperimentType.GENOTYPING;
            // A constant 0.1 over 40 cycles, a curve that never rises.
            var flat = Enumerable.Repeat(0.1, 40).ToArray();
            // Wells: allele 1 only, both alleles, allele 2 only.
            var curves = new[] { new[] { file.Amplification(18), flat }, new[] { file.Amplification(19), file.Amplification(19) }, new[] { flat, file.Amplification(18) } };
            for (var well = 0; well < curves.Length; well++)
            {
                // Each well holds both allele assays, so the rows are told apart by assay name in
                // Row.
                file.Well("Plate", well, "S1", "Unknown", "M1-Allele 1", "M1-Allele 2");
                // Slot order follows the assay order above: FAM for allele 1 first, then HEX for
                // allele 2.
                run.AddAmplification(well, enumReporter.FAM, curves[well][0]);
                run.AddAmplification(well, enumReporter.HEX, curves[well][1]);
            }
            var study = Study.Open(file.Write());

            var analyses = GenotypingAnalysis.AnalyzeStudy(study).ToList();

            // One analysis per allele, in target order.
            Assert.Equal(new[] { "M1-Allele 1", "M1-Allele 2" }, analyses.Select(a => a.Setting.Name));
            Assert.All(analyses, analysis => Assert.True(GenotypingAnalysis.IsUsable(analysis)));
            for (var well = 0; well < curves.Length; well++)
            {
                foreach (var allele in new[] { 0, 1 })
                {
                    var row = (GenotypingWellRow)Row(study, well, allele == 0 ? "M1-Allele 1" : "M1-Allele 2");
                    // Reference comparison works because each flat entry is the same array
                    // instance.
                    if (curves[well][allele] == flat)
                    {
                        Assert.Null(row.Cq);
                        // A flat curve has no Cq, and its end-point ΔR stays near zero.
                        Assert.InRange(row.DeltaR.Value, -0.05, 0.05);
                    }
                    else
                    {
                        Assert.InRange(row.Cq.Value, 10.0, 20.0);
                        Assert.InRange(row.DeltaR.Value, 0.95, 1.05);
                    }
                }
            }
        }

        [Fact]
        public void CqVariationFlagsThePlateWhosePlateControlIsOffTheMasterPlate()
        {
            var file = NewFile("StdCurveExperiment");
            file.Sample("S1").Target("GAPDH", "FAM");
            // Plate-control Cqs 0.3 and 1.0 cycles off the master plate's; the assay allows 0.5.
            var plates = new[] { Tuple.Create("Master", 20.0), Tuple.Create("Near", 20.3), Tuple.Create("Far", 21.0) };
            foreach (var plate in plates)
            {
                // One run per plate; the plate names become the experiment names.
                var run = file.Run(plate.Item1);
                for (var well = 0; well < 3; well++)
                {
                    // The two standards hold 1000 and 1000 / 10 = 100, and well 2 is the unknown.
                    file.Well(plate.Item1, well, "S1", well < 2 ? "Standard" : "Unknown", well < 2 ? 1000.0 / (1 + 9 * well) : (double?)null, null, "GAPDH");
                    // The standards sit one decade (log2 10 cycles) apart, and the unknown takes
                    // the plate's chosen value.
                    run.AddAmplification(well, enumReporter.FAM, file.Amplification(well < 2 ? 18 + well * Log2Of10 : plate.Item2));
                }
            }
            // This test goes through MainViewModel because the Cq-variation check is driven
            // through the messenger.
            var main = new MainViewModel(new TestDialogService());
            Assert.True(main.StudyViewModel.OpenFile(file.Write()));
            var study = main.Study;
            foreach (var experiment in study.AllExperiments)
            {
                // Well 2 is the plate control on every plate.
                experiment.PlateLayout.Wells[2].IsPlateControl = true;
            }
            // The first plate, Master at 20.0, becomes the master plate that the others are
            // compared against.
            study.SetMasterPlate(study.AllExperiments[0], true);

            // This message starts the analysis, and it is why Dispose resets Messenger.
            Messenger.Default.Send(new AnalysisRequest { SuppressGraphUpdate = true });

            // Near is 0.3 cycles off, within the 0.5 allowed; Far is 1.0 cycles off, outside it.
            Assert.Equal(new[] { false, false, true }, study.AllExperiments.Select(e => e.IsCqVariationOutOfRange));
            Assert.True(study.AllExperiments[2].WellTable.WellRows.Single(r => r.WellSlot.Well.Index == 2).IsCqVariationOutOfRange);
        }
    }
}
