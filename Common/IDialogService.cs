namespace Eco.Common
{
    /// <summary>
    /// Shows messages to the user; the program hands in its message box, a test its own.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows a message with the given buttons and image and returns the button the user chose.
        /// </summary>
        DialogResponse ShowMessage(string message, string caption, DialogButton buttons, DialogImage image);

        /// <summary>
        /// Shows an error message with an OK button.
        /// </summary>
        void ShowException(string message, DialogImage image);
    }
}
