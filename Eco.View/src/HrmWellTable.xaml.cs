/*
 * A DataGrid well table for HRM experiments that accepts only the HrmExperiment study type. The
 * constructor hands the grid to the base class as WellTable. RemoveEmptyColumns hides the Tm
 * columns that have no numeric value in any row, at most once per table. A right-click inside a
 * row opens a context menu built for that row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Eco.Model;
using Eco.Common;
using DataGridFilterLibrary;
using Eco.ViewModel;
using Eco.View.Dialogs;

namespace Eco.View
{
    /// <summary>
    ///   Derived WellTable class for standard use
    /// </summary>
    public partial class HrmWellTable : WellTableBase
    {
        /// <summary>
        /// Set only once the table has items, so a call made on an empty table can be repeated
        /// later.
        /// </summary>
        private bool _emptyColumnsRemoved;

        /// <summary>
        /// Constructor. 
        /// </summary>
        public HrmWellTable()
        {
            InitializeComponent();
            // The status column gets no filter control from the filter library.
            statusColumn.SetDoNotGenerateFilterControl(true);
            // The base class works through WellTable, so it must point at this grid.
            WellTable = WellTableGrid;
        }

        public void RemoveEmptyColumns()
        {
            if (_emptyColumnsRemoved || WellTable.Items.Count == 0)
            {
                return;
            }
            _emptyColumnsRemoved = true;

            // A column stays visible when at least one row has a value for it that is neither null
            // nor NaN.
            Tm1Column.Visibility =
                (WellTable.Items.Cast<WellRow>().Any(item => item.Tm1 != null && !Double.IsNaN((double)item.Tm1))) ?
                Visibility.Visible :
                Visibility.Collapsed;

            Tm2Column.Visibility =
                (WellTable.Items.Cast<WellRow>().Any(item => item.Tm2 != null && !Double.IsNaN((double)item.Tm2))) ?
                Visibility.Visible :
                Visibility.Collapsed;

            Tm3Column.Visibility =
                (WellTable.Items.Cast<WellRow>().Any(item => item.Tm3 != null && !Double.IsNaN((double)item.Tm3))) ?
                Visibility.Visible :
                Visibility.Collapsed;
        }

        public override bool IsCompatibleStudyType(Type studyType)
        {
            return studyType == typeof(HrmExperiment);
        }

        protected void HrmWellTableMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
            {
                return;
            }

            var sourceElement = e.OriginalSource as DependencyObject;

            // Clicks outside any grid row, such as on a header, find no DataGridRow and are
            // ignored.
            var dataGrid = VisualUtility.FindVisualParent<DataGrid>(sourceElement);
            var dataGridRow = VisualUtility.FindVisualParent<DataGridRow>(sourceElement);

            if (dataGrid == null || dataGridRow == null)
            {
                return;
            }

            // This is null when the row item is not an HrmWellRow, and it is passed to
            // CreateContextMenu as is.
            var dataRow = dataGridRow.Item as HrmWellRow;

            var contextMenu = CreateContextMenu(dataGrid, dataRow);
            if (contextMenu != null)
            {
                
                contextMenu.IsVisibleChanged += ContextMenu_IsVisibleChanged;

                // The menu is placed relative to the grid, then opened.
                contextMenu.PlacementTarget = dataGrid;
                contextMenu.IsOpen = true;
            }
        }
    }
}
