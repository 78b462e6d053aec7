using System.Runtime.InteropServices;

namespace Lorroza.SessionInformation.Structs
{
    /// <summary>
    /// Start and end of a run, in seconds since 1970-01-01 UTC; zero when not recorded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_RunInfo
    {
        public long m_RunStartTime;
        public long m_RunEndTime;
    }
}
