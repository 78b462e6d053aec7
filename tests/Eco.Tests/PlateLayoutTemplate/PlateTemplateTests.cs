/*
 * Round-trips a plate template through Export and Import, then checks the plate type, assay
 * fields, sample and wells. A second test shows that Import reads a well named off the plate
 * without error, and that the rejection comes from Validator.IsValidWellId. That call adds its
 * message to the same error list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorroza.Enumerations;
using PlateLayoutTemplate;
using Xunit;

namespace Eco.Tests.PlateLayoutTemplateTests
{
    public class PlateTemplateTests
    {
        [Fact]
        public void ExportThenImportGivesTheSameContent()
        {
            // One standard with quantity 100 and one unknown with no quantity.
            var template = new PlateTemplate(ExperimentType.StdCurve)
            {
                Assays = new List<PlateAssay> { new PlateAssay { Name = "GAPDH", Reporter = enumReporter.FAM, Quencher = enumQuencher.NFQ, Unit = "ng/ul", Color = -16776961 } },
                Samples = new List<PlateSample> { new PlateSample { Name = "S1", Color = -65536 } },
                Wells = new List<PlateWell>
                {
                    new PlateWell { WellName = "A1", SampleName = "S1", AssayName = "GAPDH", AssayRole = "Standard", Quantity = 100 },
                    new PlateWell { WellName = "B2", SampleName = "S1", AssayName = "GAPDH", AssayRole = "Unknown" }
                }
            };
            // GetTempFileName creates an empty file, which Export then writes to.
            var file = Path.GetTempFileName();

            template.Export(file);
            List<string> errors;
            var read = PlateTemplate.Import(file, out errors);

            Assert.Empty(errors);
            Assert.Equal(ExperimentType.StdCurve, read.PlateType);
            var assay = Assert.Single(read.Assays);
            // The unit written as "ng/ul" reads back as "ng/µl".
            Assert.Equal(new object[] { "GAPDH", enumReporter.FAM, enumQuencher.NFQ, "ng/µl", -16776961 }, new object[] { assay.Name, assay.Reporter, assay.Quencher, assay.Unit, assay.Color });
            Assert.Equal("S1", Assert.Single(read.Samples).Name);
            // A null quantity prints as an empty field, hence the trailing colon on B2.
            Assert.Equal(new[] { "A1:S1:GAPDH:Standard:100", "B2:S1:GAPDH:Unknown:" },
                read.Wells.Select(w => w.WellName + ":" + w.SampleName + ":" + w.AssayName + ":" + w.AssayRole + ":" + w.Quantity));
        }

        [Fact]
        public void ImportReportsAWellOffThePlateAsAnError()
        {
            var file = Path.GetTempFileName();
            // Z9 is named off the plate on purpose.
            new PlateTemplate(ExperimentType.RQ)
            {
                Assays = new List<PlateAssay> { new PlateAssay { Name = "ACTB", Reporter = enumReporter.FAM } },
                Samples = new List<PlateSample> { new PlateSample { Name = "S1" } },
                Wells = new List<PlateWell> { new PlateWell { WellName = "Z9", SampleName = "S1", AssayName = "ACTB", AssayRole = "Unknown" } }
            }.Export(file);

            List<string> errors;
            var read = PlateTemplate.Import(file, out errors);

            // Import reads the file; the well name is checked as the view model's ExtractWells checks it.
            Assert.Empty(errors);
            // IsValidWellId returns false and adds its message to the errors list passed in.
            Assert.False(Validator.IsValidWellId(Assert.Single(read.Wells), errors));
            Assert.Equal("Invalid well name Z9", Assert.Single(errors));
        }
    }
}
