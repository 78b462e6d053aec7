/*
 * Holds one well slot's curve: fluorescence values, matching x-axis ticks, an id and a display
 * colour. GetFluorescence reads the curve from a data file handle through DataInterface. For
 * signal data it picks the result by reporter, and for other types by slot index. It then sets
 * Xticks to melt temperatures for melt and HRM results, or to cycle numbers for the rest.
 * SetColorBy recolours the row from assay, marker, sample or control type, falling back to gray.
 * Equality and hashing both include Color, so recolouring changes them.
 */
using System;
using System.Drawing;
using System.Text;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class RowData
    {
        public WellSlot WellSlot { get; set; }

        public Int32 Id { get; set; }

        public Int32 Color { get; set; }

        public Double[] Fluorescences { get; set; }

        public Double[] Xticks { get; set; }

        /// <summary>
        /// Opaque light gray, used when no sample or call type supplies a colour.
        /// </summary>
        private static readonly Int32 GrayColor = System.Drawing.Color.FromArgb(255, 0xd3, 0xd3, 0xd3).ToArgb();

        public static RowData GetFluorescence(Int32 fileHandle, WellSlot wellSlot, enumResultType resultType)
        {
            Int32 cSteps = 0;
            Int32 cPoints = 0;
            var iWind = 0;
            var iType = 0;
            Double[] outList;
            Int32 iResultDataHandle;
            switch (resultType)
            {
                case enumResultType.ResultTypeSignalData: //For component PCR analysis
                    outList = GetFluorescenceDataForComponentPcr(fileHandle, wellSlot, resultType);
                    break;

                default:
                    // The slot index serves as the result index here. cPoints comes back through
                    // ref and sizes the buffer before the curve is read.
                    iResultDataHandle = DataInterface.zd_GetResultDetailsEx(fileHandle, wellSlot.Well.Index, resultType, wellSlot.Index, ref cSteps, ref iWind, ref iType, ref cPoints);
                    outList = new Double[cPoints];
                    DataInterface.zd_GetResultCurve(fileHandle, iResultDataHandle, outList, cPoints);
                    break;
            }

            var rd = new RowData(wellSlot, outList);
            // Melt and HRM curves are plotted against temperature, so their ticks are read back
            // from the file instead of being numbered.
            if (resultType == enumResultType.ResultTypeHrmCurve || resultType == enumResultType.ResultTypeMeltCurve)
            {
                rd.Xticks = GetMeltTemperatures(fileHandle, wellSlot.Well.Index, wellSlot.Index, resultType);
            }
            else 
            {
                AddCycleNumbersAsXticks(rd);
            }
            return rd;
        }

        /// <summary>
        /// Numbers the ticks from 1, one per fluorescence value. For example, 40 values give ticks
        /// 1 through 40, and an empty curve gives no ticks.
        /// </summary>
        private static void AddCycleNumbersAsXticks(RowData rowData)
        {
            var cPoints = rowData.Fluorescences.Length;
            rowData.Xticks = new Double[cPoints];
            for (var i = 1; i <= cPoints; i++)
            {
                rowData.Xticks[i - 1] = i;
            }
        }

        /// <summary>
        /// Walks the well's results of this type and returns the curve of the first one whose first
        /// lVals entry equals the assay's reporter. If none matches, an empty array is returned.
        /// </summary>
        private static Double[] GetFluorescenceDataForComponentPcr(Int32 fileHandle, WellSlot wellSlot, enumResultType resultType)
        {
            Int32 cSteps = 0;
            Int32 cPoints = 0;
            var iWind = 0;
            var iType = 0;
            var outList = new Double[0];

            var resultCount = DataInterface.zd_GetResultCount(fileHandle, wellSlot.Well.Index, resultType);
            for (var resultIndex = 0; resultIndex < resultCount; resultIndex++)
            {
                // The ref counts are shared across loop passes, and each call refreshes them for
                // the current result.
                var iResultDataHandle = DataInterface.zd_GetResultDetailsEx(fileHandle, wellSlot.Well.Index, resultType, resultIndex, ref cSteps, ref iWind, ref iType, ref cPoints);

                //// Check reporter
                var l_vals = new int[cSteps];
                DataInterface.zd_GetResult_lVals(fileHandle, iResultDataHandle, l_vals, cSteps);
                if (l_vals[0] == (int)wellSlot.Assay.Reporter)
                {
                    outList = new Double[cPoints];
                    DataInterface.zd_GetResultCurve(fileHandle, iResultDataHandle, outList, cPoints);
                    break;
                }
            }
            return outList;
        }

        /// <summary>
        /// Reads the curve once to get the fluorescence values, then passes them to the XY call,
        /// which fills the temperature array returned here. The fluorescence buffer is not
        /// returned.
        /// </summary>
        public static Double[] GetMeltTemperatures(Int32 fileHandle, Int32 wellIndex, Int32 wellSlotIndex, enumResultType resultType)
        {
            Int32 cSteps = 0;
            Int32 cPoints = 0;
            var iWind = 0;
            var iType = 0;

            var resultDataHandle = DataInterface.zd_GetResultDetailsEx(fileHandle, wellIndex, resultType, wellSlotIndex, ref cSteps, ref iWind, ref iType, ref cPoints);
            var fluoroData = new Double[cPoints];
            DataInterface.zd_GetResultCurve(fileHandle, resultDataHandle, fluoroData, cPoints);

            var temperatureData = new Double[cPoints];
            DataInterface.zd_GetResult_XY_Curve(fileHandle, resultDataHandle, temperatureData, fluoroData, cPoints);

            return temperatureData;
        }
        public RowData() { }

        /// <summary>
        /// Id and Color start from the well slot and its assay; SetColorBy can replace Color later.
        /// </summary>
        public RowData(WellSlot wellSlot, Double[] fluorescences)
        {
            this.WellSlot = wellSlot;
            Fluorescences = fluorescences;
            Id = wellSlot.Id;
            Color = wellSlot.Assay.Color;
        }

        /// <summary>
        /// Labels each value CycleN counting from 1, whatever the result type.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Id={0}, ", Id);
            sb.AppendFormat("WellName={0}, ", WellSlot.Well.Name);
            sb.AppendFormat("AssayIndex={0}, ", WellSlot.Assay.Index);
            sb.AppendFormat("Reporter={0}, ", WellSlot.Assay.Reporter);
            for (var i = 0; i < Fluorescences.Length; i++)
            {
                sb.AppendFormat("Cycle{0}={1}", (i + 1), Fluorescences[i]);
                if (i < Fluorescences.Length - 1) sb.Append(", ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hash combines id and color, which Equals also compares, so equal rows hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(Id * 397) ^ Color;
        }

        /// <summary>
        /// Assay uses the marker colour when a marker is set, else the assay colour. Sample uses
        /// gray when the well has no sample. ControlType prefers the slot's role when it is a
        /// ControlType, then the call type, then gray. Any other choice uses the assay colour.
        /// </summary>
        public void SetColorBy(ColorBy currentColorSelection)
        {
            switch (currentColorSelection)
            {
                case ColorBy.Assay:
                    Color = WellSlot.Assay.Marker == null ? WellSlot.Assay.Color : WellSlot.Assay.Marker.Color;
                    break;
                case ColorBy.Sample:
                    Color = WellSlot.Well.Sample == null
                                ? GrayColor
                                : WellSlot.Well.Sample.Color;
                    break;
                case ColorBy.ControlType:
                    var controlType = WellSlot.AssayRole as ControlType;
                    if (controlType != null)
                        Color = controlType.Color;
                    else
                        Color = WellSlot.CallType == null ? GrayColor : ((ControlType)WellSlot.CallType).Color;
                    break;
                default:
                    Color = WellSlot.Assay.Color;
                    break;
            }
        }

        public override bool Equals(object obj)
        {
            var rowData = obj as RowData;
            return rowData != null && Equals(rowData);
        }

        /// <summary>
        /// Rows match when their slot ids match and Id and Color are equal, so the same slot shown
        /// in two colours gives two unequal rows.
        /// </summary>
        public bool Equals(RowData obj)
        {
            return obj != null && WellSlot.IsIdMatch(obj.WellSlot) && Id == obj.Id && Color == obj.Color;
        }
    }
}
