/*
 * Specialises Experiment for high resolution melt with a fixed type and description, a SYBR
 * reporter with no quencher and three colours per item. Its wells are HrmWellRow rows, it cannot
 * be a master plate, it allows no plate controls and it builds no well column descriptor. Its two
 * static properties hold the derivative melt temperature range that HrmSetting validation checks
 * against.
 */
using System.Collections.Generic;
using Eco.Model.AnalysisSettings;
using PlateLayoutTemplate;
using Lorroza.Enumerations;

namespace Eco.Model
{
    /// <summary>
    /// The experiment for HRM 
    /// </summary>
    [System.Serializable]
    public class HrmExperiment : Experiment
    {
        public HrmExperiment(IRowIdentifier rowIdentifier)
           : base(rowIdentifier)
        {
        }

        public override ExperimentType Type { get { return PlateLayoutTemplate.ExperimentType.HRM; } }

        public override int TmPeakListIdx { get { return 12; } }

        /// <summary>
        /// can the current experiment be used as master plate 
        /// </summary>
        public override bool CanBeMasterPlate()
        {
            return false; 
        }

        public override bool IsPlateControlAllow(Well well)
        {
            return false;
        }

        protected override WellColumnDescriptor CreateWellColumnDescriptor(Dictionary<string, int> columnDescriptors, object[] data)
        {
            return null;
        }

        public override WellRow CreateWellRow(WellSlot wellSlot, int fileHandle)
        {
            return new HrmWellRow(wellSlot, fileHandle);
        }

        public override string TypeDescription
        {
            get { return "High Resolution Melt"; }
        }

        public override enumReporter DefaultReporter { get { return enumReporter.SYBR; } }

        public override enumQuencher DefaultQuencher { get { return enumQuencher.NoQuencher; } }

        /// <summary>
        /// Static, so one range is shared by every HRM experiment and setting in the process.
        /// </summary>
        public static double DerivativeMeltStart { get; set; }

        public static double DerivativeMeltEnd { get; set; }

        public override int GetNumberColorByItems()
        {
            return 3;
        }
        private static readonly List<AssayRole> AssayRoles = new List<AssayRole> { AssayRole.UnknownRole, AssayRole.NTCRole };
        /// <summary>
        /// Copies the static list before adding the given control types, so the shared defaults
        /// stay unknown and NTC only.
        /// </summary>
        public override List<AssayRole> GetDefaultAssayRoles(IEnumerable<AssayRole> controlTypes)
        {
            var allRoles = new List<AssayRole>(AssayRoles);
            allRoles.AddRange(controlTypes);
            return allRoles;
        }

    }
}
