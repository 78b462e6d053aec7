using System.Runtime.InteropServices;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// One stage of the thermal protocol: its name (a buffer of m_sLen characters the caller
    /// allocates), step count, repeats and kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_TCStage
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_pName;
        public int m_sLen;

        public int m_numSteps;
        public int m_reps;
        public enumStageType stageType;
    }
}
