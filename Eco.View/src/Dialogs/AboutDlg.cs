using System.Windows;
using System.Windows.Controls;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// Shows the program's version and the computer's name.
    /// </summary>
    public class AboutDlg : Window
    {
        public AboutDlg()
        {
            Title = "About EcoStudy";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The texts are set after construction, so they are read when the window loads.
            Loaded += (sender, e) => Content = new TextBlock
            {
                Margin = new Thickness(20),
                Text = "EcoStudy\nVersion " + EcoVersion + "\nComputer " + EcoComputer
            };
        }

        public string EcoVersion { get; set; }

        public string EcoComputer { get; set; }
    }
}
