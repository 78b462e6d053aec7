/*
 * Serializable, change-notifying base for analyses; ExtractRowData eagerly lists each well row's
 * component PCR data in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Analysis
{
    [Serializable]
    public class AnalysisBase : NotificationObject
    {
        public static IEnumerable<RowData> ExtractRowData(IEnumerable<WellRow> rows)
        {
            return rows.Select(r => r.ComponentPcrData).ToList();
        }
    }
}
