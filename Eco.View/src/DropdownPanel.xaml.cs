/*
 * Code-behind for a panel of combo boxes whose contents follow the Study held by the MainViewModel
 * in DataContext. UpdateControls, called on each tab change, fills the assay, marker, sample and
 * color-by combos, then hands the tab to a DropdownBase handler that is chosen by study type and
 * cached in _dropdown. Selection handlers forward changes to the graph and plate view models, and
 * Messenger registrations refresh combo text when assay or marker selections are announced. Two
 * instances are told apart by Name: the one named dropdownPanel2 rearranges its grid on load and
 * shows the manual call controls for HRM studies.
 */
namespace Eco.View
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using Eco.Common;
	using Eco.Model;
	using Eco.Model.Messages;
	using Eco.ViewModel;

	using GalaSoft.MvvmLight.Messaging;
	using System.Windows.Markup;
	using Eco.Model.Analysis;

	/// <summary>
	/// This panel provides dropdown comboboxes
	/// For: assay, marker, color by, sample, plot and graph type, reference
	/// </summary>
	public partial class DropdownPanel : UserControl
	{
		/// <summary>
		/// Cached handler built by GetDropdownHandler; null until UpdateControls first runs with a
		/// MainViewModel, and replaced only when the study type changes.
		/// </summary>
		private DropdownBase _dropdown;
		/// <summary>
		/// Last tab given to DisplayDropdownComboBoxes; read by the derivative melt handler to
		/// decide whether the main graph is updated.
		/// </summary>
		private TabType _tabSelection;
		private const string DropdownPanel2 = "dropdownPanel2";

		/// <summary>
		/// Update all dropdown controls with new study data.
		/// </summary>
		/// <param name="study"></param>
		public void SetStudy(Study study)
		{
			// Before any handler exists this does nothing; a later handler is built from
			// mainViewModel.Study instead.
			if (_dropdown != null)
			{
				_dropdown.Study = study;
			}
		}

		public DropdownPanel()
		{
			this.InitializeComponent();

			this.PlotTypeLabel.Visibility = Visibility.Collapsed;
			this.PlotTypeCombo.Visibility = Visibility.Collapsed;

			// Any AssaySelection or MarkerSelection sent through Messenger.Default reaches this
			// panel, which then refreshes the matching combo text.
			Messenger.Default.Register<Eco.Model.Messages.AssaySelection>(this, this.OnAssaySelection);
			Messenger.Default.Register<Eco.Model.Messages.MarkerSelection>(this, this.OnMarkerSelection);


		}

		private void OnAssaySelection(AssaySelection obj)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null) 
			{
				return;
			}

			this.AssayCombo.SetText();
		}

		private void OnMarkerSelection(MarkerSelection obj)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null)
			{
				return;
			}
			
			this.MarkerCombo.SetText();
		}

        private void RqResultPlotAndGraphTypeComboSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
				return;
			}

			mainViewModel.GraphViewModel.SetRqPlotAndGraphType();
		}
        private void AmplificationPlotAndGraphTypeComboSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
				return;
			}

			mainViewModel.GraphViewModel.SetAmplificationPlotAndGraphType();
		}

		private void MeltPlotTypeComboSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
				return;
			}

			mainViewModel.GraphViewModel.SetMeltPlotType();
		}

        private void DerivativeMeltPlotTypeComboSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
				return;
			}

			// The main graph follows the derivative plot type only on the Result tab, while
			// GraphViewModel2.Update2 runs on every tab.
			if (this._tabSelection == TabType.Result)
			{
				mainViewModel.GraphViewModel.SetDerivativeMeltPlotType();
			}

			mainViewModel.GraphViewModel2.Update2();
		}

		private void ReferenceComboSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
				return;
			}

            // Only a change from one reference to another is forwarded; a first selection, which
            // has no removed items, is ignored, and a non-Well item is passed on as null.
            if (e != null && e.AddedItems != null && e.AddedItems.Count > 0 && e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                mainViewModel.PlateViewModel.SetWellReference(e.AddedItems[0] as Well,true);
            }
		}
		// This is called when a new tab is selected.  The currently selected panel 
		// should be displayed.
		public void UpdateControls(TabType tabSelection)
		{
            var mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null || mainViewModel.Study.IsEmpty)
			{
                // With no view model or an empty study, all item sources are cleared and color-by
                // is limited to two entries.
                this.AssayCombo.ItemsSource = null;
                this.MarkerCombo.ItemsSource = null;
				this.SampleCombo.ItemsSource = null;

				// Clear the listview under Standard Curve Analysis checkbox:
				this.StdCurveAnalysis.ItemsSource = null;

				this.UpdateColorByComboBox(2);
			}
			else
			{
                this.AssayCombo.ItemsSource = mainViewModel.Study.Assays;
                this.MarkerCombo.ItemsSource = mainViewModel.Study.Markers;

				// Allele filters are refreshed only when the study has at least one marker.
				if (mainViewModel.Study.Markers != null && mainViewModel.Study.Markers.Count > 0)
				{
					this.UpdateAlleleFilters();
				}
                this.SampleCombo.ItemsSource = mainViewModel.Study.Samples;

				// The number of color-by entries comes from the first experiment alone.
				this.UpdateColorByComboBox(mainViewModel.Study.AllExperiments[0].GetNumberColorByItems());

				// Clear the listview under Standard Curve Analysis checkbox:
				this.StdCurveAnalysis.ItemsSource = null;

				if(mainViewModel.Study.IsStdCurve)
				{
					List<string> firstAssayWithNoPlateControls;
					// Single-experiment studies always fill the list; multi-experiment studies
					// only when each experiment has plate controls. The out list is not used here.
					if (mainViewModel.Study.IsMultiExperimentStudy == false || mainViewModel.Study.IsEachExperimentHasPlateControlAssigned(out firstAssayWithNoPlateControls))
					{
						// Populate the listview under Standard Curve Analysis checkbox:
						this.StdCurveAnalysis.ItemsSource = mainViewModel.Study.Analysis as IEnumerable<StandardCurveAnalysis>;
					}
				}

				if (mainViewModel.Study.IsHrm)
				{
					// Reference wells are initialised for HRM studies before the handler sees the
					// tab.
					mainViewModel.PlateViewModel.InitializeReferenceWells();

					// Hide in DropdownPanel but show in DropdownPanel2
					if (this.Name == DropdownPanel2)
					{
						ManualCallLabel.Visibility = ManualCallCombo.Visibility = Visibility.Visible;
					}

				}
			}

			// Runs after the item sources are set, and SetText then refreshes the text each combo
			// shows.
			this.DisplayDropdownComboBoxes(tabSelection);
			this.AssayCombo.SetText();
			this.MarkerCombo.SetText();
			this.SampleCombo.SetText();

		}

		/// <summary>
		/// Forces the genotyping view model to recompute its allele display filter, doing nothing
		/// when either view model is missing.
		/// </summary>
		private void UpdateAlleleFilters()
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null )
			{
				return;
			}
			GenotypingViewModel genoViewModel = mainViewModel.GenotypingViewModel;
			if (genoViewModel == null)
			{
				return;
			}
			genoViewModel.ForceAlleleDisplayFilterUpdate();

		}

		private void DisplayDropdownComboBoxes(TabType tabSelection)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null)
			{
				return;
			}

			DropdownBase dropdownHandler = this.GetDropdownHandler(mainViewModel);
			if (dropdownHandler == null)
			{
				return;
			}

			// Stored only when a handler exists, so without one the derivative handler keeps
			// seeing the previous tab.
			this._tabSelection = tabSelection;
			dropdownHandler.HandleTabSelection(tabSelection);
		}

		private DropdownBase GetDropdownHandler(MainViewModel mainViewModel)
		{
			// A new handler is built when none exists or the study type changed. The checks are
			// not exclusive, so if several flags hold the last wins (genotyping over HRM over RQ
			// over standard curve); if none hold, the old handler, possibly null, stays.
			if (_dropdown == null || _dropdown.StudyStype != mainViewModel.Study.StudyType)
            {
                if (mainViewModel.Study.IsStdCurve)
                {
                    _dropdown = new StdCurveDropdown(this, mainViewModel.Study);
                }
                if (mainViewModel.Study.IsRq)
                {
                    _dropdown = new RqDropdown(this, mainViewModel.Study);
                }
                if (mainViewModel.Study.IsHrm)
                {
                    _dropdown = new HrmDropdown(this, mainViewModel.Study);
                }
				if (mainViewModel.Study.IsGenotyping)
				{
					_dropdown = new GenotypingDropdown(this, mainViewModel.Study);
				}

			}

			return _dropdown;
		}

		private void UpdateColorByComboBox(int numColorByItems = 2)
		{
			MainViewModel mainViewModel = this.DataContext as MainViewModel;
			if (mainViewModel == null)
			{
                return;
			}

			// Example: with two items only enum values 0 and 1 fit, so a current selection of 2 is
			// reset to the study's default before the combo is refilled.
			if ((int)mainViewModel.GraphViewModel.CurrentColorSelection >= numColorByItems)
			{
				// reset CurrentColorSelection to ColorByDefault
				mainViewModel.GraphViewModel.CurrentColorSelection = mainViewModel.Study.ColorByDefault;
			}

			var eEnumeration = new EnumerationExtension(typeof(ColorBy));
			var eValues = (object[])eEnumeration.ProvideValue(null);
			// The combo lists only the first numColorByItems ColorBy values, and the selected
			// index is set to the selection's integer value.
			this.ColorCombo.ItemsSource = eValues.Take(numColorByItems);
			// set ColorCombo to be equal to CurrentColorSelection
			this.ColorCombo.SelectedIndex = (int)mainViewModel.GraphViewModel.CurrentColorSelection;
		}

        public void UpdateAssayComboBox(ItemSelectCollection<Assay> assays)
        {
            // Clearing first makes the combo rebind even when the same collection instance is
            // passed again.
            this.AssayCombo.ItemsSource = null;
            this.AssayCombo.ItemsSource = assays;
            this.AssayCombo.SetText();
        }

        public void UpdateMarkerComboBox(ItemSelectCollection<Marker> markers)
        {
            this.MarkerCombo.ItemsSource = null;
            this.MarkerCombo.ItemsSource = markers;
            this.MarkerCombo.SetText();
        }

		/// <summary>
		/// Workaround for moving the 2nd set of label and combobox 
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Move the label and combobox to the start of the 2nd line
			if (this.Name == DropdownPanel2)
			{
				// In the second panel the plot type and reference labels move to column 0 with a
				// 20-unit left margin, and their combos to column 1.
				this.PlotTypeLabel.Margin = new Thickness(20, 0, 0, 0);
				this.ReferenceLabel.Margin = new Thickness(20, 0, 0, 0);

				Grid.SetColumn(this.PlotTypeLabel, 0);
				Grid.SetColumn(this.ReferenceLabel, 0);
				Grid.SetColumn(this.NormalizedMeltPlotTypeCombo, 1);
				Grid.SetColumn(this.ReferenceCombo, 1);
			}
		}

		private static DateTime _jeffTimer = DateTime.Now;
		private void ManualCallCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The timestamp is static, so all panels share one 300 ms window.
			var ts = DateTime.Now - _jeffTimer;

			// SelectAllExperiments is sent only outside a graph selection change and when over 300
			// ms have passed since the last recorded change. Example: changes at 0, 200 and 400 ms
			// after a quiet spell send once, at 0, because each later change comes 200 ms after
			// the one before.
			if (!GraphViewModel.SelectionChanging && ts.TotalMilliseconds > 300)
			{
				_jeffTimer = DateTime.Now;
				Messenger.Default.Send(new SelectAllExperiments());
			}
			// Every change outside a graph selection change restamps the time, so a steady stream
			// of changes keeps suppressing the message; changes during one leave the time
			// untouched.
			if (!GraphViewModel.SelectionChanging)
			{
				_jeffTimer = DateTime.Now;
			}
		}

	}
}
