using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Eco.ViewModel;
using Eco.Model;
using Eco.Common;


namespace Eco.View.PlateLayoutDialogs
{
    /// <summary>
    /// Combo box whose visible text shows the chosen role's name, or "Mixed" when the role is null.
    /// </summary>
    public class MixedComboBox : PlateLayoutComboBox
    {
        public static readonly DependencyProperty MixedRoleProperty = DependencyProperty.Register("MixedRole",
            typeof(AssayRole), typeof(MixedComboBox),
            new UIPropertyMetadata(AssayRole.UnknownRole, OnMixedRoleChanged));

        public AssayRole MixedRole
        {
            get { return (AssayRole)GetValue(MixedRoleProperty); }
            set { SetValue(MixedRoleProperty, value); }
        }

        private static void OnMixedRoleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var c = o as MixedComboBox;

            if (c == null)
            {
                return;
            }

            // A role of a type other than AssayRole also reads as null here and shows "Mixed".
            var newRole = e.NewValue as AssayRole;
            // Before the template is applied there is no text block to update, so a role set that
            // early is not shown until it changes again.
            if (c.Template != null && c.VisibleTextBlock != null)
            {
                c.VisibleTextBlock.Text = newRole == null ? "Mixed" : newRole.Name;
            }
        }

        protected TextBlock VisibleTextBlock
        {
            get
            {
                //Visual child is hard wired to the first one in the control template. Kind of fragile but 
                //I don't want to set an x:name on the component in the control template and have it in two places.
                return VisualUtility.GetVisualChild<TextBlock>(this);
            }
        }
    }
}
