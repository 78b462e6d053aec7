/*
 * Collects an export file name, a destination folder and a set of export options, read from one of
 * two ExportOptionsPanel instances chosen by the RadioPPT button. The constructor relabels the
 * second panel for plots, and Loaded fills the location from saved settings or the Personal
 * folder, and the file name from the study name. OK validates both text bindings, requires at
 * least one enabled and checked option, saves the location, and closes with DialogResult true.
 * Callers then read Filename and Location.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using Eco.ViewModel;
using Eco.Common;
using Eco.View.Properties;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportOptionsDlg.xaml
    /// </summary>
    public partial class ExportOptionsDlg : BaseEcoDialog
    {
        /// <summary>
        /// Supplies the study name in Loaded and the DialogService for the warning in OK_Click.
        /// </summary>
        private MainViewModel _mainViewModel;

        /// <summary>
        /// Counts an option only if it is both enabled and checked. On the plot panel, cbNM and
        /// cbDM are disabled, so they never count; a plot export with only those checked counts 0.
        /// </summary>
        protected int NumSelectedOptions
        {
            get
            {
                // IsChecked is nullable, so "== true" treats an indeterminate or null state as
                // unchecked.
                ExportOptionsPanel panel = RadioPPT.IsChecked == true ? this.exportOptionsPanel2 : this.exportOptionsPanel;
                int numSelected = 0;

                numSelected += panel.cbCD.IsEnabled && panel.cbCD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbCMD.IsEnabled && panel.cbCMD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbAD.IsEnabled && panel.cbAD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbRD.IsEnabled && panel.cbRD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbRMD.IsEnabled && panel.cbRMD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbMD.IsEnabled && panel.cbMD.IsChecked == true ? 1 : 0;
                numSelected += panel.cbPL.IsEnabled && panel.cbPL.IsChecked == true ? 1 : 0;
                numSelected += panel.cbTP.IsEnabled && panel.cbTP.IsChecked == true ? 1 : 0;
                numSelected += panel.cbRT.IsEnabled && panel.cbRT.IsChecked == true ? 1 : 0;
                numSelected += panel.cbNM.IsEnabled && panel.cbNM.IsChecked == true ? 1 : 0;
                numSelected += panel.cbDM.IsEnabled && panel.cbDM.IsChecked == true ? 1 : 0;

                return numSelected;
            }
        }

        public ExportOptionsDlg(MainViewModel mainViewModel)
        {
            this.InitializeComponent();
            ConvertPanel2Plot();
            // Assigning a space before the empty string makes Text really change, even when the
            // box already started empty, so anything reacting to text changes sees it.
            txtFilename.Text = " ";
            txtFilename.Text = string.Empty;
            txtLocation.Text = " ";            
            txtLocation.Text = string.Empty;

            _mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Relabels the second panel's checkboxes as plots. It also disables NM and DM, which keeps
        /// them out of NumSelectedOptions.
        /// </summary>
        private void ConvertPanel2Plot()
        {
            ExportOptionsPanel panel = this.exportOptionsPanel2;
            panel.cbCD.Content = "Component Plot";
            panel.cbCMD.Content = "Component Melt Plot";
            panel.cbAD.Content = "Amplification Plot";
            panel.cbMD.Content = "Derivative Plot";
            panel.cbRT.Content = "Results Plot";
            panel.cbNM.IsEnabled = false;
            panel.cbDM.IsEnabled = false;
        }

        public string Filename 
        { 
            get
            {
                return this.txtFilename.Text;
            }
        }

        public string Location
        {
            get
            {
                return this.txtLocation.Text;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // ValidateWithoutUpdate runs the binding's validation rules without writing to the
            // source. If either box fails, the dialog stays open.
            bool isValid1 = txtFilename.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate();
            bool isValid2 = txtLocation.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate();
            if (!isValid1 || !isValid2)
            {
                e.Handled = false;
                return;
            }

            if (this.NumSelectedOptions == 0)
            {
                _mainViewModel.DialogService.ShowMessage("Please select at least one Export Option.", "Export Options Error", Eco.Common.DialogButton.OK, Eco.Common.DialogImage.Warning);
                e.Handled = false;
                return;
            }

            // Remember the last export location via PropertySettings.
            Eco.View.Properties.Settings.Default.LastExportLocation = this.txtLocation.Text;
            // The location is saved only after validation and the option check pass, so an aborted
            // OK leaves the stored location untouched.
            Eco.View.Properties.Settings.Default.Save();

            this.DialogResult = true;
            this.Close();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new System.Windows.Forms.FolderBrowserDialog();
            fileDialog.SelectedPath = txtLocation.Text;
            fileDialog.Description = "Select a destination directory";

            // The folder browser starts from the current location text. A cancel leaves the text
            // unchanged.
            if (System.Windows.Forms.DialogResult.OK == fileDialog.ShowDialog())
            {
                this.txtLocation.Text = fileDialog.SelectedPath;
                // Setting Text in code moves no focus, so the LostFocus handler is called directly
                // to run validation on the new path.
                this.textbox_LostFocus(this.txtLocation, null);
            }

        }

        private void textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox != null)
            {
                textbox.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate();
            }
        }

        // Using PropertySettings, try to remember the last export location (between sessions)
        // Default to Personal (i.e. My Documents).
        private void BaseEcoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the constructor, replacing its empty text with the remembered location.
            string rememberedLocation = Eco.View.Properties.Settings.Default.LastExportLocation;
            if (string.IsNullOrEmpty(rememberedLocation))
            {
                // Default to Personal (i.e. My Documents).
                rememberedLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal); 
            }
            this.txtLocation.Text = rememberedLocation;

            // Default the filename to the name of the study.
            this.txtFilename.Text = _mainViewModel.StudyViewModel.StudyName;
        }

        private void TextBox_Initialized(object sender, EventArgs e)
        {
            // The Copying event fires for both clipboard copies and drag starts. Cancelling only
            // drags stops text being dragged out, while keyboard and menu copy still work.
            DataObject.AddCopyingHandler(sender as TextBox, (sender1, e1) => {
              if (e1.IsDragDrop) e1.CancelCommand();
            });
        }
    }
}
