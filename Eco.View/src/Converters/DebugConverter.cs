using System;
using System.Windows.Data;
using System.Globalization;
using System.Diagnostics;

namespace Eco.View.Converters
{
    /// <summary>
    /// Limited use.
    /// 
    /// Why does it exist, because it is not possible to place a breakpoint in the xaml.  This is a way to get around it.
    /// 
    /// Because IValueConverter does not offer multiple values in, only one value is consumes it simply breaks and returns the 
    /// value it was passed in.
    /// 
    /// </summary>
    public class DebugConverter : IValueConverter
    {
        /// <summary>
        /// Pauses in the debugger on every conversion, then passes the value through unchanged, so
        /// the binding still works with the converter in place.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }

        /// <summary>
        /// Same pause for the target-to-source direction.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }
    }
}
