/*
 * Sequential layout mirrors the library's sample record, field for field.
 */
using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// One sample of a run.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_Sample
    {
        /// <summary>
        /// Marshals inline as a fixed 128-character UTF-16 block, not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string m_sSampleName;

        public int m_SampleColor;

        [MarshalAs(UnmanagedType.Bool)]
        public bool m_bReferenceSample;
    }
}
