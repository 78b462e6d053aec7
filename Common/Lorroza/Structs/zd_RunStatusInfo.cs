using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Lorroza.Structs;
using Lorroza.Enumerations;

namespace Lorroza.Structs
{
    /// <summary>
    /// Represents the run status of the instrument at a given time.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct zd_RunStatusInfo
    {
        #region / Type Field /

        public int m_LorrozaFileHandle;
        public double m_dRunElapsedTimeSec;
        public double m_dRunTotalEstimatedTimeSec;
        public enumRunStatus m_RunStatus;
        public double m_dBlockTemperatureC;
        public double m_dCoverTemperatureC;
        public double m_dSampleTemperatureC;
        public int m_nStageNumber;
        public int m_nStepNumber;
        public int m_nCycleNumber;
        public int m_nReadingNumber;
        public int m_nMeltReadingNumber;
        public enumStepStatus m_StepStatus;
        public double m_StageElapsedTimeSec;
        public bool m_bRunning;
        public int m_nTotalStages;
        public int m_nTotalCycles;
        public int m_nTotalSteps;

        /// <summary>
        /// Number of images triggered
        /// </summary>
        public int m_nImagesTriggered;

        /// <summary>
        /// Number of images processed
        /// </summary>
        public int m_nImagesProcessed;

        /// <summary>
        /// Total hold time (in seconds) for a given defined stage step
        /// </summary>
        public double m_dCurrHoldTimeSec;

        /// <summary>
        /// Defined step hole time for a given stage (one cycle)
        /// </summary>
        public double m_dStepHoldTimeSec;

        #endregion

        /// <summary>
        /// True only when the run status enum differs; temperatures, times and counters are
        /// ignored.
        /// </summary>
        public bool IsRunStatusChanged(zd_RunStatusInfo o)
        {
            if (m_RunStatus != o.m_RunStatus)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares only stage, step and reading numbers; cycle number, melt reading and times may
        /// differ and still count as the same profile.
        /// </summary>
        public bool IsThermalProfileSame(zd_RunStatusInfo o)
        {
            bool retVal = true;
            if (m_nStageNumber != o.m_nStageNumber || m_nStepNumber != o.m_nStepNumber || m_nReadingNumber != o.m_nReadingNumber)
            { 
                retVal = false;            
            }

            return retVal;
        }
    }
}
