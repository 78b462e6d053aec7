/*
 * Wraps the well rows of an HRM study. The constructor keeps all given rows as the unfiltered set,
 * and ApplyFilter then builds WellRows from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Model;

namespace Eco.ViewModel
{
    public class HrmViewModel : ExperimentViewModelBase<HrmWellRow>
    {
        public HrmViewModel(Study study, IEnumerable<WellRow> wellRows)
        {
            _study = study;
            _unfilteredwellRows =
                new ObservableCollection<HrmWellRow>(wellRows.Cast<HrmWellRow>().Select(item => item));
            ApplyFilter();
        }

        public sealed override void ApplyFilter()
        {
            // A row stays only if its assay name and its experiment name each match a selected
            // assay and a selected experiment in the study; with nothing selected, WellRows ends
            // up empty.
            WellRows = new ObservableCollection<HrmWellRow>(
                _unfilteredwellRows.Where(
                rowData => 
                    _study.Assays.Any(assay => assay.IsSelected && assay.Name == rowData.WellSlot.Assay.Name)
                    &&
                    _study.AllExperiments.Any(experiment => experiment.IsSelected && experiment.Name == rowData.ExperimentName)));
        }
    }
}
