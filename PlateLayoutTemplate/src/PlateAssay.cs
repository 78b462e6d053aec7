/*
 * Assay record of a plate layout, together with the quantity units an assay may use and the labels
 * those units are shown with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorroza.Enumerations;
using Eco.Common;
using System.Diagnostics.CodeAnalysis;


namespace PlateLayoutTemplate
{
    [Display("Assay")]
    public class PlateAssay : PlateBase
    {
        [Display("Assay Name")]
        public string Name { get; set; }
		
        public enumReporter Reporter { get; set; }
		
        public enumQuencher Quencher { get; set; }

        /// <summary>
        /// Unit is read and written only for StdCurve plates.
        /// </summary>
        [ApplyTo(ExperimentType.StdCurve)]
        public string Unit { get; set; }

		/// <summary>
		/// Packed ARGB value; it is exported as a quoted "r,g,b" and set on import by ColorHandler.
		/// </summary>
		public int Color {get;set;}
		
        public override string GetMessageHeader()
        {
            return string.Format("Assay \"{0}\"", Name);
        }

        private static readonly List<string> AvailableUnitTypes = new List<string>() {
            "copies",
            "copies/ul",
            "ng",
            "ng/ul",
            "pg",
            "pg/ul",
            "pM"
        };

        /// <summary>
        /// Matches the unit against AvailableUnitTypes, ignoring case, and returns its label.
        /// "NG/UL" becomes "ng/ul" and then "ng/µl", "pM" stays "pM", and an unknown or empty unit
        /// falls back to "copies". QuantityUnitHandler passes every imported Unit through this
        /// method.
        /// </summary>
        public static string GetEquivalentQuantityUnit(string quantityUnit)
        {
            quantityUnit = AvailableUnitTypes.FirstOrDefault(item => item.Equals(quantityUnit, StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrEmpty(quantityUnit))
            {
                return "copies";
            }

            if (!_quantityLabelLookup.ContainsKey(quantityUnit))
            {
                return quantityUnit;
            }

            return _quantityLabelLookup[quantityUnit];
        }

        //Lookup for displaying quantity unit label
        private static readonly Dictionary<string, string> _quantityLabelLookup = new Dictionary<string, string>
                                                                 {
                                                                     {"copies/ul", "copies/µl"},
                                                                     {"ng/ul", "ng/µl"},
                                                                     {"pg/ul", "pg/µl"}
                                                                 };

    }
}
