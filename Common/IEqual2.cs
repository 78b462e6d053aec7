namespace Eco.Common
{
    /// <summary>
    /// A second, narrower content comparison.
    /// </summary>
    public interface IEqual2<T>
    {
        bool Equals2(T obj);
    }
}
