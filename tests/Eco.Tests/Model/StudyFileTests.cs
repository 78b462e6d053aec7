/*
 * Packs a study file by hand: study XML plus two run files written with RunFile, zipped together.
 * It then opens the file and checks the runs, assays, samples and curves, saves and reopens it,
 * and finally saves under a comma-decimal culture to check that standard quantities survive. Run
 * names carry a Guid because they become both the run-file names and the experiment names. Dispose
 * removes the working folder and also any run files of the same names directly in the temp folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Eco.Model;
using Eco.Tests.Support;
using Ionic.Zip;
using Lorroza.Enumerations;
using Xunit;

namespace Eco.Tests.Model
{
    /// <summary>
    /// Opening and saving a study file (.ecos): a zip of the study XML and one run file per plate.
    /// </summary>
    public class StudyFileTests : IDisposable
    {
        /// <summary>
        /// Six values each, matching pcrCycles 6 and the repeat of 6 in the cycling XML.
        /// </summary>
        private static readonly double[] CurveA = { 1.0, 1.2, 2.0, 5.0, 9.0, 11.0 };
        private static readonly double[] CurveB = { 0.5, 0.6, 0.9, 2.5, 6.0, 7.5 };

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EcoTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The run names are checked as experiment names in the open test.
        /// </summary>
        private readonly string _runA = "RunA-" + Guid.NewGuid().ToString("N");
        private readonly string _runB = "RunB-" + Guid.NewGuid().ToString("N");

        public StudyFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
            foreach (var run in new[] { _runA, _runB })
            {
                // These run files sit in the temp folder itself, outside _folder, so they are
                // deleted separately.
                File.Delete(Path.Combine(Path.GetTempPath(), run + ".ecod"));
            }
        }

        private static string Run(string name, string sample, string target, int slotId)
        {
            // One run holding a single well, A1 at index 0, with one data slot for the given
            // target.
            return
$@"    <run id=""{name}"" start=""2011-02-03T10:00:00"" finish=""2011-02-03T11:00:00"" computer=""PC"" ecoversion=""4.1"" intrumentId=""ECO-1"" instrumentVersion=""1.0"" roxNormalization=""false"" motherPlate=""false"">
      <thermalCyclingConditions id=""0"" />
      <react id=""A1"" index=""0"" reference=""false"" excl=""false"" plateControl=""false"">
        <sample id=""{sample}"" />
        <data id=""{slotId}"" index=""0""><tar id=""{target}"" assayRole=""Unknown"" /></data>
      </react>
    </run>
";
        }

        private static string Target(string name, string dye)
        {
            return
$@"  <target id=""{name}"" color=""ff0000ff"" quencher=""NFQ"" reference=""false"" quantityUnit=""copies"" quantities="""" autoBaseline=""true"" autoThreshold=""true"" baselineStart=""2"" baselineEnd=""4"" threshold=""0.5"" cqVariation=""0.5"">
    <dyeId>{dye}</dyeId>
    <amplificationEfficiency>100</amplificationEfficiency>
  </target>
";
        }

        /// <summary>Two runs of one PCR stage: A1 holds GAPDH (FAM) with S1 in run A and ACTB (HEX) with S2 in run B.</summary>
        private string WriteStudy()
        {
            // The two runs share thermal-cycling conditions 0: one PCR step, looped 6 times.
            var xml =
$@"<rdml version=""1.1"" rdmlEcoVersion=""4.0"">
  <sample id=""S1"" color=""ff808080"" reference=""false"" />
  <sample id=""S2"" color=""ff00ff00"" reference=""false"" />
{Target("GAPDH", "FAM")}{Target("ACTB", "HEX")}  <thermalCyclingConditions id=""0"">
    <step type=""PCR"" stage=""1"" collectRamp=""false"" collectHold=""true"">
      <nr>1</nr><description>PCR</description><temperature><temperature>60</temperature><duration>30</duration></temperature>
    </step>
    <step><nr>2</nr><loop><goto>1</goto><repeat>6</repeat></loop></step>
  </thermalCyclingConditions>
  <experiment id=""Eco.Model.StdCurveExperiment"">
    <description>Standard Curve</description>
{Run(_runA, "S1", "GAPDH", 1)}{Run(_runB, "S2", "ACTB", 2)}  </experiment>
</rdml>
";
            var xmlPath = Path.Combine(_folder, "Study.ecos");
            File.WriteAllText(xmlPath, xml);
            // The cycle count must match the six-value curves.
            var runA = new RunFile(pcrCycles: 6);
            runA.AddAmplification(0, enumReporter.FAM, CurveA);
            runA.Write(Path.Combine(_folder, _runA + ".ecod"));
            var runB = new RunFile(pcrCycles: 6);
            runB.AddAmplification(0, enumReporter.HEX, CurveB);
            runB.Write(Path.Combine(_folder, _runB + ".ecod"));

            var studyPath = Path.Combine(_folder, "Packed.ecos");
            using (var zip = new ZipFile())
            {
                // An empty directory path puts each entry at the root of the zip.
                zip.AddFile(xmlPath, string.Empty);
                zip.AddFile(Path.Combine(_folder, _runA + ".ecod"), string.Empty);
                zip.AddFile(Path.Combine(_folder, _runB + ".ecod"), string.Empty);
                zip.Save(studyPath);
            }
            return studyPath;
        }

        [Fact]
        public void OpenGivesBothRunsWithTheirCurvesAndSaveKeepsThem()
        {
            var study = Study.Open(WriteStudy());

            Assert.Equal(new[] { _runA, _runB }, study.AllExperiments.Select(e => e.Name));
            Assert.Equal(new[] { "GAPDH", "ACTB" }, study.Assays.Select(a => a.Name));
            Assert.Equal(new[] { "S1", "S2" }, study.Samples.Select(s => s.Name));
            var rowA = study.AllExperiments[0].WellTable.WellRows.Single();
            var rowB = study.AllExperiments[1].WellTable.WellRows.Single();
            Assert.Equal("S1", rowA.WellSlot.Well.Sample.Name);
            Assert.Equal("ACTB", rowB.WellSlot.Assay.Name);
            Assert.Equal(CurveA, rowA.AmplificationRnData.Fluorescences);
            // RunFile.AddAmplification writes the same values as the component, Rn and ΔRn curves,
            // so the component data equals CurveA too.
            Assert.Equal(CurveA, rowA.ComponentPcrData.Fluorescences);
            Assert.Equal(CurveB, rowB.ComponentPcrData.Fluorescences);

            var savedPath = Path.Combine(_folder, "Saved.ecos");
            study.Save(savedPath);
            var reopened = Study.Open(savedPath);

            // Reopening the saved file must give an equal study.
            Assert.True(reopened.Equals(study));

            // Saved where the decimal separator is a comma, the standard quantities read back as they were.
            study.Assays[0].Quantities = new ObservableCollection<double> { 0.5, 100 };
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 0.5 as "0,5" under culture-bound formatting, so this checks that saving
            // does not rely on the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                study.Save(savedPath);
            }
            finally
            {
                // The culture is restored in finally so later tests on this thread keep their own
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(new[] { 0.5, 100 }, Study.Open(savedPath).Assays[0].Quantities);
        }
    }
}
