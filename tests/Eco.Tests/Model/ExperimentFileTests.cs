/*
 * Writes run files with RunFile into a temporary folder for each instance, then reads them back
 * through Experiment, EcodImporter, WellTable and the run-file library. A blank run next to the
 * Eco.View project serves as the run without data. One test assigns an assay and role to a well,
 * pushes the layout and checks it both through WellTable.LoadData on the experiment's Handle and
 * directly through zd_GetWell. Missing or unreadable files surface as exceptions that carry the
 * library's error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eco.Model;
using Eco.Tests.Support;
using Lorroza.Enumerations;
using Lorroza.Structs;
using Xunit;

namespace Eco.Tests.Model
{
    /// <summary>
    /// Reading run files (.ecod) through the model and the run-file library.
    /// </summary>
    public class ExperimentFileTests : IDisposable
    {
        /// <summary>
        /// An eight-point rising curve, written both as well 0's amplification and as well 1's
        /// fluorescence curve, so tests can compare it against what is read back.
        /// </summary>
        private static readonly double[] Curve = { 1.0, 1.1, 1.3, 2.0, 4.0, 8.0, 12.0, 14.0 };

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EcoTests-" + Guid.NewGuid().ToString("N"));

        public ExperimentFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Climbs five folders up from the test output directory to reach Eco.View, so it depends
        /// on the build output layout.
        /// </summary>
        private static string BlankRun
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "Eco.View", "Default.ecod"); }
        }

        /// <summary>A standard-curve run: GAPDH (FAM) standard in A1 with sample S1, A2 blank with a FAM curve.</summary>
        private string WriteRun()
        {
            var run = new RunFile();
            // The test expects the standard in A1 to carry 100.0, the first of these quantities.
            var gapdh = run.AddAssay("GAPDH", enumReporter.FAM, unit: "ng", quantities: new[] { 100.0, 10.0 });
            var s1 = run.AddSample("S1");
            run.AddWell(0, s1, gapdh, enumAssayRole.Standard, 0);
            run.AddAmplification(0, enumReporter.FAM, Curve);
            // Well 1 gets a curve but no assignment, so it has data but no slots until a test
            // assigns it.
            run.AddCurve(1, enumResultType.Fluorescence, enumReporter.FAM, Curve);
            var path = Path.Combine(_folder, "Run.ecod");
            run.Write(path);
            return path;
        }

        [Fact]
        public void LoadExperimentSubsetGivesThePlateLayoutAndFlagsAnEmptyPlate()
        {
            var experiment = Experiment.LoadExperimentSubset(WriteRun());

            Assert.IsType<StdCurveExperiment>(experiment);
            Assert.False(experiment.HasEmptyPlate);
            Assert.Equal(new[] { "GAPDH" }, experiment.PlateLayout.Assays.Select(a => a.Name));
            // The plate has 48 wells even though only two are used.
            Assert.Equal(48, experiment.PlateLayout.Wells.Count);
            var slot = experiment.PlateLayout.Wells[0].WellSlots.Single();
            Assert.Equal("S1", experiment.PlateLayout.Wells[0].Sample.Name);
            Assert.Equal("GAPDH", slot.Assay.Name);
            Assert.Same(AssayRole.StandardRole, slot.AssayRole);
            Assert.Equal(100.0, slot.Quantity);
            Assert.Empty(experiment.PlateLayout.Wells[1].WellSlots);
            // The run defines no control list, so the plate gets the three default control types.
            Assert.Equal(new[] { ControlType.WildTypeRole, ControlType.HeterozygousRole, ControlType.MutantRole }, experiment.PlateLayout.ControlTypes);

            Assert.True(Experiment.LoadExperimentSubset(BlankRun).HasEmptyPlate);
        }

        [Fact]
        public void HasDataTellsARunWithCurvesFromOneWithout()
        {
            Assert.True(EcodImporter.HasData(WriteRun()));
            Assert.False(EcodImporter.HasData(BlankRun));
        }

        [Fact]
        public void PushedAssayAndRoleGiveTheWellItsRowAndCurve()
        {
            var experiment = Experiment.LoadExperimentSubset(WriteRun());
            var well = experiment.PlateLayout.Wells[1];

            // The empty list is the fourth argument; the well gets GAPDH as an NTC.
            well.AssignAssay(experiment, experiment.PlateLayout.Assays[0], AssayRole.NTCRole, new List<string>());
            // The pushed layout is what both WellTable.LoadData and zd_GetWell read back below.
            experiment.PushingPlateInfoToEco(experiment.PlateLayout.Wells, experiment.PlateLayout.Assays);
            var wellTable = WellTable.LoadData(experiment, experiment.Handle);

            var row = wellTable.WellRows.Single(r => r.WellSlot.Well.Index == 1);
            Assert.Equal("GAPDH", row.WellSlot.Assay.Name);
            Assert.Same(AssayRole.NTCRole, row.WellSlot.AssayRole);
            Assert.Equal(Curve, row.ComponentPcrData.Fluorescences);
            var zdWell = new zd_Well();
            DataInterface.zd_GetWell(experiment.Handle, 1, ref zdWell);
            // Id 0 is the position of GAPDH, the only assay.
            Assert.Equal(0, (int)zdWell.m_psaAmpliconId.GetValue(0));
            Assert.Equal(enumAssayRole.NTC, (enumAssayRole)zdWell.m_psaAmpliconType.GetValue(0));
        }

        [Fact]
        public void AMissingOrForeignRunFileGivesTheErrorCode()
        {
            var foreign = Path.Combine(_folder, "Foreign.ecod");
            File.WriteAllText(foreign, "not a run file");

            // The missing file gives code -2 and the text file -3; HasData returns false for the
            // text file instead of throwing.
            var missing = Assert.Throws<Exception>(() => Experiment.LoadExperimentSubset(Path.Combine(_folder, "Missing.ecod")));
            var notARun = Assert.Throws<Exception>(() => Experiment.Load(foreign));

            Assert.Equal("zd_OpenFile returns error code = -2", missing.Message);
            Assert.Equal("zd_OpenFile returns error code = -3", notARun.Message);
            Assert.False(EcodImporter.HasData(foreign));
        }
    }
}
