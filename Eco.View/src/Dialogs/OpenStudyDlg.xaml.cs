/*
 * Lets the user pick a study file by browsing, by typing a path, or from a list of recent studies
 * kept in the application settings, and keeps that list up to date. The constructor makes sure the
 * settings list exists before binding the recent-studies table to it. Browse_Click and OpenItem
 * fill the path text box and set DialogResult, and OK_Click falls back to the selected recent
 * entry when the box is empty. The static add and remove methods edit the same settings list and
 * save it, and adding also passes the path to StartupViewModel.Current.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Eco.Model;
using Eco.View.Properties;
using Microsoft.Win32;
using System.Windows.Input;
using System.IO;
using Eco.View.ViewModel;

namespace Eco.View.Dialogs
{
	/// <summary>
	/// Interaction logic for OpenStudyDlg.xaml
	/// </summary>
	public partial class OpenStudyDlg : BaseEcoDialog
	{
        public const int MaxRecentSize = 25;
        public OpenStudyDlg()
		{
			this.InitializeComponent();
            // The table binds to this collection directly, so it is created and saved when absent.
            if (Settings.Default.MostRecentStudies == null)
            {
                Settings.Default.MostRecentStudies = new System.Collections.Specialized.StringCollection();
                Settings.Default.Save();
            }
            RecentStudiesTable.DataContext = Settings.Default.MostRecentStudies;
		}

		private void Browse_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog { DefaultExt = Study.FileExtension, Filter = Study.FileFilter };

			bool? result = openFileDialog.ShowDialog();

			if (result != null && result == true)
			{
				_study.Text = openFileDialog.FileName;
				if (File.Exists(_study.Text))
				{
					// Reuses the OK handler so that a browsed file that exists sets DialogResult
					// at once; a missing file only leaves its path in the box.
					OK_Click(null, null);
				}
			}
		}

		private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            if(_study.Text.Length == 0 && RecentStudiesTable.Items.Count > 0 && RecentStudiesTable.SelectedItem != null)
            {
                _study.Text = RecentStudiesTable.SelectedItem as string;
            }
            // Text that is still empty after the fallback gives false, so the dialog reports no
            // selection.
            DialogResult = _study.Text.Length > 0;
		}

        public static void AddToMostRecentFiles(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(Path.GetFullPath(filePath)))
            {
                if (Settings.Default.MostRecentStudies == null)
                {
                    Settings.Default.MostRecentStudies = new System.Collections.Specialized.StringCollection();
                }
                else
                {
                    // Removing the path before it is inserted again keeps each path in the list
                    // once and moves a reopened study to the front; the match is by exact string.
                    Settings.Default.MostRecentStudies.Remove(filePath);
                }
                if (Settings.Default.MostRecentStudies.Count > MaxRecentSize)
                {
                    for (int i = MaxRecentSize - 1; i < Settings.Default.MostRecentStudies.Count; ++i)
                    {
                        Settings.Default.MostRecentStudies.RemoveAt(MaxRecentSize - 1);
                    }
                }
                
                StartupViewModel.Current.AddToMostRecentFiles(filePath);
                // The newest entry goes at index 0.
                Settings.Default.MostRecentStudies.Insert(0, filePath);
                Settings.Default.Save();
            }
        }

        private void OpenItem(object sender, MouseButtonEventArgs e)
        {
            _study.Text = RecentStudiesTable.SelectedItem as string;
            DialogResult = true;
                    
        }

        public static void RemoveFromMostRecentFiles(string studyPath)
        {
            if (!string.IsNullOrEmpty(studyPath))
            {
                if (Settings.Default.MostRecentStudies == null)
                {
                    Settings.Default.MostRecentStudies = new System.Collections.Specialized.StringCollection();
                }
                else
                {
                    Settings.Default.MostRecentStudies.Remove(studyPath);
                }

                Settings.Default.Save();
            }
        }
	}
}
