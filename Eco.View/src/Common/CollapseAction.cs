/*
 * Collapses one side of a split layout when a button is pressed. The action walks up the visual
 * tree from the button to the nearest GridSplitter ancestor, then from that splitter to the
 * nearest Grid ancestor, and resizes that grid's outer column or row. Direction picks the edge
 * that shrinks to zero while the opposite edge takes all remaining space. Nothing changes if
 * either ancestor is not found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Linq;

namespace Eco.View.Common
{
    public class CollapseAction : TriggerAction<Button>
    {
        /// <summary>
        /// Edge to collapse: Left and Right act on columns, Top and Bottom on rows.
        /// </summary>
        public Dock Direction { get; set; }

        protected override void Invoke(object parameter)
        {
            var splitter = FindVisual<GridSplitter>(AssociatedObject);
            if (splitter != null)
            {
                var parentGrid = FindVisual<Grid>(splitter);
                if (parentGrid != null)
                {
                    ApplyDock(parentGrid);
                }
            }
        }

        void ApplyDock(Grid grid)
        {
            var firstCol = grid.ColumnDefinitions.FirstOrDefault();
            var lastCol = grid.ColumnDefinitions.LastOrDefault();
            var firstRow = grid.RowDefinitions.FirstOrDefault();
            var lastRow = grid.RowDefinitions.LastOrDefault();

            // With three columns, Dock.Left sets column 0 to width 0 and column 2 to 1*, and the
            // middle column keeps its size.
            switch (Direction)
            {
                case Dock.Left:
                    firstCol.Width = new GridLength(0);
                    lastCol.Width = new GridLength(1, GridUnitType.Star);
                    break;
                case Dock.Right:
                    lastCol.Width = new GridLength(0);
                    firstCol.Width = new GridLength(1, GridUnitType.Star);
                    break;
                case Dock.Top:
                    firstRow.Height = new GridLength(0);
                    lastRow.Height = new GridLength(1, GridUnitType.Star);
                    break;
                case Dock.Bottom:
                    lastRow.Height = new GridLength(0);
                    firstRow.Height = new GridLength(1, GridUnitType.Star);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Searches ancestors only, starting at the parent of relElt, so relElt itself never
        /// matches; returns null when the tree root is passed without finding a T.
        /// </summary>
        T FindVisual<T>(FrameworkElement relElt) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(relElt);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}
