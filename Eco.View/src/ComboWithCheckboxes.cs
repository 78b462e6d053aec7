using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Eco.Model;

namespace Eco.View
{
    /// <summary>
    /// A combo of ISelect items (assays, markers, samples), each with a check box bound to IsSelected; its text
    /// names the checked items. In radio mode checking one item unchecks the others.
    /// </summary>
    public class ComboWithCheckboxes : ComboBox
    {
        public ComboWithCheckboxes()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;

            var checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            checkBox.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnItemChecked));
            checkBox.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnItemUnchecked));
            ItemTemplate = new DataTemplate { VisualTree = checkBox };
        }

        /// <summary>
        /// Only one item can be checked.
        /// </summary>
        public bool RadioMode { get; set; }

        /// <summary>
        /// Shows the names of the checked items.
        /// </summary>
        public void SetText()
        {
            var items = ItemsSource;
            Text = items == null ? string.Empty : string.Join(", ", items.OfType<ISelect>().Where(item => item.IsSelected).Select(item => item.Name));
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            var checkedItem = ((FrameworkElement)sender).DataContext as ISelect;
            if (RadioMode && ItemsSource != null)
            {
                foreach (ISelect item in ItemsSource.OfType<ISelect>().Where(item => item != checkedItem && item.IsSelected))
                {
                    item.IsSelected = false;
                }
            }
            SetText();
        }

        private void OnItemUnchecked(object sender, RoutedEventArgs e)
        {
            SetText();
        }
    }
}
