/*
 * Turns a bool into the text "Visible" or "Hidden" for a visibility binding; any non-bool value,
 * including null, counts as false and gives "Hidden".
 */
namespace Eco.View.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	class VisibleMasterPlateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var visible = false;
			if (value is bool)
			{
				visible = (bool)value;
			}
			if (!visible)
			{
				return "Hidden";
			}

			return "Visible";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
