namespace Eco.Model.Messages
{
    /// <summary>
    /// Commands carried by <see cref="GraphUiManipulation"/>.
    /// </summary>
    public enum UiManipulationCommands
    {
    }
}
