/*
 * Reads the sections written by CsvExportExtensions back into plate records. Every public reader
 * rewinds the StreamReader first, so sections can be read in any order from one stream. FromCsvRow
 * finds a single name,value line. FromCsvRows finds a header line that matches the filtered
 * properties of T and hands the lines after it to GetDataContent, which fills each new T through
 * the handlers from PropertyHandler. A reader that finds no section adds a message to
 * errorMessages and returns null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lorroza.Enumerations;
using Eco.Common;

namespace PlateLayoutTemplate
{
    public static class CsvImportExtensions
    {
        public static object FromCsvRow<T>(this StreamReader stream, List<string> errorMessages)
        {
            // DiscardBufferedData must follow the seek, or the reader would keep returning text it
            // had buffered from the old position.
            stream.BaseStream.Position = 0;
            stream.DiscardBufferedData();

            while (!stream.EndOfStream)
            {
                var csvLine = stream.ReadLine();

                if (string.IsNullOrEmpty(csvLine))
                {
                    continue;
                }

                // Empty fields are dropped, so "Name,,value" still counts as two columns. The
                // first column must match T's name or display name, ignoring case.
                var columns = csvLine.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (columns.Length != 2 || !IsPropertyMatched(typeof(T), columns[0].Trim()))
                {
                    continue;
                }

                // The value comes back as trimmed text and is not converted to any type.
                return columns[1].Trim();
            }

            errorMessages.Add(string.Format("Missing or invalid {0} section.", CsvExportExtensions.GetPropertyName(typeof(T))));
            return null;
        }
		
		public static List<T> FromCsvRows<T>(this StreamReader stream, ExperimentType plateType, List<string> errorMessages) where T : PlateBase, new()
        {
            stream.BaseStream.Position = 0;
            stream.DiscardBufferedData();

            var filteredProperties = CsvExportExtensions.GetFilteredProperties(typeof(T), plateType).Cast<PropertyInfo>().ToArray();

            while (!stream.EndOfStream)
            {
                var csvLine = stream.ReadLine();

                if (string.IsNullOrEmpty(csvLine))
                {
                    continue;
                }
                var headerColumns = GetHeaderColumns(csvLine);

                // A header matches only when, after trailing blank columns are dropped, it has
                // exactly one column per filtered property, in the same order, and each column
                // matches its property by name or display name.
                if (headerColumns.Count() < filteredProperties.Count() || !IsPropertiesMatched(filteredProperties, headerColumns))
                {
                    continue;
                }

                // GetDataContent reads on from the line after the matched header.
                return stream.GetDataContent<T>(filteredProperties, errorMessages);
            }

            errorMessages.Add(string.Format("Missing or invalid {0} section.", CsvExportExtensions.GetPropertyName(typeof(T))));
            return new List<T>();
        }

        private static List<string> GetHeaderColumns(string line)
        {
            // Trims every column and removes blank columns from the end only: "Name, Color,,"
            // gives Name and Color, while a blank column in the middle stays.
            var columns = line.Split(new[] { ',' }).ToList();
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i] = columns[i].Trim();
            }

            for (var i = columns.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(columns[i]))
                {
                    break;
                }

                columns.RemoveAt(i);
            }
            return columns;
        }

        private static bool HasBlankColumnInBetween(IEnumerable<string> headerColumns)
        {
            if (!headerColumns.Any())
            {
                return false;
            }

            var columnCollection = headerColumns.Select((item, index) => new { Val = item, Index = index });

            var lastValuedItem = columnCollection.Last(item => !string.IsNullOrEmpty(item.Val));
            var firstBlankItem = columnCollection.FirstOrDefault(item => string.IsNullOrEmpty(item.Val));

            if (firstBlankItem == null)
            {
                return false;
            }

            return firstBlankItem.Index < lastValuedItem.Index;
        }

        /// <summary>
        /// A blank line or the end of the stream ends the section. Each property column is offered
        /// to the handlers in list order until one returns true, and a missing or empty column is
        /// passed as an empty string. A row is added even when handlers reported errors for it.
        /// </summary>
        private static List<T> GetDataContent<T>(this StreamReader stream, PropertyInfo[] properties, List<string> errorMessages) where T : PlateBase, new()
        {
            var propertyHandlers = PropertyHandler.GetPropertyHandlers();

            var contentRows = new List<T>();

            while (!stream.EndOfStream)
            {
                var csvLine = stream.ReadLine();

                if (string.IsNullOrEmpty(csvLine))
                {
                    return contentRows;
                }

                var contentRow = new T();

                var contentColumns = Parse(csvLine);

                // A line of only commas ends the section for every type except PlateWell, whose
                // comma-only rows are skipped instead.
                if (csvLine.All(character => character == ','))
                {
                    if (typeof(T) != typeof(PlateWell))
                    {
                        return contentRows;
                    }
                    continue;
                }

                for (var column = 0; column < properties.Count(); column++)
                {
                    foreach (var propertyHandler in propertyHandlers)
                    {
                        var propValue = string.Empty;
                        if (column < contentColumns.Count && !string.IsNullOrEmpty(contentColumns[column]))
                        {
                            propValue = contentColumns[column].Trim();
                        }

                        if (propertyHandler.SetProperty(contentRow, properties[column], propValue, errorMessages))
                        {
                            break;
                        }
                    }
                }

                contentRows.Add(contentRow);
            }

            return contentRows;
        }

        /// <summary>
        /// Splits on commas outside quotes. Double and single quotes both toggle the same flag and
        /// stay in the field, so S1,"255,0,0", gives two fields: S1 and the quoted color. A lone
        /// apostrophe keeps every later comma on that line inside one field. A trailing empty field
        /// is not added, but empty fields between commas are.
        /// </summary>
        private static IList<string> Parse(string line)
        {
            var result = new List<string>();
            var insideQuote = false;
            var builder = new StringBuilder();

            foreach (var character in line)
            {
                switch (character)
                {
                    case '"':
                    case '\'':
                        builder.Append(character);
                        insideQuote = !insideQuote;
                        break;
                    case ',':
                        if (insideQuote)
                        {
                            builder.Append(character);
                        }
                        else
                        {
                            result.Add(builder.ToString());
                            builder.Length = 0;
                        }
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }

            if (builder.Length > 0)
            {
                result.Add(builder.ToString());
            }

            return result;
        }

        private static bool IsPropertiesMatched(PropertyInfo[] properties, IEnumerable<string> headerColumns)
        {
            if (properties.Count() != headerColumns.Count())
            {
                return false;
            }

            for (var i = 0; i < properties.Count(); i++)
            {
                if (!IsPropertyMatched(properties[i], headerColumns.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Either the property name or its display name matches, ignoring case, so "name" and
        /// "sample name" both match PlateSample.Name.
        /// </summary>
        private static bool IsPropertyMatched(MemberInfo property, string header)
        {
            return header.Equals(property.Name, StringComparison.OrdinalIgnoreCase)
                       ||
                       header.Equals(CsvExportExtensions.GetPropertyName(property), StringComparison.OrdinalIgnoreCase);
        }
    }
}
