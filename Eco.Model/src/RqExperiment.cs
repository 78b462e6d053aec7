/*
 * Relative-quantification experiment type: it reports a fixed type and description, may serve as a
 * master plate, supplies RQ-specific column descriptors and well rows, and decides which wells may
 * become plate controls. Its default assay roles come from one shared static list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PlateLayoutTemplate;

namespace Eco.Model
{
    [Serializable]
    public class RqExperiment : Experiment
    {
        /// <summary>
        /// Shared by every instance and returned directly from GetDefaultAssayRoles, so a caller
        /// that modifies the returned list changes it for all RQ experiments.
        /// </summary>
        private static readonly List<AssayRole> AssayRoles = new List<AssayRole>
              {
                  AssayRole.UnknownRole,
                  AssayRole.NegativeRole,
                  AssayRole.PositiveRole,
                  AssayRole.NTCRole,
              };

        public RqExperiment(IRowIdentifier rowIdentifier)
            : base(rowIdentifier)
        {

        }

        public bool IsSingleplexMethod { get; set; }

        public override ExperimentType Type
        {
            get { return PlateLayoutTemplate.ExperimentType.RQ; }
        }

        public override int TmPeakListIdx
        {
            get 
            {
                return 19;
            }
        }

        public override bool CanBeMasterPlate()
        {
            return true;
        }

        public override bool IsPlateControlAllow(Well well)
        {
            // A well qualifies only if it has at least one slot with an unknown or positive role,
            // has a sample, is not already a plate control and is not excluded; a well with no
            // slots is rejected. For example, an excluded unknown well with a sample returns
            // false.
            if (well.WellSlots.Count > 0)
            {
                if (well.WellSlots.Any(slot => slot.AssayRole.IsUnknown || slot.AssayRole.IsPositive) &&
                    well.Sample != null &&
#region Special Modification
                    ! well.IsPlateControl)
#endregion Special Modification
                {
                    return ! well.Excluded;
                }
            }

            return false;
        }

        protected override WellColumnDescriptor CreateWellColumnDescriptor(Dictionary<string, int> columnDescriptors, object[] data)
        {
            return new RqWellColumnDescriptor(columnDescriptors, data);
        }

        public override WellRow CreateWellRow(WellSlot wellSlot, int fileHandle)
        {
            return new RqWellRow(wellSlot, fileHandle);
        }

        public override string TypeDescription
        {
            get
            {
                return "Relative Quantification";
            }
        }

        /// <summary>
        /// Gets the number of color by items.
        /// </summary>
        /// <returns></returns>
        public override int GetNumberColorByItems()
        {
            return 2; // None, Sample
        }

        /// <summary>
        /// Gets the default assay roles.
        /// </summary>
        /// <param name="controlTypes">The control list items.</param>
        /// <returns></returns>
        public override List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes)
        {
            // The controlTypes argument is ignored, and the same four roles are returned every
            // time.
            return AssayRoles;
        }

        #region Special Modification
        public bool HasNoSampleAssigned
        {
            // All returns true on an empty well collection, so a layout with no wells counts as
            // having no samples and no assays.
            get { return PlateLayout.Wells.All(well => well.Sample == null); }
        }

        public bool HasNoAssayAssigned
        {
            get { return PlateLayout.Wells.All(well => well.WellSlots.Count == 0); }
        }
        #endregion
    }
}
