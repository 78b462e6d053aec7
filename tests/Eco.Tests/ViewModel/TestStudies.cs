using System;
using System.Linq;
using Lorroza.Enumerations;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Small studies of each type, written as study files (.ecos) for the view-model tests.
    /// </summary>
    internal static class TestStudies
    {
        /// <summary>Three GAPDH standards (1000, 100, 10 copies) in A1-A3 and one unknown in A4, sample S1.</summary>
        public static StudyFile StdCurve()
        {
            var file = new StudyFile("StdCurveExperiment", 30);
            file.Sample("S1").Sample("S2").Target("GAPDH", "FAM");
            var run = file.Run("Plate");
            var midpoints = new[] { 12.0, 15.3, 18.6, 16.0 };
            for (var well = 0; well < midpoints.Length; well++)
            {
                var quantity = well < 3 ? 1000 / Math.Pow(10, well) : (double?)null;
                file.Well("Plate", well, "S1", well < 3 ? "Standard" : "Unknown", quantity, null, "GAPDH");
                run.AddAmplification(well, enumReporter.FAM, file.Amplification(midpoints[well]));
            }
            return file;
        }

        /// <summary>
        /// Singleplex RQ: samples S1 (reference) and S2, assays GAPDH (reference) and TGT; A1/A2 hold S1 with
        /// GAPDH/TGT, A3/A4 hold S2; TGT comes up two cycles earlier in S2.
        /// </summary>
        public static StudyFile Rq()
        {
            var file = new StudyFile("RqExperiment", 30, experimentAttributes: "rqSingleplexMethod=\"true\" rqAlgorithm=\"DeltaDeltaCq\"",
                experimentType: enumExperimentType.enumGeneExpression);
            file.Sample("S1", true).Sample("S2").Target("GAPDH", "FAM", true).Target("TGT", "FAM");
            var run = file.Run("Plate");
            var layout = new[] { Tuple.Create("S1", "GAPDH", 15.0), Tuple.Create("S1", "TGT", 18.0), Tuple.Create("S2", "GAPDH", 15.0), Tuple.Create("S2", "TGT", 16.0) };
            for (var well = 0; well < layout.Length; well++)
            {
                file.Well("Plate", well, layout[well].Item1, "Unknown", layout[well].Item2);
                run.AddAmplification(well, enumReporter.FAM, file.Amplification(layout[well].Item3));
            }
            return file;
        }

        /// <summary>
        /// HRM: assay HRM1 in A1-A4 (unknowns, sample S1), melting at 80 °C in A1/A2 and 82 °C in A3/A4 (melt from 70 to 90 °C by 0.1 °C);
        /// control types Wild (WT) and Mutant (MU). Further plates (Plate2, ...) repeat the first.
        /// </summary>
        public static StudyFile Hrm(int plates = 1)
        {
            var file = new StudyFile("HrmExperiment", 30, true, application: enumApplicationOptions.enumMeltCurves);
            file.Add("  <controlType id=\"Wild\" abbrev=\"WT\" color=\"ff00ff00\" />")
                .Add("  <controlType id=\"Mutant\" abbrev=\"MU\" color=\"ffff0000\" />")
                .Sample("S1")
                .Target("HRM1", "FAM", extra: "preMeltStart=\"71\" preMeltEnd=\"72\" postMeltStart=\"88\" postMeltEnd=\"89\"");
            var temperatures = Enumerable.Range(0, 201).Select(step => 70.0 + step / 10.0).ToArray();
            var tms = new[] { 80.0, 80.2, 82.0, 82.2 };
            for (var plate = 1; plate <= plates; plate++)
            {
                var name = plate == 1 ? "Plate" : "Plate" + plate;
                var run = file.Run(name);
                for (var well = 0; well < tms.Length; well++)
                {
                    file.Well(name, well, "S1", "Unknown", "HRM1");
                    var amplification = file.Amplification(15);
                    run.AddAmplification(well, enumReporter.FAM, amplification);
                    run.AddCurve(well, enumResultType.Raw, enumReporter.FAM, amplification);
                    var melt = temperatures.Select(t => 0.1 + 1.0 / (1.0 + Math.Exp(2 * (t - tms[well])))).ToArray();
                    run.AddMelt(well, enumReporter.FAM, temperatures, melt);
                    run.AddCurve(well, enumResultType.MeltCurveRaw, enumReporter.FAM, melt, temperatures);
                }
            }
            return file;
        }

        /// <summary>
        /// Genotyping: marker M1 with Allele 1 (FAM, base A) and Allele 2 (HEX, base G) in A1-A3, sample S1;
        /// A1 amplifies allele 1, A2 allele 2, A3 both. Control types Homozygous 1 (H1) and Heterozygous (HE).
        /// </summary>
        public static StudyFile Genotyping()
        {
            var file = new StudyFile("GenotypingExperiment", 30, application: enumApplicationOptions.enumGenotyping,
                experimentType: enumExperimentType.GENOTYPING);
            file.Add("  <controlType id=\"Homozygous 1\" abbrev=\"H1\" color=\"ff00ff00\" />")
                .Add("  <controlType id=\"Heterozygous\" abbrev=\"HE\" color=\"ffffff00\" />")
                .Add("  <marker id=\"M1\" color=\"ff0000ff\" allele1=\"Allele 1\" allele2=\"Allele 2\" />")
                .Sample("S1")
                .Target("Allele 1", "FAM", extra: "base=\"A\"")
                .Target("Allele 2", "HEX", extra: "base=\"G\"");
            var run = file.Run("Plate");
            var amplifies = new[] { Tuple.Create(true, false), Tuple.Create(false, true), Tuple.Create(true, true) };
            for (var well = 0; well < amplifies.Length; well++)
            {
                file.Well("Plate", well, "S1", "Unknown", "M1-Allele 1", "M1-Allele 2");
                run.AddAmplification(well, enumReporter.FAM, amplifies[well].Item1 ? file.Amplification(15) : file.Flat());
                run.AddAmplification(well, enumReporter.HEX, amplifies[well].Item2 ? file.Amplification(15) : file.Flat());
            }
            return file;
        }
    }
}
