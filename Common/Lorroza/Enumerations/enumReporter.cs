namespace Lorroza.Enumerations
{
    /// <summary>
    /// Reporter dyes of the instrument library; the value is the dye id the library reports with a result curve.
    /// </summary>
    public enum enumReporter
    {
        enumNone = 0,
        FAM = 1,
        VIC = 2,
        ROX = 3,
        SYBR = 4,
        EvaGreen = 5,
        ChannelA = 6,
        JOE = 7,
        HEX = 8,
        CalRed610 = 9,
        Cy5 = 10,
        CalRed640 = 11,
        MAX = 12,
        MNP = 13,
        TET = 14,
        Pentachlorofluorescein = 15,
        TYE = 16
    }
}
