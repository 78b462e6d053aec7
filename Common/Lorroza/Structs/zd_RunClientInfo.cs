using System.Runtime.InteropServices;

namespace Lorroza.Structs
{
    /// <summary>
    /// The client program and computer that ran a session (zd_Session.m_RunClientInfo).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct zd_RunClientInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_clientVersionName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_clientComputerName;
    }
}
