using System;
using System.Windows;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.View.PlateLayoutDialogs
{
    /// <summary>
    /// Interaction logic for AssaysDlg.xaml
    /// </summary>
    public partial class AssaysDlg : Dialogs.BaseEcoDialog
    {
        public AssaysDlg(MainViewModel mainViewModel)
        {
            InitializeComponent();

            DataContext = mainViewModel;
            assayBuilder.Init();
            // The dialog is the assay setup itself, so the panel's button that opens it is hidden.
            assayBuilder.setupAssaysButton.Visibility = Visibility.Collapsed;

            // The count is shown before the handler is attached, so it is not taken for a change.
            NumAssays.Text = mainViewModel.Study.Assays.Count.ToString();
            NumAssays.ValueChanged += NumAssays_OnValueChanged;
        }

        /// <summary>
        /// Adds assays through the plate view model, or removes them from the end of the study's list.
        /// </summary>
        private void NumAssays_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null || e.OldValue == null)
                return;

            // A cleared box counts as 1, the minimum.
            var diffCount = (int)(e.NewValue ?? 1) - (int)e.OldValue;
            if (diffCount < 0)
            {
                viewModel.Study.RemoveAssays(Math.Abs(diffCount));
            }
            else if (diffCount > 0)
            {
                viewModel.PlateViewModel.AddAssays(diffCount);
            }
        }
		
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// Set first so the dialog closes as accepted even when there is no view model.
			DialogResult = true;
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
                return;

            // Wells are cleaned of slots whose assays no longer exist before dye conflicts are
            // checked and the wells redrawn.
            viewModel.Study.RemoveWellSlotsWithOutdatedAssays();
            viewModel.Study.CheckDyeConflict();
            Messenger.Default.Send(new RenderWells(RenderMode.LibraryAndSelectedAssays));
		}
    }
}
