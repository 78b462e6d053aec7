namespace Lorroza.Enumerations
{
    /// <summary>
    /// Ramp of a thermal protocol step. The program only carries the value.
    /// </summary>
    public enum enumRampType
    {
    }
}
