/*
 * Holds one step's temperature, hold time, ramp type and two collect flags, either set directly or
 * copied from a zd_TCStep, and supports comparing two steps field by field and printing them as
 * text.
 */
using System;
using System.Text;

using Lorroza.Structs;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class ThermalProfileStep
    {
        public double Temperature { get; set; }
        public double HoldTime { get; set; }
        public enumRampType RampType { get; set; }
        public bool IsCollectRamp { get; set; }
        public bool IsCollectHold { get; set; }

        public ThermalProfileStep() { }
        /// <summary>
        /// Copies the five zd_TCStep fields into the matching properties by value, so later changes
        /// to stepData's fields do not reach this step.
        /// </summary>
        public ThermalProfileStep(zd_TCStep stepData)
        {
            Temperature = stepData.m_temperature;
            HoldTime = stepData.m_holdTime;
            RampType = stepData.m_ramp;
            IsCollectRamp = stepData.m_collectRamp;
            IsCollectHold = stepData.m_collectHold;
        }

        public bool Equals(ThermalProfileStep obj)
        {
            if (obj == null)
                return false;
            // A null argument is unequal; otherwise all five properties must match, and because
            // double.Equals is used, two NaN values count as equal.
            if (obj.Temperature.Equals(Temperature) &&
                obj.HoldTime.Equals(HoldTime) &&
                obj.RampType == RampType &&
                obj.IsCollectRamp == IsCollectRamp &&
                obj.IsCollectHold == IsCollectHold)
                return true;
            return false;
        }

        public override string ToString()
        {
            StringBuilder outStr = new StringBuilder();
            outStr.AppendFormat("Temperature={0}, ", Temperature);
            outStr.AppendFormat("HoldTime={0}, ", HoldTime);
            outStr.AppendFormat("RampType={0}, ", RampType);
            outStr.AppendFormat("IsCollectRamp={0}, ", IsCollectRamp);
            // The last pair has no trailing separator, so a step at 95 with hold 30 starts
            // "Temperature=95, HoldTime=30, ".
            outStr.AppendFormat("IsCollectHold={0}", IsCollectHold);

            return outStr.ToString();
        }
    }
}
