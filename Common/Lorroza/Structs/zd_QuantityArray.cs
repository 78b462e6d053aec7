using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Stands in for the SAFEARRAY of VT_R8 holding an amplicon's standard quantities: a fixed
    /// block of <see cref="MaxCount"/> doubles plus the number in use, so it marshals without COM.
    /// It enumerates the values in use and converts from and to double[].
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_QuantityArray : IEnumerable
    {
        public const int MaxCount = 32;

        public int m_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCount)]
        public double[] m_values;

        public IEnumerator GetEnumerator()
        {
            return (m_values ?? new double[0]).Take(m_count).GetEnumerator();
        }

        public static implicit operator zd_QuantityArray(double[] values)
        {
            var quantities = new zd_QuantityArray { m_count = values.Length, m_values = new double[MaxCount] };
            Array.Copy(values, quantities.m_values, Math.Min(values.Length, MaxCount));
            return quantities;
        }

        public static implicit operator double[](zd_QuantityArray quantities)
        {
            return quantities.m_values;
        }
    }
}
