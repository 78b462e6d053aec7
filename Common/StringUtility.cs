using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Eco.Common
{
    /// <summary>
    /// Text helpers for messages and displayed values.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Fills {0} of the format with the plural ending when count is not 1, else with the singular one.
        /// </summary>
        public static string Pluralize(string format, int count, string plural, string singular = "")
        {
            return string.Format(format, count == 1 ? singular : plural);
        }

        /// <summary>
        /// Each item on a line of its own, indented by the given number of spaces.
        /// </summary>
        public static string Indentation(IList<string> items, int spaces)
        {
            var text = new StringBuilder();
            foreach (var item in items)
            {
                text.Append("\n").Append(' ', spaces).Append(item);
            }

            return text.ToString();
        }

        /// <summary>
        /// A number (or the text of one) in exponential notation; zero, NaN and what is not a number give empty text.
        /// </summary>
        public static string ConvertDoubleStringToExponential(object value)
        {
            double number;
            if (value is double)
            {
                number = (double)value;
            }
            else if (value == null || !double.TryParse(value.ToString(), out number))
            {
                return string.Empty;
            }

            return number == 0 || double.IsNaN(number) || double.IsInfinity(number)
                       ? string.Empty
                       : number.ToString("0.00E+00", CultureInfo.CurrentCulture);
        }
    }
}
