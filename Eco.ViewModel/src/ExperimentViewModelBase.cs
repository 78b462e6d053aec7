/*
 * Keeps two collections of well rows of one row type for a study: the full set and the subset
 * exposed through WellRows, which a subclass rebuilds in ApplyFilter. IsFiltered compares the two
 * sizes to tell whether the filter hides any rows.
 */
using System.Collections.ObjectModel;
using Eco.Model;
using GalaSoft.MvvmLight;

namespace Eco.ViewModel
{
    public abstract class ExperimentViewModelBase<T> : ViewModelBase, IWellTable
    {
        protected Study _study;
        protected ObservableCollection<T> _filteredwellRows;
        protected ObservableCollection<T> _unfilteredwellRows;

        public ObservableCollection<T> WellRows
        {
            get { return _filteredwellRows; }
            set
            {
                _filteredwellRows = value;
                RaisePropertyChanged(() => WellRows);
            }
        }

        public bool IsFiltered
        {
            get
            {
                if (_filteredwellRows == null || _unfilteredwellRows == null) return false;
                return _filteredwellRows.Count != _unfilteredwellRows.Count;
            }
        }

        public void Clear()
        {
            // Empties only the shown collection; the unfiltered rows are kept.
            WellRows.Clear();
        }

        public abstract void ApplyFilter();
    }
}
