using System.Collections.Generic;
using Eco.Model;

namespace EcoGraphLibrary
{
    // Mainly used so we can buffer the NotFound message. It's also used as a
    // basis to avoid filling views that have not been displayed with data
    // m_wellId2Series, m_series2WellId dictionaries are used so that we can
    // get an index for the series
    public class WellId2SubsetDictionary
    {
        private Dictionary<int, int> _wellId2Series;
        private Dictionary<int, int> _series2WellId;

        public static readonly int NotFound = -1;

        /// <summary>
        /// Series indices follow enumeration order from 0. A duplicate id throws from Add.
        /// </summary>
        public static WellId2SubsetDictionary CreateDictionary(IEnumerable<int> ids)
        {
            var dict = new WellId2SubsetDictionary();
            var index = 0;
            foreach (var id in ids)
            {
                dict._wellId2Series.Add(id, index);
                dict._series2WellId.Add(index, id);
                index++;
            }

            return dict;
        }

        /// <summary>
        /// Ids are taken in pairs, and both ids of a pair map to the same series. The reverse map
        /// keeps the first id of each pair, e.g. [7, 8, 9] gives 7→0, 8→0, 9→1, and 0→7, 1→9.
        /// </summary>
        public static WellId2SubsetDictionary CreateDictionaryForCluster(List<int> ids)
        {
            var dict = new WellId2SubsetDictionary();
            var index = 0;
            var oddEvenSwitchIndex = 1;
            foreach (var id in ids)
            {
                dict._wellId2Series.Add(id, index);
                if (!dict._series2WellId.ContainsKey(index))
                {
                    dict._series2WellId.Add(index, id);
                }
                if (oddEvenSwitchIndex % 2 == 0)
                {
                    index++;
                }

                oddEvenSwitchIndex++;
            }
            return dict;
        }

        public static WellId2SubsetDictionary CreateDictionary(IEnumerable<RowData> rows)
        {
            var dict = new WellId2SubsetDictionary();
            dict.AddItemCollections(rows);
            return dict;
        }

        public WellId2SubsetDictionary()
        {
            _wellId2Series = new Dictionary<int, int>();
            _series2WellId = new Dictionary<int, int>();
        }

        private void AddItemCollections(IEnumerable<RowData> rows)
        {
            _wellId2Series = new Dictionary<int, int>();
            _series2WellId = new Dictionary<int, int>();

            var index = 0;
            foreach (var row in rows)
            {
                // Rows with no fluorescence data get no series, so the series indices stay
                // contiguous over the rows that are plotted.
                if (row.Fluorescences.Length == 0)
                {
                    continue;
                }

                _wellId2Series.Add(row.Id, index);
                _series2WellId.Add(index, row.Id);
                index++;
            }
        }

        // How ProEssentials really wants to work with Pego - Series refers to
        //  the Subset in PeData. Appears NotFound should only be possible if
        // we have a wellId which has no curves
        public int MapWellToSeries(int wellId)
        {
            if (!_wellId2Series.ContainsKey(wellId))
            {
                return NotFound;
            }
            return _wellId2Series[wellId];
        }

        // How ProEssentials really wants to work with Pego - Series refers to
        // the Subset in PeData
        public int MapSeriesToWell(int series)
        {
            if (!_series2WellId.ContainsKey(series))
            {
                return NotFound;
            }
            return _series2WellId[series];
        }

        public IEnumerable<int> MapWellToSeries(IEnumerable<int> wellIds)
        {
            // A null input returns null, while MapSeriesToWell with a null input throws in its
            // foreach loop.
            if (wellIds == null)
            {
                return null;
            }

            var toRet = new System.Collections.ObjectModel.ObservableCollection<int>();
            foreach (var id in wellIds)
            {
                var val = MapWellToSeries(id);
                // Ids that are not found are dropped, so the result may be shorter than the input.
                if (val >= 0)
                {
                    toRet.Add(val);
                }
            }
            return toRet;
        }

        public IEnumerable<int> MapSeriesToWell(IEnumerable<int> series)
        {
            var toRet = new System.Collections.ObjectModel.ObservableCollection<int>();
            foreach (var s in series)
            {
                var val = MapSeriesToWell(s);
                if (val >= 0)
                {
                    toRet.Add(val);
                }
            }
            return toRet;
        }
    }
}
