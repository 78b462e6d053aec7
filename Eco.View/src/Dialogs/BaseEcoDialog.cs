using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// Base of the program's modal dialogs.
    /// </summary>
    public class BaseEcoDialog : Window
    {
        /// <summary>
        /// Pushes the bound values of these properties to their sources, for the root and everything below it
        /// (for bindings that update explicitly).
        /// </summary>
        public static void UpdateBindingSources(DependencyObject root, params DependencyProperty[] properties)
        {
            foreach (DependencyProperty property in properties)
            {
                BindingExpression expression = BindingOperations.GetBindingExpression(root, property);
                if (expression != null)
                {
                    expression.UpdateSource();
                }
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                UpdateBindingSources(VisualTreeHelper.GetChild(root, i), properties);
            }
        }

        /// <summary>
        /// Closes the dialog as cancelled.
        /// </summary>
        protected virtual void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
