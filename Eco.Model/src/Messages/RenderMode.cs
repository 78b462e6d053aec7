namespace Eco.Model.Messages
{
    /// <summary>
    /// What a <see cref="RenderWells"/> message asks the plate views to redraw.
    /// </summary>
    public enum RenderMode
    {
        All,
        Automatically,
        Combinations,
        LibraryAndSelectedAssays,
        PlateSetup,
        RefreshWellSlotStyle,
        Role
    }
}
