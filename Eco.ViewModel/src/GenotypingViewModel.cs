/*
 * Holds a study's genotyping well rows and exposes the subset that passes the current filter. The
 * constructor keeps the full list and filters it at once. Each filter run rebuilds WellRows from
 * that list, using the study's selected assays and experiments and, optionally, one allele's base.
 * Every run copies the result into the study's analysis setting and broadcasts a
 * ThresholdBarUpdated message, so listeners see the new subset.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using Eco.Model;
using Eco.Model.Messages;
using log4net;

namespace Eco.ViewModel
{
    public class RowsChangedEventArgs : EventArgs
    {
        public IEnumerable<int> Rows { get; set; }
    }

    /// <remarks>
    /// The ViewModel listing the genotyping well rows, filtered by the
    /// selected assays, experiments and allele
    /// </remarks>
    public class GenotypingViewModel : ExperimentViewModelBase<GenotypingWellRow>
    {
        /// <summary>
        /// Defaults to Both, the first enum member, so rows are not filtered by allele until this
        /// is set.
        /// </summary>
        private AlleleFilterOption _alleleDisplayFilter;

        public GenotypingViewModel(Study study, IEnumerable<WellRow> wellRows)
        {
            _study = study;
            // The query casts every row to GenotypingWellRow, so any other WellRow type throws
            // when the collection is built.
            _unfilteredwellRows = new ObservableCollection<GenotypingWellRow>((from GenotypingWellRow item in wellRows select item));

            ApplyFilter();
        }

        public override void ApplyFilter()
        {
            ApplyFilter(_alleleDisplayFilter);
        }

        public void ApplyFilter(AlleleFilterOption option)
        {
            switch (option)
            {
                case AlleleFilterOption.Both:
                    // A row stays when some selected assay shares its assay name and some selected
                    // experiment shares its experiment name.
                    WellRows = new ObservableCollection<GenotypingWellRow>(_unfilteredwellRows.Where(rowData => 
                        _study.Assays.Any(assay => assay.IsSelected && 
                                            assay.Name == rowData.WellSlot.Assay.Name &&
                                            _study.AllExperiments.Any(experiment => experiment.IsSelected && experiment.Name == rowData.ExperimentName))));
                    break;
                case AlleleFilterOption.Allele1:
                    // Same test as Both, but the matching assay must also target allele 1: an
                    // assay with Base A whose marker has Allele1.Base A keeps the row.
                    WellRows = new ObservableCollection<GenotypingWellRow>(_unfilteredwellRows.Where(rowData =>
                        _study.Assays.Any(assay => assay.IsSelected &&
                                            assay.Name == rowData.WellSlot.Assay.Name &&
                                            _study.AllExperiments.Any(experiment => experiment.IsSelected && experiment.Name == rowData.ExperimentName) &&
                                            assay.Base == assay.Marker.Allele1.Base)));
                    break;
                case AlleleFilterOption.Allele2:
                    // Mirrors Allele1, testing the marker's second allele base instead.
                    WellRows = new ObservableCollection<GenotypingWellRow>(_unfilteredwellRows.Where(rowData =>
                        _study.Assays.Any(assay => assay.IsSelected &&
                                            assay.Name == rowData.WellSlot.Assay.Name &&
                                            _study.AllExperiments.Any(experiment => experiment.IsSelected && experiment.Name == rowData.ExperimentName) &&
                                            assay.Base == assay.Marker.Allele2.Base)));
                    break;
            }

            // The filtered rows go to the analysis setting before the message is sent, so
            // receivers read the new subset.
            _study.AnalysisSetting.FilteredWellRows = new ObservableCollection<WellRow>(WellRows.Cast<WellRow>());
            Messenger.Default.Send(new ThresholdBarUpdated(_study.AnalysisSetting));
        }

        /// <summary>
        /// Reapplies the current allele display filter
        /// </summary>
        public void ForceAlleleDisplayFilterUpdate() {
            ApplyFilter(_alleleDisplayFilter);
        }

        public AlleleFilterOption AlleleDisplayFilter {
                        get { 
                // Non-genotyping studies always report Both, whatever value is stored.
                if (!_study.IsGenotyping) { return AlleleFilterOption.Both; }
                return _alleleDisplayFilter;
            }

                        set
                {
                    // Setting the same value does nothing: no notification, no refilter and no
                    // message.
                    if (_alleleDisplayFilter != value)
                    {
                        _alleleDisplayFilter = value;
                        RaisePropertyChanged(() => AlleleDisplayFilter);
                        ApplyFilter(_alleleDisplayFilter);
                        Messenger.Default.Send(new SelectAllExperiments());
                    }
                }
        }
    }
}
