// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System.Drawing;

namespace Gigasoft.ProEssentials
{
    public class PeColor
    {
        public Color GraphForeground { get; set; }
        public Color YAxis { get; set; }
        public Color XAxis { get; set; }
        public Color Text { get; set; }
        public PeArray<Color> SubsetColors { get; } = new PeArray<Color>();
    }
}
