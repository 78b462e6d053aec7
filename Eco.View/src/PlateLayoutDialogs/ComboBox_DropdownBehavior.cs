namespace Eco.View.PlateLayoutDialogs
{
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Controls;

	/// <summary>
	/// "To preserve the standard behavior of the control, it is still possible to 
	/// open a DropDown with the keyboard after adding this logic" (see DropDown Control Overview)
	/// this logic means making the Open DropDown controlled by user (A) which is
	/// the same as standard behavior allowing the use of the SPACE bar. 
	/// With the below action (C) we are associating the Key with 
	/// a User control state and we are allowing the code to control the behavior 
	/// of the Combobox from the keyboard.
	/// </summary>
	public static class ComboBox_DropdownBehavior
	{
		#region OpenDropDownControlled

		public static readonly DependencyProperty OpenDropDownControlledProperty =
			DependencyProperty.RegisterAttached("OpenDropDownControlled", typeof(bool), typeof(ComboBox_DropdownBehavior),
			new UIPropertyMetadata(false, OnOpenDropDownControlled_Changed));
		
		public static bool GetOpenDropDownControlled(ComboBox cbo)
		{
			return (bool)cbo.GetValue(OpenDropDownControlledProperty);
		}

		public static void SetOpenDropDownControlled(ComboBox cbo, bool value)
		{
			cbo.SetValue(OpenDropDownControlledProperty, value);
		}

		static void OnOpenDropDownControlled_Changed(DependencyObject doSource, DependencyPropertyChangedEventArgs e)
		{
			var cbo = doSource as ComboBox;
			if (cbo == null)
			{
				return;
			}

			if (!(e.NewValue is bool))
			{
				return;
			}

			// Attaching and detaching follow the property value, so setting it to false removes
			// the key handler again.
			if ((bool)e.NewValue)
			{
				cbo.PreviewKeyDown += cbo_PreviewKeyDown;
			}
			else
			{
				cbo.PreviewKeyDown -= cbo_PreviewKeyDown;
			}
		}

		/// <summary>
		/// The handler never sets e.Handled, so the ComboBox still receives Space and Tab after
		/// this runs.
		/// </summary>
		static void cbo_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				// The cast assumes the property is only set on a PlateLayoutComboBox. Any other
				// ComboBox throws InvalidCastException here.
				var cbo = (PlateLayoutComboBox)sender; // cbo usage: A
				cbo.IsDropDownOpen = !cbo.IsDropDownOpen;
			}

			if (e.Key == Key.Tab)
			{
				var cbo = (PlateLayoutComboBox)sender;
				if (cbo.IsDropDownOpen)
				{
					// Tab commits the highlighted item before closing the open dropdown, so
					// keyboard navigation keeps the choice instead of dropping it.
					if (cbo.HighlightedItemEx != null && cbo.HighlightedItemEx != cbo.SelectedItem)
					{
						cbo.SelectedItem = cbo.HighlightedItemEx; // cbo usage: C
					}
					cbo.IsDropDownOpen = false;
				}
			}
		}

		#endregion
	}
}
