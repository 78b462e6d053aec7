/*
 * Checks the assay's Cq and RQ validation messages: an empty string when all values are valid, and
 * a specific message for each broken baseline, threshold, efficiency or efficiency-error value.
 * Also saves a study with no runs and checks that it reopens equal. The Cq rules read the static
 * Study.MaxBaselineEnd, so the test sets it first.
 */
using System;
using System.IO;
using Eco.Model;
using Eco.Tests.ViewModel;
using Xunit;

namespace Eco.Tests.Model
{
    /// <summary>
    /// The assay's analysis-settings rules, and a study with no runs through its file. In the view-model
    /// collection, since the rules read the static Study.MaxBaselineEnd that opening a study sets.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class ModelRulesTests
    {
        [Fact]
        public void AssayRulesReportBadBaselineThresholdAndEfficiencyOnly()
        {
            // The static cycle limit is set here, so a baseline end of 41 is one over it.
            Study.MaxBaselineEnd = 40;
            var assay = new Assay { Name = "GAPDH", BaselineStart = 3, BaselineEnd = 15, ManualDeltaRnThreshold = 0.2, PcrEfficiency = 100, EfficiencyError = 0 };
            // Validation returns an empty string, not null, when nothing is wrong.
            Assert.Equal(string.Empty, assay.ValidateCq());
            Assert.Equal(string.Empty, assay.ValidateRq());

            // A start equal to the end, 15 and 15, already fails.
            assay.BaselineStart = 15;
            Assert.Contains("Baseline Start must be less than Baseline End.", assay.ValidateCq());
            assay.BaselineStart = 3;
            assay.BaselineEnd = 41;
            Assert.Contains("cannot be greater than the total PCR thermal cycle number", assay.ValidateCq());
            assay.BaselineEnd = 15;
            assay.ManualDeltaRnThreshold = 0.0001;
            Assert.Contains("Delta Rn Threshold must not be less than", assay.ValidateCq());

            // 250 is rejected with the message text shown.
            assay.PcrEfficiency = 250;
            Assert.Contains("PCR Efficiency must be greater-than 0.0", assay.ValidateRq());
            assay.PcrEfficiency = 100;
            assay.EfficiencyError = -1;
            Assert.Contains("Efficiency error must be a positive number.", assay.ValidateRq());
        }

        [Fact]
        public void StudyWithNoRunsSavesAndOpensEqual()
        {
            // A unique name, so runs do not collide.
            var file = Path.Combine(Path.GetTempPath(), "Empty-" + Guid.NewGuid().ToString("N") + ".ecos");
            var study = new Study();
            study.Save(file);

            var read = Study.Open(file);

            Assert.Empty(read.AllExperiments);
            // The reopened study must match the saved one through Equals.
            Assert.True(study.Equals(read));
            File.Delete(file);
        }
    }
}
