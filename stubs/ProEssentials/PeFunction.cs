// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System.Drawing;
using System.Windows.Forms;

namespace Gigasoft.ProEssentials
{
    public class PeFunction
    {
        private readonly Control _owner;
        private readonly PeGrid _grid;

        public PeFunction(Control owner, PeGrid grid)
        {
            _owner = owner;
            _grid = grid;
        }

        /// <summary>The plot area in pixels: here the whole control.</summary>
        public Rectangle GetRectGraph()
        {
            return _owner.ClientRectangle;
        }

        /// <summary>
        /// Pixel to graph (viceVersa false: fills dx, dy) or graph to pixel (true: fills x, y), linear over
        /// GetRectGraph and the manual X/Y range, the pixel Y axis pointing down. Returns 1.
        /// </summary>
        public int ConvPixelToGraph(ref int axis, ref int x, ref int y, ref double dx, ref double dy, bool rightAxis, bool topAxis, bool viceVersa)
        {
            var r = GetRectGraph();
            var c = _grid.Configure;
            if (viceVersa)
            {
                x = r.Left + (int)((dx - c.ManualMinX) / (c.ManualMaxX - c.ManualMinX) * r.Width);
                y = r.Bottom - (int)((dy - c.ManualMinY) / (c.ManualMaxY - c.ManualMinY) * r.Height);
            }
            else
            {
                dx = c.ManualMinX + (x - r.Left) * (c.ManualMaxX - c.ManualMinX) / r.Width;
                dy = c.ManualMinY + (r.Bottom - y) * (c.ManualMaxY - c.ManualMinY) / r.Height;
            }
            return 1;
        }

        public void UndoZoom()
        {
        }

        public void ReinitializeResetImage()
        {
            _owner.Invalidate();
        }

        public void ResetImage(int width, int height)
        {
            _owner.Invalidate();
        }
    }
}
