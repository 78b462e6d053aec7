/*
 * Groups well rows into technical replicates, meaning rows from the same sample that target the
 * same assays. ExtractReplicates keeps the rows of one plexity and gives each row to the first
 * existing replicate that accepts it; if none accepts it, the row starts a new replicate. Inside a
 * replicate, rows are bucketed by an assay key built from the assay name, the role, a standard's
 * quantity and a genotyping base name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Model.Messages;

namespace Eco.Model.Analysis
{
    [Serializable]
    public class TechnicalReplicate
    {
        private const string Colon = ":";
        private readonly string _sample;
        private readonly IList<string> _assays;
        private readonly Dictionary<string, IList<WellRow>> _groupedWellRows;
        private readonly bool _singlePlexed;
        private readonly bool _isNtcSample;

        public string Sample
        {
            get { return _sample; }
        }

        public IList<string> Assays
        {
            get { return _assays; }
        }

        public bool SinglePlexed
        {
            get { return _singlePlexed; }
        }

        public Dictionary<string, IList<WellRow>> GroupedWellRows
        {
            get { return _groupedWellRows; }
        }

        public override string ToString()
        {
            string str = _sample + Colon;
            return _assays.Aggregate(str, (current, assay) => current + assay + " ");
        }

        private TechnicalReplicate(WellRow row, bool isSinglePlex)
        {
            _singlePlexed = isSinglePlex;
            _sample = row.SampleName ?? String.Empty;
            _groupedWellRows = new Dictionary<string, IList<WellRow>>();
            // A multiplex replicate takes its assay list from every slot of its first well, sorted
            // and pre-bucketed. A single-plex replicate starts empty and gains keys as rows are
            // added.
            _assays = _singlePlexed ? new List<string>() : GetAllMatchingAssays(row.WellSlot.Well);
            // A replicate counts as NTC when its sample name, ignoring surrounding spaces, is
            // "NTC" or when its first row has the NTC role.
            _isNtcSample = _sample.Trim() == "NTC" || row.WellSlot.AssayRole.IsNTC;
            if (!_singlePlexed)
                foreach (string assay in _assays)
                    _groupedWellRows.Add(assay, new List<WellRow>());
            AddWellRow(row);
        }

        public static string Hyphen = "-";

        private void AddWellRow(WellRow row)
        {
            // Unknown keys are appended, so in an Rq experiment a single-plex replicate can
            // collect several assays for one sample.
            string key = GetWellSlotAssayKey(row.WellSlot);
            if (!_assays.Contains(key))
            {
                _assays.Add(key);
                _groupedWellRows.Add(key, new List<WellRow>());
            }
            _groupedWellRows[key].Add(row);
        }

        private static bool BelongToSinglePlexWell(WellRow row)
        {
            return !row.WellSlot.Well.IsMultiplex;
        }

        /// <summary>
        /// The comparison is positional, so both lists must be sorted and of equal length.
        /// GetAllMatchingAssays sorts its result, and multiplex replicates keep that order.
        /// </summary>
        private bool WellContainSameAssays(Well well)
        {
            IList<string> mainAssays = Assays;
            IList<string> assayOneAssays = GetAllMatchingAssays(well);
            var sameAssays = assayOneAssays.Count() == mainAssays.Count();
            for (int index = 0; index < assayOneAssays.Count() && sameAssays; index++)
            {
                if (assayOneAssays[index] != mainAssays[index])
                    sameAssays = false;
            }
            return sameAssays;
        }

        /// <summary>
        /// A null sample name counts as empty. In Rq experiments a single-plex row joins any
        /// replicate with the same sample; otherwise it joins only one whose single assay key
        /// matches its own. A multiplex row needs the same sorted assay set in its well.
        /// </summary>
        private bool ShouldContain(WellRow row)
        {
            if (_singlePlexed)
                return (row.SampleName ?? String.Empty) == _sample &&(row.WellSlot.Experiment.IsRq || ComparesToAssay(row));
            return (row.SampleName ?? String.Empty) == _sample && WellContainSameAssays(row.WellSlot.Well);
        }

        /// <summary>
        /// ToString yields "sample:key1 key2 ". After trimming, this matches only when the
        /// replicate holds exactly one key equal to the row's, for example "S1:A-Std-5000".
        /// </summary>
        public bool ComparesToAssay(WellRow row)
        {
            var assayString = row.SampleName + ":" + GetWellSlotAssayKey(row.WellSlot);
            var mySelfString = ToString();
            var sameAssay = mySelfString.Trim() == assayString.Trim();
            return sameAssay;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var otherTechReplicate = obj as TechnicalReplicate;
            if (otherTechReplicate == null)
                return false;
            return otherTechReplicate._sample == _sample && otherTechReplicate._assays.Equals(_assays) && otherTechReplicate._singlePlexed == _singlePlexed;
        }

        private static IList<string> GetAllMatchingAssays(Well well)
        {
            var assays = well.WellSlots.Select(wellSlot => GetWellSlotAssayKey(wellSlot)).ToList();
            assays.Sort();
            return assays;
        }

        private static string GetWellSlotAssayKey(WellSlot slot)
        {
            // Outside Rq experiments the key includes the role name. Standards then add their
            // quantity and genotyping adds the base name, so assay "A" with role name "Std" and
            // quantity 5000 gives "A-Std-5000".
            string assayKey = slot.Assay.Name + (slot.Experiment.IsRq ? String.Empty : Hyphen + (slot.AssayRole.Name));
            if (slot.AssayRole.IsStandard)
                assayKey = assayKey + Hyphen + slot.Quantity;
            if (slot.Experiment.IsGenoTyping)
                assayKey = assayKey + Hyphen + slot.Assay.BaseName;
            return assayKey;
        }

        private static IEnumerable<WellRow> GetSpecifiedPlexedWellRows(IEnumerable<WellRow> wellRows, bool singlePlexed)
        {
            return wellRows.Where(row => BelongToSinglePlexWell(row) == singlePlexed);
        }

        public static IList<TechnicalReplicate> ExtractReplicates(IEnumerable<WellRow> wellRows, Well.Plexity plexity)
        {
            var singlePlex = plexity == Well.Plexity.Single;
            IList<TechnicalReplicate> techReplicates = new List<TechnicalReplicate>();
            IEnumerable<WellRow> specifiedRows = GetSpecifiedPlexedWellRows(wellRows, singlePlex);

            // Each row scans every replicate found so far, and the first one that accepts it takes
            // it.
            foreach (WellRow row in specifiedRows)
            {
                bool found = false;
                foreach (var techReplicate in techReplicates)
                {
                    if (techReplicate.ShouldContain(row))
                    {
                        techReplicate.AddWellRow(row);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    var newTechReplicate = new TechnicalReplicate(row, singlePlex);
                    techReplicates.Add(newTechReplicate);
                }
            }
            return techReplicates;
        }

        public bool IsNtcSample
        {
            get { return _isNtcSample; }
        }

        /// <summary>
        /// This filter relies on the NTC flag, which is fixed at construction from the replicate's
        /// first row.
        /// </summary>
        public static IList<TechnicalReplicate> GetAllNonNtcReplicates(IEnumerable<TechnicalReplicate> replicates)
        {
            return replicates.Where(replicate => !replicate.IsNtcSample).ToList();
        }
    }
}
