/*
 * Maps a bound Study to a number by its analysis kind: 1 for IsRq, 2 for IsHrm, 3 for
 * IsGenotyping, and 0 for anything else, including null and values that are not a Study.
 */
using System;
using System.Windows.Data;
using Eco.Model;

namespace Eco.View.Converters
{
    public class AnalysisSettingsTabConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && value is Study)
            {
                var study = value as Study;
                // The flags are checked in this order, so a study with more than one flag set gets
                // the first match; IsRq and IsHrm both true gives 1.
                if (study.IsRq)
                {
                    return 1;
                }
                else if(study.IsHrm)
                {
                    return 2;
                }
                else if(study.IsGenotyping)
                {
                    return 3;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
