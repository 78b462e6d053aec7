// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeUserInterface
    {
        public AllowGroup Allow { get; } = new AllowGroup();
        public ScrollbarGroup Scrollbar { get; } = new ScrollbarGroup();
        public DialogGroup Dialog { get; } = new DialogGroup();
        public CursorGroup Cursor { get; } = new CursorGroup();
        public HotSpotGroup HotSpot { get; } = new HotSpotGroup();

        public class AllowGroup
        {
            public ZoomStyle ZoomStyle { get; set; }
            /// <summary>
            /// Only stored: this stub never zooms, unlike ProEssentials, where the user can drag a
            /// box to zoom when zooming is allowed.
            /// </summary>
            public AllowZooming Zooming { get; set; }
        }

        public class ScrollbarGroup
        {
            public bool ScrollingHorzZoom { get; set; }
        }

        public class DialogGroup
        {
            public bool AllowWmfExport { get; set; }
        }

        public class CursorGroup
        {
            public int HourGlassThreshold { get; set; }
            public int Hand { get; set; }
        }

        public class HotSpotGroup
        {
            public AnnotationHotSpot GraphAnnotation { get; set; }
            public AnnotationHotSpot XAxisAnnotation { get; set; }
            public bool YAxisAnnotation { get; set; }
            public AnnotationHotSpot XAxisLineAnnotation { get; set; }
            public AnnotationHotSpot YAxisLineAnnotation { get; set; }
            public PeArray<AnnotationHotSpot> XAxisLineAnnotations { get; } = new PeArray<AnnotationHotSpot>();
            public PeArray<AnnotationHotSpot> YAxisLineAnnotations { get; } = new PeArray<AnnotationHotSpot>();
        }
    }
}
