using System;
using System.Windows;
using System.Windows.Controls;
using Eco.Model;

namespace Eco.View
{
    /// <summary>
    /// Shows the DropdownPanel's filters that fit the selected tab; each study type's subclass (customdropdown.cs)
    /// overrides the tabs whose filters differ.
    /// </summary>
    public abstract class DropdownBase
    {
        protected DropdownPanel _dropdownPanel;
        private readonly Type _studyType;

        protected DropdownBase(DropdownPanel dropdownPanel, Study study)
        {
            _dropdownPanel = dropdownPanel;
            Study = study;
            // Kept from construction, so DropdownPanel makes a new handler when the study type changes.
            _studyType = study.StudyType;
        }

        public Study Study { get; set; }

        /// <summary>
        /// The type of the study this handler was made for.
        /// </summary>
        public Type StudyStype
        {
            get { return _studyType; }
        }

        public void HandleTabSelection(TabType tabSelection)
        {
            switch (tabSelection)
            {
                case TabType.Amplification:
                    OnAmplificationTabSelection();
                    break;
                case TabType.Melt:
                    OnMeltTabSelection();
                    break;
                case TabType.Result:
                    OnResultTabSelection();
                    break;
                case TabType.MeltResult:
                    OnMeltResultTabSelection();
                    break;
                default:
                    HideControls();
                    break;
            }
        }

        /// <summary>
        /// Assay, colour and sample filters, the amplification plot type (with or without ROX) and the graph type.
        /// </summary>
        protected virtual void OnAmplificationTabSelection()
        {
            ShowFilters();
            _dropdownPanel.PlotTypeLabel.Visibility = _dropdownPanel.GraphTypeLabel.Visibility = _dropdownPanel.AmplificationGraphTypeCombo.Visibility = Visibility.Visible;
            bool hasRox = Study != null && Study.HasRoxNormalization;
            _dropdownPanel.RoxAmplificationPlotTypeCombo.Visibility = hasRox ? Visibility.Visible : Visibility.Collapsed;
            _dropdownPanel.AmplificationPlotTypeCombo.Visibility = hasRox ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Assay, colour and sample filters and the melt plot type.
        /// </summary>
        protected virtual void OnMeltTabSelection()
        {
            ShowFilters();
            _dropdownPanel.PlotTypeLabel.Visibility = _dropdownPanel.MeltPlotTypeCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Assay, colour and sample filters.
        /// </summary>
        protected virtual void OnResultTabSelection()
        {
            ShowFilters();
        }

        /// <summary>
        /// The manual call of the second panel (HRM Melt tab).
        /// </summary>
        protected virtual void OnMeltResultTabSelection()
        {
            _dropdownPanel.ManualCallLabel.Visibility = _dropdownPanel.ManualCallCombo.Visibility = Visibility.Visible;
        }

        private void ShowFilters()
        {
            HideControls();
            _dropdownPanel.AssayLabel.Visibility = _dropdownPanel.AssayCombo.Visibility = Visibility.Visible;
            _dropdownPanel.ColorLabel.Visibility = _dropdownPanel.ColorCombo.Visibility = Visibility.Visible;
            _dropdownPanel.SampleLabel.Visibility = _dropdownPanel.SampleCombo.Visibility = Visibility.Visible;
            _dropdownPanel.AssayCombo.RadioMode = false;
        }

        /// <summary>
        /// Collapses every filter of the panel.
        /// </summary>
        protected void HideControls()
        {
            foreach (UIElement element in new UIElement[]
                                             {
                                                 _dropdownPanel.AssayLabel, _dropdownPanel.AssayCombo, _dropdownPanel.MarkerCombo,
                                                 _dropdownPanel.ColorLabel, _dropdownPanel.ColorCombo,
                                                 _dropdownPanel.SampleLabel, _dropdownPanel.SampleCombo,
                                                 _dropdownPanel.PlotTypeLabel, _dropdownPanel.PlotTypeCombo,
                                                 _dropdownPanel.AmplificationPlotTypeCombo, _dropdownPanel.RoxAmplificationPlotTypeCombo,
                                                 _dropdownPanel.GraphTypeLabel, _dropdownPanel.AmplificationGraphTypeCombo, _dropdownPanel.RqGraphTypeCombo,
                                                 _dropdownPanel.MeltPlotTypeCombo, _dropdownPanel.NormalizedMeltPlotTypeCombo,
                                                 _dropdownPanel.ReferenceLabel, _dropdownPanel.ReferenceCombo,
                                                 _dropdownPanel.MeltWellLabel, _dropdownPanel.MeltWellTextBorder,
                                                 _dropdownPanel.AlleleLabel, _dropdownPanel.AlleleCombo,
                                                 _dropdownPanel.ManualCallLabel, _dropdownPanel.ManualCallCombo,
                                                 _dropdownPanel.StdCurveAnalysis
                                             })
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// moveCtrls true puts the manual call label and combo in Grid columns 4 and 5 (where the sample filter,
        /// hidden on the results, stands); false puts them back in columns 16 and 17.
        /// </summary>
        protected void RelocateControls(bool moveCtrls)
        {
            Grid.SetColumn(_dropdownPanel.ManualCallLabel, moveCtrls ? 4 : 16);
            Grid.SetColumn(_dropdownPanel.ManualCallCombo, moveCtrls ? 5 : 17);
        }
    }
}
