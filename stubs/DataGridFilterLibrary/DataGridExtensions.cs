// Plain stand-in for DataGridExtensions of the DataGridFilterLibrary, which no registry serves here.
// GetClearFilterCommand gives a command that removes the filter from the grid's items.
using System.Windows.Controls;

namespace DataGridFilterLibrary
{
    /// <summary>
    /// Filter commands for a DataGrid.
    /// </summary>
    public static class DataGridExtensions
    {
        public static DataGridFilterCommand GetClearFilterCommand(DataGrid target)
        {
            return new DataGridFilterCommand(parameter =>
                                             {
                                                 if (target.Items.CanFilter)
                                                 {
                                                     target.Items.Filter = null;
                                                 }
                                             });
        }
    }
}
