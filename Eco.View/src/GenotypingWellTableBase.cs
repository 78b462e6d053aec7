/*
 * Provides the shared base for genotyping well tables. It accepts only genotyping experiments as a
 * study type and builds a right-click context menu for the clicked grid row. It also keeps a
 * once-only flag for empty-column removal. The derived control must set WellTable before
 * RemoveEmptyColumns runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eco.Common;
using Eco.Model;

namespace Eco.View
{
    public class GenotypingWellTableBase : WellTableBase
    {
        private bool _emptyColumnsRemoved;

        public void RemoveEmptyColumns()
        {
            // If this is called before any rows exist, the flag stays unset, so a later call with
            // rows can still run.
            if (_emptyColumnsRemoved || WellTable.Items.Count == 0)
                return;

            _emptyColumnsRemoved = true;
        }

        public override bool IsCompatibleStudyType(Type studyType)
        {
            return studyType == typeof(GenotypingExperiment);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to find the grid and the row. A click
        /// outside a row, such as on a header, opens no menu.
        /// </summary>
        protected void GtWellTableMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
                return;
            var dataGrid = VisualUtility.FindVisualParent<DataGrid>(e.OriginalSource as DependencyObject);
            var dataGridRow = VisualUtility.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);

            if (dataGrid == null || dataGridRow == null)
                return;

            // If the row item is not a GenotypingWellRow, this is null and is passed on as is.
            var gtWellRow = dataGridRow.Item as GenotypingWellRow;

            var contextMenu = CreateContextMenu(dataGrid, gtWellRow);

            if (contextMenu != null)
            {
                // The visibility handler is attached before IsOpen is set, so the opening itself
                // already raises it.
                contextMenu.IsVisibleChanged += ContextMenu_IsVisibleChanged;
                contextMenu.PlacementTarget = dataGrid;
                contextMenu.IsOpen = true;
            }
        }
    }
}
