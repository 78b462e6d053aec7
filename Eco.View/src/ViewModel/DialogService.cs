/*
 * Turns the view models' dialog requests into a WPF message box shown through FrankMessage.Show.
 * ShowMessage maps DialogButton and DialogImage to MessageBoxButton and MessageBoxImage with
 * ToButton and ToImage, then maps the pressed button back to a DialogResponse. ShowException is
 * ShowMessage with the caption "Error" and an OK button.
 */
using System.Windows;
using Eco.Common;
using Ralnedex.UI.DesktopStyle;

namespace Eco.View.ViewModel
{
    /// <summary>
    /// Shows the view models' messages in the FrankMessage box.
    /// </summary>
    public class DialogService : IDialogService
    {
        public DialogResponse ShowMessage(string message, string caption, DialogButton buttons, DialogImage image)
        {
            // Application.Current.MainWindow is read on each call, so the box is owned by
            // whichever window is main at that moment.
            MessageBoxResult result = FrankMessage.Show(Application.Current.MainWindow, message, caption, ToButton(buttons), ToImage(image), MessageBoxResult.None, MessageBoxOptions.None);
            // Cancel and every result not listed go to the default branch, so with YesNoCancel,
            // pressing Cancel and closing the box both give DialogResponse.Cancel.
            switch (result)
            {
                case MessageBoxResult.OK:
                    return DialogResponse.Ok;
                case MessageBoxResult.Yes:
                    return DialogResponse.Yes;
                case MessageBoxResult.No:
                    return DialogResponse.No;
                default:
                    // Closing the box without a button counts as Cancel.
                    return DialogResponse.Cancel;
            }
        }

        public void ShowException(string message, DialogImage image)
        {
            // The caller picks only the image, and the returned DialogResponse is dropped. For
            // example, ShowException(text, DialogImage.Warning) shows a warning icon under the
            // caption "Error".
            ShowMessage(message, "Error", DialogButton.OK, image);
        }

        private static MessageBoxButton ToButton(DialogButton buttons)
        {
            switch (buttons)
            {
                case DialogButton.YesNo:
                    return MessageBoxButton.YesNo;
                case DialogButton.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                // Every DialogButton except YesNo and YesNoCancel gets only an OK button, so such
                // a box can only answer Ok or Cancel.
                default:
                    return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(DialogImage image)
        {
            switch (image)
            {
                case DialogImage.Information:
                    return MessageBoxImage.Information;
                case DialogImage.Question:
                    return MessageBoxImage.Question;
                case DialogImage.Warning:
                    return MessageBoxImage.Warning;
                case DialogImage.Error:
                    return MessageBoxImage.Error;
                case DialogImage.Alert:
                    // In MessageBoxImage, Hand has the same value as Error, Asterisk as
                    // Information and Exclamation as Warning, so these pairs of DialogImage values
                    // show the same icon.
                    return MessageBoxImage.Hand;
                case DialogImage.Asterisk:
                    return MessageBoxImage.Asterisk;
                case DialogImage.Exclamation:
                    return MessageBoxImage.Exclamation;
                default:
                    return MessageBoxImage.None;
            }
        }
    }
}
