/*
 * Opens small studies from TestStudies through the shared view-model base and checks what Main
 * ends up with: the study's analysis, the selected plate, the graph and the well table. Being in
 * the xUnit collection keeps these tests from running in parallel with the other view-model tests
 * that share this state.
 */
using System.Collections.Generic;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.ViewModel;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Opening a study through the view models: the analysis of its type and the graph of its curves.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class OpenStudyTests : ViewModelTestBase
    {
        [Fact]
        public void OpenedStdCurveStudyIsAnalyzedAndItsCurvesAreGraphed()
        {
            Open(TestStudies.StdCurve());
            // The graph type is set explicitly before GraphInfo is read.
            Main.GraphViewModel.SetAmplificationPlotAndGraphType();

            var analysis = Assert.IsAssignableFrom<IEnumerable<StandardCurveAnalysis>>(Main.Study.Analysis).Single();
            Assert.Equal("GAPDH", analysis.Setting.Name);
            // The three standards A1 to A3 make up the curve; the unknown in A4 is not part of it.
            Assert.Equal(3, analysis.StandardCurve.Count);
            Assert.Same(Main.Study.AllExperiments[0], Main.PlateViewModel.CurrentSelectedExperiment);
            Assert.Equal(GraphInfo.GraphType.AmplificationPlotDeltaR, Main.GraphViewModel.GraphInfo.Type);
            var curves = Assert.IsAssignableFrom<IEnumerable<RowData>>(Main.GraphViewModel.GraphInfo.PlotableItem);
            // One curve for each of the four wells.
            Assert.Equal(4, curves.Count());
            Assert.Empty(Dialogs.Messages);
        }

        [Fact]
        public void StudyWithAFamAndVicWellOpensAndIsAnalyzed()
        {
            var file = TestStudies.StdCurve().Target("IL6", "VIC");
            file.Well("Plate", 3, "S2", "Unknown", "GAPDH", "IL6");
            // Well index 3 also gets a VIC curve with its midpoint at cycle 17, so it holds two
            // assays on different reporters.
            file.Plate("Plate").AddAmplification(3, Lorroza.Enumerations.enumReporter.VIC, file.Amplification(17));

            Open(file);

            Assert.Equal(new[] { "GAPDH", "IL6" }, Main.Study.AllExperiments[0].PlateLayout.Wells[3].WellSlots.Select(slot => slot.Assay.Name));
            // Adding IL6 to A4 leaves the GAPDH curve with its three standards.
            Assert.Equal(3, Assert.IsAssignableFrom<IEnumerable<StandardCurveAnalysis>>(Main.Study.Analysis).Single(curve => curve.Setting.Name == "GAPDH").StandardCurve.Count);
        }

        [Fact]
        public void RemovingTheOnlyRunEmptiesTheStudyAndLeavesAnEmptyTable()
        {
            Open(TestStudies.StdCurve());

            Main.StudyViewModel.RecreateViewModelWithoutTheseFiles(new List<string> { Main.Study.AllExperiments[0].Name });

            Assert.True(Main.Study.IsEmpty);
            Assert.Null(Main.Study.Analysis);
            // With no runs left, the well table falls back to StdCurveViewModel, and filtering
            // that empty table must not throw.
            Assert.Same(Main.StdCurveViewModel, Main.WellTable);
            Main.WellTable.ApplyFilter();
        }
    }
}
