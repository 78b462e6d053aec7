using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Relative-quantity settings of a run: whether it is singleplex.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_RqAnalysisSettings
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool m_bSimplex;
    }
}
