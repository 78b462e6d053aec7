/*
 * Checks that PeGraph holds two chart controls, the pego chart added ahead of the pesgo chart,
 * with pesgo visible at the start. SetPegoVisible and SetPesgoVisible then switch which of the two
 * is shown, and only one is visible at a time.
 */
using System.Linq;
using System.Windows.Forms;
using PeGraphContainer;
using Xunit;

namespace Eco.Tests.GraphContainer
{
    public class PeGraphTests
    {
        [Fact]
        public void HoldsBothChartsAndShowsOneAtATime()
        {
            // The using block disposes the control and both of its child charts.
            using (var graph = new PeGraph())
            {
                var pesgo = graph.GetGraph();
                var pego = graph.GetPegoGraph();
                Assert.Equal(new Control[] { pego, pesgo }, graph.Controls.Cast<Control>());
                Assert.Equal(new[] { true, false }, new[] { pesgo.Visible, pego.Visible });

                graph.SetPegoVisible();
                Assert.Equal(new[] { false, true }, new[] { pesgo.Visible, pego.Visible });

                graph.SetPesgoVisible();
                Assert.Equal(new[] { true, false }, new[] { pesgo.Visible, pego.Visible });
            }
        }
    }
}
