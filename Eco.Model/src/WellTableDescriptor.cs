/*
 * Fetches the analysis well table through the data interface and indexes its columns by name, then
 * returns a copy of the row for a given well slot. Build instances with GetWellTableDescriptor,
 * which fills both the raw table and the name-to-column map that LoadData depends on.
 */
using System;
using System.Collections.Generic;

namespace Eco.Model
{
    [Serializable]
    public class WellTableDescriptor
    {
        [NonSerialized]
        private const string WellId = "Well ID";
        [NonSerialized]
        private const string AssayId = "Assay ID";
        [NonSerialized]
        private const int ColumnIdx = 0;
        [NonSerialized]
        private const int ColumnNameIdx = 2;
        /// <summary>
        /// The table itself is not serialized; only ColumnDescriptors travel with the object, so
        /// LoadData needs a freshly fetched instance.
        /// </summary>
        [NonSerialized]
        private object[,] _data;
        
        private object[,] Data { get { return _data; } }

        public Dictionary<String, int> ColumnDescriptors { get; set; }

        public static WellTableDescriptor GetWellTableDescriptor(int fileHandle)
        {
            var wellTable = new WellTableDescriptor();
            int columns = 3;
            Array columnDescriptorCache = null;
            DataInterface.zd_GetWellTableResult(fileHandle, -1, -1, ref columns, ref columnDescriptorCache, ref wellTable._data);
            wellTable.ColumnDescriptors = CreateColumnDescriptorDictionary(columnDescriptorCache);
            return wellTable;
        }

        /// <summary>
        /// Each descriptor row holds the column index at position 0 and the column name at position
        /// 2. A repeated name makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, int> CreateColumnDescriptorDictionary(Array columnDescriptionCache)
        {
            var columnDescriptors = new Dictionary<string, int>();
            for (int index = 0; index < columnDescriptionCache.GetLength(0); index++)
                columnDescriptors.Add(
                    (string)columnDescriptionCache.GetValue(index, ColumnNameIdx),
                    (int)columnDescriptionCache.GetValue(index, ColumnIdx));
            return columnDescriptors;
        }

        /// <summary>
        /// Finds the first row whose "Well ID" and "Assay ID" columns equal the slot's well and
        /// assay indexes, and copies all of its columns. Returns null when no row matches. Both
        /// names must be in the map, or the lookup throws.
        /// </summary>
        public object[] LoadData(WellSlot wellSlot)
        {
            object[] columnData = null;
            for (int row = 0; row < Data.GetLength(0); row++)
            {
                if ((int)Data[row, WellIdx] == wellSlot.Well.Index && (int)Data[row, AssayIdx] == wellSlot.Assay.Index)
                {
                    int columns = Data.GetLength(1);
                    columnData = new object[columns];
                    for (int column = 0; column < columns; column++)
                        columnData[column] = Data[row, column];
                    break;
                }
            }
            return columnData;
        }

        private int WellIdx { get { return ColumnDescriptors[WellId]; } }
        private int AssayIdx { get { return ColumnDescriptors[AssayId]; } }
    }
}
