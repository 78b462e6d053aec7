using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Baseline cycles and threshold of an amplicon; a NaN threshold means none is set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_AmpliconAnalysisSettings
    {
        public int m_nBaselineStart;
        public int m_nBaselineEnd;
        public double m_dDeltaRnThreshold;
    }
}
