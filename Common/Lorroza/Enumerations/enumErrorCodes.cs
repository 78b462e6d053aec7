namespace Lorroza.Enumerations
{
    /// <summary>
    /// Return codes of the instrument library that are not plain failures.
    /// </summary>
    public enum enumErrorCodes
    {
        /// <summary>
        /// A string buffer was missing or too small; its length field now holds the length needed.
        /// </summary>
        SN_EXPORT_NO_ADDITIONAL_DATA = 1
    }
}
