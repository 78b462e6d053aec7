namespace Eco.Common
{
    /// <summary>
    /// An item with a name and an index in its list.
    /// </summary>
    public interface INameIndex
    {
        string Name { get; }

        int Index { get; }
    }
}
