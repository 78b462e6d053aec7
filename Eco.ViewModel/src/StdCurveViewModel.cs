/*
 * Keeps standard-curve well rows and exposes only those whose assay and experiment are both
 * selected in the study; the constructor stores every row, then builds the filtered view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Model;

namespace Eco.ViewModel
{
	public class StdCurveViewModel : ExperimentViewModelBase<StdCurveWellRow>
	{
		public StdCurveViewModel(Study study, IEnumerable<WellRow> wellRows)
		{
			_study = study;
			// Cast throws if any row is not a StdCurveWellRow.
			_unfilteredwellRows = new ObservableCollection<StdCurveWellRow>(
				wellRows.Cast<StdCurveWellRow>().Select(item => item));
			ApplyFilter();
		}

		public override sealed void ApplyFilter()
		{
			// Each call replaces WellRows with a new collection.
			WellRows = new ObservableCollection<StdCurveWellRow>(_unfilteredwellRows.Where(
				rowData => _study.Assays.Any(
					assay => assay.IsSelected &&
									   assay.Name == rowData.WellSlot.Assay.Name
									   && _study.AllExperiments.Any(
										   experiment => experiment.IsSelected && experiment.Name == rowData.ExperimentName))));
		}
	}
}
