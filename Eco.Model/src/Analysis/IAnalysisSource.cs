/*
 * Analyses take a study through this interface. GenotypingAnalysis.AnalyzeStudy, for one, returns
 * no analyses when WellRows is empty; otherwise it builds one analysis for each entry of Assays,
 * from that assay's GetWellRowsByAssay list.
 */
namespace Eco.Model.Analysis
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Eco.Model.AnalysisSettings;

    /// <summary>
    /// What the analyses read of a study: its assays, samples, experiments, well rows and analysis settings.
    /// </summary>
    public interface IAnalysisSource
    {
        ItemSelectCollection<Assay> Assays { get; }

        ItemSelectCollection<Sample> Samples { get; }

        ObservableCollection<WellRow> WellRows { get; }

        ObservableCollection<Experiment> AllExperiments { get; }

        AnalysisSetting AnalysisSetting { get; }

        IList<WellRow> GetFilteredWellRows();

        /// <summary>
        /// This takes the assay's name rather than the Assay object, and AnalyzeStudy passes
        /// assay.Name.
        /// </summary>
        IList<WellRow> GetWellRowsByAssay(string assayName);

        IList<WellRow> GetWellRowsByAssayIgnorePcr(string assayName);

        IList<WellRow> GetWellRowsByExperimentAndAssay(Experiment experiment, string assayName);

        IList<WellRow> GetWellRowsBySample(string sampleName);

        IList<string> GetPcAssays(Experiment experiment);

        Assay GetAssayByName(string assayName);

        bool IsAssaySelectedAndIncluded(string assayName);

        bool IsSampleSelectedAndIncluded(string sampleName);
    }
}
