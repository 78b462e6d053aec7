/*
 * Checks plate templates through PlateTemplateViewModel. ExportPlate writes the open study's plate
 * layout to a CSV file in the test folder and returns its path. One test clears every well and
 * imports the file back, expecting the original layout. The other edits a row to an unknown well
 * name and expects a single error message with the plate left unchanged.
 */
using System.IO;
using System.Linq;
using Eco.Model;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Plate templates through PlateTemplateViewModel: the open study's plate out to CSV and back onto a plate.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class PlateTemplateTests : ViewModelTestBase
    {
        private string ExportPlate()
        {
            var experiment = Main.Study.AllExperiments.Single();
            Main.PlateTemplateViewModel.Export(Opened.Folder, Main.Study.AllExperiments.ToList());
            // Builds the name Export is expected to write: the experiment's name followed by "
            // Plate Layout.csv".
            return Path.Combine(Opened.Folder, experiment.Name + " Plate Layout.csv");
        }

        [Fact]
        public void ExportedPlateIsLaidBackOntoAClearedPlate()
        {
            Open(TestStudies.StdCurve());
            var template = ExportPlate();
            var wells = Main.PlateViewModel.Wells;
            foreach (var well in wells)
            {
                well.IsSelected = true;
            }
            // Clears all the wells, so only the import can bring the layout back.
            Main.PlateViewModel.ClearSelectedWells();
            Assert.All(wells, well => Assert.Empty(well.WellSlots));

            Main.PlateTemplateViewModel.Import(template);

            Assert.Empty(Dialogs.Messages);
            // Reads the wells again, because the import may replace the collection.
            wells = Main.PlateViewModel.Wells;
            Assert.Equal(48, wells.Count);
            Assert.Equal(new[] { "A1", "A2", "A3", "A4" }, wells.Where(well => well.WellSlots.Any()).Select(well => well.Name));
            // The quantities come from 1000 / 10^well for the three standards; A4 is an unknown
            // and has no quantity.
            Assert.Equal(new double?[] { 1000, 100, 10, null }, wells.Take(4).Select(well => well.WellSlots.Single().Quantity));
            Assert.Same(AssayRole.StandardRole, wells[0].WellSlots.Single().AssayRole);
            Assert.Same(AssayRole.UnknownRole, wells[3].WellSlots.Single().AssayRole);
            Assert.Equal("GAPDH", wells[3].WellSlots.Single().Assay.Name);
            Assert.Equal("S1", wells[3].Sample.Name);
        }

        [Fact]
        public void TemplateWithErrorsIsReportedAndLeavesThePlate()
        {
            Open(TestStudies.StdCurve());
            var template = ExportPlate();
            // Rewrites the A4 row to name well Z9, which is not on the 48-well plate.
            File.WriteAllLines(template, File.ReadAllLines(template).Select(line => line.StartsWith("A4,") ? "Z9" + line.Substring(2) : line));
            var wells = Main.PlateViewModel.Wells;

            Main.PlateTemplateViewModel.Import(template);

            var message = Assert.Single(Dialogs.Messages);
            Assert.Contains("could not be imported", message);
            Assert.Contains("Z9", message);
            // The same collection instance shows the failed import did not replace the plate.
            Assert.Same(wells, Main.PlateViewModel.Wells);
        }
    }
}
