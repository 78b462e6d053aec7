/*
 * Holds two display converters for doubles. One delegates formatting to
 * StringUtility.ConvertDoubleStringToExponential and parses back with double.Parse. The other
 * shows finite non-zero doubles through ToString, zero as blank, and parses back leniently to 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Eco.View.Converters
{
    public class ExponentialValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Eco.Common.StringUtility.ConvertDoubleStringToExponential(value); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result;
            // The culture argument is ignored, so parsing uses the current thread culture. Bad
            // text throws FormatException, and a value that is neither string nor double throws
            // InvalidCastException.
            if (value is string)
                result = double.Parse((string)value);
            else
                result = (double)value;
            return result;
        }
    }

    public class DoubleNoRoundingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                if (!double.IsInfinity(val) && !Double.IsNaN(val))
                {
                    // Zero shows as blank text; infinity, NaN and non-double values pass through
                    // unchanged.
                    if (!val.Equals(0))
                        return val.ToString();
                    return String.Empty;
                }
            }
            
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = value as string;
            // Null or non-string input returns a boxed int 0, not a double.
            if (val == null) return 0;
            double val2;

            // A failed parse leaves val2 at 0, so clearing the box turns back into 0.0, which
            // Convert then shows as blank again.
            double.TryParse(val, out val2);
            return val2;
        }
    }
}
