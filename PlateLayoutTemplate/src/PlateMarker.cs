using Lorroza.Enumerations;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// A Marker Assay in the PlateTemplate. 
    /// 
    /// Derived from <see cref="PlateLayoutTemplate.PlateBase"/>.
    /// </summary>
    [Display("Assay")]
    public class PlateMarker : PlateBase
    {
        /// <summary>
        /// Gets or sets the assay name.
        /// </summary>
        /// <value>The name.</value>
        [Display("Assay Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the allele1 base.
        /// </summary>
        /// <value>The allele1 base.</value>
        [Display("Allele 1 Base")]
        public string Allele1Base { get; set; }

        /// <summary>
        /// Gets or sets the reporter1.
        /// </summary>
        /// <value>The reporter1.</value>
        [Display("Reporter 1")]
        public enumReporter Reporter1 { get; set; }

        /// <summary>
        /// Gets or sets the quencher1.
        /// </summary>
        /// <value>The quencher1.</value>
        [Display("Quencher 1")]
        public enumQuencher Quencher1 { get; set; }

        /// <summary>
        /// Gets or sets the allele2 base.
        /// </summary>
        /// <value>The allele2 base.</value>
        [Display("Allele 2 Base")]
        public string Allele2Base { get; set; }

        /// <summary>
        /// Gets or sets the reporter2.
        /// </summary>
        /// <value>The reporter2.</value>
        [Display("Reporter 2")]
        public enumReporter Reporter2 { get; set; }

        /// <summary>
        /// Gets or sets the quencher2.
        /// </summary>
        /// <value>The quencher2.</value>
        [Display("Quencher 2")]
        public enumQuencher Quencher2 { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public int Color { get; set; }

        /// <summary>
        /// GetMessageHeader
        /// </summary>
        /// <returns>Header as a string</returns>
        public override string GetMessageHeader()
        {
            // The assay name quoted here prefixes every error message raised for this marker, so a
            // null name shows as empty quotes.
            return string.Format("Assay \"{0}\"", Name); 
        }
    }
}
