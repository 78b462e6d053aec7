namespace Lorroza.Enumerations
{
    /// <summary>
    /// Detection chemistry of a run, as held in zd_Session.
    /// </summary>
    public enum enumDetectionChemistry
    {
        UNKNOWN = 0,
        SYBR_GREEN = 1,
        TAQ_PROBE = 2,
        PLUS_PROBE = 3
    }
}
