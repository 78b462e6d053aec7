/*
 * Hosts the startup view, creates its StartupViewModel and turns the view model's events into UI
 * actions: file dialogs, warnings in a message box, and a forwarded OpenExperimentsOrStudy event
 * for whoever owns this control. When the view model asks for files, OnSelectFiles fills the event
 * arguments from an open-file dialog and raises those same arguments outward only if the user
 * confirms.
 */
using System;
using System.Windows.Controls;
using Eco.View.ViewModel;
using System.IO;
using Microsoft.Win32;
using Eco.Model;
using System.Windows;

namespace Eco.View
{
    /// <summary>
    /// Interaction logic for StartupScreen.xaml
    /// </summary>
    public partial class StartupScreen : UserControl
    {
        public event EventHandler<SelectFilesEventArgs> OpenExperimentsOrStudy;

        public void RaiseOpenExperimentsOrStudy(SelectFilesEventArgs e)
        {
            // Raising the event with no subscribers does nothing.
            if(OpenExperimentsOrStudy != null)
            {
                OpenExperimentsOrStudy(this, e);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="StartupScreen"/> class.
        /// </summary>
        public StartupScreen()
        {
            InitializeComponent();
            var viewModel = new StartupViewModel();
            DataContext = viewModel;
            viewModel.SelectFiles += OnSelectFiles;
            viewModel.OpenExperimentsOrStudy += OnOpenExperimentsOrStudy;
            viewModel.WarnUser += OnWarnUser;
        }

        void OnOpenExperimentsOrStudy(object sender, SelectFilesEventArgs e)
        {
            RaiseOpenExperimentsOrStudy(e);
        }

        void OnSelectFiles(object sender, SelectFilesEventArgs e)
        {
            var ofd = new OpenFileDialog();
            // For a folder request, the first entry's path only sets the dialog's start directory;
            // the list is then cleared so that it holds just the files chosen. FilesToOpen must
            // hold at least one entry here.
            if (e.FileType == OpenFileType.Folder)
            {
                ofd.DefaultExt = Experiment.FileExtension;
                ofd.Filter = "Eco files|*.ecod;*.ecos";
                ofd.InitialDirectory = e.FilesToOpen[0].Path;
                e.FilesToOpen.Clear();
                ofd.Multiselect = true;
            }
            if (e.FileType == OpenFileType.Experiment)
            {
                ofd.Filter = "Eco Experiment|*.ecod";
                ofd.Multiselect = true;
            }
            if (e.FileType == OpenFileType.Study)
            {
                ofd.Filter = "Eco Study|*.ecos";
                ofd.Multiselect = false;
            }
            var val = ofd.ShowDialog();
            // This is true only when the user confirmed; cancelling or closing the dialog returns
            // without raising anything.
            if (val.GetValueOrDefault() && val.HasValue)
            {
                // Folder and experiment requests allow several files, and study requests allow
                // one.
                if (ofd.Multiselect)
                {
                    foreach (var path in ofd.FileNames)
                    {
                        e.FilesToOpen.Add(new RecentFileOrFolder { Path = path });
                    }
                }
                else
                {
                    e.FilesToOpen.Add(new RecentFileOrFolder {Path = ofd.FileName});
                }
                RaiseOpenExperimentsOrStudy(e);
            }
        }

        void OnWarnUser(object sender, WarningBoxEventArgs e)
        {
            MessageBox.Show(e.Message);
        }
    }
}
