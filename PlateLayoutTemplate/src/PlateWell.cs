/*
 * One row of the well section, linking a well name to a sample name, an assay name and an assay
 * role.
 */
using System.Diagnostics.CodeAnalysis;
using Eco.Common;

namespace PlateLayoutTemplate
{
    [Display("Well")]
    public class PlateWell : PlateBase
    {
		[Display("Well Name")]
        public string WellName { get; set; }
		
		[Display("Sample Name")]
        public string SampleName { get; set; }
		
		[Display("Assay Name")]
        public string AssayName { get; set; }

		[Display("Assay Role")]
        public string AssayRole { get; set; }

        /// <summary>
        /// Present only in StdCurve sections; the value stays null when the imported cell is empty.
        /// </summary>
        [ApplyTo(ExperimentType.StdCurve)]
        public double? Quantity { get; set; }

        public override string GetMessageHeader()
        {
            return string.Format("Well \"{0}\"", WellName);
        }
    }
}
