namespace Eco.ViewModel
{
    /// <summary>
    /// The amplification plot with ROX normalization: Rn or ΔRn.
    /// </summary>
    public enum RoxAmplificationPlotType
    {
        Fluorescence,
        NormalizedFluorescence
    }
}
