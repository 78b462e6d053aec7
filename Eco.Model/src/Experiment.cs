/*
 * Models one Eco run read from an .ecod data file and acts as the abstract base for experiment
 * kinds, which supply type-specific members such as the well-row and column-descriptor factories.
 * Loading goes through an EcodImporter: OpenFile creates it and opens the file, and its Handle
 * then drives the session query that fills the run metadata, while the static Load helpers hand
 * the whole build to a fresh importer. The plate layout and well table hold the loaded content,
 * and the query, flagging and ROX members read from them. A group of detect and replace methods
 * compares the layout's assays, markers, control types and samples with study collections by
 * case-insensitive name. They report conflicts as text and swap matching items for the study's own
 * instances.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PlateLayoutTemplate;
using Eco.Common;
using Lorroza.Structs;
using Lorroza.Enumerations;

namespace Eco.Model
{
	/// <summary>
	/// Serializable base class. Fields marked NonSerialized are left out of the stored form, so a
	/// deserialized instance has their default values (false, 0) rather than what the constructor
	/// set. Because it implements IRowIdentifier itself, it can hand out row ids when no other
	/// identifier is supplied.
	/// </summary>
	[Serializable]
	public abstract class Experiment : NotificationObject, IRowIdentifier, IEqual<Experiment>, IDisposable
	{
	    /// <summary>
	    /// Extension that IsMatchingExtension compares against and that GetFileNameWithoutExtension
	    /// strips.
	    /// </summary>
	    public static string FileExtension = ".ecod";
        /// <summary>
        /// Standard file-dialog filter format: the display text, a pipe, then the wildcard pattern.
        /// </summary>
        public static string FileFilter = "Eco Data File (.ecod)|*.ecod";
		public const int MaxWells = 48;
	    public const int WellIdx = 0;
        public const int AssayIdx = 1;

	    [NonSerialized]
		private bool _hasEmptyPlate;
		[NonSerialized]
    	private int _wellRowId;
		[NonSerialized]
	    private bool _isCqVariationOutOfRange;
		[NonSerialized]
	    private bool _isSelected;

        #region Abstract members

        public abstract PlateLayoutTemplate.ExperimentType Type { get; }

        public abstract int TmPeakListIdx { get; }

        public abstract bool CanBeMasterPlate();

        public abstract bool IsPlateControlAllow(Well well);

        /// <summary>
        /// Called by GetWellColumnDescriptor with the table's column map and the data loaded for
        /// one slot.
        /// </summary>
        protected abstract WellColumnDescriptor CreateWellColumnDescriptor(Dictionary<string, int> columnDescriptors, object[] data);

        public abstract WellRow CreateWellRow(WellSlot wellSlot, int fileHandle);

        public abstract string TypeDescription { get; }

        public abstract int GetNumberColorByItems();

        public abstract List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes);

        #endregion Abstract members

        #region Properties

        /// <summary>
        /// Set by OpenFile. Handle, the session read, the ROX setting and the push-to-Eco methods
        /// all go through it, and Dispose closes it.
        /// </summary>
        public EcodImporter EcodImporter { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Source of row ids. It is never null, because the constructor falls back to this
        /// instance.
        /// </summary>
        public IRowIdentifier RowIdentifier { get; private set; }

        public enumApplicationOptions ApplicationOption { get; set; }

        public enumDetectionChemistry DetectionChemistry { get; set; }

        public enumExperimentType ExperimentType { get; set; }

        public enumStartingMaterial StartingMaterial { get; set; }

        public string Description { get; set; }

        public DateTime StartRun { get; set; }

        public DateTime FinishRun { get; set; }

        public string InstrumentId { get; set; }

        public string InstrumentVersion { get; set; }

        public string EcoVersion { get; set; }

        public string ComputerName { get; set; }

        public PlateLayout PlateLayout { get; set; }

        public WellTable WellTable { get; set; }

        public WellTableDescriptor WellTableDescriptor { get; set; }

        public bool Modified { get; set; }

        #endregion Properties

	    public static bool IsMatchingExtension(string filename)
	    {
	        return FileUtility.IsMatchingExtension(filename, FileExtension);
	    }

        public static string GetFileNameWithoutExtension(string filename)
	    {
	        return FileUtility.GetFileNameWithoutExtension(filename, FileExtension);
	    }

		/// <summary>
		/// Each of these getters returns one RowData per well row, in WellTable order, and needs
		/// WellTable to be set.
		/// </summary>
		public IList<RowData> GetComponentPcrData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.ComponentPcrData).ToList();
		}

		public IList<RowData> GetAmplificationRnData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.AmplificationRnData).ToList();
		}

		public IList<RowData> GetAmplificationDeltaRnData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.AmplificationDeltaRnData).ToList();
		}

		public IList<RowData> GetMeltCurveData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.MeltCurveData).ToList();
		}

		public IList<RowData> GetResultTableData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.ResultTableData).ToList();
		}

		public IList<RowData> GetComponentPcrMeltData()
		{
		    return WellTable.WellRows.Select(wellRow => wellRow.ComponentPcrMeltData).ToList();
		}

        #region Constructor
	    /// <summary>
	    /// Starts selected. When no row identifier is passed, it uses itself, so row numbering then
	    /// comes from this instance's own counter.
	    /// </summary>
	    protected Experiment(IRowIdentifier rowIdentifier)
        {
            _isSelected = true;
            RowIdentifier = rowIdentifier ?? this;
        }
        #endregion Constructor

        #region Loading

        /// <summary>
        /// Creates a new importer on every call and returns the experiment that its subset loader
        /// builds.
        /// </summary>
        public static Experiment LoadExperimentSubset(string filename)
        {
			EcodImporter ecodImporter = new EcodImporter();
            return ecodImporter.LoadExperimentSubset(filename);
        }

        /// <summary>
        /// Full load. The optional study assays, samples, row identifier and study ROX setting go
        /// straight to the importer, which builds the experiment. The work runs inside a
        /// PerformanceLog using block, so the log is disposed after the importer returns, or when
        /// it throws, and its span covers the whole import.
        /// </summary>
        public static Experiment Load(
            string filename,
            ItemSelectCollection<Assay> studyAssays = null, 
            ItemSelectCollection<Sample> studySamples = null, 
            IRowIdentifier rowIdentifier = null, 
            bool studyHasRoxNormalization = false)
		{
            using (PerformanceLog performanceLog = new PerformanceLog(string.Format("Loaded \"{0}\" file", filename)))
		    {
                EcodImporter ecodImporter = new EcodImporter();
                Experiment experiment = ecodImporter.Load(filename, studyAssays, studySamples, rowIdentifier, studyHasRoxNormalization);
                return experiment;
            }
        }

        /// <summary>
        /// Order matters here. The importer must exist and have the file open before GetSessionData
        /// runs, because Handle reads EcodImporter.Handle.
        /// </summary>
        public void OpenFile(string filename)
		{
		    EcodImporter = new EcodImporter();
		    EcodImporter.OpenFile(filename);
            var sessionData = GetSessionData();
            LoadSessionData(filename, sessionData);
		}

		/// <summary>
		/// Reads session metadata from the native data interface for the current Handle. The struct
		/// is first passed through InitSessionName and reassigned, then filled by reference. A
		/// negative return code throws, with the code in the message; for example, -3 gives
		/// "zd_GetSession returns error code = -3".
		/// </summary>
		public zd_Session GetSessionData()
		{
            var sessionData = new zd_Session();
		    sessionData = EcodImporter.InitSessionName(sessionData);
		    var moreErr = DataInterface.zd_GetSession(Handle, ref sessionData);
		    if (moreErr < 0)
		    {
                throw new Exception("zd_GetSession returns error code = " + moreErr );
		    }
		    return sessionData;
		}

		/// <summary>
		/// Copies session fields onto the experiment. Name comes from the file name with the .ecod
		/// extension removed, not from the session. StartRun, FinishRun, InstrumentVersion and
		/// Description are not set here.
		/// </summary>
		public void LoadSessionData(string filename, zd_Session sessionData)
		{
		    Name = GetFileNameWithoutExtension(filename);
		    ApplicationOption = sessionData.m_appType;
		    DetectionChemistry = sessionData.m_detChem;
		    ExperimentType = sessionData.m_expType;
		    StartingMaterial = sessionData.m_startMat;
		    InstrumentId = sessionData.m_InstrumentId;
		    EcoVersion = sessionData.m_RunClientInfo.m_clientVersionName;
		    ComputerName = sessionData.m_RunClientInfo.m_clientComputerName;
		}

		/// <summary>
		/// Reads the descriptor of the slot's own experiment, which may be a different instance
		/// from this one. Returns null when that experiment has no descriptor or no data loads for
		/// the slot. Otherwise the concrete subclass builds the descriptor from the column map and
		/// the row data.
		/// </summary>
		public WellColumnDescriptor GetWellColumnDescriptor(WellSlot wellSlot)
		{
			var wellTableDescriptor = wellSlot.Experiment.WellTableDescriptor;
			if (wellTableDescriptor == null) return null;

            var data = wellTableDescriptor.LoadData(wellSlot);
            if (data == null) return null;

			var columnDescriptors = wellTableDescriptor.ColumnDescriptors;
			return CreateWellColumnDescriptor(columnDescriptors, data);
		}

        /// <summary>
        /// Removes melt-curve stages from both lists before comparing. Two runs that differ only in
        /// their melt stage therefore count as the same profile, and this returns false.
        /// </summary>
        public bool IsThermalProfileDifferent(Experiment experiment)
        {
            var thermalProfileWithoutMelt = GetThermalProfileStagesWithoutMelt(PlateLayout.ThermalProfileStages);
            var thermalProfile = GetThermalProfileStagesWithoutMelt(experiment.PlateLayout.ThermalProfileStages);
            return !ThermalProfileStage.IsSameThermalProfiles(thermalProfileWithoutMelt, thermalProfile);
        }

        private IList<ThermalProfileStage> GetThermalProfileStagesWithoutMelt(IEnumerable<ThermalProfileStage> thermalWithMelt)
        {
            return thermalWithMelt.Where(stage => stage.StageType != enumStageType.MELT_CURVE).ToList();
        }

        /// <summary>
        /// True when any stage is PCR. InitRoxNormalization depends on it.
        /// </summary>
        public bool HasPcrStage
        {
            get { return PlateLayout.ThermalProfileStages.Any(stage => stage.StageType == enumStageType.PCR); }
        }

        public bool HasMeltStage
        {
            get { return PlateLayout.ThermalProfileStages.Any(stage => stage.StageType == enumStageType.MELT_CURVE); }
        }

        public bool HasPlateControl
        {
            get { return PlateLayout.Wells.Any(well => well.IsPlateControl); }
        }

        #endregion Loading

        #region IEqual<Experiment> Members

        /// <summary>
        /// Identity check by name only. The == string comparison is ordinal and case-sensitive,
        /// unlike the case-insensitive matching the duplicate detectors use.
        /// </summary>
        public bool IsIdMatch(Experiment obj)
        {
            if (obj == null) return false;
            return Name == obj.Name;
        }

        /// <summary>
        /// Full equality also compares the run times, host and version data and the ROX flag, and
        /// defers to PlateLayout and WellTable equality. Description and the four enum settings are
        /// not compared.
        /// </summary>
        public bool Equals(Experiment obj)
        {
            if (obj == null) return false;
			return Name == obj.Name
				&& StartRun == obj.StartRun
				&& FinishRun == obj.FinishRun
				&& ComputerName == obj.ComputerName
				&& EcoVersion == obj.EcoVersion
				&& InstrumentId == obj.InstrumentId
				&& InstrumentVersion == obj.InstrumentVersion
				&& HasRoxNormalization == obj.HasRoxNormalization
				&& PlateLayout.Equals(obj.PlateLayout)
				&& WellTable.Equals(obj.WellTable);
        }

        #endregion

	    /// <summary>
	    /// Diagnostic text made of metadata fields separated by ", ". It ends with the layout's
	    /// master-plate flag, so PlateLayout must be set.
	    /// </summary>
	    public override String ToString()
        {
			StringBuilder str = new StringBuilder();
			str.AppendFormat("ExperimentName={0}, ", Name);
			str.AppendFormat("ApplicationOption={0}, ", ApplicationOption);
			str.AppendFormat("DetectionChemistry={0}, ", DetectionChemistry);
			str.AppendFormat("ExperimentType={0}, ", ExperimentType);
			str.AppendFormat("StartingMaterial={0}, ", StartingMaterial);
			str.AppendFormat("Description={0}, ", Description);
			str.AppendFormat("StartRun={0}, ", StartRun);
			str.AppendFormat("FinishRun={0}, ", FinishRun);
			str.AppendFormat("InstrumentId={0}, ", InstrumentId);
			str.AppendFormat("InstrumentVersion={0}, ", InstrumentVersion);
			str.AppendFormat("EcoVersion={0}, ", EcoVersion);
			str.AppendFormat("ComputerName={0}, ", ComputerName);
            str.AppendFormat("IsMasterPlate={0}", PlateLayout.IsMasterPlate);
            return str.ToString();
        }

        /// <summary>
        /// Closes the importer if one was created by OpenFile or assigned. For an experiment that
        /// never got an importer, this does nothing.
        /// </summary>
        public void Dispose()
        {
            if (EcodImporter != null)
            {
                EcodImporter.Close();
            }
        }

        #region IRowIdentifier implementation

        public int RowId
        {
            // Reading has a side effect. Three reads in a row give 0, 1 and 2.
            get { return _wellRowId++; }
        }

        public bool HasEmptyPlate
        {
            get { return _hasEmptyPlate; }
            set { _hasEmptyPlate = value; }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged, unlike
        /// IsSelected.
        /// </summary>
        public bool IsCqVariationOutOfRange
        {
	        get { return _isCqVariationOutOfRange; }
	        set 
            { 
                _isCqVariationOutOfRange = value;
                RaisePropertyChanged(() => IsCqVariationOutOfRange);
            }
        }

		/// <summary>
		/// Raises a notification only when the value actually changes.
		/// </summary>
		public bool IsSelected 
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

		public bool HasRoxNormalization { get; set; }

        /// <summary>
        /// Returns false only when the study asks for ROX normalization but this run has no PCR
        /// stage. In that case HasRoxNormalization stays forced to false and the importer is not
        /// told. Otherwise the study value is copied and pushed to the importer. Trace: no PCR
        /// stage and study false sets false twice, calls the importer with false, and returns true.
        /// Reaching the importer call requires EcodImporter to be set.
        /// </summary>
        public bool InitRoxNormalization(bool studyHasRoxNormalization)
        {
            if (! HasPcrStage)
            {
                HasRoxNormalization = false;
            }

            if (studyHasRoxNormalization && (!HasPcrStage))
            {
                return false;
            }
            HasRoxNormalization = studyHasRoxNormalization;
            EcodImporter.SetRoxNormalization(studyHasRoxNormalization);
            return true;
        }

        /// <summary>
        /// Sets the experiment flag, then copies it to the rows that carry this experiment's name.
        /// Setting true marks only plate-control rows. Setting false clears every row of the
        /// experiment, so a clear undoes any earlier marking.
        /// </summary>
        public void FlagOutOfRange(bool value)
        {
			IsCqVariationOutOfRange = value;

			foreach (var wrow in (value) ?
				WellTable.WellRows.Where(item => item.WellSlot.IsPlateControl && item.ExperimentName == Name) :
				WellTable.WellRows.Where(item => item.ExperimentName == Name))
			{
				wrow.IsCqVariationOutOfRange = value;
			}
        }

		/// <summary>
		/// Applies to every row in the well table, without the experiment-name filter that
		/// FlagOutOfRange uses.
		/// </summary>
		public void FlagNoPlateControl(bool value)
		{
			foreach (var wrow in WellTable.WellRows)
			{
				wrow.NoPlateControl = value;
			}
		}

		/// <summary>
		/// DateTime.MinValue is the default for an unset DateTime. This stays false until both
		/// start and finish have been given real times.
		/// </summary>
		public bool IsRunLengthAccurate
		{
			get { return (StartRun != DateTime.MinValue) && (FinishRun != DateTime.MinValue); }
		}

	    /// <summary>
	    /// Uses the fluorescence count of the first row's raw melt data as the count for the whole
	    /// table. An empty table gives 0.
	    /// </summary>
	    public int MeltCycleCount
	    {
            get 
            {
                if (WellTable.WellRows.Count > 0)
                {
                    return WellTable.WellRows[0].RawMeltData.Fluorescences.Count();
                }
                else
                {
                    return 0;
                }
            }
	    }

        /// <summary>
        /// Checks if experiment has and standard with no quantity specified.
        /// Standard control defined by a user should not be labeled as errors.
        /// </summary>
	    public bool HasStandardWithNoQuantity 
        {
	        // One standard-role slot with a null Quantity, in any well, is enough to make this
	        // true.
	        get { return PlateLayout.Wells.Any(well => well.WellSlots.Any(slot => slot.AssayRole.IsStandard && !slot.Quantity.HasValue)); }
        }

        /// <summary>
        /// Assays are selected with an explicit true and samples with the no-argument overload,
        /// both through silent selection. Markers go through their IsSelected setter instead.
        /// </summary>
        public void SelectAllAssaysMarkersSamples()
        {
            foreach (Assay assay in PlateLayout.Assays)
            {
                assay.SelectInSilentMode(true);
            }

            foreach (Sample sample in PlateLayout.Samples)
            {
                sample.SelectInSilentMode();
            }

            foreach (Marker marker in PlateLayout.Markers)
            {
                marker.IsSelected = true;
            }
        }

        /// <summary>
        /// A dye conflict on any well wins. Otherwise, with ROX normalization on, any slot whose
        /// assay reporter is ROX counts as a conflict. With normalization off the result is false.
        /// </summary>
        public bool HasDyeConflict
        {
            get
            {
                if (PlateLayout.Wells.Any(well => well.HasDyeConflict))
                {
                    return true;
                }
                else if (HasRoxNormalization)
                {
                    return PlateLayout.Wells.Any(well => well.WellSlots.Any(wellSlot => wellSlot.Assay.Reporter == enumReporter.ROX));
                }
                else
                {
                    return false;
                }
            }
        }

		/// <summary>
		/// UNKNOWN chemistry maps to EvaGreen, and the three listed chemistries map to FAM. Any
		/// other value keeps the FAM initial value. Subclasses may override this.
		/// </summary>
		public virtual enumReporter DefaultReporter
        {
			get 
            {
				enumReporter reporter = enumReporter.FAM; //SybrGreen
				switch (DetectionChemistry)
                {
					case enumDetectionChemistry.UNKNOWN:
						reporter = enumReporter.EvaGreen;
						break;
					case enumDetectionChemistry.SYBR_GREEN:
					case enumDetectionChemistry.TAQ_PROBE:
					case enumDetectionChemistry.PLUS_PROBE:
						reporter = enumReporter.FAM;
						break;
				}
				return reporter;
			}
		}

        /// <summary>
        /// Mirrors DefaultReporter. The three listed chemistries give NFQ, while UNKNOWN and any
        /// unlisted value give UNKNOWN.
        /// </summary>
        public virtual enumQuencher DefaultQuencher
        {
            get
            {
                enumQuencher quencher = enumQuencher.UNKNOWN;
                switch (DetectionChemistry)
                {
                    case enumDetectionChemistry.UNKNOWN:
                        quencher = enumQuencher.UNKNOWN;
                        break;
                    case enumDetectionChemistry.SYBR_GREEN:
                    case enumDetectionChemistry.TAQ_PROBE:
                    case enumDetectionChemistry.PLUS_PROBE:
                        quencher = enumQuencher.NFQ;
                        break;
                }
                return quencher;
            }
        }

        #endregion IRowIdentifier implementation

		/// <summary>
		/// Native file handle of the current importer, so EcodImporter must be set before this is
		/// read.
		/// </summary>
		public int Handle
		{
			get
			{
				return EcodImporter.Handle;
			}
		}

		public List<Assay> EcoAssays { get; set; }

		/// <summary>
		/// Sends the assay info for all new wells once. Then, for each well, it renumbers the
		/// well's slots in assay order before sending that well's info. The assay list is copied
		/// once before the loop, and every well is sent against that same copy.
		/// </summary>
		public void PushingPlateInfoToEco(IList<Well> newWells, IList<Assay> assays)
		{
			EcodImporter.SendAssayInfoToEco(newWells, assays);

			var unRearrangedAssays = assays.ToList();
			foreach (var well in newWells)
			{
				ReorderWellSlotsBaseOnAssay(well);

				EcodImporter.SendWellInfoToEco(unRearrangedAssays, well);
			}
		}

		/// <summary>
		/// Sorts slots by assay index and renumbers them from 0. For example, slots whose assays
		/// have indices 3 and 1 become the index-1 slot at Index 0 and the index-3 slot at Index 1.
		/// OrderBy is stable, so slots with equal assay indices keep their relative order. A new
		/// list replaces WellSlots.
		/// </summary>
		private void ReorderWellSlotsBaseOnAssay(Well well)
		{
			well.WellSlots = well.WellSlots.OrderBy(wellSlot => wellSlot.Assay.Index).ToList();
			int index = 0;
			foreach (var wellSlot in well.WellSlots)
			{
				wellSlot.Index = index++;
			}
		}

		internal bool IsGenoTyping
		{
		    // Covers both GENOTYPING and SNP. The duplicate detectors use it to choose between
		    // checking assays and checking markers.
		    get { return ExperimentType == enumExperimentType.GENOTYPING || ExperimentType == enumExperimentType.SNP; }
		}

		internal bool IsRq
		{
            get { return ExperimentType == enumExperimentType.RELATIVE_QUANTIFICATION; }
		}

        /// <summary>
        /// To be used only for multi-experiment worksheet import.
        /// Detects duplicate assay and set the duplicated one in experiment, to use the orininal from study.
        /// </summary>
        public List<Assay> DetectDuplicateAssayConflicts(ItemSelectCollection<Assay> assays, List<string> conflictDetails)
        {
            List<Assay> duplicateAssayNames = new List<Assay>();

            bool isGenoTyping = IsGenoTyping;
            // Genotyping runs return an empty list at once and add no details.
            if (isGenoTyping) return duplicateAssayNames;

            // Collects layout assays that share a case-insensitive name with some study assay but
            // differ in reporter or quencher. A unit difference counts only when the layout assay
            // has a non-empty unit, so an assay with a blank unit never conflicts on units.
            duplicateAssayNames.AddRange(PlateLayout.Assays
                .Where(experimentAssay => assays
                    .Any(studyAssay => 
                        experimentAssay.Name.Equals(studyAssay.Name, StringComparison.OrdinalIgnoreCase)
                    &&
                        (experimentAssay.Reporter != studyAssay.Reporter ||
                        experimentAssay.Quencher != studyAssay.Quencher ||
                        !String.IsNullOrEmpty(experimentAssay.QuantityUnit) && !experimentAssay.QuantityUnit.Equals(studyAssay.QuantityUnit, StringComparison.OrdinalIgnoreCase))
                    )
                )
            );

            // The loop walks the passed collection and the inner filter walks the layout assays,
            // so the unit check here reads the passed item's unit. One message is added for each
            // conflicting pair. The second placeholder lists the names of the fields that differ;
            // for example, a difference in quencher alone gives "Quencher, ".
            foreach (Assay experimentAssay in assays)
            {
                // get the duplicated ones in analyze test group as certain assay was flaggged as conflicted
                conflictDetails.AddRange(
                        PlateLayout.Assays
                        .Where(
                            studyAssay => 
                                experimentAssay.Name.Equals(studyAssay.Name, StringComparison.OrdinalIgnoreCase)
                            &&
                                (experimentAssay.Reporter != studyAssay.Reporter ||
                                 experimentAssay.Quencher != studyAssay.Quencher ||
                                 !String.IsNullOrEmpty(experimentAssay.QuantityUnit) && !experimentAssay.QuantityUnit.Equals(studyAssay.QuantityUnit, StringComparison.OrdinalIgnoreCase)
                                )
                        )
                        .Select(
                            studyAssay =>
                                string.Format(
                                    "\n• \"{0}\" has the following conflicting values with an existing study assay:\n   {1}.\n\t‧ The assay will be added as \"{2} (Copy n)\".", 
                                    experimentAssay.Name,
                                    ((experimentAssay.Reporter == studyAssay.Reporter ? string.Empty : "Reporter, ") +
                                    (experimentAssay.Quencher == studyAssay.Quencher ? string.Empty : "Quencher, ") +
                                    (String.IsNullOrEmpty(experimentAssay.QuantityUnit) || experimentAssay.QuantityUnit == studyAssay.QuantityUnit? string.Empty : "Quantity Units, ")),
                                    experimentAssay.Name
                                ) 
                        )
                    );
            }
            return duplicateAssayNames;
        }

        /// <summary>
        /// To be used only for multi-experiment worksheet import.
        /// Detects duplicate control type and set the duplicated one in experiment, to use the orininal from study.
        /// </summary>
        public List<ControlType> DetectDuplicateControlTypeConflicts(ObservableCollection<ControlType> controlTypes, List<string> conflictDetails)
        {
            List<ControlType> duplicateControlTypeNames = new List<ControlType>();

            // A conflict is a case-insensitive name match with a short name that differs, also
            // ignoring case. Unlike assays and markers, there is no experiment-type check here.
            duplicateControlTypeNames.AddRange(PlateLayout.ControlTypes
                .Where(experimentControlType => 
                    controlTypes.Any(
                        studyControlType =>
                            experimentControlType.Name.Equals(studyControlType.Name, StringComparison.OrdinalIgnoreCase)
                        &&
                            !studyControlType.ShortName.Equals(experimentControlType.ShortName, StringComparison.OrdinalIgnoreCase) 
                    )
                )
            );

            // The filter already requires the short names to differ, so the field list in each
            // message is always "Abbreviation, ".
            foreach (ControlType studyControlType in controlTypes)
            {
                // get the duplicated ones in analyze test group as certain controltype was flaggged as conflicted
                conflictDetails.AddRange(
                        PlateLayout.ControlTypes
                        .Where(
                            experimentControlType =>
                                experimentControlType.Name.Equals(studyControlType.Name, StringComparison.OrdinalIgnoreCase)
                            &&
                                !studyControlType.ShortName.Equals(experimentControlType.ShortName, StringComparison.OrdinalIgnoreCase) 
                        )
                        .Select(
                            experimentControlType =>
                                string.Format(
                                    "\n• \"{0}\" has the following conflicting values with an existing study control type:\n   {1}.", 
                                    experimentControlType.Name,
                                    (studyControlType.ShortName.Equals(experimentControlType.ShortName, StringComparison.OrdinalIgnoreCase) ? string.Empty : "Abbreviation, ")
                                ) 
                        )
                    );
            }
            return duplicateControlTypeNames;
        }

        /// <summary>
        /// To be used only for multi-experiment worksheet import.
        /// Detects duplicate marker and set the duplicated one in experiment, to use the orininal from study.
        /// </summary>
        public List<Marker> DetectDuplicateMarkerConflicts(ItemSelectCollection<Marker> markers, List<string> conflictDetails)
        {
            List<Marker> duplicateMarkerNames = new List<Marker>();

            bool isGenoTyping = IsGenoTyping;
            // Only genotyping runs check markers. Other runs return an empty list and add no
            // details.
            if (!isGenoTyping) return duplicateMarkerNames;

            // The conflict test is IsMarkerParamsDifferent: same name, with at least one allele
            // base, reporter or quencher differing.
            duplicateMarkerNames.AddRange(PlateLayout.Markers.Where(experimentMarker => markers.Any(studyMarker => IsMarkerParamsDifferent(studyMarker, experimentMarker))));
            // Each message names the study marker and lists the allele fields that differ. For
            // example, a difference in the second allele's base alone gives "Allele2 Base, ".
            foreach (Marker studyMarker in markers)
            {
                // get the duplicated ones in analyze test group as certain marker was flaggged as conflicted
                conflictDetails.AddRange(
                    PlateLayout.Markers
                        .Where(experimentMarker => IsMarkerParamsDifferent(studyMarker, experimentMarker))
                        .Select(
                            experimentMarker =>
                                string.Format(
                                    "\n• \"{0}\" has the following conflicting values with an existing study assay:\n   {1}.\n\t‧ The assay will be added as \"{2} (Copy n)\".", 
                                    studyMarker.Name, 
                                    ((studyMarker.Allele1.Base == experimentMarker.Allele1.Base ? string.Empty : "Allele1 Base, ") +
                                    (studyMarker.Allele2.Base == experimentMarker.Allele2.Base ? string.Empty : "Allele2 Base, ") +
                                    (studyMarker.Allele1.Reporter == experimentMarker.Allele1.Reporter ? string.Empty : "Allele1 Reporter, ") +
                                    (studyMarker.Allele2.Reporter == experimentMarker.Allele2.Reporter ? string.Empty : "Allele2 Reporter, ") +
                                    (studyMarker.Allele1.Quencher == experimentMarker.Allele1.Quencher ? string.Empty : "Allele1 Quencher, ") +
                                    (studyMarker.Allele2.Quencher == experimentMarker.Allele2.Quencher ? string.Empty : "Allele2 Quencher, ")),
                                    studyMarker.Name
                                )
                        )
                    );
            }

            return duplicateMarkerNames;
        }

        private bool IsMarkerParamsDifferent(Marker studyMarker, Marker experimentMarker)
        {
            // True only for a name match (ignoring case) with at least one differing allele field.
            // ReplaceDuplicateMarkers negates it to find exact matches.
            return experimentMarker.Name.Equals(studyMarker.Name, StringComparison.OrdinalIgnoreCase)
                   && (experimentMarker.Allele1.Base != studyMarker.Allele1.Base
                   || experimentMarker.Allele2.Base != studyMarker.Allele2.Base
                   || experimentMarker.Allele1.Reporter != studyMarker.Allele1.Reporter
                   || experimentMarker.Allele2.Reporter != studyMarker.Allele2.Reporter
                   || experimentMarker.Allele1.Quencher != studyMarker.Allele1.Quencher
                   || experimentMarker.Allele2.Quencher != studyMarker.Allele2.Quencher);
        }

        /// <summary>
        /// Detects duplicate assay names regardless of reporter dye or quencher in the given experiment and study.
        /// </summary>
        public List<Assay> DetectDuplicateAssaysByName(ItemSelectCollection<Assay> assays)
        {
            var duplicateAssayNames = new List<Assay>();

            // Matches by name alone, ignoring reporter, quencher and units. Genotyping runs get an
            // empty list.
            if (IsGenoTyping)
            {
                return duplicateAssayNames;
            }

            duplicateAssayNames.AddRange(PlateLayout.Assays.Where(assay => assays.Any(assay2 => assay.Name.Equals(assay2.Name, StringComparison.OrdinalIgnoreCase))));
            return duplicateAssayNames;
        }

        /// <summary>
        /// Detects duplicate marker names regardless of reporter dye or quencher in the given experiment and study.
        /// </summary>
        public List<Marker> DetectDuplicateMarkersByName(ItemSelectCollection<Marker> markers)
        {
            var duplicateMarkerNames = new List<Marker>();

            // Empty unless the run is genotyping.
            if (! IsGenoTyping)
            {
                return duplicateMarkerNames;
            }

            duplicateMarkerNames.AddRange(PlateLayout.Markers.Where(marker => markers.Any(marker2 => marker.Name.Equals(marker2.Name, StringComparison.OrdinalIgnoreCase))));
            return duplicateMarkerNames;
        }

        public List<ControlType> DetectDuplicateControlTypesByName(ObservableCollection<ControlType> controlTypes)
        {
            var duplicateControlTypeNames = new List<ControlType>();

            // Uses the same gate as markers: every non-genotyping run gets an empty list.
            if (! IsGenoTyping)
            {
                return duplicateControlTypeNames;
            }

            duplicateControlTypeNames.AddRange(
                PlateLayout.ControlTypes.Where(
                    controlType => controlTypes.Any(
                        controlType2 => controlType.Name.Equals(controlType2.Name, StringComparison.OrdinalIgnoreCase))));
            return duplicateControlTypeNames;
        }
        
        /// <summary>
        /// Detects duplicate sample names regardless of anything else in the given experiment and study.
        /// </summary>
        public List<Sample> DetectDuplicateSampleNames(ItemSelectCollection<Sample> samples)
        {
            var duplicateSampleNames = new List<Sample>();

            // No experiment-type gate. Every layout sample whose name matches any given sample,
            // ignoring case, is returned.
            duplicateSampleNames.AddRange(PlateLayout.Samples.Where(sample => samples.Any(sample2 => sample.Name.Equals(sample2.Name, StringComparison.OrdinalIgnoreCase))));
            return duplicateSampleNames;
        }

        public void ReplaceDuplicateAssays(ItemSelectCollection<Assay> originalAssays)
        {
            // Swaps a layout assay for a study assay that matches on name (ignoring case),
            // reporter and quencher, provided the experiment's unit is blank or equal ignoring
            // case. The inner loop does not break. Because experimentAssay keeps the pre-swap
            // instance for every comparison, the last qualifying study assay wins when several
            // match.
            for (int i = 0; i < PlateLayout.Assays.Count; i++)
            {
                Assay experimentAssay = PlateLayout.Assays[i];
                foreach (Assay originalAssay in originalAssays)
                {
                    var isExpQuantityUnitEmptyOrMatched = String.IsNullOrEmpty(experimentAssay.QuantityUnit) || experimentAssay.QuantityUnit.Equals(originalAssay.QuantityUnit, StringComparison.OrdinalIgnoreCase);
                    if (experimentAssay.Name.Equals(originalAssay.Name, StringComparison.OrdinalIgnoreCase)
                        && experimentAssay.Reporter == originalAssay.Reporter
                        && experimentAssay.Quencher == originalAssay.Quencher)
                    {
                        if (isExpQuantityUnitEmptyOrMatched)
                        {
                            PlateLayout.Assays[i] = originalAssay;    
                        }
                    }
                }
            }

            // Slots hold their own Assay references, so they are checked separately. After a swap,
            // the later comparisons for the same slot use the study instance.
            foreach (Well well in PlateLayout.Wells)
            {
                foreach (WellSlot wellSlot in well.WellSlots)
                {
                    foreach (Assay originalAssay in originalAssays)
                    {
                        var isExpQuantityUnitEmptyOrMatched = String.IsNullOrEmpty(wellSlot.Assay.QuantityUnit) || wellSlot.Assay.QuantityUnit.Equals(originalAssay.QuantityUnit, StringComparison.OrdinalIgnoreCase);
                        if (wellSlot.Assay.Name.Equals(originalAssay.Name, StringComparison.OrdinalIgnoreCase)
                            && wellSlot.Assay.Reporter == originalAssay.Reporter
                            && wellSlot.Assay.Quencher == originalAssay.Quencher)
                        {
                            if (isExpQuantityUnitEmptyOrMatched)
                            {
                                wellSlot.Assay = originalAssay;
                            }
                        }
                    }    
                }
            }
        }

        public void ReplaceDuplicateMarkers(ItemSelectCollection<Marker> originalMarkers)
        {
            // Replaces a layout marker only on an exact match: same name and no differing allele
            // field. The element is re-read for each comparison, so after a swap the later checks
            // compare against the study marker.
            for (int i = 0; i < PlateLayout.Markers.Count; i++)
            {
                foreach (Marker originalMarker in originalMarkers)
                {
                    if (PlateLayout.Markers[i].Name.Equals(originalMarker.Name, StringComparison.OrdinalIgnoreCase)
                        && !IsMarkerParamsDifferent(originalMarker, PlateLayout.Markers[i]))
                    {
                        PlateLayout.Markers[i] = originalMarker;
                    }
                }
            }
        }

        public List<ControlType> ReplaceDuplicateControlTypes(ObservableCollection<ControlType> originalControlTypes)
        {
            List<ControlType> duplicateControlTypeNames = new List<ControlType>();

            // Matches on name alone, ignoring case, takes the first study match and stops. The
            // returned list holds the layout control types that matched no study name; these stay
            // unchanged in the layout.
            for (int i = 0; i < PlateLayout.ControlTypes.Count; i++)
            {
                bool added = false;
                ControlType experimentControlType = PlateLayout.ControlTypes[i];
                foreach (ControlType originalControlType in originalControlTypes)
                {
                    if (experimentControlType.Name.Equals(originalControlType.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        PlateLayout.ControlTypes[i] = originalControlType;
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    duplicateControlTypeNames.Add(experimentControlType);
                }
            }
            return duplicateControlTypeNames;
        }

        public void ReplaceDuplicateSamples(ItemSelectCollection<Sample> originalSamples)
        {
            // Samples are swapped in the layout list, in wells that have a sample, and in
            // well-table rows.
            for (int i = 0; i < PlateLayout.Samples.Count; i++)
            {
                Sample experimentSample = PlateLayout.Samples[i];
                foreach (Sample originalSample in originalSamples)
                {
                    if (experimentSample.Name.Equals(originalSample.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        PlateLayout.Samples[i] = originalSample;
                    }
                }
            }

            // The null check skips wells that have no sample.
            foreach (Well well in PlateLayout.Wells)
            {
                foreach (Sample originalSample in originalSamples)
                {
                    if (well.Sample != null && well.Sample.Name.Equals(originalSample.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        well.Sample = originalSample;
                    }
                }
            }

            // Rows store only a name, so each row's name is rewritten to the study spelling; for
            // example, "s1" becomes "S1". SampleName must not be null for the Equals call.
            foreach (WellRow wellRow in WellTable.WellRows)
            {
                foreach (Sample originalSample in originalSamples)
                {
                    if (wellRow.SampleName.Equals(originalSample.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        wellRow.SampleName = originalSample.Name;
                    }
                }
            }
        }
    }
}
