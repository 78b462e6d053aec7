/*
 * Wraps one RecentFileOrFolder record for binding; its properties read and write the record
 * itself. OpenCommand passes the record's Path to the owning StartupViewModel, and changing
 * IsPinned saves the owner's settings at once.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Eco.View.ViewModel
{
    /// <summary>
    /// One entry of the start screen's recent lists: opening it goes to the owner; pinning it is saved with the
    /// owner's settings.
    /// </summary>
    public class RecentFileOrFolderViewModel : ViewModelBase
    {
        private readonly StartupViewModel _owner;
        private readonly RecentFileOrFolder _item;

        public RecentFileOrFolderViewModel(StartupViewModel owner, RecentFileOrFolder item)
        {
            _owner = owner;
            _item = item;
            OpenCommand = new RelayCommand(() => _owner.OpenFileOrFolder(Path));
        }

        public RecentFileOrFolder RecentItem
        {
            get { return _item; }
        }

        public string Path
        {
            get { return _item.Path; }
        }

        public DateTime LastLoaded
        {
            get { return _item.LastLoaded; }
            // Setting LastLoaded writes the record only: it raises no PropertyChanged and does not
            // save the owner's settings.
            set { _item.LastLoaded = value; }
        }

        public bool IsPinned
        {
            get { return _item.IsPinned; }
            set
            {
                _item.IsPinned = value;
                RaisePropertyChanged(() => IsPinned);
                // Settings are saved on every set, even when the value is unchanged, after the
                // change notification is raised.
                _owner.SaveSettings();
            }
        }

        public OpenFileType FileType
        {
            get { return _item.FileType; }
        }

        public RelayCommand OpenCommand { get; private set; }
    }
}
