using System;
using System.Globalization;
using System.Windows.Data;

namespace Eco.View.Converters
{
    /// <summary>
    /// Opacity of a well's plate-control watermark: half for a plate control, none otherwise.
    /// </summary>
    public class WatermarkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? 0.5 : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double && (double)value > 0;
        }
    }
}
