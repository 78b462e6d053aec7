/*
 * Exports studies opened through the shared view-model base with ExportViewModel, then reads the
 * written files back to check their content. Each test instance makes its own temporary folder in
 * the constructor and deletes it in Dispose, so files from one test never show up in another.
 * Options asks for the same tables under the fixed name "Export", so each test reads Export.xml,
 * .csv or .tsv from that folder. Cqs read from the study before export are compared with the
 * exported ones, and Dialogs.Messages holds what the user would have been told.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Eco.ExportViewModel;
using Eco.Model;
using Eco.Tests.ViewModel;
using Lorroza.Enumerations;
using Xunit;

namespace Eco.Tests.Export
{
    /// <summary>
    /// Exporting an opened study through ExportViewModel, as the Export command does: the Excel
    /// spreadsheet, the delimited text files and the paths that write nothing.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class ExportTests : ViewModelTestBase, IDisposable
    {
        /// <summary>
        /// Used both as the XPath "ss" prefix and to read each sheet's Name attribute, which sits
        /// in this namespace.
        /// </summary>
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        /// <summary>
        /// Order matters: Assert.Equal compares sequences, so the export must write the sheets and
        /// text sections in exactly this order.
        /// </summary>
        private static readonly string[] ChosenTables = { "Plate Layout", "Amplification Data", "Results" };

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh, uniquely named
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EcoExport-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// The class lists IDisposable itself, so this public Dispose is the one xUnit calls; it
        /// removes the folder and everything in it, then runs the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            Directory.Delete(_folder, true);
            base.Dispose();
        }

        /// <summary>The plate layout, the amplification curves and the results, to the test folder.</summary>
        private ExportOptions Options(EnumExportType exportType, string directory)
        {
            var options = new ExportOptions(Main.Study, Main.GraphViewModel)
            {
                ExportType = exportType,
                ExportDirectory = directory,
                ExportFileName = "Export"
            };
            // Results is not set here, yet every test expects it as the third table alongside
            // these two.
            options.IncludeWellPlate = true;
            options.IncludeAmpData = true;
            return options;
        }

        /// <summary>The Cq of each well of the plate, as the analysis left it, rounded as exported.</summary>
        private IDictionary<string, double> AnalyzedCqs()
        {
            // Cq.Value throws if a well has no Cq, and ToDictionary throws on a repeated well
            // name, so every well needs a Cq and a name of its own. Rounding to 7 places matches
            // the precision the exported text is compared at.
            return Main.Study.WellRows.ToDictionary(row => row.Name, row => Math.Round(row.Cq.Value, 7));
        }

        [Fact]
        public void ExcelExportWritesASheetPerChosenTableWithTheAnalyzedCqsAndEscapedText()
        {
            // The unknown's sample is named R&D <pilot> (escaped in the study XML).
            const string sampleXml = "R&amp;D &lt;pilot&gt;";
            // Replaces well index 3, the unknown of the standard-curve study, so its sample name
            // carries an ampersand and angle brackets.
            Open(TestStudies.StdCurve().Sample(sampleXml).Well("Plate", 3, sampleXml, "Unknown", "GAPDH"));
            var cqs = AnalyzedCqs();

            new ExportViewModel.ExportViewModel(Main).Export(Options(EnumExportType.Export_Excel, _folder));

            var document = new XmlDocument();
            document.Load(Path.Combine(_folder, "Export.xml"));
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("ss", SpreadsheetNamespace);
            var sheets = document.SelectNodes("/ss:Workbook/ss:Worksheet", names).Cast<XmlElement>().ToList();
            Assert.Equal(ChosenTables, sheets.Select(sheet => sheet.GetAttribute("Name", SpreadsheetNamespace)));
            // sheets[2] is Results, given the order in ChosenTables; each row becomes the list of
            // its cells' texts.
            var rows = sheets[2].SelectNodes("ss:Table/ss:Row", names).Cast<XmlElement>()
                .Select(row => row.SelectNodes("ss:Cell/ss:Data", names).Cast<XmlElement>().Select(data => data.InnerText).ToList())
                .ToList();
            var header = rows.Single(row => row.Contains("Cq") && row.Contains("Well"));
            // Title and blank rows are dropped by requiring the header's cell count and a well
            // name known from the study, which leaves the four wells A1 to A4.
            var results = rows.Where(row => row.Count == header.Count && cqs.ContainsKey(row[header.IndexOf("Well")])).ToList();
            Assert.Equal(4, results.Count);
            foreach (var row in results)
            {
                // The precision argument rounds both values to 6 decimal places before comparing
                // them.
                Assert.Equal(cqs[row[header.IndexOf("Well")]], double.Parse(row[header.IndexOf("Cq")]), 6);
            }
            // InnerText gives the unescaped text, so this passes only if the name was written
            // escaped and the file still loaded as XML.
            Assert.Contains(results, row => row.Contains("R&D <pilot>"));
            // No Excel here: the user is told where the file is.
            Assert.Contains("cannot be opened on this computer", Assert.Single(Dialogs.Messages));
        }

        [Fact]
        public void ExcelExportOfTwoHrmRunsWithTheSameWellsWritesEveryMeltCurveWithInvariantNumbers()
        {
            // Two plates with the same four wells, so the melt sheet must keep both runs' rows
            // rather than merging wells of the same name.
            Open(TestStudies.Hrm(2));
            var options = Options(EnumExportType.Export_Excel, _folder);
            options.IncludeNormMeltData = true;

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator; the culture is restored in
            // finally so later tests on this thread are not affected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new ExportViewModel.ExportViewModel(Main).Export(options);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            var document = new XmlDocument();
            document.Load(Path.Combine(_folder, "Export.xml"));
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("ss", SpreadsheetNamespace);
            // Each run's section of the sheet has its four wells, all with the same melt points.
            var sheet = document.SelectSingleNode("/ss:Workbook/ss:Worksheet[@ss:Name='Normalized Melt Data']", names);
            // Well rows are the ones whose first cell starts with 'A'; two runs of four wells give
            // eight rows.
            var wells = sheet.SelectNodes("ss:Table/ss:Row[ss:Cell[1]/ss:Data[starts-with(., 'A')]]", names).Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "A1", "A2", "A3", "A4", "A1", "A2", "A3", "A4" }, wells.Select(row => row.FirstChild.InnerText));
            var points = wells.Select(row => row.SelectNodes("ss:Cell/ss:Data[@ss:Type='Number']", names).Count).Distinct();
            // Every well row has the same count of numeric cells, and it is more than 100: the
            // melt runs from 70 to 90 °C in 201 steps.
            Assert.True(Assert.Single(points) > 100);
            var numbers = document.SelectNodes("//ss:Data[@ss:Type='Number']", names).Cast<XmlElement>().Select(data => data.InnerText).ToList();
            // A comma decimal such as "80,1" would make this parse throw, because
            // NumberStyles.Float does not allow group separators.
            Assert.All(numbers, number => double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void CsvAndTsvExportsWriteTheChosenTablesSplitByTheirDelimiter()
        {
            Open(TestStudies.StdCurve());
            var cqs = AnalyzedCqs();

            // Both formats write to the same folder under the same base name and differ only in
            // extension and delimiter.
            foreach (var format in new[] { Tuple.Create(EnumExportType.Export_CSV, ".csv", ','), Tuple.Create(EnumExportType.Export_TSV, ".tsv", '\t') })
            {
                new ExportViewModel.ExportViewModel(Main).Export(Options(format.Item1, _folder));

                var lines = System.IO.File.ReadAllLines(Path.Combine(_folder, "Export" + format.Item2));
                // A section title is the first line or any line after a blank one; the second
                // filter drops lines that come after repeated blank lines.
                var tableNames = lines.Where((line, i) => i == 0 || lines[i - 1] == string.Empty).Where(line => line != string.Empty);
                Assert.Equal(ChosenTables, tableNames);
                // The Results section runs from the line after its title up to the next blank
                // line; its first line is the header.
                var results = lines.SkipWhile(line => line != "Results").Skip(1).TakeWhile(line => line != string.Empty)
                    .Select(line => line.Split(format.Item3)).ToList();
                var header = results[0];
                Assert.Equal("Experiment", header[0]);
                Assert.Contains("Cq", header);
                // Column 1 holds the well name, so only rows for the study's wells count.
                var wells = results.Skip(1).Where(row => cqs.ContainsKey(row[1])).ToList();
                Assert.Equal(4, wells.Count);
                foreach (var row in wells)
                {
                    Assert.Equal(header.Length, row.Length);
                    Assert.Equal(cqs[row[1]], double.Parse(row[Array.IndexOf(header, "Cq")]), 6);
                }
            }
            // Unlike the Excel export, text exports tell the user nothing.
            Assert.Empty(Dialogs.Messages);
        }

        [Fact]
        public void AMissingFolderIsToldAndAnEmptyStudyWritesNothing()
        {
            var missing = Path.Combine(_folder, "Missing");

            // No study is open yet, so this export must show no message, and the empty-folder
            // check at the end shows it wrote no file.
            new ExportViewModel.ExportViewModel(Main).Export(Options(EnumExportType.Export_Excel, _folder));
            Assert.Empty(Dialogs.Messages);

            Open(TestStudies.StdCurve());
            new ExportViewModel.ExportViewModel(Main).Export(Options(EnumExportType.Export_CSV, missing));

            Assert.Equal(
                "The export location \"" + missing + "\" does not exist.\r\n\r\nChoose an existing folder and try again.",
                Assert.Single(Dialogs.Messages));
            // The export must report the missing folder, not create it.
            Assert.False(Directory.Exists(missing));
            Assert.Empty(Directory.GetFileSystemEntries(_folder));
        }
    }
}
