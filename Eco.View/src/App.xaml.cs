using System.Windows;
using log4net.Config;

namespace Eco.View
{
    /// <summary>
    /// The program's start: App.xaml declares the Locator resource MainWindow binds and opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Reads the log4net section of EcoStudy.exe.config before the first window is made.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
