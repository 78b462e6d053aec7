/*
 * Turns plate records into CSV text by reflection. ToCsvRows writes a header from GetHeader, one
 * line per record from GetContent and a closing empty line. Both use GetFilteredProperties to
 * choose the columns and GetPropertyName for the labels, so the import side can find sections by
 * the same names. ToEnumCsvRow writes a single name,value line for an enum setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Eco.Common;

namespace PlateLayoutTemplate
{
    public static class CsvExportExtensions
    {
        /// <summary>
        /// Returns an empty string for any value that isn't an enum. Otherwise the line is the
        /// display name of T, a comma, the enum's text from EnumStringAttribute and a newline,
        /// which is the two-field shape FromCsvRow looks for.
        /// </summary>
        public static string ToEnumCsvRow<T>(this T obj)
        {
            var value = obj as Enum;

            if (value == null)
            {
                return string.Empty;
            }

            var error = GetPropertyName(typeof(T));
            var enumStr = EnumStringAttribute.GetText(value);
            return error + "," + enumStr + "\n";
        }

        public static IEnumerable<string> ToCsvRows<T>(this IEnumerable<T> rows, ExperimentType plateType)
        {
            var columns = new List<string> { GetHeader<T>(plateType) };

            var contents = rows.Select(contentRow => GetContent(contentRow, plateType));

            columns.AddRange(contents);

            // The trailing empty entry makes a blank line after the section, and GetDataContent
            // takes a blank line as the end of a section.
            columns.Add(string.Empty);

            return columns;
        }

        private static string GetHeader<T>(ExperimentType plateType)
        {
            var stb = new StringBuilder();

            foreach (var prop in GetFilteredProperties(typeof(T), plateType))
            {
                var header = GetPropertyName(prop);
                stb.Append(header + ",");
            }
            return stb.ToString();
        }
		
		public static IEnumerable<MemberInfo> GetFilteredProperties(Type type, ExperimentType plateType)
        {
            var selectedProperties = new List<PropertyInfo>();
            var properties = type.GetProperties();
            foreach (var prop in properties)
            {
                // A property with no ApplyTo attribute is always kept; one that has it is kept
                // only for its own type, so PlateWell.Quantity appears only for StdCurve plates.
                // Inherited attributes are not read.
                var attribute = prop.GetCustomAttributes(false).FirstOrDefault(
                    item => item != null && item is ApplyToAttribute);
                if (attribute == null || ((ApplyToAttribute)attribute).ExperimentType == plateType)
                {
                    selectedProperties.Add(prop);
                }
            }
            return selectedProperties;
        }

        private static string GetContent<T>(T row, ExperimentType plateType)
        {
            var stb = new StringBuilder();

            foreach (PropertyInfo prop in GetFilteredProperties(row.GetType(), plateType))
            {
                var value = prop.GetValue(row, null);
                // Color holds a packed int and is written quoted, so -65536 becomes "255,0,0" in
                // quotes and its inner commas stay one field for Parse and ColorHandler.
                if (prop.Name == "Color")
                {
                    value = GetRGBValue((int)value);
                }
                stb.Append(value + ",");
            }
            return stb.ToString();
        }

        private static string GetRGBValue(int value)
        {
            var b = (byte)(value & 0xFF);
            var g = (byte)(value >> 8 & 0xFF);
            var r = (byte)(value >> 16 & 0xFF);
            return string.Format("\"{0},{1},{2}\"", r, g, b);
        }

        public static string GetPropertyName(MemberInfo info)
        {
            var attribute = info.GetCustomAttributes(false).FirstOrDefault(
                item => item != null && item is DisplayAttribute);
            if (attribute != null)
            {
                return ((DisplayAttribute)attribute).Name;
            }
            return info.Name;
        }
    }
}
