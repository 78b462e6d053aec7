using System;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// A MainViewModel with a recording dialog service, and a study file opened through StudyViewModel.OpenFile.
    /// The global messenger is reset afterwards, so no view model of one test hears the next.
    /// </summary>
    public abstract class ViewModelTestBase : IDisposable
    {
        internal readonly TestDialogService Dialogs = new TestDialogService();
        internal StudyFile Opened;

        protected ViewModelTestBase()
        {
            Messenger.Reset();
            Main = new MainViewModel(Dialogs);
        }

        protected MainViewModel Main { get; private set; }

        internal void Open(StudyFile file)
        {
            Opened = file;
            Assert.True(Main.StudyViewModel.OpenFile(file.Write()), string.Join("\n", Dialogs.Messages));
        }

        public void Dispose()
        {
            Messenger.Reset();
            if (Opened != null)
            {
                Opened.Dispose();
            }
        }
    }
}
