using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// The genotype control called for a well: an index into the run's genotype control list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_GenotypeCallRecord
    {
        public int m_iGenotypeControlId;
    }
}
