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
