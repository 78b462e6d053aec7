// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System.Windows.Forms;

namespace Gigasoft.ProEssentials
{
    /// <summary>Graph object control (bar charts).</summary>
    public class Pego : Control
    {
        public Pego()
        {
            PeFunction = new PeFunction(this, PeGrid);
        }

        public PeConfigure PeConfigure { get; } = new PeConfigure();
        public PeUserInterface PeUserInterface { get; } = new PeUserInterface();
        public PeLegend PeLegend { get; } = new PeLegend();
        public PegoPlot PePlot { get; } = new PegoPlot();
        public PeSpecial PeSpecial { get; } = new PeSpecial();
        public PeGrid PeGrid { get; } = new PeGrid();
        public PeColor PeColor { get; } = new PeColor();
        public PeAnnotation PeAnnotation { get; } = new PeAnnotation();
        public PeString PeString { get; } = new PeString();
        public PeData PeData { get; } = new PeData();
        public PeFunction PeFunction { get; }
    }
}
