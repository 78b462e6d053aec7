/*
 * Drives the startup screen's three recently used lists (experiments, studies and folders) and the
 * commands that open new items. RefreshLists loads persisted entries from
 * RecentFilesOrFoldersSettings into the observable lists, and UpdateFileOrFolderList adds or
 * refreshes an entry, registers its parent folder and trims each list to ten unpinned-aware
 * entries, saving settings after each change. Choosing files is delegated to the view: the view
 * model raises SelectFiles or OpenExperimentsOrStudy with a SelectFilesEventArgs, and handlers
 * fill FilesToOpen, which is read back once the event returns. The settings object is created in
 * RefreshLists, so the update paths depend on that call having run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Linq;
using Eco.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.IO;
using System.Reflection;


namespace Eco.View.ViewModel
{
    public class StartupViewModel : ViewModelBase
    {
        /// <summary>
        /// Upper bound on entries per list before UpdateFileOrFolderList evicts the oldest unpinned
        /// one; pinned entries can push a list past it.
        /// </summary>
        const int _maxFilesAndFoldersToDisplay = 10;
        /// <summary>
        /// Created and reloaded lazily by RefreshLists; stays null in design mode, so methods that
        /// save or update the lists need RefreshLists to have run.
        /// </summary>
        RecentFilesOrFoldersSettings _settings;
        private RelayCommand _openExperimentCommand;
        private RelayCommand _openStudyCommand;
        ObservableCollection<RecentFileOrFolderViewModel> _recentFolders = new ObservableCollection<RecentFileOrFolderViewModel>();
        ObservableCollection<RecentFileOrFolderViewModel> _recentStudies = new ObservableCollection<RecentFileOrFolderViewModel>();
        ObservableCollection<RecentFileOrFolderViewModel> _recentExperiments = new ObservableCollection<RecentFileOrFolderViewModel>();

        /// <summary>
        /// Set by each constructor call, so it refers to the most recently constructed instance.
        /// </summary>
        private static StartupViewModel _current;

        
        /// <summary>
        /// Handlers are expected to fill the FilesToOpen list of the args; callers read that list
        /// after the event returns, so with no handler nothing is opened or recorded.
        /// </summary>
        public event EventHandler<SelectFilesEventArgs> SelectFiles;
        /// <summary>
        /// Raised for an existing file path; unlike SelectFiles, the raiser does not record the
        /// result in the recent lists.
        /// </summary>
        public event EventHandler<SelectFilesEventArgs> OpenExperimentsOrStudy;
        public event EventHandler<WarningBoxEventArgs> WarnUser;

        public void RaiseWarnUser(WarningBoxEventArgs e)
        {
            if (WarnUser != null)
            {
                WarnUser(this, e);
            }
        }
        
        public void RaiseOpenExperimentsOrStudy(SelectFilesEventArgs e)
        {
            if (OpenExperimentsOrStudy != null)
            {
                OpenExperimentsOrStudy(this, e);
            }
        }

        public void RaiseSelectFiles(SelectFilesEventArgs e)
        {
            if (SelectFiles != null)
            {
                SelectFiles(this, e);
            }
        }

        /// <summary>
        /// Commands are created before the lists are filled so bindings find them at once; outside
        /// the designer the lists come from persisted settings.
        /// </summary>
        public StartupViewModel()
        {
            _openExperimentCommand = new RelayCommand(ExecuteOpenExperiment, CanExecuteOpenExperiment);
            _openStudyCommand = new RelayCommand(ExecuteOpenStudy, CanExecuteOpenStudy);
            _current = this;

            // In the designer the lists get fixed sample entries and _settings is never created.
            if (IsInDesignMode)
            {
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments",
                    IsPinned = true,
                }));
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping",
                    IsPinned = false,
                }));
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\",
                    IsPinned = false,
                }));
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates",
                    IsPinned = false,
                }));
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\",
                    IsPinned = false,
                }));
                
                
                RecentStudies.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Users\jsmith\Documents\GenotypingMultiExperiment.ecos",
                    IsPinned = true,
                }));
                RecentStudies.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Users\jsmith\Documents\GenotypingTest.ecos",
                    IsPinned = false,
                }));
                RecentStudies.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Users\jsmith\Documents\GenotypingMultiExperiment.ecos",
                    IsPinned = false,
                }));
                RecentStudies.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Users\jsmith\Documents\multicontrols.ecos",
                    IsPinned = false,
                }));
                RecentStudies.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Users\jsmith\Documents\MultiExperimentTests.ecos",
                    IsPinned = true,
                }));
                
                RecentExperiments.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping\102510 - CAT rs7943316  AD - 6111052.ecod",
                    IsPinned = false,
                }));
                RecentExperiments.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping\102510 - CAT rs7943316  AD_2 - 6111052.ecod",
                    IsPinned = false,
                }));
                RecentExperiments.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping\102710 - CLLU1_86 AD_1 - 6111052.ecod",
                    IsPinned = false,
                }));
                RecentExperiments.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping\10-25-10 CAT-6111056.ecod",
                    IsPinned = false,
                }));
                RecentExperiments.Add(new RecentFileOrFolderViewModel(this, new RecentFileOrFolder
                {
                    Path = @"C:\Projects\Ralnedex.PCR\Eco\Main\Src\UnitTests\Experiments\duplicates\Genotyping\Genotyping HRM only example.ecod",
                    IsPinned = false,
                }));
                
            }
            else
            {
                RefreshLists();
            }
        }

        /// <summary>
        /// Rebuilds each view list from settings, newest LastLoaded first, and removes from
        /// settings any entry whose FileType reports Unknown before saving once. Removals are
        /// collected in toRemove and applied after each loop because the settings list cannot be
        /// changed while the sorted query over it is enumerated.
        /// </summary>
        public void RefreshLists()
        {
            if (_settings == null)
            {
                _settings = new RecentFilesOrFoldersSettings();
                _settings.Reload();
            }

            // Reused for all three lists and cleared between them, so removals for one list never
            // spill into the next.
            List<RecentFileOrFolder> toRemove = new List<RecentFileOrFolder>();
            
            // Recent experiments
            RecentExperiments.Clear();
            foreach (RecentFileOrFolder e in _settings.RecentExperiments.OrderByDescending(e => e.LastLoaded))
            {
                if (e.FileType == OpenFileType.Unknown)
                {
                    toRemove.Add(e);
                }
                else
                {
                    RecentExperiments.Add(new RecentFileOrFolderViewModel(this, e));
                }
            }
            foreach (RecentFileOrFolder r in toRemove)
            {
                _settings.RecentExperiments.Remove(r);
            }
            toRemove.Clear();

            // Recent studies
            RecentStudies.Clear();
            foreach (RecentFileOrFolder e in _settings.RecentStudies.OrderByDescending(e => e.LastLoaded))
            {
                if (e.FileType == OpenFileType.Unknown)
                {
                    toRemove.Add(e);
                }
                else
                {
                    RecentStudies.Add(new RecentFileOrFolderViewModel(this, e));
                }
            }
            foreach (RecentFileOrFolder r in toRemove)
            {
                _settings.RecentStudies.Remove(r);
            }
            toRemove.Clear();

            // Recent folders
            RecentFolders.Clear();
            foreach (RecentFileOrFolder e in _settings.RecentFolders.OrderByDescending(e => e.LastLoaded))
            {
                if (e.FileType == OpenFileType.Unknown)
                {
                    toRemove.Add(e);
                }
                else
                {
                    RecentFolders.Add(new RecentFileOrFolderViewModel(this, e));
                }
            }
            foreach (RecentFileOrFolder r in toRemove)
            {
                _settings.RecentFolders.Remove(r);
            }
            
            // One save covers the pruning of all three lists.
            _settings.Save();

            // The fallback to the user's documents folder is added to the view only, not to
            // settings, so it is rebuilt on every refresh until a real folder is recorded.
            if (RecentFolders.Count < 1)
            {
                var folder = new RecentFileOrFolder { LastLoaded = DateTime.Now };
                folder.Path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                RecentFolders.Add(new RecentFileOrFolderViewModel(this, folder));
            }
            
            // With no recent experiments, every .ecod file in an Example Data folder under the
            // current working directory is recorded through AddToMostRecentFiles, which does
            // persist them; the folder itself is registered too as a side effect of each file.
            if (RecentExperiments.Count < 1)
            {
                var file = new RecentFileOrFolder { LastLoaded = DateTime.Now };
                file.Path = Environment.CurrentDirectory + @"\Example Data";
                
                // Scanning only happens when the path reports as a folder, so a missing Example
                // Data folder leaves the list empty.
                if (file.FileType == OpenFileType.Folder)
                {
                    var di = new DirectoryInfo(file.Path);
                    foreach (var item in di.GetFiles("*.ecod"))
                    {
                        AddToMostRecentFiles(item.FullName);
                    }
                }

            }

        }

        private bool CanExecuteOpenExperiment()
        {
            return true;
        }

        /// <summary>
        /// Asks the view for experiment files and records each chosen path, which also records its
        /// parent folder.
        /// </summary>
        private void ExecuteOpenExperiment()
        {
            var args = new SelectFilesEventArgs();
            args.FileType = OpenFileType.Experiment;
            this.RaiseSelectFiles(args);

            // An empty FilesToOpen, for example when no handler is attached or the user cancels,
            // leaves the lists untouched.
            if (args.FilesToOpen.Count > 0)
            {
                foreach (RecentFileOrFolder e in args.FilesToOpen)
                {
                    this.UpdateFileOrFolderList(e.Path, OpenFileType.Experiment);
                }
            }
        }

        public RelayCommand OpenExperimentCommand
        {
            get { return _openExperimentCommand; }
            set { _openExperimentCommand = value; }
        }

        private bool CanExecuteOpenStudy()
        {
            return true;
        }

        /// <summary>
        /// Only the first selected study is recorded, even if handlers return several.
        /// </summary>
        private void ExecuteOpenStudy()
        {
            var args = new SelectFilesEventArgs();
            args.FileType = OpenFileType.Study;
            this.RaiseSelectFiles(args);

            if (args.FilesToOpen.Count > 0)
            {
                this.UpdateFileOrFolderList(args.FilesToOpen[0].Path, OpenFileType.Study);
            }

        }

        public RelayCommand OpenStudyCommand
        {
            get { return _openStudyCommand; }
            set { _openStudyCommand = value; }
        }

        public ObservableCollection<RecentFileOrFolderViewModel> RecentFolders
        {
            get { return _recentFolders; }
            set { _recentFolders = value; }
        }
        public ObservableCollection<RecentFileOrFolderViewModel> RecentStudies
        {
            get { return _recentStudies; }
            set { _recentStudies = value; }
        }
        public ObservableCollection<RecentFileOrFolderViewModel> RecentExperiments
        {
            get { return _recentExperiments; }
            set { _recentExperiments = value; }
        }
        
        public static StartupViewModel Current
        {
            get { return _current; }
            set { _current = value; }
        }

        public string VersionString
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return version.Major + "." + version.Minor + "." + version.Build ;
            }
        }
        
        /// <summary>
        /// Records path in the list for fileType: an existing entry gets its LastLoaded refreshed,
        /// a new one is appended to both settings and view list, and in both cases a file's parent
        /// directory is recorded as a folder by a recursive call. Recursion stops after one level
        /// because the folder call never looks for a parent.
        /// </summary>
        private void UpdateFileOrFolderList(string path, OpenFileType fileType)
        {
            ObservableCollection<RecentFileOrFolderViewModel> observableCollection;
            List<RecentFileOrFolder> list;

            // Any type other than Experiment or Study, Unknown included, goes to the folder list.
            switch (fileType)
            {
                case OpenFileType.Experiment:
                    observableCollection = RecentExperiments; 
                    list = _settings.RecentExperiments;
                    break;
                case OpenFileType.Study:
                    observableCollection = RecentStudies;
                    list =  _settings.RecentStudies; 
                    break;
                case OpenFileType.Folder:
                default:
                    observableCollection = RecentFolders;
                    list =  _settings.RecentFolders;
                    break;
            }

            // Matching is an exact string comparison, so paths that differ only in case or a
            // trailing backslash are stored as separate entries.
            bool exists = false;

            // Check if folder already exists in list
            foreach (var item in observableCollection)
            {
                if (item.Path == path)
                {
                    exists = true;
                    // Only the timestamp changes here; the view list is not re-sorted until the
                    // next RefreshLists.
                    item.LastLoaded = DateTime.Now;
                    if (item.FileType != OpenFileType.Folder)
                    {
                        // The parent folder is recorded only when the file still exists on disk.
                        var fi = new FileInfo(path);
                        if (fi.Exists && fi.Directory != null)
                        {
                            // Open folder as well
                            this.UpdateFileOrFolderList(fi.Directory.FullName, OpenFileType.Folder);
                        }
                    }
                    _settings.Save();
                }
            }
            // New entries are appended at the end of both lists, keeping them paired so eviction
            // can remove the same item from each.
            if (!exists)
            {
                var newFileOrFolder = new RecentFileOrFolder { Path = path, LastLoaded = DateTime.Now };
                list.Add(newFileOrFolder);
                observableCollection.Add(new RecentFileOrFolderViewModel(this, newFileOrFolder));
                if (fileType != OpenFileType.Folder)
                {
                    // Open folder as well
                    var fi = new FileInfo(path);
                    if (fi.Exists && fi.Directory != null)
                    {
                        this.UpdateFileOrFolderList(fi.Directory.FullName, OpenFileType.Folder);
                    }
                }

                _settings.Save();

                // Eviction picks the unpinned entry with the smallest LastLoaded; the strict
                // comparison keeps the first of equal timestamps. With eleven entries where the
                // third is the oldest unpinned, that third entry is removed from view and
                // settings. If all entries are pinned, none is removed.
                if (observableCollection.Count > _maxFilesAndFoldersToDisplay)
                {
                    RecentFileOrFolderViewModel toRemove = null;
                    foreach (RecentFileOrFolderViewModel ff in observableCollection)
                    {
                        if (toRemove == null && !ff.IsPinned)
                        {
                            toRemove = ff;
                        }
                        else if (toRemove != null && ff.LastLoaded < toRemove.LastLoaded && !ff.IsPinned)
                        {
                            toRemove = ff;
                        }
                    }
                    if (toRemove != null)
                    {
                        observableCollection.Remove(toRemove);
                        // RecentItem links the view model to its settings entry, which lets the
                        // same object be removed from the persisted list.
                        list.Remove(toRemove.RecentItem);
                        _settings.Save();
                    }
                }
            }
        }

        /// <summary>
        /// An existing file is handed straight to OpenExperimentsOrStudy; an existing directory is
        /// sent through SelectFiles so the view can let the user pick files inside it. A path that
        /// is neither does nothing.
        /// </summary>
        public void OpenFileOrFolder(string path)
        {
            var f = new FileInfo(path);
            if (f.Exists)
            {
                var args = new SelectFilesEventArgs();
                args.FilesToOpen = new List<RecentFileOrFolder>();
                args.FilesToOpen.Add(new RecentFileOrFolder() { Path = path });
                this.RaiseOpenExperimentsOrStudy(args);
            }
            else
            {
                var d = new DirectoryInfo(path);
                if (d.Exists)
                {
                    var args = new SelectFilesEventArgs();
                    args.FileType = OpenFileType.Folder;
                    // The folder is prefilled in FilesToOpen, so even if handlers add nothing it
                    // is still recorded as a recent folder afterwards.
                    args.FilesToOpen.Add(new RecentFileOrFolder() { Path = path });
                    this.RaiseSelectFiles(args);

                    if (args.FilesToOpen.Count > 0)
                    {
                        foreach (RecentFileOrFolder e in args.FilesToOpen)
                        {
                            // Each returned entry is filed under its own FileType, so a folder and
                            // the files chosen from it land in their separate lists.
                            this.UpdateFileOrFolderList(e.Path, e.FileType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save the recent files and folders settings
        /// </summary>
        public void SaveSettings()
        {
            _settings.Save();
        }

        // For a single item (i.e. dragged onto the application)

        public void AddToMostRecentFiles(string filePath)
        {
            // A throwaway entry is built only to read the FileType derived for the path; paths
            // reporting Unknown are ignored rather than recorded.
            var file = new RecentFileOrFolder();
            file.Path = filePath;

            if (file.FileType != OpenFileType.Unknown)
            {
                UpdateFileOrFolderList(filePath, file.FileType);
            }

        }

        // For an array of items (i.e. drag-n-drop of more than 1 file at a time)

        public void AddToMostRecentFiles(string[] fileNames)
        {
            // Each name goes through the single-item overload, so unknown types are skipped one by
            // one and every accepted file saves settings separately.
            foreach (var f in fileNames)
            {
                AddToMostRecentFiles(f);
            }
        }
    }

    public class WarningBoxEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Shared between the view model and the view's handlers: the view model sets FileType,
    /// handlers add to FilesToOpen, and the view model reads it back.
    /// </summary>
    public class SelectFilesEventArgs : EventArgs
    {
        public OpenFileType FileType;
        public string Location;
        /// <summary>
        /// Starts as an empty list so handlers can add without a null check and callers can test
        /// Count directly.
        /// </summary>
        public List<RecentFileOrFolder> FilesToOpen = new List<RecentFileOrFolder>();
    }
}
