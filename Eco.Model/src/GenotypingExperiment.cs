/*
 * Specializes the experiment base for genotyping plates. It reports the genotyping type and
 * refuses master-plate use and plate controls. It builds a GenotypingWellRow for each well slot
 * and offers unknown and NTC as the starting assay roles. It produces no well column descriptor,
 * and WellTable.GetTmData returns before it would read TmPeakListIdx for a genotyping experiment.
 */
using System;
using System.Collections.Generic;
using Eco.Common;
using PlateLayoutTemplate;

namespace Eco.Model
{
    [Serializable]
    public class GenotypingExperiment : Experiment
    {
        #region Static Members
        /// <summary>
        /// Starting roles for every genotyping experiment; GetDefaultAssayRoles copies them and
        /// never changes this list.
        /// </summary>
        private static readonly List<AssayRole> AssayRoles = new List<AssayRole>
        {
            AssayRole.UnknownRole,
            AssayRole.NTCRole
        };

        #endregion

        #region Constructors

        public GenotypingExperiment(IRowIdentifier rowIdentifier)
            : base(rowIdentifier)
        {
        }

        #endregion

        #region Properties

        public override ExperimentType Type
        {
            get { return PlateLayoutTemplate.ExperimentType.Genotyping; }
        }

        public override int TmPeakListIdx
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region Methods

        public override bool CanBeMasterPlate()
        {
            return false;
        }

        public override bool IsPlateControlAllow(Well well)
        {
            return false;
        }

        /// <summary>
        /// Returns null whatever the input, so no column descriptor exists for genotyping rows.
        /// </summary>
        protected override WellColumnDescriptor CreateWellColumnDescriptor(Dictionary<string, int> columnDescriptors, object[] data)
        {
            return null;
        }

        public override WellRow CreateWellRow(WellSlot wellSlot, int fileHandle)
        {
            return new GenotypingWellRow(wellSlot, fileHandle);
        }

        public override string TypeDescription { get { return "Genotyping"; } }

        public override int GetNumberColorByItems()
        {
            return 3;
        }

        /// <summary>
        /// Returns a fresh list, so callers can change it without touching the shared defaults.
        /// Control types are appended after Unknown and NTC with no duplicate check; for example,
        /// passing NTC yields Unknown, NTC, NTC.
        /// </summary>
        public override List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes)
        {
            var assayRoles = new List<AssayRole>(AssayRoles);
            assayRoles.AddRange(controlTypes);
            return assayRoles;
        }

        #endregion

    }
}
