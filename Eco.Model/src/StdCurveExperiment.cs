/*
 * Standard-curve experiment type. It supplies its type, its description and a fixed role list, and
 * creates the standard-curve column descriptor and well row for results. CanBeMasterPlate and
 * IsPlateControlAllow decide which plates and wells qualify, based on assay roles, quantities and
 * well state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Common;
using PlateLayoutTemplate;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class StdCurveExperiment : Experiment
    {
        /// <summary>
        /// Shared by every instance and returned as is from GetDefaultAssayRoles, so all callers
        /// get the same list object.
        /// </summary>
        private static readonly List<AssayRole> AssayRoles = new List<AssayRole>
        {
            AssayRole.UnknownRole,
            AssayRole.StandardRole,
            AssayRole.NegativeRole,
            AssayRole.PositiveRole,
            AssayRole.NTCRole
        };

        public StdCurveExperiment(IRowIdentifier rowIdentifier)
            : base(rowIdentifier)
        {

        }
        public override ExperimentType Type
        {
            get { return PlateLayoutTemplate.ExperimentType.StdCurve; }
        }

        public override int TmPeakListIdx
        {
            get { return 14; }
        }

        /// <summary>
        /// Needs standard slots with at least two distinct positive quantities. For example, 10, 10
        /// and 100 give {10, 100} and qualify, while all-10 quantities, or only zero and null ones,
        /// do not.
        /// </summary>
        public override bool CanBeMasterPlate()
        {
            var list = PlateLayout.Wells.SelectMany(well => well.WellSlots, (well, wellSlot) => new { well, wellSlot })
                        .Where(d => d.wellSlot.AssayRole.IsStandard && d.wellSlot.Quantity != null && d.wellSlot.Quantity.Value > 0)
                        .Select(d => d.wellSlot.Quantity.Value)
                        .ToList();
            var distinctQuantityValues = list.Distinct();

            return distinctQuantityValues.Count() > 1;
        }

        /// <summary>
        /// A well qualifies only if some slot has a standard, unknown or positive role and the well
        /// has a sample, is not already the plate control and is not excluded. A well with no slots
        /// is refused.
        /// </summary>
        public override bool IsPlateControlAllow(Well well)
        {
            if (well.WellSlots.Count > 0)
            {
                if (well.WellSlots.Any(slot => slot.AssayRole.IsStandard || slot.AssayRole.IsUnknown || slot.AssayRole.IsPositive))
                {
                    return well.Sample != null && !well.IsPlateControl && !well.Excluded;
                }
            }
            return false;
        }

        protected override WellColumnDescriptor CreateWellColumnDescriptor(Dictionary<string, int> columnDescriptors, object[] data)
        {
            return new StdCurveWellColumnDescriptor(columnDescriptors, data);
        }

        public override WellRow CreateWellRow(WellSlot wellSlot, int fileHandle)
        {
            return new StdCurveWellRow(wellSlot, fileHandle);
        }

        public override string TypeDescription
        {
            get { return "Standard Curve"; }
        }

        public override int GetNumberColorByItems()
        {
            return 2;
        }

        /// <summary>
        /// The controlTypes argument is not used; the fixed five-role list is returned.
        /// </summary>
        public override List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes)
        {
            return AssayRoles;
        }
    }
}
