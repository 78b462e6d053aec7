namespace Eco.Common
{
    /// <summary>
    /// Compares two objects by identity and by content.
    /// </summary>
    public interface IEqual<T>
    {
        /// <summary>
        /// True when obj stands for the same item (same id), whatever its content.
        /// </summary>
        bool IsIdMatch(T obj);

        /// <summary>
        /// True when obj holds the same content.
        /// </summary>
        bool Equals(T obj);
    }
}
