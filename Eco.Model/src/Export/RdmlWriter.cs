/*
 * Writes a study to an indented XML file with no XML declaration: Save records a creation or
 * update time, then builds one root element and writes it. The root's children are added in a
 * fixed order: dates, markers, control types, samples, assays, thermal profiles, and last the
 * study's experiment with one run per experiment. AddThermalProfiles merges experiments that have
 * identical stages into shared numbered profiles and stores each experiment's profile id in
 * _experimentThermalIdTable, which the run elements read later. Each run lists its wells, each
 * well lists its slots, and each slot carries its target, Cq and exclusion, taken from the study's
 * well table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Eco.Model.Export
{
	public class RdmlWriter : RdmlBase
	{
		/// <summary>
		/// The study is kept in _study for every builder below. UpdateTimeStamp runs before
		/// XmlWriter.Create because creating the writer makes the file exist, and every save would
		/// then look like an update.
		/// </summary>
		public void Save(Study study, string filename)
		{
			_study = study;
			UpdateTimeStamp(filename);
			var formate = new XmlWriterSettings {OmitXmlDeclaration = true, Indent = true};
			using (var xmlTextWriter = XmlWriter.Create(filename, formate))
			{
				var document = new XDocument();
				document.Add(CreateRootElement());
				document.Save(xmlTextWriter);
			}
		}

		/// <summary>
		/// The order of the calls matters: AddThermalProfiles must run before AddStudy, because
		/// GetExperimentElement looks up each experiment's profile id with the dictionary indexer,
		/// which throws for a name not yet stored. The list is passed as one content item next to
		/// the two version attributes, and XElement adds each of its elements as a child.
		/// </summary>
		private XElement CreateRootElement()
		{
			var siblings = new List<XElement>();
			AddElement(DATE_MADE, DateMade, siblings);
			AddElement(DATE_UPDATED, DateUpdated, siblings);
			AddMarkers(siblings);
			AddControlTypes(siblings);
			AddSamples(siblings);
			AddAssays(siblings);
			AddThermalProfiles(siblings);
			AddStudy(siblings);
			var attributes = new object[]
				{new XAttribute(VERSION, RDML_VERSION), new XAttribute(RDML_ECO_VERSION, RDML_ECO_VERSION_VALUE), siblings};
			return new XElement(RDML, attributes);
		}

		/// <summary>
		/// Builds the single experiment element. Its id is the study type, and RQ studies get two
		/// extra setting attributes. Its children are the description followed by one run per
		/// experiment, in AllExperiments order.
		/// </summary>
		private void AddStudy(List<XElement> siblings)
		{
			var attributes = new Dictionary<string, object> {{ID, _study.StudyType}};
			AddAnalysisSettingSpecific(attributes);
			var experiments = new List<XElement>();
			experiments.Add(new XElement(DESCRIPTION, _study.StudyTypeDescription));
			experiments.AddRange(_study.AllExperiments.Select(GetExperimentElement));
			siblings.Add(new XElement(EXPERIMENT, experiments.ToArray(), CreateAttributes(attributes)));
		}

		private void AddAnalysisSettingSpecific(Dictionary<string, object> attributes)
		{
			if (_study.IsRq)
			{
				attributes.Add(RQ_SINGLEPLEX_METHOD, _study.AnalysisSetting.RqSetting.IsSingleplexMethod);
				attributes.Add(RQ_ALGORITHM, _study.AnalysisSetting.RqSetting.RqAlgorithm);
			}
		}

		/// <summary>
		/// Builds one run. The attributes describe instrument and timing, and the children are a
		/// reference to the shared thermal profile, the plate format, and one react element per
		/// well of the plate layout.
		/// </summary>
		private XElement GetExperimentElement(Experiment experiment)
		{
			var attributes = new Dictionary<string, object>
				{
					{ID, experiment.Name},
					{START, experiment.StartRun},
					{FINISH, experiment.FinishRun},
					{COMPUTER, experiment.ComputerName},
					{ECO_VERSION, experiment.EcoVersion},
					{INSTRUMENT_ID, experiment.InstrumentId},
					{INSTRUMENT_VERSION, experiment.InstrumentVersion},
					{ROX_NORMALIZATION, experiment.HasRoxNormalization},
					{MOTHER_PLATE, experiment.PlateLayout.IsMasterPlate}
				};

			var siblings = new List<XElement>();
			// The id was assigned by AddThermalProfiles, so two experiments with identical stages
			// reference the same id.
			siblings.Add(new XElement(THERMAL_CYCLING_CONDITIONS,
				new XAttribute(ID, _experimentThermalIdTable[experiment.Name])));
			siblings.Add(GetPcrFormat());
			siblings.AddRange(
				experiment.PlateLayout.Wells.Select(well => GetWell(well, experiment.WellTable.RawDatas)));
			return new XElement(RUN, siblings.ToArray(), CreateAttributes(attributes));
		}

		/// <summary>
		/// A well without a sample is written with an empty sample id, and every slot of the well
		/// follows as a data element.
		/// </summary>
		private XElement GetWell(Well well, IEnumerable<RawData> rawDatas)
		{
			var wellElements = new List<XElement>();
			var sampleName = well.Sample == null ? string.Empty : well.Sample.Name;
			wellElements.Add(new XElement(SAMPLE, new XAttribute(ID, sampleName)));
			GetWellSlots(well, wellElements);

			var wellAttributes = new Dictionary<string, object>
				{
					{ID, well.Name},
					{INDEX, well.Index},
					{REFERENCE, well.IsReference},
					{EXCL, well.Excluded},
					{PLATE_CONTROL, well.IsPlateControl}
				};
			return new XElement(REACT, wellElements.ToArray(), CreateAttributes(wellAttributes));
		}

		private void GetRawData(Well well, IEnumerable<RawData> rawDatas, ICollection<XElement> siblings)
		{
			foreach (var rawData in rawDatas.Where(data => data.Well.Name == well.Name))
			{
				siblings.Add(new XElement(RAW, new XAttribute(CHANNEL, rawData.ChannelId),
					new XAttribute(FLUOR, GetArrayString(rawData.Fluorescences))));
			}
		}

		private void GetWellSlots(Well well, ICollection<XElement> siblings)
		{
			foreach (var wellSlot in well.WellSlots)
			{
				var dataElements = GetWellSlotElements(wellSlot);
				var attributes = new Dictionary<string, object> {{ID, wellSlot.Id}, {INDEX, wellSlot.Index}};
				siblings.Add(new XElement(DATA, dataElements.ToArray(), CreateAttributes(attributes)));
			}
		}

		/// <summary>
		/// Emits the target with quantity 0 when none is set and an empty call type when none is
		/// assigned. It then looks up the result row by experiment, assay and well names, taking
		/// the first match in a linear scan of all rows.
		/// </summary>
		private List<XElement> GetWellSlotElements(WellSlot wellSlot)
		{
			var siblings = new List<XElement>();
			siblings.Add(new XElement(TAR,
				new XAttribute(ID, wellSlot.Assay.Name),
				new XAttribute(QUANTITY, (wellSlot.Quantity ?? 0)),
				new XAttribute(ASSAY_ROLE, wellSlot.AssayRole.Name),
				new XAttribute(CALL_TYPE, wellSlot.CallType == null ? string.Empty : wellSlot.CallType.Name)));
			var wellRow =
				_study.WellTable.WellRows.FirstOrDefault(
					item => item.ExperimentName == wellSlot.Experiment.Name &&
						item.WellSlot.Assay.Name == wellSlot.Assay.Name &&
						item.WellSlot.Well.Name == wellSlot.Well.Name);
			// Without a matching row the Cq element is left empty and exclusion is written as
			// false.
			siblings.Add(new XElement(CQ, wellRow == null ? null : RoundingDigits(wellRow.Cq)));
			siblings.Add(new XElement(EXCL, wellRow == null ? "false" : wellRow.Excluded.ToString()));
			return siblings;
		}

		/// <summary>
		/// Writes one element per fluorescence value with 1-based cycle numbers, each value passed
		/// through RoundingDigits. For example, three values give cycles 1, 2 and 3.
		/// </summary>
		private void AddCycleData(RowData rowData, string token, ICollection<XElement> siblings)
		{
			var count = rowData.Fluorescences.Count();
			for (int j = 0; j < count; ++j)
			{
				var attributes = new Dictionary<string, object>
					{
						{CYC, j + 1},
						{FLUOR, RoundingDigits(rowData.Fluorescences[j])}
					};
				siblings.Add(new XElement(token, CreateElements(attributes)));
			}
		}

		/// <summary>
		/// Pairs each fluorescence value with the Xticks entry at the same position as its
		/// temperature, so Xticks must hold at least as many entries as Fluorescences.
		/// </summary>
		private void AddMeltData(RowData rowData, string token, ICollection<XElement> siblings)
		{
			var count = rowData.Fluorescences.Count();
			for (int j = 0; j < count; ++j)
			{
				var attributes = new Dictionary<string, object>
					{
						{TMP, rowData.Xticks[j]},
						{FLUOR, RoundingDigits(rowData.Fluorescences[j])}
					};
				siblings.Add(new XElement(token, CreateElements(attributes)));
			}
		}

		/// <summary>
		/// Rows and columns come from application settings, not from the experiment, so every run
		/// reports the same plate size.
		/// </summary>
		private XElement GetPcrFormat()
		{
			var attributes = new Dictionary<string, object>()
				{
					{ROWS, Properties.Settings.Default.MaxWellRows},
					{COLUMNS, Properties.Settings.Default.MaxWellColumns}
				};
			return new XElement(PCR_FORMAT, CreateElements(attributes));
		}

		/// <summary>
		/// Control types are written only when IsHrm or IsGenotyping is true; for other studies
		/// this adds nothing.
		/// </summary>
		private void AddControlTypes(ICollection<XElement> elements)
		{
			if (!_study.IsHrm && !_study.IsGenotyping)
			{
				return;
			}
			foreach (var controlType in _study.ControlTypes)
			{
				var attributes = new Dictionary<string, object>
					{
						{ID, controlType.Name},
						{ABBREVIATE, controlType.ShortName},
						{COLOR, controlType.Color.ToString("x")},
					};
				elements.Add(new XElement(CONTROL_TYPE, CreateAttributes(attributes)));
			}
		}

		/// <summary>
		/// Markers are written only when IsGenotyping is true, each with its two allele names.
		/// </summary>
		private void AddMarkers(ICollection<XElement> elements)
		{
			if (!_study.IsGenotyping)
			{
				return;
			}
			foreach (var marker in _study.Markers)
			{
				var attributes = new Dictionary<string, object>
					{
						{ID, marker.Name},
						{COLOR, marker.Color.ToString("x")},
						{ALLELE1, marker.Allele1.Name},
						{ALLELE2, marker.Allele2.Name},
					};
				elements.Add(new XElement(MARKER, CreateAttributes(attributes)));
			}
		}

		/// <summary>
		/// Every sample is written whatever the study type, unlike markers and control types.
		/// </summary>
		private void AddSamples(ICollection<XElement> elements)
		{
			foreach (var sample in _study.Samples)
			{
				var attributes = new Dictionary<string, object>
					{
						{ID, sample.Name},
						{COLOR, sample.Color.ToString("x")},
						{REFERENCE, sample.IsReference}
					};
				elements.Add(new XElement(SAMPLE, CreateAttributes(attributes)));
			}
		}

		/// <summary>
		/// Assigns profile ids by first appearance. Each experiment's stages are compared with
		/// every profile kept so far: a match reuses that profile's id (list position plus one),
		/// and no match appends a new profile. Example: if experiments A and C share stages and B
		/// differs, A gets 1, B gets 2 and C reuses 1, so only two profiles are written.
		/// </summary>
		private void AddThermalProfiles(ICollection<XElement> elements)
		{
			var thermalProfiles = new List<ThermalProfile>();
			foreach (var experiment in _study.AllExperiments)
			{
				var isSame = false;
				for (int i = 0; i < thermalProfiles.Count; i++)
				{
					if (ThermalProfileStage.IsSameThermalProfiles(thermalProfiles[i].Stages,
																	experiment.PlateLayout.ThermalProfileStages))
					{
						_experimentThermalIdTable[experiment.Name] = i + 1;
						isSame = true;
						break;
					}
				}
				if (!isSame)
				{
					thermalProfiles.Add(new ThermalProfile
						{
							Id = thermalProfiles.Count + 1,
							Stages = experiment.PlateLayout.ThermalProfileStages
						});
					// After the add, Count equals the Id just given, so the table and the profile
					// agree.
					_experimentThermalIdTable[experiment.Name] = thermalProfiles.Count;
				}
			}
			AddThermalProfileElements(elements, thermalProfiles);
		}

		private void AddThermalProfileElements(ICollection<XElement> elements,
			IEnumerable<ThermalProfile> thermalProfiles)
		{
			foreach (var thermalProfile in thermalProfiles)
			{
				var attributes = new Dictionary<string, object> {{ID, thermalProfile.Id}};
				elements.Add(new XElement(THERMAL_CYCLING_CONDITIONS, AddThermalSteps(thermalProfile).ToArray(),
					CreateAttributes(attributes)));
			}
		}

		/// <summary>
		/// Numbers steps continuously across stages starting from 1, and numbers stages from 1.
		/// elementCount remembers the number of the stage's first step, so a repeated stage can
		/// jump back to it. Example: stage 1 with one step and one cycle gives step 1; stage 2 with
		/// two steps and 40 cycles gives steps 2 and 3 plus loop step 4, which goes to 2 with
		/// repeat 40; the next stage starts at 5.
		/// </summary>
		private List<XElement> AddThermalSteps(ThermalProfile thermalProfile)
		{
			var siblings = new List<XElement>();
			var stepCount = 1;
			var stageIndex = 1;
			foreach (var stage in thermalProfile.Stages)
			{
				var elementCount = stepCount;
				foreach (var step in stage.ThermalProfileSteps)
				{
					var attributes = new Dictionary<string, object>
						{
							{TEMPERATURE, step.Temperature},
							{DURATION, step.HoldTime}
						};
					var repeatedAttributes = new object[]
						{
							new XElement(NR, stepCount++),
							new XElement(DESCRIPTION, stage.Name),
							new XElement(TEMPERATURE, CreateElements(attributes)),
							new XAttribute(TYPE, stage.StageType),
							new XAttribute(STAGE, stageIndex),
							new XAttribute(RAMP_TYPE, step.RampType),
							new XAttribute(COLLECT_RAMP, step.IsCollectRamp),
							new XAttribute(COLLECT_HOLD, step.IsCollectHold)
						};
					siblings.Add(new XElement(STEP, repeatedAttributes));
				}
				// A single-cycle stage gets no loop step and uses no step number.
				if (stage.NumberOfCycles > 1)
				{
					stepCount = AddRepeatStep(stepCount, siblings, stage, elementCount);
				}
				stageIndex++;
			}
			return siblings;
		}

		/// <summary>
		/// startStage holds the number of the stage's first step, not a stage index. The loop step
		/// takes the current number, and the incremented count is returned so the caller continues
		/// after it.
		/// </summary>
		private int AddRepeatStep(int stepCount, List<XElement> steps, ThermalProfileStage stage, int startStage)
		{
			var attributes = new Dictionary<string, object>
				{
					{GOTO, startStage},
					{REPEAT, stage.NumberOfCycles}
				};
			var repeatedAttributes = new object[]
				{
					new XElement(NR, stepCount++),
					new XElement(LOOP, CreateElements(attributes))
				};
			steps.Add(new XElement(STEP, repeatedAttributes));
			return stepCount;
		}

		/// <summary>
		/// Every assay is written with its analysis settings as attributes. Melt range settings are
		/// added only when IsHrm is true and Base only when IsGenotyping is true. Reporter and
		/// efficiency go into child content.
		/// </summary>
		private void AddAssays(ICollection<XElement> elements)
		{
			foreach (var assay in _study.Assays)
			{
				var experimentAttributes = new Dictionary<string, object>
					{
						{ID, assay.Name},
						{COLOR, assay.Color.ToString("x")},
						{QUENCHER, assay.Quencher.ToString()},
						{REFERENCE, assay.IsReference},
						{QUANTITY_UNIT, assay.QuantityUnit},
						{QUANTITIES, GetStandardQuantityArrayString(assay.Quantities)},
						{AUTO_BASELINE, assay.IsAutoBaseline},
						{AUTO_THRESHOLD, assay.IsAutoThreshold},
						{BASELINE_START, assay.BaselineStart},
						{BASELINE_END, assay.BaselineEnd},
						{THRESHOLD, assay.ManualDeltaRnThreshold},
						{CQ_VARIATION, assay.CqVariationThreshold},
						{EFFICIENCY_ERROR, RoundingDigits(assay.EfficiencyError)}
					};
				if (_study.IsHrm)
				{
					experimentAttributes.Add(PRE_MELT_START, assay.HrmSetting.PreMeltStart);
					experimentAttributes.Add(PRE_MELT_END, assay.HrmSetting.PreMeltEnd);
					experimentAttributes.Add(POST_MELT_START, assay.HrmSetting.PostMeltStart);
					experimentAttributes.Add(POST_MELT_END, assay.HrmSetting.PostMeltEnd);
				}
				if (_study.IsGenotyping)
				{
					experimentAttributes.Add(BASE, assay.Base);
				}
				var pcrAttributes = new Dictionary<string, object>
					{
						{DYEID, assay.Reporter},
						{AMPLIFICATION_EFFICIENCY, RoundingDigits(assay.PcrEfficiency)}
					};

				elements.Add(new XElement(TARGET, CreateElements(pcrAttributes), CreateAttributes(experimentAttributes)));
			}
		}

		/// <summary>
		/// Only one of the two stamps changes per save: an existing file sets DateUpdated, a new
		/// one sets DateMade, and the other keeps its current value. DateTime.Now gives local time.
		/// </summary>
		private void UpdateTimeStamp(string studyFilename)
		{
			if (File.Exists(studyFilename))
			{
				DateUpdated = DateTime.Now;
			}
			else
			{
				DateMade = DateTime.Now;
			}
		}

		/// <summary>
		/// Maps experiment name to thermal profile id; AddThermalProfiles fills it and
		/// GetExperimentElement reads it. Entries are assigned rather than added, so a later save
		/// overwrites an experiment's id instead of throwing.
		/// </summary>
		private readonly Dictionary<string, int> _experimentThermalIdTable = new Dictionary<string, int>();

		/// <summary>
		/// Pairs a 1-based profile id with the stage list shared by every experiment mapped to it.
		/// </summary>
		public class ThermalProfile
		{
			public int Id { get; set; }
			public IList<ThermalProfileStage> Stages { get; set; }
		}
	}
}
