namespace Eco.Model.Messages
{
    /// <summary>
    /// Notification object that signals that an editor lost focus.
    /// </summary>
    public class LostFocus
    {
    }
}
