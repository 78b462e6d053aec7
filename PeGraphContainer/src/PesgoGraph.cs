using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeGraphContainer
{
    /// <summary>
    /// Scientific graph control that raises the Painted event
    /// after the graph has been drawn.
    /// </summary>
    public class PesgoGraph : Pesgo
    {
        // Raised after the base control has painted.
        public event System.EventHandler<PaintEventArgs> Painted;

        // The Paint event arguments can be used to
        // draw rotated text or images.
        protected override void OnPaint(PaintEventArgs pe)
        {
            // The base control draws the graph first, so anything handlers draw on pe.Graphics
            // lands on top of the chart rather than being painted over.
            base.OnPaint(pe);

            // You can paint rotated text or images using pe.Graphics
            if (Painted != null) {
                // Handlers get the same PaintEventArgs, so they draw on this paint pass's surface.
                Painted(this, pe);
            }
        }
    }
}
