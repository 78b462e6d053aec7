/*
 * Checks MainViewModel.ManualCall and ClearCall on genotyping and HRM wells. ManualCall looks up a
 * control type by name in the study and sets it on every slot of each given well, but it skips
 * excluded wells. Passing the clear name to ManualCall resets the call instead, as ClearCall does.
 */
using System.Linq;
using Eco.Model;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Manual calls on HRM and genotyping wells through MainViewModel.ManualCall and ClearCall.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class ManualCallTests : ViewModelTestBase
    {
        [Fact]
        public void ManualCallSetsEveryAlleleSlotOfTheGenotypingWellsAndClearCallTakesItBack()
        {
            Open(TestStudies.Genotyping());
            // Wells A1-A3 are the ones laid out in the genotyping study.
            var wells = Main.PlateViewModel.Wells.Take(3).ToList();
            Assert.True(Main.CanManualCall);

            // Only A3 is called; it holds one slot per allele, so two slots.
            Main.ManualCall(wells.Skip(2), "Heterozygous");

            Assert.Equal(new[] { "Heterozygous", "Heterozygous" }, wells[2].WellSlots.Select(slot => slot.CallType.Name));
            // The call is the study's own ControlType instance, found by name.
            Assert.Same(Main.Study.ControlTypes.Single(type => type.Name == "Heterozygous"), wells[2].WellSlots[0].CallType);
            Assert.All(wells.Take(2).SelectMany(well => well.WellSlots), slot => Assert.Null(slot.CallType));

            // Clears all three wells, including the two that were never called.
            Main.ClearCall(wells);

            Assert.All(wells.SelectMany(well => well.WellSlots), slot => Assert.Null(slot.CallType));
        }

        [Fact]
        public void ManualCallSkipsExcludedWellsAndTheClearNameClears()
        {
            Open(TestStudies.Hrm());
            var wells = Main.PlateViewModel.Wells.Take(2).ToList();
            // A2 is excluded before the call, so the call must leave it untouched.
            Main.PlateViewModel.ExcludeWell(wells[1]);

            Main.ManualCall(wells, "Wild");

            Assert.Equal("Wild", wells[0].WellSlots.Single().CallType.Name);
            Assert.Null(wells[1].WellSlots.Single().CallType);

            Main.ManualCall(wells, ControlType.ClearTypeName);

            Assert.Null(wells[0].WellSlots.Single().CallType);
        }
    }
}
