using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Eco.Common;
using Eco.ViewModel;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// Writes the tables the options choose as delimited text, one block per table: its name, its
    /// column headers, its rows and a blank line. The tables are the ones the Excel export builds.
    /// </summary>
    public abstract class ExportDelimitedText : ExportBase
    {
        /// <summary>
        /// Column 1 of the rows with which ExportExcel starts a group of HRM melt curves; columns 2
        /// and 3 hold the group's cycle count and cycle offset.
        /// </summary>
        private const string ColumnHeaderIndicator = "xx_NewColumn_xx";

        private readonly char _delimiter;

        private readonly ExportExcel _tables;

        /// <summary>
        /// Loads the study's well data, as the Excel export does.
        /// </summary>
        protected ExportDelimitedText(StudyViewModel studyViewModel, ExportOptions exportOptions, char delimiter, string fileExtension)
        {
            _tables = new ExportExcel(studyViewModel, exportOptions);
            _studyViewModel = studyViewModel;
            _study = studyViewModel.Study;
            _options = exportOptions;
            _decimalPlaces = 7;
            _fileExtension = fileExtension;
            _delimiter = delimiter;
        }

        /// <summary>
        /// Writes nothing for an empty study or a folder that does not exist. No viewer is started
        /// afterwards, whatever launchViewerProcess says.
        /// </summary>
        public override string Export(IDialogService dialogService, bool launchViewerProcess = true)
        {
            if (!CanExport(dialogService))
            {
                return string.Empty;
            }

            string path = ((dialogService != null) ? FullExportPath : TempExportPath);
            // The tables are built before the file is opened, so a failure leaves no file behind.
            DataSet dataSet = _tables.GatherData();
            using (StreamWriter streamWriter = new StreamWriter(path, false))
            {
                foreach (DataTable table in dataSet.Tables)
                {
                    WriteLine(streamWriter, new[] { table.TableName });
                    // HRM melt tables head each group of curves with its own marker row instead.
                    if (table.TableName != NormalizedMeltData && table.TableName != DifferenceMeltData)
                    {
                        WriteLine(streamWriter, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                    }
                    foreach (DataRow row in table.Rows)
                    {
                        if (row[1].ToString() == ColumnHeaderIndicator)
                        {
                            WriteGroupHeader(streamWriter, table, row);
                        }
                        else
                        {
                            WriteLine(streamWriter, row.ItemArray.Select(GetText));
                        }
                    }
                    streamWriter.WriteLine();
                }
            }
            return path;
        }

        /// <summary>
        /// The four leading column names, then "Cycle n" for the group's cycles after its offset.
        /// </summary>
        private void WriteGroupHeader(StreamWriter stream, DataTable table, DataRow row)
        {
            int cycles = int.Parse(row[2].ToString());
            int cycleOffset = int.Parse(row[3].ToString());
            WriteLine(stream, table.Columns.Cast<DataColumn>().Take(4).Select(column => column.ColumnName)
                .Concat(Enumerable.Range(cycleOffset + 1, cycles).Select(cycle => "Cycle " + cycle)));
        }

        private void WriteLine(StreamWriter stream, IEnumerable<string> fields)
        {
            stream.WriteLine(string.Join(_delimiter.ToString(), fields.Select(Quote)));
        }

        /// <summary>
        /// NaN and Double.MaxValue are written "N/A" and missing values blank, as in the Excel
        /// export.
        /// </summary>
        private static string GetText(object value)
        {
            if (value is double && ((double)value == double.MaxValue || double.IsNaN((double)value)))
            {
                return "N/A";
            }
            return (value == null || value == DBNull.Value) ? string.Empty : value.ToString();
        }

        /// <summary>
        /// A field holding the delimiter, a quote or a line break is put in quotes, with its quotes
        /// doubled.
        /// </summary>
        private string Quote(string field)
        {
            if (field.IndexOf(_delimiter) < 0 && field.IndexOfAny(new[] { '"', '\r', '\n' }) < 0)
            {
                return field;
            }
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
