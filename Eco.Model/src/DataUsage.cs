namespace Eco.Model
{
    using System;

    /// <summary>
    /// Where a value is used.
    /// </summary>
    [Flags]
    public enum DataUsage
    {
        ApplicationOnly = 1,
        PostRun = 2
    }
}
