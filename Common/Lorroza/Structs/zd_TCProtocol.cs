using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Thermal protocol of a run: its template name (a buffer of m_sLen characters the caller
    /// allocates) and the number of stages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_TCProtocol
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_sourceTemplate;
        public int m_sLen;

        public int m_numStages;
    }
}
