/*
 * Four DropdownBase subclasses override tab-selection hooks to set which labels and combos on a
 * DropdownPanel are visible. The panel and study are passed through to the base constructor, and
 * each override works on the inherited _dropdownPanel field. Some overrides run the base handler
 * first and then add controls. Others call HideControls and rebuild the visible set themselves.
 * Several overrides also set the RadioMode flag of a combo, and HrmDropdown moves the manual call
 * controls between grid columns.
 */
using System.Windows;
using Eco.View.PlateLayoutDialogs;

namespace Eco.View
{
    /// <summary>
    /// The result tab keeps the base layout and only adds the StdCurveAnalysis control after the
    /// base handler has run.
    /// </summary>
    public class StdCurveDropdown: DropdownBase
    {
        public StdCurveDropdown(DropdownPanel dropdownPanel, Eco.Model.Study study)
            :base(dropdownPanel, study)            
        {
        }
        protected override void OnResultTabSelection()
        {
            base.OnResultTabSelection();
            _dropdownPanel.StdCurveAnalysis.Visibility = Visibility.Visible;
        }
    }
    public class RqDropdown : DropdownBase
    {
        public RqDropdown(DropdownPanel dropdownPanel, Eco.Model.Study study)
            :base(dropdownPanel, study)
        {
        }

        protected override void OnResultTabSelection()
        {
            // The base result-tab handler is not called here, so only the pairs made visible below
            // are added after HideControls.
            HideControls();

            // Each chained assignment gives a label and its combo the same visibility.
            _dropdownPanel.AssayLabel.Visibility = _dropdownPanel.AssayCombo.Visibility = Visibility.Visible;
            _dropdownPanel.SampleLabel.Visibility = _dropdownPanel.SampleCombo.Visibility = Visibility.Visible;
            _dropdownPanel.AlleleLabel.Visibility = _dropdownPanel.AlleleCombo.Visibility = Visibility.Collapsed;
            _dropdownPanel.ManualCallLabel.Visibility = _dropdownPanel.ManualCallCombo.Visibility = Visibility.Collapsed;

            _dropdownPanel.PlotTypeLabel.Visibility = _dropdownPanel.PlotTypeCombo.Visibility = Visibility.Visible;
            _dropdownPanel.GraphTypeLabel.Visibility = _dropdownPanel.RqGraphTypeCombo.Visibility = Visibility.Visible;

            // RadioMode is set on every selection rather than relying on the value an earlier
            // handler left, since HrmDropdown sets the same flag to true.
            _dropdownPanel.AssayCombo.RadioMode = false;
        }
    }

    public class HrmDropdown: DropdownBase 
    {
        public HrmDropdown(DropdownPanel dropdownPanel, Eco.Model.Study study)
            :base(dropdownPanel, study)
        {
        }

        protected override void OnMeltTabSelection()
        {
            base.OnMeltTabSelection();

            _dropdownPanel.MeltWellLabel.Visibility               =
            _dropdownPanel.MeltWellTextBorder.Visibility          =
            _dropdownPanel.MeltWellText.Visibility                = Visibility.Visible;

            _dropdownPanel.AssayCombo.RadioMode = true;
        }
        protected override void OnResultTabSelection()
        {
            HideControls();

            _dropdownPanel.AssayLabel.Visibility     = _dropdownPanel.AssayCombo.Visibility     = Visibility.Visible;
            _dropdownPanel.ColorLabel.Visibility     = _dropdownPanel.ColorCombo.Visibility     = Visibility.Visible;
            _dropdownPanel.AlleleLabel.Visibility    = _dropdownPanel.AlleleCombo.Visibility    = Visibility.Collapsed;
            _dropdownPanel.ManualCallLabel.Visibility    = _dropdownPanel.ManualCallCombo.Visibility    = Visibility.Visible;

            // Collapsed is set explicitly here, so this tab does not depend on what HideControls
            // left for this control.
            _dropdownPanel.StdCurveAnalysis.Visibility = Visibility.Collapsed;

            _dropdownPanel.PlotTypeLabel.Visibility                = _dropdownPanel.NormalizedMeltPlotTypeCombo.Visibility                = Visibility.Visible;
            _dropdownPanel.ReferenceLabel.Visibility = _dropdownPanel.ReferenceCombo.Visibility = Visibility.Visible;

            _dropdownPanel.AssayCombo.RadioMode = true;

            // Passing false to both calls puts the manual call label and combo in columns 6 and 7.
            // RelocateMeltResultControls runs second, so its columns win if RelocateControls also
            // places these controls.
            RelocateControls(/*moveCtrls*/false);
            RelocateMeltResultControls(/*moveCtrls*/false);
        }

