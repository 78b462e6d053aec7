namespace Lorroza.Enumerations
{
    /// <summary>
    /// State of the current thermal step, as reported in zd_RunStatusInfo.
    /// </summary>
    public enum enumStepStatus
    {
        Idle = 0,
        Ramping = 1,
        Holding = 2,
        Reading = 3
    }
}
