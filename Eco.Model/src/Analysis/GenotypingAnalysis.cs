using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    /// <summary>
    /// Analysis for Genotyping experiment: the Cq analysis of each allele assay, whose end-point ΔR values the
    /// cluster plot and the genotype calls read from the well rows.
    /// </summary>
    [Serializable]
    public class GenotypingAnalysis : AnalysisBase
    {
        /// <summary>
        /// row analysis
        /// </summary>
        public readonly IEnumerable<RowData> Rows;

        /// <summary>
        ///   Settings
        /// </summary>
        public Assay Setting { get; set; }

        public CqAnalysis CqAnalysis;

        /// <summary>
        ///   Analyzes the genotyping data of the provided study, one analysis per allele assay.
        /// </summary>
        /// <param name="analysisSource"> study data </param>
        public static IEnumerable<GenotypingAnalysis> AnalyzeStudy(IAnalysisSource analysisSource)
        {
            var analyses = new List<GenotypingAnalysis>();

            if (!analysisSource.WellRows.Any())
                return analyses;

            foreach (var assay in analysisSource.Assays)
            {
                var wellRows = analysisSource.GetWellRowsByAssay(assay.Name);

                var analysis = new GenotypingAnalysis(ExtractRowData(wellRows), assay);

                CqAnalysis.PopulateAnalysisResults(wellRows, analysis.CqAnalysis);

                HrmGenotypingStatisticsHandler.CalculateStatistics(wellRows, Well.Plexity.Single);

                analyses.Add(analysis);
            }

            return analyses;
        }

        public GenotypingAnalysis(IEnumerable<RowData> rowData, Assay setting)
        {
            Rows = rowData;
            Setting = setting;

            CqAnalysis = new CqAnalysis(rowData, setting);
        }

        public static bool IsUsable(GenotypingAnalysis analysis)
        {
            return analysis != null && analysis.Setting.IsSelected;
        }
    }
}
