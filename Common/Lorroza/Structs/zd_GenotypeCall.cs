using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// One genotype control (call) defined in a run.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_GenotypeCall
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_bstrName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string m_bstrShortName;

        public int m_Color;
    }
}
