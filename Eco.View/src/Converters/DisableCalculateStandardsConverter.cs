/*
 * Returns true only when every bound value is a non-empty string and the three StandardsSetupCtrl
 * validators report no error text. The values are, in order, the number of points, the starting
 * quantity and the dilution factor. ConvertBack is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Eco.View.PlateLayoutDialogs;

namespace Eco.View.Converters
{
    /// <summary>
    /// Similar to StandardsSetupCtrl.ValidateQuantityForCurve.
    /// </summary>
    class DisableCalculateStandardsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null, non-string or empty value returns false before any validator runs.
            if(values.Select(value => value as string).Any(string.IsNullOrEmpty))
                return false;
            int outInt;
            double outDouble;
			// Each validator's parsed output is discarded. The joined messages are empty only if
			// every validator returns null or an empty string.
			string errStr = StandardsSetupCtrl.ValidateNumberOfPoints(values[0] as string, out outInt) +
							StandardsSetupCtrl.ValidateStartingQuantity(values[1] as string, out outDouble) +
							StandardsSetupCtrl.ValidateDilutionFactor(values[2] as string, out outDouble);
            return string.IsNullOrEmpty(errStr);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
