/*
 * Computes, for each technical replicate and assay, the mean and standard deviation of the group's
 * Cq values and writes both onto every well row of that group. Rows are first grouped into
 * replicates according to the given plexity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    public class HrmGenotypingStatisticsHandler : StatisticsHandlerBase
    {
        public static void CalculateStatistics(IList<WellRow> rows, Well.Plexity plexity)
        {
            var replicates = TechnicalReplicate.ExtractReplicates(rows, plexity);

            CalculateCqMeanAndStdOverReplicates(replicates);
        }

        private static void CalculateCqMeanAndStdOverReplicates(IEnumerable<TechnicalReplicate> replicates)
        {
            foreach (var replicate in replicates)
            {
                var groupedWellRows = replicate.GroupedWellRows;
                foreach (string assay in groupedWellRows.Keys)
                {
                    // Rows with no Cq are left out of the statistics but still receive the results
                    // below.
                    List<double> cqs = groupedWellRows[assay].Where(d => d.Cq.HasValue).Select(d => d.Cq.Value).ToList();
                    Tuple<double?, double?> meanAndStd = CalculateMeanAndStd(cqs);
                    foreach (var wellRow in groupedWellRows[assay])
                    {
                        wellRow.CqMean = meanAndStd.Item1;
                        wellRow.CqStdDev = meanAndStd.Item2;
                    }
                }
            }
        }
    }
}
