/*
 * A folder for a new study is chosen through a Windows Forms folder browser, and the WPF dialog
 * closes with a true result when OK is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using Eco.Model;
using Eco.ViewModel;

namespace Eco.View.Dialogs
{
    public partial class NewStudyDlg : BaseEcoDialog
    {
        public NewStudyDlg()
        {
            InitializeComponent();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbDialog = new System.Windows.Forms.FolderBrowserDialog();
            // If the user cancels the browser, the path text box keeps whatever it held before.
            if (System.Windows.Forms.DialogResult.OK == fbDialog.ShowDialog())
            {
                _studyPath.Text = fbDialog.SelectedPath;
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
