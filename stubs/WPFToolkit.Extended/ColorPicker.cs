// Plain stand-in for ColorPicker of the WPFToolkit.Extended library (namespace Microsoft.Windows.Controls),
// which no registry serves here. It is a ComboBox whose drop-down lists the named colours as swatches;
// SelectedColor follows the chosen swatch, IsOpen follows the drop-down. Only the members the program uses are here.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// A drop-down list of colour swatches.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        #region Fields

        /// <summary>
        /// The chosen colour.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
                                        new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedColorChanged));

        /// <summary>
        /// Whether the list of colours is open.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnIsOpenChanged));

        /// <summary>
        /// Raised when IsOpen changes.
        /// </summary>
        public static readonly RoutedEvent IsOpenChangedEvent =
            EventManager.RegisterRoutedEvent("IsOpenChanged", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<bool>), typeof(ColorPicker));

        private bool _syncing;

        #endregion

        #region Constructors

        public ColorPicker()
        {
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 32.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding());
            ItemTemplate = new DataTemplate { VisualTree = swatch };

            foreach (var color in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                                                .Select(property => (Color)property.GetValue(null, null)))
            {
                Items.Add(new SolidColorBrush(color));
            }
            ShowColor(SelectedColor);
        }

        #endregion

        #region Properties

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        #endregion

        #region Events

        public event RoutedPropertyChangedEventHandler<bool> IsOpenChanged
        {
            add { AddHandler(IsOpenChangedEvent, value); }
            remove { RemoveHandler(IsOpenChangedEvent, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives keyboard focus to the swatch of the selected colour in the open list.
        /// </summary>
        public void FocusSelectedIndex()
        {
            var container = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as UIElement;
            if (container != null)
            {
                container.Focus();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var brush = SelectedItem as SolidColorBrush;
            if (!_syncing && brush != null)
            {
                SelectedColor = brush.Color;
            }
        }

        protected override void OnDropDownOpened(System.EventArgs e)
        {
            base.OnDropDownOpened(e);
            IsOpen = true;
        }

        protected override void OnDropDownClosed(System.EventArgs e)
        {
            base.OnDropDownClosed(e);
            IsOpen = false;
        }

        /// <summary>
        /// Selects the swatch of the colour, adding one when the colour is not in the list.
        /// </summary>
        private void ShowColor(Color color)
        {
            _syncing = true;
            try
            {
                var brush = Items.Cast<SolidColorBrush>().FirstOrDefault(item => item.Color == color);
                if (brush == null)
                {
                    brush = new SolidColorBrush(color);
                    Items.Add(brush);
                }
                SelectedItem = brush;
            }
            finally
            {
                _syncing = false;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ShowColor((Color)e.NewValue);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.IsDropDownOpen = (bool)e.NewValue;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, (bool)e.NewValue, IsOpenChangedEvent));
        }

        #endregion
    }
}
