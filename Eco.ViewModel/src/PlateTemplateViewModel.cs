/*
 * Moves a plate layout between the study and plate layout template files, in both directions.
 * Export writes one template file per experiment: it gathers the study's assays (or, for
 * genotyping, markers), samples and control types that the experiment's wells actually use and
 * hands them to PlateTemplate. Import parses one file into the currently selected experiment. It
 * rebuilds that experiment's assay, marker, sample and well lists from the file, collecting every
 * problem in one error list shown in a single dialog. It then merges control types into the study
 * and either commits the result or puts the saved lists back. All state lives in the main view
 * model (study, selected experiment, dialog service), which both directions read and Import
 * rewrites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Eco.Common;
using GalaSoft.MvvmLight.Messaging;
using Lorroza.Enumerations;
using Eco.Model;
using Eco.Model.Messages;
using Assay = Eco.Model.Assay;
using Marker = Eco.Model.Marker;
using Sample = Eco.Model.Sample;
using Well = Eco.Model.Well;
using PlateLayoutTemplate;

namespace Eco.ViewModel
{
    /// <summary>
    /// Keeps no state of its own beyond the main view model; every read and write goes through that
    /// view model's study, dialog service, plate view model and study view model.
    /// </summary>
    public class PlateTemplateViewModel
    {
        #region Fields
        /// <summary>
        /// Supplies Study, DialogService, PlateViewModel and StudyViewModel; every method reads or
        /// replaces state through it.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        #endregion

        #region Constructor
        public PlateTemplateViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Writes one file per experiment into the given folder; a failure on one file is reported
        /// and the loop moves on to the next experiment.
        /// </summary>
        public void Export(string pathname, List<Experiment> experiments)
        {
            foreach (var experiment in experiments)
            {
                // For an experiment named "Run1" the file is "Run1 Plate Layout.csv" inside
                // pathname.
                var filename = System.IO.Path.Combine(pathname, experiment.Name + " Plate Layout.csv");

                if (File.Exists(filename))
                {
                    var message = string.Format("File \"{0}\" already exists. Do you wish to overwrite the file?", Path.GetFileName(filename));
                    var response = _mainViewModel.DialogService.ShowMessage(message, "File Exists", DialogButton.YesNoCancel, DialogImage.Question);

                    // Cancel ends the whole export: experiments already written stay written and
                    // the remaining ones are not attempted.
                    if (DialogResponse.Cancel == response)
                    {
                        return;
                    }

                    // No skips only this experiment; the loop continues with the next one.
                    if (DialogResponse.No == response)
                    {
                        continue;
                    }
                }

                // Genotyping templates carry markers, other types carry assays; samples, wells and
                // control types are collected the same way for both.
                PlateTemplate plate;
                if (experiment.Type == ExperimentType.Genotyping)
                {
                    plate = new PlateTemplate(experiment.Type)
                    {
                        Markers = GetAssignedMarkersFromPlate(experiment),
                        Samples = GetAssignedSamplesFromPlate(experiment),
                        Wells = GetAssignedWellsFromPlate(experiment),
                        ControlTypes = GetAssignedControlTypesFromPlate(experiment, _mainViewModel.Study.ControlTypes)
                    };
                }
                else
                {
                    plate = new PlateTemplate(experiment.Type)
                    {
                        Assays = GetAssignedAssaysFromPlate(experiment),
                        Samples = GetAssignedSamplesFromPlate(experiment),
                        Wells = GetAssignedWellsFromPlate(experiment),
                        ControlTypes = GetAssignedControlTypesFromPlate(experiment, _mainViewModel.Study.ControlTypes)
                    };
                }

                // Each experiment's export has its own try, so an error dialog is shown for this
                // file and the next experiment is still processed.
                try
                {
                    plate.Export(filename);
                }
                catch (IOException)
                {
                    const string message =
                        "Could not export plate layout template.\r\n\r\n"+
                            "Verify that target file is not in use (by closing application using\r\n"+
                            "export data file) and try again.";
                    _mainViewModel.DialogService.ShowMessage(message, "Export Error", DialogButton.OK, DialogImage.Alert);
                }
                catch (UnauthorizedAccessException)
                {
                    // Shows the containing folder rather than the file, since folder privileges
                    // are what the dialog reports on.
                    string message = string.Format("Access to the path is denied!\n\n  \"{0}\"", Path.GetDirectoryName(filename));
                    _mainViewModel.DialogService.ShowMessage(message, "Insufficient Folder Privileges", DialogButton.OK, DialogImage.Alert);
                }
                catch (Exception ex)
                {
                    _mainViewModel.DialogService.ShowMessage(ex.Message, "Export Plate Template Error", DialogButton.OK, DialogImage.Alert);
                }
            }
        }

        /// <summary>
        /// Imports into the currently selected experiment in three stages: parse and type check,
        /// rebuild the layout with error collection, then commit to the study. The first two stages
        /// can each end the import with an error dialog; backups are restored on any abort after
        /// the layout lists were replaced. No exception reaches the caller; each is shown as a
        /// dialog.
        /// </summary>
        public void Import(string filename)
        {
            try
            {
            	List<string> errorMessages;
                // The parser's error list is reused by every later extraction and validation step,
                // so one dialog can report all problems together.
                var plate = PlateTemplate.Import(filename, out errorMessages);
                // The || short-circuits: if the file had parse errors, the type conflict check and
                // its dialog are skipped.
                if (DisplayPlateImportErrors(filename, errorMessages) ||
                    IsPlateTypeConflicted(plate))
                {
                    return;
                }

                // Update Plate
                var hasEmptyPlate = _mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.IsEmpty;
                // The backups hold references to the current lists; the extraction methods assign
                // new lists instead of changing these, so reassigning the references restores the
                // previous layout.
                var backupAssays = CurrentExperiment.PlateLayout.Assays;
                var backupMarkers = CurrentExperiment.PlateLayout.Markers;
                var backupSamples = CurrentExperiment.PlateLayout.Samples;
                var backupWells = CurrentExperiment.PlateLayout.Wells;
                // MergeControlTypes replaces Study.ControlTypes with a new collection rather than
                // editing it, so this reference still points at the old set.
                var backupControls = _mainViewModel.Study.ControlTypes;
                CurrentExperiment.PlateLayout.Assays = ExtractAssaysAndCheckForDuplicate(plate, errorMessages);
                CurrentExperiment.PlateLayout.Markers = ExtractMarkersAndCheckForDuplicate(plate, errorMessages);
                CurrentExperiment.PlateLayout.Samples = ExtractSamplesAndCheckForDuplicate(plate, errorMessages);
                // Imported control types are kept local: ExtractWells uses them to resolve well
                // roles, and MergeControlTypes then folds them into the study.
                var experimentControlTypes = ExtractControlTypesAndCheckForDuplicate(plate, errorMessages);
                // Wells are built last because their slots reference the assay, marker and control
                // type objects created just above.
                CurrentExperiment.PlateLayout.Wells = ExtractWells(plate, CurrentExperiment.PlateLayout.Assays, CurrentExperiment.PlateLayout.Markers, CurrentExperiment.PlateLayout.Samples, experimentControlTypes, errorMessages);

                CheckAllWellSlotAllocatedAndRoxEnabled(CurrentExperiment.PlateLayout.Wells, errorMessages);

                // On a naming conflict or an exceeded limit this adds an error and leaves
                // Study.ControlTypes unchanged.
                MergeControlTypes(experimentControlTypes, errorMessages);

                // This second check covers errors from extraction, well building, the ROX rule and
                // the control type merge.
                if (DisplayPlateImportErrors(filename, errorMessages))
                {
                    RestoreBackupData(backupAssays, backupMarkers, backupSamples, backupWells, backupControls);
                    return;
                }

                // Resolve duplicates, if any
                var resolveDup = _mainViewModel.StudyViewModel.ResolveDuplicates(CurrentExperiment, "Do you wish to continue importing plate layout to experiment");
                if (resolveDup.HasValue && !resolveDup.Value)
                {
                    RestoreBackupData(backupAssays, backupMarkers, backupSamples, backupWells, backupControls);
                    return;
                }

                // No duplicates, so permission to overwrite is required
                if (!resolveDup.HasValue && !IsOverwritingCurrentPlateAllowed(hasEmptyPlate))
                {
                    RestoreBackupData(backupAssays, backupMarkers, backupSamples, backupWells, backupControls);
                    return;
                }

                // Update Study
                _mainViewModel.Study.AddAssays(CurrentExperiment);
                _mainViewModel.Study.AddMarkers(CurrentExperiment);
                _mainViewModel.Study.AddSamples(CurrentExperiment);
                _mainViewModel.Study.AddControlTypes(CurrentExperiment);
                _mainViewModel.Study.AnalysisSetting.LoadAnalysisSettings(_mainViewModel.Study.AllExperiments);
                _mainViewModel.PlateViewModel.SetPlateControlWithoutCheck();
                _mainViewModel.Study.CheckDyeConflict();
                // Runs after Study.ControlTypes may have been replaced, so every slot's control
                // type role is repointed to the study's own instance.
                SyncUpControlTypes();
                // The RenderWells message is sent before UpdateStudy, so well slot styles are
                // refreshed before the study update notification goes out.
                Messenger.Default.Send(new RenderWells(RenderMode.RefreshWellSlotStyle));
                Messenger.Default.Send(new UpdateStudy());
            }
            catch (IOException)
            {
                const string message =
                    "Could not import plate layout template.\r\n\r\n" +
                        "Verify that target file is not in use (by closing application using\r\n" +
                        "export data file) and try again.";
                _mainViewModel.DialogService.ShowMessage(message, "Export Error", DialogButton.OK, DialogImage.Alert);
            }
            catch (UnauthorizedAccessException)
            {
                // Reports the folder that holds the file, matching the export path's privilege
                // message.
                string message = string.Format("Access to the path is denied!\n\n  \"{0}\"", Path.GetDirectoryName(filename));
                _mainViewModel.DialogService.ShowMessage(message, "Insufficient Folder Privileges", DialogButton.OK, DialogImage.Alert);
            }
            catch (Exception ex)
            {
                _mainViewModel.DialogService.ShowMessage(ex.Message, "Import Plate Template Error", DialogButton.OK, DialogImage.Alert);
            }
        }

        /// <summary>
        /// Walks every slot of every experiment in the study and replaces each ControlType role
        /// with the study entry of the same name, compared ignoring case. Every such name must
        /// exist in Study.ControlTypes, because First throws InvalidOperationException otherwise.
        /// </summary>
        private void SyncUpControlTypes()
        {
            foreach(var experiment in _mainViewModel.Study.AllExperiments)
            {
                foreach (var wellSlot in experiment.PlateLayout.Wells.SelectMany(well => well.WellSlots))
                {
                    var controlType = wellSlot.AssayRole as ControlType;
                    // Built-in roles are not ControlType instances and keep their role unchanged.
                    if (null == controlType) continue;
                    wellSlot.AssayRole = _mainViewModel.Study.ControlTypes.First(item => 0 == string.Compare(item.Name, controlType.Name, StringComparison.OrdinalIgnoreCase));
                }
                
            }
        }

        /// <summary>
        /// Compares each study control type with each imported one; the first naming conflict adds
        /// one error and returns at once, so later conflicts are not reported. Otherwise the
        /// combined set from ControlType.MergeNoColor becomes the study's collection, unless it is
        /// larger than ControlType.MaxControlType.
        /// </summary>
        private void MergeControlTypes(IEnumerable<ControlType> experimentControlTypes, List<string> errorMessages)
        {
            foreach (var studyControlType in _mainViewModel.Study.ControlTypes)
            {
                foreach (var experimentControlType in experimentControlTypes)
                {
                    // Both checks run for every pair, but a single conflicting pair is enough to
                    // stop the merge.
                    if (CheckForSameControlTypeNameButDifferentAbbreviatedName(studyControlType, experimentControlType, errorMessages)) return;

                    if (CheckForSameAbbreviatedNameButDifferentControlTypeName(studyControlType, experimentControlType, errorMessages)) return;
                }
            }

            var mergedControlType = ControlType.MergeNoColor(_mainViewModel.Study.ControlTypes, experimentControlTypes);
			// Over the limit, an error is added and Study.ControlTypes is left as it was.
			if (mergedControlType.Count() > ControlType.MaxControlType)
			{
				errorMessages.Add(string.Format("Number of defined Control Type is exceed the limit.  Only {0} Control Type is allowed.", ControlType.MaxControlType));
				return;
			}
            // A new collection is assigned instead of adding to the old one, which keeps Import's
            // backup reference pointing at the previous set.
            _mainViewModel.Study.ControlTypes = new System.Collections.ObjectModel.ObservableCollection<ControlType>(mergedControlType);
        }

        /// <summary>
        /// Returns true only when the short names match ignoring case but the full names differ.
        /// For study "Positive"/"POS" and imported "Pos Ctrl"/"pos" it adds "Abbreviated control
        /// type POS has different control type names: Positive and Pos Ctrl".
        /// </summary>
        private static bool CheckForSameAbbreviatedNameButDifferentControlTypeName(ControlType studyControlType, ControlType experimentControlType, List<string> errorMessages)
        {
            if (!studyControlType.ShortName.Equals(experimentControlType.ShortName,
                                                   StringComparison.OrdinalIgnoreCase) ||
                studyControlType.Name.Equals(experimentControlType.Name, StringComparison.OrdinalIgnoreCase)) return false;
            errorMessages.Add(string.Format("Abbreviated control type {0} has different control type names: {1} and {2}",
                                            studyControlType.ShortName, studyControlType.Name,
                                            experimentControlType.Name));
            return true;
        }

        /// <summary>
        /// The mirror check: the full names match ignoring case but the short names differ, for
        /// example "Positive"/"POS" against "positive"/"PC".
        /// </summary>
        private static bool CheckForSameControlTypeNameButDifferentAbbreviatedName(ControlType studyControlType, ControlType experimentControlType, List<string> errorMessages)
        {
            if (!studyControlType.Name.Equals(experimentControlType.Name, StringComparison.OrdinalIgnoreCase) ||
                studyControlType.ShortName.Equals(experimentControlType.ShortName, StringComparison.OrdinalIgnoreCase)) return false;
            errorMessages.Add(string.Format("Control type {0} has different abbreviated names: {1} and {2}",
                                            studyControlType.Name, studyControlType.ShortName,
                                            experimentControlType.ShortName));
            return true;
        }

        /// <summary>
        /// Reassigns the references saved at the start of Import to the current experiment's layout
        /// and to the study's control types.
        /// </summary>
        private void RestoreBackupData(IList<Assay> backupAssays, IList<Marker> backupMarkers, IList<Sample> backupSamples,
            IList<Well> backupWells, System.Collections.ObjectModel.ObservableCollection<ControlType> backupControls)
        {
            CurrentExperiment.PlateLayout.Assays = backupAssays;
            CurrentExperiment.PlateLayout.Markers = backupMarkers;
            CurrentExperiment.PlateLayout.Samples = backupSamples;
            CurrentExperiment.PlateLayout.Wells = backupWells;
            _mainViewModel.Study.ControlTypes = backupControls;
        }

        /// <summary>
        /// Applies only when the study uses ROX normalization: each well whose slot count equals
        /// Well.MaxWellSlots adds the same message, and Import's dialog removes repeated messages.
        /// </summary>
        private void CheckAllWellSlotAllocatedAndRoxEnabled(IEnumerable<Well> wells, ICollection<string> errorMessages)
        {
            if (_mainViewModel.Study.HasRoxNormalization)
            {
                if (wells.Any(well => well.WellSlots.Count == Well.MaxWellSlots))
                {
                    errorMessages.Add("This plate contains 4 assays in one of the well and cannot be added to this ROX enabled study.");
                }
            }
        }

        /// <summary>
        /// An empty plate is overwritten without asking; otherwise only a Yes answer allows it.
        /// </summary>
        private bool IsOverwritingCurrentPlateAllowed(bool hasEmptyPlate)
        {
            if (hasEmptyPlate)
                return true;

            var response = _mainViewModel.DialogService.ShowMessage("Do you want to overwrite the current plate layout?",
                                                    "Importing Plate Template", DialogButton.YesNo, DialogImage.Question);
            return response == DialogResponse.Yes;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Read fresh on each access, so every import step works on whichever experiment the plate
        /// view model currently has selected.
        /// </summary>
        private Experiment CurrentExperiment
        {
            get { return _mainViewModel.PlateViewModel.CurrentSelectedExperiment; }
        }

        /// <summary>
        /// Shows one dialog listing the unique messages and returns true; an empty list shows
        /// nothing and returns false, which lets callers use it as a stop condition.
        /// </summary>
        private bool DisplayPlateImportErrors(string filename, List<string> errorMessages)
        {
            if (errorMessages.Any())
            {
                var uniqueMessages = GetUniqueAndTruncatedErrors(errorMessages);
                var errorMessageString = new StringBuilder();
                errorMessageString.Append(string.Format("The plate layout template {0} could not be imported due to the following errors:\n  ", filename));
                // Each message goes on its own indented line after the heading line.
                errorMessageString.Append(string.Join("\n  ", uniqueMessages.ToArray()));
                _mainViewModel.DialogService.ShowMessage(errorMessageString.ToString(), "Invalid Plate Layout", DialogButton.OK, DialogImage.Alert);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Distinct keeps the first occurrence of each message, in order. With 12 unique messages
        /// the result is the first 10 plus "...", 11 lines in all; with exactly 10 the list is
        /// returned unchanged.
        /// </summary>
        private IEnumerable<string> GetUniqueAndTruncatedErrors(List<string> errorMessages)
        {
            var uniqueMessages = errorMessages.Distinct();
            if (uniqueMessages.Count() > 10)
            {
                // Truncate the errors so that it will display only top 10 unique messages if too much details
                var displayMessages = uniqueMessages.Take(10).ToList();
                displayMessages.Add("...");
                uniqueMessages = displayMessages;
            }
            return uniqueMessages;
        }

        /// <summary>
        /// The study's type is taken from its first experiment, so the study must hold at least one
        /// experiment, or First throws.
        /// </summary>
        private bool IsPlateTypeConflicted(PlateTemplate plate)
        {
            if (plate.PlateType != _mainViewModel.Study.AllExperiments.First().Type)
            {
                var message = string.Format("Cannot import {0} plate into {1} study.",
                                            plate.PlateType.GetText(),
                                            _mainViewModel.Study.AllExperiments.First().Type.GetText());
                _mainViewModel.DialogService.ShowMessage(message, "Invalid Plate Layout", DialogButton.OK,
                                                         DialogImage.Alert);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds fresh Assay objects from the template. The first use of a name wins; later names
        /// that differ only by case add an error and are skipped. A template color of 0 means the
        /// next free assay color is used.
        /// </summary>
        private List<Assay> ExtractAssaysAndCheckForDuplicate(PlateTemplate plate, List<string> errorMessages)
        {
            var assays = new List<Assay>();

            foreach (var plateAssay in plate.Assays)
            {
                if (assays.Any(assay => assay.Name.Equals(plateAssay.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Assay name \"{0}\" is defined more than once.", plateAssay.Name));
                    continue;
                }

                // Index is the position in the new list, so indexes stay contiguous even when
                // duplicates are skipped: rows "A", "a", "B" give A at 0, an error for "a", and B
                // at 1.
                assays.Add(new Assay
                    {
                        Name = plateAssay.Name,
                        Reporter = plateAssay.Reporter,
                        Quencher = plateAssay.Quencher,
                        QuantityUnit = plateAssay.Unit,
                        Color = plateAssay.Color == 0 ? _mainViewModel.PlateViewModel.GetNextAvailableAssayColor() : plateAssay.Color,
                        Index = assays.Count
                    });
            }

            return assays;
        }

        /// <summary>
        /// Like the assay extraction, but each marker also gets two new allele assays.
        /// GenerateAssay adds these straight to Study.Assays, which RestoreBackupData does not
        /// reset.
        /// </summary>
        private List<Marker> ExtractMarkersAndCheckForDuplicate(PlateTemplate plate, List<string> errorMessages)
        {
            var markers = new List<Marker>();

            foreach (var plateMarker in plate.Markers)
            {
                if (markers.Any(marker => marker.Name.Equals(plateMarker.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Assay name \"{0}\" is defined more than once.", plateMarker.Name));
                    continue;
                }

                // The color is chosen once, so the marker and both of its alleles share it.
                var color = plateMarker.Color == 0 ? _mainViewModel.PlateViewModel.GetNextAvailableAssayColor() : plateMarker.Color;

                var marker = new Marker
                {
                    Name = plateMarker.Name,
                    Allele1 = GenerateAssay(plateMarker.Allele1Base.ToUpper(), plateMarker.Reporter1, plateMarker.Quencher1, color),
                    Allele2 = GenerateAssay(plateMarker.Allele2Base.ToUpper(), plateMarker.Reporter2, plateMarker.Quencher2, color),
                    Color = color,
                    Index = markers.Count
                };
                // Both alleles point back to the marker; export uses this link to get from an
                // allele slot to its marker name.
                marker.Allele1.Marker = marker.Allele2.Marker = marker;
                markers.Add(marker);
            }

            return markers;
        }

        /// <summary>
        /// Creates an allele assay named by GenerateTempAlleleName and appends it to Study.Assays.
        /// Its Index is the study's assay count before the append, so two calls in a row give
        /// consecutive indexes.
        /// </summary>
        private Assay GenerateAssay(string alleleBase, Lorroza.Enumerations.enumReporter reporter, Lorroza.Enumerations.enumQuencher quencher, int color)
        {
            var assays = _mainViewModel.Study.Assays;
            AlleleBase alleleBaseResult;
            // Enum.TryParse is case-sensitive by default, which is why callers pass an upper-case
            // base; a string that does not parse falls back to AlleleBase.A.
            if (!Enum.TryParse(alleleBase, out alleleBaseResult)) alleleBaseResult = AlleleBase.A;
            var alleleAssay = new Assay
            {
                Name = GenerateTempAlleleName(),
                Base = alleleBaseResult, 
                Reporter = reporter, 
                Quencher = quencher, 
                Color = color == 0 ? _mainViewModel.PlateViewModel.GetNextAvailableAssayColor() : color, 
                Index = assays.Count
            };
            // Adding now matters: the next GenerateTempAlleleName call sees this name as taken, so
            // a marker's two alleles never get the same name.
            assays.Add(alleleAssay);

            return alleleAssay;
        }

        /// <summary>
        /// Returns "Allele n" for the smallest n from 1 to 10000 not yet used as a study assay
        /// name, compared case-sensitively. With "Allele 1" and "Allele 2" taken it returns "Allele
        /// 3"; if all 10000 are taken it returns an empty name.
        /// </summary>
        private string GenerateTempAlleleName()
        {
            int indexNumber = 1;
            var assays = _mainViewModel.Study.Assays;
            while (indexNumber <= 10000)
            {
                var name = string.Format("Allele {0}", indexNumber);
                var assay = assays.FirstOrDefault(assay1 => assay1.Name == name);
                if (null == assay) return name;

                ++indexNumber;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same first-wins rule as for assays, ignoring case; sample colors of 0 come from the
        /// sample color pool, and no Index is set.
        /// </summary>
        private List<Sample> ExtractSamplesAndCheckForDuplicate(PlateTemplate plate, List<string> errorMessages)
        {
            var samples = new List<Sample>();

            foreach (var plateSample in plate.Samples)
            {
                if (samples.Any(sample => sample.Name.Equals(plateSample.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Sample name \"{0}\" is defined more than once.", plateSample.Name));
                    continue;
                }

                samples.Add(new Sample
                    {
                        Name = plateSample.Name,
                        Color = plateSample.Color == 0 ? _mainViewModel.PlateViewModel.GetNextAvailableSampleColor() : plateSample.Color
                    });
            }

            return samples;
        }

        /// <summary>
        /// Rejects a repeated name first, then a repeated short name, each compared ignoring case;
        /// a rejected entry adds an error and is skipped, so the kept list has unique names and
        /// unique short names.
        /// </summary>
        private IEnumerable<ControlType> ExtractControlTypesAndCheckForDuplicate(PlateTemplate plate, List<string> errorMessages)
        {
            var controlTypes = new List<ControlType>();

            foreach (var controlType in plate.ControlTypes)
            {
                if (controlTypes.Any(item => item.Name.Equals(controlType.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Control type name \"{0}\" is defined more than once.", controlType.Name));
                    continue;
                }

                if (controlTypes.Any(item => item.ShortName.Equals(controlType.ShortName, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Control type abbreviated name \"{0}\" is defined more than once.", controlType.ShortName));
                    continue;
                }

                // Checked before each add against the list built so far; once the check fails,
                // reading stops and the remaining template entries are dropped.
                if (controlTypes.Count > ControlType.MaxControlType)
                {
                    errorMessages.Add(string.Format("Number of defined Control Type is exceed the limit.  Only {0} Control Type is allowed.", ControlType.MaxControlType));
                    break;
                }

                // Control type colors of 0 are taken from the sample color pool, not the assay
                // pool.
                controlTypes.Add(new ControlType {Name = controlType.Name, ShortName = controlType.ShortName, Color = controlType.Color == 0 ? _mainViewModel.PlateViewModel.GetNextAvailableSampleColor() : controlType.Color});
            }

            return controlTypes;
        }

        /// <summary>
        /// Starts from 48 empty wells and applies each template row in file order; several rows
        /// naming the same well add several slots to it. A row that fails a check is skipped with
        /// an error, so one bad row does not stop the others.
        /// </summary>
        private IList<Well> ExtractWells(PlateTemplate plate, IEnumerable<Assay> assays, IEnumerable<Marker> markers, IEnumerable<Sample> samples, IEnumerable<ControlType> controlTypes, List<string> errorMessages)
        {
            var wells = CreateWells();

            foreach (var plateWell in plate.Wells)
            {
				// The assay or marker check depends on the template's plate type: genotyping rows
				// are checked against the template's markers, other types against its assays.
				if (!Validator.IsValidWellId(plateWell, errorMessages)) 
					continue;

                if (plate.PlateType != ExperimentType.Genotyping && !Validator.IsValidAssayAssigned(plate.Assays, plateWell, errorMessages) ||
                      plate.PlateType == ExperimentType.Genotyping && !Validator.IsValidMarkerAssigned(plate.Markers, plateWell, errorMessages))
                    continue;

                if (!Validator.IsValidSampleAssigned(plate.Samples, plateWell, errorMessages)) 
					continue;

                // Relies on the row having passed IsValidWellId; First throws if no created well
                // has the row's name.
                var well = wells.First(item => item.Name.Equals(plateWell.WellName, StringComparison.OrdinalIgnoreCase));
                // Assigned before the assay checks, so a row with only a sample still sets the
                // well's sample, and a later row for the same well replaces it.
                well.Sample = samples.FirstOrDefault(sample => sample.Name.Equals(plateWell.SampleName, StringComparison.OrdinalIgnoreCase));

                // A row with no assay name contributes only its sample.
                if (string.IsNullOrEmpty(plateWell.AssayName)) continue;
                if (string.IsNullOrEmpty(plateWell.AssayRole))
                {
                    errorMessages.Add(string.Format("Well {0} has missing assay role.", well.Name));
                    continue;
                }

                AssayRole assayRole;
                if (!IsValidAssayRoleAssigned(plate, plateWell, controlTypes, out assayRole))
                {
                    errorMessages.Add(string.Format("Well {0} has invalid assay role.", well.Name));
                    continue;
                }
                // When the template uses control types, a well takes only one assay row; a second
                // row for that well is rejected here.
                if (plate.IsControlTypeApplicable && well.WellSlots.Count() == 1)
                {
                    errorMessages.Add(string.Format("Well {0} already has an assay assigned.", well.Name));
                    continue;
                }
                if (well.WellSlots.Count() == Well.MaxWellSlots)
                {
                    errorMessages.Add(string.Format("Well {0} already has 4 assays assigned.", well.Name));
                    continue;
                }
                // Rejects a second row naming the same assay for the same well, compared ignoring
                // case.
                if (well.WellSlots.Any(wellSlot => wellSlot.Assay.Name.Equals(plateWell.AssayName, StringComparison.OrdinalIgnoreCase)))
                {
                    errorMessages.Add(string.Format("Well {0} already has assay \"{1}\" assigned.", well.Name, plateWell.AssayName));
                    continue;
                }

                if (plate.PlateType != ExperimentType.Genotyping)
                {
                    var assay = assays.FirstOrDefault(item => item.Name.Equals(plateWell.AssayName, StringComparison.OrdinalIgnoreCase));
                    well.WellSlots.Add(new WellSlot
                    {
                        Id = _mainViewModel.Study.RowId,
                        Experiment = CurrentExperiment,
                        Well = well,
                        Assay = assay,
                        AssayRole = assayRole,
                        Index = well.WellSlots.Count(),
                        Quantity = plateWell.Quantity
                    });
                    continue;
                }

                // For genotyping the row's assay name holds the marker name; a row naming an
                // unknown marker adds no slots and no error.
                var marker = markers.FirstOrDefault(item => item.Name.Equals(plateWell.AssayName, StringComparison.OrdinalIgnoreCase));
                if (null != marker)
                {
                    // One marker row fills two slots, the first allele and then the second; for an
                    // empty well they get Index 0 and 1.
                    well.WellSlots.Add(new WellSlot
                                           {
                                               Id = _mainViewModel.Study.RowId,
                                               Experiment = CurrentExperiment,
                                               Well = well,
                                               Assay = marker.Allele1,
                                               AssayRole = assayRole,
                                               Index = well.WellSlots.Count(),
                                               Quantity = plateWell.Quantity
                                           });
                    well.WellSlots.Add(new WellSlot
                                           {
                                               Id = _mainViewModel.Study.RowId,
                                               Experiment = CurrentExperiment,
                                               Well = well,
                                               Assay = marker.Allele2,
                                               AssayRole = assayRole,
                                               Index = well.WellSlots.Count(),
                                               Quantity = plateWell.Quantity
                                           });
                }
            }

            return wells;
        }

        /// <summary>
        /// Built-in roles are tried first, by name through AssayRole.GetAssayRoleByName. Only when
        /// none matches and the template allows control types is the name looked up among the
        /// imported control types, ignoring case. Returns whether either lookup found a role.
        /// </summary>
        private bool IsValidAssayRoleAssigned(PlateTemplate plate, PlateWell plateWell, IEnumerable<ControlType> controlTypes, out AssayRole assayRole)
        {
            assayRole = AssayRole.GetAssayRoleByName(plateWell.AssayRole);

            if (null == assayRole && plate.IsControlTypeApplicable)
            {
                assayRole = controlTypes.FirstOrDefault(item => item.Name.Equals(plateWell.AssayRole, StringComparison.OrdinalIgnoreCase));
            }

            return null != assayRole;
        }

        /// <summary>
        /// Creates 48 wells with indexes 0 to 47, named by Well.GetName, each with an empty slot
        /// list and owned by the current experiment.
        /// </summary>
        private List<Well> CreateWells()
        {
            var wells = new List<Well>(48);

            for (int i = 0; i < 48; i++)
            {
                wells.Add(new Well
                {
                    Experiment = CurrentExperiment,
                    Name = Well.GetName(i),
                    Index = i,
                    WellSlots = new List<WellSlot>()
                });
            }

            return wells;
        }

        /// <summary>
        /// Picks the study assays used by at least one slot of the experiment, matched by exact
        /// name, and keeps study order; each assay appears once however many wells use it.
        /// </summary>
        private List<PlateAssay> GetAssignedAssaysFromPlate(Experiment experiment)
        {
            var assays = _mainViewModel.Study.Assays.Where(assay =>
                                                           experiment.PlateLayout.Wells.Any(
                                                               well => well.WellSlots.Any(wellSlot => wellSlot.Assay.Name == assay.Name))).Select(
                                                                   assay => new PlateAssay
                                                                                {
                                                                                    Name = assay.Name,
                                                                                    Reporter = assay.Reporter,
                                                                                    Quencher = assay.Quencher,
                                                                                    Unit = assay.QuantityUnit,
                                                                                    Color = assay.Color
                                                                                });
            return assays.ToList();
        }

        /// <summary>
        /// A marker counts as used when any slot's assay name matches either of its allele names.
        /// </summary>
        private List<PlateMarker> GetAssignedMarkersFromPlate(Experiment experiment)
        {
            var markers = _mainViewModel.Study.Markers.Where(marker =>
                                                             experiment.PlateLayout.Wells.Any(
                                                                 well => well.WellSlots.Any(wellSlot =>
                                                                     wellSlot.Assay.Name == marker.Allele1.Name ||
                                                                     wellSlot.Assay.Name == marker.Allele2.Name)))
                .Select(marker => new PlateMarker
                                  {
                                      Name = marker.Name,
                                      Allele1Base = marker.Allele1.Base.ToString(), Reporter1 = marker.Allele1.Reporter, Quencher1 = marker.Allele1.Quencher,
                                      Allele2Base = marker.Allele2.Base.ToString(), Reporter2 = marker.Allele2.Reporter, Quencher2 = marker.Allele2.Quencher,
                                      Color = marker.Color
                                  });
            return markers.ToList();
        }

        /// <summary>
        /// Samples are included when any well of the experiment names them; wells without a sample
        /// are ignored.
        /// </summary>
        private List<PlateSample> GetAssignedSamplesFromPlate(Experiment experiment)
        {
            var samples = _mainViewModel.Study.Samples.Where(sample =>
                                                             experiment.PlateLayout.Wells.Any(
                                                                 well => well.Sample != null && well.Sample.Name == sample.Name)).Select(
                                                                     sample => new PlateSample
                                                                                   {
                                                                                       Name = sample.Name,
                                                                                       Color = sample.Color
                                                                                   });
            return samples.ToList();
        }

        /// <summary>
        /// Produces the template's well rows. Genotyping wells are first reduced to one per well
        /// name, keeping the first. Wells with slots, or with no sample, go through the assay or
        /// marker path, and wells with a sample but no slots become sample-only rows. A
        /// non-genotyping well yields one row per slot.
        /// </summary>
        private List<PlateWell> GetAssignedWellsFromPlate(Experiment experiment)
        {
            var plateWells = new List<PlateWell>();
            var wells = experiment.PlateLayout.Wells.ToList();
            if (experiment.Type == ExperimentType.Genotyping)
            {
                wells = experiment.PlateLayout.Wells.GroupBy(well => well.Name).Select(g => g.First()).ToList();
            }
            foreach (var well in wells)
            {
                if (well.WellSlots.Any() || well.Sample == null)
                {
                    // The path is chosen from the well's own experiment type; a genotyping well
                    // yields one row however many slots it has.
                    if (well.Experiment.Type == ExperimentType.Genotyping)
                    {
                        plateWells.Add(GetPlateWellsThatHasMarkersAssigned(well));
                    }
                    else
                    {
                        plateWells.AddRange(GetPlateWellsThatHasAssaysAssigned(well));
                    }
                }
                else
                {
                    plateWells.Add(GetPlateWellThatHasOnlySampleAssigned(well));
                }
            }

            return plateWells;
        }

        /// <summary>
        /// Only HRM and genotyping experiments, checked by runtime type, export control types;
        /// other types get an empty list. Each ControlType used as a slot role is listed once, as
        /// decided by Distinct's equality on ControlType, and the rows are sorted by name.
        /// </summary>
        private List<PlateControlType> GetAssignedControlTypesFromPlate(Experiment experiment, System.Collections.ObjectModel.ObservableCollection<ControlType> controlTypes)
        {
            if (experiment is HrmExperiment || experiment is GenotypingExperiment)
            {
                return experiment.PlateLayout.Wells.SelectMany(item => item.WellSlots).Where(item => item.AssayRole is ControlType).Select(item => item.AssayRole).Cast<ControlType>().Distinct().Select(item => new PlateControlType
                                                                                                                                                                                                     {
                                                                                                                                                                                                         Name = item.Name,
                                                                                                                                                                                                         ShortName = item.ShortName,
                                                                                                                                                                                                         Color = item.Color
                                                                                                                                                                                                     }).OrderBy(item => item.Name).ToList();
            }
            return new List<PlateControlType>();
        }

         /// <summary>
         /// A well without slots still becomes one row carrying its name and any sample. Otherwise
         /// it yields one row per slot, with a quantity only for slots in the standard role.
         /// </summary>
         private IEnumerable<PlateWell> GetPlateWellsThatHasAssaysAssigned(Well well)
         {
             if (well.WellSlots.Count == 0)
                 return
                     new List<PlateWell> {
                                             new PlateWell
                                                 {
                                                     WellName = well.Name,
                                                     SampleName = well.Sample == null ? string.Empty : well.Sample.Name,
                                                     AssayName = string.Empty,
                                                     AssayRole = null,
                                                     Quantity = null
                                                 }
                                         };

             return well.WellSlots.Select(wellSlot =>
                                          new PlateWell
                                              {
                                                  WellName = wellSlot.Well.Name,
                                                  SampleName = wellSlot.Well.Sample == null ? string.Empty : wellSlot.Well.Sample.Name,
                                                  AssayName = wellSlot.Assay.Name,
                                                  AssayRole = wellSlot.AssayRole.Name,
                                                  Quantity = wellSlot.AssayRole == AssayRole.StandardRole ? wellSlot.Quantity : null
                                              });
        }

        /// <summary>
        /// Uses only the first slot, because a marker's two allele slots share the same marker and
        /// role. The row's assay name is that marker's name, or empty when the slot's assay has no
        /// marker; a null or slot-less well gives a blank row.
        /// </summary>
        private PlateWell GetPlateWellsThatHasMarkersAssigned(Well well)
        {
            if (null == well || well.WellSlots.Count == 0)
            {
                return new PlateWell
                           {
                               WellName = null == well ? string.Empty : well.Name,
                               SampleName = null == well || null == well.Sample ? string.Empty : well.Sample.Name,
                               AssayName = string.Empty,
                               AssayRole = null,
                               Quantity = null
                           };
            }
            var wellSlot = well.WellSlots.First();
            return new PlateWell
                       {
                           WellName = wellSlot.Well.Name,
                           SampleName = wellSlot.Well.Sample == null ? string.Empty : wellSlot.Well.Sample.Name,
                           AssayName = wellSlot.Assay.Marker == null ? string.Empty : wellSlot.Assay.Marker.Name,
                           AssayRole = wellSlot.AssayRole.Name,
                           Quantity = wellSlot.AssayRole == AssayRole.StandardRole ? wellSlot.Quantity : null
                       };
        }

        /// <summary>
        /// Callers reach this only for wells whose Sample is set, so Sample.Name is read without a
        /// null check.
        /// </summary>
        private PlateWell GetPlateWellThatHasOnlySampleAssigned(Well well)
        {
            return new PlateWell
                       {
                           WellName = well.Name,
                           SampleName = well.Sample.Name,
                           AssayName = string.Empty,
                           AssayRole = null,
                           Quantity = null
                       };
        }
        #endregion
    }
}
