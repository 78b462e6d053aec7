using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// One genotyping marker: its names and the amplicon of each allele. The four names are
    /// buffers the caller allocates with the lengths in the m_s*Len fields; with no or too small
    /// buffers the library answers SN_EXPORT_NO_ADDITIONAL_DATA and the lengths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_Marker
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_name;
        public int m_sNameLen;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_both_name;
        public int m_sBothNameLen;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_variant1_name;
        public int m_sV1NameLen;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_variant2_name;
        public int m_sV2NameLen;

        public int m_ampliconID1;
        public int m_ampliconID2;
        public int m_color;
    }
}
