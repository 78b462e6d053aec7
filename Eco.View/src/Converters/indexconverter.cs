/*
 * Maps a bool to an index for WPF bindings, true to 0 and false to 1; converting back yields true
 * only for index 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Eco.View.Converters
{
	// http://msdn.microsoft.com/en-us/library/system.windows.data.valueconversionattribute.aspx
	[ValueConversion(typeof(bool), typeof(int))]
	public class IndexConverter : IValueConverter
	{
		public object Convert( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			if( value is bool )
				return (bool) value ? 0 : 1;

			// Null or non-bool input maps to 0, as for true.
			return 0;
		}

		public object ConvertBack( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			if( value is int )
				return (int)value == 0;
			else 
				return false;
		}
	}
}
