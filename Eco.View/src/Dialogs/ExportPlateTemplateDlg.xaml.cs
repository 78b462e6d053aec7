using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Eco.Common;
using Eco.Model;
using Eco.View.Properties;
using Eco.ViewModel;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;
using System;

namespace Eco.View.Dialogs
{
	/// <summary>
	/// Interaction logic for ExportPlateTemplateDlg.xaml
	/// </summary>
	public partial class ExportPlateTemplateDlg : BaseEcoDialog
	{
		public const int MaxRecentSize = 25;

		#region Public interface

		/// <summary>
		/// Bindings in the dialog's XAML resolve against the main view model.
		/// </summary>
		public ExportPlateTemplateDlg(MainViewModel mainViewModel)
		{
			InitializeComponent();
			DataContext = mainViewModel;
		}

		/// <summary>
		/// method called when the browse button is clicked. allows the user
		/// to open the folder selection window, and updates the source directory
		/// text box if a valid folder is selected
		/// </summary>
		/// <param name="sender">object which raised the event</param>
		/// <param name="e">arguments of the RoutedEventHandler</param>
		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			
			dialog.ShowNewFolderButton = true;
			// Cancel leaves the current path untouched. A chosen folder replaces the text, which
			// raises TextChanged and re-runs UpdateCanOK.
			if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
			{
				ExportPath.Text = dialog.SelectedPath;
			}
		}

		/// <summary>
		/// method called when the OK button is cliked. validates the export path,
		/// persists it and closes the dialog
		/// </summary>
		/// <param name="sender">object which raised the ecent</param>
		/// <param name="e">arguments of the RoutedEventHandler</param>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// An invalid folder keeps the dialog open with the warning icon shown, and nothing is
			// saved.
			if ( !ValidateExportFilePath())
			{
				return;
			}

			// persist plate layout folder for next time
			Settings.Default.LastPlateLayoutLocation = ExportFilePath;
			// The setting is written only after validation, so the stored location existed when it
			// was saved.
			Settings.Default.Save( );

			// Callers read SelectedExperiments and ExportFilePath only after the dialog returns
			// true.
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// method to validate the export path which the user has specified.
		/// </summary>
		private bool ValidateExportFilePath()
		{
			bool retVal = true;
			// Directory.Exists returns false, without throwing, for empty, malformed or
			// inaccessible paths. All of these show the same warning.
			if (!Directory.Exists(ExportFilePath))
			{
				Meatball.ToolTip = "Export path is invalid or does not exist!";
				Meatball.Visibility = Visibility.Visible;
				retVal = false;
			}
			else
			{
        // The tooltip is cleared so a hidden icon never carries an old message.
        Meatball.ToolTip = string.Empty;
				Meatball.Visibility = Visibility.Hidden;
			}
			return retVal;
		}

		/// <summary>
		/// gets or sets the export path which the user has specified
		/// </summary>
		public string ExportFilePath
		{
			get
			{
				// The path is the raw text box content, untrimmed, with no separate backing field.
				return ExportPath.Text;
			}
			protected set
			{
				ExportPath.Text = value;
			}
		}

		/// <summary>
		/// gets the list of experiemtns currently selected for export
		/// </summary>
		public List<Experiment> SelectedExperiments
		{
			get
			{
				List<Experiment> exportableExperimentRefs = new List<Experiment>();

				// Each item is cast to Experiment, so an item of any other type throws here.
				foreach ( Experiment exptRef in ExportableExperiments.Items )
				{
				    if ( exptRef == null )
				    {
				        continue;
				    }
                    ListBoxItem lbi = (ExportableExperiments.ItemContainerGenerator.ContainerFromItem(exptRef) as ListBoxItem);
				    CheckBox theCheckbox = lbi == null ? null : VisualUtility.FindVisualChild<CheckBox>(lbi, "cbExport");
				    // IsChecked is nullable. The comparison with true treats an indeterminate box
				    // as unchecked.
				    if (theCheckbox != null && theCheckbox.IsChecked == true)
				    {
				        exportableExperimentRefs.Add( exptRef );
				    }
				}

				return exportableExperimentRefs;
			}
		}
		#endregion Public interface

		#region Event handlers

		private void BaseEcoDialog_Loaded( object sender, RoutedEventArgs e )
		{
			string initialLocation = Settings.Default.LastPlateLayoutLocation;
			// With no saved location, the dialog starts in the user's Documents folder.
			if (string.IsNullOrEmpty( initialLocation ))
				initialLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			// Setting the text raises TextChanged, so UpdateCanOK runs for the starting path.
			ExportFilePath = initialLocation;
		}

		// depdendency property to trigger can-ok calculation based on whether or not
		// any experiments are selected and whether there's a valid path in the textbox
		public bool CanOK
		{
			get
			{
				return (bool)GetValue( CanOKProperty );
			}
			set
			{
				SetValue( CanOKProperty, value );
			}
		}

		/// <summary>
		/// Defaults to false, so the OK state is off until UpdateCanOK first turns it on.
		/// </summary>
		public static readonly DependencyProperty CanOKProperty =
			DependencyProperty.Register( "CanOK", typeof( bool ), typeof( ExportPlateTemplateDlg ), new UIPropertyMetadata( false, OnCanOKChanged ) );

		private static void OnCanOKChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			ExportPlateTemplateDlg dlg = (o as ExportPlateTemplateDlg);
		}

		/// <summary>
		/// Wired to Click, so it runs on both checking and unchecking.
		/// </summary>
		private void cbExport_Checked(object sender, RoutedEventArgs e)
		{
			var chk = sender as CheckBox;
			if (chk == null)
				return;
			UpdateCanOK();
		}

		private void ExportPath_TextChanged(object sender, TextChangedEventArgs e)
		{
			var exportPath = sender as TextBox;
			if (exportPath == null)
				return;
			UpdateCanOK();
		}

		/// <summary>
		/// The result is true only when a generated row is checked and the path text is non-empty.
		/// Whether the folder exists is tested only on OK.
		/// </summary>
		private void UpdateCanOK()
		{
			// determine if any of the rows are actually checked
			bool anySelected = false;
			int count = ExportableExperiments.Items.Count;
			for (int i = 0; i < count; i++)
			{
				// A null container means this row has not been generated. The loop stops there, so
				// later rows are not counted.
				var container = (ListViewItem)ExportableExperiments.ItemContainerGenerator.ContainerFromIndex( i );
				if (container == null)
					break;
				// The OR accumulates, so one checked row makes the result true whatever rows
				// follow.
				anySelected |= VisualUtility.FindVisualChild<CheckBox>( container, "cbExport" ).IsChecked.Value;
			}

			// make sure the file name has something in it
			anySelected &= !string.IsNullOrEmpty( ExportPath.Text );

			// update the CanOK property, which should only be used to enable/disable the default
			// OK button assignemnt
			if (anySelected != btnOK.IsEnabled)
				this.CanOK = anySelected;
		}
		#endregion Event handlers
	}
}
