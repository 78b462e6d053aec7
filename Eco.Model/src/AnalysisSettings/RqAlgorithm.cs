namespace Eco.Model.AnalysisSettings
{
    using System.ComponentModel;

    /// <summary>
    /// The relative quantity method; the member names are stored in the study file.
    /// </summary>
    public enum RqAlgorithm
    {
        [Description("Delta Delta Cq")]
        DeltaDeltaCq = 0,

        [Description("Efficiency Corrected")]
        EfficiencyCorrected = 1
    }
}
