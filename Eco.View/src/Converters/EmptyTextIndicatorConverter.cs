using System;
using System.Windows.Data;

namespace Eco.View.Converters
{
  /// <summary>
  /// Converts a string to true when it holds any text.
  /// </summary>
  [ValueConversion(typeof(string), typeof(bool))]
  public class EmptyTextIndicatorConverter : IValueConverter
  {
    /// <summary>
    /// Converts a value.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null and non-string values fail this test and give false, the same as empty text.
      if (value is string)
      {
        // Whitespace-only text has a length above zero, so it counts as text.
        return ((string)value).Length > 0;
      }
      return false;
    }

    /// <summary>
    /// Converting back is not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }
}
