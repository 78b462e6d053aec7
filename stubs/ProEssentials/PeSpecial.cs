// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
namespace Gigasoft.ProEssentials
{
    public class PeSpecial
    {
        public int DpiX { get; set; }
        public int DpiY { get; set; }
    }
}
