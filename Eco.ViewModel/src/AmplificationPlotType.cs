namespace Eco.ViewModel
{
    /// <summary>
    /// The amplification plot without ROX normalization: R (fluorescence) or ΔR (baseline-subtracted).
    /// </summary>
    public enum AmplificationPlotType
    {
        Fluorescence,
        NormalizedFluorescence
    }
}
