/*
 * Checks plate edits made through PlateViewModel, and the new analysis that a changed plate
 * triggers. The assign methods act on the selected wells, so Select marks the target wells by
 * index first. The Analysis helper reads the study's single standard curve analysis again on each
 * access, which lets a test compare the objects from before and after an edit.
 */
using System.Collections.Generic;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using Lorroza.Enumerations;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Plate edits through PlateViewModel, and the re-analysis a changed plate brings.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class PlateEditTests : ViewModelTestBase
    {
        private StandardCurveAnalysis Analysis
        {
            get { return Assert.IsAssignableFrom<IEnumerable<StandardCurveAnalysis>>(Main.Study.Analysis).Single(); }
        }

        private void Select(params int[] wellIndexes)
        {
            foreach (var well in Main.PlateViewModel.Wells)
            {
                // Sets every well, clearing the selection of wells not listed, so earlier
                // selections don't carry over.
                well.IsSelected = wellIndexes.Contains(well.Index);
            }
        }

        /// <summary>The standard curve study with a curve in the empty well A5.</summary>
        private void OpenWithCurveInA5()
        {
            var file = TestStudies.StdCurve();
            // Index 4 is well A5; the curve is added to the run before the study is opened, so the
            // well starts with data but no layout.
            file.Plate("Plate").AddAmplification(4, enumReporter.FAM, file.Amplification(17));
            Open(file);
        }

        [Fact]
        public void AssignedAssaySampleAndRoleChangeTheWellAndTheChangedPlateIsAnalyzedAgain()
        {
            OpenWithCurveInA5();
            var gapdh = Main.Study.Assays.Single();
            var s2 = Main.Study.Samples.Single(sample => sample.Name == "S2");
            var a5 = Main.PlateViewModel.Wells[4];
            Select(4);

            // The assay is assigned first, so the role set below has a GAPDH slot to act on.
            Main.PlateViewModel.AssignDeassignAssay(gapdh, AssayRole.UnknownRole);
            Main.PlateViewModel.AssignDeassignSample(s2);
            Main.PlateViewModel.AssignAssayRole(gapdh, AssayRole.NTCRole);

            Assert.Equal("GAPDH", a5.WellSlots.Single().Assay.Name);
            Assert.Same(AssayRole.NTCRole, a5.WellSlots.Single().AssayRole);
            Assert.Same(s2, a5.Sample);
            // Returns true because the layout changed and an analysis request went out.
            Assert.True(Main.SendAnalysisRequestIfPlateLayoutChanged());
            // The four original wells plus A5 give five rows.
            Assert.Equal(5, Analysis.Rows.Count());
            var row = Main.Study.WellRows.Single(item => item.WellSlot.Well.Name == "A5");
            Assert.Same(AssayRole.NTCRole, row.WellSlot.AssayRole);
            Assert.Empty(Dialogs.Messages);
        }

        [Fact]
        public void ExcludedWellIsAnalyzedAgainWithoutItsCurve()
        {
            Open(TestStudies.StdCurve());
            var before = Analysis;
            var a1 = Main.PlateViewModel.Wells[0];

            Main.PlateViewModel.ExcludeWell(a1);

            Assert.True(a1.Excluded);
            // Exclusion is analyzed at once, so no layout change is pending, yet the analysis
            // object has been replaced.
            Assert.False(Main.SendAnalysisRequestIfPlateLayoutChanged());
            Assert.NotSame(before, Analysis);
            // With A1, the 1000-copy standard, excluded, two standards remain on the curve.
            Assert.Equal(2, Analysis.StandardCurve.Count);
        }
    }
}
