/*
 * Value converter that reports whether the bound export type string begins with the converter
 * parameter, ignoring case; for example value "CSV file" with parameter "csv" yields true.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Eco.View.Converters
{
    public class FileExportTypeConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // A missing parameter or a null value yields false rather than an error.
            if ( parameter == null )
                return false;

            if ( value != null )
            {
                string targetExportType = value as string;
                string requestedExportType = ( parameter as string ).ToLower( );

                if ( ( targetExportType.ToLower( ) ).StartsWith( requestedExportType ) )
                    return true;
            }
            return false;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotImplementedException( );
        }

    }
}
