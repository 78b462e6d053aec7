/*
 * Holds a study: a set of loaded experiments plus study-wide assay, sample, marker and
 * control-type lists merged from them, a combined well table, and the analysis settings and cache.
 * Experiments enter through LoadExperimentFile or AddExperiment, which resolve colors, merge the
 * catalogs, recompute MaxBaselineEnd, pick a master plate and refresh the study type;
 * RemoveExperimentFile and Close undo this. Save writes RDML with RdmlWriter and then zips it
 * together with per-experiment files kept in the temp folder, and Open reverses that and rebuilds
 * the well data and row ids. The study-type flags come from the runtime type of the first
 * experiment, cached in StudyType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Eco.Common;
using Eco.Model.Analysis;
using Eco.Model.AnalysisSettings;
using Eco.Model.Export;
using Eco.Model.Messages;
using Eco.Model.Properties;
using GalaSoft.MvvmLight.Messaging;
using Ionic.Zip;
using log4net;
using Lorroza.Enumerations;

namespace Eco.Model
{
    /// <summary>
    /// Fields marked NonSerialized (well table, well rows, catalogs, type description, row counter)
    /// are left out of serialization and must be rebuilt from the experiments, as
    /// LoadWellDataFromExperiments and the Add methods do.
    /// </summary>
    [Serializable]
    public class Study : NotificationObject, IRowIdentifier, IAnalysisSource
    {
        #region static fields

        /// <summary>
        /// Class-wide logger used for the debug traces in Close and RemoveExperimentFile.
        /// </summary>
        [NonSerialized] private static readonly ILog _log = LogManager.GetLogger(typeof (Study));

        /// <summary>
        /// UnzipStudyFile picks the study entry in an archive by this extension, and
        /// IsMatchingExtension tests user filenames against it. It is public, static and writable,
        /// so changing it at runtime changes both.
        /// </summary>
        public static string FileExtension = ".ecos";
        /// <summary>
        /// File-dialog filter in the form description|pattern.
        /// </summary>
        public static string FileFilter = "EcoStudy documents|*.ecos";

        /// <summary>
        /// Shared by all Study instances, not kept per study. AddExperiment overwrites it with
        /// GetMaxBaselineEnd, the PCR cycle total of the first experiment. Close and
        /// RemoveExperimentFile do not reset it.
        /// </summary>
        public static int MaxBaselineEnd;

        #endregion static fields

        #region methods

        /// <summary>
        /// Starts with an empty experiment list, so IsEmpty is true and StudyType is null until the
        /// first AddExperiment.
        /// </summary>
        public Study()
        {
            AllExperiments = new ObservableCollection<Experiment>();
        }

        public static bool IsMatchingExtension(string filename)
        {
            return FileUtility.IsMatchingExtension(filename, FileExtension);
        }

        public bool IsEmpty
        {
            // Calls Any() on the list, so AllExperiments must not be null; the constructor and
            // Close always assign a collection.
            get { return !AllExperiments.Any(); }
        }

        public bool IsSingleReadGtExperimentStudy
        {
            get
            {
                // An empty study returns false before the type is checked. Otherwise the result is
                // true only for a genotyping study in which at least one experiment is an
                // end-point single-read run.
                if (AllExperiments.Count > 0 && IsGenotyping)
                {
                    return AllExperiments.Any(exp => exp.ExperimentType == enumExperimentType.etEndPointSingleRead);
                }

                return false;
            }
        }

        /// <summary>
        /// Together with IsMultiExperimentStudy and IsEmpty, this sorts the study into zero, one,
        /// or more experiments; exactly one of the three is true.
        /// </summary>
        public bool IsSingleExperimentStudy
        {
            get { return AllExperiments.Count() == 1; }
        }

        public bool IsMultiExperimentStudy
        {
            get { return AllExperiments.Count() > 1; }
        }

        /// <summary>
        /// Cache for the analysis result, typed as object. ClearCache sets it to null so the next
        /// analysis is recomputed. AddExperiment and ClearAssaySampleCache call ClearCache whenever
        /// the experiment set changes.
        /// </summary>
        public object Analysis { get; set; }

        /// <summary>
        /// Is each experiment have plate control
        /// </summary>
        /// <param name="experimentNames">list of the experiment names that doesn't have plate control</param>
        public bool IsEachExperimentHasPlateControlAssigned(out List<string> experimentNames)
        {
            // Names of the experiments that have no plate control, in list order. An empty study
            // gives an empty list and therefore true.
            experimentNames =
                AllExperiments.Where(experiment => !experiment.HasPlateControl)
                    .Select(experiment => experiment.Name)
                    .ToList();

            return experimentNames.Count == 0;
        }

        /// <summary>
        /// A null plate is ignored. Before the given experiment is flagged, the loop clears the
        /// flag on the first other experiment that has it and then stops, so one previous master is
        /// replaced. Passing false still clears that other plate and then unflags the given one.
        /// </summary>
        public void SetMasterPlate(Experiment masterPlate, bool isMasterPlate)
        {
            if (masterPlate == null)
            {
                return;
            }
            foreach (Experiment experiment in
                AllExperiments.Where(exp => exp.PlateLayout.IsMasterPlate).Where(experiment => experiment != masterPlate))
            {
                experiment.PlateLayout.IsMasterPlate = false;
                break;
            }
            masterPlate.PlateLayout.IsMasterPlate = isMasterPlate;
        }

        #region studyfile io load & save

        /// <summary>
        /// Reverses Save. It extracts the archive into the temp folder and reads the study entry
        /// with RdmlReader. It then rebuilds derived state in this order: Initialize merges well
        /// data and row ids, RepairExperimentControlTypeAssociations rebuilds control type lists
        /// from the wells, and CheckDyeConflict refreshes each plate's dye flags. It returns null
        /// when the archive holds no study entry that resolves inside the temp folder.
        /// PerformanceLog times the whole call.
        /// </summary>
        public static Study Open(string studyFilename)
        {
            using (new PerformanceLog(string.Format("Open study file \"{0}\"", studyFilename)))
            {
                string tempExperimentFileName = UnzipStudyFile(studyFilename);
                if (tempExperimentFileName == null)
                {
                    return null;
                }

                var rdmlVocabulary = new RdmlReader();
                Study study = rdmlVocabulary.Open(tempExperimentFileName);

                Initialize(study);

                study.RepairExperimentControlTypeAssociations();
                study.CheckDyeConflict();

                return study;
            }
        }

        /// <summary>
        /// Resolve file merging plateControl association in plateLayouts with control types in studyControlTypes
        /// </summary>
        private void RepairExperimentControlTypeAssociations()
        {
            // Studies other than HRM and genotyping return here, and their plate control lists
            // stay as they were read from the file.
            if (!IsHrm && !IsGenotyping)
            {
                return;
            }

            foreach (Experiment exp in AllExperiments)
            {
                // Each plate's ControlTypes list is rebuilt from the roles its well slots actually
                // use, so the list matches the wells after loading. Distinct collapses repeats by
                // ControlType equality. A plate with no control roles ends up with an empty list.
                exp.PlateLayout.ControlTypes = exp.PlateLayout.Wells
                    .SelectMany(item => item.WellSlots)
                    .Where(item => item.AssayRole is ControlType)
                    .Select(item => item.AssayRole)
                    .Cast<ControlType>()
                    .Distinct()
                    .ToList();
            }
        }

        /// <summary>
        /// Replaces the plain study file that RdmlWriter wrote with an archive. The archive holds
        /// that file plus one file per experiment, named experiment name plus
        /// Experiment.FileExtension and taken from the temp folder. Each experiment file must
        /// therefore exist there under exactly that name, which LoadExperimentFile and
        /// UnzipStudyFile arrange.
        /// </summary>
        private void ZipStudyFile(string studyFilename)
        {
            using (ZipFile zip = new ZipFile())
            {
                // An empty archive directory puts the entry at the archive root, which matches how
                // UnzipStudyFile extracts straight into the temp folder.
                zip.AddFile(studyFilename, "");
                foreach (Experiment exp in AllExperiments)
                {
                    string experimentFilename = exp.Name + Experiment.FileExtension;
                    string filenameWithPath = Path.Combine(Path.GetTempPath(),
                        experimentFilename); // save the file with full path
                    zip.AddFile(filenameWithPath, "");
                }
                // Saves the archive under the study filename, so the final study file is a zip and
                // not the bare RDML.
                zip.Save(studyFilename);
            }
        }

        /// <summary>
        /// Finds the study entry by extension. It then extracts every experiment entry, and after
        /// that the study entry, into the temp folder, overwriting files already there, and returns
        /// the path of the extracted study file. IsInsideFolder filters out entries whose resolved
        /// path leaves the temp folder. When no acceptable study entry exists, nothing is extracted
        /// and null is returned.
        /// </summary>
        private static string UnzipStudyFile(string studyFilename)
        {
            string tempStudyFile;
            using (ZipFile zip = ZipFile.Read(studyFilename))
            {
                // FirstOrDefault means that when several entries carry the study extension, only
                // the first in archive order is used.
                ZipEntry zipEntry = zip.Entries.FirstOrDefault(item => Path.GetExtension(item.FileName) == FileExtension
                                                                       && IsInsideFolder(Path.GetTempPath(), item.FileName));
                if (zipEntry == null)
                {
                    return null;
                }

                // extract experiment files
                foreach (ZipEntry contentZipEntry in
                    zip.Entries.Where(item => Path.GetExtension(item.FileName) == Experiment.FileExtension
                                              && IsInsideFolder(Path.GetTempPath(), item.FileName)))
                {
                    // Experiment files land in the temp folder under their entry names, which is
                    // where ZipStudyFile later collects them on the next save.
                    contentZipEntry.Extract(Path.GetTempPath(),
                        ExtractExistingFileAction.OverwriteSilently); // overwrite existing experiment file silently
                }

                // extract study file
                zipEntry.Extract(Path.GetTempPath(),
                    ExtractExistingFileAction.OverwriteSilently); // overwrite existing tempStudFile silently

                // Built from the entry's file name only, placed directly under the temp folder.
                tempStudyFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(zipEntry.FileName));
            }
            return tempStudyFile;
        }

        /// <summary>
        /// Checks whether an archive entry name, combined with the folder and normalized by
        /// GetFullPath, still lies under that folder. A trailing separator is added first, so a
        /// sibling folder such as Temp2 does not pass as being inside Temp. Example: with folder T,
        /// entry sub/a.x resolves under T and passes, while ../a.x resolves to T's parent and
        /// fails. The prefix test ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            string baseFolder = Path.GetFullPath(folder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(baseFolder, entryName));
            return target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        #endregion studyfile io load & save

        /// <summary>
        /// Runs after RdmlReader has built the study. It rebuilds the merged well data and the
        /// row-id counter, sets the type description, and selects all assays, markers and samples
        /// in each experiment. It does not go through AddExperiment, so the study-wide catalogs and
        /// MaxBaselineEnd are not updated here.
        /// </summary>
        private static void Initialize(Study study)
        {
            study.LoadAndInitializeRowId();
            study.UpdateStudyTypeDescription();

            foreach (Experiment experiment in study.AllExperiments)
            {
                experiment.SelectAllAssaysMarkersSamples();
            }
        }

        private void LoadAndInitializeRowId()
        {
            LoadWellDataFromExperiments();

            if (WellRows != null)
            {
                // The next id is one past the largest WellSlot.Id among the merged rows: ids 0, 3
                // and 7 give 8. With no rows, the seed 0 gives 1. If WellRows were null, the
                // counter would keep its old value.
                _wellRowId = WellRows.Aggregate(0, (current, row) => Math.Max(current, row.WellSlot.Id)) + 1;
            }
        }

        /// <summary>
        /// Disposes every experiment, then resets to an empty study: a new experiment list,
        /// analysis settings removed, type description cleared, an empty well table and rows, reset
        /// catalogs and a zeroed row counter. Finally it broadcasts an UpdateStudy message through
        /// the MVVM Light messenger. RemoveAnalysisSettings is handed the new, empty list.
        /// </summary>
        public void Close()
        {
            foreach (Experiment experiment in AllExperiments)
            {
                experiment.Dispose();
            }

            AllExperiments = new ObservableCollection<Experiment>();
            // also remove the analysis settings
            AnalysisSetting.RemoveAnalysisSettings(AllExperiments);

            // This must follow the list replacement so it sees an empty study and clears
            // StudyType. RaisePropertyChangedEvents then reports the new IsEmpty and IsHrm values.
            UpdateStudyTypeDescription();
            RaisePropertyChangedEvents();
            WellTable = new WellTable();

            if (WellRows != null)
            {
                WellRows.Clear();
            }

            // Because the study is now empty, this replaces every catalog collection as well as
            // dropping the cached analysis.
            ClearAssaySampleCache();
            _wellRowId = 0;

            Messenger.Default.Send(new UpdateStudy());
            _log.Debug("Close study file.");
        }

        /// <summary>
        /// Always drops the cached analysis, but replaces the assay, sample, marker and
        /// control-type collections only once no experiment is left. While experiments remain,
        /// entries contributed by a removed experiment stay in the catalogs.
        /// </summary>
        private void ClearAssaySampleCache()
        {
            ClearCache();
            if (IsEmpty)
            {
                Assays = new ItemSelectCollection<Assay>();
                Samples = new ItemSelectCollection<Sample>();
                Markers = new ItemSelectCollection<Marker>();
                ControlTypes = new ObservableCollection<ControlType>();
                // Set explicitly because the ControlTypes setter leaves ControlTypesPlusClear
                // untouched when it is given an empty collection.
                ControlTypesPlusClear = new ObservableCollection<ControlType>();
            }
        }

        /// <summary>
        /// Two steps in a fixed order. RdmlWriter first writes the study as a plain file at
        /// studyFilename. ZipStudyFile then packs that file with the experiment files and writes
        /// the archive over the same path. PerformanceLog times both steps together.
        /// </summary>
        public void Save(string studyFilename)
        {
            using (new PerformanceLog(string.Format("Save study file \"{0}\"", studyFilename)))
            {
                // write study file
                RdmlWriter rdmlVocabulary = new RdmlWriter();
                rdmlVocabulary.Save(this, studyFilename);

                // zip study file, add experiment files
                ZipStudyFile(studyFilename);
            }
        }

        /// <summary>
        /// load a list of experiment files into study
        /// </summary>
        public IList<Experiment> LoadExperimentFiles(IEnumerable<string> filenames)
        {
            // Loads the files in the given order, each through LoadExperimentFile. It returns the
            // live AllExperiments list, not only the new experiments. An exception from one file
            // stops the loop, and the files loaded before it stay in the study.
            foreach (string filename in filenames)
            {
                LoadExperimentFile(filename);
            }

            return AllExperiments;
        }

        /// <summary>
        /// Load a single experiment file into study
        /// </summary>
        public Experiment LoadExperimentFile(string filename)
        {
            // The study's assay and sample catalogs and its current ROX setting are passed in, so
            // the new experiment is built against them. On an empty study, HasRoxNormalization
            // returns the value held from an earlier assignment.
            Experiment exp = Experiment.Load(filename, Assays, Samples, this, HasRoxNormalization);
            // Copies the source into the temp folder, overwriting any file with the same name,
            // because ZipStudyFile later collects experiment files from there by name.
            File.Copy(filename, Path.Combine(Path.GetTempPath(), Path.GetFileName(filename)), true);
            AddExperiment(exp);
            return exp;
        }

        /// <summary>
        /// Order matters here. Settings load first. Colors are then copied from existing study
        /// assays and samples before the experiment's own entries join the catalogs, so matching
        /// names keep the study's colors. After the add, the cached analysis is dropped, catalogs
        /// merge by name with first-seen entries kept, MaxBaselineEnd is recomputed, a master plate
        /// is auto-picked if needed, and the type description and notifications refresh.
        /// </summary>
        public void AddExperiment(Experiment experiment)
        {
            AnalysisSetting.LoadAnalysisSettings(experiment);

            ResolveMismatchAssaySampleColor(experiment);
            experiment.SelectAllAssaysMarkersSamples();
            AllExperiments.Add(experiment);

            //dye conflict check
            experiment.PlateLayout.CheckDyeConflict();

            ClearCache();
            AddAssays(experiment);
            AddSamples(experiment);
            AddMarkers(experiment);
            AddControlTypes(experiment);
            // Always taken from the first experiment, so adding a later experiment with a
            // different PCR cycle count leaves the value unchanged.
            MaxBaselineEnd = GetMaxBaselineEnd();
            AutoSelectionMasterPlate();
            UpdateStudyTypeDescription();
            RaisePropertyChangedEvents();
        }

        /// <summary>
        /// Only IsEmpty and IsHrm are announced; the other derived flags, such as IsRq or
        /// IsGenotyping, raise no change event here.
        /// </summary>
        public void RaisePropertyChangedEvents()
        {
            RaisePropertyChanged(() => IsEmpty);
            RaisePropertyChanged(() => IsHrm);
        }

        #region Mismatch resolving

        /// <summary>
        /// Copies colors from study catalog entries onto the incoming experiment's entries that
        /// have the exact same name, so one assay or sample name keeps one color across plates.
        /// Names not yet in the study keep their own colors.
        /// </summary>
        public void ResolveMismatchAssaySampleColor(Experiment experiment)
        {
            // assay color
            foreach (Assay seedAssay in experiment.PlateLayout.Assays)
            {
                Assay originalAssay = GetAssayByName(seedAssay.Name);
                if (originalAssay != null)
                {
                    seedAssay.Color = originalAssay.Color;
                }
            }

            // sample color
            foreach (Sample seedSample in experiment.PlateLayout.Samples)
            {
                var sample = seedSample;
                Sample originalSample = Samples.FirstOrDefault(item => item.Name == sample.Name);
                if (originalSample != null)
                {
                    sample.Color = originalSample.Color;
                }
            }
        }

        #endregion Mismatch resolving

        public void AutoSelectionMasterPlate()
        {
            // Does nothing when the setting is off, when there is exactly one experiment, or when
            // a master already exists. Otherwise it flags the first experiment in list order whose
            // CanBeMasterPlate is true. On an empty study the loop finds nothing.
            if (!Settings.Default.AutoSelectMasterPlate || IsSingleExperimentStudy || IsMasterPlateExist())
            {
                return;
            }
            foreach (Experiment experiment in AllExperiments.Where(experiment => experiment.CanBeMasterPlate()))
            {
                SetMasterPlate(experiment, true);
                break;
            }
        }

        /// <summary>
        /// Finds the experiment by the file name without its extension; First throws
        /// InvalidOperationException when no experiment has that name. After disposal and removal,
        /// it clears the caches and removes analysis settings against the remaining list. If the
        /// removed plate was the master, every plate control is unassigned. If one experiment is
        /// left, that plate is reset.
        /// </summary>
        public void RemoveExperimentFile(string filename)
        {
            var experimentName = Experiment.GetFileNameWithoutExtension(filename);
            Experiment experiment = AllExperiments.First(item => item.Name == experimentName);
            experiment.Dispose();
            AllExperiments.Remove(experiment);

            ClearAssaySampleCache();

            AnalysisSetting.RemoveAnalysisSettings(AllExperiments);

            if (experiment.PlateLayout.IsMasterPlate)
            {
                UnassignAllPlateControl();
            }
            SinglePlateReset();
            UpdateStudyTypeDescription();
            RaisePropertyChangedEvents();
            _log.DebugFormat("Removed \"{0}\" file from a study.", filename);
        }

        /// <summary>
        /// to be call after clearing out single experiment.
        /// unassign plate control and reset flag in study object
        /// </summary>
        private void SinglePlateReset()
        {
            // When exactly one experiment remains, its plate control assignments are cleared and
            // its out-of-range and no-plate-control flags are reset. With zero or several
            // experiments, nothing happens.
            if (IsSingleExperimentStudy)
            {
                AllExperiments[0].PlateLayout.UnassignAllPlateControl();
                if (AllExperiments[0].IsCqVariationOutOfRange)
                {
                    AllExperiments[0].FlagOutOfRange(false);
                }
                AllExperiments[0].FlagNoPlateControl(false);
            }
        }

        /// <summary>
        /// Backing field. The setter raises a notification only when the whole collection is
        /// replaced; Add and Remove are reported by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<Experiment> _allExperiments;

        public ObservableCollection<Experiment> AllExperiments
        {
            get { return _allExperiments; }
            set
            {
                _allExperiments = value;
                RaisePropertyChanged(() => AllExperiments);
            }
        }

        /// <summary>
        /// Sums NumberOfCycles over the PCR stages of the first experiment only, ignoring other
        /// stage types. Example: PCR stages of 40 and 5 cycles plus a melt stage give 45. An empty
        /// study gives 0.
        /// </summary>
        public int GetMaxBaselineEnd()
        {
            if (IsEmpty)
            {
                return 0;
            }
            return AllExperiments[0].PlateLayout.ThermalProfileStages
                .Where(stage => stage.StageType == enumStageType.stPCR)
                .Sum(stage => stage.NumberOfCycles);
        }

        private System.Type _studyType;

        /// <summary>
        /// Caches the runtime type of the first experiment on the first read. Later changes to the
        /// list do not refresh it until UpdateStudyTypeDescription sets it to null on an empty
        /// study. The type flags compare against this exact type, so a subclass of an experiment
        /// type matches none of them.
        /// </summary>
        public System.Type StudyType
        {
            get
            {
                if (_studyType == null && !IsEmpty)
                {
                    _studyType = AllExperiments[0].GetType();
                }
                return _studyType;
            }
            set { _studyType = value; }
        }

        [NonSerialized] private string _studyTypeDescription = string.Empty;

        public string StudyTypeDescription
        {
            get { return _studyTypeDescription; }
            set
            {
                _studyTypeDescription = value;
                RaisePropertyChanged(() => StudyTypeDescription);
            }
        }

        /// <summary>
        /// The description comes from the first experiment. Only the empty case resets StudyType,
        /// so the cached type survives removals as long as one experiment remains.
        /// </summary>
        private void UpdateStudyTypeDescription()
        {
            if (IsEmpty)
            {
                StudyType = null;
                StudyTypeDescription = string.Empty;
            }
            else
            {
                StudyTypeDescription = AllExperiments[0].TypeDescription;
            }
        }

        /// <summary>
        /// Merged table of rows and raw data from all experiments. It is rebuilt by
        /// LoadWellDataFromExperiments and replaced by Close.
        /// </summary>
        [NonSerialized] private WellTable _wellTable;

        public WellTable WellTable
        {
            get { return _wellTable; }
            set { _wellTable = value; }
        }

        private AnalysisSetting _analysisSetting;

        public AnalysisSetting AnalysisSetting
        {
            // Created on first read with this study as its owner, so callers never get null.
            // Assigning null makes the next read create a fresh instance.
            get { return _analysisSetting ?? (_analysisSetting = new AnalysisSetting(this)); }
            set { _analysisSetting = value; }
        }

        /// <summary>
        /// Builds both the merged WellTable and the separate WellRows collection from the
        /// experiments' current rows. AddExperiment and RemoveExperimentFile do not call this, so
        /// the merged data reflect the experiments as of the last call.
        /// </summary>
        public void LoadWellDataFromExperiments()
        {
            WellTable = LoadWellTable();
            WellRows = LoadWellRows();
        }

        private ObservableCollection<WellRow> LoadWellRows()
        {
            var wellRows = new ObservableCollection<WellRow>();

            foreach (WellRow row in AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows))
            {
                wellRows.Add(row);
            }

            return wellRows;
        }

        /// <summary>
        /// Concatenates data in experiment order: well rows, then ROX rows when ROX normalization
        /// is on, then raw amplification data, then raw melt data.
        /// </summary>
        private WellTable LoadWellTable()
        {
            var wellTable = new WellTable();

            foreach (WellRow row in AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows))
            {
                wellTable.WellRows.Add(row);
            }

            GetRoxData(wellTable);

            foreach (RawData rawData in AllExperiments.SelectMany(experiment => experiment.WellTable.RawDatas))
            {
                wellTable.RawDatas.Add(rawData);
            }

            foreach (RawData rawMeltData in AllExperiments.SelectMany(experiment => experiment.WellTable.RawMeltDatas))
            {
                wellTable.RawMeltDatas.Add(rawMeltData);
            }

            return wellTable;
        }

        private void GetRoxData(WellTable wellTable)
        {
            // Skipped entirely when the study has no ROX normalization, which leaves RoxWellRows
            // empty in the merged table.
            if (!HasRoxNormalization)
            {
                return;
            }
            foreach (WellRow row in AllExperiments.SelectMany(experiment => experiment.WellTable.RoxWellRows))
            {
                wellTable.RoxWellRows.Add(row);
            }
        }

        [NonSerialized] private int _wellRowId;

        /// <summary>
        /// Each read returns the counter and then increments it, so reading has a side effect.
        /// After LoadAndInitializeRowId sets 8, successive reads give 8, 9, 10. Close resets the
        /// counter to 0.
        /// </summary>
        public int RowId
        {
            get { return _wellRowId++; }
        }

        /// <summary>
        /// Holds the ROX choice while the study is empty; once an experiment exists, the getter
        /// reads the first experiment instead.
        /// </summary>
        [NonSerialized] private bool _hasRoxNormalizationTempHolder;

        public Experiment MasterPlate
        {
            // The first experiment flagged as master plate, or null when none is.
            get { return AllExperiments.FirstOrDefault(experiment => experiment.PlateLayout.IsMasterPlate); }
        }

        public bool IsMasterPlateExist()
        {
            return AllExperiments.Any(experiment => (experiment.PlateLayout.IsMasterPlate));
        }

        /// <summary>
        /// Returns the validator's message unless every condition is met. In that case it runs one
        /// more check for relative-quantity studies, where every WellRow must be an RqWellRow for
        /// the cast to succeed. If no row has an Rq value, including when there are no rows, the
        /// study is marked not analyzable. Otherwise a new, empty message is returned.
        /// </summary>
        public AnalysisValidatorMessage GetWarningMessage()
        {
            var analysisValidator = new AnalysisValidator(this);

            if (analysisValidator.Message.Type != AnalysisValidatorMessage.AnalysisValidationType.MetAllConditions)
            {
                return analysisValidator.Message;
            }

            var message = new AnalysisValidatorMessage();

            if (IsRq &&
                WellRows.Cast<RqWellRow>().All(item => !item.Rq.HasValue))
            {
                message.NotAnalyzable(
                    "Study cannot be analyzed because there is no link between the reference sample " +
                    "and target samples with regard to the reference assay.");
            }

            return message;
        }

        /// <summary>
        /// Rows across all experiments that are not excluded and have at least one fluorescence
        /// value. The queries below apply assay, marker or sample filters on top of this same base.
        /// </summary>
        public IList<WellRow> GetFilteredWellRows()
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(item => !item.Excluded && item.ComponentPcrData.Fluorescences.Any())
                .ToList();
        }

        /// <summary>
        /// The assay name is matched ignoring case, through String.Compare with ignoreCase true,
        /// unlike the exact match in GetWellRowsByExperimentAndAssay.
        /// </summary>
        public IList<WellRow> GetWellRowsByAssay(string assayName)
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(
                    item => !item.Excluded
                            && String.Compare(item.WellSlot.Assay.Name, assayName, true) == 0
                            && item.ComponentPcrData.Fluorescences.Any())
                .ToList();
        }

        /// <summary>
        /// Same as GetWellRowsByAssay, but keeps rows that have no fluorescence data.
        /// </summary>
        public IList<WellRow> GetWellRowsByAssayIgnorePcr(string assayName)
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(
                    item => !item.Excluded
                            && String.Compare(item.WellSlot.Assay.Name, assayName, true) == 0)
                .ToList();
        }

        /// <summary>
        /// Every row's assay must have a Marker, because its Name is read without a null check; the
        /// marker name is matched ignoring case.
        /// </summary>
        public IList<WellRow> GetWellRowsByMarker(string markerName)
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(
                    item => !item.Excluded
                            && String.Compare(item.WellSlot.Assay.Marker.Name, markerName, true) == 0
                            && item.ComponentPcrData.Fluorescences.Any())
                .ToList();
        }

        /// <summary>
        /// The assay name is matched ignoring case; the sample name must match exactly.
        /// </summary>
        public IList<WellRow> GetWellRowsBySampleAndAssay(string sampleName, string assayName)
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(
                    item => !item.Excluded
                            && String.Compare(item.WellSlot.Assay.Name, assayName, true) == 0
                            && item.SampleName == sampleName
                            && item.ComponentPcrData.Fluorescences.Any())
                .ToList();
        }

        /// <summary>
        /// Looks the assay up in the catalog by exact name. Returns true only if it is selected and
        /// at least one included row with fluorescence uses it. The filtered list is rebuilt on
        /// every call.
        /// </summary>
        public bool IsAssaySelectedAndIncluded(string assayName)
        {
            Assay assay = Assays.FirstOrDefault(item => item.Name == assayName);
            return assay != null && assay.IsSelected &&
                   GetFilteredWellRows().Any(item => item.WellSlot.Assay.Name == assayName);
        }

        /// <summary>
        /// Same rule as for assays: the catalog sample must exist, be selected, and appear in at
        /// least one included row with fluorescence.
        /// </summary>
        public bool IsSampleSelectedAndIncluded(string sampleName)
        {
            Sample sample = Samples.FirstOrDefault(item => item.Name == sampleName);
            return sample != null && sample.IsSelected && GetFilteredWellRows().Any(item => item.SampleName == sampleName);
        }

        public AnalysisSetting GetAnalysisSetting()
        {
            return AnalysisSetting;
        }

        [NonSerialized] private ObservableCollection<WellRow> _wellRows;

        public ObservableCollection<WellRow> WellRows
        {
            get { return _wellRows; }
            set
            {
                _wellRows = value;
                RaisePropertyChanged(() => WellRows);
            }
        }

        /// <summary>
        /// Lists assay names used in plate-control wells, each name once. The query is lazy:
        /// AddRange enumerates it while adding names, so the Contains test sees the names already
        /// added and skips repeats. Example: control-well slots with assays A, B, A give A, B.
        /// </summary>
        public IList<string> GetPcAssays(Experiment experiment)
        {
            var assayNames = new List<string>();

            IEnumerable<WellSlot> wellSlots = experiment.PlateLayout.Wells
                .Where(well => well.IsPlateControl)
                .SelectMany(
                    well => well.WellSlots,
                    (well, wellSlot) => new {well, wellSlot})
                .Where(d => !assayNames.Contains(d.wellSlot.Assay.Name))
                .Select(d => d.wellSlot);

            assayNames.AddRange(wellSlots.Select(wellSlot => wellSlot.Assay.Name));

            return assayNames;
        }

        /// <summary>
        /// Covers a single experiment with an exact name match, and keeps excluded rows and rows
        /// without fluorescence.
        /// </summary>
        public IList<WellRow> GetWellRowsByExperimentAndAssay(Experiment experiment, string assayName)
        {
            return
                experiment.WellTable.WellRows
                    .Where(wellRow => wellRow.WellSlot.Assay.Name == assayName)
                    .ToList();
        }

        /// <summary>
        /// The sample is matched by exact name.
        /// </summary>
        public IList<WellRow> GetWellRowsBySample(string sampleName)
        {
            return AllExperiments.SelectMany(experiment => experiment.WellTable.WellRows)
                .Where(
                    item => !item.Excluded
                            && item.SampleName == sampleName
                            && item.ComponentPcrData.Fluorescences.Any())
                .ToList();
        }

        public Experiment GetExperimentByName(string experimentName)
        {
            // Null when no experiment has that exact name.
            return AllExperiments.FirstOrDefault(experiment => experiment.Name == experimentName);
        }

        /// <summary>
        /// Clears plate control assignments and the out-of-range flag on every experiment; the
        /// no-plate-control flag is left as it is.
        /// </summary>
        public void UnassignAllPlateControl()
        {
            foreach (Experiment exp in AllExperiments)
            {
                exp.PlateLayout.UnassignAllPlateControl();
                exp.FlagOutOfRange(false);
            }
        }

        public void UnassignMasterPlateIfSingleExperiment()
        {
            // Acts only on a study with exactly one experiment that is flagged as master: it
            // clears the flag and that plate's plate controls.
            if (IsSingleExperimentStudy && IsMasterPlateExist())
            {
                AllExperiments[0].PlateLayout.IsMasterPlate = false;
                AllExperiments[0].PlateLayout.UnassignAllPlateControl();
            }
        }

        /// <summary>
        /// Clear the analysis cache, so that it will force the system to re-compute the analysis next time when user
        /// want to do the analysis.
        /// </summary>
        public void ClearCache()
        {
            Analysis = null;
        }

        #endregion methods

        #region properties

        public IEnumerable<Assay> HrmAssignedAssays
        {
            // Catalog assays used by at least one non-excluded row in WellRows. The query is
            // re-evaluated on each enumeration and needs WellRows to be loaded.
            get { return Assays.Where(assay => WellRows.Any(item => item.WellSlot.Assay.Name == assay.Name && !item.Excluded)); }
        }

        public ItemSelectCollection<Assay> MarkerAssays
        {
            // Builds a new collection on every read, holding both alleles of every marker in
            // marker order. Entries are not de-duplicated, and a null Markers gives an empty
            // collection.
            get
            {
                var assays = new ItemSelectCollection<Assay>();
                if (Markers != null)
                {
                    foreach (Marker marker in Markers)
                    {
                        assays.Add(marker.Allele1);
                        assays.Add(marker.Allele2);
                    }
                }

                return assays;
            }
        }

        /// <summary>
        /// Study-wide assay catalog merged by name from all experiments. Each entry's Index equals
        /// its position at the time it was added.
        /// </summary>
        [NonSerialized] private ItemSelectCollection<Assay> _assays = new ItemSelectCollection<Assay>();

        public ItemSelectCollection<Assay> Assays
        {
            get { return _assays; }
            set
            {
                _assays = value;
                RaisePropertyChanged(() => Assays);
            }
        }

        /// <summary>
        /// Has no initializer, unlike the other catalogs, so AssayRoles stays null until it is
        /// assigned. RemoveWellSlotsWithOutdatedControlTypes reads it.
        /// </summary>
        [NonSerialized] private ObservableCollection<AssayRole> _assaysRoles;

        public ObservableCollection<AssayRole> AssayRoles
        {
            get { return _assaysRoles; }
            set
            {
                _assaysRoles = value;
                RaisePropertyChanged(() => AssayRoles);
            }
        }

        public Assay GetAssayByName(string assayName)
        {
            return Assays.FirstOrDefault(assay => assay.Name == assayName);
        }

        [NonSerialized] private ItemSelectCollection<Sample> _samples = new ItemSelectCollection<Sample>();

        public ItemSelectCollection<Sample> Samples
        {
            get { return _samples; }
            set
            {
                _samples = value;
                RaisePropertyChanged(() => Samples);
            }
        }

        [NonSerialized] private ItemSelectCollection<Marker> _markers = new ItemSelectCollection<Marker>();

        public ItemSelectCollection<Marker> Markers
        {
            get { return _markers; }
            set
            {
                _markers = value;
                RaisePropertyChanged(() => Markers);
            }
        }

        [NonSerialized] private ObservableCollection<ControlType> _controlTypes = new ObservableCollection<ControlType>();

        public ObservableCollection<ControlType> ControlTypes
        {
            get { return _controlTypes; }
            // Assigning a non-empty list also rebuilds ControlTypesPlusClear as ClearType followed
            // by the new types. Assigning null or an empty list leaves ControlTypesPlusClear
            // unchanged. Add calls on the collection do not reach this setter, which is why
            // AddControlTypes maintains both lists.
            set
            {
                _controlTypes = value;
                RaisePropertyChanged(() => ControlTypes);

                // re-do the merge list of controltypes when controltypes are set
                var tempCollection = new ObservableCollection<ControlType>();
                if (value != null && value.Count > 0)
                {
                    tempCollection.Add(ControlType.ClearType);
                    foreach (ControlType cType in _controlTypes)
                    {
                        tempCollection.Add(cType);
                    }
                    ControlTypesPlusClear = tempCollection;
                }
            }
        }

        [NonSerialized] private ObservableCollection<ControlType> _controlTypesPlusClear = new ObservableCollection<ControlType>();

        public ObservableCollection<ControlType> ControlTypesPlusClear
        {
            get { return _controlTypesPlusClear; }
            // Only subclasses can assign it from outside. Within this class it is rebuilt by the
            // ControlTypes setter and extended by AddControlTypes.
            protected set
            {
                _controlTypesPlusClear = value;
                RaisePropertyChanged(() => ControlTypesPlusClear);
            }
        }

        public ColorBy ColorByDefault
        {
            get
            {
                // Genotyping studies color by control type; all others, including an empty study,
                // color by assay.
                if (!IsGenotyping)
                {
                    return ColorBy.Assay;
                }

                return ColorBy.ControlType;
            }
        }

        public void AddAssays(Experiment experiment)
        {
            // Adds each experiment assay whose exact name is new, setting its Index to the count
            // before the add, so the first gets 0 and the next 1. When a name is already present,
            // the study keeps its existing object and the experiment's duplicate is not added.
            foreach (Assay assay in experiment.PlateLayout.Assays)
            {
                var assay1 = assay;
                if (Assays.All(item => item.Name != assay1.Name))
                {
                    assay.Index = Assays.Count();
                    Assays.Add(assay);
                }
            }
        }

        public void AddSamples(Experiment experiment)
        {
            // Uses the same exact-name rule as AddAssays; samples get no index.
            foreach (Sample sample in experiment.PlateLayout.Samples)
            {
                var sample1 = sample;
                if (_samples.All(item => item.Name != sample1.Name))
                {
                    _samples.Add(sample);
                }
            }
        }

        public void AddMarkers(Experiment experiment)
        {
            // Markers merge by exact name; the first one seen is kept.
            foreach (Marker marker in experiment.PlateLayout.Markers)
            {
                var marker1 = marker;
                if (Markers.All(item => item.Name != marker1.Name))
                {
                    Markers.Add(marker);
                }
            }
        }

        public void AddControlTypes(Experiment experiment)
        {
            // Ensures ClearType is in ControlTypesPlusClear even when the experiment brings no
            // control types. Each type whose name is new is then added to each of the two lists,
            // with each list checked on its own.
            if (!ControlTypesPlusClear.Contains(ControlType.ClearType))
            {
                ControlTypesPlusClear.Add(ControlType.ClearType);
            }

            foreach (ControlType controlType in experiment.PlateLayout.ControlTypes)
            {
                var controlType1 = controlType;
                if (ControlTypes.All(item => item.Name != controlType1.Name))
                {
                    ControlTypes.Add(controlType);
                }
                var controlType2 = controlType;
                if (ControlTypesPlusClear.All(item => item.Name != controlType2.Name))
                {
                    ControlTypesPlusClear.Add(controlType);
                }
            }
        }

        #region static experiment type methods

        public bool IsStdCurve
        {
            // Each flag is an exact type comparison against StudyType, so at most one is true. All
            // are false for an empty study unless StudyType was assigned directly.
            get { return StudyType == typeof (StdCurveExperiment); }
        }

        public bool IsRq
        {
            get { return StudyType == typeof (RqExperiment); }
        }

        public bool IsHrm
        {
            get { return StudyType == typeof (HrmExperiment); }
        }

        public bool IsGenotyping
        {
            get { return StudyType == typeof (GenotypingExperiment); }
        }

        #endregion static experiment type methods

        #region static resolve conflict experiment methods

        /// <summary>
        /// Collects names of incoming assays that share a name with a study assay but differ in
        /// Reporter. An empty study reports no conflicts.
        /// </summary>
        public bool HasConflictingAssayReporter(Experiment experiment, out IList<string> conflictAssays)
        {
            var assays = new List<string>();
            if (!IsEmpty)
            {
                foreach (Assay assay in experiment.PlateLayout.Assays)
                {
                    var assay1 = assay;
                    if (Assays.Any(studyAssay => assay1.Name == studyAssay.Name && assay1.Reporter != studyAssay.Reporter))
                    {
                        assays.Add(assay.Name);
                    }
                }
            }

            conflictAssays = assays;
            return assays.Count > 0;
        }

        /// <summary>
        /// Same test as the reporter check, applied to Quencher.
        /// </summary>
        public bool HasConflictingAssayQuencher(Experiment experiment, out IList<string> conflictAssays)
        {
            var assays = new List<string>();
            if (!IsEmpty)
            {
                foreach (Assay assay in experiment.PlateLayout.Assays)
                {
                    var assay1 = assay;
                    if (Assays.Any(studyAssay => assay1.Name == studyAssay.Name && assay1.Quencher != studyAssay.Quencher))
                    {
                        assays.Add(assay.Name);
                    }
                }
            }

            conflictAssays = assays;
            return assays.Count > 0;
        }

        public bool HasConflictingThermalProfile(Experiment experiment)
        {
            // Compares only against the first experiment; an empty study never conflicts.
            return !IsEmpty && experiment.IsThermalProfileDifferent(AllExperiments[0]);
        }

        public bool HasConflictingQuantityUnit(Experiment experiment)
        {
            // True when any study assay and any incoming assay share a name but differ in
            // QuantityUnit.
            if (!IsEmpty)
            {
                return Assays
                    .Any(assay1 => experiment.PlateLayout.Assays
                        .Any(assay2 => assay1.Name == assay2.Name && assay1.QuantityUnit != assay2.QuantityUnit));
            }
            return false;
        }

        #endregion static resolve conflict experiment methods

        #region roxnormalization

        /// <summary>
        /// Reads from the first experiment once any experiment exists. The setter both remembers
        /// the value for an empty study and pushes it to every loaded experiment.
        /// </summary>
        public bool HasRoxNormalization
        {
            get
            {
                if (!IsEmpty)
                {
                    return AllExperiments[0].HasRoxNormalization;
                }

                return _hasRoxNormalizationTempHolder;
            }
            set
            {
                _hasRoxNormalizationTempHolder = value;
                foreach (Experiment experiment in AllExperiments)
                {
                    experiment.InitRoxNormalization(value);
                }
            }
        }

        public bool CanRoxNormalize
        {
            get
            {
                // True only when every well on every plate has fewer slots than Well.MaxWellSlots;
                // an empty study returns true.
                return AllExperiments.All(experiment => (experiment.PlateLayout.Wells.All(well => well.WellSlots.Count < Well.MaxWellSlots)));
            }
        }

        #endregion roxnormalization

        /// <summary>
        /// Has no target sample assigned
        /// </summary>
        public bool HasNoTargetSampleAssigned
        {
            get
            {
                // True when no well holds a non-reference sample. Wells without a sample are
                // ignored, and an empty study gives true. The next property applies the mirror
                // test.
                return
                    AllExperiments.SelectMany(experiment => experiment.PlateLayout.Wells)
                        .All(well => well.Sample == null || well.Sample.IsReference);
            }
        }

        /// <summary>
        /// Has no reference sample assigned
        /// </summary>
        public bool HasNoReferenceSampleAssigned
        {
            get
            {
                return
                    AllExperiments.SelectMany(experiment => experiment.PlateLayout.Wells)
                        .All(well => well.Sample == null || !well.Sample.IsReference);
            }
        }

        /// <summary>
        /// Has no target assay assigned
        /// </summary>
        public bool HasNoTargetAssayAssigned
        {
            get
            {
                // Flattens every slot of every well. Returns true when all slot assays are
                // reference assays, or when there are no slots at all. Every slot must have a
                // non-null Assay.
                return
                    AllExperiments.SelectMany(
                        experiment => experiment.PlateLayout.Wells,
                        (experiment, well) => new {experiment, well})
                        .SelectMany(
                            d => d.well.WellSlots,
                            (d, slot) => slot)
                        .All(slot => slot.Assay.IsReference);
            }
        }

        /// <summary>
        /// Has no reference assay assigned
        /// </summary>
        public bool HasNoReferenceAssayAssigned
        {
            get
            {
                // Mirror of the previous property: true when no slot uses a reference assay,
                // including when there are no slots.
                return
                    AllExperiments.SelectMany(
                        experiment => experiment.PlateLayout.Wells,
                        (experiment, well) => new {experiment, well})
                        .SelectMany(
                            d => d.well.WellSlots,
                            (d, slot) => slot)
                        .All(slot => !slot.Assay.IsReference);
            }
        }

        public bool HasPcrStage
        {
            get { return AllExperiments.Any(experiment => experiment.HasPcrStage); }
        }

        public bool HasMeltStage
        {
            get { return AllExperiments.Any(experiment => experiment.HasMeltStage); }
        }

        public void FlagOutOfRangeTheseFiles(IEnumerable<string> experimentNames)
        {
            // Clears the out-of-range flag on all experiments first, so only the named ones end up
            // flagged. Names that match no experiment are ignored.
            foreach (Experiment experiment in AllExperiments)
            {
                experiment.FlagOutOfRange(false); // reset the flags
            }
            foreach (string experimentName in experimentNames)
            {
                var experimentName1 = experimentName;
                Experiment experiment = AllExperiments.FirstOrDefault(item => item.Name == experimentName1);
                if (experiment != null && !experiment.IsCqVariationOutOfRange)
                {
                    experiment.FlagOutOfRange(true);
                }
            }
        }

        /// <summary>
        /// Flag any experiment that has no plate control
        /// </summary>
        public void FlagNoPlateControlExperiments()
        {
            // The two passes set each experiment's flag to match its HasPlateControl, overwriting
            // any earlier value.
            foreach (Experiment experiment in AllExperiments.Where(experiment => !experiment.HasPlateControl))
            {
                experiment.FlagNoPlateControl(true);
            }
            foreach (Experiment experiment in AllExperiments.Where(experiment => experiment.HasPlateControl))
            {
                experiment.FlagNoPlateControl(false);
            }
        }

        #region equality

        /// <summary>
        /// Compares study type, description, analysis settings, and the experiments through
        /// ObjectUtility.Compare. It is an overload taking Study, so it is chosen only when the
        /// argument's static type is Study.
        /// </summary>
        public bool Equals(Study obj)
        {
            if (obj == null)
            {
                return false;
            }

            return StudyType == obj.StudyType && StudyTypeDescription == obj.StudyTypeDescription
                   && AnalysisSetting.Equals(obj.AnalysisSetting)
                   && ObjectUtility.Compare<Experiment>(AllExperiments, obj.AllExperiments);
        }

        #endregion equality

        public bool IsAssayInUse(string assayName)
        {
            // Reads the merged WellTable, so it reflects the last LoadWellDataFromExperiments; the
            // name must match exactly.
            return WellTable.WellRows.Any(item => item.WellSlot.Assay.Name == assayName);
        }

        public bool IsAssayMarkerInUse(IList<WellRow> wellRows, Assay assay)
        {
            // A null wellRows means the whole merged table is searched. A row counts when its
            // assay name matches, or when both assays have markers with the same name.
            if (wellRows == null)
            {
                wellRows = WellTable.WellRows;
            }

            return wellRows.Any(wellRow => wellRow.WellSlot.Assay.Name == assay.Name
                                           || (assay.Marker != null && wellRow.WellSlot.Assay.Marker != null
                                               && wellRow.WellSlot.Assay.Marker.Name == assay.Marker.Name));
        }

        /// <summary>
        /// Returns the smallest PCR cycle total among the experiments that contain the assay;
        /// totals of 40 and 35 give 35. If no experiment has the assay, int.MaxValue is returned.
        /// </summary>
        public int GetThermalCycleCountByAssay(string assayName)
        {
            IEnumerable<Experiment> experiments = AllExperiments.Where(
                experiment => experiment.PlateLayout.Assays.Any(assay => assay.Name == assayName));

            int count = int.MaxValue;
            foreach (Experiment experiment in experiments)
            {
                int totalCycleForExperiment =
                    experiment.PlateLayout.ThermalProfileStages
                        .Where(stage => stage.StageType == enumStageType.stPCR)
                        .Sum(stage => stage.NumberOfCycles);
                count = Math.Min(totalCycleForExperiment, count);
            }
            return count;
        }

        public bool IsAssayNameExist(string assayName)
        {
            // Genotyping studies check marker names instead of assay names; both checks ignore
            // case.
            if (!IsGenotyping)
            {
                return Assays.Any(item => item.Name.Equals(assayName, StringComparison.OrdinalIgnoreCase));
            }

            return Markers.Any(item => item.Name.Equals(assayName, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsSampleNameExist(string sampleName)
        {
            return Samples.Any(item => item.Name.Equals(sampleName, StringComparison.OrdinalIgnoreCase));
        }

        public void UpdateAssayName(string oldName, string newName)
        {
            // Identical names return at once. Otherwise, the Assay reached through each row whose
            // assay has the old name is renamed.
            if (oldName == newName)
            {
                return;
            }

            foreach (WellRow row in WellRows.Where(row => row.WellSlot.Assay.Name == oldName))
            {
                row.WellSlot.Assay.Name = newName;
            }
        }

        public void UpdateSampleName(string oldName, string newName)
        {
            // Only WellRows are touched; the catalog Sample objects are not renamed here.
            if (oldName == newName)
            {
                return;
            }

            foreach (WellRow row in WellRows.Where(row => row.SampleName == oldName))
            {
                row.SampleName = newName;
            }
        }

        public void RemoveAssays(int deltaAssayCount)
        {
            // Drops the last deltaAssayCount entries, which are the most recently added. A count
            // larger than the catalog removes nothing, and zero or a negative count also removes
            // nothing.
            if (deltaAssayCount > Assays.Count)
            {
                return;
            }
            for (int i = deltaAssayCount; i > 0; i--)
            {
                Assays.RemoveAt(Assays.Count - 1);
            }
        }

        public void RemoveMarkers(int deltaMarkerCount)
        {
            // Same trimming rule as RemoveAssays, applied to markers.
            if (deltaMarkerCount > Markers.Count)
            {
                return;
            }

            for (int i = deltaMarkerCount; i > 0; i--)
            {
                Markers.RemoveAt(Markers.Count - 1);
            }
        }

        public void RemoveSamples(int deltaSampleCount)
        {
            // Trims from the end like RemoveAssays, then clears wells and rows that still name a
            // removed sample. The cleanup runs even when the count is zero.
            if (deltaSampleCount > Samples.Count)
            {
                return;
            }
            for (int i = deltaSampleCount; i > 0; i--)
            {
                int index = Samples.Count - 1;
                Samples.RemoveAt(index);
            }

            ClearOutdatedSampleNamesFromWells();
            ClearOutdatedSampleNamesFromWellRows();
        }

        public void RemoveWellSlotsWithOutdatedAssays()
        {
            // assayNames is a lazy query, so each Contains call reads the catalog as it is at that
            // moment.
            IEnumerable<string> assayNames = Assays.Select(item => item.Name);

            foreach (Experiment experiment in AllExperiments)
            {
                foreach (Well well in experiment.PlateLayout.Wells)
                {
                    // Walks slots backward so RemoveAt does not shift indexes not yet visited. A
                    // slot whose assay is no longer in the catalog is removed, and its well loses
                    // the plate-control and reference flags. A well left with no slots is also
                    // un-excluded.
                    for (int i = well.WellSlots.Count - 1; i >= 0; i--)
                    {
                        if (!assayNames.Contains(well.WellSlots[i].Assay.Name))
                        {
                            well.WellSlots.RemoveAt(i);
                            if (well.WellSlots.Count == 0)
                            {
                                well.Excluded = false;
                            }
                            well.IsPlateControl = false;
                            well.IsReference = false;
                        }
                    }
                }
            }
        }

        public void RemoveWellSlotsWithOutdatedMarkers()
        {
            // Same pass keyed on marker names; every slot's assay must have a Marker.
            IEnumerable<string> markerNames = Markers.Select(item => item.Name);

            foreach (Experiment experiment in AllExperiments)
            {
                foreach (Well well in experiment.PlateLayout.Wells)
                {
                    for (int i = well.WellSlots.Count - 1; i >= 0; i--)
                    {
                        if (!markerNames.Contains(well.WellSlots[i].Assay.Marker.Name))
                        {
                            well.WellSlots.RemoveAt(i);
                            if (well.WellSlots.Count == 0)
                            {
                                well.Excluded = false;
                            }
                            well.IsPlateControl = false;
                            well.IsReference = false;
                        }
                    }
                }
            }
        }

        public void RemoveWellSlotsWithOutdatedControlTypes()
        {
            // Keyed on AssayRoles names, so AssayRoles must be non-null. Slots with an unknown
            // role are removed, and the well's reference flag is cleared while the plate-control
            // flag is kept. Slots whose CallType is unknown keep their place but lose the
            // CallType.
            IEnumerable<string> controlTypeNames = AssayRoles.Select(item => item.Name);

            foreach (Experiment experiment in AllExperiments)
            {
                foreach (Well well in experiment.PlateLayout.Wells)
                {
                    for (int i = well.WellSlots.Count - 1; i >= 0; i--)
                    {
                        if (!controlTypeNames.Contains(well.WellSlots[i].AssayRole.Name))
                        {
                            well.WellSlots.RemoveAt(i);
                            if (well.WellSlots.Count == 0)
                            {
                                well.Excluded = false;
                            }
                            well.IsReference = false;
                        }
                        else if (well.WellSlots[i].CallType != null && !controlTypeNames.Contains(well.WellSlots[i].CallType.Name))
                        {
                            // if CallType no longer exist in AssayRoles, then set CallType as Null
                            well.WellSlots[i].CallType = null;
                        }
                    }
                }
                // Filters the merged table to the remaining role names. It runs once per
                // experiment inside the loop, and not at all for an empty study.
                WellTable.WellRows = WellTable.FilterByAssayRoleNames(controlTypeNames);
            }
        }

        public void ClearOutdatedSampleNamesFromWells()
        {
            IEnumerable<string> sampleNames = Samples.Select(item => item.Name);

            foreach (Experiment experiment in AllExperiments)
            {
                foreach (Well well in experiment.PlateLayout.Wells)
                {
                    // A well whose sample is no longer in the catalog loses the sample, its
                    // plate-control flag and its exclusion.
                    if (well.Sample != null && !sampleNames.Contains(well.Sample.Name))
                    {
                        well.Sample = null;
                        well.IsPlateControl = false;
                        well.Excluded = false;
                    }
                }
            }
        }

        public void ClearOutdatedSampleNamesFromWellRows()
        {
            // Sets the name to an empty string, not null, for every row whose sample name is not
            // in the catalog.
            foreach (WellRow row in WellRows.Where(row => Samples.All(sample => sample.Name != row.SampleName)))
            {
                row.SampleName = string.Empty;
            }
        }

        public void RemoveQuantityFromWellSlots(double quantityValue)
        {
            foreach (Experiment experiment in AllExperiments)
            {
                foreach (Well well in experiment.PlateLayout.Wells)
                {
                    // Uses exact equality on doubles, so a quantity that differs only by rounding
                    // is not cleared, and a slot with no quantity never matches.
                    foreach (WellSlot wellSlot in well.WellSlots.Where(wellSlot => wellSlot.Quantity == quantityValue))
                    {
                        // reset the quantity to empty
                        wellSlot.Quantity = null;
                    }
                }
            }
        }

        /// <summary>
        /// Flag any experiment that has empty plate
        /// </summary>
        /// <param name="experimentNames">list of the experiment names that are empty</param>
        /// <returns>true if there is an empty plate</returns>
        public bool HasEmptyPlates(out List<string> experimentNames)
        {
            // An empty study gives an empty list and false.
            experimentNames =
                AllExperiments.Where(experiment => experiment.PlateLayout.IsEmpty)
                    .Select(experiment => experiment.Name)
                    .ToList();

            return experimentNames.Count > 0;
        }

        /// <summary>
        /// To be call when WellSlots has being changed
        /// </summary>
        public void CheckDyeConflict()
        {
            // Recomputes each plate's dye-conflict state. HasDyeConflict only reads the stored
            // results, so this must run first after slots change.
            foreach (Experiment experiment in AllExperiments)
            {
                experiment.PlateLayout.CheckDyeConflict();
            }
        }

        /// <summary>
        /// Flag any assay dye conflict of each experiment
        /// </summary>
        /// <param name="experimentNames">list of the experiment names that are having dye conflict</param>
        /// <returns>true if there is dye conflict</returns>
        public bool HasDyeConflict(out List<string> experimentNames)
        {
            // Names of the experiments whose plate currently reports a dye conflict, in list
            // order.
            experimentNames =
                AllExperiments.Where(experiment => experiment.PlateLayout.HasDyeConflict)
                    .Select(experiment => experiment.Name)
                    .ToList();

            return experimentNames.Count > 0;
        }

        /// <summary>
        /// Generate a new name that is not duplicated from any existing assay.
        /// This method will be called when an assay from clipboard has been pasted
        /// </summary>
        public string GenerateUniqueAssayName(Assay assay)
        {
            string assayName = assay.Name;
            // Applies Assay.CopyName repeatedly until no catalog assay has the name, ignoring
            // case. A name with no clash is returned unchanged.
            while (Assays.Any(item => item.Name.Equals(assayName, StringComparison.OrdinalIgnoreCase)))
            {
                assayName = Assay.CopyName(assayName);
            }

            return assayName;
        }

        /// <summary>
        /// Generate a new name that is not duplicated from any existing marker.
        /// This method will be called when a marker from clipboard has been pasted
        /// </summary>
        public string GenerateUniqueMarkerName(Marker marker)
        {
            string markerName = marker.Name;
            // Also uses Assay.CopyName, but checks against marker names, ignoring case.
            while (Markers.Any(item => item.Name.Equals(markerName, StringComparison.OrdinalIgnoreCase)))
            {
                markerName = Assay.CopyName(markerName);
            }

            return markerName;
        }

        public List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes)
        {
            // Delegates to the first experiment; an empty study gets a new, empty list.
            if (!IsEmpty)
            {
                return AllExperiments[0].GetDefaultAssayRoles(controlTypes);
            }

            return new List<AssayRole>();
        }

        #endregion properties
    }
}
