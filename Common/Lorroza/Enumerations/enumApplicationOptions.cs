namespace Lorroza.Enumerations
{
    /// <summary>
    /// Application of a run, as held in zd_Session; it selects the experiment class.
    /// </summary>
    public enum enumApplicationOptions
    {
        enumAbsoluteQuant = 0,
        enumMeltCurves = 1,
        enumGenotyping = 2
    }
}
