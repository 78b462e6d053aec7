namespace Lorroza.Enumerations
{
    /// <summary>
    /// Tunnel command ids of the instrument library.
    /// </summary>
    public enum enumCMDeviceVersion
    {
        CMD_GET_FIRMWARE_VER = 1
    }
}
