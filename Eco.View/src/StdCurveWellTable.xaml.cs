/*
 * Code-behind for a standard-curve well grid. The constructor hands the grid to the base class as
 * WellTable. RemoveEmptyColumns hides any of Tm1–Tm3 that has no real value in any row. Before an
 * exclude update, the out-of-range flag is cleared on the selected rows. Only StdCurveExperiment
 * counts as a compatible study type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGridFilterLibrary;
using Eco.Model;

namespace Eco.View
{
    /// <summary>
    ///     Interaction logic for StdCurveWellTable.xaml
    /// </summary>
    public partial class StdCurveWellTable : WellTableBase
    {
        private bool _emptyColumnsRemoved;

        public StdCurveWellTable()
        {
            InitializeComponent();

            // disable filtering on Status column
            DataGridColumnExtensions.SetDoNotGenerateFilterControl(statusColumn, true);

            // Both RemoveEmptyColumns and UpdateWellTable read WellTable, so it must be set here
            // first.
            WellTable = WellTableGrid;
        }

        public void RemoveEmptyColumns()
        {
            // We do not want to remove empty columns more than once
            if (_emptyColumnsRemoved || WellTable.Items.Count == 0)
                return;
            // An empty table returns before this line, so a later call can still run the check
            // once rows arrive.
            _emptyColumnsRemoved = true;

            // A column stays visible if any row has a non-null, non-NaN value. For example, all
            // rows null or NaN collapses it, while one row at 72.5 keeps it.
            Tm1Column.Visibility = WellTable.Items.Cast<WellRow>().Any(item => item.Tm1 != null && !double.IsNaN(item.Tm1.Value)) ? Visibility.Visible : Visibility.Collapsed;
            Tm2Column.Visibility = WellTable.Items.Cast<WellRow>().Any(item => item.Tm2 != null && !double.IsNaN(item.Tm2.Value)) ? Visibility.Visible : Visibility.Collapsed;
            Tm3Column.Visibility = WellTable.Items.Cast<WellRow>().Any(item => item.Tm3 != null && !double.IsNaN(item.Tm3.Value)) ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void UpdateWellTable(bool exclude)
        {
            // The flags are cleared before the base update runs.
            ClearOutUnknownSampleOutOfRangeFlags(exclude);
            base.UpdateWellTable(exclude);
        }

        private void ClearOutUnknownSampleOutOfRangeFlags(bool exclude)
        {
            if (exclude)
            {
                foreach (StdCurveWellRow row in WellTable.SelectedItems)
                {
                    if (row.IsUnknownSampleOutOfRange)
                    {
                        row.IsUnknownSampleOutOfRange = false;
                    }
                }
            }
        }

        public override bool IsCompatibleStudyType(Type studyType)
        {
            // This is an exact type match, so a subclass of StdCurveExperiment is not accepted.
            return studyType == typeof(StdCurveExperiment);
        }

    }
}
