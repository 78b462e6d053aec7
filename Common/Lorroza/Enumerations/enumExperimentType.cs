namespace Lorroza.Enumerations
{
    /// <summary>
    /// Experiment type of a run, as held in zd_Session. RELATIVE_QUANTIFICATION is another name for
    /// enumGeneExpression.
    /// </summary>
    public enum enumExperimentType
    {
        enumStandardCurve = 0,
        enumGeneExpression = 1,
        RELATIVE_QUANTIFICATION = enumGeneExpression,
        GENOTYPING = 2,
        SNP = 3,
        etEndPointSingleRead = 4
    }
}
