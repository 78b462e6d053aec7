namespace Lorroza.Enumerations
{
    /// <summary>
    /// Kind of a thermal protocol stage. stPCR and Melt are other names for PCR and MELT_CURVE.
    /// </summary>
    public enum enumStageType
    {
        PCR = 1,
        stPCR = PCR,
        MELT_CURVE = 2,
        Melt = MELT_CURVE
    }
}
