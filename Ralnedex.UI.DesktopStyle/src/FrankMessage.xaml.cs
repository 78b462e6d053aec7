using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ralnedex.UI.DesktopStyle
{
    /// <summary>
    /// Interface for a dialog that shows a header and a message
    /// and lets users answer with OK, Cancel, Yes or No.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Inheritance from the Window class and IDispose are required for this class.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The areas this class interacts with are all specific UI components.")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This class' InitializeComponent method causes Visual Studio to find it uninstantiated.")]
    public partial class FrankMessage : Window, IDisposable
    {
        /// <summary>
        /// Static guid to assign to the locked message box.
        /// </summary>
        static Guid _messageLockGuid = Guid.NewGuid();

        /// <summary>
        /// The ButtonLayoutProperty for this instance of the FrankMessage Box.
        /// </summary>
        public static readonly DependencyProperty ButtonLayoutProperty = DependencyProperty.Register(
            "ButtonLayout",
            typeof(string),
            typeof(FrankMessage),
            null);

        /// <summary>
        /// Object to lock to a thread.
        /// </summary>
        static object _messageLock = new object();

        /// <summary>
        /// Gets or sets a value indicating whether to provide result
        /// when returning a value from a modal window.
        /// </summary>
        /// <value>True to return a value; false do not.</value>
        public bool ProvideResult { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Gets or sets the button layout.
        /// </summary>
        /// <value>The button layout.</value>
        public string ButtonLayout
        {
            // Backed by a dependency property, so the value can take part in bindings and styles
            // in XAML.
            get { return (string)GetValue(ButtonLayoutProperty); }
            set { SetValue(ButtonLayoutProperty, value); }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="FrankMessage"/> class 
        /// from being created.
        /// </summary>
        private FrankMessage()
        {
            // Must run first; the named elements used below are null until the XAML is loaded.
            InitializeComponent();
            Message = string.Empty;
            Header = string.Empty;
            MouseLeftButtonDown +=
                new System.Windows.Input.MouseButtonEventHandler(FrankMessage_MouseLeftButtonDown);
            // Every button starts collapsed, so each caller shows only the buttons it needs.
            btnYes.Visibility = Visibility.Collapsed;
            btnNo.Visibility = Visibility.Collapsed;
            btnOk.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the FrankMessage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> 
        /// instance containing the event data.</param>
        void FrankMessage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The window has no title bar when WindowStyle is None, so dragging works from
            // anywhere on the body. DragMove needs the left button held down, which this event
            // ensures.
            DragMove();
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return lblMessage.Text; }
            set
            {
                lblMessage.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        /// <value>The header.</value>
        public string Header
        {
            // Relies on Content being non-null. The constructor sets an empty header for this
            // reason, and a null header makes this getter throw.
            get { return lblHeader.Content.ToString(); }
            set { 
                lblHeader.Content = value;
            }
        }

        /// <summary>
        /// Shows the static dialog
        /// </summary>
        /// <param name="input">Input parameters.</param>
        /// <returns>true if DialogResult is true</returns>
        static bool ShowDialog(object input)
        {
            // Stays null on the modeless path, so that path always returns false.
            bool? dialogResult = null;
            lock (_messageLock)
            {
                // The input must be an object array holding header, message and modal, in that
                // order. Any other shape fails the casts here.
                string header = (string)(((object[])input)[0]);
                string message = (string)(((object[])input)[1]);
                bool modal = (bool)(((object[])input)[2]);
                FrankMessage window = new FrankMessage();
                window.WindowStyle = WindowStyle.None;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Message = message;
                window.Header = header;
                if (modal)
                {
                    window.ProvideResult = true;
                    // Only the modal path shows Cancel, because only it can hand a result back
                    // through DialogResult.
                    window.btnCancel.Visibility = Visibility.Visible;
                    window.btnOk.Visibility = Visibility.Visible;
                    dialogResult = window.ShowDialog();
                }
                else
                {
                    window.ProvideResult = false;
                    window.btnCancel.Visibility = Visibility.Collapsed;
                    window.btnOk.Visibility = Visibility.Visible;
                    window.Show();
                }
            }
            // A null result means the window was shown modeless, or a modal window closed without
            // DialogResult being set; both report false.
            if (!dialogResult.HasValue)
            {
                return false;
            }
            return dialogResult.Value;
        }

        /// <summary>
        /// Handles the Click event of the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> 
        /// instance containing the event data.</param>
        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Result = MessageBoxResult.OK;

                // DialogResult may only be set on a window opened with ShowDialog, and setting it
                // closes that window. ProvideResult keeps modeless windows from setting it.
                if (ProvideResult) DialogResult = true;
            }
            catch (Exception) { }
            finally
            {
                // Runs even when DialogResult was not set, so a modeless window still closes on a
                // click.
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> 
        /// instance containing the event data.</param>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Result = MessageBoxResult.Cancel;
                if (ProvideResult)
                {
                    DialogResult = false;
                }
            }
            catch (Exception) { }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnYes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> 
        /// instance containing the event data.</param>
        void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Result = MessageBoxResult.Yes;

                if (ProvideResult) DialogResult = true;
            }
            catch (Exception) { }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnNo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> 
        /// instance containing the event data.</param>
        void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Result = MessageBoxResult.No;

                if (ProvideResult) DialogResult = true;
            }
            catch (Exception) { }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Shows the syncronous.
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="message">Message.</param>
        /// <param name="modal">True if dialog Modal</param>
        /// <returns>True if dialog result: ShowDialog</returns>
        public static bool ShowSyncronous(string header, string message, bool modal)
        {
            // The array order must match the indexes read in ShowDialog(object): header, message,
            // modal.
            return ShowDialog(new object[]{ header, message, modal});
        }

        /// <summary>
        /// Show the Message box based on parameters provided.
        /// <example>
        /// <snippet>
        /// FrankMessage.Show(this, message, errorHead, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
        /// </snippet>
        /// </example>
        /// </summary>
        /// <param name="owner">The owner of this instance.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="defaultResult">The default result.</param>
        /// <param name="options">This parameter is not currently used</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            FrankMessage fm = new FrankMessage();
            fm.WindowStyle = WindowStyle.None;
            fm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (owner != null)
                fm.Owner = owner;

            fm.Message = messageBoxText;
            fm.Header = caption;
            // FindResource looks through this window's resources and then the application's. It
            // throws if a key such as StatusAttentionIcon is not found, so these brushes must be
            // defined in one of them.
            fm.SetIcon(icon);
            fm.Title = caption;

            MessageBoxResult result;
            switch (button)
            {
                case MessageBoxButton.OK:
                    fm.btnOk.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    fm.btnOk.Visibility = Visibility.Visible;
                    fm.btnCancel.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    fm.btnYes.Visibility = Visibility.Visible;
                    fm.btnNo.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    fm.btnYes.Visibility = Visibility.Visible;
                    fm.btnNo.Visibility = Visibility.Visible;
                    fm.btnCancel.Visibility = Visibility.Visible;
                    break;
                // Any value without its own case shows only Yes, so the dialog always has at least
                // one visible button to close it.
                default:
                    fm.btnYes.Visibility = Visibility.Visible;
                    break;
            }
            // Blocks until the dialog closes, so Result is final when it is read on the next line.
            fm.ShowDialog();
            // If the window closes without any button press, Result keeps its default value,
            // MessageBoxResult.None.
            result = fm.Result;
            // Drops the dialog's reference to its owner window before the instance is released.
            fm.Owner = null;
            fm.Dispose();
            fm = null;
            return result;
        }

        /// <summary>
        /// Sets the icon for the dialog.
        /// </summary>
        /// <param name="image">The image to set.</param>
        void SetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Hand:
                    imgIcon.Visibility = Visibility.Visible;
                    imgIcon.Fill = (System.Windows.Media.Brush)FindResource("StatusAttentionIcon");
                    break;
                case MessageBoxImage.Exclamation:
                    imgIcon.Visibility = Visibility.Visible;
                    imgIcon.Fill = (System.Windows.Media.Brush)FindResource("StatusWarningIcon");
                    break;
                case MessageBoxImage.Question:
                    imgIcon.Visibility = Visibility.Visible;
                    imgIcon.Fill = (System.Windows.Media.Brush)FindResource("StatusInfoIcon");
                    break;
                default:
                    // Hidden rather than Collapsed keeps the 32-pixel icon column in the layout.
                    // The message therefore keeps the same position whether or not an icon shows.
                    imgIcon.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // A new delegate instance removes the handler, because delegates compare equal when
            // they share a target and a method.
            MouseLeftButtonDown -=
                new System.Windows.Input.MouseButtonEventHandler(FrankMessage_MouseLeftButtonDown);
        }
    }
}
