// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeLegend
    {
        public PeArray<int> SubsetsToLegend { get; } = new PeArray<int>();
        public PeArray<LineType> SubsetLineTypes { get; } = new PeArray<LineType>();
        public LegendLocation Location { get; set; }
    }
}
