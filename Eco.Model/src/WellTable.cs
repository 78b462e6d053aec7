/*
 * Builds the per-well result table for an experiment from the data interface opened under a file
 * handle. LoadData clears the omit flag on well indices 0 to 47 and runs the analysis. It then
 * creates one WellRow per well slot in plate order, optionally adds ROX reference rows and divides
 * component fluorescence by them, and collects raw amplification and melt data per well. Finally
 * it copies Tm peaks from the analysis buffer and, for HRM experiments, records the melt axis
 * range. WellRow holds each slot's data series and calculated values with change notifications,
 * and keeps the loaded Tm values so edits can be undone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.Common;
using Eco.Model;
using Lorroza;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class WellTable
    {
        public WellTable()
        {
            WellRows = new List<WellRow>();
            RoxWellRows = new List<WellRow>();
            RawDatas = new List<RawData>();
            RawMeltDatas = new List<RawData>();
        }
        public IList<WellRow> WellRows { get; set; }
        public IList<WellRow> RoxWellRows { get; set; }
        public IList<RawData> RawDatas { get; set; }
        public IList<RawData> RawMeltDatas { get; set; }

        /// <summary>
        /// GetEcoWellTable runs the analysis first and returns an empty table plus the result
        /// buffer. Well rows must exist before ROX normalization divides them, and the buffer is
        /// only read later by GetTmData.
        /// </summary>
        public static WellTable LoadData(Experiment experiment, int fileHandle)
        {
            object[,] objectArray;

            WellTable wellTable = GetEcoWellTable(fileHandle, out objectArray);
            // Flattening wells into their slots gives one row per slot, in plate well order and
            // then each well's slot order.
            var orderedWells = experiment.PlateLayout.Wells.SelectMany(well => well.WellSlots);
            foreach (WellSlot wellSlot in orderedWells)
                wellTable.WellRows.Add(experiment.CreateWellRow(wellSlot, fileHandle));

            // ROX rows go into RoxWellRows and are never mixed into WellRows.
            if (experiment.HasRoxNormalization)
            {
                GetRoxData(experiment, fileHandle, wellTable);
                NormalizeRoxComponentData(wellTable);
            }

            foreach (Well well in experiment.PlateLayout.Wells)
            {
                // Raw data is gathered per well rather than per slot, into the two lists handed to
                // RawData.GetRawData.
                RawData.GetRawData(well, wellTable.RawDatas, fileHandle, enumResultType.Raw);
                RawData.GetRawData(well, wellTable.RawMeltDatas, fileHandle, enumResultType.MeltCurveRaw);
            }

            GetTmData(experiment, wellTable.WellRows, fileHandle, objectArray);
            LoadHrmSpecificData(experiment, wellTable);
            return wellTable;
        }

        /// <summary>
        /// Adds one ROX row per well, built from a slot the well creates for this purpose, so
        /// RoxWellRows follows the plate's well order.
        /// </summary>
        private static void GetRoxData(Experiment experiment, int fileHandle, WellTable wellTable)
        {
            foreach (Well well in experiment.PlateLayout.Wells)
            {
                WellSlot roxWellSlot = well.CreateRoxWellSlot();
                var roxWellRow = experiment.CreateWellRow(roxWellSlot, fileHandle);
                wellTable.RoxWellRows.Add(roxWellRow);
            }
        }

        /// <summary>
        /// Divides every component fluorescence point of each regular row, in place, by the
        /// matching point of the ROX row that has the same well name. For example, a point of 1200
        /// with a ROX value of 400 becomes 3. The loop length comes from the ROX series, so each
        /// regular series must be at least that long.
        /// </summary>
        private static void NormalizeRoxComponentData(WellTable wellTable)
        {
            foreach (WellRow roxWellRow in wellTable.RoxWellRows)
            {
                IEnumerable<WellRow> ecoWellRows = wellTable.WellRows.Where(item => item.WellSlot.Well.Name == roxWellRow.WellSlot.Well.Name);
                foreach (WellRow ecoWellRow in ecoWellRows)
                {
                    for (int i = 0; i < roxWellRow.ComponentPcrData.Fluorescences.Length; i++)
                        ecoWellRow.ComponentPcrData.Fluorescences[i] = ecoWellRow.ComponentPcrData.Fluorescences[i] / roxWellRow.ComponentPcrData.Fluorescences[i]; 
                }
            }
        }

        /// <summary>
        /// Runs only for HRM experiments with at least one row. The first row's melt x-axis sets
        /// the derivative-melt start and end to its first and last ticks; ticks running from 65.0
        /// to 95.0 give 65.0 and 95.0. An empty axis leaves them unchanged. The values are set on
        /// the type, so they are shared by every HRM experiment.
        /// </summary>
        private static void LoadHrmSpecificData(Experiment experiment, WellTable wellTable)
        {
            var hrmExperiment = experiment as HrmExperiment;
            if (hrmExperiment != null && wellTable.WellRows.Count > 0)
            {
                double[] xticks = wellTable.WellRows.First().MeltCurveData.Xticks;
                if (wellTable.WellRows.First().MeltCurveData.Xticks.Length > 0) { 
                    HrmExperiment.DerivativeMeltStart = xticks.First();
                    HrmExperiment.DerivativeMeltEnd = xticks.Last();
                }
            }
        }

        /// <summary>
        /// Returns an empty table; the useful output is the analysis buffer passed back through the
        /// out parameter, and GetTmData handles that buffer being null.
        /// </summary>
        private static WellTable GetEcoWellTable(int fileHandle, out object[,] buffer)
        {

            // The omit flag is cleared on every index first, so no well is left out of the
            // analysis that follows.
            TurnOffExludedWells(fileHandle);

            DataInterface.zd_DoAnalysis(fileHandle);
            int columns = 3;
            Array columnDescriptionCache = null;
            buffer = null;
            DataInterface.zd_GetWellTableResult(
                fileHandle, -1, -1, ref columns,
                ref columnDescriptionCache, ref buffer);

            return new WellTable();
        }

        private static void TurnOffExludedWells(int fileHandle)
        {
            // Reads each well index from 0 to 47 and writes back only the wells that were omitted.
            // A negative result from either call throws an exception carrying the code.
            for (int wellIndex = 0; wellIndex < 48; wellIndex++)
            {
                Lorroza.Structs.zd_Well zWell = new Lorroza.Structs.zd_Well();
                int result = DataInterface.zd_GetWell(fileHandle, wellIndex, ref zWell);
                if (result < 0)
                    throw new Exception("zd_GetWell returns error code = " + result);
                if (zWell.m_bOmitWell)
                {
                    zWell.m_bOmitWell = false;
                    result = DataInterface.zd_SetWell(fileHandle, wellIndex, ref zWell);
                    if (result < 0)
                        throw new Exception("zd_SetWell returns error code = " + result);
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no buffer, no rows, or a genotyping experiment. In each
        /// buffer row, column 0 is the well index and column 1 the assay index. The first WellRow
        /// whose slot matches both gets Tm1 to Tm3 from the peak table in column TmPeakListIdx,
        /// stored as both current and original values so RestoreTmData can revert edits. Buffer
        /// rows with no matching well row are ignored.
        /// </summary>
        public static void GetTmData(Experiment experiment, IList<WellRow> wellRows, int fileHandle, object[,] buffer)
        {
            if (buffer == null || wellRows.Count == 0 || (experiment is GenotypingExperiment)) return;

            int noOfRows = buffer.GetLength(0);

            for (int i = 0; i < noOfRows; i++)
            {
                foreach (WellRow wellRow in wellRows)
                {
                    if (wellRow.WellSlot.Well.Index == (int)buffer[i, 0] && wellRow.WellSlot.Assay.Index == (int)buffer[i, 1])
                    {
                        object[,] tmPeakArray = (object[,])buffer[i, experiment.TmPeakListIdx];
                        wellRow.OriginalTm1 = wellRow.Tm1 = GetTm(tmPeakArray, 0);
                        wellRow.OriginalTm2 = wellRow.Tm2 = GetTm(tmPeakArray, 1);
                        wellRow.OriginalTm3 = wellRow.Tm3 = GetTm(tmPeakArray, 2);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns column 0 of the given peak row, or null when the table is null or has too few
        /// rows. For example, a two-row table yields values for indexes 0 and 1 and null for 2.
        /// </summary>
        private static double? GetTm(object[,] obj, int index)
        {
            if (obj != null && obj.GetLength(0) >= index + 1)
                return (double?)obj[index, 0];
            return null;
        }

        /// <summary>
        /// Compares the rows and both raw data lists; RoxWellRows plays no part in equality.
        /// </summary>
        public bool Equals(WellTable obj)
        {
            if (obj == null)
                return false;
            return ObjectUtility.Compare(WellRows, obj.WellRows) &&
                ObjectUtility.Compare(RawDatas, obj.RawDatas) &&
                ObjectUtility.Compare(RawMeltDatas, obj.RawMeltDatas);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (WellRow row in WellRows)
                sb.AppendFormat("{0}\n", row);
            return sb.ToString();
        }

        /// <summary>
        /// Matches by well name, so for a well with several slots it returns the first slot's row
        /// in list order, or null if there is none.
        /// </summary>
        public WellRow GetWell(String wellName)
        {
            return WellRows.FirstOrDefault(well => well.Name == wellName);
        }

        /// <summary>
        /// Keeps rows whose slot role name is in the given set; an empty set yields an empty list.
        /// </summary>
        public IList<WellRow> FilterByAssayRoleNames(IEnumerable<string> assayRoleNames)
        {
            return WellRows
                .Where(item => assayRoleNames.Contains(item.WellSlot.AssayRole.Name))
                .ToList();
        }
    }

    /// <summary>
    /// One well slot's results: the data series loaded from the file handle plus values calculated
    /// from them.
    /// </summary>
    [Serializable]
    public class WellRow : NotificationObject, IEqual<WellRow>
    {
        /// <summary>
        /// These flags are not serialized, so they read false after deserialization.
        /// </summary>
        [NonSerialized]
        private bool _isCqVariationOutOfRange;
        [NonSerialized]
        private bool _noPlateControl;
        private string _sampleName;
        private double? _cq;
        private double? _cqMean;
        private double? _cqStdDev;
        private int? _baselineStart;
        private int? _baselineEnd;
        private double? _cqThreshold;
        private double? _tm1;
        private double? _tm2;
        private double? _tm3;

        /// <summary>
        /// Tm values as first loaded from the analysis; ClearCalculatedData leaves them intact so
        /// RestoreTmData can put them back.
        /// </summary>
        public double? OriginalTm1 { get; set; }
        public double? OriginalTm2 { get; set; }
        public double? OriginalTm3 { get; set; }

        public bool IsCqVariationOutOfRange
        {
            get { return _isCqVariationOutOfRange; }
            set
            {
                _isCqVariationOutOfRange = value;
                RaisePropertyChanged(() => IsCqVariationOutOfRange);
            }
        }

        public bool NoPlateControl
        {
            get { return _noPlateControl; }
            set
            {
                _noPlateControl = value;
                RaisePropertyChanged(() => NoPlateControl);
            }
        }

        public WellSlot WellSlot { get; set; }

        /// <summary>
        /// These read through WellSlot, so they need it set; the parameterless constructor leaves
        /// it null.
        /// </summary>
        public string ExperimentName { get { return WellSlot.Experiment.Name; } }

        public string Name { get { return WellSlot.Well.Name; } }

        public bool Excluded { get { return WellSlot.Well.Excluded; } }

        public string SampleName
        {
            get { return _sampleName; }
            set
            {
                _sampleName = value;
                RaisePropertyChanged(() => SampleName);
            }
        }

        /// <summary>
        /// Raises the change for both the value and its two-decimal view, so bound displays refresh
        /// together; CqMean, CqStdDev and CqThreshold follow the same pattern.
        /// </summary>
        public double? Cq
        {
            get { return _cq; }
            set
            {
                _cq = value;
                RaisePropertyChanged(() => Cq);
                RaisePropertyChanged(() => CqRound);
            }
        }

        /// <summary>
        /// A Cq of 23.4567 shows as 23.46; null stays null.
        /// </summary>
        public double? CqRound { get { return Rounding2Digits(Cq); } }

        public double? CqMean
        {
            get { return _cqMean; }
            set
            {
                _cqMean = value;
                RaisePropertyChanged(() => CqMean);
                RaisePropertyChanged(() => CqMeanRound);
            }
        }
        public double? CqMeanRound { get { return Rounding2Digits(CqMean); } }

        public double? CqStdDev
        {
            get { return _cqStdDev; }
            set
            {
                _cqStdDev = value;
                RaisePropertyChanged(() => CqStdDev);
                RaisePropertyChanged(() => CqStdDevRound);
            }
        }

        public double? CqStdDevRound { get { return Rounding2Digits(CqStdDev); } }

        public double? CqThreshold
        {
            get { return _cqThreshold; }
            set
            {
                _cqThreshold = value;
                RaisePropertyChanged(() => CqThreshold);
                RaisePropertyChanged(() => CqThresholdRound);
            }
        }
        public double? CqThresholdRound { get { return Rounding2Digits(CqThreshold); } }

        public int? BaselineStart
        {
            get { return _baselineStart; }
            set
            {
                _baselineStart = value;
                RaisePropertyChanged(() => BaselineStart);
            }
        }

        public int? BaselineEnd
        {
            get { return _baselineEnd; }
            set
            {
                _baselineEnd = value;
                RaisePropertyChanged(() => BaselineEnd);
            }
        }

        public double? Tm1
        {
            get { return _tm1; }
            set
            {
                _tm1 = value;
                RaisePropertyChanged(() => Tm1);
            }
        }

        public double? Tm2
        {
            get { return _tm2; }
            set
            {
                _tm2 = value;
                RaisePropertyChanged(() => Tm2);
            }
        }

        public double? Tm3
        {
            get { return _tm3; }
            set
            {
                _tm3 = value;
                RaisePropertyChanged(() => Tm3);
            }
        }

        /// <summary>
        /// Series read from the data interface; the constructor fills all of them except
        /// NormalizedMeltData and DifferenceMeltData.
        /// </summary>
        public RowData ComponentPcrData { get; set; }
        public RowData AmplificationRnData { get; set; }
        public RowData AmplificationDeltaRnData { get; set; }
        public RowData MeltCurveData { get; set; }
        public RowData ResultTableData { get; set; }
        public RowData ComponentPcrMeltData { get; set; }
        public RowData RawMeltData { get; set; }
        public RowData NormalizedMeltData { get; set; }
        public RowData DifferenceMeltData { get; set; }

        public WellRow() { }
        /// <summary>
        /// WellSlot is assigned first because the sample name and every fetch use it; a well
        /// without a sample gets an empty name.
        /// </summary>
        public WellRow(WellSlot wellSlot, int fileHandle)
        {
            WellSlot = wellSlot;
            SampleName = (WellSlot.Well.Sample == null) ? String.Empty : WellSlot.Well.Sample.Name;
            ComponentPcrData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.Fluorescence);
            AmplificationRnData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.AmplificationRn);
            AmplificationDeltaRnData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.AmplificationDeltaRn);
            MeltCurveData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.MeltCurveFluorescence);
            ResultTableData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.TabularResults);
            ComponentPcrMeltData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.MeltCurveComponentPcr);
            RawMeltData = RowData.GetFluorescence(fileHandle, wellSlot, enumResultType.MeltCurveRaw);
        }

        /// <summary>
        /// Reverts the Tm values to those loaded from the analysis and raises change notifications.
        /// </summary>
        public void RestoreTmData()
        {
            Tm1 = OriginalTm1;
            Tm2 = OriginalTm2;
            Tm3 = OriginalTm3;
        }

        /// <summary>
        /// Nulls every calculated value and raises change notifications; the loaded series and
        /// original Tm values are kept. It is virtual so derived rows can clear more.
        /// </summary>
        public virtual void ClearCalculatedData()
        {
            Cq = null;
            CqMean = null;
            CqStdDev = null;
            CqThreshold = null;
            BaselineStart = null;
            BaselineEnd = null;
            Tm1 = null;
            Tm2 = null;
            Tm3 = null;
        }

        /// <summary>
        /// The same well name and slot index identify the same row.
        /// </summary>
        public bool IsIdMatch(WellRow obj)
        {
            if (obj == null) return false;
            return this.Name == obj.Name && this.WellSlot.Index == obj.WellSlot.Index;
        }

        /// <summary>
        /// Math.Round rounds midpoints to even by default, so 0.125 becomes 0.12.
        /// </summary>
        protected double? Rounding2Digits(double? number)
        {
            return number.HasValue ? Math.Round((double)number, 2) : null;
        }

        protected double? Rounding7Digits(double? number)
        {
            return number.HasValue ? Math.Round((double)number, 7) : null;
        }

        /// <summary>
        /// Compares identity, exclusion, sample, most loaded series and the original Tm values.
        /// Calculated values such as Cq and the current Tm are not compared, and neither are
        /// AmplificationDeltaRnData and ResultTableData.
        /// </summary>
        public bool Equals(WellRow obj)
        {
            if (obj == null)
                return false;
            return this.SampleName == obj.SampleName &&
                this.Excluded == obj.Excluded &&
                this.ExperimentName == obj.ExperimentName &&
                this.WellSlot.Id == obj.WellSlot.Id &&
                this.ComponentPcrData.Equals(obj.ComponentPcrData) &&
                this.AmplificationRnData.Equals(obj.AmplificationRnData) &&
                this.MeltCurveData.Equals(obj.MeltCurveData) &&
                this.ComponentPcrMeltData.Equals(obj.ComponentPcrMeltData) &&
                this.RawMeltData.Equals(obj.RawMeltData) &&
                this.OriginalTm1.Equals(obj.OriginalTm1) &&
                this.OriginalTm2.Equals(obj.OriginalTm2) &&
                this.OriginalTm3.Equals(obj.OriginalTm3);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ExperimentName={0}, ", ExperimentName);
            sb.AppendFormat("WellName={0}, ", Name);
            sb.AppendFormat("Role={0}, ", WellSlot.AssayRole.ShortName);
            sb.AppendFormat("Excluded={0}, ", Excluded);
            sb.AppendFormat("SampleName={0}, ", SampleName);
            sb.AppendFormat("AssayName={0}, ", WellSlot.Assay.Name);
            sb.AppendFormat("Cq={0}, ", Cq);
            sb.AppendFormat("CqMean={0}, ", CqMean);
            sb.AppendFormat("CqStdDev={0}, ", CqStdDev);
            sb.AppendFormat("CqThreshold={0}, ", CqThreshold);
            sb.AppendFormat("BaselineStart={0}, ", BaselineStart);
            sb.AppendFormat("BaselineEnd={0}", BaselineEnd);
            return sb.ToString();
        }
    }
}
