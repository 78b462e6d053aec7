// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    /// <summary>The plot group of the scientific graph (Pesgo).</summary>
    public class PePlot
    {
        public DataShadows DataShadows { get; set; }
        public SGraphPlottingMethod Method { get; set; }
        public PointSize PointSize { get; set; }
        public PeArray<LineType> SubsetLineTypes { get; } = new PeArray<LineType>();
        public PeArray<PointType> SubsetPointTypes { get; } = new PeArray<PointType>();
        public OptionGroup Option { get; } = new OptionGroup();

        public class OptionGroup
        {
            public bool NullDataGaps { get; set; }
        }
    }
}
