using Eco.ViewModel;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// The chosen tables as comma-separated values (".csv").
    /// </summary>
    public class ExportCsv : ExportDelimitedText
    {
        public ExportCsv(StudyViewModel studyViewModel, ExportOptions exportOptions)
            : base(studyViewModel, exportOptions, ',', ".csv")
        {
        }
    }
}
