namespace Eco.Model
{
    /// <summary>
    /// What the graph colours its curves by. The value is the index in the colour-by combo, which shows the first
    /// two (standard curve, RQ) or three (HRM, genotyping) members. Well colours as Assay, Call as ControlType.
    /// </summary>
    public enum ColorBy
    {
        Assay = 0,
        Sample = 1,
        ControlType = 2,
        Well = Assay,
        Call = ControlType
    }
}
