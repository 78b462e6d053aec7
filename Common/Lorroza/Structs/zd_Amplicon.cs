using System.Runtime.InteropServices;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// One amplicon (assay) of a run. m_name is a buffer of m_sNameLen characters that the caller
    /// allocates; with no buffer the library answers SN_EXPORT_NO_ADDITIONAL_DATA and the length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_Amplicon
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_name;
        public int m_sNameLen;

        public int m_idNumber;
        public int m_color;
        public enumReporter m_reporter;
        public enumQuencher m_quencher;

        [MarshalAs(UnmanagedType.Bool)]
        public bool m_reference;

        public double m_dUserDefinedPcrEfficiency;

        public zd_StandardQuantityInfo m_StandardQuantityInfo;
        public zd_AmpliconAnalysisSettings m_amplAnalysisSettings;
    }
}
