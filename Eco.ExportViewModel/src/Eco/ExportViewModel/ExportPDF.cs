/*
 * Configures a PDF exporter from the study and the chosen options, with two decimal places and the
 * .pdf extension, and loads the study's well data on construction.
 */
using Eco.Common;
using Eco.Model;

namespace Eco.ExportViewModel
{
    public class ExportPDF : ExportBase
    {

        public ExportPDF(Study study, ExportOptions exportOptions)
        {
            _study = study;
            _options = exportOptions;
            _decimalPlaces = 2;
            _fileExtension = ".pdf";
            _study.LoadWellDataFromExperiments();
        }

        public override string Export(IDialogService dialogService, bool launchViewerProcess = true)
        {
            return string.Empty;
        }
    }
}
