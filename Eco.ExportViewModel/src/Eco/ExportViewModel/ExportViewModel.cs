/*
 * Turns an export request into the matching exporter and runs it, reporting failures through the
 * main view model's dialog service. Export switches on the requested format, builds one exporter
 * from the study view model, the main view model or the study, and then calls its Export. The
 * study and the dialog service are read from the main view model on each access, so that property
 * must be set before Export runs.
 */
using System;
using System.IO;

using Eco.Model;
using Eco.ViewModel;
using Eco.Common;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

using EcoGraphLibrary;

using Lorroza.Enumerations;

namespace Eco.ExportViewModel
{
    public class ExportViewModel
    {
        /// <summary>
        /// This is read through the main view model on every access rather than stored, so it
        /// always reflects that model's current Study.
        /// </summary>
        public Study _study
        {
            get { return _mainViewModel.Study; }
        }

        public IDialogService _dlgService
        {
            get { return _mainViewModel.DialogService; }
        }

        public MainViewModel _mainViewModel { get; set; }

        /// <summary>
        /// This constructor leaves the main view model null, so it must be assigned through the
        /// property before Export or either wrapper property is used.
        /// </summary>
        protected ExportViewModel()
        { }
        public ExportViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        public void Export(ExportOptions exportOptions)
        {
            try
            {
                ExportBase exporter = null;

                switch (exportOptions.ExportType)
                {
                    case EnumExportType.Export_Excel:

                        exporter = new ExportExcel(
                            _mainViewModel.StudyViewModel, exportOptions);

                        break;

                    case EnumExportType.Export_PowerPoint:
                        exporter =
                            new ExportPowerPoint(_mainViewModel, exportOptions);

                        break;

                    case EnumExportType.Export_PDF:
                        exporter = new ExportPDF(_study, exportOptions);
                        break;

                    case EnumExportType.Export_CSV:
                        exporter = new ExportCsv(
                            _mainViewModel.StudyViewModel, exportOptions);
                        break;

                    case EnumExportType.Export_TSV:
                        exporter = new ExportTsv(
                            _mainViewModel.StudyViewModel, exportOptions);
                        break;

                    case EnumExportType.Export_Image:
                        exporter = new ExportImage(_mainViewModel, exportOptions);
                        break;

                    // CSV, TSV, PDF, Excel, PowerPoint and Image each get an exporter. XML,
                    // Printer, Crystal and any other value leave it null, so the export call below
                    // is skipped and nothing is shown to the user.
                    default:
                        break;
                }

                if (exporter != null)
                {
                    exporter.Export(_dlgService, true);
                }
            }
            catch (IOException) 
            {
                // This handler must come before the general handler, since IOException derives
                // from Exception. File-lock and other I/O failures get this advice instead of the
                // raw exception text.
                _dlgService.ShowMessage("Could not export data.\r\n" +
                    "\r\n" +
                    "Verify that target file is not in use (by closing application using\r\n" +
                    "export data file) and try again.", 
                    "Export Error",
                    DialogButton.OK, DialogImage.Error);
            }
            catch (Exception e)
            {
                // Any other failure, from building the exporter or from exporting, shows its own
                // message. The exception ends here and is not rethrown.
                _dlgService.ShowMessage(e.Message,
                            "Export Error",
                    DialogButton.OK, DialogImage.Error);
            }
        }
    }
}
