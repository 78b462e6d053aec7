// Plain stand-in for IntegerUpDown of the WPFToolkit.Extended library (namespace Microsoft.Windows.Controls),
// which no registry serves here. It is a TextBox whose text holds an int? Value kept within Minimum and Maximum;
// the Up and Down keys step the value by one. Only the members the program uses are here.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// A text box that holds a whole number.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        #region Fields

        /// <summary>
        /// The number shown; null when the text is empty.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnValueChanged, CoerceValue));

        /// <summary>
        /// The smallest value allowed.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown),
                                        new PropertyMetadata(int.MinValue, OnLimitChanged));

        /// <summary>
        /// The largest value allowed.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown),
                                        new PropertyMetadata(int.MaxValue, OnLimitChanged));

        /// <summary>
        /// Raised when Value changes; OldValue and NewValue are boxed int or null.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        private bool _syncing;

        #endregion

        #region Properties

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        #endregion

        #region Events

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the typed text into Value; text that is not a whole number leaves Value as it is.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing)
            {
                return;
            }

            int number;
            if (string.IsNullOrEmpty(Text))
            {
                SetValueFromText(null);
            }
            else if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out number))
            {
                SetValueFromText(number);
            }
        }

        /// <summary>
        /// Shows the value again when focus leaves, so the text matches the (coerced) value.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                int step = e.Key == Key.Up ? 1 : -1;
                Value = (int)Math.Max(Minimum, Math.Min(Maximum, (long)(Value ?? 0) + step));
                ShowValue();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void SetValueFromText(int? number)
        {
            _syncing = true;
            try
            {
                Value = number;
            }
            finally
            {
                _syncing = false;
            }
        }

        private void ShowValue()
        {
            _syncing = true;
            try
            {
                Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
                CaretIndex = Text.Length;
            }
            finally
            {
                _syncing = false;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            if (!upDown._syncing)
            {
                upDown.ShowValue();
            }
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (IntegerUpDown)d;
            var number = (int?)baseValue;
            if (!number.HasValue)
            {
                return null;
            }
            if (number.Value < upDown.Minimum)
            {
                return upDown.Minimum;
            }
            if (number.Value > upDown.Maximum)
            {
                return upDown.Maximum;
            }
            return number.Value;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        #endregion
    }
}
