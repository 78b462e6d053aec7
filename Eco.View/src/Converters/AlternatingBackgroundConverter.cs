/*
 * Picks a row background for a ListViewItem: the item's index from its list's container generator
 * decides the colour. Even indices (0, 2, 4) get white and odd ones a light grey. Converting back
 * is not supported.
 */
namespace Eco.View.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Media;

	/// <summary>
	/// Gives every other row of a list view a light grey background.
	/// </summary>
	class AlternatingBackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var item = (ListViewItem)value;
			var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
			int index = listView.ItemContainerGenerator.IndexFromContainer(item);

			if (index % 2 == 0)
			{
				return Brushes.White;
			}

			return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
