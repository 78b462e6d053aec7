namespace Eco.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Eco.Common;
    using Eco.Model;
    using Eco.Model.Analysis;
    using Eco.Model.Messages;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Messaging;
    using log4net;

    public class MainViewModel : ViewModelBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MainViewModel));

        private bool _isBusy;
        private StdCurveViewModel _stdCurveViewModel;
        private RqViewModel _rqViewModel;
        private HrmViewModel _hrmViewModel;
        private GenotypingViewModel _genotypingViewModel;
        private List<List<Well>> _previousWellSettings = new List<List<Well>>();
        private bool _previousRoxNormalization;
        private bool _autoScroll = true;
        private bool _isLassoEnabled;
        private bool _isLassoButtonEnabled;

        public GraphViewModel GraphViewModel2 { get; private set; }

        public GraphViewModel GraphViewModel { get; private set; }

        public PlateViewModel PlateViewModel { get; private set; }

        public PlateTemplateViewModel PlateTemplateViewModel { get; private set; }

        public IDialogService DialogService { get; private set; }

        /// <summary>
        /// Gets or sets the study view model.
        /// </summary>
        public StudyViewModel StudyViewModel { get; set; }

        /// <summary>
        /// Gets or sets the study.
        /// </summary>
        public Study Study
        {
            get
            {
                return this.StudyViewModel.Study;
            }

            set
            {
                this.StudyViewModel.Study = value;
                RaisePropertyChanged(() => this.Study);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the app is busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy; 
            }

            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => this.IsBusy);
            }
        }

        public IWellTable WellTable { get; set; }

        #region test mode

        private bool GatherTimingMetrics { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the StdCurve view model.
        /// </summary>
        public StdCurveViewModel StdCurveViewModel
        {
            get
            {
                return _stdCurveViewModel;
            }

            // Each study-type view model also becomes WellTable, so WellTable always points at the
            // one assigned most recently.
            set
            {
                _stdCurveViewModel = value;
                WellTable = value;
                RaisePropertyChanged(() => this.StdCurveViewModel);
            }
        }

        /// <summary>
        /// Gets or sets the Rq view model.
        /// </summary>
        public RqViewModel RqViewModel
        {
            get
            {
                return _rqViewModel;
            }

            set
            {
                _rqViewModel = value;
                WellTable = value;
                RaisePropertyChanged(() => this.RqViewModel);
            }
        }

        /// <summary>
        /// Gets or sets the HRM view model.
        /// </summary>
        public HrmViewModel HrmViewModel
        {
            get
            {
                return _hrmViewModel;
            }

            set
            {
                _hrmViewModel = value;
                WellTable = value;
                RaisePropertyChanged(() => this.HrmViewModel);
            }
        }

        /// <summary>
        /// Gets or sets the genotyping view model.
        /// </summary>
        public GenotypingViewModel GenotypingViewModel
        {
            get
            {
                return _genotypingViewModel;
            }

            set
            {
                _genotypingViewModel = value;
                WellTable = value;
                RaisePropertyChanged(() => this.GenotypingViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the list should automatically scroll
        /// to the most recently added item.
        /// </summary>
        public bool AutoScroll
        {
            get
            {
                return _autoScroll;
            }
            
            set
            {
                _autoScroll = value;
                RaisePropertyChanged(() => this.AutoScroll);
            }
        }

        /// <summary>
        /// Gets or sets the selected experiment names.
        /// </summary>
        public IList<string> SelectedExperimentNames { get; set; }

        /// <summary>
        /// Gets a value indicating whether the study is in a state where manual calling is allowed.
        /// </summary>
        public bool CanManualCall
        {
            // Manual calls are offered only for a non-empty HRM or genotyping study.
            get
            {
                return !this.Study.IsEmpty && (this.Study.IsHrm || this.Study.IsGenotyping);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the study is in dual highlight mode.
        /// </summary>
        public bool DualHighlightMode
        {
            get
            {
                // Returns false when there is no study, the study is not genotyping, or the
                // genotyping view model has not been built yet, so the check is usable before a
                // file is loaded.
                if (this.Study == null || !this.Study.IsGenotyping || this.GenotypingViewModel == null)
                {
                    return false;
                }

                return this.GenotypingViewModel.AlleleDisplayFilter == AlleleFilterOption.Both;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Lasso button (in manual call mode) is enabled.
        /// </summary>
        public bool IsLassoEnabled
        {
            get
            {
                return _isLassoEnabled; 
            } 
            
            set
            {
                _isLassoEnabled = value;
                RaisePropertyChanged(() => this.IsLassoEnabled);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether calling is in progress.
        /// </summary>
        public bool IsLassoButtonEnabled
        {
            get
            {
                return _isLassoButtonEnabled; 
            }

            set
            {
                _isLassoButtonEnabled = value;
                RaisePropertyChanged(() => this.IsLassoButtonEnabled);
            }
        }
        /// <summary>
        /// StudyViewModel is created first because the Study property reads through it, and the
        /// graph, plate and template view models receive this instance. The second graph is fixed
        /// to the normalized melting curve, while the first keeps its own type. After construction,
        /// AnalysisRequest and CqVariationOutOfRange messages from anywhere in the app are routed
        /// to the handlers below.
        /// </summary>
        public MainViewModel(IDialogService dialogService)
        {
            this.StudyViewModel = new StudyViewModel(this);

            this.GraphViewModel = new GraphViewModel(this);
            this.GraphViewModel2 = new GraphViewModel(this);
            this.GraphViewModel2.SetCurrentGraphType(GraphInfo.GraphType.NormalizedMeltingCurve);
            this.PlateViewModel = new PlateViewModel(this);

            this.PlateTemplateViewModel = new PlateTemplateViewModel(this);
            this.SelectedExperimentNames = new List<string>();

            this.DialogService = dialogService;

            Messenger.Default.Register<AnalysisRequest>(this, this.OnAnalysisRequest);
            Messenger.Default.Register<CqVariationOutOfRange>(this, this.OnCqVariationOutOfRange);

            _log.Debug("Eco data analysis application starting.");
        }

        /// <summary>
        /// Handles the AnalysesRequest message.
        /// Invoked from plate or threshold update, display type change, etc.
        /// </summary>
        /// <param name="request">The request.</param>
        private void OnAnalysisRequest(AnalysisRequest request)
        {
            // Runs the analysis for the current study type and stores it in Study.Analysis.
            // Exactly one branch applies, and an unknown study type returns with Study.Analysis
            // left as it was.
            var sw = new System.Diagnostics.Stopwatch();
            if (this.GatherTimingMetrics)
            {
                sw.Start();
            }

            object analysis;
            if (this.Study.IsStdCurve)
            {
                IEnumerable<StandardCurveAnalysis> lb = StandardCurveAnalysis.AnalyzeStudy(this.Study);
                // Only usable results are kept, and they are materialized with ToList so later
                // readers of Study.Analysis get fixed results.
                analysis = lb.Where(StandardCurveAnalysis.IsUsable).ToList();  
            }
            else if (this.Study.IsRq)
            {
                analysis = RelativeQuantityAnalysis.AnalyzeStudy(this.Study);
                // When the RQ analysis yields null, the graph is still refreshed, but
                // Study.Analysis keeps its previous value and the threshold bar and master-plate
                // steps are skipped.
                if (analysis == null)
                {
                    this.GraphViewModel.Update();
                    return;
                }
            }
            else if (this.Study.IsHrm)
            {
                IEnumerable<HighResolutionMeltAnalysis> hrmComputations = HighResolutionMeltAnalysis.AnalyzeStudy(this.Study);
                analysis = hrmComputations.Where(HighResolutionMeltAnalysis.IsUsable).ToList();

                // Refresh color coded region bars on Normalized HRM tab
                Messenger.Default.Send(new NormalizedRegionsUpdated(this.Study.AnalysisSetting));
            }
            else if (this.Study.IsGenotyping)
            {
                IEnumerable<GenotypingAnalysis> genotypingComputations = GenotypingAnalysis.AnalyzeStudy(this.Study);
                analysis = genotypingComputations.Where(GenotypingAnalysis.IsUsable).ToList();

                // Refresh color coded region bars on Normalized Genotyping tab
                Messenger.Default.Send(new NormalizedRegionsUpdated(this.Study.AnalysisSetting));
            }
            else
            {
                // Invalid study type.
                return;
            }

            if (this.GatherTimingMetrics)
            {
                sw.Stop();
                TimeSpan ts = sw.Elapsed;
            }

            // Refresh the color coded threshold bar on the 'PCR Settings' tab
            if (this.Study.HasPcrStage)
            {
                Messenger.Default.Send(new ThresholdBarUpdated(this.Study.AnalysisSetting));
            }

            // The handler object is created only for what its constructor does and is not kept.
            if (this.Study.IsMasterPlateExist())
            {
                var spe = new CqVariationMultiPlateHandler(this.Study);
            }

            // save Analysis
            this.Study.Analysis = analysis;

            // Study.Analysis is assigned before the graphs update so they draw from the new
            // results. A request with SuppressGraphUpdate stores the results without redrawing.
            if (!request.SuppressGraphUpdate)
            {
                this.GraphViewModel.Update();
                this.GraphViewModel2.Update();
            }
        }
        
        private void OnCqVariationOutOfRange(CqVariationOutOfRange obj)
        {
            this.Study.FlagOutOfRangeTheseFiles(obj.ExperimentNames);
        }

        public void OpenFile(string filename)
        {
            // Load data
            if (Study.IsMatchingExtension(filename))
            {
                // Create a default experiment in tandem with the study
                LoadFakeExperiment(string.Empty);
                // Opening a study first loads the default experiment and then closes it. See
                // LoadFakeExperiment.
                if (this.StudyViewModel.OpenFile(filename))
                {
                    this.StudyViewModel.Study.CheckDyeConflict();
                    // update display setting
                    Messenger.Default.Send(new UpdateTabDisplay());
                }
            }
            else
            {
                // Create an empty study.  Ensure we don't trigger a cascade of recalculations
                // when the tables are loaded by creating an empty study, loading the tables,
                // and then assigning it to the real study. 
                this.StudyViewModel.Study = new Study();
                // Run files and folders are loaded into a fresh Study. Well data, then analysis
                // settings, then the type view models are built in that order, because the
                // settings read AllExperiments and the view models read the loaded well table.
                if (Experiment.IsMatchingExtension(filename))
                {
                    this.Study.LoadExperimentFile(filename);
                }
                else
                {
                    // Create a fake experiment for the specified path.  Assume it is a folder and
                    // will potentially contain one or more experiments.
                    LoadFakeExperiment(filename);
                }

                this.Study.LoadWellDataFromExperiments();
                this.Study.AnalysisSetting.LoadAnalysisSettings(this.Study.AllExperiments);
                CreateViewModelSpecific(this.Study.WellTable.WellRows);
            }

            // Any file open clears the experiment selection and broadcasts UpdateStudy.
            this.SelectedExperimentNames = new List<string>();
            Messenger.Default.Send(new UpdateStudy());
        }

        private void LoadFakeExperiment(string filename)
        {
            // Works only for an empty name. It loads the bundled Default.ecod from the app folder
            // and then closes it, so the study gets the default plate-control data without keeping
            // that experiment.
            if (!string.IsNullOrEmpty(filename))
            {
                // Not a fake experiment
                return;
            }

            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Default.ecod");

            // Create default Well PC information for file compatibility with previous versions.
            this.Study.LoadExperimentFile(filePath);

            // Don't really want the empty experiment associated with the study.
            this.Study.Close();
        }
        public void ReloadExperimentWellData()
        {
            this.Study.LoadWellDataFromExperiments();
            CreateViewModelSpecific(this.Study.WellTable.WellRows);
            Messenger.Default.Send(new UpdateStudy());
        }

        public void ApplyFilter()
        {
            if (this.Study.IsStdCurve && this.StdCurveViewModel != null)
            {
                this.StdCurveViewModel.ApplyFilter();
            }

            if (this.Study.IsRq && this.RqViewModel != null)
            {
                this.RqViewModel.ApplyFilter();
            }

            if (this.Study.IsHrm && this.HrmViewModel != null)
            {
                this.HrmViewModel.ApplyFilter();
            }

            if (this.Study.IsGenotyping && this.GenotypingViewModel != null)
            {
                this.GenotypingViewModel.ApplyFilter();
            }
        }

        /// <summary>
        /// A single-experiment study colors the graph by well. Genotyping overrides this with color
        /// by call further down.
        /// </summary>
        public void CreateViewModelSpecific(IEnumerable<WellRow> wellRows)
        {
            if (this.Study.AllExperiments.Count == 1)
            {
                this.GraphViewModel.CurrentColorSelection = ColorBy.Well;
            } 

            Type studyType = this.Study.StudyType;
            if (studyType != null)
            {
                if (this.Study.IsStdCurve)
                {
                    this.StdCurveViewModel = new StdCurveViewModel(this.Study, wellRows);
                }
                else if (this.Study.IsRq)
                {
                    this.RqViewModel = new RqViewModel(this.Study, wellRows);
                }
                else if (this.Study.IsHrm)
                {
                    this.HrmViewModel = new HrmViewModel(this.Study, wellRows);
                }
                else if (this.Study.IsGenotyping)
                {
                    this.GenotypingViewModel = new GenotypingViewModel(this.Study, wellRows);
                    if (this.Study.AllExperiments.Count == 1)
                    {
                        this.GraphViewModel.CurrentColorSelection = ColorBy.Call;
                    }
                }

                if (this.GraphViewModel != null)
                {
                    // Single-read genotyping studies show raw fluorescence on both the plain and
                    // the ROX plot selections.
                    if (this.Study.IsSingleReadGtExperimentStudy)
                    {
                        this.GraphViewModel.CurrentAmplificationPlotTypeSelection = AmplificationPlotType.Fluorescence;
                        this.GraphViewModel.CurrentRoxAmplificationPlotTypeSelection = RoxAmplificationPlotType.Fluorescence;
                    }

                    this.GraphViewModel.IsNotSingleReadGt = !this.Study.IsSingleReadGtExperimentStudy;
                }

                // Ends by snapshotting the plate layouts and requesting a new analysis, so every
                // rebuild leaves _previousWellSettings matching the wells just loaded.
                UpdateWellTableStatus();

                // To calculate the Point One Rule for the Std Curve and genotyping study, need to
                // push plate layout information back to Eco. This was done when opening the file previously 
                // but not when the Std Cure's threshold (Amplification Settings) is changed.
                SavePlateLayoutsAndAnalyze();
            }
            else
            {
                // With no study type, an empty StdCurveViewModel is assigned so WellTable still
                // refers to a table. The analysis is cleared.
                this.RqViewModel = null;
                this.StdCurveViewModel = new StdCurveViewModel(null, new List<WellRow>());
                this.Study.Analysis = null;
            }
        }

        public void UpdateWellTableStatus()
        {
            if (this.Study.IsMultiExperimentStudy)
            {
                this.Study.FlagNoPlateControlExperiments();
            }
        }

        public void SetPcWells(IEnumerable<Well> availableWells, bool set)
        {
            foreach (Well well in availableWells)
            {
                SetPcIndividualWell(well, set);
            }

            // availableWells is enumerated a second time here to build the log text.
            string pcWell = string.Join(", ", availableWells.Select(item => item.Name));

            _log.DebugFormat("{0} Plate Control for {1} well", set ? "Set" : "Reset", pcWell);
        }

        public void SetPcIndividualWell(Well well, bool set)
        {
            // Each changed well is re-rendered through the RenderWell message.
            well.IsPlateControl = set;
            Messenger.Default.Send(new RenderWell(well));
        }

        /// <summary>
        /// Determine if the current plate layout assignments are different from the last
        /// known plate layout assignments. If so, update the wellTable to reflect any changes
        /// to the PC, NTC, IncludedInfo. In addition, reanalyze the data.
        /// </summary>
        /// <returns> if changed</returns>
        public bool SendAnalysisRequestIfPlateLayoutChanged()
        {
            // Get current plate layout info associated from eco file. 
            List<List<Well>> currentWellSettings = this.Study.AllExperiments.OrderBy(experiment => experiment.Name).Select(experiment => experiment.PlateLayout.Wells.ToList()).ToList();
            // Plate snapshots are ordered by experiment name so that index i refers to the same
            // experiment in both the previous and current lists. If any experiment changed, its
            // layout is pushed and its table reloaded, then all type view models are rebuilt. The
            // rebuild also requests an analysis, and the snapshot is saved again.
            if (IsUpdatedPlateFromEco(currentWellSettings))
            {
                // After a layout change, every assay, sample and marker is reselected so the
                // rebuilt tables do not hide new entries.
                if (this.Study.IsStdCurve || this.Study.IsRq || this.Study.IsGenotyping)
                {
                    SelectAllAssaysMarkersSamples();
                }

                ReloadExperimentWellData();
                SavePlateConfiguration(currentWellSettings);

                return true;
            }

            // Requested to process only if Well is excluded/included without Eco update.
            if (IsExcludeIncludeChangeOnly(currentWellSettings))
            {
                this.SavePlateLayoutsAndAnalyze(currentWellSettings);
            }

            return false;
        }

        private void SavePlateConfiguration(List<List<Well>> currentWellSettings)
        {
            // The snapshot is cloned so later edits to the live wells do not change what the next
            // comparison sees.
            this._previousWellSettings = currentWellSettings.Clone();
            this._previousRoxNormalization = this.Study.HasRoxNormalization;
        }

        private void SelectAllAssaysMarkersSamples()
        {
            foreach (Assay assay in this.Study.Assays)
            {
                assay.IsSelected = true;
            }

            foreach (Sample sample in this.Study.Samples)
            {
                sample.IsSelected = true;
            }

            foreach (Marker marker in this.Study.Markers)
            {
                marker.IsSelected = true;
            }
        }

        private bool IsExcludeIncludeChangeOnly(IList<List<Well>> currentWellSettings)
        {
            // Returns true at the first experiment whose wells differ from the snapshot. With an
            // empty snapshot, such as before any save, it returns false.
            for (int i = 0; i < _previousWellSettings.Count; i++)
            {
                if (!_previousWellSettings[i].Compare(currentWellSettings[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsUpdatedPlateFromEco(IList<List<Well>> currentWellSettings)
        {
            bool result = false;
            // Walks the current list and indexes the snapshot with the same position, so the
            // snapshot needs at least as many experiments as the current study.
            for (int i = 0; i < currentWellSettings.Count; i++)
            {
                // A change in ROX normalization fails this test for every experiment, so all of
                // them are pushed and reloaded together.
                if (_previousWellSettings[i].Compare2(currentWellSettings[i]) && _previousRoxNormalization == this.Study.HasRoxNormalization)
                {
                    continue;
                }

                Well well = currentWellSettings[i].FirstOrDefault();
                // An experiment with no wells is skipped and does not count as a change.
                if (well != null)
                {
                    Experiment experiment = well.Experiment;
                    experiment.PushingPlateInfoToEco(currentWellSettings[i], this.Study.Assays);

                    // One Rox Normalization change triggers update on all Experiment in a Study
                    // to be in conformity with other.

                    experiment.InitRoxNormalization(this.Study.HasRoxNormalization);
                    // The well table is rebuilt from the experiment handle after the plate info
                    // and ROX setting have been pushed, so it reflects both.
                    experiment.WellTable = Eco.Model.WellTable.LoadData(experiment, experiment.Handle);
                    result = true;
                }
            }

            return result;
        }

        public void SavePlateLayoutsAndAnalyze()
        {
            List<List<Well>> currentWellSettings = this.Study.AllExperiments.OrderBy(experiment => experiment.Name).Select(experiment => experiment.PlateLayout.Wells.ToList()).ToList();
            SavePlateLayoutsAndAnalyze(currentWellSettings);
        }

        private void SavePlateLayoutsAndAnalyze(List<List<Well>> currentWellSettings)
        {
            SavePlateConfiguration(currentWellSettings);

            Messenger.Default.Send(new AnalysisRequest());
        }

        public void InvokeAnalysisRequest(bool isHrmTab)
        {
            if (this.Study.IsHrm)
            {
                // Only an HRM study that is on the HRM tab requests an analysis. In every other
                // case nothing happens.
                if (isHrmTab)
                {
                    Messenger.Default.Send(new AnalysisRequest());
                }
            }
        }

        public void ManualCall(IEnumerable<Well> selectedWells, string controlTypeName)
        {
            // Clear Call
            if (!string.IsNullOrEmpty(controlTypeName) && controlTypeName == ControlType.ClearTypeName)
            {
                ClearCall(selectedWells);
                return;
            }

            // Select Control Type  
            ControlType controlType = Study.ControlTypes.FirstOrDefault(item => item.Name == controlTypeName);
            // An unknown control type name is a no-op.
            if (controlType == null)
            {
                return;
            }

            // Only included wells whose first slot has the unknown role are set, and every slot of
            // such a well gets the same call. A well with no slots would throw here.
            foreach (Well well in selectedWells.Where(well => !well.Excluded && well.WellSlots[0].AssayRole == AssayRole.UnknownRole))
            {
                foreach (WellSlot wellslot in well.WellSlots)
                {
                    wellslot.CallType = controlType;
                }
            }
        }

        public void ClearCall(IEnumerable<Well> selectedWells)
        {
            foreach (Well well in selectedWells)
            {
                foreach (WellSlot wellslot in well.WellSlots)
                {
                    wellslot.CallType = null;
                }
            }
        }

        public void RefreshHrmCustomizeSettings()
        {
            foreach (Assay assay in this.Study.HrmAssignedAssays)
            {
                // An undefined setting is replaced by the computed defaults and is not marked
                // customized. A defined one counts as customized only while it differs from the
                // current defaults, which can shift as the study changes.
                if (!assay.HrmSetting.IsDefined)
                {
                    assay.HrmSetting = NormalizationInterval.CalculateDefaults2(this.Study, assay);
                    assay.HrmSetting.IsCustomized = false;
                }
                else
                {
                    // Default setting may be updated for this assay, check customize again.
                    assay.HrmSetting.IsCustomized = !assay.HrmSetting.Equals(NormalizationInterval.CalculateDefaults2(Study, assay));
                }
            }
        }

        public void UpdateRoxAssociations()
        {
            if (this.GraphViewModel != null)
            {
                // The current plot choice is carried across when ROX normalization is toggled.
                // Fluorescence maps to fluorescence, and anything else maps to the normalized
                // variant.
                if (this.Study.HasRoxNormalization)
                {
                    this.GraphViewModel.CurrentRoxAmplificationPlotTypeSelection = 
                        this.GraphViewModel.CurrentAmplificationPlotTypeSelection == AmplificationPlotType.Fluorescence ? RoxAmplificationPlotType.Fluorescence : RoxAmplificationPlotType.NormalizedFluorescence;
                }
                else
                {
                    this.GraphViewModel.CurrentAmplificationPlotTypeSelection =
                        this.GraphViewModel.CurrentRoxAmplificationPlotTypeSelection == RoxAmplificationPlotType.Fluorescence ? AmplificationPlotType.Fluorescence : AmplificationPlotType.NormalizedFluorescence;
                }
            }
        }
    }
}
