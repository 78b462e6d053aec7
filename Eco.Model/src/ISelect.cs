namespace Eco.Model
{
    /// <summary>
    /// An item that can be selected by name in a list.
    /// </summary>
    public interface ISelect
    {
        bool IsSelected { get; set; }

        string Name { get; }
    }
}
