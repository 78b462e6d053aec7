/*
 * Turns a bound collection of ints into true when it holds at least one element, and false when it
 * is empty or the value is not an ObservableCollection<int>, such as null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eco.View.Converters
{
    public class SelectedRowsToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ObservableCollection<int>)
            {
                return (value as ObservableCollection<int>).Count() > 0;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported, because converting back always throws.
            throw new NotImplementedException();
        }
    }
}
