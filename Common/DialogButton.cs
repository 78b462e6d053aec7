namespace Eco.Common
{
    /// <summary>
    /// The buttons of a message.
    /// </summary>
    public enum DialogButton
    {
        OK,
        YesNo,
        YesNoCancel
    }
}
