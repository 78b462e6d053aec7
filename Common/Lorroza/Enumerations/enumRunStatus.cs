namespace Lorroza.Enumerations
{
    /// <summary>
    /// Run state of the instrument, as reported in zd_RunStatusInfo.
    /// </summary>
    public enum enumRunStatus
    {
        Idle = 0,
        Running = 1,
        Paused = 2,
        Completed = 3,
        Aborted = 4
    }
}
