using System.Windows;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// The modeless window Ctrl+F1 opens (MainWindow.OnShowClippy); what it held is not known, so it is a plain window.
    /// </summary>
    public class Clippy : Window
    {
        public Clippy()
        {
            Title = "Clippy";
            Width = 300;
            Height = 200;
        }
    }
}
