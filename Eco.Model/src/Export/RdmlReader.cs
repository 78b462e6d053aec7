/*
 * Reads an RDML study file into a Study. Open loads the XML, indexes thermal profiles by ID, and
 * builds assays, samples, control types and markers from top-level elements, each built on first
 * use and then cached. It then turns each RUN element under EXPERIMENT into an experiment of the
 * study's kind, with a plate layout of wells and well slots that are linked back to their
 * experiment and well, and loads each run's data through a file in the temp folder. The order
 * inside Open matters: thermal profiles and the study type must be set before experiments and
 * assays are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Eco.Model.AnalysisSettings;
using Eco.Model.Analysis;
using Lorroza.Enumerations;
using System.Xml.Linq;

namespace Eco.Model.Export
{
    public class RdmlReader : RdmlBase, IRowIdentifier
    {
        /// <summary>
        /// Next number RowId hands out; Open sets it to one above the largest WellSlot.Id of the
        /// loaded study.
        /// </summary>
        private int _wellRowId;
        private XDocument _document;
        private XContainer _root;
        private Type _studyType;
        /// <summary>
        /// Stage lists keyed by the ID attribute of each top-level THERMAL_CYCLING_CONDITIONS
        /// element; filled once by CollectThermalProfiles and read per run by GetThermalProfile.
        /// </summary>
        private Dictionary<int, IList<ThermalProfileStage>> _thermalProfiles;
        /// <summary>
        /// Lazily built caches; once set, each is returned as is for the rest of the reader's life.
        /// </summary>
        private ObservableCollection<Experiment> _experiments;
        private IList<Assay> _assays;
        private IList<Sample> _samples;
        private IList<ControlType> _controlTypes;
        private IList<Marker> _markers;

        public Study Open(String studyFilename)
        {
            // DTDs are ignored and no resolver is set, so entities or documents referenced from
            // the file are not fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(studyFilename, settings))
            {
                _document = XDocument.Load(reader);
            }
            // A document whose root element is not RDML yields null and no study is built.
            _root = _document.Element(RDML);

            if (_root == null) return null;
            // Must run before GetExperiments, because each run's plate layout looks its profile up
            // in _thermalProfiles by ID.
            CollectThermalProfiles(_root);

            // The study type is read as a type name from the EXPERIMENT element's ID attribute. It
            // must be stored before the initializer below enumerates Assays, because GetHrmSetting
            // and GetAlleleBase branch on _studyType.
            _studyType = Type.GetType(GetAttributeString(_root.Element(EXPERIMENT), ID));
            _study = new Study
            {
                StudyType = _studyType,
                StudyTypeDescription = _root.Element(EXPERIMENT).Element(DESCRIPTION).Value,
                Samples = new ItemSelectCollection<Sample>(Samples),
                Assays = new ItemSelectCollection<Assay>(Assays),
                ControlTypes = new ObservableCollection<ControlType>(ControlTypes),
                Markers = new ItemSelectCollection<Marker>(Markers),
            };
            // Runs after Markers has matched its allele assays by name, so the allele references
            // are already in place.
            PerformMarkerAssayAssociation(_study);
            AssayRole.MergeControlTypes(ControlTypes);
            _study.AllExperiments = GetExperiments();
            _study.LoadWellDataFromExperiments();
            // AnalysisSetting has to exist before GetAnalysisSettingSpecific writes into its
            // RqSetting; LoadAnalysisSettings is called after those writes.
            _study.AnalysisSetting = new AnalysisSetting(_study);

            GetAnalysisSettingSpecific();
            _study.AnalysisSetting.LoadAnalysisSettings(_study.AllExperiments);
            // Seed 0 plus one: slot IDs 3, 17 and 9 give 18, so the first RowId read returns 18; a
            // study with no slots gives 1.
            _wellRowId = _study.WellRows.Aggregate(0, (current, row) => Math.Max(current, row.WellSlot.Id)) + 1;
            // MaxBaselineEnd is static on Study, so it holds the value computed for the most
            // recently opened study.
            Study.MaxBaselineEnd = _study.GetMaxBaselineEnd();
            return _study;
        }

        /// <summary>
        /// Gives each marker's allele assays the fixed Allele1Name and Allele2Name, replacing the
        /// names read from the file, and points each of them back to its marker; an allele left
        /// null because no assay matched is skipped.
        /// </summary>
        private void PerformMarkerAssayAssociation(Study study)
        {
            foreach (var marker in study.Markers)
            {
                if (marker.Allele1 != null)
                {
                    marker.Allele1.Name = Marker.Allele1Name;
                    marker.Allele1.Marker = marker;
                }
                if (marker.Allele2 != null)
                {
                    marker.Allele2.Name = Marker.Allele2Name;
                    marker.Allele2.Marker = marker;
                }
            }
        }

        /// <summary>
        /// Only HRM studies read the four melt-region attributes from the TARGET element; every
        /// other study type gets an HrmSetting with its default values.
        /// </summary>
        private HrmSetting GetHrmSetting(XElement element)
        {
            var hrmSetting = new HrmSetting();
            if (_studyType == typeof(HrmExperiment))
            {
                hrmSetting.PreMeltStart = GetAttributeDouble(element, PRE_MELT_START);
                hrmSetting.PreMeltEnd = GetAttributeDouble(element, PRE_MELT_END);
                hrmSetting.PostMeltStart = GetAttributeDouble(element, POST_MELT_START);
                hrmSetting.PostMeltEnd = GetAttributeDouble(element, POST_MELT_END);
            }
            return hrmSetting;
        }

        /// <summary>
        /// Genotyping studies read the BASE attribute; every other study type gets AlleleBase.A.
        /// </summary>
        private AlleleBase GetAlleleBase(XElement item)
        {
            if (_studyType == typeof (GenotypingExperiment))
            {
                return GetAttributeEnum<AlleleBase>(item, BASE);
            }
            return AlleleBase.A;
        }

        /// <summary>
        /// Only for Rq studies, copies the singleplex flag and the algorithm from EXPERIMENT
        /// attributes into the study's RqSetting.
        /// </summary>
        private void GetAnalysisSettingSpecific()
        {
            if (_study.IsRq)
            {
                _study.AnalysisSetting.RqSetting.IsSingleplexMethod = GetAttributeBoolean(_root.Element(EXPERIMENT), RQ_SINGLEPLEX_METHOD);
                _study.AnalysisSetting.RqSetting.RqAlgorithm = GetAttributeEnum<RqAlgorithm>(_root.Element(EXPERIMENT), RQ_ALGORITHM);
            }
        }

        /// <summary>
        /// Builds one experiment per RUN element, choosing the subclass from the study's kind and
        /// passing this reader to it; a kind matching none of the four throws. The collection is
        /// cached, so later calls return the first result.
        /// </summary>
        private ObservableCollection<Experiment> GetExperiments()
        {
            if (_experiments != null) return _experiments;

            _experiments = new ObservableCollection<Experiment>();

            foreach (var experiment in _root.Element(EXPERIMENT).Elements(RUN))
            {
                Experiment file;
                if (_study.IsStdCurve)
                {
                    file = new StdCurveExperiment(this);
                }
                else if (_study.IsRq)
                {
                    file = new RqExperiment(this);
                }
                else if (_study.IsHrm)
                {
                    file = new HrmExperiment(this);
                }
                else if (_study.IsGenotyping)
                {
                    file = new GenotypingExperiment(this);
                }
                else
                {
                    throw new Exception("Cannot handle study of this type: " + _study.StudyType);
                }
                PopulateExperimentProperties(experiment, file);

                _experiments.Add(file);
            }
            return _experiments;
        }

        /// <summary>
        /// Order matters: the plate layout must be assigned before wells and slots are linked back
        /// to the experiment, and GetWellTable runs last because it uses the run name, the wells,
        /// the assays and the ROX flag set above.
        /// </summary>
        private void PopulateExperimentProperties(XElement experimentNode, Experiment experiment)
        {
            experiment.Name = GetAttributeString(experimentNode, ID);
            experiment.StartRun = GetAttributeDateTime(experimentNode, START);
            experiment.FinishRun = GetAttributeDateTime(experimentNode, FINISH);
            experiment.ComputerName = GetAttributeString(experimentNode, COMPUTER);
            experiment.EcoVersion = GetAttributeString(experimentNode, ECO_VERSION);
            experiment.InstrumentId = GetAttributeString(experimentNode, INSTRUMENT_ID);
            experiment.InstrumentVersion = GetAttributeString(experimentNode, INSTRUMENT_VERSION);
            experiment.HasRoxNormalization = GetAttributeBoolean(experimentNode, ROX_NORMALIZATION);

            experiment.PlateLayout = GetPlateLayout(experimentNode);
            AssociateExperimentToWells(experiment);
            AssociateExperimentToWellSlots(experiment);

            experiment.WellTable = GetWellTable(experiment, experimentNode);
        }

        private void AssociateExperimentToWellSlots(Experiment experiment)
        {
            foreach (var wellSlot in experiment.PlateLayout.Wells.SelectMany(well => well.WellSlots))
            {
                wellSlot.Experiment = experiment;
            }
        }

        private void AssociateExperimentToWells(Experiment experiment)
        {
            foreach (var well in experiment.PlateLayout.Wells)
            {
                well.Experiment = experiment;
            }
        }

        /// <summary>
        /// Opens the run's data at a temp-folder path built from the run name plus
        /// Experiment.FileExtension, pushes the plate's wells and assays into it, applies the ROX
        /// setting, and then loads the table through the experiment's Handle.
        /// </summary>
        private WellTable GetWellTable(Experiment experiment, XElement experimentElement)
        {
            experiment.OpenFile(GetTempFilePath(experiment.Name + Experiment.FileExtension));
            experiment.PushingPlateInfoToEco(experiment.PlateLayout.Wells, experiment.PlateLayout.Assays);
            experiment.InitRoxNormalization(experiment.HasRoxNormalization);
            return WellTable.LoadData(experiment, experiment.Handle);
        }

        /// <summary>
        /// Resolves fileName inside the temp folder and throws InvalidDataException when the result
        /// lands outside it, for example when a run name that begins with two dots and a separator
        /// resolves to the temp folder's parent. The separator is appended first so that a sibling
        /// folder whose name merely starts with the temp folder's name fails the prefix test.
        /// </summary>
        private static string GetTempFilePath(string fileName)
        {
            var tempFolder = Path.GetFullPath(Path.GetTempPath());
            if (!tempFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                tempFolder += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(Path.Combine(tempFolder, fileName));
            if (!fullPath.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Run name is not a valid file name: " + fileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Each run gets its own new lists of the study-wide assays, samples, markers and control
        /// types, filled with the same item objects, plus the stage list of the profile it
        /// references.
        /// </summary>
        private PlateLayout GetPlateLayout(XElement experiment)
        {
            IList<Well> wells = GetWells(experiment);

            return new PlateLayout
                    {
                        Wells = wells,
                        Assays = Assays.ToList(),
                        Samples = Samples.ToList(),
                        Markers = Markers.ToList(),
                        ControlTypes = ControlTypes.ToList(),
                        IsMasterPlate = GetAttributeBoolean(experiment, MOTHER_PLATE),
                        ThermalProfileStages = GetThermalProfile(experiment)
                    };
        }

        /// <summary>
        /// Profiles are keyed by ID, so a later profile with a repeated ID replaces the earlier
        /// one.
        /// </summary>
        private void CollectThermalProfiles(XContainer root)
        {
            _thermalProfiles = new Dictionary<int, IList<ThermalProfileStage>>();
            foreach (var thermalProfile in root.Elements(THERMAL_CYCLING_CONDITIONS))
            {
                var thermalProfileId = GetAttributeInt(thermalProfile, ID);
                var thermalProfileStages = GetThermalStages(thermalProfile);
                _thermalProfiles[thermalProfileId] = thermalProfileStages;
            }
        }

        /// <summary>
        /// Splits a profile's STEP elements into stages. A step that contains LOOP closes the
        /// current stage, sets its cycle count to the REPEAT value and opens a new stage. Any other
        /// step first closes the current stage when its STAGE attribute exceeds the running
        /// counter, then sets the stage's name, type and a cycle count of 1 and appends itself.
        /// Example: two stage-1 steps, a loop repeating 40, then one stage-2 step give stage 1 with
        /// two steps and 40 cycles, followed by stage 2 with one step.
        /// </summary>
        private IList<ThermalProfileStage> GetThermalStages(XElement thermalProfile)
        {
            var thermalProfileStages = new List<ThermalProfileStage>();
            var thermalProfileStage = new ThermalProfileStage();
            // The counter starts at 1 to match the first stage number, and it advances by one for
            // each loop and for each step whose STAGE is higher.
            int currentProfileStage = 1;

            foreach (var steps in thermalProfile.Elements(STEP))
            {
                if (steps.Elements(LOOP).Any())
                {
                    thermalProfileStage.NumberOfCycles = GetElementInt(steps.Element(LOOP), REPEAT);
                    currentProfileStage++;
                    thermalProfileStages.Add(thermalProfileStage);
                    thermalProfileStage = new ThermalProfileStage();
                    continue;
                }

                var thermalProfileStep = new ThermalProfileStep
                                         {
                                             Temperature = GetElementDouble(steps.Element(TEMPERATURE), TEMPERATURE),
                                             HoldTime = GetElementDouble(steps.Element(TEMPERATURE), DURATION),
                                             RampType = GetAttributeEnum<enumRampType>(steps, RAMP_TYPE),
                                             IsCollectRamp = GetAttributeBoolean(steps, COLLECT_RAMP),
                                             IsCollectHold = GetAttributeBoolean(steps, COLLECT_HOLD)
                                         };
                int thermalStage = GetAttributeInt(steps, STAGE);
                if (thermalStage > currentProfileStage)
                {
                    currentProfileStage++;
                    thermalProfileStages.Add(thermalProfileStage);
                    thermalProfileStage = new ThermalProfileStage();
                }
                thermalProfileStage.Name = GetElementString(steps, DESCRIPTION);
                thermalProfileStage.StageType = GetAttributeEnum<enumStageType>(steps, TYPE);
                thermalProfileStage.NumberOfCycles = 1;
                thermalProfileStage.ThermalProfileSteps.Add(thermalProfileStep);

            }
            // The open stage is kept only if some step gave it a name, so a stage opened by a
            // final loop and left empty is dropped.
            if (!string.IsNullOrEmpty(thermalProfileStage.Name))
            {
                thermalProfileStages.Add(thermalProfileStage);
            }
            return thermalProfileStages;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when a run references a profile ID
        /// that was not collected from the root.
        /// </summary>
        private IList<ThermalProfileStage> GetThermalProfile(XElement experiment)
        {
            var thermalProfileId = GetAttributeInt(experiment.Element(THERMAL_CYCLING_CONDITIONS), ID);
            return _thermalProfiles[thermalProfileId];
        }

        /// <summary>
        /// Each REACT element becomes a well with its sample and slots. The slots are then linked
        /// back to their well, which the initializer cannot do because the well does not yet exist
        /// while its slots are built.
        /// </summary>
        private IList<Well> GetWells(XElement experiment)
        {
            var wells = (from item in experiment.Elements(REACT)
                         select new Well
                         {
                             Name = GetAttributeString(item, ID),
                             Index = GetAttributeInt(item, INDEX),
                             IsReference = GetAttributeBoolean(item, REFERENCE),
                             Excluded = GetAttributeBoolean(item, EXCL),
                             IsPlateControl = GetAttributeBoolean(item, PLATE_CONTROL),
                             Sample = GetSample(item),
                             WellSlots = GetWellSlots(item)
                         }).ToList();
            AssociateWellToWellSlots(wells);
            return wells;
        }

        private static void AssociateWellToWellSlots(IEnumerable<Well> wells)
        {
            foreach (var well in wells)
            {
                foreach (var slot in well.WellSlots)
                {
                    slot.Well = well;
                }
            }
        }

        /// <summary>
        /// Each DATA element becomes a slot; its TAR child supplies the assay by name, an optional
        /// quantity, and the assay role and call type, both looked up by name.
        /// </summary>
        private IList<WellSlot> GetWellSlots(XElement well)
        {
            return (from item in well.Elements(DATA)
                    select new WellSlot
                           {
                               Id = GetAttributeInt(item, ID),
                               Index = GetAttributeInt(item, INDEX),
                               Assay = GetAssay(item),
                               Quantity = GetAttributeNullableDouble(item.Element(TAR), QUANTITY),
                               AssayRole = AssayRole.GetAssayRoleByNameDefault(GetAttributeString(item.Element(TAR), ASSAY_ROLE)),
                               CallType = AssayRole.GetAssayRoleByName(GetAttributeString(item.Element(TAR), CALL_TYPE))
                           }).ToList();
        }

        /// <summary>
        /// Built on first read and cached. Index is the TARGET element's position in the document,
        /// and a missing amplification efficiency becomes 0.
        /// </summary>
        private IEnumerable<Assay> Assays
        {

            get
            {
                return _assays ?? (_assays = _root.Elements(TARGET)
                                              .Select((item, index) => new Assay
                                              {
                                                  Name = GetAttributeString(item, ID),
                                                  Color = GetAttributeHex(item, COLOR),
                                                  Quencher = GetAttributeEnum<enumQuencher>(item, QUENCHER),
                                                  IsReference = GetAttributeBoolean(item, REFERENCE),
                                                  QuantityUnit = GetAttributeString(item, QUANTITY_UNIT),
                                                  Quantities = GetAttributeObservableDoubles(item, QUANTITIES),
                                                  IsAutoBaseline = GetAttributeBoolean(item, AUTO_BASELINE),
                                                  IsAutoThreshold = GetAttributeBoolean(item, AUTO_THRESHOLD),
                                                  BaselineStart = GetAttributeInt(item, BASELINE_START),
                                                  BaselineEnd = GetAttributeInt(item, BASELINE_END),
                                                  ManualDeltaRnThreshold = GetAttributeDouble(item, THRESHOLD),
                                                  CqVariationThreshold = GetAttributeDouble(item, CQ_VARIATION),
                                                  EfficiencyError = GetAttributeNullableDouble(item, EFFICIENCY_ERROR),
                                                  Reporter = GetElementEnum<enumReporter>(item, DYEID),
                                                  PcrEfficiency = GetElementNullableDouble(item, AMPLIFICATION_EFFICIENCY) ?? 0,
                                                  HrmSetting = GetHrmSetting(item),
                                                  Base = GetAlleleBase(item),
                                                  Index = index
                                              }).ToList());
            }

        }

        /// <summary>
        /// Built on first read and cached, one sample per top-level SAMPLE element.
        /// </summary>
        private IEnumerable<Sample> Samples
        {
            get
            {
                return _samples ?? (_samples = (from item in _root.Elements(SAMPLE)
                                                select new Sample
                                                {
                                                    Name = GetAttributeString(item, ID),
                                                    Color = GetAttributeHex(item, COLOR),
                                                    IsReference = GetAttributeBoolean(item, REFERENCE),
                                                }).ToList());
            }
        }
        private IEnumerable<ControlType> ControlTypes
        {
            get
            {
                return _controlTypes ?? (_controlTypes = (from item in _root.Elements(CONTROL_TYPE)
                                                          select new ControlType
                                                          {
                                                              Name = GetAttributeString(item, ID),
                                                              ShortName = GetAttributeString(item, ABBREVIATE),
                                                              Color = GetAttributeHex(item, COLOR),
                                                          }).ToList());
            }
        }

        /// <summary>
        /// Alleles are matched to assays by name, and an unmatched name leaves that allele null.
        /// Reading Markers also builds Assays if they are not cached yet.
        /// </summary>
        private IEnumerable<Marker> Markers
        {
            get
            {
                return _markers ?? (_markers = (from item in _root.Elements(MARKER)
                                                select new Marker
                                                {
                                                    Name = GetAttributeString(item, ID),
                                                    Allele1 = Assays.FirstOrDefault(assay => assay.Name == GetAttributeString(item, ALLELE1)),
                                                    Allele2 = Assays.FirstOrDefault(assay => assay.Name == GetAttributeString(item, ALLELE2)),
                                                    Color = GetAttributeHex(item, COLOR)
                                                }).ToList());
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no assay has the slot's target name, whereas
        /// GetSample returns null for an unknown sample name.
        /// </summary>
        private Assay GetAssay(XElement xElement)
        {
            var assayName = xElement.Element(TAR).Attribute(ID).Value;
            return Assays.First(item => item.Name == assayName);
        }

        private Sample GetSample(XElement xElement)
        {
            var sampleName = xElement.Element(SAMPLE).Attribute(ID).Value;
            return Samples.FirstOrDefault(item => item.Name == sampleName);
        }

        /// <summary>
        /// Collects the assays used by the wells' slots, keeping the first assay seen for each name
        /// and the order in which they first appear.
        /// </summary>
        private IList<Assay> GetAssays(IEnumerable<Well> wells)
        {
            var result = new List<Assay>();
            foreach (var well in wells)
            {
                foreach (var wellSlot in well.WellSlots)
                {
                    if (!result.Any(item => item.Name == wellSlot.Assay.Name))
                    {
                        result.Add(wellSlot.Assay);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Wells without a sample are skipped, and samples are kept once per name in first-seen
        /// order.
        /// </summary>
        private IList<Sample> GetSamples(IEnumerable<Well> wells)
        {
            var result = new List<Sample>();
            foreach (var well in wells)
            {
                if (well.Sample == null) continue;
                if (!result.Any(item => item.Name == well.Sample.Name))
                {
                    result.Add(well.Sample);
                }
            }
            return result;
        }

        /// <summary>
        /// Non-genotyping studies get an empty list; otherwise the markers of the wells' assays are
        /// passed through Distinct.
        /// </summary>
        private IList<Marker> GetMarker(IEnumerable<Well> wells)
        {
            if (!_study.IsGenotyping)
                return new List<Marker>();
            var assays = GetAssays(wells);
            return assays.Select(assay => assay.Marker).Distinct().ToList();
        }

        /// <summary>
        /// Each read returns the current value and then increments it, so successive reads give
        /// consecutive numbers starting one above the highest slot ID found by Open.
        /// </summary>
        public int RowId
        {
            get
            {
                return _wellRowId++;
            }
        }
    }
}
