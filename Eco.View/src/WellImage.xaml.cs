/*
 * Shows one plate well as a selectable tile driven by a Well model. The Well constructor binds the
 * quantity text for standard wells, sets a watermark for plate controls and hides the assay image
 * for wells without slots. IsSelected switches the visual state and copies the flag back to the
 * well, while mouse hover previews the selected state only on unselected tiles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Eco.Model;
using Eco.View.Converters;

namespace Eco.View
{
	/// <summary>
	/// Interaction logic for WellImage.xaml
	/// </summary>
	public partial class WellImage
	{
		#region Constructors
		public WellImage()
		{
			InitializeComponent();
		}

		public WellImage(Well well)
		{
			// InitializeComponent must run first so that the named elements used below exist.
			InitializeComponent();
			_well = well;
			if (well.WellSlots.Count > 0)
			{
				SetQuantityBinding();
				// Plate controls get a half-visible watermark; other wells hide it.
				watermark.Opacity = well.IsPlateControl ? 0.5 : 0;
			}
			else
			{
				assayImage.Visibility = Visibility.Hidden;
			}
			// Runs after _well is set, so the setter applies the starting visual state and also
			// writes back to the well.
			IsSelected = well.IsSelected;
			DataContext = this;
		}
		#endregion

		#region Binding Methods
		private void SetAssayRoleShortNameBinding()
		{
			var binding = new Binding("ShortName") {Source = Well.WellSlots[0].AssayRole};
			assayRoleShortName.SetBinding(TextBlock.TextProperty, binding);
		}

		private void SetQuantityBinding()
		{
			// Only standard-role wells show a quantity, read from the first slot; other wells
			// leave the text unbound.
			if (!Well.WellSlots[0].AssayRole.IsStandard) return;
			var binding = new Binding("StandardQuantity")
			              	{
			              		Source = Well.WellSlots[0],
			              		Converter = new ExponentialValueConverter()
			              	};
			quantity.SetBinding(TextBlock.TextProperty, binding);
		}
		#endregion

		#region Public Properties
		public Well Well
		{
			get { return _well; }
		}

		public Assay Assay
		{
			get
			{
				if (Well.WellSlots.Count <= 0) return null;
				return Well.WellSlots[0].Assay;
			}
		}

		public AssayRole AssayRole
		{
			get
			{
				if (Well.WellSlots.Count <= 0) return null;
				return Well.WellSlots[0].AssayRole;
			}
		}

		public override bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				if (_isSelected)
					VisualStateManager.GoToState(this, SelectedState.Name, true);
				else
					VisualStateManager.GoToState(this, NormalState.Name, true);
				// _well is null when the parameterless constructor was used.
				if (_well != null)
					_well.IsSelected = value;
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Hover borrows the selected look only; selected tiles keep theirs, and MouseLeave
		/// restores Normal.
		/// </summary>
		private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!IsSelected)
				VisualStateManager.GoToState(this, SelectedState.Name, true);
		}

		private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!IsSelected)
				VisualStateManager.GoToState(this, NormalState.Name, true);
		}
		#endregion

		#region Private Members
		private bool _isSelected;
		#endregion

	}
}
