// Plain stand-in for DataGridColumnExtensions of the DataGridFilterLibrary, which no registry serves here.
// It only records, per column, that no filter control is wanted. SetDoNotGenerateFilterControl is declared
// as an extension method because the program calls it both ways (static call and column.Set...(true)).
using System.Windows;

namespace DataGridFilterLibrary
{
    /// <summary>
    /// Filter settings attached to DataGrid columns.
    /// </summary>
    public static class DataGridColumnExtensions
    {
        /// <summary>
        /// True when the column gets no filter control.
        /// </summary>
        public static readonly DependencyProperty DoNotGenerateFilterControlProperty =
            DependencyProperty.RegisterAttached("DoNotGenerateFilterControl", typeof(bool), typeof(DataGridColumnExtensions),
                                                new PropertyMetadata(false));

        public static void SetDoNotGenerateFilterControl(this DependencyObject target, bool value)
        {
            target.SetValue(DoNotGenerateFilterControlProperty, value);
        }
    }
}
