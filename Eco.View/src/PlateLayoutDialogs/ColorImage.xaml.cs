/*
 * Shows a color picker together with either a sample panel or an assay panel, chosen by
 * IsForSample. A static field records the picker of the instance that last received a key press,
 * so opening one instance's picker by keyboard closes the one opened before it. After the picker
 * closes, focus moves to the next element; after it opens, its selected entry gets focus. Both
 * focus steps are queued on the dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Windows.Controls;

namespace Eco.View.PlateLayoutDialogs
{
    public partial class ColorImage : UserControl
    {
        /// <summary>
        /// The change callback only runs when the value changes, so an instance left at the default
        /// false keeps whatever panel visibility its XAML sets.
        /// </summary>
        public static readonly DependencyProperty IsForSampleProperty =
            DependencyProperty.Register("IsForSample", typeof (bool), typeof (ColorImage),
                                        new PropertyMetadata(false, OnIsForSampleChanged));

        public ColorImage()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Category("Common Properties")]
        public bool IsForSample
        {
            get { return (bool) GetValue(IsForSampleProperty); }
            set { SetValue(IsForSampleProperty, value); }
        }

        /// <summary>
        /// Static, so one value is shared by every ColorImage instance.
        /// </summary>
        private static ColorPicker SinglePicker { get; set; }

        private static void OnIsForSampleChanged(DependencyObject d,
                                                 DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = d as ColorImage;
            if ((bool) e.NewValue)
            {
                colorPicker.SamplePanel.Visibility = Visibility.Visible;
                colorPicker.AssayPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                colorPicker.SamplePanel.Visibility = Visibility.Collapsed;
                colorPicker.AssayPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handled in the preview phase, so the previous picker is closed before the key reaches
        /// the new picker.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (EcoColorPicker != SinglePicker)
            {
                // This color image's picker is different, so close the old one
                if (SinglePicker != null)
                {
                    SinglePicker.IsOpen = false;
                }
                SinglePicker = EcoColorPicker;
            }
            base.OnPreviewKeyDown(e);
        }

        private void EcoColorPicker_IsOpenChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (!e.NewValue)
            {
                // Queued at Render priority instead of run inline, so focus moves after this
                // IsOpen change handler has returned; the result of MoveFocus is not used.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
                    {
                        bool keyboardFocusWasSet = MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                ));
            }
            else
            {
                // Also deferred, so focusing the selected entry runs after the open handling is
                // done.
                EcoColorPicker.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
                    EcoColorPicker.FocusSelectedIndex();
                }
                ));
            }
        }
    }
}
