/*
 * Message payloads for the messenger: one carries a well, the other a marker together with whether
 * it is now selected.
 */
using System.Runtime.CompilerServices;

namespace Eco.Model.Messages
{
    public class RenderWell
    {
        public RenderWell(Well well)
        {
            this.Well = well;
        }

        public Well Well { get; set; }
    }

    public class MarkerSelection
    {
        public Marker Marker { get; set; }
        public bool IsSelected { get; set; }

        public MarkerSelection(Marker marker, bool isSelected)
        {
            this.Marker = marker;
            this.IsSelected = isSelected;
        }
    }
}
