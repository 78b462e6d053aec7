using Eco.ViewModel;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// The chosen tables as tab-separated values (".tsv").
    /// </summary>
    public class ExportTsv : ExportDelimitedText
    {
        public ExportTsv(StudyViewModel studyViewModel, ExportOptions exportOptions)
            : base(studyViewModel, exportOptions, '\t', ".tsv")
        {
        }
    }
}
