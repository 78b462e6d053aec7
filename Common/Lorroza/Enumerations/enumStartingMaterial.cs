namespace Lorroza.Enumerations
{
    /// <summary>
    /// Starting material of a run, as held in zd_Session. The program only carries the value.
    /// </summary>
    public enum enumStartingMaterial
    {
    }
}
