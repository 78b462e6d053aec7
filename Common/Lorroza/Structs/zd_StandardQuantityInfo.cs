using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Quantity unit and standard quantities of an amplicon (zd_Amplicon.m_StandardQuantityInfo).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_StandardQuantityInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string m_bstrQuantityUnits;

        public zd_QuantityArray m_psaQuantityArray;
    }
}
