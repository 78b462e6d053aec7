namespace Eco.Model
{
    /// <summary>
    /// Hands out row ids: every read of RowId gives the next one.
    /// </summary>
    public interface IRowIdentifier
    {
        int RowId { get; }
    }
}
