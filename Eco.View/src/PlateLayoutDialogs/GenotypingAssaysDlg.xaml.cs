/*
 * Code-behind for a dialog that edits the study's marker list bound to the main view model. The
 * count spinner adds or removes markers by the difference between its old and new values. The
 * assay text boxes pass their edits to AssaySetupCtrl on focus loss or Return. OK keeps the dialog
 * open while any marker is invalid; otherwise it drops well slots tied to outdated markers, checks
 * dye conflicts and asks for the wells to be redrawn in combinations mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Eco.Model.Messages;
using Eco.Model;
using Eco.View.Dialogs;
using Microsoft.Windows.Controls;
using System.Linq;

namespace Eco.View.PlateLayoutDialogs
{
    public partial class GenotypingAssaysDlg : BaseEcoDialog
    {
        private MainViewModel _mainViewModel;


        public GenotypingAssaysDlg(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;

            InitializeComponent();

            DataContext = mainViewModel;
            // The spinner starts at the current marker count and cannot go below 1.
            NumAssays.Text = _mainViewModel.Study.Markers.Count.ToString();
            NumAssays.Minimum = 1;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                // check for the markers in the assay list. If there are invalid markers, stop and display a message
                foreach (Marker m in viewModel.Study.Markers)
                {
                    // A single invalid marker is enough to keep the dialog open.
                    if (!m.IsValid)
                    {
                        MessageBox.Show("Please fix the errors before continuing");
                        return;
                    }
                }

                // Reached only when every marker is valid.
                viewModel.Study.RemoveWellSlotsWithOutdatedMarkers();
                viewModel.Study.CheckDyeConflict();
                Messenger.Default.Send(new RenderWells(RenderMode.Combinations));

            }

            DialogResult = true;
        }

        void NumMarkers_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null old value means the spinner had no value yet, so no markers are added or
            // removed.
            if (e.OldValue == null)
            {
                return;
            }
            var oldMarkerCount = (int)e.OldValue;
            // A cleared spinner counts as 1. Example: going from 4 to 2 gives a diff of -2 and
            // removes two markers, and going from 4 to 6 adds two.
            var newMarkerCount = (int)(e.NewValue ?? 1);
            var diff = newMarkerCount - oldMarkerCount;

            if (diff < 0)
            {
                _mainViewModel.Study.RemoveMarkers(Math.Abs(diff));
            }
            else if (diff > 0)
            {
                _mainViewModel.PlateViewModel.AddMarkers(diff);
            }
        }

        /// <summary>
        /// Exposes the PlateLayout control's navigation commands on the dialog.
        /// </summary>
        public ICommand MoveToPrevCommand { get => PlateLayout.MoveToPrevCommand; }

        public ICommand MoveToNextCommand { get => PlateLayout.MoveToNextCommand; }

        private void OnlyAllowIntegerNumbers(object sender, TextCompositionEventArgs e)
        {
            //only allow numbers to be entered in the text box
            bool validNum = e.Text.All(char.IsDigit);
            // Rejects the typed text when any character is not a digit; empty text passes because
            // All is true on an empty sequence.
            e.Handled = !validNum;
        }

        #region [ implicitly called by attached TextBox in the assays list ]

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            txtBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AssaySetupCtrl.AssayTextBoxLostFocus(_mainViewModel, sender as TextBox);
        }

        /// <summary>
        /// Return commits the edit the same way losing focus does.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AssaySetupCtrl.AssayTextBoxLostFocus(_mainViewModel, sender as TextBox);
            }
        }

        /// <summary>
        /// Cancels copying by drag-and-drop out of the box, while ordinary copying still goes
        /// through.
        /// </summary>
        private void TextBox_Initialized(object sender, EventArgs e)
        {
            DataObject.AddCopyingHandler(sender as TextBox, (sender1, e1) =>
            {
                if (e1.IsDragDrop) e1.CancelCommand();
            });
        }

        #endregion

        private void IntegerUpDown_Initialized(object sender, EventArgs e)
        {
            DataObject.AddCopyingHandler(sender as IntegerUpDown, (sender1, e1) =>
            {
                if (e1.IsDragDrop) e1.CancelCommand();
            });
        }
    }
}
