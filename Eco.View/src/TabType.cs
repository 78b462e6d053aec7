/*
 * Identifies a view tab; None, value 0, means no tab.
 */
namespace Eco.View
{
    public enum TabType
    {
        None = 0,
        Plate = 1,
        Amplification = 2,
        Melt = 3,
        Result = 4,
        MeltResult = 5
    }
}
