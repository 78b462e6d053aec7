using System.Windows;
using System.Windows.Media;

namespace Eco.Common
{
    /// <summary>
    /// Walks the WPF visual tree up and down for the views.
    /// </summary>
    public static class VisualUtility
    {
        /// <summary>
        /// The nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The nearest visual ancestor of type T with this name, or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child, string name) where T : FrameworkElement
        {
            T parent = FindVisualParent<T>(child);
            while (parent != null && parent.Name != name)
            {
                parent = FindVisualParent<T>(parent);
            }
            return parent;
        }

        /// <summary>
        /// The first visual descendant of type T with this name (depth first), or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var element = child as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }
                T found = FindVisualChild<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The first visual descendant of type T (depth first), or null.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// True for the placeholder WPF puts in the DataContext of a container whose item is gone ({DisconnectedItem}).
        /// </summary>
        public static bool IsSentinelObject(this object dataContext)
        {
            return dataContext != null && dataContext.GetType().FullName == "MS.Internal.NamedObject";
        }

        /// <summary>
        /// The colour of a packed ARGB value.
        /// </summary>
        public static Color GetColorFromArgb(int argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
