/*
 * Allele choices for filtering genotyping rows, each with a display label.
 */
using System.ComponentModel;

namespace Eco.ViewModel
{
    public enum AlleleFilterOption
    {
        [Description("Both")]
        Both,

        [Description("Allele 1")]
        Allele1,

        [Description("Allele 2")]
        Allele2
    }
}
