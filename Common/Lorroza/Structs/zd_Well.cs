using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// One well of the plate: its sample (-1 for none), omit and reference flags, and per used
    /// slot the amplicon id, the amplicon type (enumAssayRole) and the standard-quantity index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_Well
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool m_bOmitWell;

        [MarshalAs(UnmanagedType.Bool)]
        public bool m_bReferenceWell;

        public int m_SampleId;

        public zd_SlotArray m_psaAmpliconId;
        public zd_SlotArray m_psaAmpliconType;
        public zd_SlotArray m_psaStdQuantityIndex;
    }
}
