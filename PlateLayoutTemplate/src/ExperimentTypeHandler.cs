using System.Collections.Generic;
using Eco.Common;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// Class to handle getting the value for experiment type.   
    /// </summary>
    public class ExperimentTypeHandler
    {
        /// <summary>
        /// GetValue
        /// </summary>
        /// <param name="propValue">property value</param>
        /// <param name="errorMessages">List of error messages found</param>
        /// <returns>ExperimentType</returns>
        public static ExperimentType GetValue(string propValue, List<string> errorMessages)
        {
            // Standard Curve is the fallback so the caller always gets a usable type, even when an
            // error is recorded.
            var retValue = ExperimentType.StdCurve;

            if (null == propValue)
            {
                // A null value means the section itself was absent, which is reported differently
                // from an unknown value.
                errorMessages.Add("Missing Experiment Type section.");
                return retValue;
            }

            // Matching is on the EnumStringAttribute text, such as "High Resolution Melt", not on
            // the member name.
            var enumValue = EnumStringAttribute.GetEnum(typeof(ExperimentType), propValue);

            if (null == enumValue)
            {
                errorMessages.Add(string.Format("Invalid experiment type value \"{0}\".", propValue));
            }
            else
            {
                retValue = (ExperimentType)enumValue;
            }

            return retValue;
        }
    }
}
