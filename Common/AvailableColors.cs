using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Eco.Common
{
    /// <summary>
    /// Hands out colours of a palette that are not yet in use.
    /// </summary>
    public class AvailableColors
    {
        private static readonly int[] _palette =
            {
                Color.Blue.ToArgb(), Color.Red.ToArgb(), Color.Green.ToArgb(), Color.Orange.ToArgb(),
                Color.Purple.ToArgb(), Color.Brown.ToArgb(), Color.Magenta.ToArgb(), Color.Teal.ToArgb(),
                Color.Olive.ToArgb(), Color.Navy.ToArgb(), Color.Maroon.ToArgb(), Color.DarkCyan.ToArgb(),
                Color.Gold.ToArgb(), Color.SlateBlue.ToArgb(), Color.Chocolate.ToArgb(), Color.DeepPink.ToArgb()
            };

        private int _next;

        /// <summary>
        /// The first palette colour, from where the last one was handed out, that is not in usedColors; when all are
        /// used, the palette starts over.
        /// </summary>
        public int GetNextAvailableColor(IList<int> usedColors)
        {
            for (int i = 0; i < _palette.Length; i++)
            {
                int color = _palette[(_next + i) % _palette.Length];
                if (!usedColors.Contains(color))
                {
                    _next = (_next + i + 1) % _palette.Length;
                    return color;
                }
            }

            return _palette[_next++ % _palette.Length];
        }
    }
}
