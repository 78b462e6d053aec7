/*
 * Sequential layout mirrors the library's step record, so field order and sizes must not change.
 */
using System.Runtime.InteropServices;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// One step of a thermal protocol stage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct zd_TCStep
    {
        public double m_temperature;
        public double m_holdTime;
        public enumRampType m_ramp;

        /// <summary>
        /// Each flag marshals as a 4-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool m_collectRamp;

        [MarshalAs(UnmanagedType.Bool)]
        public bool m_collectHold;
    }
}
