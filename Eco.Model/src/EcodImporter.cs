/*
 * Reads a run file through the DataInterface native calls into an Experiment model, and writes
 * plate edits back through the same calls. OpenFile, LoadExperimentSubset or Load opens the file
 * and stores the handle in _fileHandle, which every other instance method passes on, so those
 * methods only work after an open. Load builds the experiment subclass from the session, then
 * reads the run times, description, plate layout (thermal profile, assays, markers, samples,
 * control types, wells) and finally the well table. The Send and Set methods read a native struct,
 * change it and write it back, while HasData opens its own handle and leaves _fileHandle alone.
 */
namespace Eco.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Eco.Model.Analysis;
    using Ionic.Zip;
    using log4net;
    using Lorroza;
    using Enums = Lorroza.Enumerations;

    public class EcodImporter
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EcodImporter));

        /// <summary>
        /// Handle returned by zd_OpenFile. Each open overwrites it, so every native call in the
        /// instance acts on whichever file was opened last. A negative value is an error code,
        /// which is stored before the open methods throw.
        /// </summary>
        private int _fileHandle;

        /// <summary>
        /// Filled by CreateExperimentSpecific through GetSessionData. Load and GetDescription read
        /// it afterwards, so it is only meaningful once an experiment has been created.
        /// </summary>
        private Lorroza.Structs.zd_Session _sessionData;
        /// <summary>
        /// Set only by LoadRunInfo during Load; LoadExperimentSubset leaves it at its default.
        /// </summary>
        private Lorroza.SessionInformation.Structs.zd_RunInfo _runInfo;

        /// <summary>
        /// Opens the file without reading anything from it, so later instance calls such as the
        /// Send and Set methods act on this file.
        /// </summary>
        public void OpenFile(string filename)
        {
            _fileHandle = DataInterface.zd_OpenFile(filename);

            if (_fileHandle < 0)
            {
                throw new Exception("zd_OpenFile returns error code = " + _fileHandle);
            }
        }

        /// <summary>
        /// Lighter than Load: it builds only the experiment subclass and its plate layout, with a
        /// null row identifier and no session copy, run info, description, version or well table.
        /// </summary>
        public Experiment LoadExperimentSubset(string filename)
        {
            _fileHandle = DataInterface.zd_OpenFile(filename);

            if (_fileHandle < 0)
            {
                throw new Exception("zd_OpenFile returns error code = " + _fileHandle);
            }

            GetThermalProfileStages();
            var experiment = CreateExperimentSpecific(null, filename);
            LoadPlateLayout(experiment);

            //DefinedWellCount is 0 - plate is empty - created by one of the ECO and we save it with images only
            experiment.HasEmptyPlate = (DataInterface.zd_GetDefinedWellCount(_fileHandle) == 0);
            return experiment;
        }

        public int Handle
        {
            get { return _fileHandle; }
        }

        /// <summary>
        /// Temporary unlock the omitted wells (setting bOmitWell to false) in Eco.
        /// Load the well table and lock the omitted wells.
        /// </summary>
        /// <remarks>US3571 - Sybr Method</remarks>
        public void AdjustForExcludedWells(Experiment experiment)
        {
            // We need the FitStatus for SYBR experiments, however, the Eco will not provide this information
            // if the excluded wells are not lifted. So we temporary unlock the excluded wells in the Eco
            IList<int> excludedWells = new List<int>();
            // The first pass records each well whose omit flag is set and clears that flag in the
            // file. excludedWells keeps their indexes so that only those wells get the flag back
            // afterwards.
            for (var wellIndex = 0; wellIndex < Experiment.MaxWells; wellIndex++)
            {
                var zdWell = new Lorroza.Structs.zd_Well();
                int res = DataInterface.zd_GetWell(_fileHandle, wellIndex, ref zdWell);
                if (res < 0)
                {
                    throw new Exception("zd_GetWell returns error code = " + res);
                }

                if (zdWell.m_bOmitWell)
                {
                    excludedWells.Add(wellIndex);
                    zdWell.m_bOmitWell = false;

                    res = DataInterface.zd_SetWell(_fileHandle, wellIndex, ref zdWell);
                    if (res < 0)
                    {
                        throw new Exception("zd_SetWell returns error code = " + res);
                    }
                }
            }

            // The analysis runs while the flags are cleared, and the descriptor is read before
            // they are restored, so both see the file with every well included.
            DataInterface.zd_DoAnalysis(_fileHandle);
            experiment.WellTableDescriptor = WellTableDescriptor.GetWellTableDescriptor(_fileHandle);

            // The second pass re-reads each recorded well and sets the flag again. A throw in
            // either pass ends the method early, leaving any well already cleared without its
            // flag.
            foreach (var wellIndex in excludedWells)
            {
                var zdWell = new Lorroza.Structs.zd_Well();
                int res = DataInterface.zd_GetWell(_fileHandle, wellIndex, ref zdWell);
                if (res < 0)
                {
                    throw new Exception("zd_GetWell returns error code = " + res);
                }

                zdWell.m_bOmitWell = true;
                res = DataInterface.zd_SetWell(_fileHandle, wellIndex, ref zdWell);
                if (res < 0)
                {
                    throw new Exception("zd_SetWell returns error code = " + res);
                }
            }
        }

        public Experiment Load(string filename, ItemSelectCollection<Assay> studyAssays, ItemSelectCollection<Sample> studySamples, IRowIdentifier rowIdentifier, bool studyHasRoxNormalization)
        {
            _fileHandle = DataInterface.zd_OpenFile(filename);

            if (_fileHandle < 0)
            {
                throw new Exception("zd_OpenFile returns error code = " + _fileHandle);
            }

            // Must come first: it reads the session into _sessionData, which LoadSessionData and
            // GetDescription below depend on.
            var experiment = CreateExperimentSpecific(rowIdentifier, filename);
            experiment.LoadSessionData(filename, _sessionData);
            LoadRunInfo(experiment);
            experiment.Description = GetDescription();
            experiment.InstrumentVersion = GetInstrumentVersion();

            // PlateLayout has to be assigned here before PushingPlateInfoToEco reads its wells and
            // assays.
            LoadPlateLayout(experiment);

            experiment.PushingPlateInfoToEco(experiment.PlateLayout.Wells, experiment.PlateLayout.Assays);
            experiment.InitRoxNormalization(studyHasRoxNormalization);
            // The well table must be loaded before ConnectAssayRolesToAssays, which does nothing
            // while WellTable is null.
            experiment.WellTable = WellTable.LoadData(experiment, _fileHandle);
            ConnectAssayRolesToAssays(experiment);

            return experiment;
        }

        /// <summary>
        /// Chooses the experiment subclass from the session's application and experiment type.
        /// Absolute quantification with any experiment type other than the two handled ones, or an
        /// unhandled application type, throws.
        /// </summary>
        private Experiment CreateExperimentSpecific(IRowIdentifier rowIdentifier, string filename)
        {
            Experiment experiment = null;
            // The session is re-read on every call, so the subclass chosen always matches the
            // currently open file.
            _sessionData = GetSessionData();

            switch (_sessionData.m_appType)
            {
                // Example: absolute quantification with the gene-expression type yields an
                // RqExperiment, whose singleplex flag is read at once from the open file.
                case Enums.enumApplicationOptions.enumAbsoluteQuant:
                    switch (_sessionData.m_expType)
                    {
                        case Enums.enumExperimentType.enumStandardCurve:
                            experiment = new StdCurveExperiment(rowIdentifier);
                            break;
                        case Enums.enumExperimentType.enumGeneExpression:
                            experiment = new RqExperiment(rowIdentifier);
                            GetRqAnalysisMethod((RqExperiment)experiment);
                            break;
                    }

                    break;
                case Enums.enumApplicationOptions.enumMeltCurves:
                    experiment = new HrmExperiment(rowIdentifier);
                    break;
                case Enums.enumApplicationOptions.enumGenotyping:
                    experiment = new GenotypingExperiment(rowIdentifier);
                    break;
            }

            if (experiment == null)
            {
                throw new Exception("Unsupported application or experiment type in " + filename);
            }

            // Gives the experiment a reference to this importer, and so to its current file
            // handle.
            experiment.EcodImporter = this;

            return experiment;
        }

        private void GetRqAnalysisMethod(RqExperiment experiment)
        {
            Lorroza.Structs.zd_RqAnalysisSettings rqSettings = new Lorroza.Structs.zd_RqAnalysisSettings();
            int res = DataInterface.zd_GetRqAnalysisSettings(_fileHandle, ref rqSettings);
            // A failed settings read is treated like a simplex setting, and both mark the
            // experiment singleplex. Only a successful read with m_bSimplex false sets
            // IsSingleplexMethod to false.
            if (res < 0 || rqSettings.m_bSimplex)
            {
                experiment.IsSingleplexMethod = true;
            }
            else
            {
                experiment.IsSingleplexMethod = false;
            }
        }

        private void LoadRunInfo(Experiment experiment)
        {
            _runInfo = GetRunInfo();
            // Start and end times arrive as seconds since the Unix epoch; GetDateTime turns zero
            // or negative values into DateTime.MinValue.
            experiment.StartRun = GetDateTime(_runInfo.m_RunStartTime);
            experiment.FinishRun = GetDateTime(_runInfo.m_RunEndTime);
        }

        private void LoadPlateLayout(Experiment experiment)
        {
            var plateLayout = new PlateLayout();
            plateLayout.ThermalProfileStages = GetThermalProfileStages();

            //First load the assays
            plateLayout.Assays = GetAssays(experiment);

            //Then the markers (Need to find matching assays)
            plateLayout.Markers = GetMarkers(experiment, plateLayout.Assays);

            // Assays, markers and samples are all complete before the wells are built, so the
            // finished lists can be handed to each Well constructor.
            plateLayout.Samples = GetSamples();
            plateLayout.ControlTypes = GetControlTypes();
            plateLayout.Wells = GetWells(experiment, plateLayout.Assays, plateLayout.Samples);
            experiment.PlateLayout = plateLayout;

            // Runs last because it walks experiment.PlateLayout.Wells, which is only assigned on
            // the line above.
            GetControlTypeForWells(experiment);
        }

        private void ConnectAssayRolesToAssays(Experiment experiment)
        {
            if (experiment == null ||
                experiment.WellTable == null ||
                experiment.WellTable.WellRows == null)
            {
                return;
            }

            // For each assay, the first well row whose slot names the same assay supplies the
            // role, and assays used by no row keep their current AssayRole. Matching is by Name,
            // so two assays with one name both take the role of the first matching row.
            foreach (var assay in experiment.PlateLayout.Assays)
            {
                foreach (var wellRow in experiment.WellTable.WellRows)
                {
                    if (wellRow.WellSlot.Assay.Name == assay.Name)
                    {
                        assay.AssayRole = wellRow.WellSlot.AssayRole;
                        break;
                    }
                }
            }
        }

        private IList<Assay> GetAssays(Experiment experiment)
        {
            var assays = new List<Assay>();
            var zdAmpliconList = new Lorroza.Structs.zd_AmpliconList();
            zdAmpliconList.m_NormalizationDye = Enums.enumReporter.enumNone;

            var res = DataInterface.zd_GetAmpliconList(_fileHandle, ref zdAmpliconList);

            if (res < 0)
            {
                throw new Exception("zd_GetAmpliconList returns error code = " + res);
            }

            // Each assay gets its position i in the native list as its index, and
            // GetAssociateAssay later matches marker amplicon IDs against that index.
            for (var i = 0; i < zdAmpliconList.m_numAmplicons; ++i)
            {
                var zdAmplicon = GetAssayData(i);

                var assay = new Assay(zdAmplicon, i);
                assays.Add(assay);
            }

            // The ROX flag comes from the same list read, so it is refreshed whenever the plate
            // layout is loaded.
            experiment.HasRoxNormalization = zdAmpliconList.m_roxNormalization;

            return assays;
        }

        private IList<Marker> GetMarkers(Experiment experiment, IList<Assay> assays)
        {
            var markers = new List<Marker>();
            // Exact type check: only GenotypingExperiment itself gets markers, and any other type,
            // including a subclass, gets an empty list.
            if (experiment.GetType() != typeof(GenotypingExperiment))
            {
                return markers;
            }

            var numMarkers = DataInterface.zd_GetNumMarkers(_fileHandle);
            for (var i = 0; i < numMarkers; ++i)
            {
                var zdMarker = new Lorroza.Structs.zd_Marker();
                var res = DataInterface.zd_GetMarker(_fileHandle, i, ref zdMarker);

                // The call answers SN_EXPORT_NO_ADDITIONAL_DATA when a string buffer is too small.
                // All four name buffers are then rebuilt at the lengths it reported, and the call
                // repeats until another code comes back.
                while (res == (int)Lorroza.Enumerations.enumErrorCodes.SN_EXPORT_NO_ADDITIONAL_DATA)
                {
                    zdMarker.m_both_name = BuildLargerBuffer(zdMarker.m_sBothNameLen);
                    zdMarker.m_name = BuildLargerBuffer(zdMarker.m_sNameLen);
                    zdMarker.m_variant1_name = BuildLargerBuffer(zdMarker.m_sV1NameLen);
                    zdMarker.m_variant2_name = BuildLargerBuffer(zdMarker.m_sV2NameLen);

                    res = DataInterface.zd_GetMarker(_fileHandle, i, ref zdMarker);
                }

                if (res < 0)
                {
                    throw new Exception("zd_GetMarker returns error code = " + res);
                }

                // Index uses markers.Count, which equals i because each pass either adds exactly
                // one marker or throws.
                var marker = new Marker
                                 {
                                     Name = zdMarker.m_name,
                                     Index = markers.Count,
                                     Allele1 = GetAssociateAssay(assays, zdMarker.m_variant1_name, zdMarker.m_ampliconID1),
                                     Allele2 = GetAssociateAssay(assays, zdMarker.m_variant2_name, zdMarker.m_ampliconID2),
                                     Color = zdMarker.m_color
                                 };
                marker.PerformAlleleMarkerAssociation();

                markers.Add(marker);
            }

            return markers;
        }

        private Assay GetAssociateAssay(IEnumerable<Assay> assays, string baseName, int assayId)
        {
            // Matches on the assay's Index, i.e. its position in the native amplicon list, not on
            // its name. No match returns null and changes no assay.
            var assay = assays.FirstOrDefault(item => item.Index == assayId);

            if (assay != null)
            {
                AlleleBase alleleBase;
                // If the name does not parse, TryParse leaves alleleBase at the enum's default
                // value, and that value is still written to the assay.
                Enum.TryParse(baseName, out alleleBase);
                assay.Base = alleleBase;
            }

            return assay;
        }

        private Lorroza.Structs.zd_Amplicon GetAssayData(int index)
        {
            var assay = new Lorroza.Structs.zd_Amplicon();
            var res = DataInterface.zd_GetAmplicon(_fileHandle, index, ref assay);
            // On a too-small name buffer, the buffer is rebuilt at m_sNameLen and the call
            // repeated once, unlike the loop in GetMarkers.
            if (res == (int)Lorroza.Enumerations.enumErrorCodes.SN_EXPORT_NO_ADDITIONAL_DATA)
            {
                assay.m_name = BuildLargerBuffer(assay.m_sNameLen);
                res = DataInterface.zd_GetAmplicon(_fileHandle, index, ref assay);

                if (res < 0)
                {
                    throw new Exception("zd_GetAmplicon returns error code = " + res);
                }
            }
            return assay;
        }

        public static string BuildLargerBuffer(int bufSize)
        {
            //Equivalent to: new String('*', bufSize)
            var builder = new StringBuilder();
            // Example: a bufSize of 5 gives five asterisks followed by one zero, a 6-character
            // string.
            builder.Append('*', bufSize);

            //Eco wants a NULL (zero) terminating char at the end of the buffer
            builder.Append('\0');
            var bufffer = builder.ToString();

            return bufffer;
        }

        private IList<ControlType> GetControlTypes()
        {
            // A count of zero falls back to the three built-in roles instead of asking the file
            // for its list.
            var controlTypeCountRc = DataInterface.zd_GetGenotypeControlListSize(_fileHandle);
            if (controlTypeCountRc == 0)
            {
                return GetDefaultControlTypes();
            }
            return GetControlTypesFromEco(controlTypeCountRc);
        }

        private List<ControlType> GetControlTypesFromEco(int controlTypeCount)
        {
            var controlTypesFromEco = new Lorroza.Structs.zd_GenotypeCall[controlTypeCount];
            // The preallocated array is filled by the call, and its size is passed as the count
            // argument.
            var getGenotypeControlsResult = DataInterface.zd_GetGenotypeControlList(_fileHandle, -1, controlTypeCount, controlTypesFromEco);
            if (getGenotypeControlsResult < 0)
            {
                throw new Exception("zd_GetGenotypeControlList returns error code = " + getGenotypeControlsResult);
            }

            var controlTypes = new List<ControlType>();
            // Control types keep the order of the native list, because GetControlType indexes this
            // list with m_iGenotypeControlId.
            for (var i = 0; i < controlTypeCount; i++)
            {
                var controlType = new ControlType()
                {
                    Name = controlTypesFromEco[i].m_bstrName,
                    ShortName = controlTypesFromEco[i].m_bstrShortName,
                    Color = controlTypesFromEco[i].m_Color
                };
                controlTypes.Add(controlType);
            }
            return controlTypes;
        }

        private static IList<ControlType> GetDefaultControlTypes()
        {
            // The order matters here too: GetControlType turns a control ID into a position in
            // this list.
            return new List<ControlType>()
            {
                ControlType.WildTypeRole,
                ControlType.HeterozygousRole,
                ControlType.MutantRole
            };
        }

        private IList<Sample> GetSamples()
        {
            var samples = new List<Sample>();
            // A size of zero or less never enters the loop and yields an empty list.
            var size = DataInterface.zd_GetSampleListSize(_fileHandle);

            for (var i = 0; i < size; ++i)
            {
                var zdSample = new Lorroza.Structs.zd_Sample();
                var res = DataInterface.zd_GetSample(_fileHandle, i, ref zdSample);
                if (res < 0)
                {
                    throw new Exception("zd_GetSample returns error code = " + res);
                }

                var sample = new Sample(zdSample);
                samples.Add(sample);
            }

            return samples;
        }

        private IList<Well> GetWells(Experiment experiment, IList<Assay> assays, IList<Sample> samples)
        {
            // Always reads all MaxWells wells, defined or not, so Wells is indexed by well
            // position.
            var wells = new List<Well>(Experiment.MaxWells);

            for (var wellIndex = 0; wellIndex < Experiment.MaxWells; ++wellIndex)
            {
                var zdWell = new Lorroza.Structs.zd_Well();
                var res = DataInterface.zd_GetWell(_fileHandle, wellIndex, ref zdWell);
                if (res < 0)
                {
                    throw new Exception("zd_GetWell returns error code = " + res);
                }

                // The index is passed so that each Well knows its plate position;
                // SendWellInfoToEco later writes back by Well.Index.
                wells.Add(new Well(experiment, zdWell, assays, samples, wellIndex));
            }

            return wells;
        }

        private IList<ThermalProfileStage> GetThermalProfileStages()
        {
            var stages = new List<ThermalProfileStage>();
            var zdThermalProfile = GetThermalProfileData();

            for (var i = 0; i < zdThermalProfile.m_numStages; ++i)
            {
                int stageHandle;
                // stageHandle is the non-negative result of zd_GetStageInx and identifies the
                // stage when its steps are fetched with zd_GetStepInx.
                var zdStage = GetStageData(i, out stageHandle);

                var steps = GetThermalProfileSteps(stageHandle, zdStage.m_numSteps);
                stages.Add(new ThermalProfileStage(zdStage, steps));
            }

            return stages;
        }

        private Lorroza.Structs.zd_TCProtocol GetThermalProfileData()
        {
            // The protocol gets a 93-character buffer from InitStringBuffer, with its length
            // passed in m_sLen.
            var stageName = InitStringBuffer();
            var zdThermalProfile = new Lorroza.Structs.zd_TCProtocol
            {
                m_sLen = stageName.Length,
                m_sourceTemplate = stageName
            };

            var res = DataInterface.zd_GetTCProtocol(_fileHandle, ref zdThermalProfile);
            if (res < 0)
            {
                throw new Exception("zd_GetTCProtocol returns error code = " + res);
            }
            return zdThermalProfile;
        }

        private Lorroza.Structs.zd_TCStage GetStageData(int index, out int stageHandle)
        {
            // Each stage gets its own fresh 93-character buffer and a matching m_sLen.
            var stageName = InitStringBuffer();
            var zdStage = new Lorroza.Structs.zd_TCStage
            {
                m_sLen = stageName.Length,
                m_pName = stageName
            };

            stageHandle = DataInterface.zd_GetStageInx(_fileHandle, index, ref zdStage);
            if (stageHandle < 0)
            {
                throw new Exception("zd_GetStageInx returns error code = " + stageHandle);
            }
            return zdStage;
        }

        private IList<ThermalProfileStep> GetThermalProfileSteps(int stageHandle, int numSteps)
        {
            var steps = new List<ThermalProfileStep>();
            for (var i = 0; i < numSteps; ++i)
            {
                var zdStep = new Lorroza.Structs.zd_TCStep();
                var res = DataInterface.zd_GetStepInx(_fileHandle, stageHandle, i, ref zdStep);

                if (res < 0)
                {
                    throw new Exception("zd_GetStepInx returns error code = " + res);
                }

                steps.Add(new ThermalProfileStep(zdStep));
            }
            return steps;
        }

        private static string InitStringBuffer()
        {
            // The capacity is 100, so after the leading zero 92 asterisks follow, giving a
            // 93-character string. Its terminator sits at the front, unlike in BuildLargerBuffer.
            var strBuilder = new StringBuilder(100);
            strBuilder.Append('\0');
            strBuilder.Append('*', strBuilder.Capacity - 8);
            return strBuilder.ToString();
        }

        private DateTime GetDateTime(long timeLapse)
        {
            // Zero or negative yields DateTime.MinValue. A positive value counts seconds from the
            // epoch (e.g. 3600 is one hour after it), and ToLocalTime treats the unspecified-kind
            // epoch as UTC when converting.
            if (timeLapse > 0)
            {
                var zeroDatetime = new DateTime(1970, 1, 1);
                DateTime eventDatetime = zeroDatetime.AddSeconds(timeLapse).ToLocalTime();
                return eventDatetime;
            }

            return DateTime.MinValue;
        }

        private string GetInstrumentVersion()
        {
            object[] retVal = null;

            // The firmware version comes back as the first element of an object array. Anything
            // but a string there counts as failure, and in that case the message can carry a
            // non-negative res.
            var res = DataInterface.zd_ExecuteTunnelCommand(_fileHandle, (int)Enums.enumCMDeviceVersion.CMD_GET_FIRMWARE_VER,  ref retVal);
            if (res < 0 || retVal == null || retVal.Length < 1 || !(retVal[0] is string))
            {
                throw new Exception("zd_ExecuteTunnelCommand returns error code = " + res);
            }

            return (string)retVal[0];
        }

        private string GetDescription()
        {
            // Joins m_appTypeName, m_detChemName, m_startMatName and m_expTypeName with slashes in
            // that order, e.g. A/B/C/D.
            var description = string.Format("{0}/{1}/{2}/{3}", 
                _sessionData.m_appTypeName,
                _sessionData.m_detChemName,
                _sessionData.m_startMatName,
                _sessionData.m_expTypeName);
            return description;
        }

        private Lorroza.Structs.zd_Session GetSessionData()
        {
            var sessionData = new Lorroza.Structs.zd_Session();
            // The name buffer has to be allocated before zd_GetSession fills the struct.
            sessionData = InitSessionName(sessionData);

            var res = DataInterface.zd_GetSession(_fileHandle, ref sessionData);
            if (res < 0)
            {
                throw new Exception("zd_GetSession returns error code = " + res);
            }

            // The read is followed by a write-back, so loading a session also stores the refreshed
            // session in the open file.
            sessionData = RefreshApplicationType(sessionData);

            return sessionData;
        }

        private Lorroza.SessionInformation.Structs.zd_RunInfo GetRunInfo()
        {
            var runInfo = new Lorroza.SessionInformation.Structs.zd_RunInfo();
            var res = DataInterface.zd_GetRunInfo(_fileHandle, ref runInfo);
            if (res < 0)
            {
                throw new Exception("zd_GetRunInfo returns error code = " + res);
            }
            return runInfo;
        }

        /// <summary>
        /// Allocate the session name buffer
        /// </summary>
        /// <param name="zdSession"></param>
        /// <returns></returns>
        public static Lorroza.Structs.zd_Session InitSessionName(Lorroza.Structs.zd_Session zdSession)
        {
            // 300 asterisks plus a terminating zero make a 301-character buffer, and m_sNameLen is
            // set to 301 to match.
            var strBuilder = new StringBuilder();
            strBuilder.Append('*', 300);
            strBuilder.Append('\0');
            zdSession.m_sNameLen = strBuilder.Length;
            zdSession.m_name =  strBuilder.ToString();

            return zdSession;
        }

        private Lorroza.Structs.zd_Session RefreshApplicationType(Lorroza.Structs.zd_Session zdSession)
        {
            zdSession.RefreshNames(false);

            // The experiment type is changed first and the whole session stored second. A failure
            // in either throws, and no later step runs.
            var res = DataInterface.zd_ChangeExperimentType(_fileHandle, ref zdSession);
            if (res < 0)
            {
                throw new Exception("zd_ChangeExperimentType returns error code = " + res);
            }

            res = DataInterface.zd_SetSession(_fileHandle, ref zdSession);
            if (res < 0)
            {
                throw new Exception("zd_SetSession returns error code = " + res);
            }

            return zdSession;
        }

        public static bool HasData(string fileName)
        {
            // Uses a local handle, so checking a file leaves an importer's open file untouched.
            var fileHandle = DataInterface.zd_OpenFile(fileName);
            if (fileHandle < 0)
            {
                return false;
            }

            var dataCount = 0;
            for (var wellIndex = 0; wellIndex < Experiment.MaxWells; wellIndex++)
            {
                // Adds up the fluorescence and fit-point result counts of every well, so a single
                // result anywhere makes the file count as having data.
                dataCount += DataInterface.zd_GetResultCount(fileHandle, wellIndex, Enums.enumResultType.enumFluorescence);
                dataCount += DataInterface.zd_GetResultCount(fileHandle, wellIndex, Enums.enumResultType.enumFitPoint);
            }

            return dataCount > 0;
        }

        public void Close()
        {
        }

        public void SendWellInfoToEco(List<Assay> assays, Well well)
        {
            // The current well is read first so that its other fields are written back as they
            // were; only the slot arrays and the omit flag get replaced.
            var zdWell = new Lorroza.Structs.zd_Well();
            var res = DataInterface.zd_GetWell(_fileHandle, well.Index, ref zdWell);
            if (res < 0)
            {
                throw new Exception("zd_GetWell returns error code = " + res);
            }

            zdWell = ClearWellData(zdWell);
            zdWell = SetWellData(zdWell, well, assays);

            res = DataInterface.zd_SetWell(_fileHandle, well.Index, ref zdWell);

            if (res < 0)
            {
                throw new Exception("zd_SetWell returns error code = " + res);
            }
        }

        private Lorroza.Structs.zd_Well SetWellData(Lorroza.Structs.zd_Well zdWell, Well well, List<Assay> assays)
        {
            // Writing a well through this path always clears its omit flag.
            zdWell.m_bOmitWell = false;

            for (var j = 0; j < well.WellSlots.Count; ++j)
            {
                var wellSlot = well.WellSlots[j];
                // Slot j gets the position of its assay within the assays argument, found by name.
                // A name not in the list writes -1, the same value as an empty slot.
                zdWell.m_psaAmpliconId.SetValue(assays.FindIndex(assay => assay.Name == wellSlot.Assay.Name), j);
    
                // Update the type of assay in this well when needed.
                zdWell.m_psaAmpliconType.SetValue(AssayRole.GetEnumAssayRoleByName(wellSlot.AssayRole.Name), j);
            }

            //--------------------------------------------------------------------
            // - When defining a new genotyping well the first slot is sometimes empty
            //   and don't hold any m_psaAmpliconId
            // - Eco does not handle that well (no pun intended) and reacts with
            //   throwing an exception with error message as follows:
            //   "The Eco.Model.EcodImporter.SendWellInfoToEco() method throws an
            //    exception because the well file for Eco contain an empty wellslot.
            //    SetWell in Eco terminated, because well has no Amplicon assigned."
            // - This is a way to force that value to be 0 in order to satisfy Eco.
            //--------------------------------------------------------------------
            if (well.WellSlots.Count == 0 && well.Experiment.IsGenoTyping)
            {
                ((int[])zdWell.m_psaAmpliconId)[0] = ((int[])zdWell.m_psaAmpliconId)[1] = 0;
                ((int[])zdWell.m_psaAmpliconType)[0] = ((int[])zdWell.m_psaAmpliconType)[1] = 0;
            }

            return zdWell;
        }

        private Lorroza.Structs.zd_Well ClearWellData(Lorroza.Structs.zd_Well zdWell)
        {
            // Fresh arrays of MaxWellSlots entries, all set to -1, so any slot past the well's own
            // slot count is sent as empty. SetWellData then overwrites slots from 0 upward.
            zdWell.m_psaAmpliconId = new int[Well.MaxWellSlots];
            zdWell.m_psaAmpliconType = new int[Well.MaxWellSlots];
            zdWell.m_psaStdQuantityIndex = new int[Well.MaxWellSlots];

            for (var j = 0; j < Well.MaxWellSlots; ++j)
            {
                zdWell.m_psaAmpliconType.SetValue(-1, j);
                zdWell.m_psaStdQuantityIndex.SetValue(-1, j);
                zdWell.m_psaAmpliconId.SetValue(-1, j);
            }

            return zdWell;
        }

        public void SendAssayInfoToEco(IList<Well> wells, IList<Assay> assays)
        {
            // The native list is emptied first, so after the loop it holds exactly the given
            // assays, in list order.
            var res = DataInterface.zd_ClearAmpliconList(_fileHandle);
            if (res < 0)
            {
                throw new Exception("zd_ClearAmpliconList returns error code = " + res);
            }

            foreach (var assay in assays)
            {
                var zdAmplicon = new Lorroza.Structs.zd_Amplicon();

                // The assay's Index becomes its amplicon ID, and the name length is sent without
                // counting a terminating zero.
                zdAmplicon.m_idNumber = assay.Index;

                zdAmplicon.m_name = assay.Name;
                zdAmplicon.m_sNameLen = assay.Name.Length;

                zdAmplicon.m_quencher = assay.Quencher;
                zdAmplicon.m_reporter = assay.Reporter;
                zdAmplicon.m_reference = assay.IsReference;

                // Standard quantities are copied into a new array of the same length; an empty
                // Quantities list sends an empty array.
                zdAmplicon.m_StandardQuantityInfo.m_psaQuantityArray = new double[assay.Quantities.Count];
                Array.Copy(assay.Quantities.ToArray(), zdAmplicon.m_StandardQuantityInfo.m_psaQuantityArray, assay.Quantities.Count);

                res = DataInterface.zd_AppendAmplicon(_fileHandle, ref zdAmplicon);

                if (res < 0)
                {
                    throw new Exception("zd_AppendAmplicon returns error code = " + res);
                }
            }
        }

        public void SetRoxNormalization(bool roxNormalizeValue)
        {
            // Read-modify-write of the amplicon list: the ROX flag and normalization dye are set,
            // and the remaining fields read from the file are passed back.
            var zdAmplicon = new Lorroza.Structs.zd_AmpliconList();

            var res = DataInterface.zd_GetAmpliconList(_fileHandle, ref zdAmplicon);
            if (res < 0)
            {
                throw new Exception("zd_GetAmpliconList returns error code = " + res);
            }

            zdAmplicon.m_roxNormalization = roxNormalizeValue;
            zdAmplicon.m_NormalizationDye = Enums.enumReporter.enumNone;

            res = DataInterface.zd_SetAmpliconList(_fileHandle, ref zdAmplicon, false);

            if (res < 0)
            {
                throw new Exception("zd_SetAmpliconList returns error code = " + res);
            }
        }

        private void GetControlTypeForWells(Experiment experiment)
        {
            // Only genotyping and HRM experiments take roles from genotype calls.
            if (! (experiment is GenotypingExperiment || experiment is HrmExperiment)) //== RqExperiment or StdCurveExperiment
            {
                return;
            }

            // Only slots still without an AssayRole are filled, so any role set while building the
            // wells is kept.
            var wells = experiment.PlateLayout.Wells.SelectMany(well => well.WellSlots).Where(item => item.AssayRole == null);
            foreach (var wellSlot in wells)
            {
                wellSlot.AssayRole = GetControlType(experiment.PlateLayout.ControlTypes, wellSlot.Well.Index);
            }
        }

        private AssayRole GetControlType(IList<ControlType> controlTypes, int wellIndex)
        {
            //receive controlType name from eco instead of SampleType
            const int index = -1;
            // Two-step read: the record count sizes the array, and then the records are fetched
            // into it.
            var gtCallsCount = DataInterface.zd_GetGenotypeCallRecordListSize(_fileHandle, wellIndex, index);
            var gtCallList = new Lorroza.Structs.zd_GenotypeCallRecord[gtCallsCount];
            var res = DataInterface.zd_GetGenotypeCallRecordList(_fileHandle, wellIndex, index, ref gtCallsCount, gtCallList);

            // Anything other than exactly one record from a successful call, such as a well with
            // two calls or none, gives UnknownRole.
            if (res != 0 || gtCallsCount != 1 || gtCallList.Length < 1)
            {
                return AssayRole.UnknownRole;
            }

            var genotypeControlId = gtCallList[0].m_iGenotypeControlId;
            // An ID outside the control list also gives UnknownRole; with the three default roles,
            // for example, an ID of 3 does. Otherwise the control type at that position becomes
            // the role.
            if (genotypeControlId < 0 || genotypeControlId >= controlTypes.Count)
            {
                return AssayRole.UnknownRole;
            }

            return controlTypes[genotypeControlId];
        }
    }
}
