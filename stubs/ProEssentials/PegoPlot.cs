// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    /// <summary>The plot group of the graph object (Pego).</summary>
    public class PegoPlot
    {
        public DataShadows DataShadows { get; set; }
        public GraphPlottingMethod Method { get; set; }
        public OptionGroup Option { get; } = new OptionGroup();

        public class OptionGroup
        {
            public double BarWidth { get; set; }
            public bool NullDataGaps { get; set; }
        }
    }
}
