using System.Drawing;

namespace Eco.Common
{
    /// <summary>
    /// Colour arithmetic in hue, saturation and lightness.
    /// </summary>
    public static class HSLColor
    {
        /// <summary>
        /// The complementary colour (hue turned by 180 degrees, same saturation and lightness) of an ARGB colour.
        /// </summary>
        public static int Complement(int argb)
        {
            var color = Color.FromArgb(argb);
            return FromHsl(color.A, (color.GetHue() + 180) % 360, color.GetSaturation(), color.GetBrightness()).ToArgb();
        }

        private static Color FromHsl(int alpha, double hue, double saturation, double lightness)
        {
            double q = lightness < 0.5 ? lightness * (1 + saturation) : lightness + saturation - lightness * saturation;
            double p = 2 * lightness - q;
            double h = hue / 360;
            return Color.FromArgb(alpha, ToByte(p, q, h + 1.0 / 3), ToByte(p, q, h), ToByte(p, q, h - 1.0 / 3));
        }

        private static int ToByte(double p, double q, double t)
        {
            t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
            double value = t < 1.0 / 6 ? p + (q - p) * 6 * t
                         : t < 0.5 ? q
                         : t < 2.0 / 3 ? p + (q - p) * (2.0 / 3 - t) * 6
                         : p;
            return (int)System.Math.Round(value * 255);
        }
    }
}
