namespace Lorroza.Enumerations
{
    /// <summary>
    /// Role of an amplicon in a well slot; the names equal the AssayRole names.
    /// </summary>
    public enum enumAssayRole
    {
        Unknown = 0,
        Standard = 1,
        Negative = 2,
        Positive = 3,
        NTC = 4,
        Mixed = 5
    }
}
