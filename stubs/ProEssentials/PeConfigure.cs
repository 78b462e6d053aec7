// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeConfigure
    {
        public RenderEngine RenderEngine { get; set; }
        public bool AntiAliasGraphics { get; set; }
        public bool AntiAliasText { get; set; }
        public TABorder BorderTypes { get; set; }
    }
}
