/*
 * Main window code-behind that keeps the tab strip, the plate layout, the five well tables, the
 * graphs and the dropdown panels in step with the MainViewModel held in DataContext. It receives
 * work from messenger messages registered in the constructor, from routed command handlers with
 * their can-execute checks, and from window, drag-drop and splitter events. These handlers funnel
 * into a few shared routines: DisplayTabSelection, UpdateCurrentGraph, GetSpecificWellTable and
 * SetPlateLayoutVisibility. Three fields carry state between handlers. _saveDialogResult reports
 * whether a close or save went ahead, _isFromPlateLayoutTab marks that plate-layout edits must be
 * flushed when leaving that tab, and _listSelectionChanged links the experiment list's selection
 * and mouse-up handlers. Every open path runs OnCloseStudy first and gives up when
 * _saveDialogResult comes back null.
 */
#region Using Directives

using Eco.Common;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.ViewModel;
using Eco.View.Dialogs;
using Eco.View.PlateLayoutDialogs;
using Eco.View.ViewModel;
using EcoGraphLibrary;
using static Eco.ViewModel.GraphInfo;
using Microsoft.Win32.SafeHandles;
using Eco.ExportViewModel;
using Eco.ExportViewModel.Properties;
using log4net;
using Lorroza.Enumerations;
using Eco.Model.Messages;


#endregion Using Directives

