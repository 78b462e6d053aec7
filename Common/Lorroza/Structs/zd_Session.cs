using System.Runtime.InteropServices;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// Session of a run file: its name, application, experiment type, chemistry, starting material
    /// and the instrument and client that ran it. m_name is a buffer of m_sNameLen characters that
    /// the caller allocates and the library fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_Session
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_name;
        public int m_sNameLen;

        public enumApplicationOptions m_appType;
        public enumExperimentType m_expType;
        public enumDetectionChemistry m_detChem;
        public enumStartingMaterial m_startMat;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_appTypeName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_detChemName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_startMatName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_expTypeName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_InstrumentId;

        public zd_RunClientInfo m_RunClientInfo;

        /// <summary>
        /// Fills the four name fields from the application, chemistry, starting material and
        /// experiment type values.
        /// </summary>
        public void RefreshNames(bool unused)
        {
            m_appTypeName = m_appType.ToString();
            m_detChemName = m_detChem.ToString();
            m_startMatName = m_startMat.ToString();
            m_expTypeName = m_expType.ToString();
        }
    }
}
