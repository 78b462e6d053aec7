using System;
using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// Stands in for the SAFEARRAY of VT_I4 that the instrument library keeps per well slot
    /// (amplicon ids, amplicon types, standard-quantity indexes): a fixed block of
    /// <see cref="SlotCount"/> ints plus the number in use, so it marshals without COM. It reads
    /// like the array it stands in for (Length is the number in use) and converts to and from int[].
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_SlotArray
    {
        public const int SlotCount = 4;

        public int m_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SlotCount)]
        public int[] m_values;

        public int Length
        {
            get { return m_count; }
        }

        public object GetValue(int index)
        {
            return m_values[index];
        }

        public void SetValue(object value, int index)
        {
            m_values[index] = Convert.ToInt32(value);
        }

        public static implicit operator zd_SlotArray(int[] values)
        {
            var slots = new zd_SlotArray { m_count = values.Length, m_values = values };
            if (values.Length != SlotCount)
            {
                slots.m_values = new int[SlotCount];
                Array.Copy(values, slots.m_values, Math.Min(values.Length, SlotCount));
            }
            return slots;
        }

        public static explicit operator int[](zd_SlotArray slots)
        {
            return slots.m_values;
        }
    }
}
