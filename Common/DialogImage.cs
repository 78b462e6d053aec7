namespace Eco.Common
{
    /// <summary>
    /// The image of a message.
    /// </summary>
    public enum DialogImage
    {
        NullIcon,
        Information,
        Question,
        Warning,
        Error,
        Alert,
        Asterisk,
        Exclamation
    }
}
