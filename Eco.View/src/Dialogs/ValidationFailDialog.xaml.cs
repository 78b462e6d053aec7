/*
 * Shows a validation message in one of two ways. As a normal dialog, the OK handler sets ShowAgain
 * from the DoNotShow checkbox and then closes. Through ShowAsTimedPopup, the message appears in a
 * window with no title or buttons that sizes itself to the text, fades in and out, and then closes
 * itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Eco.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ValidationFailDlg.xaml
    /// </summary>
    public partial class ValidationFailDlg : BaseEcoDialog
    {
        #region attributes
        Storyboard _sb;
        #endregion
        #region properties
        /// <summary>
        /// This flag indicates whether the message in this dialog will be shown again when this type of danger occurs.
        /// For instance, if this flag is set True, then the "Validation Fail Dialog" will keep showing up.
        /// </summary>
        public bool ShowAgain { get; set; }
        #endregion

        #region constructor
        public ValidationFailDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Given a Title and a message, initialize the values.
        /// </summary>
        public ValidationFailDlg(string title, string message)
        {
            InitializeComponent();
            MessageTitle.Content = title;
            Message.Text = message;
            DoNotShow.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region methods
        public void ShowAsTimedPopup(string message, TimeSpan time, Window owner)
        {
            MessageTitle.Content = "";
            Message.Text = message;
            DoNotShow.Visibility = Visibility.Collapsed;
            btnOK.Visibility = Visibility.Collapsed;
            MessageTitle.Visibility = Visibility.Collapsed;
            this.Height = 75;
            // Width is estimated by treating each character as FontSize / 1.7 wide. For example,
            // FontSize 17 gives 10 per character, so a longest line of 30 characters makes the
            // window 300 wide.
            double pLenth = this.FontSize / 1.7;
            string[] lines = message.Split('\n');
            // Picks the longest line to size the width. A message without newlines splits into one
            // element, so the array is never empty.
            string strings = lines.OrderByDescending(item => item.Length).ToArray()[0];
            this.Width = strings.Length * pLenth;
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Zeroes row minimum heights and border thicknesses so the collapsed title and button
            // leave no gaps in the 75-high window.
            Grid g = DoNotShow.Parent as Grid;
            if (g != null)
            {
                foreach (var rowDefinition in g.RowDefinitions)
                {
                    rowDefinition.MinHeight = 0;
                }

                foreach (var border in g.Children.OfType<Border>())
                {
                    border.BorderThickness = new Thickness(0);
                    border.BorderBrush = Brushes.White;
                }
            }

            _sb = new Storyboard();

            // AutoReverse doubles the run to twice time: it fades in over time and fades back out
            // over time.
            var opacityAnimation = new DoubleAnimation(0,1, new Duration(time)) { AutoReverse = true };
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            _sb.Children.Clear();
            _sb.Children.Add(opacityAnimation);
            // Starts invisible so the window does not flash at full opacity before the storyboard
            // begins.
            Opacity = 0;
            
            // Show is non-modal, so this method returns at once and the timer does the closing.
            Show();
            _sb.Begin(this);

            DispatcherTimer dt = new DispatcherTimer();
            // The interval is twice time, matching fade-in plus fade-out, so Close runs once the
            // popup has faded out.
            dt.Interval = time.Add(time);
            dt.IsEnabled = true;
            dt.Tick += (timerSender, timerArgs) =>
                {
                    dt.Stop();
                    dt = null;
                    Close();
                };
        }

        #endregion

        #region event
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) or unchecked box means show again; only a checked box sets
            // ShowAgain false.
            ShowAgain = !DoNotShow.IsChecked.HasValue || !DoNotShow.IsChecked.Value;
            this.DialogResult = true;
        }
        #endregion

    }
}