        protected override void OnMeltResultTabSelection()
        {
            // HideControls runs before the base handler, so whatever the base makes visible stays
            // shown, and the plot type and reference pairs are added on top.
            HideControls();
            base.OnMeltResultTabSelection();

            _dropdownPanel.PlotTypeLabel.Visibility                = _dropdownPanel.NormalizedMeltPlotTypeCombo.Visibility                = Visibility.Visible;
            _dropdownPanel.ReferenceLabel.Visibility = _dropdownPanel.ReferenceCombo.Visibility = Visibility.Visible;

            RelocateMeltResultControls(/*moveCtrls*/true);
        }

        /// <summary>
        /// Only Grid.Column changes. For example, true moves the label to column 2 and the combo to
        /// column 3, and false moves them to columns 6 and 7.
        /// </summary>
        protected void RelocateMeltResultControls(bool moveCtrls)
        {
            _dropdownPanel.ManualCallLabel.SetValue(System.Windows.Controls.Grid.ColumnProperty, moveCtrls ? 2 : 6);
            _dropdownPanel.ManualCallCombo.SetValue(System.Windows.Controls.Grid.ColumnProperty, moveCtrls ? 3 : 7);
        }
    }

    public class GenotypingDropdown: DropdownBase 
    {
        public GenotypingDropdown(DropdownPanel dropdownPanel, Eco.Model.Study study)
            :base(dropdownPanel, study)
        {
        }

        protected override void OnAmplificationTabSelection()
        {
            base.OnAmplificationTabSelection();

            // On this tab MarkerCombo replaces AssayCombo, and RadioMode false lets more than one
            // marker be picked.
            _dropdownPanel.AssayCombo.Visibility = Visibility.Collapsed;

            _dropdownPanel.MarkerCombo.Visibility = Visibility.Visible;
            _dropdownPanel.MarkerCombo.RadioMode = false;

            _dropdownPanel.AlleleLabel.Visibility    = _dropdownPanel.AlleleCombo.Visibility    = Visibility.Visible;
            _dropdownPanel.ManualCallLabel.Visibility    = _dropdownPanel.ManualCallCombo.Visibility    = Visibility.Collapsed;

            RelocateControls(false);
        }

        protected override void OnResultTabSelection()
        {
            HideControls();

            // AssayLabel is shown over MarkerCombo, and AssayCombo stays as HideControls left it.
            _dropdownPanel.AssayLabel.Visibility     = _dropdownPanel.MarkerCombo.Visibility     = Visibility.Visible;
            _dropdownPanel.ColorLabel.Visibility     = _dropdownPanel.ColorCombo.Visibility     = Visibility.Visible;
            _dropdownPanel.AlleleLabel.Visibility    = _dropdownPanel.AlleleCombo.Visibility    = Visibility.Collapsed;
            _dropdownPanel.ManualCallLabel.Visibility    = _dropdownPanel.ManualCallCombo.Visibility    = Visibility.Visible;

            _dropdownPanel.MarkerCombo.RadioMode = true;

            // Unlike the amplification tab, which passes false, this passes true to
            // RelocateControls.
            RelocateControls(true);
        }
    }
}
