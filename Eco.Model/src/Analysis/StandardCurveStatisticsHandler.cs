/*
 * Computes a per-group Cq mean and standard deviation for standard-curve well rows and writes the
 * result back onto every row of its group. Rows are split into technical replicates, with
 * single-plex and multiplex wells handled separately, and each assay bucket of a replicate is
 * summarised on its own. StdCurveWellRow instances also receive the mean and deviation of their
 * slot quantities. GroupRows offers a second grouping, by assay, sample and a role-specific
 * suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    public class StandardCurveStatisticsHandler : StatisticsHandlerBase
    {
        public static void CalculateStatistics(IList<WellRow> rows)
        {
            // Single-plex and multiplex wells never share a replicate, so each plexity is
            // extracted and processed in its own pass.
            var singlePlex = TechnicalReplicate.ExtractReplicates(rows, Well.Plexity.Single);
            CalculateCqMeanAndStdOverReplicates(singlePlex);
            var multiPlex = TechnicalReplicate.ExtractReplicates(rows, Well.Plexity.Multi);
            CalculateCqMeanAndStdOverReplicates(multiPlex);
        }


        private static void CalculateCqMeanAndStdOverReplicates(IEnumerable<TechnicalReplicate> replicates)
        {
            foreach (var replicate in replicates)
            {
                var wellRowsMap = replicate.GroupedWellRows;
                // Each key is one assay bucket inside the replicate, so a multiplex replicate gets
                // separate statistics for each of its assays.
                foreach (var key in wellRowsMap.Keys)
                {
                    // Rows without a Cq are left out of the statistics but still receive the group
                    // result below, so an undetermined well shows the values of its siblings.
                    var cqValues = wellRowsMap[key].Where(d => d.Cq.HasValue).Select(d => d.Cq.Value).ToList();
                    var qtyValues =
                        wellRowsMap[key].Where(d => d.WellSlot.Quantity.HasValue).Select(d => d.WellSlot.Quantity.Value).
                            ToList();

                    var meanAndStd = CalculateMeanAndStd(cqValues);
                    var meanAndStdQty = CalculateMeanAndStd(qtyValues);

                    foreach (WellRow wellRow in wellRowsMap[key])
                    {
                        wellRow.CqMean = meanAndStd.Item1;
                        wellRow.CqStdDev = meanAndStd.Item2;
                        // Quantity statistics are stored only on StdCurveWellRow rows.
                        if (wellRow is StdCurveWellRow)
                        {
                            (wellRow as StdCurveWellRow).QuantityMean = meanAndStdQty.Item1;
                            (wellRow as StdCurveWellRow).QuantityStdDev = meanAndStdQty.Item2;
                        }
                    }
                }
            }
        }

        private static void CalculateCqMeanAndVariation(
            Dictionary<string, IList<WellRow>> map)
        {
            foreach (string key in map.Keys)
            {
                var cqValues = map[key].Where(d => d.Cq.HasValue).Select(d => d.Cq.Value).ToList();
                var qtyValues =
                    map[key].Where(d => d.WellSlot.Quantity.HasValue).Select(d => d.WellSlot.Quantity.Value).ToList();

                var meanAndStd = CalculateMeanAndStd(cqValues);
                var meanAndStdQty = CalculateMeanAndStd(qtyValues);

                foreach (WellRow wellRow in map[key])
                {
                    wellRow.CqMean = meanAndStd.Item1;
                    wellRow.CqStdDev = meanAndStd.Item2;
                    if (wellRow is StdCurveWellRow)
                    {
                        (wellRow as StdCurveWellRow).QuantityMean = meanAndStdQty.Item1;
                        (wellRow as StdCurveWellRow).QuantityStdDev = meanAndStdQty.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Rows whose key is null are dropped, and those are the rows whose role is not standard,
        /// unknown or NTC. Every other row is appended to its key's list in input order.
        /// </summary>
        public static Dictionary<string, IList<WellRow>> GroupRows(IList<WellRow> rows)
        {
            var wellRowMap = new Dictionary<string, IList<WellRow>>();

            foreach (WellRow wellRow in rows)
            {
                var key = GenerateKey(wellRow);
                if (key != null)
                {
                    if (!wellRowMap.ContainsKey(key))
                    {
                        var wrs = new List<WellRow>();
                        wellRowMap.Add(key, wrs);
                    }

                    wellRowMap[key].Add(wellRow);
                }
            }

            return wellRowMap;
        }

        /// <summary>
        /// Keys are plain concatenations with no separator. Assay "A", sample "S1" and standard
        /// quantity 2500 give "AS12500", and an unknown well in the same sample gives
        /// "AS1UnknownQ". Standards at different quantities therefore land in separate groups.
        /// </summary>
        private static string GenerateKey(WellRow row)
        {
            if (row.WellSlot.AssayRole.IsStandard)
                return row.WellSlot.Assay.Name + row.SampleName + row.WellSlot.Quantity;
            if (row.WellSlot.AssayRole.IsUnknown)
                return row.WellSlot.Assay.Name + row.SampleName + "UnknownQ";
            if (row.WellSlot.AssayRole.IsNTC)
                return row.WellSlot.Assay.Name + row.SampleName + "NTC";
            return null;
        }
    }
}
