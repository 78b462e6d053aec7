/*
 * Draws one well in the plate view, shows a hover highlight, and keeps its selection in step with
 * the Well model. Setting IsSelected moves the visual state and writes the flag back to the well.
 * Mouse enter and leave show the selected look only on unselected wells.
 */
using Eco.Common;
using Eco.Model;
using Eco.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Eco.Model.Messages;

namespace Eco.View
{
    public partial class WellImage2 : WellImageControl
    {
        private bool _isSelected;

        public WellImage2(Well well)
        {
            InitializeComponent();

            // Plate control wells show the watermark at half opacity. For other wells it is fully
            // transparent.
            watermark.Opacity = well.IsPlateControl ? 0.5 : 0d;
            // This runs before the constructor assigns _well on the next line, so it does not
            // write a value back through this control.
            IsSelected = well.IsSelected;
            DataContext = _well = well;
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected)
                {
                    VisualStateManager.GoToState(this, SelectedState.Name, true);
                }
                else
                {
                    VisualStateManager.GoToState(this, NormalState.Name, true);
                }
                // Tell model
                if (_well != null)
                {
                    _well.IsSelected = value;
                }
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering borrows the selected look without changing IsSelected or the model.
            if (!IsSelected)
            {
                VisualStateManager.GoToState(this, SelectedState.Name, true);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores the normal look only if the hover is what changed it. Selected
            // wells keep their look.
            if (!IsSelected)
            {
                VisualStateManager.GoToState(this, NormalState.Name, true);
            }
        }
    }
}
