/*
 * Handles the assay setup panel: adding assays and markers to wells and removing them, choosing
 * their roles, renaming them inline, and opening the assay setup dialog. It reaches the study and
 * plate through the MainViewModel it takes from its DataContext in Init. So Init must run after
 * DataContext is set and before any handler that uses it. A rename is committed when a name box
 * loses focus, when Enter is pressed, or when a LostFocus message arrives. In every case
 * AssayTextBoxLostFocus checks the text against the study, then renames the assay in the study and
 * pushes the binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.View.PlateLayoutDialogs
{
    /// <summary>
    /// Interaction logic for AssaySetupCtrl.xaml
    /// </summary>
    public partial class AssaySetupCtrl
    {
        /// <summary>
        /// This is null until Init runs, and the click and combo handlers dereference it without a
        /// check.
        /// </summary>
        private MainViewModel _mainViewModel;
        /// <summary>
        /// This is static, so it holds the last name box that got focus in any instance of this
        /// control, not just this one.
        /// </summary>
        private static TextBox _currentTextBox;

        public AssaySetupCtrl()
        {
            InitializeComponent();

            // A broadcast LostFocus message commits whatever edit is pending in the remembered
            // box, even when WPF raised no focus event.
            Messenger.Default.Register<LostFocus>(this, OnLostFocus);
        }

        private void OnLostFocus(LostFocus obj)
        {
            // Passing null makes AssayTextBoxLostFocus fall back to the remembered text box.
            AssayTextBoxLostFocus(_mainViewModel, null);
        }

        public void Init()
        {
            _mainViewModel = DataContext as MainViewModel;
        }

        private void OnSetupAssaysClick(object sender, RoutedEventArgs e)
        {
            // An empty study stops here with a message, before any dialog is built.
            if (_mainViewModel.Study.IsEmpty)
            {
                _mainViewModel.DialogService.ShowMessage("Please load at least one experiment into the study in order to Set Up Assays.", "Set Up Assays", DialogButton.OK, DialogImage.Information);
                return;
            }

            // The root viewmodel is processed here. Because the Xaml element is dependent on the Study Type.
            if (_mainViewModel.Study.IsGenotyping)
            {
                var dlg = new GenotypingAssaysDlg(_mainViewModel);
                dlg.ShowInTaskbar = false;
                // Giving the dialog its window as owner keeps it over that window. If no window
                // ancestor is found, the dialog has no owner.
                Window parentControl = VisualUtility.FindVisualParent<Window>(this);
                if (parentControl != null)
                    dlg.Owner = parentControl;

                bool? result = dlg.ShowDialog();
                if (result.HasValue && (bool)result)
                {
                    return;
                }
            }
            else
            {
                var dlg = new AssaysDlg(_mainViewModel);
                dlg.ShowInTaskbar = false;
                Window parentControl = VisualUtility.FindVisualParent<Window>(this);
                if (parentControl != null)
                    dlg.Owner = parentControl;

                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Both commands come straight from the PlateLayout class, so the XAML can bind to them
        /// through this control.
        /// </summary>
        public ICommand MoveToPrevCommand
        {
            get { return PlateLayout.MoveToPrevCommand; }
        }

        public ICommand MoveToNextCommand
        {
            get { return PlateLayout.MoveToNextCommand;}
        }

        private void AssayAssignButtonClick(object sender, RoutedEventArgs e)
        {
            var assay = ((Button) sender).DataContext as INameIndex;
            if (assay == null)
                return;
            
            // This looks up the list row by assay.Index, so Index must match the item's position
            // in assayList.
            var container1 = (ListViewItem)assayList.ItemContainerGenerator.ContainerFromIndex(assay.Index);
            var roleListCombo = Eco.Common.VisualUtility.FindVisualChild<ComboBox>(container1, "assayRoles");

            if (roleListCombo == null)
                return;
            // If no role has been picked yet, the first role in the combo is used.
            if (roleListCombo.SelectedIndex == -1)
                roleListCombo.SelectedIndex = 0;

            // Anything that is not an Assay is cast to Marker, so a third INameIndex type would
            // throw InvalidCastException.
            if (assay is Assay)
            {
                _mainViewModel.PlateViewModel.AssignDeassignAssay((Assay)assay, (AssayRole)roleListCombo.SelectedItem);
            }
            else
            {
                _mainViewModel.PlateViewModel.AssignDeassignMarker((Marker)assay, (AssayRole)roleListCombo.SelectedItem);
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box is remembered so that a later LostFocus message can still commit its edit.
            // Selecting all lets typing replace the whole name.
            _currentTextBox = sender as TextBox;
            _currentTextBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AssayTextBoxLostFocus(_mainViewModel, sender as TextBox);
        }

        /// <summary>
        /// This is static, so callers outside this control can commit an edit by passing their own
        /// view model. A null box means the last focused one.
        /// </summary>
        public static void AssayTextBoxLostFocus(MainViewModel mainViewModel, TextBox assayTextBox)
        {
            if (assayTextBox == null && _currentTextBox != null)
            {
                assayTextBox = _currentTextBox;
            }

            // Nothing happens for a sentinel DataContext or when the text still equals the current
            // name.
            if ((assayTextBox == null) || assayTextBox.DataContext.IsSentinelObject() || assayTextBox.Text == ((INameIndex)assayTextBox.DataContext).Name)
                return;

            assayTextBox.Text = assayTextBox.Text.Trim();

            //--------------------------------------------------
            // Check whether the assay is empty or the txt change is due to the col change, then we don't need to check anything.
            // Check whether the new of the assay is duplicate in the assay list.
            //--------------------------------------------------
            if (string.IsNullOrEmpty(assayTextBox.Text) || assayTextBox.Text.Contains(",") ||
                (((INameIndex)assayTextBox.DataContext).Name.ToLower() != assayTextBox.Text.ToLower() && mainViewModel.Study.IsAssayNameExist(assayTextBox.Text)))
            {
                // The edit is reverted if the text is empty or contains a comma. It is also
                // reverted if it names a different, existing assay. A case-only change, such as
                // "Assay1" to "ASSAY1", skips the existence check and is accepted.
                assayTextBox.Text = ((INameIndex)assayTextBox.DataContext).Name;
                return;
            }

            var bindingExpression = assayTextBox.GetBindingExpression(TextBox.TextProperty);

            if (bindingExpression != null)
            {
                // The study is renamed using the old name, read from the DataContext before
                // UpdateSource writes the new text into it. If the order were swapped, the old
                // name would already be lost.
                var assay = ((INameIndex)assayTextBox.DataContext).Name;
                var newTxt = assayTextBox.Text;
                mainViewModel.Study.UpdateAssayName(assay, newTxt);
                bindingExpression.UpdateSource();
            }
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // An empty selection leaves both the role and the plate unchanged.
            var role = ((ComboBox) sender).SelectedItem as AssayRole;
            if(role == null)
                return;

            var assay = ((ComboBox) sender).DataContext as Assay;
            var marker = ((ComboBox) sender).DataContext as Marker;
            if (assay == null && marker == null)
                return;

            // The role is assigned in the plate view model first, and then a message tells
            // listeners to redraw with it.
            if (assay != null)
            {
                _mainViewModel.PlateViewModel.AssignAssayRole(assay, role);
                Messenger.Default.Send(new RenderAssayRole(assay, role));
            }
            if (marker != null)
            {
                _mainViewModel.PlateViewModel.AssignMarkerRole(marker, role);
                Messenger.Default.Send(new RenderMarkerRole(marker, role));
            }
        }

        private void MixedComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox)sender;
            if (combo == null)
                return;

            // The combo's first TextBlock is set directly to the role name, or to the unknown
            // role's name when nothing is selected.
            var textBlock = VisualUtility.GetVisualChild<TextBlock>(combo);
            if (textBlock == null)
                return;
            var role = ((ComboBox) sender).SelectedItem as AssayRole;
            textBlock.Text = role == null ? AssayRole.UnknownRole.Name : role.Name;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the rename at once, without waiting for focus to leave the box.
            if (e.Key == Key.Return)
            {
                AssayTextBoxLostFocus(_mainViewModel, sender as TextBox);
            }
        }

        private void TextBox_Initialized(object sender, EventArgs e)
        {
            // Only drag-and-drop copies out of the box are cancelled. Clipboard copy still works.
            DataObject.AddCopyingHandler((sender as TextBox), (sender1, e1) =>
                                                                      {
                                                                          if (e1.IsDragDrop)
                                                                          {
                                                                              e1.CancelCommand();
                                                                          }
                                                                      });
        }
    }
}
