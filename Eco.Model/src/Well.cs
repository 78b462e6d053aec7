/*
 * Models one plate well: its position name and index, sample, assay slots, and its exclusion,
 * reference and plate-control flags, with change notifications on most properties. AssignAssay,
 * AssignMarker and their Deassign counterparts manage the slot list, cap the number of assays and
 * keep slots ordered by assay index. Exclusion goes through one helper that also clears the
 * control and reference flags and sends a RenderWell message, and each change is logged. The
 * Experiment reference is not serialized and must be set before IsMultiplex or CheckDyeConflict is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.Common;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class Well : NotificationObject, IEqual<Well>, IEqual2<Well>
    {
        private const string Dash = " - ";

        public string Name { get; set; }
        public int Index { get; set; }

        private bool _isPlateControl;
        private bool _excluded;

        public bool Excluded
        {
            get
            {
                return _excluded;
            }
            set
            {
                if (_excluded != value)
                {
                    _excluded = value;
                    RaisePropertyChanged(() => Excluded);
                }
            }
        }

        private bool _isReference;
        /// <summary>
        /// Unlike Excluded, this setter notifies even when the value is unchanged.
        /// </summary>
        public bool IsReference
        {
            get
            {
                return _isReference;
            }
            set
            {
                _isReference = value;
                RaisePropertyChanged(() => IsReference);
            }
        }

        private Sample _sample;
        public Sample Sample
        {
            get { return _sample; }
            set
            {
                _sample = value;
                RaisePropertyChanged(() => Sample);
            }
        }

        public IList<WellSlot> WellSlots { get; set; }
        public WellSlot RoxWellSlot { get; set; }
        /// <summary>
        /// Returns a new list ordered by assay index on each read and leaves WellSlots itself
        /// untouched.
        /// </summary>
        public IList<WellSlot> SortedWellSlots
        {
            get
            {
                return WellSlots.OrderBy(slot => slot.Assay.Index).ToList();
            }
        }

        public bool IsPlateControl
        {
            get
            {
                return _isPlateControl;
            }
            set
            {
                _isPlateControl = value;
                RaisePropertyChanged(() => IsPlateControl);
            }
        }

        /// <summary>
        /// Compares slots pairwise in assay-index order: assay name, role, the sample name of each
        /// slot's well and, for standards, quantity. Returns false whenever this well is excluded;
        /// the other well's exclusion is not checked.
        /// </summary>
        public bool IsSimilar(Well well)
        {
            var currentSlots = SortedWellSlots;
            var slots = well.SortedWellSlots;

            if (Excluded || currentSlots.Count() != slots.Count())
            {
                return false;
            }

            for (int i = 0; i < currentSlots.Count(); i++)
            {
                if ((currentSlots[i].Assay.Name != slots[i].Assay.Name)
                    || (currentSlots[i].AssayRole != slots[i].AssayRole) || (!IsSameSample(currentSlots[i].Well, slots[i].Well))
                    || (!IsSameQuantity(currentSlots[i], slots[i])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Needs Experiment set; a well with two or more slots is multiplex only outside genotyping
        /// experiments.
        /// </summary>
        public bool IsMultiplex
        {
            get
            {
                return !Experiment.IsGenoTyping && WellSlots.Count > 1;
            }
        }

        /// <summary>
        /// Quantities matter only when the second slot's role is a standard: null and null match,
        /// but 10 and null do not.
        /// </summary>
        private static bool IsSameQuantity(WellSlot slots2, WellSlot slots1)
        {
            if (slots1.AssayRole.IsStandard && (slots1.Quantity != slots2.Quantity || slots1.Quantity.HasValue != slots2.Quantity.HasValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two wells without samples count as the same; otherwise samples are matched by name only.
        /// </summary>
        private bool IsSameSample(Well well1, Well well2)
        {
            if (well1.Sample == null && well2.Sample == null)
            {
                return true;
            }
            if (well1.Sample == null || well2.Sample == null)
            {
                return false;
            }
            return well1.Sample.Name.Equals(well2.Sample.Name);
        }

        /// <summary>
        /// Unlike Sample.IsSelected, setting this sends no message and raises no notification, and
        /// it is not serialized.
        /// </summary>
        [NonSerialized]
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        /// <summary>
        /// A well is empty only when it has no sample and no slots; WellSlots must not be null.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (Sample == null) && (WellSlots.Count == 0);
            }
        }

        [NonSerialized]
        private Experiment _experiment;
        public Experiment Experiment
        {
            get
            {
                return _experiment;
            }
            set
            {
                _experiment = value;
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(Well));

        public Well()
        {
        }

        /// <summary>
        /// Experiment, name and index are set before WellSlot.GetWellSlots receives this well, so
        /// the slots are built against a well that already carries them. Setters raise
        /// notifications as values are copied.
        /// </summary>
        public Well(Experiment experiment, Lorroza.Structs.zd_Well zdWell, IList<Assay> assays, IList<Sample> samples, int index)
        {
            Experiment = experiment;
            Name = GetName(index);
            Index = index;
            Excluded = zdWell.m_bOmitWell;
            IsReference = zdWell.m_bReferenceWell;
            Sample = zdWell.m_SampleId == -1 ? null : samples[zdWell.m_SampleId];  //to handle blank well, which has zdWell.m_SampleId = -1
            WellSlots = WellSlot.GetWellSlots(experiment, this, zdWell, assays);
        }

        /// <summary>
        /// Public and mutable; AssignAssay reads it for both its normal limit and its ROX limit.
        /// </summary>
        public static int MaxWellSlots = 4;

        /// <summary>
        /// The row letter comes from index / MaxWellColumns and the column digit from 1 + index %
        /// MaxWellColumns; with 8 columns, index 10 gives "B3".
        /// </summary>
        public static string GetName(int index)
        {
            return new string(new char[] { (char)('A' + index / Properties.Settings.Default.MaxWellColumns), (char)('1' + index % Properties.Settings.Default.MaxWellColumns) });
        }

        /// <summary>
        /// Single-well variant that logs the one well's name.
        /// </summary>
        public static void ExcludeWell(Well well, bool excluded)
        {
            ExcludeIndividualWell(well, excluded);
            _log.DebugFormat("{0} {1} well", excluded ? "Excluded" : "Included", well.Name);
        }

        /// <summary>
        /// Each well is updated and messaged separately, then one log entry lists all the names,
        /// such as "Excluded A1, A2 well".
        /// </summary>
        public static void ExcludeWells(IList<Well> selectedWells, bool excluded)
        {
            foreach (var well in selectedWells)
            {
                ExcludeIndividualWell(well, excluded);
            }

            string wellNames = string.Join(", ", selectedWells.Select(item => item.Name));
            _log.DebugFormat("{0} {1} well", excluded ? "Excluded" : "Included", wellNames);
        }

        /// <summary>
        /// An excluded well loses its plate-control and reference roles, and including it again
        /// does not restore them. The RenderWell message is sent even if Excluded already had the
        /// requested value.
        /// </summary>
        private static void ExcludeIndividualWell(Well well, bool excluded)
        {
            well.Excluded = excluded;
            if (excluded)
            {
                well.IsPlateControl = false;
                well.IsReference = false;
            }
            Messenger.Default.Send(new RenderWell(well));
        }

        private bool _hasDyeConflict;
        public bool HasDyeConflict
        {
            get { return _hasDyeConflict; }
            set
            {
                if (_hasDyeConflict != value)
                {
                    _hasDyeConflict = value;
                    RaisePropertyChanged(() => HasDyeConflict);
                }
            }
        }

        /// <summary>
        /// Checks each pair of assays once, so three slots give pairs (0,1), (0,2) and (1,2), and
        /// stops at the first conflict. Without a conflict the flag is true only when ROX
        /// normalization is on and some assay uses the ROX reporter, so every call reassigns the
        /// flag.
        /// </summary>
        public void CheckDyeConflict()
        {
            for (int i = 0; i < WellSlots.Count; i++)
            {
                for (int j = i + 1; j < WellSlots.Count; j++)
                {
                    if (WellSlots[i].Assay.HasDyeConflict(WellSlots[j].Assay))
                    {
                        HasDyeConflict = true;
                        return;
                    }
                }
            }
            HasDyeConflict = Experiment.HasRoxNormalization & WellSlots.Any(wellslot => wellslot.Assay.Reporter == enumReporter.ROX);
        }

        /// <summary>
        /// Matches wells by Name only; null never matches.
        /// </summary>
        public bool IsIdMatch(Well obj)
        {
            if (obj != null)
            {
                return Name == obj.Name;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares position, flags, sample name, slots and exclusion, plus the experiment name
        /// unless this well has no experiment. obj must not be null, nor obj.Experiment when this
        /// well has an experiment.
        /// </summary>
        public bool Equals(Well obj)
        {
            var isExperimentEmptyOrSame = Experiment == null || Experiment.Name == obj.Experiment.Name;
            return (Name == obj.Name) && (Index == obj.Index)
                    && (IsReference == obj.IsReference) && (IsPlateControl == obj.IsPlateControl)
                    && IsSameSample(obj.Sample) && ObjectUtility.Compare(WellSlots, obj.WellSlots)
                    && (Excluded == obj.Excluded) && isExperimentEmptyOrSame;
        }

        /// <summary>
        /// Looser than Equals: it handles null, ignores exclusion and experiment, and compares
        /// slots with ObjectUtility.Compare2.
        /// </summary>
        public bool Equals2(Well obj)
        {
            if (obj == null)
            {
                return false;
            }
            return (Name == obj.Name) && (Index == obj.Index)
                && (IsReference == obj.IsReference) && (IsPlateControl == obj.IsPlateControl)
                && IsSameSample(obj.Sample) && ObjectUtility.Compare2(WellSlots, obj.WellSlots);
        }

        /// <summary>
        /// Two missing samples count as a match; otherwise both must exist and have equal names.
        /// </summary>
        private bool IsSameSample(Sample sample)
        {
            if (Sample == null && sample == null)
            {
                return true;
            }
            return Sample != null && sample != null && Sample.Name == sample.Name;
        }

        /// <summary>
        /// Produces text such as "WellName=A1, Index=0, Excluded=False, IsReference=False,
        /// IsPlateControl=False", followed by each slot and then the sample, comma separated.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendFormat("WellName={0}, ", Name);
            text.AppendFormat("Index={0}, ", Index);
            text.AppendFormat("Excluded={0}, ", Excluded);
            text.AppendFormat("IsReference={0}, ", IsReference);
            text.AppendFormat("IsPlateControl={0}", IsPlateControl);

            foreach (WellSlot wellSlot in WellSlots)
            {
                text.AppendFormat(", {0}", wellSlot);
            }

            if (Sample != null)
            {
                text.AppendFormat(", {0}", Sample);
            }
            return text.ToString();
        }

        /// <summary>
        /// A duplicate assay name is skipped silently, while capacity problems add a message to
        /// errorMessages and leave the slots unchanged. With ROX normalization the limit is
        /// MaxWellSlots - 1, so with the default of 4 a fourth assay is refused. The new slot gets
        /// the current count as its Index, then the list is replaced by a copy sorted by assay
        /// index, so slot Index values keep insertion order.
        /// </summary>
        public void AssignAssay(Experiment experiment, Assay assay, AssayRole assayRole, List<string> errorMessages)
        {
            if (WellSlots.Any(item => item.Assay.Name == assay.Name))
            {
                return;
            }
            if (WellSlots.Count == MaxWellSlots)
            {
                errorMessages.Add(string.Format("The maximum number of Assays per well is {0}. Could not add {1} to one or more wells.", MaxWellSlots, assay.Name));
                return;
            }
            if (experiment.HasRoxNormalization && WellSlots.Count == MaxWellSlots - 1)
            {
                errorMessages.Add(string.Format("For ROX enabled study, the maximum number of Assays per well is {0}. Could not add {1} to one or more wells.", MaxWellSlots - 1, assay.Name));
                return;
            }
            WellSlots.Add(new WellSlot(experiment, this, assay, assayRole, WellSlots.Count));
            WellSlots = WellSlots.OrderBy(wellSlot => wellSlot.Assay.Index).ToList();
        }

        /// <summary>
        /// An empty well gets two slots, one per allele, at indexes 0 and 1. Otherwise the first
        /// two slots are overwritten in place with the marker's alleles and role, so a non-empty
        /// well must hold at least two slots.
        /// </summary>
        public void AssignMarker(Experiment experiment, Marker marker, AssayRole assayRole)
        {
            if (WellSlots.Count == 0)
            {
                WellSlots.Add(new WellSlot(experiment, this, marker.Allele1, assayRole, 0));
                WellSlots.Add(new WellSlot(experiment, this, marker.Allele2, assayRole, 1));
                WellSlots = WellSlots.OrderBy(wellSlot => wellSlot.Assay.Index).ToList();
                return;
            }

            WellSlots[0].AssayRole = WellSlots[1].AssayRole = assayRole;
            WellSlots[0].Assay = marker.Allele1;
            WellSlots[1].Assay = marker.Allele2;
        }

        /// <summary>
        /// Removes the slot with the assay's name, if there is one, and renumbers the rest from 0
        /// in list order: indexes 0, 1, 2 with slot 1 removed become 0, 1.
        /// </summary>
        public void DeassignAssay(Assay assay)
        {
            WellSlot wellSlotMatch = WellSlots.FirstOrDefault(item => item.Assay.Name == assay.Name);
            if (wellSlotMatch == null)
            {
                return;
            }
            WellSlots.Remove(wellSlotMatch);
            ReassignWellSlotIndexes();
        }

        /// <summary>
        /// Finding the first allele is enough to clear every slot, including any other assays the
        /// well held.
        /// </summary>
        public void DeassignMarker(Marker marker)
        {
            var wellSlotMatch = WellSlots.FirstOrDefault(item => item.Assay.Name == marker.Allele1.Name);
            if (wellSlotMatch == null)
            {
                return;
            }
            WellSlots.Clear();
        }

        private void ReassignWellSlotIndexes()
        {
            var index = 0;
            foreach (var wellSlot in WellSlots)
            {
                wellSlot.Index = index++;
            }
        }

        /// <summary>
        /// Resets the content but keeps Name, Index, Experiment and RoxWellSlot; WellSlots gets a
        /// fresh list.
        /// </summary>
        public void Clear()
        {
            Excluded = false;
            HasDyeConflict = false;
            IsPlateControl = false;
            IsReference = false;
            Sample = null;
            WellSlots = new List<WellSlot>();
        }

        public enum Plexity
        {
            Single,
            Multi
        }

        /// <summary>
        /// False for excluded wells, for wells without slots and for any well with an NTC slot.
        /// </summary>
        public bool IsReferenceAllowed
        {
            get
            {
                if (Excluded || !WellSlots.Any())
                {
                    return false;
                }

                return WellSlots.All(slot => slot.AssayRole != AssayRole.NTCRole);
            }
        }

        /// <summary>
        /// Builds the name from Index rather than Name, adding " - " and the sample name when
        /// present, giving for example "B3 - S12".
        /// </summary>
        public string ReferenceName
        {
            get
            {
                return GetName(Index) + (Sample != null ? Dash + Sample.Name : string.Empty);
            }
        }

        /// <summary>
        /// Replaces RoxWellSlot with a new slot bound to this well and its experiment. The slot is
        /// not added to WellSlots, so it does not count toward assay limits or comparisons.
        /// </summary>
        public WellSlot CreateRoxWellSlot()
        {
            RoxWellSlot = new WellSlot
            {
                Assay = new Assay { Name = "ROX", Reporter = enumReporter.ROX},
                Experiment = Experiment,
                Well = this,
            };
            return RoxWellSlot;
        }

        /// <summary>
        /// Allowed only for wells that are not excluded and have at least one unknown-role slot.
        /// </summary>
        public bool CanManualCall
        {
            get
            {
                if (Excluded)
                {
                    return false;
                }

                return WellSlots.Any(wellSlot => wellSlot.AssayRole == AssayRole.UnknownRole);
            }
        }
    }
}
