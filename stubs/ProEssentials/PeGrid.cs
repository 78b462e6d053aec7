// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeGrid
    {
        public GridLineControl LineControl { get; set; }
        public GridStyle Style { get; set; }
        public ConfigureGroup Configure { get; } = new ConfigureGroup();

        public class ConfigureGroup
        {
            public ScaleControl XAxisScaleControl { get; set; }
            public ScaleControl YAxisScaleControl { get; set; }
            public ManualScaleControl ManualScaleControlX { get; set; }
            public ManualScaleControl ManualScaleControlY { get; set; }
            public double ManualMinX { get; set; }
            public double ManualMaxX { get; set; }
            public double ManualMinY { get; set; }
            public double ManualMaxY { get; set; }

            /// <summary>The visible Y range: with no zooming here, the manual one.</summary>
            public double ManualMinRY => ManualMinY;
            public double ManualMaxRY => ManualMaxY;

            public double ManualXAxisLine { get; set; }
        }
    }
}
