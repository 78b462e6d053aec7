namespace Eco.Model.Messages
{
    /// <summary>
    /// Message asking the plate views to redraw their wells.
    /// </summary>
    public class RenderWells
    {
        public RenderMode Mode { get; private set; }

        public RenderWells() : this(RenderMode.All)
        {
        }

        public RenderWells(RenderMode mode)
        {
            this.Mode = mode;
        }
    }
}
