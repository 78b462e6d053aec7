/*
 * A user control holding one WellSlot; the parameterless constructor leaves the slot null and sets
 * no binding source.
 */
using System.Windows.Controls;
using Eco.Model;

namespace Eco.View
{
    public partial class WellSlotImage : UserControl
    {
        private readonly WellSlot _wellSlot;

        public WellSlotImage()
        {
            InitializeComponent();
        }

        public WellSlotImage(WellSlot wellSlot)
        {
            InitializeComponent();
            _wellSlot = wellSlot;
            // Markup bindings resolve against this control, so they reach the slot through the
            // WellSlot property.
            DataContext = this;
        }

        public WellSlot WellSlot
        {
            get { return _wellSlot; }
        }
    }
}
