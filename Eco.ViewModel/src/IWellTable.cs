/*
 * Lets callers clear a well table or reapply its filtering.
 */
namespace Eco.ViewModel
{
    public interface IWellTable
    {
        void Clear();
        void ApplyFilter();
    }
}
