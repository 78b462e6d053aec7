using Eco.ViewModel;

namespace Eco.View.ViewModel
{
    /// <summary>
    /// Declared in App.xaml as the "Locator" resource; MainWindow binds its DataContext to <see cref="Main"/>.
    /// </summary>
    public class ViewModelLocator
    {
        private static MainViewModel _main;

        /// <summary>
        /// The one MainViewModel of the program, made on first use with the program's dialog service.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                if (_main == null)
                {
                    _main = new MainViewModel(new DialogService());
                }
                return _main;
            }
        }
    }
}
