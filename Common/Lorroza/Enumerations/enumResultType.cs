namespace Lorroza.Enumerations
{
    /// <summary>
    /// Kind of a result curve of a well. Names that stand for one kind share its value:
    /// the per-reporter component data (Fluorescence, ResultTypeSignalData, enumFluorescence),
    /// the melt curve (MeltCurveFluorescence, ResultTypeMeltCurve), the component melt curve
    /// (MeltCurveComponentPcr, ResultTypeHrmCurve) and the raw melt data (MeltCurveRaw, Melt).
    /// </summary>
    public enum enumResultType
    {
        Raw = 0,
        Fluorescence = 1,
        ResultTypeSignalData = Fluorescence,
        enumFluorescence = Fluorescence,
        AmplificationRn = 2,
        AmplificationDeltaRn = 3,
        MeltCurveFluorescence = 4,
        ResultTypeMeltCurve = MeltCurveFluorescence,
        MeltCurveComponentPcr = 5,
        ResultTypeHrmCurve = MeltCurveComponentPcr,
        TabularResults = 6,
        MeltCurveRaw = 7,
        Melt = MeltCurveRaw,
        enumFitPoint = 8
    }
}
