// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System;
using System.Windows.Forms;
using Gigasoft.ProEssentials.EventArg;

namespace Gigasoft.ProEssentials
{
    /// <summary>Scientific graph control (x/y data).</summary>
    public class Pesgo : Control
    {
        public delegate void VertLineAnnotHotSpotEventHandler(object sender, GraphAnnotHotSpotEventArgs e);

        public event VertLineAnnotHotSpotEventHandler PeVertLineAnnotHotSpot;
        public event EventHandler<GraphAnnotHotSpotEventArgs> PeHorzLineAnnotHotSpot;
        public event EventHandler<GraphAnnotHotSpotEventArgs> PeGraphAnnotHotSpot;

        public Pesgo()
        {
            PeFunction = new PeFunction(this, PeGrid);
        }

        public PeConfigure PeConfigure { get; } = new PeConfigure();
        public PeUserInterface PeUserInterface { get; } = new PeUserInterface();
        public PeLegend PeLegend { get; } = new PeLegend();
        public PePlot PePlot { get; } = new PePlot();
        public PeSpecial PeSpecial { get; } = new PeSpecial();
        public PeGrid PeGrid { get; } = new PeGrid();
        public PeColor PeColor { get; } = new PeColor();
        public PeAnnotation PeAnnotation { get; } = new PeAnnotation();
        public PeString PeString { get; } = new PeString();
        public PeData PeData { get; } = new PeData();
        public PeFunction PeFunction { get; }
        public PeFont PeFont { get; } = new PeFont();
    }
}
