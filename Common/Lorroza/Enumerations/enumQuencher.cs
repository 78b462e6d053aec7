namespace Lorroza.Enumerations
{
    /// <summary>
    /// Quenchers of the instrument library.
    /// </summary>
    public enum enumQuencher
    {
        UNKNOWN = 0,
        None = 1,
        NoQuencher = None,
        NFQ = 2
    }
}
