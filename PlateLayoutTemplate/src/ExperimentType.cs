using Eco.Common;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// Experiment Type Enumeration.
    /// </summary>
    [Display("Experiment Type")]
    public enum ExperimentType
    {
        /// <summary>
        /// These strings are the exact text matched on import and written on export; renaming one
        /// breaks existing files.
        /// </summary>
        [EnumStringAttribute("Standard Curve")]
        StdCurve = 0,
        [EnumStringAttribute("Relative Quantification")]
        RQ = 1,
        [EnumStringAttribute("High Resolution Melt")]
        HRM = 2,
        [EnumStringAttribute("Genotyping")]
        Genotyping = 3,
        /// <summary>
        /// No experiment type; no run has it.
        /// </summary>
        Empty = 4,
    }
}
