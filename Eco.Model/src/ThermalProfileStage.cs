/*
 * Describes one stage of a thermal profile: its name, stage type, repeat count and ordered steps.
 * A stage is built either empty or from a zd_TCStage record plus its steps. There are two
 * comparisons: IsIdMatch identifies a stage by name and type, while Equals compares content.
 * IsSameThermalProfiles applies Equals pairwise to whole profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.Common;
using Lorroza.Enumerations;
using Lorroza.Structs;

namespace Eco.Model
{
    [Serializable]
    public class ThermalProfileStage : IEqual<ThermalProfileStage>
    {
        public string Name { get; set; }
        public enumStageType StageType { get; set; }
        public Int32 NumberOfCycles { get; set; }

        public IList<ThermalProfileStep> ThermalProfileSteps { get; set; }

        public ThermalProfileStage()
        {
            ThermalProfileSteps = new List<ThermalProfileStep>();
        }

        /// <summary>
        /// Uses the given step list as is, so later changes to that list show up in this stage.
        /// </summary>
        public ThermalProfileStage(zd_TCStage stageData, IList<ThermalProfileStep> thermalProfileSteps)
        {
            Name = stageData.m_pName;
            StageType = stageData.stageType;
            NumberOfCycles = stageData.m_reps;
            ThermalProfileSteps = thermalProfileSteps;
        }

        #region IEqual<ThermalProfileStage> Members

        /// <summary>
        /// Order matters: profiles are equal only with the same count and pairwise equal stages at
        /// each position. Two empty lists are equal.
        /// </summary>
        public static bool IsSameThermalProfiles(IList<ThermalProfileStage> thermal1, IList<ThermalProfileStage> thermal2)
        {
            if (thermal1.Count == thermal2.Count)
            {
                for (var i = 0; i < thermal1.Count; i++)
                {
                    if (!thermal1[i].Equals(thermal2[i])) return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Identity check by name and stage type only; cycle count and steps are ignored.
        /// </summary>
        public bool IsIdMatch(ThermalProfileStage obj)
        {
            if (obj == null) return false;

            return Name == obj.Name && StageType == obj.StageType;
        }

        /// <summary>
        /// Name is not compared, so two stages that differ only by name are equal. Steps must match
        /// one for one, in order.
        /// </summary>
        public bool Equals(ThermalProfileStage obj)
        {
            if (obj != null && obj.StageType == StageType && obj.NumberOfCycles == NumberOfCycles && obj.ThermalProfileSteps.Count == ThermalProfileSteps.Count)
            {
                for (var i = 0; i < ThermalProfileSteps.Count; i++)
                {
                    if (!ThermalProfileSteps[i].Equals(obj.ThermalProfileSteps[i])) return false;
                }
                return true;
            }
            return false;
        }

        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("ThermalProfileStage={0}, ", Name);
            sb.AppendFormat("StageType={0}, ", StageType);
            sb.AppendFormat("NumberOfCycles={0}", NumberOfCycles);
            var count = 1;
            foreach (var step in ThermalProfileSteps)
            {
                // The tripled braces emit literal braces around each step's text, giving for
                // example ', Step1={...}'.
                sb.AppendFormat(", Step{0}={{{1}}}", count++, step);
            }
            return sb.ToString();
        }
    }
}
