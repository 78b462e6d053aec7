/*
 * Output formats an export request can name; the export dispatcher handles only some of them.
 */
namespace Lorroza.Enumerations
{
    public enum EnumExportType
    {
        Export_CSV,
        Export_TSV,
        Export_PDF,
        Export_Excel,
        Export_PowerPoint,
        Export_Image,
        Export_XML,
        Export_Printer,
        Export_Crystal
    }
}
