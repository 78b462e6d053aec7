namespace Eco.Model
{
    /// <summary>
    /// The base of an allele of a genotyping marker; the names are read from run, study and template files.
    /// </summary>
    public enum AlleleBase
    {
        A,
        C,
        G,
        T
    }
}
