/*
 * Backs the plate view: it exposes the current experiment's wells, filtered by selection,
 * plate-control flag or reference eligibility. It edits the selected wells by assigning or
 * removing assays, markers, samples, roles and standard quantities, and by including, excluding or
 * clearing them. Plate-control and reference flags are kept consistent across the study held by
 * the main view model. Most members read CurrentSelectedExperiment without a null check, so it
 * must be set first. The class listens for AssaySelection messages and sends AnalysisRequest and
 * RenderWells messages after edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace Eco.ViewModel
{
    public class PlateViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Written to only by ResetPlateControl.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(PlateViewModel));
        /// <summary>
        /// Backing field for CurrentReferenceWell.
        /// </summary>
        private Well _currentSelectWell;
        /// <summary>
        /// Supplies the Study, DialogService, StudyViewModel and IsBusy flag; every study-wide
        /// lookup and dialog goes through it.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Initializes a new instance of the PlateViewModel class.
        /// </summary>
        public PlateViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // Each assay selection change re-derives CurrentReferenceWell, because the set of
            // reference candidates depends on which assays are selected.
            Messenger.Default.Register<AssaySelection>(this, OnAssaySelection);
        }

        /// <summary>
        /// Gets or sets the current experiment.
        /// </summary>
        /// <value>The current experiment.</value>
        public Experiment CurrentSelectedExperiment { get; set; }

        /// <summary>
        /// Gets the wells of the current plate.
        /// </summary>
        /// <value>The wells.</value>
        public IList<Well> Wells
        {
            get
            {
                // Returns the layout's own list, not a copy, when an experiment is set; otherwise
                // a new empty list.
                return (CurrentSelectedExperiment != null)
                           ? CurrentSelectedExperiment.PlateLayout.Wells
                           : new List<Well>(0);
            }
        }

        /// <summary>
        /// Re-filtered on every read, so each access returns a new list; the many reads in the
        /// methods below each see the flags as they are at that moment.
        /// </summary>
        public IList<Well> SelectedWells
        {
            get
            {
                if (CurrentSelectedExperiment != null)
                {
                    return CurrentSelectedExperiment.PlateLayout.Wells.Where(w => w.IsSelected).ToList();
                }
                return new List<Well>(0);
            }
        }

        /// <summary>
        /// Limited to the current experiment, unlike AllPlateControlWells, which spans the whole
        /// study.
        /// </summary>
        public IList<Well> PlateControlWells
        {
            get
            {
                if (CurrentSelectedExperiment != null)
                {
                    return CurrentSelectedExperiment.PlateLayout.Wells.Where(w => w.IsPlateControl).ToList();
                }
                return new List<Well>(0);
            }
        }

        /// <summary>
        /// A well qualifies when reference is allowed for it and at least one of its slots holds a
        /// selected assay; a well with slots for assays A and B, where only B is selected, still
        /// qualifies.
        /// </summary>
        public IList<Well> ReferenceWells
        {
            get
            {
                return CurrentSelectedExperiment == null
                           ? new List<Well>(0)
                           : CurrentSelectedExperiment.PlateLayout.Wells
                                .Where(well => well.IsReferenceAllowed && 
                                    well.WellSlots.Any(wellSlot => wellSlot.Assay.IsSelected))
                                .ToList();
            }
        }

        public Well CurrentReferenceWell
        {
            get { return _currentSelectWell; }
            // Setting also flags the well as a reference through SetWellReference before change
            // notification; a null value is stored, but SetWellReference ignores it, so no flags
            // change.
            set
            {
                _currentSelectWell = value;
                SetWellReference(value, true);
                RaisePropertyChanged(() => CurrentReferenceWell);
            }
        }

        private void OnAssaySelection(AssaySelection assaySelection)
        {
            // Picks the first candidate already flagged as reference, or null when none is
            // flagged.
            CurrentReferenceWell = ReferenceWells.FirstOrDefault(well => well.IsReference);
        }

        public void InitializeReferenceWells()
        {
            // Notifies first so bound lists refresh before the current reference is re-derived
            // from the same filter.
            RaisePropertyChanged(() => ReferenceWells);
            CurrentReferenceWell = ReferenceWells.FirstOrDefault(well => well.IsReference);
        }

        /// <summary>
        /// Returns the first plate-control well found in study order, or null when the study is
        /// empty or none is flagged; callers use it as the pattern for SetPlateControl.
        /// </summary>
        private Well GetPlateControlWell()
        {
            return _mainViewModel.Study.IsEmpty ? 
                null : _mainViewModel.Study.AllExperiments.SelectMany(experiment => 
                    experiment.PlateLayout.Wells).FirstOrDefault(well => well.IsPlateControl);
        }

        public IList<Well> AllPlateControlWells
        {
            get
            {
                return _mainViewModel.Study.IsEmpty
                           ? new List<Well>(0)
                           : _mainViewModel.Study.AllExperiments
                                 .SelectMany(experiment => experiment.PlateLayout.Wells.Where(item => item.IsPlateControl))
                                 .ToList();
            }
        }

        /// <summary>
        /// Flags every well in the experiment that Well.IsSimilar matches to the pattern well; it
        /// only sets flags and never clears them. A null pattern does nothing; experiment must not
        /// be null.
        /// </summary>
        public void SetPlateControl(Well pcWell, Experiment experiment)
        {
            if (pcWell == null)
            {
                return;
            }

            foreach (var well in experiment.PlateLayout.Wells.Where(well => well.IsSimilar(pcWell)))
            {
                well.IsPlateControl = true;
            }
        }

        /// <summary>
        /// Applies only where IsPlateControlAllow passes, i.e. on the master plate of a
        /// multi-experiment study that accepts the well.
        /// </summary>
        public void SetPlateControl(Well well)
        {
            if (!IsPlateControlAllow(well) || CurrentSelectedExperiment == null)
            {
                return;
            }

            SetPlateControlWithoutCheck(well);
        }

        /// <summary>
        /// Re-applies the study's existing plate-control pattern; used after edits that may change
        /// which wells are similar.
        /// </summary>
        public void SetPlateControlWithoutCheck()
        {
            var well = GetPlateControlWell();
            SetPlateControlWithoutCheck(well);
        }

        /// <summary>
        /// Order matters: all plate-control flags in the study are cleared before similar wells are
        /// flagged again, because SetPlateControl only sets flags; without the clearing, wells that
        /// no longer match would stay flagged.
        /// </summary>
        public void SetPlateControlWithoutCheck(Well well)
        {
            if (well == null)
            {
                return;
            }
            // Hands the current plate's plate-control wells to the main view model with false
            // before any flag is cleared, since PlateControlWells would be empty afterwards.
            _mainViewModel.SetPcWells(PlateControlWells, false);
            foreach (var item in AllPlateControlWells)
            {
                item.IsPlateControl = false;                
            }

            foreach (var experiment in _mainViewModel.Study.AllExperiments)
            {
                SetPlateControl(well, experiment);
            }
        }

        /// <summary>
        /// Clears only the given well's flag; similar wells in other experiments keep theirs.
        /// </summary>
        public void ResetPlateControl(Well well)
        {
            if (!IsResetPlateControlAllow(well) || CurrentSelectedExperiment == null)
            {
                return;
            }

            well.IsPlateControl = false;
            _log.DebugFormat("Unassigned Plate Control for \"{0}\" well in the experiment \"{1}\".", 
                well.Name, 
                CurrentSelectedExperiment.Name);            
        }

        public bool IsPlateControlAllow(Well well)
        {
            // Short-circuits, so the experiment is consulted only when the plate is a master plate
            // of a multi-experiment study.
            return CanSetPcOnCurrentPlate() && CurrentSelectedExperiment.IsPlateControlAllow(well);
        }

        /// <summary>
        /// Keeps at most one reference well per first-slot assay on the current plate. If A1 and B1
        /// both have Assay 1 in slot 0 and A1 is the reference, setting B1 clears A1 and flags B1.
        /// AnalysisRequest is sent only when the given well's own flag actually changes.
        /// </summary>
        public void SetWellReference(Well well, bool value)
        {
            // Wells without slots are ignored, since the comparison below needs WellSlots[0].
            if (well == null || !well.WellSlots.Any())
            {
                return;
            }

            // Only slot 0 is compared, and by assay reference rather than name;
            // CurrentSelectedExperiment must be set.
            var wells = from item in CurrentSelectedExperiment.PlateLayout.Wells
                        where item.WellSlots.Any() && 
                            item.IsReference && 
                            item != well && 
                            item.WellSlots[0].Assay == well.WellSlots[0].Assay
                        select item;

            foreach (var item in wells)
            {               
                item.IsReference = false;                
            }

            if (well.IsReference != value)
            {
                well.IsReference = value;
                Messenger.Default.Send(new AnalysisRequest());
            }
        }

        public bool IsWellReferenceAllowed(Well well)
        {
            return well.IsReferenceAllowed;
        }

        private bool CanSetPcOnCurrentPlate()
        {
            // The experiment is dereferenced only when the study is multi-experiment.
            return _mainViewModel.Study.IsMultiExperimentStudy && CurrentSelectedExperiment.PlateLayout.IsMasterPlate;            
        }

        public bool IsResetPlateControlAllow(Well well)
        {
            return well.IsPlateControl;
        }

        public bool IsResetPlateControlAllow(IList<Well> listWell)
        {
            // True if at least one listed well is plate control; false for an empty list.
            return listWell.Any(item => item.IsPlateControl);            
        }

        /// <summary>
        /// A null argument means act on every selected well. Tm data of the matching well rows is
        /// restored, and the plate-control pattern is then re-applied to the current experiment so
        /// re-included wells can regain the flag.
        /// </summary>
        public void IncludeWell(Well singleWell)
        {
            if (singleWell != null)
            {
                Well.ExcludeWell(singleWell, false);
                RestoreTmData(singleWell);
            }
            else
            {
                Well.ExcludeWells(SelectedWells, false);
                foreach (var well in SelectedWells)
                {
                    RestoreTmData(well);
                }
            }            

            SetPlateControl(GetPlateControlWell(), CurrentSelectedExperiment);
        }

        /// <summary>
        /// Empty wells are skipped. Exclusion also drops plate-control and reference flags and
        /// clears calculated data on the matching well rows, so excluded wells take no part in
        /// analysis.
        /// </summary>
        public void ExcludeWell(Well well)
        {
            if (well.IsEmpty)
            {
                return;
            }

            Well.ExcludeWell(well, true);
            well.IsPlateControl = false;
            well.IsReference = false;
            ClearCalculatedData(well);
        }

        public void ExcludeWell(IList<Well> wells)
        {
            foreach (var well in wells)
            {
                ExcludeWell(well);
            }            
        }

        /// <summary>
        /// Empty wells are left untouched.
        /// </summary>
        public void ClearWell(Well well)
        {
            if (well.IsEmpty)
            {
                return;
            }

            well.Clear();
        }

        public void ClearSelectedWells()
        {
            foreach (var well in SelectedWells)
            {
                ClearWell(well);
            }            
        }

        private void ClearCalculatedData(Well well)
        {
            // Rows are matched on experiment name and well name; every row that matches is
            // cleared.
            var wellRows = _mainViewModel.Study.WellRows.Where(item => item.ExperimentName == well.Experiment.Name && item.Name == well.Name);
            foreach (var wellRow in wellRows)
            {
                wellRow.ClearCalculatedData();
            }
        }

        private void RestoreTmData(Well well)
        {
            // Uses the same name match as ClearCalculatedData, so the two undo each other row by
            // row.
            var wellRows = _mainViewModel.Study.WellRows.Where(item => item.ExperimentName == well.Experiment.Name && item.Name == well.Name);
            foreach (var wellRow in wellRows)
            {
                wellRow.RestoreTmData();
            }
        }

        /// <summary>
        /// Asks for confirmation first; the view model is rebuilt without this experiment's file
        /// only on Yes, with IsBusy raised during the rebuild.
        /// </summary>
        public void RemoveFile(Experiment experiment)
        {
            if (experiment == null || string.IsNullOrEmpty(experiment.Name))
            {
                return;
            }

            string result = string.Format("Are you sure you want to remove the selected file?\n\n  {0}", experiment.Name);
            var dr = _mainViewModel.DialogService.ShowMessage(result, "Remove Experiment",
                                                              DialogButton.YesNo, DialogImage.Question);
            if (dr == DialogResponse.Yes)
            {
                _mainViewModel.IsBusy = true;
                _mainViewModel.StudyViewModel.RecreateViewModelWithoutTheseFiles(new List<string> { experiment.Name });
                _mainViewModel.IsBusy = false;
            }
        }

        public bool CanRemoveFile()
        {
            return (CurrentSelectedExperiment != null) && !string.IsNullOrEmpty(CurrentSelectedExperiment.Name);
        }

        /// <summary>
        /// Created lazily; assays and samples each get their own palette instance.
        /// </summary>
        private AvailableColors AvailableAssayColors
        {
            get { return _availableAssayColors ?? (_availableAssayColors = new AvailableColors()); }
        }

        private AvailableColors _availableAssayColors, _availableSampleColors;        

        /// <summary>
        /// Passes the colors already used by the study's assays so the palette can choose the next
        /// one; markers also draw from this palette.
        /// </summary>
        public int GetNextAvailableAssayColor()
        {
            var assayColors = _mainViewModel.Study.Assays.Select(assay => assay.Color).ToList();
            return AvailableAssayColors.GetNextAvailableColor(assayColors);
        }

        private AvailableColors AvailableSampleColors
        {
            get { return _availableSampleColors ?? (_availableSampleColors = new AvailableColors()); }
        }

        public int GetNextAvailableSampleColor()
        {
            var sampleColors = _mainViewModel.Study.Samples.Select(sample => sample.Color).ToList();
            return AvailableSampleColors.GetNextAvailableColor(sampleColors);
        }

        /// <summary>
        /// Refuses with a warning when the study is empty. Count is re-read on each pass, so with 2
        /// existing assays adding 2 gives Index 2 named "Assay 3", then Index 3 named "Assay 4". A
        /// delta of zero or less adds nothing.
        /// </summary>
        public void AddAssays(int deltaAssayCount)
        {
            if (_mainViewModel.Study.IsEmpty)
            {
                string msg = "Please load at least one experiment into the study in order to Set Up Assays";
                _mainViewModel.DialogService.ShowMessage(msg, "Set Up Assays", DialogButton.OK, DialogImage.Warning);
                return;
            }

            for (int i = 0; i < deltaAssayCount; i++)
            {
                var assay = new Assay
                            {
                                Index = _mainViewModel.Study.Assays.Count(),
                                Name = string.Format("Assay {0}", _mainViewModel.Study.Assays.Count() + 1),
                                Color = GetNextAvailableAssayColor(),
                                Reporter = CurrentSelectedExperiment.DefaultReporter,
                                Quencher = CurrentSelectedExperiment.DefaultQuencher
                            };               

                _mainViewModel.Study.Assays.Add(assay);
            }
        }

        /// <summary>
        /// Like AddAssays, this refuses with a warning when the study is empty, and the study count
        /// is re-read on each pass.
        /// </summary>
        public void AddMarkers(int deltaMarkerCount)
        {
            if (_mainViewModel.Study.IsEmpty)
            {
                string msg = "Please load at least one experiment into the study in order to Set Up Markers";
                _mainViewModel.DialogService.ShowMessage(msg, "Set Up Markers", DialogButton.OK, DialogImage.Warning);
                return;
            }

            for (int i = 0; i < deltaMarkerCount; i++)
            {
                var marker = Marker.AddDefaultMarker(_mainViewModel.Study, GetNextAvailableAssayColor());

                _mainViewModel.Study.Markers.Add(marker);
            }
        }

        /// <summary>
        /// Unlike assays and markers, samples may be added to an empty study. With 3 samples, the
        /// next is named "Sample 4".
        /// </summary>
        public void AddSamples(int deltaSampleCount)
        {
            for (int i = 0; i < deltaSampleCount; i++)
            {
                var sample = new Sample
                             {
                                 Name = string.Format("Sample {0}", _mainViewModel.Study.Samples.Count() + 1),
                                 Color = GetNextAvailableSampleColor()
                             };
               
                _mainViewModel.Study.Samples.Add(sample);
            }
        }

        /// <summary>
        /// Toggles the assay: it is removed when the matching slot count equals the selected well
        /// count, and assigned otherwise. With 3 selected wells all holding it, 3 == 3 removes it;
        /// with only 2 holding it, it is assigned to all. Slots are counted, not wells, so a well
        /// with two matching slots counts twice.
        /// </summary>
        public void AssignDeassignAssay(Assay assay, AssayRole assayRole)
        {
            int deAssigningCount = SelectedWells.SelectMany(well => well.WellSlots)
                .Count(wellSlot => wellSlot.Assay.Name == assay.Name);

            if (deAssigningCount == SelectedWells.Count)
            {
                DeassigningAssays(assay);
            }
            else
            {
                AssigningAssays(assay, assayRole);
            }

            // For a relative-quantity study with no multiplex plate anywhere, the singleplex
            // method is forced on.
            if (_mainViewModel.Study.IsRq && 
                !_mainViewModel.Study.AllExperiments.Any(item => item.PlateLayout.IsMultiplex))
            {
                _mainViewModel.Study.AnalysisSetting.RqSetting.IsSingleplexMethod = true;
            }
            
            // Follow-up steps run in this order: dye conflicts are checked, exclusion is lifted
            // from the selected wells, plate control is recomputed, selected references are
            // cleared, and the plate setup is re-rendered.
            CurrentSelectedExperiment.PlateLayout.CheckDyeConflict();

            CurrentSelectedExperiment.PlateLayout.RemoveExcludedState(SelectedWells);
            UpdatePlateControlState();
            ClearWellReferences();
            Messenger.Default.Send(new RenderWells(RenderMode.PlateSetup));
        }

        /// <summary>
        /// Toggles the marker with the same counting rule as AssignDeassignAssay, but matches slots
        /// against the name of the marker's Allele1; plate-control and reference flags are left
        /// unchanged.
        /// </summary>
        public void AssignDeassignMarker(Marker marker, AssayRole assayRole)
        {
            int deAssigningCount = SelectedWells.SelectMany(well => well.WellSlots)
                .Count(wellSlot => wellSlot.Assay.Name == marker.Allele1.Name);

            if (deAssigningCount == SelectedWells.Count)
            {
                DeassigningMarkers(marker);
            }
            else
            {
                AssigningMarkers(marker, assayRole);
            }

            CurrentSelectedExperiment.PlateLayout.RemoveExcludedState(SelectedWells);
            Messenger.Default.Send(new RenderWells(RenderMode.PlateSetup));
        }

        /// <summary>
        /// If a selected well was plate control on the master plate, the edit breaks the pattern,
        /// so plate control is removed study-wide; otherwise the existing pattern is re-applied.
        /// </summary>
        private void UpdatePlateControlState()
        {
            if (SelectedWells.Any(well => well.IsPlateControl) && 
                CurrentSelectedExperiment.PlateLayout.IsMasterPlate)
            {
                _mainViewModel.Study.UnassignAllPlateControl();
                return;
            }
            SetPlateControlWithoutCheck();
        }

        /// <summary>
        /// Role or assay edits can make a reference choice stale, so selected wells lose the flag.
        /// </summary>
        private void ClearWellReferences()
        {
            foreach (var well in SelectedWells.Where(well => well.IsReference))
            {
                well.IsReference = false;
            }
        }

        /// <summary>
        /// In an Empty-type experiment each well's slots are cleared first, so the assay replaces
        /// the contents instead of adding to them. Errors are gathered across all wells and
        /// reported once.
        /// </summary>
        private void AssigningAssays(Assay assay, AssayRole assayRole)
        {
            var errorMessages = new List<string>();
            foreach (var well in SelectedWells)
            {
                if (CurrentSelectedExperiment.Type == PlateLayoutTemplate.ExperimentType.Empty)
                {
                    well.WellSlots.Clear();
                }                
                
                well.AssignAssay(CurrentSelectedExperiment, assay, assayRole, errorMessages);
            }
            DisplayErrorMessage(errorMessages);
        }

        private void DeassigningAssays(Assay assay)
        {
            foreach (var well in SelectedWells)
            {
                well.DeassignAssay(assay);                
            }
        }

        private void AssigningMarkers(Marker marker, AssayRole assayRole)
        {
            foreach (var well in SelectedWells)
            {
                well.AssignMarker(CurrentSelectedExperiment, marker, assayRole);                        
            }
        }

        private void DeassigningMarkers(Marker marker)
        {
            foreach (var well in SelectedWells)
            {
                well.DeassignMarker(marker);
            }
        }

        /// <summary>
        /// Only the first collected message is shown, in a single warning dialog.
        /// </summary>
        private void DisplayErrorMessage(List<string> errorMessages)
        {
            if (errorMessages.Count > 0)
            {
                _mainViewModel.DialogService.ShowMessage(errorMessages.First(), "Error Assigning Assay",
                                                         DialogButton.OK, DialogImage.Warning);
            }
        }

        /// <summary>
        /// Toggles the sample by name: if every selected well already has it, it is removed from
        /// all of them; otherwise it is set on all.
        /// </summary>
        public void AssignDeassignSample(Sample sample)
        {
            int deAssigningCount = SelectedWells.Count(well => well.Sample != null && well.Sample.Name == sample.Name);

            if (deAssigningCount == SelectedWells.Count)
            {
                sample = null;
            }

            foreach (var well in SelectedWells)
            {
                well.Sample = sample;
            }
            
            CurrentSelectedExperiment.PlateLayout.RemoveExcludedState(SelectedWells);
            UpdatePlateControlState();
        }

        /// <summary>
        /// Ensures the standard role first so that the quantity step finds a slot to write to.
        /// </summary>
        public void ApplyStandardQuantity(Assay assay, double? quantity)
        {
            if (assay == null)
            {
                return;
            }

            AssignStandardRoleToSelectedWells(assay);
            AssignUnassignStandardQuantity(assay, quantity);                       
        }

        private void AssignStandardRoleToSelectedWells(Assay assay)
        {
            var errorMessages = new List<string>();
            foreach (var well in SelectedWells)
            {
                AssignStandardRoleToWell(assay, well, errorMessages);
            }
            DisplayErrorMessage(errorMessages);
        }

        private void AssignStandardRoleToWell(Assay assay, Well well, List<string> errorMessages)
        {
            // Matches the assay name ignoring case, unlike the exact matches elsewhere; a missing
            // slot is added through AssignAssay with the standard role, which may add an error
            // message.
            var wellSlot = well.WellSlots.FirstOrDefault(item => item.Assay.Name.Equals(assay.Name, StringComparison.OrdinalIgnoreCase));
            if (wellSlot == null)
            {
                well.AssignAssay(CurrentSelectedExperiment, assay, AssayRole.StandardRole, errorMessages);
            }
            else
            {
                wellSlot.AssayRole = AssayRole.StandardRole;
            }
        }
        
        /// <summary>
        /// Toggles the quantity: if the matching slots with this quantity equal the selected well
        /// count, it is cleared to null. Four selected wells already at 10, applied with 10, are
        /// cleared; if one holds 5, all are set to 10. A null quantity matches slots whose quantity
        /// is null.
        /// </summary>
        private void AssignUnassignStandardQuantity(Assay assay, double? quantity)
        {
            int unassigningCount = SelectedWells.Sum(well =>
                    well.WellSlots.Count(wellSlot => wellSlot.Assay.Name == assay.Name && wellSlot.Quantity == quantity));

            if (SelectedWells.Count() == unassigningCount)
            {
                quantity = null;
            }

            foreach (var wellSlot in SelectedWells.SelectMany(well => well.WellSlots.Where(wellSlot => wellSlot.Assay.Name == assay.Name)))
            {
                wellSlot.Quantity = quantity;
            }

            UpdatePlateControlState();
        }

        /// <summary>
        /// Replaces oldQuantity with newQuantity on every matching slot of the current plate,
        /// selected or not, using exact double equality.
        /// </summary>
        public void ApplyStandardQuantityToAllWells(Assay assay, double oldQuantity, double newQuantity)
        {
            if(assay == null)
            {
                return;
            }

            foreach (var well in CurrentSelectedExperiment.PlateLayout.Wells)
            {
                foreach(var wellSlot in well.WellSlots.Where(wellSlot => wellSlot.Assay.Name == assay.Name && wellSlot.Quantity == oldQuantity))
                {
                    wellSlot.Quantity = newQuantity;
                }
            }
        }

        /// <summary>
        /// Switching to a standard role clears the quantity, so standards must be given one again.
        /// </summary>
        public void AssignAssayRole(Assay assay, AssayRole assayRole)
        {
            foreach (var well in SelectedWells)
            {
                foreach (var wellSlot in well.WellSlots.Where(wellSlot => wellSlot.Assay.Name == assay.Name))
                {
                    wellSlot.AssayRole = assayRole;
                    if (assayRole.IsStandard)
                    {
                        wellSlot.Quantity = null;
                    }
                }
            }

            UpdatePlateControlState();
            ClearWellReferences();
        }

        /// <summary>
        /// Matches slots through their assay's marker name rather than the assay itself.
        /// </summary>
        public void AssignMarkerRole(Marker marker, AssayRole assayRole)
        {
            foreach (var well in SelectedWells)
            {
                foreach (var wellSlot in well.WellSlots.Where(wellSlot => wellSlot.Assay.Marker.Name == marker.Name))
                {
                    wellSlot.AssayRole = assayRole;
                    if (assayRole.IsStandard)
                    {
                        wellSlot.Quantity = null;
                    }
                }
            }

            UpdatePlateControlState();
            ClearWellReferences();
        }

        /// <summary>
        /// The indexes are Well.Index values, and the smallest one marks the start of the range.
        /// Each well found is made a standard, given its quantity, checked for dye conflicts, and
        /// loses its reference and exclusion flags; indexes with no matching well are skipped.
        /// </summary>
        public void AssignQuantityRange(Assay assay, List<int> selectedWellIndexes, int dimensionLength, int incrementValue)
        {
            if (selectedWellIndexes.Count == 0)
            {
                return;
            }
            var startingWellIndex = selectedWellIndexes.Min();
            var errorMessages = new List<string>();
            foreach (var wellIndex in selectedWellIndexes)
            {
                var well = Wells.FirstOrDefault(item => item.Index == wellIndex);
                if (well != null)
                {
                    AssignStandardRoleToWell(assay, well, errorMessages);
                    var wellSlot = well.WellSlots.FirstOrDefault(item => item.Assay.Name == assay.Name);
                    if (wellSlot != null)
                    {
                        wellSlot.Quantity = GetAssayQuantity(assay, startingWellIndex, wellIndex, dimensionLength, incrementValue);
                    }
                    well.CheckDyeConflict();
                    well.IsReference = false;
                    well.Excluded = false;
                }
            }            

            DisplayErrorMessage(errorMessages);
        }

        /// <summary>
        /// Maps a well to a position in assay.Quantities. With incrementValue 1, the offset within
        /// the dimension is used: length 12, start 13, well 16 gives 16%12 − 13%12 = 4 − 1 = 3.
        /// Otherwise integer steps are used: start 2, well 26, increment 12 gives 24/12 = 2.
        /// </summary>
        private double? GetAssayQuantity(Assay assay, int startingWellIndex, int wellIndex, int dimensionLength, int incrementValue)
        {
            int quantityIndex;
            if (incrementValue == 1)
            {
                quantityIndex = (wellIndex % dimensionLength) - (startingWellIndex % dimensionLength);
            }
            else
            {
                quantityIndex = (wellIndex - startingWellIndex) / incrementValue;
            }
            
            // The result must be a valid index into assay.Quantities.
            return assay.Quantities[quantityIndex];
        }
    }
}
