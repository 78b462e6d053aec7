/*
 * Handles the sample setup panel: the sample count spinner, adding samples to wells and removing
 * them, and inline sample renaming. Init reads the MainViewModel from DataContext and loads the
 * count into the spinner. The spinner's changes are then sent to the study or plate view model as
 * a difference. Renames follow the same path as the assay panel. Focus loss, Enter or a LostFocus
 * message leads to SampleTextBoxLostFocus, which checks the name, renames the sample in the study
 * and pushes the binding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.View.PlateLayoutDialogs
{
    /// <summary>
    /// Interaction logic for SampleSetupCtrl.xaml
    /// </summary>
    public partial class SampleSetupCtrl
    {
        private MainViewModel _mainViewModel;
        /// <summary>
        /// This is static, so it holds the last name box that got focus in any instance of this
        /// control.
        /// </summary>
        private static TextBox _currentTextBox;

        public SampleSetupCtrl()
        {
            InitializeComponent();

            Messenger.Default.Register<LostFocus>(this, OnLostFocus);
        }

        private void OnLostFocus(LostFocus obj)
        {
            SampleTextBoxLostFocus(_mainViewModel, null);
        }

        public void Init()
        {
            _mainViewModel = DataContext as MainViewModel;

            // Without a MainViewModel, the spinner is neither filled nor hooked up.
            if (_mainViewModel == null)
                return;

            // The event will be repeatedly fired without removing it first.
            NumSamples.ValueChanged -= NumSamples_OnValueChanged;

            // The count is loaded while the handler is detached, so loading it is not applied as
            // added or removed samples.
            NumSamples.Text = _mainViewModel.Study.Samples.Count.ToString();

            NumSamples.ValueChanged += NumSamples_OnValueChanged;
        }

        /// <summary>
        /// Increment/Decrement happens through the PlateSetup VM and the NumSamples Setter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumSamples_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null old value means the spinner had no number yet, so there is nothing to compare
            // against.
            if (e.OldValue == null)return;

            var oldCount = (int) e.OldValue;
            // A cleared spinner counts as 1. For example, going from 5 to 3 removes 2 samples from
            // the study, and going from 3 to 5 adds 2 through the plate view model.
            var newCount = (int) (e.NewValue ?? 1);
            var diffCount = newCount - oldCount;
            if (diffCount < 0)
            {
                _mainViewModel.Study.RemoveSamples(Math.Abs(diffCount));
            }
            else if (diffCount > 0)
            {
                _mainViewModel.PlateViewModel.AddSamples(diffCount);
            }
        }

        private void OnlyAllowIntegerNumbers(object sender, TextCompositionEventArgs e)
        {
            // Typed text is blocked unless every character is a digit. Empty composition text
            // passes, because All is true for an empty string.
            var isdigit = e.Text.All(Char.IsDigit);
            e.Handled = !isdigit;
        }

        public ICommand MoveToPrevCommand
        {
            get { return PlateLayout.MoveToPrevCommand; }
        }

        public ICommand MoveToNextCommand
        {
            get { return PlateLayout.MoveToNextCommand;}
        }

        private void SampleAssignButtonClick(object sender, RoutedEventArgs e)
        {
            var sample = ((Button) sender).DataContext as Sample;
            if (sample == null)
                return;
            // The same button both adds the sample to wells and removes it, depending on the plate
            // view model.
            _mainViewModel.PlateViewModel.AssignDeassignSample(sample);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _currentTextBox = sender as TextBox;
            _currentTextBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            SampleTextBoxLostFocus(_mainViewModel, sender as TextBox);
        }

        public static void SampleTextBoxLostFocus(MainViewModel mainViewModel, TextBox sampleTextBox)
        {
            // If null try to see if earlier textbox data is relevant
            if (sampleTextBox == null && _currentTextBox != null)
            {
                sampleTextBox = _currentTextBox;
            }

            // The DataContext is cast to Sample, so a name box bound to anything else would throw
            // InvalidCastException here.
            if ((sampleTextBox == null) || sampleTextBox.DataContext.IsSentinelObject() || sampleTextBox.Text == ((Sample)sampleTextBox.DataContext).Name)
                return;

            sampleTextBox.Text = sampleTextBox.Text.Trim();

            //--------------------------------------------------
            // Check whether the sample is empty or the txt change is due to the col change, then we don't need to check anything.
            // Check whether the new of the sample is duplicate in the sample list.
            //--------------------------------------------------
            if (string.IsNullOrEmpty(sampleTextBox.Text) || sampleTextBox.Text.Contains(",") ||
                (((Sample)sampleTextBox.DataContext).Name.ToLower() != sampleTextBox.Text.ToLower() && mainViewModel.Study.IsSampleNameExist(sampleTextBox.Text)))
            {
                // The edit is reverted if the text is empty, contains a comma, or names a
                // different sample that already exists. A case-only rename is accepted.
                sampleTextBox.Text = ((Sample)sampleTextBox.DataContext).Name;
                return;
            }

            var bindingExpression = sampleTextBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                var sample = ((Sample) sampleTextBox.DataContext);
                // The old name is passed to the study before UpdateSource overwrites Name on the
                // bound sample.
                mainViewModel.Study.UpdateSampleName(sample.Name, sampleTextBox.Text);
                bindingExpression.UpdateSource();
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SampleTextBoxLostFocus(_mainViewModel, sender as TextBox);
            }
        }

        private void TextBox_Initialized(object sender, EventArgs e)
        {
            DataObject.AddCopyingHandler((sender as TextBox), (sender1, e1) =>
                                                                      {
                                                                          if (e1.IsDragDrop)
                                                                          {
                                                                              e1.CancelCommand();
                                                                          }
                                                                      });
        }

        private void IntegerUpDown_Initialized(object sender, EventArgs e)
        {
            // As with the name boxes, drag-out copying from the count spinner is cancelled.
            DataObject.AddCopyingHandler((sender as Microsoft.Windows.Controls.IntegerUpDown), (sender1, e1) =>
            {
                if (e1.IsDragDrop)
                {
                    e1.CancelCommand();
                }
            });
        }
    }
}
