/*
 * Converts an integer ARGB value into a WPF Color for binding. When any converter parameter is
 * supplied, it returns black or white instead, chosen from the color's HLS lightness and its green
 * channel. ConvertBack reads a string by dropping its first character and parsing the rest as
 * hexadecimal. The private HLS struct and the RGB/HLS helpers support the black-or-white choice;
 * only RgbToHls is called from Convert.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Eco.View.Converters
{
    [ValueConversion(typeof(int), typeof(string))]
    public class ColorFromArgbConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                Color color = Eco.Common.VisualUtility.GetColorFromArgb((int)value);
                // Any non-null parameter switches to black-or-white mode; the parameter's actual
                // value is never read.
                if(parameter != null)
                {
                    HlsColor hlsColor = RgbToHls(color);
                        
                    // Both tests must pass for Black: pure yellow (255,255,0) has L = 0.5 and G =
                    // 255, giving Black, while pure blue (0,0,255) also has L = 0.5 but G = 0,
                    // giving White.
                    if (hlsColor.L > .4 && (color.G > 85))
                        return Colors.Black;
                    else
                        return Colors.White;
                }
                return color;
            }
            // Non-int input, including null, yields opaque black rather than throwing.
            return Color.FromArgb(255, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Drops the first character, such as a leading '#', so "#FF00FF00" becomes "ff00ff00".
            // With AllowHexSpecifier, eight digits with the top bit set parse to a negative int.
            // An empty string makes Substring(1) throw, and a null value throws before that.
            string s = value.ToString().Substring(1).ToLower();
            int result = System.Int32.Parse(s, NumberStyles.AllowHexSpecifier);
            return result;
        }

        /// <summary>
        /// A, L and S lie in [0,1]; H is in degrees, in [0,360).
        /// </summary>
        private struct HlsColor
        {
            public double A; // Alpha
            public double H; // Hue
            public double L; // Luminescence
            public double S; // Saturation
        }

        private static HlsColor RgbToHls(Color rgbColor)
        {
            HlsColor hlsColor = new HlsColor();

            // Convert RGB values to the range [0-1]
            double r = (double)rgbColor.R / 255;
            double g = (double)rgbColor.G / 255;
            double b = (double)rgbColor.B / 255;
            double a = (double)rgbColor.A / 255;

            // Find Max and Min
            // If max = min, then there is no color and saturation is 0, which implies it's an achromatic hue.
            double min = Math.Min(r, Math.Min(g, b));
            double max = Math.Max(r, Math.Max(g, b));
            double delta = max - min;

            // Make solid grey
            if (max == min)
            {
                // With max equal to min, delta is zero, so the hue and saturation formulas below
                // would divide by zero; this path returns before them.
                hlsColor.H = 0; // h is undefined
                hlsColor.S = 0;
                hlsColor.L = max;
                return hlsColor;
            }

            // Calculate the luminance
            hlsColor.L = (min + max) / 2;

            // Find the saturation
            if (hlsColor.L < .5)
                hlsColor.S = delta / (max + min);
            else
                hlsColor.S = delta / (2 - max - min);

            // Determine what color hlsColor is
            if (r == max)
                hlsColor.H = (g - b) / delta;

            // These tests are not chained with else, so when channels tie for the maximum, the
            // later branch wins. For example, with (255,255,0), r and g both equal max, and the g
            // branch sets H = 2 + (0 - 1)/1 = 1, which becomes 60 degrees.
            if (g == max)
                hlsColor.H = 2 + (b - r) / delta;

            if (b == max)
                hlsColor.H = 4 + (r - g) / delta;

            hlsColor.H = hlsColor.H * 60;
            // A negative value comes only from the red branch when b > g: for (255,0,128), H = (0
            // - 0.502)/1 ≈ -0.5, times 60 is about -30, plus 360 is about 330.
            if (hlsColor.H < 0)
                hlsColor.H = hlsColor.H + 360;

            hlsColor.A = a;

            return hlsColor;
        }

        /// <summary>
        /// Inverts RgbToHls: it derives t2 and t1 from L and S, then evaluates SetColor at the hue
        /// shifted by +1/3, 0 and -1/3 for R, G and B.
        /// </summary>
        private static Color HlsToRgb(HlsColor hlsColor)
        {
            Color rgbColor = new Color();
            if (hlsColor.S == 0)
            {                
                // The byte cast truncates, so L = 0.5 gives 127.5, stored as 127.
                rgbColor.R = (byte)(hlsColor.L * 255);
                rgbColor.G = (byte)(hlsColor.L * 255);
                rgbColor.B = (byte)(hlsColor.L * 255);
                rgbColor.A = (byte)(hlsColor.A * 255);
                return rgbColor;
            }

            double t1, t2;

            if (hlsColor.L < 0.5)            
                t2 = hlsColor.L * (1 + hlsColor.S);           
            else            
                t2 = hlsColor.L + hlsColor.S - (hlsColor.L * hlsColor.S);          
            // t1 = 2L - t2 is the lower bound of the channel range and t2 the upper, so the two
            // are symmetric around L.
            t1 = 2 * hlsColor.L - t2;

            // Convert Hue (H) to the range [0,1]
            double hue = hlsColor.H / 360;

            double t3 = hue + 1.0 / 3;
            rgbColor.R = (byte)(SetColor(t1, t2, t3) * 255);

            double t4 = hue;
            rgbColor.G = (byte)(SetColor(t1, t2, t4) * 255);

            double t5 = hue - 1.0 / 3;
            rgbColor.B = (byte)(SetColor(t1, t2, t5) * 255);

            rgbColor.A = (byte)(hlsColor.A * 255);

            return rgbColor;
        }

        // RGB are numbers with values between 0 and 1
        private static double SetColor(double t1, double t2, double t3)
        {
            // Adjust T3
            if (t3 < 0)
                t3 += 1;
            // Shifted hues from HlsToRgb fall in [-1/3, 4/3], so a single add or subtract of 1
            // brings t3 back into [0,1].
            if (t3 > 1)
                t3 -= 1;

            double c;
            // Picks one of four pieces by where t3 falls: below 1/6, below 1/2, below 2/3, or the
            // rest. At t3 = 0.5, the third piece gives t2 + (t1 - t2)·(1/6)·6 = t1.
            if (6 * t3 < 1)
                c = t2 + (t1 - t2) * 6 * t3;
            else if (2 * t3 < 1)
                c = t1;
            else if (3 * t3 < 2)
                c = t2 + (t1 - t2) * ((2.0 / 3) - t3) * 6;
            else
                c = t2;

            return c;
        }
    }
}
