/*
 * Edits per-assay analysis settings (baseline, threshold, Cq variation, RQ efficiency and
 * reference, HRM melt regions) of the study held by a MainViewModel, as a WPF dialog. The
 * constructor snapshots each assay's editable values and the RQ algorithm, and Cancel writes that
 * snapshot back. Apply pushes pending control values into the model and checks every row by
 * reading its text boxes into a scratch Assay. On success it re-snapshots and sends messages that
 * re-render wells and request analysis. OK reuses Apply, tab changes are blocked while entries
 * fail the same checks, and genotyping studies use alternate controls whose names end in "2".
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Eco.Common;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.Model.AnalysisSettings;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.View.Dialogs
{
	/// <summary>
	/// Interaction logic for AnalysisSettingsDlg.xaml
	/// </summary>
	public partial class AnalysisSettingsDlg : BaseEcoDialog
	{
	    /// <summary>
	    /// Written as the efficiency text of every RQ row when the algorithm at combo index 0 is
	    /// chosen.
	    /// </summary>
	    private const int OneHundredPercent = 100;
        /// <summary>
        /// Set by OnRenderCompleted; until then OnAlgorithmSelectionChanged ignores every call, so
        /// early selection events cannot rewrite row text.
        /// </summary>
        private bool _isRenderCompleted;
        /// <summary>
        /// True only while the algorithm at combo index 0 is selected; ReferenceAssay_Checked then
        /// keeps a single checked reference assay.
        /// </summary>
        private bool _enforceSingleReference;

        public AnalysisSettingsDlg(MainViewModel mainViewModel)
        {
            InitializeComponent();
            DataContext = mainViewModel;

            // For HRM studies the layout-driven analysis request and the HRM settings refresh run
            // before the snapshot, so Cancel restores the refreshed values rather than older ones.
            if (mainViewModel.Study.IsHrm)
            {
                if (mainViewModel.SendAnalysisRequestIfPlateLayoutChanged())
                {
                    Messenger.Default.Send(new SelectAllExperiments());
                }
                // Drops the last column of whichever Cq grid is active; ValidateCqSettings
                // likewise skips the Cq variation box for HRM studies.
                CqGrid.Columns.Remove(CqGrid.Columns.Last());
                mainViewModel.RefreshHrmCustomizeSettings();
            }

            PopulateBaseValues(mainViewModel);
        }

        /// <summary>
        /// Builds a fresh Assay per index from the live assay's fields, with HrmSetting constructed
        /// anew from the live one. The count comes from AnalysisSetting.Study.Assays while values
        /// come from Study.Assays, so both must list the same assays in the same order.
        /// </summary>
        private void PopulateBaseValues(MainViewModel mainViewModel)
        {
            var numAssays = mainViewModel.Study.AnalysisSetting.Study.Assays.Count;
            RestoreAssays = new Assay[numAssays];
            for (var i = 0; i < numAssays; i++)
            {
                RestoreAssays[i] = new Assay
                                     {
                                         IsAutoBaseline = mainViewModel.Study.Assays[i].IsAutoBaseline,
                                         BaselineStart = mainViewModel.Study.Assays[i].BaselineStart,
                                         BaselineEnd = mainViewModel.Study.Assays[i].BaselineEnd,
                                         IsAutoThreshold = mainViewModel.Study.Assays[i].IsAutoThreshold,
                                         ManualDeltaRnThreshold = mainViewModel.Study.Assays[i].ManualDeltaRnThreshold,
                                         CqVariationThreshold = mainViewModel.Study.Assays[i].CqVariationThreshold,
                                         PcrEfficiency = mainViewModel.Study.Assays[i].PcrEfficiency,
                                         EfficiencyError = mainViewModel.Study.Assays[i].EfficiencyError,
                                         IsReference = mainViewModel.Study.Assays[i].IsReference,
                                         HrmSetting = new HrmSetting(mainViewModel.Study.Assays[i].HrmSetting),
                                         Marker = mainViewModel.Study.Assays[i].Marker
                                     };
            }
            BaseRqAlgorithm = mainViewModel.Study.AnalysisSetting.RqSetting.RqAlgorithm;
        }

        /// <summary>
        /// Refilled by the constructor and after each successful Apply, so Cancel reverts to the
        /// last applied state, not the state when the dialog opened.
        /// </summary>
        private Assay[] RestoreAssays { get; set; }
        private RqAlgorithm BaseRqAlgorithm { get; set; }

	    protected override void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores first, so the model is reverted before the base handler runs.
            RestoreBaseValues();
	        base.Cancel_Click(sender, e);
        }

        private void RestoreBaseValues()
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }

            // If the assay count no longer matches the snapshot (for example 3 saved, 4 now),
            // nothing is restored, including the RQ algorithm.
            var numAssays = viewModel.Study.AnalysisSetting.Study.Assays.Count;
            if (numAssays != RestoreAssays.Count())
            {
                return;
            }

            for (var i = 0; i < numAssays; i++)
            {
                viewModel.Study.Assays[i].IsAutoBaseline = RestoreAssays[i].IsAutoBaseline;
                viewModel.Study.Assays[i].BaselineStart = RestoreAssays[i].BaselineStart;
                viewModel.Study.Assays[i].BaselineEnd = RestoreAssays[i].BaselineEnd;
                viewModel.Study.Assays[i].IsAutoThreshold = RestoreAssays[i].IsAutoThreshold;
                viewModel.Study.Assays[i].ManualDeltaRnThreshold = RestoreAssays[i].ManualDeltaRnThreshold;
                viewModel.Study.Assays[i].CqVariationThreshold = RestoreAssays[i].CqVariationThreshold;
                viewModel.Study.Assays[i].PcrEfficiency = RestoreAssays[i].PcrEfficiency;
                viewModel.Study.Assays[i].EfficiencyError = RestoreAssays[i].EfficiencyError;
                viewModel.Study.Assays[i].IsReference = RestoreAssays[i].IsReference;
                // A new HrmSetting is built so the live assay never shares an instance with the
                // snapshot.
                viewModel.Study.Assays[i].HrmSetting = new HrmSetting(RestoreAssays[i].HrmSetting);
                viewModel.Study.Assays[i].Marker = RestoreAssays[i].Marker;
            }

            viewModel.Study.AnalysisSetting.RqSetting.RqAlgorithm = BaseRqAlgorithm;
        }

        /// <summary>
        /// Apply_Click sets Handled to true on entry and back to false only when validation fails.
        /// The dialog therefore closes on valid input, and also when Apply returns early because
        /// the sender is not a Button or there is no view model.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Apply_Click(sender,e);
            if (e.Handled)
            {
                DialogResult = true;
            }  
        }
        
        /// <summary>
        /// Marks as reference every study sample whose Name equals the chosen sample's Name and
        /// clears the flag on all others. If two samples are both named "A", both become
        /// references.
        /// </summary>
        private void ReferenceSample_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }

            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only the first newly selected item is used.
            var selectedSample = e.AddedItems[0] as Sample;
            foreach (var sample in viewModel.Study.Samples)
            {
                sample.IsReference = selectedSample.Name == sample.Name;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // A null event argument is tolerated so the method can be called without a routed
            // event.
            if (e != null)
            {
                e.Handled = true;
            }

            AnalysisSettingsApplyBtn.Tag = true; // default cancel conditions should be overridden in SettingsTab_CurrentChanging

            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Captured before bindings are pushed so a ROX checkbox change can be detected after
            // them.
            var wasUsingRox = viewModel.Study.HasRoxNormalization;

            var window = VisualUtility.FindVisualParent<Window>(button);
            if (window != null)
            {
                var cqListView = VisualUtility.FindVisualChild<ListView>(window, GtIfy("CqAnalysisSettingList"));
                if (cqListView != null)
                {
                    // Pushes the current text and check states in the Cq list into their bound
                    // sources so the model holds the entries before validation and analysis.
                    BaseEcoDialog.UpdateBindingSources(cqListView,
                                                       TextBox.TextProperty,
                                                       ToggleButton.IsCheckedProperty);
                }

                BaseEcoDialog.UpdateBindingSources(RoxBox, ToggleButton.IsCheckedProperty);

                if (viewModel.Study != null)
                {
                    if (viewModel.Study.IsRq)
                    {
                        // The combo index is cast straight to RqAlgorithm, so the combo's item
                        // order must match the enum values; OnRenderCompleted applies the reverse
                        // cast.
                        viewModel.Study.AnalysisSetting.RqSetting.RqAlgorithm = (RqAlgorithm)rqAlgorithm.SelectedIndex;
                        UpdateRqBindingSources(window);
                    }

                    if (viewModel.Study.IsHrm)
                    {
                        UpdateHrmBindingSources(window);
                    }
                }
            }

            // Validation runs after the bindings were pushed, so on failure the model already
            // holds the entered values. No snapshot is taken and no messages are sent, and a later
            // Cancel still reverts to the previous snapshot.
            if (!ValidateSettings())
            {
                if (e != null)
                {
                    e.Handled = false;
                }
               
                AnalysisSettingsApplyBtn.Tag = false;
                return;
            }

            // Re-snapshot only after validation passed, making these values the ones Cancel will
            // restore.
            PopulateBaseValues(viewModel);
            // A changed ROX setting requires new ROX associations, a dye conflict check and a
            // re-render of the wells.
            if (viewModel.Study.HasRoxNormalization != wasUsingRox)
            {
                viewModel.UpdateRoxAssociations();
                viewModel.Study.CheckDyeConflict();
                Messenger.Default.Send(new RenderWells());//rerender wells for all stages of rox change
            }
            if (viewModel.SendAnalysisRequestIfPlateLayoutChanged())
            {
                Messenger.Default.Send(new SelectAllExperiments());
            }
            
            //notify of updated regions
            Messenger.Default.Send(new NormalizedRegionsUpdated(viewModel.Study.AnalysisSetting));

            // Every successful Apply ends with an analysis request, even when nothing changed.
            Messenger.Default.Send(new AnalysisRequest());
        }

        /// <summary>
        /// Unlike the Cq list, the RQ list also pushes Selector.IsSelected values.
        /// </summary>
        private void UpdateRqBindingSources(Window window)
        {
            var rqNormsDgrid = VisualUtility.FindVisualChild<ListView>(window, "RqAnalysisSettingTable");
            if (rqNormsDgrid != null)
            {
                BaseEcoDialog.UpdateBindingSources(rqNormsDgrid,
                                                   TextBox.TextProperty,
                                                   ToggleButton.IsCheckedProperty, Selector.IsSelectedProperty);
            }
        }

        private void UpdateHrmBindingSources(Window window)
        {
            var hrmNormsDgrid = VisualUtility.FindVisualChild<ListView>(window, "HrmAnalysisSettingList");
            if (hrmNormsDgrid != null)
            {
                BaseEcoDialog.UpdateBindingSources(hrmNormsDgrid, TextBox.TextProperty);
            }
        }

        /// <summary>
        /// False when there is no view model, so the non-genotyping controls are used by default.
        /// </summary>
        private bool IsGT
        {
            get
            {
                var viewModel = DataContext as MainViewModel;
                return viewModel != null && viewModel.Study.IsGenotyping;
            }
        }

        private GridView CqGrid
        {
            get { return IsGT ? CqGridView2 : CqGridView; }
        }

        private ListView CqList
        {
            get { return IsGT ? CqAnalysisSettingList2 : CqAnalysisSettingList; }
        }

        /// <summary>
        /// In genotyping studies "txtThreshold" becomes "txtThreshold2"; otherwise the name is
        /// returned unchanged.
        /// </summary>
        private string GtIfy(string nonGtName)
        {
            return IsGT ? nonGtName + "2" : nonGtName;
        }

        private CheckBox RoxBox
        {
            get { return IsGT ? roxNormalize2 : roxNormalize; }
        }

        /// <summary>
        /// One scratch Assay is reused for every row and all three checks, and the model is never
        /// written here. The Cq row index is also used for the RQ and HRM lists, so the three lists
        /// must hold their rows in the same order. Checking stops at the first failing row.
        /// </summary>
        private bool ValidateSettings()
        {
            var assay = new Assay();
            for (var i = 0; i < CqList.Items.Count; i++)
            {
                if (!ValidateCqSettings(assay, i))
                {
                    return false;
                }
                if(!ValidateRqSettings(assay, i))
                {
                    return false;
                }
                if (!ValidateHrmSettings(assay, i))
                {
                    return false;
                }
            }
            return true;
        }

        private bool ValidateCqSettings(Assay assay, int index)
        {
            // A row without a generated container (not realized) is treated as valid and is not
            // checked.
            var lvir = (ListViewItem)CqList.ItemContainerGenerator.ContainerFromIndex(index);
            if (lvir == null)
            {
                return true;
            }

            assay.IsAutoBaseline =
                VisualUtility.FindVisualChild<CheckBox>(lvir, GtIfy("cbAutoBaseline")).IsChecked.Value;

            int baselineStart;
            var txtBaselineStart = VisualUtility.FindVisualChild<TextBox>(lvir, GtIfy("txtBaselineStart"));
            // The literal text "Auto" is accepted without parsing. Any other text must parse as an
            // int, so "3" passes and "3.5" fails the row.
            if (txtBaselineStart.Text != "Auto")
            {
                if (int.TryParse(txtBaselineStart.Text, out baselineStart))
                {
                    assay.BaselineStart = baselineStart;
                }
                else
                {
                    return false;
                }
            }

            int baselineEnd;
            var txtBaselineEnd = VisualUtility.FindVisualChild<TextBox>(lvir, GtIfy("txtBaselineEnd"));
            if (txtBaselineEnd.Text != "Auto")
            {
                if (int.TryParse(txtBaselineEnd.Text, out baselineEnd))
                {
                    assay.BaselineEnd = baselineEnd;
                }
                else
                {
                    return false;
                }
            }

            assay.IsAutoThreshold =
                VisualUtility.FindVisualChild<CheckBox>(lvir, GtIfy("cbAutoThreshold")).IsChecked.Value;

            double deltaThreshold;
            var txtThreshold = VisualUtility.FindVisualChild<TextBox>(lvir, GtIfy("txtThreshold"));
            // The threshold is parsed as a double, so "0.2" passes where a baseline value would
            // not.
            if (txtThreshold.Text != "Auto")
            {
                if (double.TryParse(txtThreshold.Text, out deltaThreshold))
                {
                    assay.ManualDeltaRnThreshold = deltaThreshold;
                }
                else
                {
                    return false;
                }
            }

            double cqVariationThreshold;
            var viewModel = DataContext as MainViewModel;
            // The Cq variation box is read only for studies that are neither HRM nor genotyping.
            // Its name is not passed through GtIfy, so it is found only in the non-genotyping
            // list.
            if (viewModel != null && viewModel.Study != null && !viewModel.Study.IsHrm && !viewModel.Study.IsGenotyping)
            {
                var txtCqVariation = VisualUtility.FindVisualChild<TextBox>(lvir, "txtCqVariationThreshold");
                if (double.TryParse(txtCqVariation.Text, out cqVariationThreshold))
                {
                    assay.CqVariationThreshold = cqVariationThreshold;
                }
                else
                {
                    return false;
                }
            }

            // ValidateCq may report a problem either by returning a message or by throwing; either
            // is shown to the user.
            try
            {
                var message = assay.ValidateCq();
                if (string.IsNullOrEmpty(message))
                {
                    return true;
                }
                MessageBox.Show(message, "Analysis Settings Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Analysis Settings Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached only after a message box has been shown, either for a returned message or
            // for an exception.
            return false;
        }

        private bool ValidateRqSettings(Assay assay, int index)
        {
            // Unrealized RQ rows are accepted unchecked, as in the Cq check.
            var lvir = (ListViewItem)RqAnalysisSettingTable.ItemContainerGenerator.ContainerFromIndex(index);
            if (lvir == null)
            {
                return true;
            }

            // Each helper returns false when its control is missing or its text does not parse, so
            // a row can fail here with no message shown.
            if (!ValidatePcrEfficiency(lvir, assay)) return false;
            if (!ValidateEfficiencyError(lvir, assay)) return false;
            if (!ValidateIsReference(lvir, assay)) return false;

            // A non-empty ValidateRq message fails the row silently; unlike the Cq check, nothing
            // is displayed.
            return string.IsNullOrEmpty(assay.ValidateRq());
        }

        private bool ValidateHrmSettings(Assay assay, int index)
        {
            var viewModel = DataContext as MainViewModel;
            // HRM rows are checked only for a non-empty HRM study; in every other case this check
            // passes.
            if (viewModel == null || viewModel.Study.IsEmpty || !viewModel.Study.IsHrm)
            {
                return true;
            }

            var lvir = (ListViewItem)HrmAnalysisSettingList.ItemContainerGenerator.ContainerFromIndex(index);
            if (lvir == null)
            {
                return true;
            }

            var txtPreStart = VisualUtility.FindVisualChild<TextBox>(lvir, "txtPreStart");
            var txtPreEnd = VisualUtility.FindVisualChild<TextBox>(lvir, "txtPreEnd");
            var txtPostStart = VisualUtility.FindVisualChild<TextBox>(lvir, "txtPostStart");
            var txtPostEnd = VisualUtility.FindVisualChild<TextBox>(lvir, "txtPostEnd");

            double preMeltStart, preMeltEnd, postMeltStart, postMeltEnd;
            // All four region bounds must parse as doubles, for example "60.5"; if any fails, the
            // row fails without a message.
            if (double.TryParse(txtPreStart.Text, out preMeltStart)
                && double.TryParse(txtPreEnd.Text, out preMeltEnd)
                && double.TryParse(txtPostStart.Text, out postMeltStart)
                && double.TryParse(txtPostEnd.Text, out postMeltEnd))
            {
                assay.HrmSetting.PreMeltStart = preMeltStart;
                assay.HrmSetting.PreMeltEnd = preMeltEnd;
                assay.HrmSetting.PostMeltStart = postMeltStart;
                assay.HrmSetting.PostMeltEnd = postMeltEnd;
                // Any message from HrmSetting.Validate fails the row but is not shown.
                return string.IsNullOrEmpty(assay.HrmSetting.Validate());
            }
            
            return false;
        }

        /// <summary>
        /// Fails when the efficiency box is absent or its text is not a double; otherwise the value
        /// is copied into the scratch assay.
        /// </summary>
        private bool ValidatePcrEfficiency(ListViewItem lvir, Assay assay)
        {
            double conversion;
            var txtPcrEfficiency = VisualUtility.FindVisualChild<TextBox>(lvir, "txtPcrEfficiency");
            if (txtPcrEfficiency != null && double.TryParse(txtPcrEfficiency.Text, out conversion))
            {
                assay.PcrEfficiency = conversion;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as ValidatePcrEfficiency, applied to the efficiency error box.
        /// </summary>
        private bool ValidateEfficiencyError(ListViewItem lvir, Assay assay)
        {
            double conversion;
            var txtEfficiencyError = VisualUtility.FindVisualChild<TextBox>(lvir, "txtEfficiencyError");
            if (txtEfficiencyError != null && double.TryParse(txtEfficiencyError.Text, out conversion))
            {
                assay.EfficiencyError = conversion;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing checkbox fails the row; otherwise its checked state is copied.
        /// </summary>
        private bool ValidateIsReference(ListViewItem lvir, Assay assay)
        {
            var cbIsReference = VisualUtility.FindVisualChild<CheckBox>(lvir, "cbIsRefAssay");
            if (cbIsReference != null)
            {
                assay.IsReference = cbIsReference.IsChecked.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subscribes on the tab items' collection view so a tab change can be cancelled before it
        /// takes effect.
        /// </summary>
        private void AnalysisSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsTabControl.Items.CurrentChanging += SettingsTab_CurrentChanging;
        }

        private void SettingsTab_CurrentChanging(object sender, System.ComponentModel.CurrentChangingEventArgs e)
        {
            // The entries are validated without being applied, and the Tag holds the result
            // for the check below.
            var originalApplyTag = AnalysisSettingsApplyBtn.Tag;
            AnalysisSettingsApplyBtn.Tag = ValidateSettings(); // Validate entries before switching tab
            // The Tag is false only when validation fails, so false here means
            // the entries are invalid and the tab switch must be blocked.
            if (e.IsCancelable && AnalysisSettingsApplyBtn.Tag.Equals(false))
            {
                // During CurrentChanging the collection view's CurrentItem is still the tab being
                // left, so reselecting it keeps the user on that tab.
                var newTab = ((System.ComponentModel.ICollectionView)sender).CurrentItem;
                e.Cancel = true;
                SettingsTabControl.SelectedItem = newTab;
            }
            // Putting the previous Tag back keeps this temporary result from replacing the value
            // Apply set.
            AnalysisSettingsApplyBtn.Tag = originalApplyTag;
        }

        private void OnAlgorithmSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_isRenderCompleted)
            {
                return;
            }

            // Index 0 fixes efficiency at "100" and error at "0" with both boxes disabled, and
            // allows one reference assay. If three references are checked, all are cleared,
            // leaving none, and the user must pick one again.
            if (rqAlgorithm.SelectedIndex == 0)
            {
                ChangeTextboxBehavior("txtPcrEfficiency", false, OneHundredPercent.ToString());
                ChangeTextboxBehavior("txtEfficiencyError", false, "0");

                if (GetAssayReferenceCount() > 1)
                {
                    ClearAssayReferences();
                }
                _enforceSingleReference = true;
                var window = VisualUtility.FindVisualParent<Window>(sender as DependencyObject);
                if (window != null)
                {
                    // Pushes the forced text and cleared checkboxes into the model right away.
                    UpdateRqBindingSources(window);
                }
            }
            else
            {
                // Other algorithms re-enable the boxes but keep whatever text they hold.
                ChangeTextboxBehavior("txtPcrEfficiency", true, null);
                ChangeTextboxBehavior("txtEfficiencyError", true, null);
                _enforceSingleReference = false;
            }
        }

        /// <summary>
        /// Acts only on realized rows. Text is overwritten only when disabling, so the default
        /// value is ignored when enabling.
        /// </summary>
        private void ChangeTextboxBehavior(string textboxName, bool enable, string defaultDisableValue)
        {
            for(var i = 0; i < RqAnalysisSettingTable.Items.Count; i++)
            {
                var lvir = (ListViewItem)RqAnalysisSettingTable.ItemContainerGenerator.ContainerFromIndex(i);
                if (lvir == null)
                {
                    continue;
                }

                var textBox = VisualUtility.FindVisualChild<TextBox>(lvir, textboxName);
                if (textBox != null)
                {
                    textBox.IsEnabled = enable;
                    if (!enable)
                    {
                        textBox.Text = defaultDisableValue;
                    }
                }
            }
        }

        /// <summary>
        /// Counts checked reference boxes on realized rows only; an indeterminate box counts as
        /// unchecked.
        /// </summary>
        private int GetAssayReferenceCount()
        {
            var refCount = 0;
            for (var i = 0; i < RqAnalysisSettingTable.Items.Count; i++)
            {
                var lvir = (ListViewItem)RqAnalysisSettingTable.ItemContainerGenerator.ContainerFromIndex(i);
                if (lvir == null)
                {
                    continue;
                }

                var refAssay = VisualUtility.FindVisualChild<CheckBox>(lvir, "cbIsRefAssay");
                if (refAssay != null)
                {
                    if (refAssay.IsChecked.GetValueOrDefault())
                    {
                        refCount++;
                    }
                }
            }
            return refCount;
        }

        /// <summary>
        /// Unchecks every realized reference box, with no exception for the one just checked;
        /// callers re-check it when needed.
        /// </summary>
        private void ClearAssayReferences()
        {
            for (var i = 0; i < RqAnalysisSettingTable.Items.Count; i++)
            {
                var lvir = (ListViewItem)RqAnalysisSettingTable.ItemContainerGenerator.ContainerFromIndex(i);
                if (lvir == null)
                {
                    continue;
                }

                var refAssay = VisualUtility.FindVisualChild<CheckBox>(lvir, "cbIsRefAssay");
                if (refAssay != null)
                {
                    refAssay.IsChecked = false;
                }
            }
        }

        private void OnRenderCompleted(object sender, EventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }
            // The flag is set before the index is assigned, so the resulting selection change is
            // handled and the saved algorithm's textbox rules take effect.
            _isRenderCompleted = true;
            rqAlgorithm.SelectedIndex = (int)viewModel.Study.AnalysisSetting.RqSetting.RqAlgorithm;
        }

        private void ReferenceAssay_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb == null)
            {
                return;
            }

            // When a second box is checked the count reaches 2, every box is cleared, and the
            // sender is re-checked. Only the newest reference remains, and the re-check then
            // counts 1, so it does not repeat.
            if (_enforceSingleReference)
            {
                if (GetAssayReferenceCount() > 1)
                {
                    ClearAssayReferences();
                    cb.IsChecked = true;
                }
            }
        }

        private void cbAutoBaseline_Click(object sender, RoutedEventArgs e)
        {
            // GetUpdatedAssay pushes the Cq list's bindings first, so the assay already reflects
            // the click.
            var assay = GetUpdatedAssay(sender);
            if (assay == null)
            {
                return;
            }

            // Only turning automatic baseline on with invalid baselines resets them to the
            // defaults; turning it off keeps the current values.
            if (assay.IsAutoBaseline && assay.IsInvalidBaselines()) // system will try to calculate defaults, likely to fail.
            {
                assay.BaselineStart = Assay.DefaultBaselineStart;
                assay.BaselineEnd = Assay.DefaultBaselineEnd;
            }
        }

        private void cbAutoThreshold_Click(object sender, RoutedEventArgs e)
        {
            var assay = GetUpdatedAssay(sender);
            if (assay == null)
            {
                return;
            }

            // Mirrors the baseline handler: the default threshold is written only when automatic
            // threshold is on and the current threshold is invalid.
            if (assay.IsAutoThreshold && assay.IsInvalidThreshold()) // system will try to calculate defaults, likely to fail.
            {
                assay.ManualDeltaRnThreshold = Assay.DefaultDeltaRnThreshold;
            }
        }

        /// <summary>
        /// Returns the clicked row's Assay after pushing all Cq list bindings. It returns null if
        /// the sender is not a CheckBox, its DataContext is not an Assay, or the window or list
        /// cannot be found, and the click handlers then do nothing.
        /// </summary>
        private Assay GetUpdatedAssay(object sender)
        {
            var cb = sender as CheckBox;
            if (cb == null)
            {
                return null;
            }

            var assay = cb.DataContext as Assay;
            if(assay == null)
            {
                return null;
            }

            var window = VisualUtility.FindVisualParent<Window>(cb);
            if (window == null)
            {
                return null;
            }

            var cqListView = VisualUtility.FindVisualChild<ListView>(window, GtIfy("CqAnalysisSettingList"));
            if (cqListView == null)
            {
                return null;
            }

            BaseEcoDialog.UpdateBindingSources(cqListView,
                                               TextBox.TextProperty,
                                               ToggleButton.IsCheckedProperty);

            return assay;
        }

        private void DefaultNormalizationClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null)
            {
                return;
            }

            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var assay = button.DataContext as Assay;
            if(assay == null)
            {
                return;
            }

            // Replaces the row assay's whole HrmSetting with the computed defaults for the study;
            // this reaches the model at once, and Cancel can still revert it from the snapshot.
            assay.HrmSetting = NormalizationInterval.CalculateDefaults2(viewModel.Study, assay);
        }
	}
}
