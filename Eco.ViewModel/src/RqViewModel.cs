/*
 * Holds a study's Rq well rows and exposes only those whose assay and experiment are both selected
 * in the study.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Model;

namespace Eco.ViewModel
{
    public class RqViewModel : ExperimentViewModelBase<RqWellRow>
    {
        public RqViewModel(Study study, IEnumerable<WellRow> wellRows)
        {
            _study = study;
            // Keeps the full set so each filter pass starts from every row, and Cast throws if any
            // row is not an RqWellRow.
            _unfilteredwellRows = new ObservableCollection<RqWellRow>(wellRows.Cast<RqWellRow>().Select(item => item));

            //Call Apply Filter method
            ApplyFilter();
        }

        public override sealed void ApplyFilter()
        {
            // Rebuilds WellRows from the full set each call, so repeated calls never narrow an
            // already filtered list.
            WellRows = new ObservableCollection<RqWellRow>(_unfilteredwellRows.Where(rowData => _study.Assays.Any(assay => ((assay.IsSelected) && (assay.Name == rowData.WellSlot.Assay.Name)) && (_study.AllExperiments.Any(experiment => (experiment.IsSelected) && (experiment.Name == rowData.ExperimentName))))));
        }
    }
}
