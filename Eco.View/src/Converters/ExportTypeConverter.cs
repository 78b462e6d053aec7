namespace Eco.View.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Lorroza.Enumerations;

	/// <summary>
	/// Maps an export type to a radio button state and back.
	/// </summary>
	public class ExportTypeConverter : IValueConverter
	{
		/// <summary>
		/// Returns true when the enum name matches the radio button's parameter, ignoring case. For
		/// example, Export_PDF matches "export_pdf".
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter == null)
			{
				return false;
			}

			if (value != null)
			{
				var exportType = (EnumExportType)value;
				// A parameter that is not a string gives null here and throws on ToLower.
				string expected = (parameter as string).ToLower();
				return exportType.ToString().ToLower().Equals(expected);
			}

			return false;
		}

		/// <summary>
		/// Returns the export type named by the parameter when the button is checked; an unchecked
		/// button leaves the source as it is. An unknown name falls back to Export_Excel.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!true.Equals(value))
			{
				return Binding.DoNothing;
			}

			string selected = parameter.ToString().ToLower();

			if (selected.Equals("Export_CSV".ToLower()))
			{
				return EnumExportType.Export_CSV;
			}
			if (selected.Equals("Export_TSV".ToLower()))
			{
				return EnumExportType.Export_TSV;
			}
			if (selected.Equals("Export_PDF".ToLower()))
			{
				return EnumExportType.Export_PDF;
			}
			if (selected.Equals("Export_Excel".ToLower()))
			{
				return EnumExportType.Export_Excel;
			}
			if (selected.Equals("Export_PowerPoint".ToLower()))
			{
				return EnumExportType.Export_PowerPoint;
			}

			return EnumExportType.Export_Excel;
		}
	}
}
