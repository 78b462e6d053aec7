namespace Eco.Model
{
    /// <summary>
    /// Model element representing a well in a final end point fluorescene ChemistryType (genotying)
    /// </summary>
    [System.Serializable]
public class GenotypingWellRow : WellRow
{
    public GenotypingWellRow(object obj) { }

    /// <summary>
    /// Constructor for well
    /// </summary>
    public GenotypingWellRow(WellSlot slot, int fileHandle)
        : base(slot, fileHandle)
    {
	}

    #region Cached chemistry specific result values

    /// <summary>
    /// R value: Reflected endpoint fluorescene
    /// </summary>
    public double? R
    {
        get
        {
            // A null data object, a null array or an empty array all give null here rather than
            // throwing, so callers must handle a missing value.
            if (AmplificationRnData != null &&
                AmplificationRnData.Fluorescences != null &&
                AmplificationRnData.Fluorescences.Length > 0)
            {
                // Only the last reading counts as the endpoint; for readings {0.2, 0.5, 0.9} R is
                // 0.9.
                return AmplificationRnData.Fluorescences[AmplificationRnData.Fluorescences.Length - 1];
            }
            return null;
        }

    }

    /// <summary>
    /// DeltaR value: Reflected endpoint fluorescene - mean background fluorescene
    /// </summary>
    public double? DeltaR
    {
        get
        {
            if (AmplificationDeltaRnData != null &&
                AmplificationDeltaRnData.Fluorescences != null &&
                AmplificationDeltaRnData.Fluorescences.Length > 0)
            {
                // This follows the same rule as R, using the last background-corrected reading.
                return AmplificationDeltaRnData.Fluorescences[AmplificationDeltaRnData.Fluorescences.Length - 1];
            }
            return null;
        }

    }
    #endregion
}
}
