/*
 * Pairs a Marker with an AssayRole in one settable object, filled by the constructor.
 */
namespace Eco.Model.Messages
{
    public class RenderMarkerRole
    {
        public Marker Marker { get; set; }

        public AssayRole AssayRole { get; set; }

        public RenderMarkerRole(Marker marker, AssayRole assayRole)
        {
            this.Marker = marker;
            this.AssayRole = assayRole;
        }
    }
}
