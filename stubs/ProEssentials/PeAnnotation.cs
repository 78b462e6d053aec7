// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeAnnotation
    {
        /// <summary>
        /// Only stored: this stub draws no annotations, unlike ProEssentials, which paints the
        /// graph, line and table annotations once they are shown.
        /// </summary>
        public bool Show { get; set; }
        public bool InFront { get; set; }
        public GraphGroup Graph { get; } = new GraphGroup();
        public LineGroup Line { get; } = new LineGroup();
        public TableGroup Table { get; } = new TableGroup();

        /// <summary>Graph annotations, one slot per index.</summary>
        public class GraphGroup
        {
            public bool Show { get; set; }
            public bool ShowShadows { get; set; }
            public bool Moveable { get; set; }
            public int TextSize { get; set; }
            public PeArray<double> X { get; } = new PeArray<double>();
            public PeArray<double> Y { get; } = new PeArray<double>();
            public PeArray<int> Type { get; } = new PeArray<int>();
            public PeArray<System.Drawing.Color> Color { get; } = new PeArray<System.Drawing.Color>();
            public PeArray<string> Text { get; } = new PeArray<string>();
            public PeArray<string> Font { get; } = new PeArray<string>();
            /// <summary>
            /// Only stored; no hot spot is tested or reported here, unlike ProEssentials, where a
            /// click on an annotation hot spot raises an event.
            /// </summary>
            public PeArray<AnnotationHotSpot> HotSpot { get; } = new PeArray<AnnotationHotSpot>();
            public PeArray<AnnotationInFront> InFront { get; } = new PeArray<AnnotationInFront>();
            public PeArray<bool> Shadow { get; } = new PeArray<bool>();
        }

        /// <summary>Vertical (XAxis) and horizontal (YAxis) line annotations.</summary>
        public class LineGroup
        {
            public PeArray<double> XAxis { get; } = new PeArray<double>();
            public PeArray<LineAnnotationType> XAxisType { get; } = new PeArray<LineAnnotationType>();
            public PeArray<System.Drawing.Color> XAxisColor { get; } = new PeArray<System.Drawing.Color>();
            public PeArray<string> XAxisText { get; } = new PeArray<string>();
            public bool XAxisShow { get; set; }
            public PeArray<double> YAxis { get; } = new PeArray<double>();
            public PeArray<LineAnnotationType> YAxisType { get; } = new PeArray<LineAnnotationType>();
            public PeArray<System.Drawing.Color> YAxisColor { get; } = new PeArray<System.Drawing.Color>();
            public PeArray<string> YAxisText { get; } = new PeArray<string>();
            public PeArray<AnnotationInFront> YAxisInFront { get; } = new PeArray<AnnotationInFront>();
            public bool YAxisShow { get; set; }
        }

        /// <summary>Table annotation; cells are [row, column].</summary>
        public class TableGroup
        {
            public bool Show { get; set; }
            public int Working { get; set; }
            public SGraphTALocation Location { get; set; }
            public TABorder Border { get; set; }
            public int Rows { get; set; }
            public int Columns { get; set; }
            public bool TextMode { get; set; }
            public int TextSize { get; set; }
            public int Width { get; set; }
            public string Font { get; set; }
            public System.Drawing.Color ForeColor { get; set; }
            public System.Drawing.Color BackColor { get; set; }
            public bool HeaderColumn { get; set; }
            public int HeaderRows { get; set; }
            public PeArray2D<TAJustification> Justification { get; } = new PeArray2D<TAJustification>();
            public PeArray2D<string> Text { get; } = new PeArray2D<string>();
            public PeArray2D<System.Drawing.Color> Color { get; } = new PeArray2D<System.Drawing.Color>();
            public PeArray2D<string> Fonts { get; } = new PeArray2D<string>();
        }
    }
}
