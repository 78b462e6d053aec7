/*
 * A WPF dialog for editing the study's control types, bound to a MainViewModel. A numeric spinner
 * grows or shrinks the list through the StudyViewModel by the difference between its old and new
 * values. Each row's full-name and short-name text boxes record their text when they gain focus
 * and check the edit when they lose it. Short names are regenerated from the full name so they
 * stay unique among the abbreviations shown in the list view. OK calls UpdateBindingSources on the
 * list view, rebuilds default assay roles, purges well/slot assignments and broadcasts messages,
 * and it recreates well-row view models when the list differs from the copy taken at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using Microsoft.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ControlTypesDlg.xaml
    /// </summary>
    public partial class ControlTypesDlg : BaseEcoDialog
    {
        /// <summary>
        /// A comma is rejected in both full names and short names by the lost-focus handlers.
        /// </summary>
        private const string Comma = ",";
        /// <summary>
        /// Template names used to find each row's text boxes inside a ListViewItem.
        /// </summary>
        private const string FullNameTextBoxName = "tbName";
        private const string ShortNameTextBoxName = "tbShortName";

        /// <summary>
        /// Copy taken at construction; OK_Click compares the current list against it to decide
        /// whether the well-row view models must be recreated.
        /// </summary>
        private ObservableCollection<ControlType> _previousControlTypes;

        /// <summary>
        /// Full-name text captured on focus, only when non-empty. It is restored if the edit is
        /// rejected and compared to decide whether to regenerate the short name, then reset to
        /// empty.
        /// </summary>
        private string _startingName;
        /// <summary>
        /// Short-name text captured on focus, only when non-empty; a lost focus compares against it
        /// and then resets it to empty.
        /// </summary>
        private string _startingShortName;

        public ControlTypesDlg(MainViewModel mainViewModel)
        {
            InitializeComponent();

            DataContext = mainViewModel;

            // Setting Text rather than Value; the first ValueChanged then arrives with a null
            // OldValue and is diffed against the list's own count, so this initial fill never adds
            // or removes control types.
            NumControlTypes.Text = mainViewModel.Study.ControlTypes.Count.ToString();
            // Taken after the count is set, so it holds the list as it stood when the dialog
            // opened.
            _previousControlTypes = ObjectUtility.Clone(mainViewModel.Study.ControlTypes);
        }

        private void NumControlTypes_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            // With no previous count (the initial population of the spinner, or a cleared box),
            // the current list length is diffed against instead.
            int oldNumber = e.OldValue == null ? viewModel.Study.ControlTypes.Count : (int)e.OldValue;
            // A cleared spinner counts as 1. For example, old 3 and new null gives a diff of -2,
            // so two control types are removed.
            int newNumber = (int?)e.NewValue ?? 1;
            int diffNumber = newNumber - oldNumber;

            // For example, going from 4 to 2 removes 2, and going from 2 to 5 adds 3; an equal
            // count does nothing.
            if (diffNumber < 0)
            {
                viewModel.StudyViewModel.RemoveControlTypes(Math.Abs(diffNumber));
            }
            else if (diffNumber > 0)
            {
                viewModel.StudyViewModel.AddControlTypes(diffNumber);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Even if enter key was pressed on a numberic up-down box, transfer text to control type value.
            OkButton.Focus();
            // Apply_Click marks a non-null event as handled before any other check, so the dialog
            // result is set even when no list view is found.
            Apply_Click(sender, e);
            if (e.Handled)
            {
                // This closes a modally shown dialog, but the rest of this handler still runs
                // afterwards.
                DialogResult = true;
            }

            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            // Default roles limit options; changing number of control types changes minimum number of #1 roles
            viewModel.Study.AssayRoles
                = new ObservableCollection<AssayRole>(viewModel.Study.GetDefaultAssayRoles(viewModel.Study.ControlTypes));

            // ControlType abbreviations might have changed, and Well/Slot info is all stored in terms of abbreviation, so we
            // need to purge invalid Plate and Control Well assignments to avoid app exceptions.
            viewModel.Study.RemoveWellSlotsWithOutdatedControlTypes();

            // Setting control types affects WellsTable strings used, but OnControlTypesChanged doesn't handle collection item change
            viewModel.Study.ControlTypes = viewModel.Study.ControlTypes;

            // Both messages go through the MVVM Light default messenger to whatever recipients
            // have registered for these types.
            Messenger.Default.Send(new RenderWells());
            Messenger.Default.Send(new ControlTypeChange());

            // Thus, the wells listing content in the WellTable may have been made invalid
            if (!ObjectUtility.Compare(_previousControlTypes, viewModel.Study.ControlTypes))
            {
                // This runs only when the edited list no longer matches the snapshot, for example
                // after a count or name change.
                viewModel.CreateViewModelSpecific(viewModel.Study.WellTable.WellRows);
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The Handled flag is set first, so a caller such as OK_Click sees the event as
            // handled even if the method returns early.
            if (e != null) e.Handled = true;
            var button = sender as Button;

            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            // The list view is located by name in the window only when a button raised the event;
            // other senders skip the commit.
            if (button != null)
            {
                // Need to commit numberic up-down control's content
                var window = VisualUtility.FindVisualParent<Window>(button);
                if (window != null)
                {
                    var listView =
                        VisualUtility.FindVisualChild<ListView>(window, "ControlTypesListView");

                    if (listView != null)
                    {
                        UpdateBindingSources(listView,
                                             TextBox.TextProperty,
                                             System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                                             ColorPicker.SelectedColorProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Any typed text that contains a non-digit is blocked, so minus signs and decimal points
        /// can't be entered. Empty text passes, because All is true on an empty sequence.
        /// </summary>
        private void OnlyAllowIntegerNumbers(object sender, TextCompositionEventArgs e)
        {
            var allow = e.Text.All(Char.IsDigit);
            e.Handled = !allow;
        }

        private void NameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            // When the box is empty, the previous _startingName stays in place.
            if ((tb != null) && (tb.Text.Length > 0))
            {
                _startingName = tb.Text;
            }

            TextBox_GotFocus(sender, e);
        }

        private void ShortNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            if ((tb != null) && (tb.Text.Length > 0))
            {
                _startingShortName = tb.Text;
            }

            TextBox_GotFocus(sender, e);
        }
        
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {

            var tb = sender as TextBox;

            // The cast is not checked, so the sender must be a TextBox.
            tb.SelectAll();
        }

        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            // Trimming happens before validation, so surrounding spaces don't count toward
            // emptiness or duplicates.
            tb.Text = tb.Text.Trim();
            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            // A name is rejected if it contains a comma, is empty, or matches another row's full
            // name ignoring case; the text then goes back to what it was on focus.
            if (tb.Text.Contains(Comma)
                || string.IsNullOrEmpty(tb.Text)
                || IsDuplicateControlTypeNameInDlg(tb, FullNameTextBoxName))
            {
                tb.Text = _startingName;
                return;
            }

            // The short name is regenerated only when the full name actually changed.
            if (_startingName != tb.Text)
            {
                UpdateShortName(tb, null);
            }
            _startingName = string.Empty;
        }

        /// <summary>
        /// Only rows whose containers have been generated are checked, because ContainerFromIndex
        /// returns null for the others. The comparison lowercases both sides.
        /// </summary>
        private bool IsDuplicateControlTypeNameInDlg(TextBox textBox, string textBoxName)
        {
            string textToCheck = textBox.Text;

            int numListItems = ControlTypesListView.Items.Count;
            for (int i = 0; i < numListItems; i++)
            {
                var listItem = (ListViewItem)ControlTypesListView.ItemContainerGenerator.ContainerFromIndex(i);
                if (listItem != null)
                {
                    var siblingTextBox = VisualUtility.FindVisualChild<TextBox>(listItem, textBoxName);
                    if (siblingTextBox != textBox 
                        && siblingTextBox != null
                        && siblingTextBox.Text.ToLower() == textToCheck.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ShortNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            tb.Text = tb.Text.Trim();
            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            string currentShortName = tb.Text;

            // An unchanged short name is left alone. A changed one is replaced with a generated
            // abbreviation, not restored, if it has a comma, is empty, is longer than 2 characters
            // (for example "ABC") or duplicates another row.
            if (_startingShortName != currentShortName)
            {
                if (currentShortName.Contains(Comma) 
                    || currentShortName.Length > 2 
                    || currentShortName.Length == 0
                    || IsDuplicateControlTypeNameInDlg(tb, ShortNameTextBoxName))
                {
                    UpdateShortName(null, tb);
                }
            }

            _startingShortName = string.Empty;
        }

        /// <summary>
        /// This walks up to the containing row and then down to the named text box in that same
        /// row; it returns null outside a row.
        /// </summary>
        private TextBox GetSiblingTextBox(TextBox textBox, string siblingName)
        {
            var listItemParent = VisualUtility.FindVisualParent<ListViewItem>(textBox);
            if (listItemParent != null)
            {
                return VisualUtility.FindVisualChild<TextBox>(listItemParent, siblingName);
            }
            return null;
        }

        /// <summary>
        /// Either argument may be null, and the missing box is found from the other box's row.
        /// Nothing happens if either box can't be found.
        /// </summary>
        private void UpdateShortName(TextBox longNameTextBox, TextBox shortNameTextBox)
        {
            var viewModel = DataContext as MainViewModel;

            if (viewModel == null)
            {
                return;
            }

            if (shortNameTextBox == null)
            {
                shortNameTextBox = GetSiblingTextBox(longNameTextBox, ShortNameTextBoxName);
            }

            if (longNameTextBox == null)
            {
                longNameTextBox = GetSiblingTextBox(shortNameTextBox, FullNameTextBoxName);
            }

            if (shortNameTextBox != null && longNameTextBox != null)
            {
                // Don't want to include text at textbox being updated in abbreviation list because 
                // we don't want a conflict between it and itself.
                string[] sansAbbreviations = { shortNameTextBox.Text };
                // Any row whose short name equals this box's current text is left out, so the name
                // never conflicts with itself.
                string[] typeAbbreviations = GetExistingControlTypeAbbreviationsInDlg(sansAbbreviations);

                string defaultAbbreviation =
                    Model.ControlType.GenerateUniqueShortName(longNameTextBox.Text,
                                                              typeAbbreviations);
                // Assigning only on a difference avoids raising a needless text change.
                if (shortNameTextBox.Text != defaultAbbreviation)
                {
                    shortNameTextBox.Text = defaultAbbreviation;
                }
            }
        }

        /// <summary>
        /// Collects the short-name text of every generated row whose text is not in
        /// sansAbbreviations.
        /// </summary>
        private string[] GetExistingControlTypeAbbreviationsInDlg(string[] sansAbbreviations)
        {
            var abbreviations = new List<string>();

            int numListItems = ControlTypesListView.Items.Count;
            for (int i = 0; i < numListItems; i++)
            {
                var listItem = (ListViewItem)ControlTypesListView.ItemContainerGenerator.ContainerFromIndex(i);
                if (listItem != null)
                {
                    var shortNameTextBox = VisualUtility.FindVisualChild<TextBox>(listItem, ShortNameTextBoxName);

                    if ((shortNameTextBox != null)
                        && (!sansAbbreviations.Contains(shortNameTextBox.Text)))
                    {
                        abbreviations.Add(shortNameTextBox.Text);
                    }
                }
            }
            return abbreviations.ToArray();
        }

        /// <summary>
        /// Passes through PlateLayout's command so bindings in this dialog can use it.
        /// </summary>
        public ICommand MoveToPrevCommand
        {
            get
            {
                return PlateLayout.MoveToPrevCommand;
            }
        }

        public ICommand MoveToNextCommand
        {
            get
            {
                return PlateLayout.MoveToNextCommand;
            }
        }

        /// <summary>
        /// Copying by drag-and-drop out of the spinner is cancelled, while ordinary clipboard
        /// copies still go through.
        /// </summary>
        private void IntegerUpDown_Initialized(object sender, EventArgs e)
        {
            DataObject.AddCopyingHandler(sender as IntegerUpDown, (sender1, e1) =>
                                                                  {
                                                                      if (e1.IsDragDrop)
                                                                      {
                                                                          e1.CancelCommand();
                                                                      }
                                                                  });
        }

        /// <summary>
        /// Copying by drag-and-drop out of text boxes is cancelled, while ordinary clipboard copies
        /// still go through.
        /// </summary>
        private void TextBox_Initialized(object sender, EventArgs e)
        {
            DataObject.AddCopyingHandler(sender as TextBox, (sender1, e1) =>
                                                            {
                                                                if (e1.IsDragDrop)
                                                                {
                                                                    e1.CancelCommand();
                                                                }
                                                            });
        }
    }
}
