/*
 * Value converter that turns an int into a System.Drawing.Color: a non-negative int is read as a
 * packed ARGB value, a negative int gives orange and any non-int gives black.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Drawing;
using xColor = System.Drawing.Color;


namespace Eco.View.Converters
{
	[ValueConversion(typeof(int), typeof(String))]
	public class ColorFromIntConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ( value is int )
			{
				int id = (int)value;
				// A non-negative int has its top bit clear, so the alpha byte from FromArgb is at
				// most 127; for example 0 gives fully transparent black.
				return (0 <= id) ? xColor.FromArgb( id ) : xColor.Orange;
			} else
			{
				return xColor.Black;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException("ColorFromIntConverter does not implement ConvertBack method");
		}

	}
}
