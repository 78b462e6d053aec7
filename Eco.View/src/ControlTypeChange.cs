namespace Eco.View
{
    /// <summary>
    /// Message with no payload: the study's control types were changed (ControlTypesDlg), so the graph is drawn anew.
    /// </summary>
    public class ControlTypeChange
    {
    }
}
