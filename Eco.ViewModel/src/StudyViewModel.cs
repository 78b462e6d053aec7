/*
 * Manages one study for the main view model: opening, saving and closing study files, adding and
 * removing experiment files, and adding or removing control types. Adding a file runs validation
 * (extension, type, thermal profile, data, ROX setting), then a duplicate-name check against
 * existing experiments, then conflict resolution that may rename or merge assays, markers, samples
 * and control types, before the experiment joins the study. Every dialog goes through the main
 * view model's dialog service. Some paths first check the main view model for null and fall back
 * to a default answer, so they also run without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace Eco.ViewModel
{
    public class StudyViewModel : ViewModelBase
    {
        #region Private Fields
        private static readonly ILog _log = LogManager.GetLogger(typeof(StudyViewModel));
        private Study _study;
        private readonly MainViewModel _mainViewModel;
        private string _studyFilePath;
        /// <summary>
        /// Created on first use by AvailableControlTypeColors and reused for later color picks.
        /// </summary>
        private AvailableColors _availableControlTypeColors;
        #endregion

        /// <summary>
        /// Starts with an empty Study and an empty path, so StudyName reads "New Study" and
        /// IsFileSaved is false until a save or open sets the path.
        /// </summary>
        public StudyViewModel(MainViewModel mainViewModel)
        {
            _study = new Study();
            StudyFilePath = string.Empty;
            _mainViewModel = mainViewModel;
        }

        public string StudyTitle
        {
            // Derived from the path on every read, e.g. a path ending in plate1.xyz gives
            // "EcoStudy - plate1".
            get { return "EcoStudy - " + StudyName; }
        }

        public string StudyName
        {
            get
            {
                // A null or empty path yields an empty name, which is replaced by the placeholder.
                string fileName = Path.GetFileNameWithoutExtension(Path.GetFileName(StudyFilePath));
                if (String.IsNullOrEmpty(fileName))
                {
                    fileName = "New Study";
                }
                return fileName;
            }
        }

        /// <summary>
        /// Leaves the study, the main view model and the path unset; members that check
        /// _mainViewModel for null then take their default branch.
        /// </summary>
        public StudyViewModel()
        {
            // for unit testing
        }

        public string StudyFilePath
        {
            get { return _studyFilePath; }
            set
            {
                // StudyTitle is computed from the path, so its change is announced here rather
                // than the path's own.
                _studyFilePath = value;
                RaisePropertyChanged(() => StudyTitle);
            }
        }

        public Study Study
        {
            get { return _study; }
            set
            {
                _study = value;
                RaisePropertyChanged(() => Study);
            }
        }

        public bool IsFileSaved
        {
            get { return !String.IsNullOrEmpty(StudyFilePath); }
        }

        #region Save Query
        /// <summary>
        /// Treats a study as modified when its saved file has disappeared; otherwise it compares
        /// the in-memory study with a fresh default Study (never saved) or with one reopened from
        /// disk, which reads the file on every call.
        /// </summary>
        public bool IsModified()
        {
            // new or deleted file is modified
            if (!String.IsNullOrEmpty(StudyFilePath) && !File.Exists(StudyFilePath))
            {
                return true;
            }

            // compare study with saved study
            var savedStudy = String.IsNullOrEmpty(StudyFilePath)
                ? new Study()
                : Study.Open(StudyFilePath);

            return !Study.Equals(savedStudy);
        }
        #endregion Save Query
        #region Experiment Query
        /// <summary>
        /// Validates the file, loads the experiment, settles a same-named experiment with the user,
        /// resolves assay and other duplicates, copies the file to the temp folder and adds the
        /// experiment to the study. When the user declines the replace prompt or cancels conflict
        /// resolution, it returns null.
        /// </summary>
        public Experiment AddFileToStudy(string filePath)
        {
            Experiment experiment = null;
            Experiment replacedExperiment = null;

            try
            {
                // Validation shows its own error dialog, so a rejected file returns here without
                // another message.
                if (!IsValidExperimentFile(filePath)) return null;

                // check for duplicate experiments
                // load base experiment

                experiment = Experiment.Load(
                    filePath,
                    Study.Assays,
                    Study.Samples,
                    Study,
                    Study.HasRoxNormalization);
                var fileName = Experiment.GetFileNameWithoutExtension(filePath);

                // Experiments are matched by file name without extension; on Yes the old one is
                // removed but kept in replacedExperiment so it can be put back if conflict
                // resolution is cancelled.
                if (Study.AllExperiments.Any(exp => exp.Name == fileName))
                {
                    var message = String.Format(
                        "File \"{0}\" already exists.\nDo you want to replace the one in the study?",
                        fileName);
                    var response = _mainViewModel.DialogService.ShowMessage(
                        message,
                        "Duplicate Experiment",
                        DialogButton.YesNo,
                        DialogImage.Warning);

                    // exit if no is chosen by user,
                    if (response == DialogResponse.No) return null;

                    // remove the file if user choose overwrite
                    replacedExperiment = Study.AllExperiments.First(exp => exp.Name == fileName);
                    Study.RemoveExperimentFile(fileName);
                }

                // The result is null when there were no conflicts, true after conflicting items
                // were renamed, and false only on Cancel; only false stops the add.
                var proceed = ResolveDuplicates(experiment, "Do you wish to continue adding experiment");

                // proceed with adding experiment if it's null or if user chose to
                if (proceed != null && proceed != true)
                {
                    // Restores the experiment removed by the replace prompt, so cancelling leaves
                    // the study as it was.
                    if (replacedExperiment != null) _study.AddExperiment(replacedExperiment);
                    return null;
                }

                // Copy the file to the temporary folder to avoid file locking.
                var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(filePath));
                // The temp copy keeps the source file name and overwrites an earlier copy; a
                // read-only flag on that copy is cleared first, because File.Copy cannot overwrite
                // a read-only destination.
                var file = new FileInfo(tempFilePath);
                if (file.Exists && file.IsReadOnly)
                {
                    file.IsReadOnly = false;
                }
                File.Copy(filePath, tempFilePath, true);

                _study.AddExperiment(experiment);

                // Added the use of _mainViewModel for the sake of the unit tests
                if (_mainViewModel != null)
                {
                    _mainViewModel.PlateViewModel.SetPlateControlWithoutCheck();
                }

                // When this is the first experiment of an RQ study, the first sample and first
                // assay become the reference if none is marked yet, the same defaulting OpenFile
                // applies.
                if (_study.AllExperiments.Count == 1 && _mainViewModel != null && _mainViewModel.Study.IsRq)
                {
                    if (_mainViewModel.Study.Samples != null && _mainViewModel.Study.Samples.Count > 0 && _mainViewModel.Study.HasNoReferenceSampleAssigned)
                        _mainViewModel.Study.Samples[0].IsReference = true;
                    if (_mainViewModel.Study.Assays != null && _mainViewModel.Study.Assays.Count > 0 && _mainViewModel.Study.HasNoReferenceAssayAssigned)
                        _mainViewModel.Study.Assays[0].IsReference = true;
                }
            }
            catch (Exception ex)
            {
                // Prompt the user with the exception so that the error can be reported.
                var error = string.Format("Failed to add experiment {0} into study.\n Exception: {1}", filePath, ex.Message);
                // Without a main view model the error is only logged.
                if (_mainViewModel != null)
                {
                    _mainViewModel.DialogService.ShowException(error, DialogImage.Warning);
                }

                _log.Debug(error);
            }

            return experiment; // return null if not successful
        }

        /// <summary>
        /// Collects conflicts (same name, different definition) into one shared message list and
        /// plain name duplicates separately, asks the user about conflicts, renames the
        /// experiment's conflicting markers (genotyping) or assays (other types), then swaps name
        /// duplicates for the study's own assays, markers, samples and control types. Returns null
        /// when nothing conflicted, true after renaming and false on Cancel.
        /// </summary>
        public bool? ResolveDuplicates(Experiment experiment, string message)
        {
            bool? proceed = null;
            var conflicts = new List<string>();
            var duplicateAssays = experiment.DetectDuplicateAssayConflicts(_study.Assays, conflicts);
            var duplicateMarkers = experiment.DetectDuplicateMarkerConflicts(_study.Markers, conflicts);
            var duplicateControlTypes = experiment.DetectDuplicateControlTypeConflicts(_study.ControlTypes, conflicts);

            var assayNameDuplicates = experiment.DetectDuplicateAssaysByName(_study.Assays);
            var markerNameDuplicates = experiment.DetectDuplicateMarkersByName(_study.Markers);
            var controlTypeNameDuplicates = experiment.DetectDuplicateControlTypesByName(_study.ControlTypes);
            var sampleNameDuplicates = experiment.DetectDuplicateSampleNames(_study.Samples);

            // Reset so that Modified ends true only when conflicting items were renamed below.
            experiment.Modified = false;
            
            if (duplicateAssays.Count > 0 || duplicateMarkers.Count > 0 || duplicateControlTypes.Count > 0)
            {
                // Each conflict line goes on its own tabbed line and a trailing ", ." becomes ".",
                // e.g. ["a, .", "b"] becomes "a.\n\tb".
                var extraInfo = String.Join("\n\t", conflicts).Replace(", .", ".");
                string msg = string.Format(
                    "Detected conflicting duplicate Assays:\n{0}\n\n{1} {2}?",
                    extraInfo,message,experiment.Name);
                // Without a main view model no dialog is shown and the conflict is handled as if
                // Yes was chosen.
                var res = DialogResponse.Yes;

                // Added the use of _mainViewModel for the sake of the unit tests
                if (_mainViewModel != null)
                {
                    res = _mainViewModel.DialogService.ShowMessage(
                        msg,
                        "Duplicate Assays",
                        DialogButton.YesNoCancel,
                        DialogImage.Question);
                }
                
                // Yes and No both go on to rename; only Cancel aborts.
                if (res == DialogResponse.Cancel)
                {
                    return false;
                }

                if(_study.IsGenotyping)
                {
                    foreach (var duplicateMarker in duplicateMarkers)
                    {
                        // only rename the conflict marker not the one is study
                        var newMarkerName = _study.GenerateUniqueMarkerName(duplicateMarker);
                        // The marker is dropped from the name-duplicate list while it still has
                        // its old name, so ReplaceDuplicateMarkers below won't merge a marker that
                        // has just been renamed to be unique.
                        markerNameDuplicates.RemoveAll(markerConflict => markerConflict.Name == duplicateMarker.Name);
                        duplicateMarker.Name = newMarkerName;
                    }
                }
                else
                {
                    // only rename the conflict assay not the one is study
                    foreach (var duplicateAssay in duplicateAssays)
                    {
                        duplicateAssay.Name = _study.GenerateUniqueAssayName(duplicateAssay);
                    }
                }
                // Marks the experiment as changed because its own items were renamed.
                experiment.Modified = true;
                proceed = true;
            }

            if (assayNameDuplicates.Count > 0 || markerNameDuplicates.Count > 0)
            {
                experiment.ReplaceDuplicateAssays(_study.Assays);
            }
            if (markerNameDuplicates.Count > 0)
            {
                experiment.ReplaceDuplicateMarkers(_study.Markers);
            }
            if (sampleNameDuplicates.Count > 0)
            {
                experiment.ReplaceDuplicateSamples(_study.Samples);
            }

            if (controlTypeNameDuplicates.Count > 0)
            {
                // Abbreviations are taken before ReplaceDuplicateControlTypes runs, so they
                // reflect the study's control types at that point.
                var existingAbbreviations = GetExistingControlTypeAbbreviations(null);
                var newControlTypes = experiment.ReplaceDuplicateControlTypes(_study.ControlTypes);
                if (newControlTypes != null && newControlTypes.Count > 0)
                {
                    UniquifyNewControlTypeAbbreviations(newControlTypes, existingAbbreviations);
                }

            }

            return proceed;
        }

        /// <summary>
        /// Control Type short names are two characters extracted from the first two characters of Control Type name.  This method will
        /// attempt to modify the first new control type's short name to be unique, using letters from the new Control Type's name.
        /// Only the first control type will be modified.  Remaining new control types with short name conflict are left in an
        /// inconsistent state (to be resolved via the Control Type dialog, most likely).
        /// </summary>
        /// <param name="newControlTypes"></param>
        /// <param name="existingAbbreviations"></param>
        private static void UniquifyNewControlTypeAbbreviations(List<ControlType> newControlTypes, string[] existingAbbreviations)
        {
            foreach (var newControlType in newControlTypes)
            {
                if (existingAbbreviations.Contains(newControlType.ShortName))
                {
                    newControlType.ShortName = ControlType.GenerateUniqueShortName(newControlType.Name, existingAbbreviations);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and keeps only the first failing reason, which is shown
        /// and logged; a file that passes all checks is then judged by ROX compatibility, which may
        /// ask the user.
        /// </summary>
        private bool IsValidExperimentFile(string filePath)
        {
            //HRM, STD, RQ, Genotyping, QC
            Experiment experiment = null;
            string error = null;
            var filename = System.IO.Path.GetFileName(filePath);
            if(!Experiment.IsMatchingExtension(filePath))
            {
                error = string.Format("This file \"{0}\" is not an Eco experiment and cannot be added to the study.", filename);
            }
            else
            {
                // Thermal profile events are switched off while loading the subset and restored
                // afterwards, even when the load throws.
                var originalSetting = PlateLayout.ActivateThermalProfileEvents;
                PlateLayout.ActivateThermalProfileEvents = false;
                try
                {
                    experiment = Experiment.LoadExperimentSubset(filePath);
                }
                finally
                {
                    PlateLayout.ActivateThermalProfileEvents = originalSetting;
                }
                // Only a lightweight subset of the file is loaded for these checks; the full load
                // happens later in AddFileToStudy.
                if (CannotHandleExperimentType(experiment)) 
                {
                    error = "Only Standard Curve, Relative Quantification, High Resolution Melt or Genotyping experiment can be added to the study at this time.";
                }
                else if (Study.StudyType != null && Study.StudyType != experiment.GetType())
                {
                    // StudyType is null for a study with no experiments, so any supported type is
                    // accepted as the first one.
                    error = string.Format("Cannot add a {0} experiment to a {1} study.", experiment.TypeDescription, Study.StudyTypeDescription);
                }
                else if (Study.IsHrm && !Study.IsEmpty)
                {
                    // Only one HRM experiment allowed in study.
                    error = "Only one HRM experiment can be loaded at a time.";
                }
                else if (Study.HasConflictingThermalProfile(experiment))
                {
                    error = string.Format("Cannot add \"{0}\" experiment with different Thermal Profile to a study.", filename);
                }
                else if (!EcodImporter.HasData(filePath))
                {
                    error = string.Format("Cannot add \"{0}\" experiment with no data to a study.", filename);
                }

            }
            if (error != null)
            {
                _mainViewModel.DialogService.ShowException(error, DialogImage.Warning);
                _log.Debug(error);
                return false;
            }

            // Reached only with no error; the ROX check may still reject the file or ask the user.
            return this.IsRoxCompatible(experiment);
        }

        /// <summary>
        /// Returns true with no main view model or an empty study; the empty study takes the
        /// experiment's ROX setting. A mismatch is rejected outright when the study uses ROX and a
        /// well fills all its slots, and otherwise depends on the user's answer.
        /// </summary>
        private bool IsRoxCompatible(Experiment experiment)
        {
            if (_mainViewModel == null) return true;

            // The first experiment sets the study's ROX setting that later experiments are
            // compared with.
            if (_mainViewModel.Study.IsEmpty)
            {
                // the first experiment is always legal
                Study.HasRoxNormalization = experiment.HasRoxNormalization;
                return true;
            }

            if (_mainViewModel.Study.HasRoxNormalization == experiment.HasRoxNormalization)
            {
                // nothing to worry about--all other conditions have been met
                return true;
            }

            if (IsAllWellSlotAllocated(experiment))
            {
                return false;
            }

            string action = _mainViewModel.Study.HasRoxNormalization
                                ? "enabled"
                                : "disabled";
            
            var response = _mainViewModel.DialogService.ShowMessage(
                string.Format("Rox normalization will be {0} for this experiment.  Do you want to continue?", action),
                "Conflicting ROX Normalization",
                DialogButton.YesNo,
                DialogImage.NullIcon);
            // Only an explicit No rejects; the study keeps its own ROX setting either way, as the
            // message states.
            return response != DialogResponse.No;
        }

        private bool IsAllWellSlotAllocated(Experiment experiment)
        {
            // Only a ROX-enabled study rejects wells that use all slots; a study without ROX never
            // blocks here.
            if (_mainViewModel.Study.HasRoxNormalization)
            {
                // a well using every well slot cannot be added to a ROX enabled study.
                if (experiment.PlateLayout.Wells.Any(well => well.WellSlots.Count == Well.MaxWellSlots))
                {
                    _mainViewModel.DialogService.ShowMessage(
                        "This experiment contains 4 assays in one of the well and cannot be added to this ROX enabled study.",
                        "Conflicting ROX Normalization",
                        DialogButton.OK,
                        DialogImage.Information);
                    return true;
                }
            }

            return false;
        }

        private bool CannotHandleExperimentType(Experiment experiment)
        {
            // Compares exact runtime types, so a subclass of any of these four types counts as
            // unsupported.
            return experiment.GetType() != typeof(StdCurveExperiment) &&
                   experiment.GetType() != typeof(RqExperiment) &&
                   experiment.GetType() != typeof(HrmExperiment) &&
                   experiment.GetType() != typeof(GenotypingExperiment);
        }
        #endregion Experiment Query
        #region File Query
        /// <summary>
        /// Saves to the current path; see SaveFileAs for how failure is handled.
        /// </summary>
        public bool SaveFile()
        {
            return SaveFileAs(StudyFilePath);
        }

        /// <summary>
        /// Calls data layer for data saving.
        /// </summary>
        /// <param name="filePath">Output path of study file.</param>
        /// <returns>Whether save is successful</returns>
        public bool SaveFileAs(string filePath)
        {
            var saved = false;

            try
            {
                _study.Save(filePath);
                // The path, and with it the title, changes only after Save succeeds, so a failed
                // Save As keeps the old location.
                StudyFilePath = filePath;
                saved = true;
            }
            catch (Exception ex)
            {
                var error = new StringBuilder();
                error.AppendFormat("Failed to save study : {0}.\n Exception: {1}", filePath, ex.Message);

                // Adds the inner exception's message on its own line, since the outer one may not
                // say why the write failed.
                if (ex.InnerException != null)
                {
                    error.AppendFormat("\n{0}", ex.InnerException.Message);
                }

                _mainViewModel.DialogService.ShowException(error.ToString(), DialogImage.Warning );

                _log.Debug(error.ToString());
            }

            return saved;
        }

        /// <summary>
        /// Calls data layer for loading a study from file.
        /// </summary>
        /// <param name="filename">File path of input file.</param>
        /// <returns>Answers whether the study has been opened successfully.</returns>
        public bool OpenFile(string filename)
        {
            try
            {
                // A missing file returns false without a dialog and leaves the current study open.
                if (!File.Exists(filename))
                {
                    return false;
                }

                // The current study is closed before loading, so if the open then fails the study
                // is already closed and the path is empty.
                CloseStudy();
                
                // calling Open from Study does not work well with unit test
                _mainViewModel.Study = Study.Open(filename);
                // With no experiment selected, the first experiment of the loaded study becomes
                // the current one.
                if (_mainViewModel.PlateViewModel.CurrentSelectedExperiment == null && _study != null && _study.AllExperiments != null && _study.AllExperiments.Count > 0)
                    _mainViewModel.PlateViewModel.CurrentSelectedExperiment = _study.AllExperiments[0];
                //case since this does not set any RQ reference sample nor assay if loaded from existing study file
                if (_mainViewModel.Study.IsRq)
                {
                    if (_mainViewModel.Study.Samples != null && _mainViewModel.Study.Samples.Count > 0 && _mainViewModel.Study.HasNoReferenceSampleAssigned)
                        _mainViewModel.Study.Samples[0].IsReference = true;
                    if (_mainViewModel.Study.Assays != null && _mainViewModel.Study.Assays.Count > 0 && _mainViewModel.Study.HasNoReferenceAssayAssigned)
                        _mainViewModel.Study.Assays[0].IsReference = true;
                }
                
                // The path is set before the view models are rebuilt and the update message is
                // sent, so receivers already see the new title.
                StudyFilePath = filename;
                _mainViewModel.CreateViewModelSpecific(Study.WellTable.WellRows);

                // Broadcast to any subscriber of UpdateStudy, then the study re-raises its own
                // property notifications for bound views.
                Messenger.Default.Send(new UpdateStudy());
                Study.RaisePropertyChangedEvents();

                return true;
            }
            catch (Exception ex)
            {
                var error = string.Format("Failed to open study : {0}.\n Exception: {1}", filename, ex.Message);
                _mainViewModel.DialogService.ShowException(error, DialogImage.Warning);
                _log.Debug(error);
            }

            return false;
        }
        #endregion File Query

        #region Experiment Module
        /// <summary>
        /// Closes the study and resets the dependent views: selected experiment names, the graph
        /// (back to blank) and the well table; clearing the path turns the title back to "New
        /// Study".
        /// </summary>
        public void CloseStudy()
        {
            Study.Close();
            Study.RaisePropertyChangedEvents();
            _mainViewModel.SelectedExperimentNames = new List<string>();
            _mainViewModel.GraphViewModel.SetCurrentGraphType(GraphInfo.GraphType.Blank);
            if (_mainViewModel.WellTable != null) _mainViewModel.WellTable.Clear();
            StudyFilePath = String.Empty;
        }

        /// <summary>
        /// Every file is tried even after another fails, then the well data is reloaded once; e.g.
        /// three files with one rejected gives a count of 2 and returns true.
        /// </summary>
        public bool RecreateViewModelWithAddedFiles(string[] files)
        {
            //add experiments
            var count = files.Count(file => AddFileToStudy(file) != null);
            _mainViewModel.ReloadExperimentWellData();
            return count > 0;
        }

        /// <summary>
        /// Removes each named experiment, lets the study unassign its master plate when only one
        /// experiment remains, reloads the well data and blanks the graph if nothing is left.
        /// </summary>
        public void RecreateViewModelWithoutTheseFiles(IList<string> experimentNames)
        {
            //remove experiments
            for (var i = experimentNames.Count - 1; i >= 0; i--)
            {
                Study.RemoveExperimentFile(experimentNames[i]);
            }
            Study.UnassignMasterPlateIfSingleExperiment();
            _mainViewModel.ReloadExperimentWellData();
            if (Study.IsEmpty) _mainViewModel.GraphViewModel.SetCurrentGraphType(GraphInfo.GraphType.Blank);
        }
        #endregion

        #region Reference Sample and Assay

        public bool HasReferenceCapability
        {
            get
            {
                // An empty study reports no capability whatever its type.
                if (Study.IsEmpty) return false;
                return Study.IsRq;
            }
        }

        public bool HasStandardCapability
        {
            get
            {
                if (Study.IsEmpty) return false;
                return Study.IsStdCurve;
            }
        }

        #endregion

        #region Control Types

        /// <summary>
        /// Adds the given number of control types with names "Control N", where N is the current
        /// count plus one, e.g. with 2 existing, adding 2 gives "Control 3" and "Control 4". A
        /// non-positive count does nothing, and an empty study only shows a message.
        /// </summary>
        public void AddControlTypes(int deltaControlTypeCount)
        {
            if (deltaControlTypeCount <= 0) return;
            if (_mainViewModel.Study.IsEmpty) 
            {
                _mainViewModel.DialogService.ShowMessage(
                                "Please load an experiment into the study in order to Set Up Control Types",
                                "Set Up Control Types",
                                DialogButton.OK,
                                DialogImage.Information);
                return;
            }

            var existingAbbreviations = GetExistingControlTypeAbbreviations(null);

            for (var index = 0; index < deltaControlTypeCount; index++)
            {
                // The name needs to be generated first because it is auto populated into the short name field.
                var controlTypeName = string.Format("Control {0}", _mainViewModel.Study.ControlTypes.Count() + 1);
                // Short names are checked against the abbreviations collected once before the
                // loop.
                var controlType = new ControlType
                {
                    Name = controlTypeName,
                    ShortName = ControlType.GenerateUniqueShortName(controlTypeName, existingAbbreviations),
                    Color = GetNextAvailableControlTypeColor()
                };
                // Adding before the next iteration means the next name's count and the next color
                // choice both see this control type.
                _mainViewModel.Study.ControlTypes.Add(controlType);
            }
        }

        /// <summary>
        /// Gather distinct set of control type short names from all experiments, and then remove candid abbreviations from list.
        /// </summary>
        /// <param name="sans">Short names that will be ignored from collected set of used abbreviations.</param>
        /// <returns>Array of string containing all distinct set of short names in use in all experiments ignoring those that were supplied.</returns>
        public string[] GetExistingControlTypeAbbreviations(string[] sans)
        {
            // Duplicates collapse in the set, then the given names are removed; e.g. short names
            // {C1, C2, C1} with sans [C2] give [C1]. The array's order follows the set and is not
            // guaranteed.
            var controlTypeShortNames = from controlType in Study.ControlTypes select controlType.ShortName;
            var collectShortNames = new HashSet<string>(controlTypeShortNames);
            if (sans != null)
            {
                foreach (var shortName in sans)
                {
                    collectShortNames.Remove(shortName);
                }
            }
            return collectShortNames.ToArray();
        }

        /// <summary>
        /// Removes from the end of the list; a non-positive count or one larger than the number of
        /// control types does nothing, e.g. 5 types and a count of 2 leave the first 3.
        /// </summary>
        public void RemoveControlTypes(int deltaControlTypeCount)
        {
            if (deltaControlTypeCount <= 0) return;
            if (deltaControlTypeCount > Study.ControlTypes.Count) return; 

            for (var index = deltaControlTypeCount; index > 0; index--)
            {
                int count = Study.ControlTypes.Count;
                Study.ControlTypes.RemoveAt(count - 1);
            }
        }

        AvailableColors AvailableControlTypeColors
        {
            // Creates the color source on first access and keeps it for later calls.
            get { return this._availableControlTypeColors ?? (this._availableControlTypeColors = new AvailableColors()); }
        }

        public int GetNextAvailableControlTypeColor()
        {
            // Colors in use are read from the current control types on each call, so a color freed
            // by removing a control type can be handed out again.
            IList<int> usedColors = _mainViewModel.Study.ControlTypes.Select(controlType => controlType.Color).ToList();
            return this.AvailableControlTypeColors.GetNextAvailableColor(usedColors);
        }
        #endregion
    }
}
