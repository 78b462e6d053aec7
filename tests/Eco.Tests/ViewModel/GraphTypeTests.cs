/*
 * Drives GraphViewModel's plot-type methods for each study type and checks the GraphInfo they
 * produce: its type and what it plots. The Graph and Curves helpers read the current GraphInfo
 * from Main on every access, so they always show the latest switch. Where a plot has a choice, the
 * test first sets the matching Current...Selection property and then calls the Set... method that
 * applies it. Standard curve, RQ, HRM and genotyping studies come from TestStudies.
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
    /// Switching the graph: each plot type of a study's type gives its GraphInfo.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class GraphTypeTests : ViewModelTestBase
    {
        private GraphInfo Graph
        {
            get { return Main.GraphViewModel.GraphInfo; }
        }

        private IList<RowData> Curves
        {
            // Fails the test unless the plotted item is a sequence of RowData, and copies it to a
            // new list on each read.
            get { return Assert.IsAssignableFrom<IEnumerable<RowData>>(Graph.PlotableItem).ToList(); }
        }

        [Fact]
        public void StdCurveStudyGivesRawAmplificationAndStandardCurveGraphs()
        {
            Open(TestStudies.StdCurve());

            Main.GraphViewModel.CurrentAmplificationPlotTypeSelection = AmplificationPlotType.Fluorescence;
            Main.GraphViewModel.SetAmplificationPlotAndGraphType();
            Assert.Equal(GraphInfo.GraphType.AmplificationPlotR, Graph.Type);
            // The standard curve study lays wells A1-A4, so there is one curve per well.
            Assert.Equal(4, Curves.Count);

            // Component data still plots one curve per well.
            Main.GraphViewModel.SetCurrentGraphType(GraphInfo.GraphType.ComponentData);
            Assert.Equal(4, Curves.Count);

            Main.GraphViewModel.SetCurrentGraphType(GraphInfo.GraphType.Result);
            Assert.Equal(GraphInfo.GraphType.Result, Graph.Type);
            // The result graph plots standard curve analyses, and the study's single target GAPDH
            // gives exactly one of them.
            Assert.Equal("GAPDH", Assert.IsAssignableFrom<IEnumerable<StandardCurveAnalysis>>(Graph.PlotableItem).Single().Setting.Name);
        }

        [Fact]
        public void ColorByChoiceRecolorsTheCurvesAtOnce()
        {
            Open(TestStudies.StdCurve());
            Main.GraphViewModel.SetAmplificationPlotAndGraphType();

            // Only the color choice is set, with no Set... call, so the recoloring must happen at
            // once.
            Main.GraphViewModel.CurrentColorSelection = ColorBy.Sample;

            // StudyFile gives every sample gray and every target blue, so a curve colored by
            // sample must differ from its assay color.
            Assert.Contains(Curves, curve => curve.Color != curve.WellSlot.Assay.Color);
            Assert.All(Curves, curve => Assert.Equal(curve.WellSlot.Well.Sample.Color, curve.Color));
        }

        [Fact]
        public void RqStudyGivesRqBarsBySampleAndByAssay()
        {
            Open(TestStudies.Rq());

            Main.GraphViewModel.SetRqPlotAndGraphType();
            Assert.Equal(GraphInfo.GraphType.RqSample, Graph.Type);
            var rq = Assert.IsType<RelativeQuantityAnalysis>(Graph.PlotableItem);
            // The RQ graph plots the study's analysis object itself.
            Assert.Same(Main.Study.Analysis, rq);
            var target = Main.Study.WellRows.OfType<RqWellRow>().Single(row => row.SampleName == "S2" && row.WellSlot.Assay.Name == "TGT");
            // GAPDH comes up at 15 in both samples and TGT at 18 in S1 but 16 in S2, so delta
            // delta Cq is (16-15)-(18-15) = -2 and Rq = 2^2 = 4, checked to one decimal place.
            Assert.Equal(4.0, target.Rq.Value, 1);

            Main.GraphViewModel.CurrentRqPlotTypeSelection = GraphInfo.GraphType.RqAssay;
            Main.GraphViewModel.SetRqPlotAndGraphType();
            Assert.Equal(GraphInfo.GraphType.RqAssay, Graph.Type);
            // Switching to the by-assay plot keeps the same analysis instance.
            Assert.Same(rq, Graph.PlotableItem);
        }

        [Fact]
        public void HrmStudyGivesMeltAndNormalizedMeltGraphs()
        {
            Open(TestStudies.Hrm());

            Main.GraphViewModel.SetMeltPlotType();
            Assert.Equal(GraphInfo.GraphType.MeltData, Graph.Type);
            Assert.Equal(4, Curves.Count);

            Main.GraphViewModel.CurrentMeltPlotTypeSelection = GraphInfo.GraphType.ComponentMeltData;
            Main.GraphViewModel.SetMeltPlotType();
            Assert.Equal(GraphInfo.GraphType.ComponentMeltData, Graph.Type);
            Assert.Equal(4, Curves.Count);

            // With the default result selection, the derivative melt method gives the normalized
            // melting curve.
            Main.GraphViewModel.SetDerivativeMeltPlotType();
            Assert.Equal(GraphInfo.GraphType.NormalizedMeltingCurve, Graph.Type);
            Assert.Equal(4, Curves.Count);

            Main.GraphViewModel.CurrentResultMeltPlotTypeSelection = GraphInfo.GraphType.DifferenceMeltingCurve;
            Main.GraphViewModel.SetDerivativeMeltPlotType();
            // The second graph view model is updated explicitly and must show the same difference
            // curve.
            Main.GraphViewModel2.Update2();
            Assert.Equal(GraphInfo.GraphType.DifferenceMeltingCurve, Graph.Type);
            Assert.Equal(GraphInfo.GraphType.DifferenceMeltingCurve, Main.GraphViewModel2.GraphInfo.Type);
        }

        [Fact]
        public void GenotypingStudyGivesTheClusterPlotWithItsControlTypes()
        {
            Open(TestStudies.Genotyping());

            Main.GraphViewModel.SetClusterPlotType();

            Assert.Equal(GraphInfo.GraphType.ClusterPlot, Graph.Type);
            // Three wells with two allele slots each give six curves.
            Assert.Equal(6, Curves.Count);
            // The cluster plot uses the study's own collection of control types.
            Assert.Same(Main.Study.ControlTypes, Graph.ClusterControls);
            Assert.Equal(2, Assert.IsAssignableFrom<IEnumerable<GenotypingAnalysis>>(Main.Study.Analysis).Count());
        }
    }
}
