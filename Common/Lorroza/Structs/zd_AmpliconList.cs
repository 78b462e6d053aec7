using System.Runtime.InteropServices;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// Header of a run's amplicon list: the count and the ROX normalization setting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_AmpliconList
    {
        public int m_numAmplicons;

        [MarshalAs(UnmanagedType.Bool)]
        public bool m_roxNormalization;

        public enumReporter m_NormalizationDye;
    }
}
