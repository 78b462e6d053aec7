// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
namespace Gigasoft.ProEssentials
{
    public class PeString
    {
        public string MainTitle { get; set; }
        public string SubTitle { get; set; }
        public string XAxisLabel { get; set; }
        public string YAxisLabel { get; set; }
        public PeArray<string> PointLabels { get; } = new PeArray<string>();
        public PeArray<string> SubsetLabels { get; } = new PeArray<string>();
    }
}
