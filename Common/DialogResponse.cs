namespace Eco.Common
{
    /// <summary>
    /// The button the user chose.
    /// </summary>
    public enum DialogResponse
    {
        Ok,
        Yes,
        No,
        Cancel
    }
}