namespace Eco.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// One logger serves the class; it writes debug lines when the window closes and when the
        /// Plate Layout tab takes over.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(MainWindow));

        #region Constructor

        /// <summary>
        /// Registers this window as recipient of eight messenger message types. They stay
        /// registered until WindowClosing unregisters the window, which it does only when the close
        /// is not cancelled.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Messenger.Default.Register<UpdateStudy>(this, OnUpdateStudy);
            Messenger.Default.Register<UpdateTabDisplay>(this, OnUpdateTabDisplay);
            Messenger.Default.Register<RenderWell>(this, OnRenderWell);
            Messenger.Default.Register<AssaySelection>(this, OnAssaySelection);
            Messenger.Default.Register<ControlTypeChange>(this, OnControlTypeChange); 
            Messenger.Default.Register<AnalysisRequest>(this, OnAnalysisRequest);
            Messenger.Default.Register<SelectAllExperiments>(this, OnSelectAllExperiments);
            Messenger.Default.Register<UpdateThermalProfile>(this, OnUpdateThermalProfile);

            // Replaces the default font of TextElement and TextBlock through type metadata, so the
            // change applies to every such element in the process, not just this window.
            SetFonts();

            //Defer rendering until the Amplification tab is instantiated.
            var mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel != null)
            {
                // OnRenderCompleted sets this back to true and redraws, and ShowStudy also toggles
                // it around rebuilding the study.
                mainViewModel.GraphViewModel.CanRender = false;
            }
        }
              
        #endregion Constructor

        /// <summary>
        /// OverrideMetadata changes the FontFamily default for the given type itself, so every
        /// TextElement and TextBlock created afterwards uses Arial unless it sets its own font.
        /// </summary>
        private static void SetFonts()
        {
            //Changes the default font to Arial
            TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new System.Windows.Media.FontFamily("Arial")));
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new System.Windows.Media.FontFamily("Arial")));
        }

        /// <summary>
        /// Handles an assay checkbox change. It captures the selected row first, because
        /// ApplyFilter re-sorts the table and would otherwise lose which rows were selected. It
        /// then reselects rows for the chosen assays, requests a new analysis and redraws the graph
        /// for the tab that is showing.
        /// </summary>
        private void OnAssaySelection(AssaySelection obj)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null) return;

            //To keep the current selection state of wells
            var selectedRow = wellTable.GetSelectedRow();

            //it is for MC95, need to enforce the datatable re-sort after assay/decimal click.
            mainViewModel.WellTable.ApplyFilter();

            //It access WellRows in code behind page to select rows in well table, which is out of MVVM.
            wellTable.SelectRowsByAssays(obj, selectedRow);

            // The flag is true only while the Melt or Result tab is shown; on Plate Layout or
            // Amplification it is false.
            mainViewModel.InvokeAnalysisRequest( tabMelt.IsSelected || tabResult.IsSelected );

            UpdateCurrentGraph(mainViewModel);
        }

        /// <summary>
        /// Sets the plot type for whichever tab is selected; the Plate Layout tab leaves the graphs
        /// untouched. Rq and standard-curve studies get the lasso button disabled on both graph
        /// tabs, and all other studies get it enabled. On the Result tab the per-study rules in
        /// SetResultTab take over.
        /// </summary>
        private void UpdateCurrentGraph(MainViewModel mainViewModel)
        {
            if (tabAmplification.IsSelected)
            {
                if (mainViewModel.Study.IsRq || mainViewModel.Study.IsStdCurve)
                {
                    mainViewModel.IsLassoButtonEnabled = false;
                }
                else
                {
                    mainViewModel.IsLassoButtonEnabled = true;
                }
                mainViewModel.GraphViewModel.SetAmplificationPlotAndGraphType();
            }
            else if (tabMelt.IsSelected)
            {
                mainViewModel.GraphViewModel.SetMeltPlotType();
                if (mainViewModel.Study.IsRq || mainViewModel.Study.IsStdCurve)
                {
                    mainViewModel.IsLassoButtonEnabled = false;
                }
                else
                {
                    mainViewModel.IsLassoButtonEnabled = true;
                }
                // HRM studies show a second graph on the Melt tab, driven by GraphViewModel2. It
                // is switched to the derivative melt plot and refreshed only when that view model
                // exists.
                if (mainViewModel.Study.IsHrm && mainViewModel.GraphViewModel2 != null)
                {
                    mainViewModel.GraphViewModel2.SetDerivativeMeltPlotType();
                    mainViewModel.GraphViewModel2.Update2();
                }
            }
            else if (tabResult.IsSelected)
            {
                SetResultTab();
            }
        }

        /// <summary>
        /// A change of control type alters how wells are drawn, so the current tab's graph is
        /// rebuilt.
        /// </summary>
        private void OnControlTypeChange(ControlTypeChange obj)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null) return;

            UpdateCurrentGraph(mainViewModel);
        }

        /// <summary>
        /// Refreshes the dropdown panel's controls for the tab now selected, using the TabSelection
        /// mapping.
        /// </summary>
        private void OnUpdateStudy(UpdateStudy obj)
        {
            dropdownPanel.UpdateControls(TabSelection);
        }

        /// <summary>
        /// Re-runs tab display without the empty-study check that DisplayTabSelection makes.
        /// </summary>
        private void OnUpdateTabDisplay(UpdateTabDisplay obj)
        {
            DisplayTabSelection2();
        }

        /// <summary>
        /// Refreshes the dropdown panel for the current tab after an analysis request, the same as
        /// after a study update.
        /// </summary>
        private void OnAnalysisRequest(AnalysisRequest obj)
        {
            dropdownPanel.UpdateControls(TabSelection);
        }

        /// <summary>
        /// Maps the selected tab item to TabType, checking Plate Layout, Amplification, Melt and
        /// Result in that order. It returns None when none of the four is selected.
        /// </summary>
        public TabType TabSelection
        {
            get
            {
                if (tabPlateLayout.IsSelected)
                {
                    return TabType.Plate;
                }
                if (tabAmplification.IsSelected)
                {
                    return TabType.Amplification;
                }
                if (tabMelt.IsSelected)
                {
                    return TabType.Melt;
                }
                if (tabResult.IsSelected)
                {
                    return TabType.Result;
                }
                return TabType.None;
            }
        }

        /// <summary>
        /// Last table handed out by the wellTable property. It stays null until that property is
        /// first read with a view model present, and SetPlateLayoutVisibility skips its well-table
        /// step while it is null.
        /// </summary>
        private WellTableBase _wellTable;
        /// <summary>
        /// Each read re-runs GetSpecificWellTable. That hides all five tables and shows the one
        /// that suits the study and tab, so merely reading this property changes table visibility.
        /// Without a MainViewModel it returns wellTable1 and changes nothing.
        /// </summary>
        public WellTableBase wellTable
        {
            get
            {
                var mainViewModel = DataContext as MainViewModel;
                if (mainViewModel == null)
                {
                    return wellTable1;
                }
                if ((_wellTable == null) || (mainViewModel.Study.StudyType == null))
                {
                    _wellTable = GetSpecificWellTable(mainViewModel.Study);
                }
                else
                {
                    _wellTable = GetSpecificWellTable(mainViewModel.Study);
                }
                return _wellTable;
            }
        }

        /// <summary>
        /// Opens the Clippy dialog modelessly, with no owner set.
        /// </summary>
        private void OnShowClippy(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new Eco.View.Dialogs.Clippy();
            dlg.Show();
        }

        /// <summary>
        /// A new study is simply the close path: OnCloseStudy prompts to save, clears the study and
        /// shows the start screen.
        /// </summary>
        private void OnNewStudy(object sender, ExecutedRoutedEventArgs args)
        {
            OnCloseStudy(null, null);
        }

        /// <summary>
        /// Asks for a study path first, then closes the current study. _saveDialogResult is null
        /// afterwards only if the user cancelled the save prompt or its Save As dialog, and in that
        /// case the chosen study is not opened.
        /// </summary>
        private void OnOpenStudy(object sender, ExecutedRoutedEventArgs args)
        {
            var dlg = new OpenStudyDlg { Owner = this, ShowInTaskbar = false };
            bool? dialogResult = dlg.ShowDialog();

            if (!dialogResult.GetValueOrDefault())
                return;

            OnCloseStudy(null, null);

            if (null == _saveDialogResult)
                return;

            // The path is read from the dialog's text box, not from a return value.
            string studyPath = dlg._study.Text;
            OpenStudy(studyPath);
        }

        /// <summary>
        /// Opens files chosen from outside the main window. Exactly one study file is opened as a
        /// study. Any other set, one experiment or many files, is added as experiments to a freshly
        /// closed study. The start-screen cursor stays on while each path runs.
        /// </summary>
        private void OpenExperimentOrStudy(object sender, SelectFilesEventArgs e)
        {
            if ((e.FilesToOpen.Count == 1) && (e.FilesToOpen[0].FileType == OpenFileType.Study))
            {
                Mouse.OverrideCursor = Cursors.AppStarting;
                OnCloseStudy(this, null);
                OpenStudy(e.FilesToOpen[0].Path);
                Mouse.OverrideCursor = null;
                return;
            }
            Mouse.OverrideCursor = Cursors.AppStarting;
            OnCloseStudy(this, null);
            ShowStudy(e.FilesToOpen.Select(f => f.Path).ToArray());
            DisplayStartScreen(false);
            Mouse.OverrideCursor = null;
        }
        
        /// <summary>
        /// Opens a study file by path. A missing file is reported and dropped from the recent list
        /// without touching the current study. Otherwise the current study is closed first, and a
        /// cancelled save prompt stops the open.
        /// </summary>
        private void OpenEcosStudyFile(string studyPath)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            if(!File.Exists(studyPath))
            {
                MessageBox.Show(Application.Current.MainWindow, string.Format("The file {0} no longer exists at that location and will be removed from the recent study list.", studyPath),
                    "File Missing Error", MessageBoxButton.OK);
                OpenStudyDlg.RemoveFromMostRecentFiles(studyPath);
                return;
            }
            OnCloseStudy(null, null);

            if (null == _saveDialogResult)
                return;
            var studyViewModel = mainViewModel.StudyViewModel;
            // Only a successful open copies the view model's dual-highlight mode into the shared
            // render support, records the file as recent and hides the start screen; a failed open
            // leaves the start screen shown.
            if (studyViewModel.OpenFile(studyPath))
            {
                LinePlotRenderSupport.DualHighlightMode = mainViewModel.DualHighlightMode;
                OpenStudyDlg.AddToMostRecentFiles(studyPath);
                DisplayStartScreen(false);
            }
           
        }

        /// <summary>
        /// Offers a copy effect only when files are being dragged; other data keeps the default
        /// effect.
        /// </summary>
        private void WindowDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Decides between opening a dropped study and importing dropped experiments. If any study
        /// file is dropped and the current study is unmodified, the first study opens without
        /// asking. If study and experiment files are mixed, a three-way prompt asks. If only study
        /// files are dropped, a yes/no prompt asks. If no study file is dropped, the answer stays
        /// No and every dropped file is imported.
        /// </summary>
        private void WindowDrop(object sender, DragEventArgs e)
        {
            var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames == null) return;
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null) return;
            var studyViewModel = mainViewModel.StudyViewModel;
            var dialogService = mainViewModel.DialogService;
            // Only the first matching study file is ever opened; any further study files in the
            // same drop are ignored on the Yes path.
            string firstStudyName = fileNames.FirstOrDefault(Study.IsMatchingExtension);
            DialogResponse answer = DialogResponse.No;
            var containsStudy = fileNames.Any(Study.IsMatchingExtension);
            var containsExp = fileNames.Any(Experiment.IsMatchingExtension);
            // Example: dropping a.ecod and b.ecod sets neither flag, so answer stays No and both
            // go to ShowStudy. Dropping one study file onto an unmodified study opens it with no
            // prompt.
            if (containsStudy && (!studyViewModel.IsModified()))
            {
                answer = DialogResponse.Yes;
            }
            else if (containsStudy && containsExp)
            {
                string firstStudyFileName = Path.GetFileName(firstStudyName);
                string message = "There is one or more EcoStudy file.\n\nChoose\n  'Yes' to close current file and open '" + firstStudyFileName +
                                 "'.\n  'No' to import experiment files (*.ecod).\n  'Cancel' to cancel this operation.";
                answer = dialogService.ShowMessage(message, Title, DialogButton.YesNoCancel, DialogImage.Exclamation);
            }
            else if (containsStudy)
            {
                string firstStudyFileName = Path.GetFileName(firstStudyName);
                string message = "There is one or more EcoStudy file. Would you like to close current file and open '" + firstStudyFileName + "'.\n";
                answer = dialogService.ShowMessage(message, Title, DialogButton.YesNo, DialogImage.Exclamation);
            }
            
            switch(answer)
            {
                // Closing the current study may itself prompt to save. A null _saveDialogResult
                // means that prompt was cancelled, so the cursor is restored and nothing is
                // opened.
                case DialogResponse.Yes:
                    Mouse.OverrideCursor = Cursors.AppStarting;
                    OnCloseStudy(null, null);
                    if (null == _saveDialogResult)
                    {
                        Mouse.OverrideCursor = null;
                        break;
                    }
                    if (studyViewModel.OpenFile(firstStudyName))
                    {
                        OpenStudyDlg.AddToMostRecentFiles(firstStudyName);
                        LinePlotRenderSupport.DualHighlightMode = mainViewModel.DualHighlightMode;
                    }
                    // Runs whether or not OpenFile succeeded, so the list selection, tab display
                    // and start screen are refreshed either way.
                    SelectAllExperiments();
                    DisplayTabSelection();
                    DisplayStartScreen(false);
                    Mouse.OverrideCursor = null;
                    break;

                // The whole dropped list is handed over, so any study files mixed in are passed
                // along with the experiments.
                case DialogResponse.No:
                    Mouse.OverrideCursor = Cursors.AppStarting;
                    ShowStudy(fileNames);
                    DisplayStartScreen(false);
                    Mouse.OverrideCursor = null;
                    break;

                case DialogResponse.Cancel:
                    dialogService.ShowMessage("Nothing has been imported", Title, DialogButton.OK, DialogImage.Information);
                    break;
            }
        }

        /// <summary>
        /// Opens the path only when its extension marks it as a study. The experiment list, tab
        /// display and dropdown panel are refreshed in every case, including when the file was not
        /// a study or failed to open.
        /// </summary>
        private void OpenStudy(string studyPath)
        {
            if (Study.IsMatchingExtension(studyPath))
            {
                OpenEcosStudyFile(studyPath);
            }
            mainExperimentExpander.ExperimentListBox.SelectAll();
            DisplayTabSelection();
            dropdownPanel.UpdateControls(TabSelection);
        }
        
        /// <summary>
        /// Does nothing while the start screen is shown. Pending plate-layout text is committed
        /// before saving. A study that already has a file is saved in place, and one that has never
        /// been saved goes through Save As. AskToSaveStudy calls this with null arguments and then
        /// reads _saveDialogResult; on the in-place path that value keeps the true set by
        /// AskToSaveStudy.
        /// </summary>
        private void OnSaveStudy(object sender, ExecutedRoutedEventArgs args)
        {
            if (IsStartupScreenVisible)
            {
                return;
            }
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            UpdatePlateLayoutTextBoxes(mainViewModel);

            var studyViewModel = mainViewModel.StudyViewModel;

            if (studyViewModel.IsFileSaved)
            {
                // An analysis is requested before writing, when the plate layout changed, so the
                // saved file carries results for the current layout.
                mainViewModel.SendAnalysisRequestIfPlateLayoutChanged();
                studyViewModel.SaveFile();
                OpenStudyDlg.AddToMostRecentFiles(studyViewModel.StudyFilePath);
                return;
            }
            OnSaveAsStudy(sender, args);
        }
        
        /// <summary>
        /// Shows the save dialog before anything else. A cancel leaves _saveDialogResult null and
        /// returns before text boxes are flushed. The file is written only when the chosen name has
        /// the study extension, but the folder is remembered whenever the dialog is confirmed.
        /// </summary>
        private void OnSaveAsStudy(object sender, ExecutedRoutedEventArgs args)
        {
            if (IsStartupScreenVisible)
            {
                return;
            }
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            SaveFileDialog dlg = DisplaySaveFileDialog(Study.FileExtension, Study.FileFilter);

            if (!_saveDialogResult.GetValueOrDefault())
                return;

            UpdatePlateLayoutTextBoxes(mainViewModel);

            string filename = dlg.FileName;

            if (Study.IsMatchingExtension(filename))
            {
                mainViewModel.SendAnalysisRequestIfPlateLayoutChanged();
                SaveStudyFileEcos(filename);
            }

            // Save document
            Eco.Model.Properties.Settings.Default.LastSaveFolder = Path.GetDirectoryName(filename);
            // The folder is kept in the model's settings so DisplaySaveFileDialog can start there
            // next time.
            Eco.Model.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts in the last save folder. It falls back to the user's Personal folder when that
        /// setting is empty or the folder no longer exists. The dialog result goes into
        /// _saveDialogResult, with false turned into null, so callers treat null as the one
        /// "cancelled" value.
        /// </summary>
        private SaveFileDialog DisplaySaveFileDialog(string defaultExt, string filter)
        {
            string studyPath = Eco.Model.Properties.Settings.Default.LastSaveFolder;
            if (string.IsNullOrEmpty(studyPath))
            {
                studyPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            var directoryInfo = new DirectoryInfo(studyPath);
            if (!directoryInfo.Exists)
            {
                studyPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            var dlg = new SaveFileDialog
                          {
                              InitialDirectory = studyPath,
                              DefaultExt = defaultExt,
                              Filter = filter
                          };

            _saveDialogResult = dlg.ShowDialog();

            if (!_saveDialogResult.GetValueOrDefault())
            {
                _saveDialogResult = null;
            }
            return dlg;
        }
        
        /// <summary>
        /// Writes the study to the given path through the study view model and records the path in
        /// the recent-files list.
        /// </summary>
        private void SaveStudyFileEcos(string filename)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            var studyViewModel = mainViewModel.StudyViewModel;
            studyViewModel.SaveFileAs(filename);
            Eco.View.Dialogs.OpenStudyDlg.AddToMostRecentFiles(filename);
        }

        /// <summary>
        /// Reads the default value of the htmlfile open command in HKEY_CLASSES_ROOT and splits it
        /// on double quotes. It takes element 1, the text between the first pair of quotes.
        /// Example: a value of "C:\Apps\browser.exe" -- "%1" yields C:\Apps\browser.exe. The key
        /// must exist and its value must start with a quoted path for this to return.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string browserPath;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"htmlfile\shell\open\command", false))
            {
                // ReSharper disable PossibleNullReferenceException
                browserPath = ((string)key.GetValue(null, null)).Split('"')[1];
                // ReSharper restore PossibleNullReferenceException
            }
            return browserPath;
        }
        
        /// <summary>
        /// Passed as the only command-line argument to the browser found by GetDefaultBrowserPath.
        /// </summary>
        private const string SUPPORT_URL = "http://www.product-support.example/support";
                
        /// <summary>
        /// Starts the default browser as a separate process, pointing it at the support address.
        /// </summary>
        private void OnHelpSupport(object sender, ExecutedRoutedEventArgs args)
        {
            var process = new Process
            {
                StartInfo = { FileName = GetDefaultBrowserPath(), Arguments = SUPPORT_URL }
            };
            process.Start();
        }
        
        private void OnHelpAbout(object sender, ExecutedRoutedEventArgs args)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            // Mixing the string "." and the char '.' still yields the same text, because every
            // part is concatenated onto a string.
            string ecoVersion = version.Major + "." + version.Minor + '.' + version.Build;

            var dlg = new AboutDlg
            {
                EcoVersion = ecoVersion,
                EcoComputer = Environment.MachineName,
                Owner = this,
                ShowInTaskbar = false
            };
            dlg.ShowDialog();
        }

        private const string HELP_URL = @"file://{0}/Help/Default.htm";

        /// <summary>
        /// Opens the local help page in the default browser, which gets the formatted file address
        /// as its argument.
        /// </summary>
        private void OnHelpEcoStudy(object sender, ExecutedRoutedEventArgs args)
        {
            var process = new Process
            {
                StartInfo = { FileName = GetDefaultBrowserPath(), Arguments = string.Format(HELP_URL, Directory.GetCurrentDirectory()) }
            };
            process.Start();
        }

        /// <summary>
        /// Lets the user pick one or more experiment files. A cancel does nothing; the chosen files
        /// are added through ShowStudy.
        /// </summary>
        private void OnAddFileToStudy(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = Experiment.FileExtension,
                Filter = Experiment.FileFilter,
                Multiselect = true
            };
            bool? dialogResult = dlg.ShowDialog();

            if (!dialogResult.GetValueOrDefault())
                return;

            ShowStudy(dlg.FileNames);
        }

        /// <summary>
        /// Rebuilds the study with the given experiment files added, with rendering suspended
        /// during the rebuild. On success it hides the start screen, records the files, turns
        /// rendering back on and selects every experiment. If any experiment reports itself
        /// modified it jumps to the Plate Layout tab, then refreshes the tab display, dropdowns and
        /// assay list. On failure it only turns rendering back on.
        /// </summary>
        private void ShowStudy(string[] fileNames)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            mainViewModel.GraphViewModel.CanRender = false;
            if (mainViewModel.StudyViewModel.RecreateViewModelWithAddedFiles(fileNames))
            {
                DisplayStartScreen(false);
                StartupViewModel.Current.AddToMostRecentFiles(fileNames);
                mainViewModel.GraphViewModel.CanRender = true;
                SelectAllExperiments();
                mainExperimentExpander.experimentExpander.IsExpanded = true;
                // Modified experiments send the user to the Plate Layout tab, where
                // DisplayTabSelection then runs its empty-plate and dye-conflict checks.
                if (mainViewModel.Study.AllExperiments.Any(experiment => experiment.Modified))
                {
                    tabPlateLayout.IsSelected = true;
                    tabPlateLayout.Focus();
                }
                DisplayTabSelection();
                dropdownPanel.UpdateControls(TabSelection);
                plateLayout.UpdateAssayListBaseOnStudyType(mainViewModel);
                LinePlotRenderSupport.DualHighlightMode = mainViewModel.DualHighlightMode;
            }
            else
            {
                mainViewModel.GraphViewModel.CanRender = true;
            }
        }

        /// <summary>
        /// Removes experiments after a yes/no confirmation. On the Plate Layout tab the target is
        /// the experiment shown there; on other tabs it is every experiment selected in the list.
        /// IsBusy is raised while the study is rebuilt, and the start screen returns if nothing is
        /// left.
        /// </summary>
        private void OnRemoveFileFromStudy(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null || mainViewModel.Study.IsEmpty)
            {
                return;
            }

            // On the Plate Layout tab only the experiment shown in the layout is removed, even if
            // several are selected in the list.
            IList<string> fileNameList = tabPlateLayout.IsSelected 
                ? new List<string> { mainViewModel.PlateViewModel.CurrentSelectedExperiment.Name }
                : GetSelectedExperiments();

            if (fileNameList.Count == 0)
            {
                return;
            }

			var sb = new StringBuilder();
            // The message lists each file name on its own indented line after the question.
            sb.Append(StringUtility.Pluralize("Are you sure you want to remove the selected file{0}?\n\n  ", fileNameList.Count, "s"));
		    sb.Append(string.Join("\n  ", fileNameList.ToArray()));

            DialogResponse answer = mainViewModel.DialogService.ShowMessage(sb.ToString(), Title, DialogButton.YesNo, DialogImage.Question);
            if (answer == DialogResponse.Yes)
            {
                mainViewModel.IsBusy = true;
                mainViewModel.StudyViewModel.RecreateViewModelWithoutTheseFiles(fileNameList);
                dropdownPanel.UpdateControls(TabSelection);
                mainViewModel.IsBusy = false;
                if (mainViewModel.Study.IsEmpty)
                {
                    DisplayStartScreen(true);
                }
            }
        }
        
        /// <summary>
        /// Removes the experiment chosen in the plate-layout combo box, found by name in the visual
        /// tree. While its drop-down is open, the highlighted entry is removed rather than the
        /// committed selection.
        /// </summary>
        private void OnRemovePlateFileFromStudy(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            var experimentCombo = this.FindVisualChild<PlateLayoutComboBox>("experimentCombobox");
            if (experimentCombo != null)
            {
                mainViewModel.PlateViewModel.RemoveFile(experimentCombo.IsDropDownOpen ? experimentCombo.HighlightedItemEx as Experiment : experimentCombo.SelectedItem as Experiment);
            }
        }

        /// <summary>
        /// Enables plate-file removal only when a plate view model exists and it allows removal.
        /// Handled is set so the query stops here.
        /// </summary>
        private void OnCanShowRemovePlateFile(object sender, CanExecuteRoutedEventArgs args)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null || mainViewModel.PlateViewModel == null )
            {
                args.Handled = args.CanExecute = false;
                return;
            }
            args.Handled = args.CanExecute = mainViewModel.PlateViewModel.CanRemoveFile();
        }

        /// <summary>
        /// Returns the view model's own collection of selected names, not a copy. Without a view
        /// model it returns a new empty list.
        /// </summary>
        private IList<string> GetSelectedExperiments()
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return new List<string>();
            }
            return mainViewModel.SelectedExperimentNames;
        }

        #region Select all experiments.

        /// <summary>
        /// Command-bound entry point for selecting all experiments.
        /// </summary>
        void OnSelectAllExperiments(object sender, ExecutedRoutedEventArgs args)
        {
            this.SelectAllExperiments();
        }
        /// <summary>
        /// Messenger-bound entry point. It also copies the view model's dual-highlight mode into
        /// the shared render support before reselecting.
        /// </summary>
        void OnSelectAllExperiments(SelectAllExperiments obj)
        {
            var mainViewModel = DataContext as MainViewModel;
            LinePlotRenderSupport.DualHighlightMode = mainViewModel.DualHighlightMode;
            SelectAllExperiments();
        }
        /// <summary>
        /// The Melt tab is usable only when the updated thermal profile has a melt stage.
        /// </summary>
        private void OnUpdateThermalProfile(UpdateThermalProfile obj)
        {
            tabMelt.IsEnabled = obj.HasMelt;
        }
        /// <summary>
        /// Unselecting before selecting makes the list box raise SelectionChanged even when every
        /// item was already selected. ExperimentListboxSelectionChanged then re-applies the filter
        /// and well-table row selection.
        /// </summary>
        private void SelectAllExperiments()
        {
            mainExperimentExpander.ExperimentListBox.UnselectAll();
            mainExperimentExpander.ExperimentListBox.SelectAll();           
        }

        /// <summary>
        /// Allowed only for a non-empty study and never on the Plate Layout tab, where the
        /// experiment list is hidden.
        /// </summary>
        void OnCanSelectAllExperiments(object sender, CanExecuteRoutedEventArgs args)                                   
        {
            bool enable = false;
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel != null && mainViewModel.Study != null && !mainViewModel.Study.IsEmpty && !tabPlateLayout.IsSelected)
            {
                enable = true;
            }
            args.Handled = args.CanExecute = enable;
        }

        #endregion Select all experiments.

        #region Export Plate Template Command Handlers.

        /// <summary>
        /// Broadcasts LostFocus before the dialog opens, so handlers of that message act before the
        /// dialog takes focus. The template is exported only for a confirmed dialog, using its path
        /// and experiment choice.
        /// </summary>
        void OnExportPlateTemplate(object sender, ExecutedRoutedEventArgs args)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            Messenger.Default.Send(new LostFocus());

            var dlg = new ExportPlateTemplateDlg(mainViewModel)
            {
                Owner = this,
                ShowInTaskbar = false
            };
            bool? dialogResult = dlg.ShowDialog();

            if (!dialogResult.GetValueOrDefault())
                return;

            mainViewModel.PlateTemplateViewModel.Export(dlg.ExportFilePath, dlg.SelectedExperiments);
        }

        /// <summary>
        /// Export of a plate template needs a loaded, non-empty study.
        /// </summary>
        void OnCanExportPlateTemplate(object sender, CanExecuteRoutedEventArgs args)
        {
            bool enable = false;
            var mainViewModel = DataContext as MainViewModel;
            if(mainViewModel != null && mainViewModel.Study != null && !mainViewModel.Study.IsEmpty)
            {
                enable = true;
            }
            args.Handled = args.CanExecute = enable;
        }

        /// <summary>
        /// Imports a plate template from a CSV file. It does nothing if the dialog is cancelled or
        /// the chosen file no longer exists.
        /// </summary>
        void OnImportPlateTemplate(object sender, ExecutedRoutedEventArgs args)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            Messenger.Default.Send(new LostFocus());

            var dialog = new OpenFileDialog { DefaultExt = ".csv", Filter = "Eco Plate Template documents (*.csv)|*.csv" };
            bool? result = dialog.ShowDialog();

            if (result.GetValueOrDefault())
            {
                if(File.Exists(dialog.FileName))
                {
                    mainViewModel.PlateTemplateViewModel.Import(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Import is offered only on the Plate Layout tab of a non-empty study, since the template
        /// fills that layout.
        /// </summary>
        void OnCanImportPlateTemplate(object sender, CanExecuteRoutedEventArgs args)
        {
            bool enable = false;
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel != null && mainViewModel.Study != null && !mainViewModel.Study.IsEmpty &&  tabPlateLayout.IsSelected)
            {
                enable = true;
            }
            args.Handled = args.CanExecute = enable;
        }

        #endregion Export Plate Template Command Handlers.

        #region Methods

        /// <summary>
        /// Hides all five tables, then chooses one by study kind in a fixed priority: Rq, HRM,
        /// genotyping (multi-read or single-read), then the general table. The chosen table is made
        /// visible only where it belongs, not on Plate Layout. The HRM table shows only on
        /// Amplification or Result, because the Melt tab uses the second plot grid. The table is
        /// returned even when left hidden.
        /// </summary>
        private WellTableBase GetSpecificWellTable(Study study)
        {
            wellTable1.Visibility = wellTable2.Visibility = wellTable3.Visibility = wellTable4.Visibility = wellTable5.Visibility = Visibility.Hidden;
            if (study.IsRq)
            {
                if(!tabPlateLayout.IsSelected)
                {
                    wellTable2.Visibility = Visibility.Visible;
                }
                return wellTable2;
            }
            if (study.IsHrm)
            {
                if (tabAmplification.IsSelected || tabResult.IsSelected)
                {
                    this.wellTable3.Visibility = Visibility.Visible;
                }
                return wellTable3;
            }
            if (study.IsGenotyping)
            {
                if (!study.IsSingleReadGtExperimentStudy)
                {
                    if (!tabPlateLayout.IsSelected)
                    {
                        wellTable4.Visibility = Visibility.Visible;
                    }
                    return wellTable4;
                }
                if (!tabPlateLayout.IsSelected)
                {
                    wellTable5.Visibility = Visibility.Visible;
                }
                return wellTable5;
            }
            if (!tabPlateLayout.IsSelected)
            {
                wellTable1.Visibility = Visibility.Visible;
            }
            return wellTable1;
        }

        /// <summary>
        /// Forwards a single-well redraw request to the plate layout control.
        /// </summary>
        private void OnRenderWell(RenderWell renderWell)
        {
            plateLayout.RenderWell(renderWell.Well);
        }

        /// <summary>
        /// Mirrors list selection into each Experiment's IsSelected and the view model's name list,
        /// handling removals before additions. Names are the key, so an added name already present
        /// is not added twice. It then filters and sets _listSelectionChanged, so the mouse-up
        /// handler that follows the click does not repeat the work.
        /// </summary>
        private void ExperimentListboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            foreach (Experiment experiment in e.RemovedItems)
            {
                experiment.IsSelected = false;
                mainViewModel.SelectedExperimentNames.Remove(experiment.Name);
            }
            
            foreach (Experiment experiment in e.AddedItems)
            {
                experiment.IsSelected = true;
                if (!mainViewModel.SelectedExperimentNames.Contains(experiment.Name))
                {
                    mainViewModel.SelectedExperimentNames.Add(experiment.Name);
                }
            }

            mainViewModel.ApplyFilter();
            _listSelectionChanged = true;

            //To avoid "8003000E Object variable or With block variable not set" in MC95,
            //this sort explicit function need to be called again.
            wellTable.SelectRowsByExperiments(mainViewModel.SelectedExperimentNames);

        }
        
        /// <summary>
        /// Entry point when a tab gets focus or a study is opened. An empty study is reported and
        /// forced onto Plate Layout. Otherwise plate-layout visibility follows the selected tab,
        /// then the empty-plate and dye-conflict checks run, and only a study that passes both
        /// reaches DisplaySpecificTabSelection.
        /// </summary>
        private void DisplayTabSelection()
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            if (mainViewModel.Study.IsEmpty)
            {
                DisplayMessageAndSwitchToPlateLayout(mainViewModel, "Please load at least one experiment into the study.", "Wells Undefined");
                return;
            }

            SetPlateLayoutVisibility(tabPlateLayout.IsSelected);
            if (!IsValidConditions(mainViewModel))
            {
                return;
            }

            DisplaySpecificTabSelection(mainViewModel);
        }

        /// <summary>
        /// Same as DisplayTabSelection but without the empty-study check and the initial visibility
        /// step. It is used for the UpdateTabDisplay message.
        /// </summary>
        private void DisplayTabSelection2()
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            if (!IsValidConditions(mainViewModel))
            {
                return;
            }

            DisplaySpecificTabSelection(mainViewModel);
        }

        /// <summary>
        /// Shows the selected tab's content. When arriving from Plate Layout it first commits typed
        /// values and requests analysis if the layout changed; a change reselects all experiments.
        /// Plate Layout itself just shows the layout and marks the flag. Melt and Result reduce the
        /// selection to one assay or marker. Then the graph, visibility and dropdowns are
        /// refreshed, and the HRM Melt tab gets its second dropdown panel.
        /// </summary>
        private void DisplaySpecificTabSelection(MainViewModel mainViewModel)
        {
            // Starts disabled; UpdateCurrentGraph enables it again for tabs and studies that allow
            // the lasso.
            mainViewModel.IsLassoButtonEnabled = false;
            // Cleared before flushing so this step runs once per departure from Plate Layout.
            if (_isFromPlateLayoutTab)
            {
                // Update plate layout with text boxes that lost focus.
                _isFromPlateLayoutTab = false;
                UpdatePlateLayoutTextBoxes(mainViewModel);

                if (mainViewModel.SendAnalysisRequestIfPlateLayoutChanged())
                {
                    SelectAllExperiments();
                }
            }

            if (tabPlateLayout.IsSelected)
            {
                SetPlateLayoutVisibility(true);
                _isFromPlateLayoutTab = true;
                return;
            }

            if (tabMelt.IsSelected || tabResult.IsSelected)
            {
                UpdateAssayMarkerSelection(mainViewModel);
                // A filtered genotyping view is put back to showing both alleles on these tabs.
                if (mainViewModel.Study.IsGenotyping && mainViewModel.GenotypingViewModel.IsFiltered)
                {
                    dropdownPanel.AlleleCombo.SelectedValue = "Both";
                }

            }

            UpdateCurrentGraph(mainViewModel);
            SetPlateLayoutVisibility(false);
            dropdownPanel.SetStudy(mainViewModel.Study);
            dropdownPanel.UpdateControls(TabSelection);
            
              
            if (mainViewModel.Study.IsHrm && tabMelt.IsSelected)
            {
                dropdownPanel2.SetStudy(mainViewModel.Study);
                // The second panel is set up for melt results, matching the second graph shown
                // only on the HRM Melt tab.
                dropdownPanel2.UpdateControls(TabType.MeltResult);
               
            }

        }

        /// <summary>
        /// Calls the lost-focus handlers of the assay, sample and standards setup controls
        /// directly. This commits text the user typed but never left, so saves, dialogs and
        /// analyses see it.
        /// </summary>
        private static void UpdatePlateLayoutTextBoxes(MainViewModel mainViewModel)
        {
            AssaySetupCtrl.AssayTextBoxLostFocus(mainViewModel, null);
            SampleSetupCtrl.SampleTextBoxLostFocus(mainViewModel, null);
            StandardsSetupCtrl.ValidateStandardQuantity(mainViewModel, null);
        }

        /// <summary>
        /// The empty-plate check runs first. The dye-conflict check runs only when no plate is
        /// empty, so at most one warning appears.
        /// </summary>
        private bool IsValidConditions(MainViewModel mainViewModel)
        {
            if (IsDisplayedEmptyPlateMessage(mainViewModel) || IsDisplayedDyeConflictMessage(mainViewModel))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Warns when any experiment has no defined well. A single-experiment study gets a short
        /// message; otherwise the affected file names are listed, indented by 10.
        /// </summary>
        private bool IsDisplayedEmptyPlateMessage(MainViewModel mainViewModel)
        {
            List<string> fileNameList;
            if (mainViewModel.Study.HasEmptyPlates(out fileNameList))
            {
                string message;
                if (mainViewModel.Study.IsSingleExperimentStudy)
                {
                    message = "Please define at least one well in the plate layout of the study.";
                }
                else
                {
                    message = "Please define at least one well in the following plate layout(s) of the study:" + StringUtility.Indentation(fileNameList, 10);
                }
                DisplayMessageAndSwitchToPlateLayout(mainViewModel, message, "Wells Undefined");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Warns about reporter dye conflicts in the same way as the empty-plate warning and
        /// returns true after switching to Plate Layout.
        /// </summary>
        private bool IsDisplayedDyeConflictMessage(MainViewModel mainViewModel)
        {
            List<string> conflictExperimentNames;
            if (mainViewModel.Study.HasDyeConflict(out conflictExperimentNames))
            {
                string message;
                if (mainViewModel.Study.IsSingleExperimentStudy)
                {
                    message = "Please correct reporter dye conflicts in the Plate Layout in order to complete Analysis.";
                }
                else
                {
                    message = "Please correct reporter dye conflicts in the Plate Layout for the following experiment(s):" + StringUtility.Indentation(conflictExperimentNames, 10);
                }
                DisplayMessageAndSwitchToPlateLayout(mainViewModel, message, "Reporter Dye Conflict");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the experiment list, splitter, both plot grids, the current well table and the
        /// plate layout before the message box, so stale content is not shown behind it. It then
        /// shows and selects Plate Layout and sets the flag so the next tab change flushes layout
        /// edits.
        /// </summary>
        private void DisplayMessageAndSwitchToPlateLayout(MainViewModel mainViewModel, string message, string title)
        {
            // Reading wellTable here re-runs the table choice before that table is hidden along
            // with the rest.
            mainExperimentExpander.Visibility = splitterBar.Visibility = plotGrid.Visibility = plotGrid2.Visibility
                = wellTable.Visibility = plateLayout.Visibility = Visibility.Hidden;
            mainViewModel.DialogService.ShowMessage(message, title, DialogButton.OK, DialogImage.Warning);
            SetPlateLayoutVisibility(true);
            tabPlateLayout.IsSelected = true;
            _isFromPlateLayoutTab = true;
        }

        /// <summary>
        /// Sets the Result tab's graph by study kind, checked in the order standard curve, Rq, HRM,
        /// genotyping. Only the first two disable the lasso, and the next two enable it. Any other
        /// study gets the delta-R amplification plot and keeps the lasso state it had.
        /// </summary>
        private void SetResultTab()
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            if (!tabResult.IsSelected) return;

            if (mainViewModel.Study.IsStdCurve)
            {
                mainViewModel.IsLassoButtonEnabled = false;
                mainViewModel.GraphViewModel.SetCurrentGraphType(GraphType.Result);
            }
            else if (mainViewModel.Study.IsRq)
            {
                mainViewModel.IsLassoButtonEnabled = false;
                mainViewModel.GraphViewModel.SetRqPlotAndGraphType();
            }
            else if (mainViewModel.Study.IsHrm)
            {
                mainViewModel.IsLassoButtonEnabled = true;
                mainViewModel.GraphViewModel.SetDerivativeMeltPlotType();
            }
            else if (mainViewModel.Study.IsGenotyping)
            {
                mainViewModel.IsLassoButtonEnabled = true;
                mainViewModel.GraphViewModel.SetClusterPlotType();
            }
            else
            {
                mainViewModel.GraphViewModel.SetCurrentGraphType(GraphType.AmplificationPlotDeltaR);
            }
        }

        /// <summary>
        /// Swaps between the plate layout and the analysis area. The second plot grid is hidden
        /// when the layout shows but not shown again here; mainTabControl_SelectionChanged does
        /// that for the HRM Melt tab. Well tables are touched only once _wellTable has been set. On
        /// the HRM Melt tab the table stays hidden.
        /// </summary>
        private void SetPlateLayoutVisibility(bool isVisible)
        {
            if (isVisible)
            {
                mainExperimentExpander.Visibility = splitterBar.Visibility = plotGrid.Visibility =
                    plotGrid2.Visibility = Visibility.Hidden;
                plateLayout.Visibility = Visibility.Visible;
            }
            else
            {
                mainExperimentExpander.Visibility = splitterBar.Visibility = plotGrid.Visibility = Visibility.Visible;
                plateLayout.Visibility = Visibility.Hidden;
            }

            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel != null && _wellTable != null)
            {
                if (isVisible)
                {
                    wellTable1.Visibility = wellTable2.Visibility = wellTable3.Visibility
                        = wellTable4.Visibility = wellTable5.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (!mainViewModel.Study.IsHrm || !tabMelt.IsSelected)
                    {
                        _wellTable.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Outcome of the latest save or close attempt. AskToSaveStudy sets it to true,
        /// DisplaySaveFileDialog sets it to true or null, and OnCloseStudy sets it to null on
        /// cancel. Open and close paths treat null as "stop".
        /// </summary>
        private Nullable<bool> _saveDialogResult;
        /// <summary>
        /// True while Plate Layout is the current view. DisplaySpecificTabSelection uses it to
        /// flush layout edits once on leaving, and tabPlateLayout_GotFocus uses it to initialise
        /// the tab once on arrival.
        /// </summary>
        private bool _isFromPlateLayoutTab;
        /// <summary>
        /// Set by the list's selection handler and cleared by the next left mouse-up. A click that
        /// changed the selection is not processed twice.
        /// </summary>
        private bool _listSelectionChanged;

        #endregion Methods

        #region Window Event Handlers

        /// <summary>
        /// Runs the close-study flow, which may ask to save. Closing is cancelled when that prompt
        /// or its Save As dialog is cancelled. Messenger registrations are dropped only when the
        /// window is really closing, so a kept-open window still receives messages.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            OnCloseStudy(null, null);
            e.Cancel = (null == _saveDialogResult);
            if (!e.Cancel)
                Messenger.Default.Unregister(this);
            _log.Debug("Eco data analysis application closing.");
        }

        /// <summary>
        /// Persists the view project's settings; the model's and export settings are saved where
        /// they change.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            Eco.View.Properties.Settings.Default.Save();
        }

        #endregion Window Event Handlers

        #region Close Study Command Handlers

        /// <summary>
        /// Asks to save if the study is modified, and a cancel leaves everything as it was.
        /// Otherwise the study is closed, the graph is reset, the dropdown panel is refreshed, the
        /// Plate Layout tab is selected and the start screen is shown.
        /// </summary>
        private void OnCloseStudy(object sender, ExecutedRoutedEventArgs args)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            // Ask user to save before closing
            DialogResponse ans = AskToSaveStudy(mainViewModel, "Do you want to save the existing study?");
            if(DialogResponse.Cancel == ans)
            {
                _saveDialogResult = null; // If current file failed to be closed, the file shouldn't be opened.
                return;
            }

            mainViewModel.StudyViewModel.CloseStudy();
            ecoGraph.Reset();

            dropdownPanel.UpdateControls(TabSelection);
            mainTabControl.SelectedItem = tabPlateLayout;
            DisplayStartScreen(true);
        }

        /// <summary>
        /// Swaps the start screen and the main dock panel, reloading the start screen's lists when
        /// it appears. When hiding it, focus goes to the plate layout's experiment combo box with
        /// its drop-down opened.
        /// </summary>
        public void DisplayStartScreen(bool showScreen)
        {
            if (showScreen)
            {
                StartupViewModel.Current.RefreshLists();
            }
            startupScreen.Visibility = showScreen ? Visibility.Visible : Visibility.Collapsed;
            MainDockPanel.Visibility = showScreen ? Visibility.Collapsed : Visibility.Visible;

            if (!showScreen)
            {
                plateLayout.experimentCombobox.Focus();
                plateLayout.experimentCombobox.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// True while the start screen is showing; the save commands return early then.
        /// </summary>
        public bool IsStartupScreenVisible => startupScreen.Visibility == Visibility.Visible;

        #endregion Close Study Command Handlers

        #region Close Application Command Handlers

        /// <summary>
        /// Closing the window goes through WindowClosing, so an unsaved study still gets the save
        /// prompt.
        /// </summary>
        private void OnCloseApp(object sender, ExecutedRoutedEventArgs args)
        {
            this.Close();
        }

        /// <summary>
        /// Exit is always available.
        /// </summary>
        private void OnCanCloseApp(object sender, CanExecuteRoutedEventArgs args)
        {
            args.Handled = args.CanExecute = true;
        }

        #endregion Close Application Command Handlers

        #region Methods

        /// <summary>
        /// Sets _saveDialogResult to true, then prompts only when the study is modified. Yes saves,
        /// and a save that did not complete turns the answer into Cancel. Cancel is returned at
        /// once. No, or an unmodified study, clears the well-table column filters and returns Ok.
        /// Example: a never-saved study, answer Yes, Save As dialog cancelled makes
        /// _saveDialogResult null and the result Cancel.
        /// </summary>
        internal DialogResponse AskToSaveStudy(MainViewModel mainViewModel, string message)
        {
            _saveDialogResult = true;
            if (mainViewModel.StudyViewModel.IsModified())
            {
                var dialogService = mainViewModel.DialogService;
                DialogResponse answer = dialogService.ShowMessage(message, Title, DialogButton.YesNoCancel,
                                                                  DialogImage.Information);
                if (answer == DialogResponse.Yes)
                {
                    OnSaveStudy(null, null);
                    if (!_saveDialogResult.GetValueOrDefault())
                    {
                        return DialogResponse.Cancel;
                    }
                    // The save call already records the path, so this adds the same entry again
                    // after a successful save.
                    OpenStudyDlg.AddToMostRecentFiles(mainViewModel.StudyViewModel.StudyFilePath);
                }
                else if (answer == DialogResponse.Cancel)
                {
                    return answer;
                }
            }
            ResetColumnFilters();
            return DialogResponse.Ok;
        }

        /// <summary>
        /// Runs the clear-filter command attached to the current well table's grid, if one is
        /// attached. Reading wellTable here also re-runs table visibility.
        /// </summary>
        internal void ResetColumnFilters()
        {
            var command = DataGridFilterLibrary.DataGridExtensions.GetClearFilterCommand(wellTable.WellTable);
            if (command == null) return;

            command.Execute(null);
        }

        #endregion Methods

        #region Analysis Settings Command Handlers

        /// <summary>
        /// Commits typed plate-layout values before the modal settings dialog so it works on
        /// current data.
        /// </summary>
        private void OnAnalysisSettings(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            UpdatePlateLayoutTextBoxes(mainViewModel);
            
            var dlg = new AnalysisSettingsDlg(mainViewModel)
                          {
                              Owner = this,
                              ShowInTaskbar = false
                          };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Without a view model CanExecute keeps its default of false. Otherwise it needs a study
        /// with a type that is not a single-read genotyping study.
        /// </summary>
        private void OnCanAnalyzeSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = mainViewModel.Study != null && null != mainViewModel.Study.StudyType && !mainViewModel.Study.IsSingleReadGtExperimentStudy;
        }

        #endregion Analysis Settings Command Handlers

        #region Control Types Command Handlers

        /// <summary>
        /// Opens the modal control-types dialog for the current view model.
        /// </summary>
        private void OnControlTypes(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            var dlg = new ControlTypesDlg(mainViewModel)
                          {
                              Owner = this,
                              ShowInTaskbar = false
                          };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Control types apply only to HRM and genotyping studies.
        /// </summary>
        private void OnCanControlTypes(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = mainViewModel.Study != null && mainViewModel.Study.StudyType != null && (mainViewModel.Study.IsHrm || mainViewModel.Study.IsGenotyping);
        }

        #endregion Control Types Command Handlers

        #region Set/Reset Wells As Plate Control Event Handlers

        /// <summary>
        /// Clears the current well table's column filters when a view model is present.
        /// </summary>
        private void OnClearFilters(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel != null)
            {
                ResetColumnFilters();
            }
        }

        /// <summary>
        /// Filters can be cleared whenever the study has data.
        /// </summary>
        private void OnCanClearFilters(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = !mainViewModel.Study.IsEmpty;
        }

        /// <summary>
        /// When wells are coloured by call, a call change alters colours, so both graph view
        /// updates run before redrawing. With any other colouring only the redraw happens.
        /// </summary>
        private void UpdateGraphByCallColor(MainViewModel mainViewModel)
        {
            if (mainViewModel.GraphViewModel.CurrentColorSelection == ColorBy.Call)
            {
                mainViewModel.GraphViewModel.Update();
                mainViewModel.GraphViewModel.Update2();
            }
            ecoGraph.RenderSupport.Render(mainViewModel.GraphViewModel.GraphInfo);
        }

        /// <summary>
        /// Marks one well as plate control; the parameter must be a Well. Excluded wells are
        /// refused with an error. After a successful set, the study re-flags experiments that still
        /// lack a plate control.
        /// </summary>
        private void OnSetPlateControl(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }

            var well = e.Parameter as Well;
            if (well == null)
            {
                return;
            }

            if (well.Excluded)
            {
                mainViewModel.DialogService.ShowMessage("Excluded wells could not be set as PlateControl.", 
                    Title, DialogButton.OK, DialogImage.Error);
                return;
            }

            mainViewModel.PlateViewModel.SetPlateControl(well);
            mainViewModel.Study.FlagNoPlateControlExperiments();
        }

        /// <summary>
        /// A Well parameter resets just that well. Without one, every selected well in the plate
        /// view has its plate-control flag cleared.
        /// </summary>
        private void OnResetPlateControl(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            var eventWell = e.Parameter as Well;
            if(eventWell != null)
            {
                mainViewModel.SetPcIndividualWell(eventWell, false);
                return;
            }
            mainViewModel.SetPcWells(mainViewModel.PlateViewModel.SelectedWells, false);
        }

        /// <summary>
        /// An HRM study that already holds data accepts no more files; an empty study or any other
        /// kind always does.
        /// </summary>
        private void OnCanAddFileToStudy(object sender, CanExecuteRoutedEventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            if (!mainViewModel.Study.IsEmpty && mainViewModel.Study.IsHrm)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// Removal needs a non-empty study and something to remove: either names selected in the
        /// list or an experiment shown in the plate layout.
        /// </summary>
        private void OnCanRemoveFileFromStudy(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;

            if (mainViewModel == null)
            {
                return;
            }

            if (mainViewModel.Study.IsEmpty || (mainViewModel.SelectedExperimentNames.Count == 0 && null == mainViewModel.PlateViewModel.CurrentSelectedExperiment))
            {
                e.Handled = e.CanExecute = false;
                return;
            }
            e.Handled = e.CanExecute = true;
        }

        /// <summary>
        /// The command parameter is cast straight to Well and the plate view model decides whether
        /// it may become a plate control.
        /// </summary>
        private void OnCanSetPlateControl(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = mainViewModel.PlateViewModel.IsPlateControlAllow((Well)e.Parameter);
        }

        /// <summary>
        /// With a Well parameter the check is for that well; otherwise it covers the plate's
        /// selected wells.
        /// </summary>
        private void OnCanResetPlateControl(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            if (e.Parameter is Well)
            {
                e.CanExecute = mainViewModel.PlateViewModel.IsResetPlateControlAllow(e.Parameter as Well);
                return;
            }
            e.CanExecute = mainViewModel.PlateViewModel.IsResetPlateControlAllow(mainViewModel.PlateViewModel.SelectedWells);
        }

        #endregion Set/Reset Wells As Plate Control Event Handlers
        
        /// <summary>
        /// Maximises once the window's native handle exists, before it is first shown.
        /// </summary>
        private void WindowSourceInitialized(object sender, EventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        #region Exclude/Include Wells Event Handlers

        /// <summary>
        /// Exclusion is always offered; OnExcludeWells decides what actually happens.
        /// </summary>
        private void OnCanExecuteExcludeWells(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Excludes one well or the selected wells, asking first when plate controls are involved.
        /// The plate-control state is read beforehand. On a master plate, excluding the last plate
        /// control removes plate-control assignments across the whole study. The well table's graph
        /// and status are refreshed afterwards.
        /// </summary>
        private void OnExcludeWells(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            bool hasPlateControlStatus = mainViewModel.PlateViewModel.CurrentSelectedExperiment.HasPlateControl;
            
            var well = e.Parameter as Well;
            if (well != null)
            {
                DialogResponse answer = DialogResponse.Yes;
                // Ordinary wells are excluded without a prompt; only a plate-control well asks for
                // confirmation.
                if (well.IsPlateControl)
                {
                    answer = mainViewModel.DialogService.ShowMessage("Are you sure you want to exclude Plate Control?", 
                        Title, DialogButton.YesNo, DialogImage.Asterisk);
                }

                if(answer == DialogResponse.Yes)
                {
                    mainViewModel.PlateViewModel.ExcludeWell(well);
                }
            }
            else
            {
                var pcWellNames = from item in mainViewModel.PlateViewModel.Wells
                                  where item.IsPlateControl && item.IsSelected
                                  select item.Name;
                // With no selected plate-control wells the answer stays Yes and all selected wells
                // are excluded without a prompt.
                DialogResponse answer = DialogResponse.Yes;
                if (pcWellNames.Any())
                {
                    var sb = new StringBuilder();
                    // Builds the confirmation text: the question, then a header, then the selected
                    // plate-control well names joined by commas.
                    sb.Append(StringUtility.Pluralize("Are you sure you want to exclude Plate Control{0}?\n", pcWellNames.Count(), "s"));
                    sb.Append(StringUtility.Pluralize("Selected Plate Control{0}: \n\n  ", pcWellNames.Count(), "s"));      // Selected Plate Controls:
                    sb.Append(string.Join(", ", pcWellNames));
                    sb.Append("\n");
                    answer = mainViewModel.DialogService.ShowMessage(sb.ToString(), Title, DialogButton.YesNoCancel, DialogImage.Asterisk);
                }

                switch(answer)
                {
                    case DialogResponse.Yes:
                        mainViewModel.PlateViewModel.ExcludeWell(mainViewModel.PlateViewModel.SelectedWells);
                        break;

                    // No still excludes the selected ordinary wells and keeps the plate controls;
                    // Cancel excludes nothing.
                    case DialogResponse.No:
                        var nonPlateControlList = mainViewModel.PlateViewModel.SelectedWells.Where(item => !item.IsPlateControl).ToList();
                        mainViewModel.PlateViewModel.ExcludeWell(nonPlateControlList);
                       break;
                }

            }

            // Fires only if the experiment had a plate control before this exclusion and has none
            // after it on a master plate.
            if (mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.IsMasterPlate && !mainViewModel.PlateViewModel.CurrentSelectedExperiment.HasPlateControl)
            {
                if (hasPlateControlStatus)
                {
                    mainViewModel.Study.UnassignAllPlateControl();
                }
            }

            wellTable.UpdateGraph();
            mainViewModel.UpdateWellTableStatus();
        }

        /// <summary>
        /// Re-includes the well given as parameter, then refreshes the graph and the table status.
        /// </summary>
        private void OnIncludeWells(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            mainViewModel.PlateViewModel.IncludeWell(e.Parameter as Well);
            wellTable.UpdateGraph();
            mainViewModel.UpdateWellTableStatus();
        }

        #endregion Exclude/Include Wells Event Handlers

        /// <summary>
        /// Caps the left column so the splitter and column 2's minimum width always fit, except
        /// during a drag. Example: a grid 1200 wide, a splitter 5 wide and a column 2 minimum of
        /// 300 give a cap of 1200 - 5 - 10 - 300 = 885.
        /// </summary>
        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (splitterBar.IsDragging == false)
            {
                mainGrid.ColumnDefinitions[0].MaxWidth = e.NewSize.Width - splitterBar.Width - 10 - mainGrid.ColumnDefinitions[2].MinWidth;
            }
        }

        /// <summary>
        /// Cancels the drag once it would push the left column past either limit. The graph and
        /// both maximise buttons are still made visible afterwards. This undoes a collapse left by
        /// MaximizeWellTableButtonClick.
        /// </summary>
        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            GridSplitter splitter = sender as GridSplitter;
            if (splitter == null)
                return;

            if (IsReachingBoundary(e))
            {
                splitterBar.CancelDrag();
                e.Handled = true;
            }

            if (graphViewBox.IsVisible == false)
            {
                graphViewBox.Visibility = Visibility.Visible;
            }

            MakeButtonVisible(splitter, "maxWellTableButton");
            MakeButtonVisible(splitter, "maxGraphButton");
        }

        /// <summary>
        /// Looks the button up by name inside the splitter's control template, not in the window's
        /// names, and shows it.
        /// </summary>
        private void MakeButtonVisible(GridSplitter splitter, string buttonName)
        {
            
            Button maxiumButton = (Button)splitter.Template.FindName(buttonName, splitter);
            maxiumButton.Visibility = Visibility.Visible; 
        }
        /// <summary>
        /// Dragging right stops when the left column plus the change plus 15 reaches the grid
        /// width. Example: grid 1000, column 900, change 90 gives 1005, so the drag stops. Dragging
        /// left stops below 100: a width of 120 moved by -30 gives 90.
        /// </summary>
        private bool IsReachingBoundary(DragDeltaEventArgs e)
        {
            if (e.HorizontalChange > 0)
            {
                return mainGrid.ColumnDefinitions[0].ActualWidth + e.HorizontalChange + 15 >= mainGrid.ActualWidth;
            }

            return mainGrid.ColumnDefinitions[0].ActualWidth + e.HorizontalChange < 100;
        }

        /// <summary>
        /// A mouse-up with no selection change in the same click still updates the graph and
        /// reselects rows for the chosen experiments. The flag is cleared after every mouse-up.
        /// </summary>
        private void ExperimentListboxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (!_listSelectionChanged && mainViewModel != null && !mainViewModel.Study.IsEmpty)
            { // mc95 - non-backing mouse up on graph - called even when mouse is up on selection changed.
                mainViewModel.GraphViewModel.Update();
                wellTable.SelectRowsByExperiments(mainViewModel.SelectedExperimentNames);
            }
            _listSelectionChanged = false;
        }

        /// <summary>
        /// Render completion re-enables graph rendering that was turned off in the constructor,
        /// redraws for the current tab and reselects every experiment.
        /// </summary>
        private void OnRenderCompleted(object sender, EventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            mainViewModel.GraphViewModel.CanRender = true;

            UpdateCurrentGraph(mainViewModel);
            SelectAllExperiments();
        }

        #region Export Command Handlers

        /// <summary>
        /// Exports through the options dialog. A dye conflict stops it before anything else, though
        /// empty plates are not checked. Pending edits are broadcast as lost focus, analysis runs
        /// if the layout changed, and HRM settings are refreshed. Defaults come from saved
        /// preferences limited by the study. After confirmation, HRM melt data are recalculated,
        /// the export runs and the choices are saved.
        /// </summary>
        private void OnExport(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }


            if (IsDisplayedDyeConflictMessage(mainViewModel))
                return;

            Messenger.Default.Send<LostFocus>(new LostFocus());

            mainViewModel.SendAnalysisRequestIfPlateLayoutChanged();

            if (mainViewModel.Study.IsHrm)
            {
                mainViewModel.RefreshHrmCustomizeSettings();
            }
            

            ExportOptions exportOptions = GetExportOptions(mainViewModel);

            var dlg = new ExportOptionsDlg(mainViewModel)
                          {
                              Owner = this,
                              ShowInTaskbar = false,
                              DataContext = exportOptions
                          };
            bool? dialogResult = dlg.ShowDialog();

            // HasValue and GetValueOrDefault together stop on both a cancel and a closed dialog.
            if (!dialogResult.HasValue || !dialogResult.GetValueOrDefault())
            {
                return;
            }

            UpdateCalculations(mainViewModel);

            // Directory and file name are read from the dialog's text boxes after it closes, not
            // bound through the options object.
            exportOptions.ExportDirectory = dlg.txtLocation.Text;
            exportOptions.ExportFileName = dlg.txtFilename.Text;
            var exporter = new ExportViewModel.ExportViewModel(mainViewModel);
            exporter.Export(exportOptions);

            SaveExportSettings(exportOptions);
        }
        
        /// <summary>
        /// Exports without any dialog or dye-conflict check, using the caller's directory and name.
        /// It follows the same analysis and HRM recalculation steps as OnExport but does not save
        /// the export preferences.
        /// </summary>
        public void ExportImage(string exportDirectory, string exportFileName)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            mainViewModel.SendAnalysisRequestIfPlateLayoutChanged();

            if (mainViewModel.Study.IsHrm)
            {
                mainViewModel.RefreshHrmCustomizeSettings();
            }
            
            UpdateCalculations(mainViewModel);

            var exportOptions = GetExportOptions(mainViewModel);
            // Image export always includes amplification data and uses the image export type,
            // whatever the saved preferences say.
            exportOptions.IncludeAmpData = true;
            exportOptions.ExportType = EnumExportType.Export_Image;
            exportOptions.ExportDirectory = exportDirectory;
            exportOptions.ExportFileName = exportFileName;
            var exporter = new ExportViewModel.ExportViewModel(mainViewModel);
            exporter.Export(exportOptions);
        }

        /// <summary>
        /// For an HRM study, each assay first gets its HRM settings defined and then its melt data
        /// calculated. Other study kinds are left as they are.
        /// </summary>
        private static void UpdateCalculations(MainViewModel mainViewModel)
        {
            if (mainViewModel.Study.IsHrm)
            {
                foreach (Assay assay in mainViewModel.Study.Assays)
                {
                    HighResolutionMeltAnalysis.DefineHrmSetting(mainViewModel.Study, assay);
                    HighResolutionMeltAnalysis.CalculateMeltData(mainViewModel.Study, assay);
                }
            }
        }

        /// <summary>
        /// Stores the options as the dialog left them. An option that was forced off for this study
        /// is therefore also saved as off for the next export.
        /// </summary>
        private void SaveExportSettings(ExportOptions exportOptions)
        {
            Settings.Default.ExportAmpData = exportOptions.IncludeAmpData;
            Settings.Default.ExportMeltData = exportOptions.IncludeMeltData;
            Settings.Default.ExportCompData = exportOptions.IncludeCompData;
            Settings.Default.ExportCompMeltData = exportOptions.IncludeCompMeltData;
            Settings.Default.ExportRawData = exportOptions.IncludeRawData;
            Settings.Default.ExportRawMeltData = exportOptions.IncludeRawMeltData;
            Settings.Default.ExportNormMeltData = exportOptions.IncludeNormMeltData;
            Settings.Default.ExportDiffMeltData = exportOptions.IncludeDiffMeltData;
            Settings.Default.ExportResultsTable = exportOptions.IncludeResultsTable;
            Settings.Default.ExportWellPlate = exportOptions.IncludeWellPlate;
            Settings.Default.ExportThermalProfile = exportOptions.IncludeThermalProfile;
            Settings.Default.Save();
        }

        /// <summary>
        /// Each include flag is the saved preference AND a study property AND the option's own
        /// availability. Melt-based flags need a melt stage, amplification flags a PCR stage, and
        /// normalised or difference melt data an HRM study. Example: ExportMeltData true with no
        /// melt stage gives false. The third constructor argument is true when the reference combo
        /// shows any text.
        /// </summary>
        private ExportOptions GetExportOptions(MainViewModel mainViewModel)
        {
            var exportOptions = new ExportOptions(mainViewModel.Study, mainViewModel.GraphViewModel, !string.IsNullOrEmpty(dropdownPanel.ReferenceCombo.Text));
            exportOptions.IncludeAmpData = Settings.Default.ExportAmpData & mainViewModel.Study.HasPcrStage & exportOptions.CanIncludeAmpData;
            exportOptions.IncludeMeltData = Settings.Default.ExportMeltData & mainViewModel.Study.HasMeltStage & exportOptions.CanIncludeMeltData;
            exportOptions.IncludeCompData = Settings.Default.ExportCompData & mainViewModel.Study.HasPcrStage & exportOptions.CanIncludeCompData;
            exportOptions.IncludeCompMeltData = Settings.Default.ExportCompMeltData & mainViewModel.Study.HasMeltStage & exportOptions.CanIncludeCompMeltData;
            exportOptions.IncludeRawData = Settings.Default.ExportRawData & mainViewModel.Study.HasPcrStage & exportOptions.CanIncludeRawData;
            exportOptions.IncludeRawMeltData = Settings.Default.ExportRawMeltData & mainViewModel.Study.HasMeltStage & exportOptions.CanIncludeRawMeltData;
            exportOptions.IncludeNormMeltData = Settings.Default.ExportNormMeltData & mainViewModel.Study.IsHrm & exportOptions.CanIncludeNormMeltData;
            exportOptions.IncludeDiffMeltData = Settings.Default.ExportDiffMeltData & mainViewModel.Study.IsHrm & exportOptions.CanIncludeDiffMeltData;
            exportOptions.IncludeResultsTable = Settings.Default.ExportResultsTable & exportOptions.CanIncludeResultsTable;
            exportOptions.IncludeWellPlate = Settings.Default.ExportWellPlate & exportOptions.CanIncludeWellPlate;
            exportOptions.IncludeThermalProfile = Settings.Default.ExportThermalProfile & exportOptions.CanIncludeThermalProfile;
            return exportOptions;
        }
        
        /// <summary>
        /// Export is offered whenever the study has data.
        /// </summary>
        private void OnCanExport(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;

            if (mainViewModel == null)
            {
                return;
            }

            e.CanExecute = !mainViewModel.Study.IsEmpty;
        }

        #endregion Export Command Handlers

        #region Undo Zoom Command Handlers

        /// <summary>
        /// Reverts the last graph zoom through the graph view model.
        /// </summary>
        private void OnUndoZoom(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;

            if (mainViewModel == null)
            {
                return;
            }

            mainViewModel.GraphViewModel.UndoZoom();
        }

        /// <summary>
        /// Undo zoom is offered whenever the study has data.
        /// </summary>
        private void OnCanUndoZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = !mainViewModel.Study.IsEmpty;
        }

        #endregion Undo Zoom Command Handlers

        #region Well Handling Command Handlers

        /// <summary>
        /// Excludes through the current well table's own selection, then refreshes table status and
        /// the graph.
        /// </summary>
        private void OnExcludeWellslot(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            wellTable.Exclude();
            mainViewModel.UpdateWellTableStatus();
            mainViewModel.GraphViewModel.Update();
        }

        /// <summary>
        /// Asks the current well table whether its selection can be excluded.
        /// </summary>
        private void OnCanExcludeWellslot(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = wellTable.CanExclude();
        }

        #endregion Well Handling Command Handlers

        #region Handle Wells

        /// <summary>
        /// Clears one well or the selected wells and asks the plate to redraw: a single well, or
        /// every well automatically. Plate-control state is read beforehand. On a master plate,
        /// clearing the last plate control removes plate-control assignments across the study, as
        /// in OnExcludeWells.
        /// </summary>
        private void OnClearWells(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            
            bool hasPlateControlStatus = mainViewModel.PlateViewModel.CurrentSelectedExperiment.HasPlateControl;
            
            var well = e.Parameter as Well;
            if (well != null)
            {
                mainViewModel.PlateViewModel.ClearWell(well);
                Messenger.Default.Send(new RenderWell(well));
            }
            else
            {
                mainViewModel.PlateViewModel.ClearSelectedWells();
                Messenger.Default.Send(new RenderWells(RenderMode.Automatically));
            }

            if (mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.IsMasterPlate && !mainViewModel.PlateViewModel.CurrentSelectedExperiment.HasPlateControl)
            {
                if (hasPlateControlStatus)
                {
                    mainViewModel.Study.UnassignAllPlateControl();
                }
            }
        }

        #endregion Handle Wells

        #region Set/Reset Wells As Reference Event Handlers

        /// <summary>
        /// Toggles the well's reference flag, setting it to the opposite of its current value.
        /// </summary>
        private void OnSetWellReference(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            var well = e.Parameter as Well;
            if (mainViewModel == null || well == null)
            {
                return;
            }
            mainViewModel.PlateViewModel.SetWellReference(well, !well.IsReference);
        }

        /// <summary>
        /// Disabled when there is no view model or the parameter is not a Well; otherwise the plate
        /// view model decides.
        /// </summary>
        private void OnCanSetWellReference(object sender, CanExecuteRoutedEventArgs e)
        {
            MainViewModel mainViewModel = DataContext as MainViewModel;
            var well = e.Parameter as Well;
            if (mainViewModel == null || well == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = mainViewModel.PlateViewModel.IsWellReferenceAllowed(well);
        }

        #endregion Set/Reset Wells As Reference Event Handlers

        #region Maximize left/right dock panel

        /// <summary>
        /// Collapses the graph so the well table fills the area. It hides the clicked button and
        /// shows the graph-maximise button, so one of the pair is always offered.
        /// </summary>
        private void MaximizeWellTableButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            MakeButtonVisible(splitterBar, "maxGraphButton");
            button.Visibility = Visibility.Collapsed;
            graphViewBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only swaps which maximise button is shown; graph and table visibility are not changed
        /// here.
        /// </summary>
        private void MaximizeGraphButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            MakeButtonVisible(splitterBar, "maxWellTableButton");
            button.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// GotFocus also bubbles up from controls inside the tab. The flag limits setup to the
        /// first focus after arriving: initialising the experiment choice and showing the layout.
        /// </summary>
        private void tabPlateLayout_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!_isFromPlateLayoutTab)
            {
                plateLayout.InitializeExperimentSelection();

                SetPlateLayoutVisibility(true);
                _isFromPlateLayoutTab = true;
                _log.Debug("Set the current tab to Plate Layout.");
            }
        }

        /// <summary>
        /// Runs the full tab display on every focus of a tab item, including the checks and
        /// warnings in DisplayTabSelection.
        /// </summary>
        private void tab_GotFocus(object sender, RoutedEventArgs e)
        {
            DisplayTabSelection();
        }
        
        /// <summary>
        /// Melt and Result show one assay, or for genotyping one marker, at a time. When more than
        /// one is selected, only the first is kept, the dropdown is refreshed and the user is told.
        /// Genotyping also redraws the cluster plot. Rq, standard-curve and other studies, or a
        /// selection of zero or one, return with no message. Example: A, B and C selected leaves
        /// only A.
        /// </summary>
        private void UpdateAssayMarkerSelection(MainViewModel mainViewModel)
        {

            if (mainViewModel.Study.IsStdCurve || mainViewModel.Study.IsRq)
            {
                return;
            }

            if (mainViewModel.Study.IsHrm)
            {
                IEnumerable<Assay> enumAssay = from assay in mainViewModel.Study.Assays where assay.IsSelected select assay;
                if (enumAssay.Count() <= 1) return;

                SelectOnlyTheFirstAssay(enumAssay);
                dropdownPanel.UpdateAssayComboBox(mainViewModel.Study.Assays);
            }
            else if (mainViewModel.Study.IsGenotyping)
            {
                IEnumerable<Marker> enumMarker = from marker in mainViewModel.Study.Markers where marker.IsSelected select marker;
                if (enumMarker.Count() <= 1) return;

                SelectOnlyTheFirstMarker(enumMarker);
                dropdownPanel.UpdateMarkerComboBox(mainViewModel.Study.Markers);
                if (ecoGraph.RenderSupport == null)
                    ecoGraph.RenderClusterPlot(mainViewModel.GraphViewModel.GraphInfo);
                else
                    ecoGraph.RenderSupport.Render(mainViewModel.GraphViewModel.GraphInfo);
            }
            else
            {
                return;
            }
            // Hides the plate layout, and on the Melt tab the HRM table, before the message box
            // appears over the window.
            this.plateLayout.Visibility = Visibility.Hidden;
            if (tabMelt.IsSelected)
            {
                wellTable3.Visibility = Visibility.Hidden;
            }

            MessageBox.Show(Application.Current.MainWindow, "Only one assay can be displayed at a time in this tab to enable data analysis. Your selection has been automatically reset to the first selected assay.\n\nYou can change the assay as appropriate using the Assay drop down box."
                            , "Multiple assays selected", MessageBoxButton.OK);  
        }

        /// <summary>
        /// Deselects every selected assay after the first without notification. If the first is
        /// still selected, an AssaySelection message is sent for it so OnAssaySelection refilters
        /// and redraws. Otherwise it is selected through its property.
        /// </summary>
        private static void SelectOnlyTheFirstAssay(IEnumerable<Assay> selectedAssays)
        {
            Assay theFirstAssay = selectedAssays.First();
            foreach (Assay assay in selectedAssays.Skip(1))
            {
                assay.SelectInSilentMode(false);
            }
            if (theFirstAssay.IsSelected)
            {
                Messenger.Default.Send(new AssaySelection(theFirstAssay, theFirstAssay.IsSelected));
            }
            else
            {
                theFirstAssay.IsSelected = true;
            }
        }

        /// <summary>
        /// Markers after the first are deselected through their property, not silently. If the
        /// first is still selected, an AssaySelection message is sent for each of its two alleles.
        /// </summary>
        private void SelectOnlyTheFirstMarker(IEnumerable<Marker> selectedMarkers)
        {
            Marker theFirstMarker = selectedMarkers.First();
            foreach (Marker assay in selectedMarkers.Skip(1))
            {
                assay.IsSelected = false;
            }
            if (theFirstMarker.IsSelected)
            {
                Messenger.Default.Send(new AssaySelection(theFirstMarker.Allele1, theFirstMarker.IsSelected));
                Messenger.Default.Send(new AssaySelection(theFirstMarker.Allele2, theFirstMarker.IsSelected));
            }
            else
            {
                theFirstMarker.IsSelected = true;
            }
        }
       
   
        /// <summary>
        /// Ignored for an empty study. Choosing the Melt tab in an HRM study shows the second plot
        /// grid and hides the HRM well table; any other tab hides the second grid.
        /// </summary>
        private void mainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainViewModel viewModel = DataContext as MainViewModel;

            if (viewModel == null || viewModel.Study.IsEmpty)
            {
                return;
            }

            if (sender is TabControl)
            {
                TabControl tabControl = sender as TabControl;
                var tab = tabControl.SelectedItem as TabItem;
                if (tab != null && tab == tabMelt && viewModel.Study.IsHrm)
                {
                    bool isMeltProfileTabSelected = tabMelt.IsSelected;
                    plotGrid2.Visibility = isMeltProfileTabSelected ? Visibility.Visible : Visibility.Hidden;
                    wellTable3.Visibility = isMeltProfileTabSelected ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    plotGrid2.Visibility = Visibility.Hidden;
                }
            }
        }
        #region Include/Exclude Wellslot Command Handlers

        /// <summary>
        /// Includes through the current well table's selection, then refreshes table status and the
        /// graph.
        /// </summary>
        private void OnIncludeWellslot(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            wellTable.Include();
            mainViewModel.UpdateWellTableStatus();
            mainViewModel.GraphViewModel.Update();
        }

        /// <summary>
        /// Asks the current well table whether its selection can be included.
        /// </summary>
        private void OnCanIncludeWellslot(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = wellTable.CanInclude();
        }

        #endregion Include/Exclude Wellslot Command Handlers

        #region Manual Call Command Handlers

        /// <summary>
        /// The parameter has the form ControlType{WellName}, split at the last braces. Example:
        /// "Positive{A1}" has '{' at 8 and '}' at 11, so the name length is 2, the type is
        /// "Positive" and the well is "A1". A missing brace, an empty type before '{' or an empty
        /// name returns without a call.
        /// </summary>
        private void OnManualCallSingle(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            var controlTypeWithWellName = e.Parameter as string;

            int beginIndex = controlTypeWithWellName.LastIndexOf("{");
            int endIndex = controlTypeWithWellName.LastIndexOf("}");
            int nameLength = endIndex - (beginIndex + 1);

            if (beginIndex <= 0 || endIndex <= 0 || endIndex <= beginIndex
                || nameLength <= 0)
            {
                return;
            }

            string controlTypeName = controlTypeWithWellName.Substring(0, beginIndex);
            string wellName = controlTypeWithWellName.Substring(beginIndex + 1, nameLength);

            // Wells are matched by exact name among the plate's wells; the query is passed on
            // unevaluated.
            var wells = string.IsNullOrEmpty(wellName) 
                ? wellTable.GetSelectedWells() 
                : from well in mainViewModel.PlateViewModel.Wells where well.Name == wellName select well;

            DoManualCall(wells, controlTypeName);
        }

        /// <summary>
        /// The parameter is only the control type name; passing null wells makes DoManualCall use
        /// the table's selected wells.
        /// </summary>
        private void OnManualCall(object sender, ExecutedRoutedEventArgs e)
        {
            DoManualCall(null, e.Parameter as string);
        }

        /// <summary>
        /// Applies a manual call of the named control type to the given wells, or to the current
        /// table's selected wells when none are given. It then refreshes graph colours.
        /// </summary>
        public void DoManualCall(IEnumerable<Well> wells, string controlTypeName)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            if (wells == null)
            {
                wells = wellTable.GetSelectedWells();
            }
            mainViewModel.ManualCall(wells, controlTypeName);
            UpdateGraphByCallColor(mainViewModel);
        }

        /// <summary>
        /// Offered only on the Melt or Result tab, when the view model allows manual calls and at
        /// least one selected well accepts one.
        /// </summary>
        private void OnCanManualCall(object sender, CanExecuteRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            e.CanExecute = (mainViewModel.CanManualCall && (wellTable.GetSelectedWells().Any(well => well.CanManualCall))
                           && (tabMelt.IsSelected || tabResult.IsSelected));
        }

        /// <summary>
        /// Clears manual calls only on selected wells that have one, then refreshes graph colours.
        /// </summary>
        private void OnClearCall(object sender, ExecutedRoutedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;

            if (mainViewModel == null)
            {
                return;
            }
            IEnumerable<Well> wells = wellTable.GetSelectedManualCalledWells();
            mainViewModel.ClearCall(wells);
            UpdateGraphByCallColor(mainViewModel);
        }

        /// <summary>
        /// Enabled only when at least one selected well carries a manual call.
        /// </summary>
        private void OnCanClearCall(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = wellTable.GetSelectedManualCalledWells().Any();
        }

        #endregion Manual Call Command Handlers
    }
}
