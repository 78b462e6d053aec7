/*
 * Holds the study, its relative-quantification settings and a filtered set of well rows, and loads
 * or reloads those settings from experiments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Common;

namespace Eco.Model.AnalysisSettings
{
    [Serializable]
    public class AnalysisSetting : NotificationObject
    {
        /// <summary>
        /// Leaves Study and RqSetting null, so the load, remove and Equals methods need them
        /// assigned first.
        /// </summary>
        public AnalysisSetting()
        {
        }

        public AnalysisSetting(Study study)
        {
            Study = study;
            RqSetting = new RqSetting(study);
        }

        #region Member Variables
        public Study Study { get; set; }

        public RqSetting RqSetting { get; set; }

        public ObservableCollection<WellRow> FilteredWellRows { get; set; }
        #endregion

        #region Public Methods
        public void LoadAnalysisSettings(Experiment experiment)
        {
            var rq = experiment as RqExperiment;
            if (rq != null)
                RqSetting.LoadSettings(rq);
        }

        public void LoadAnalysisSettings(IEnumerable<Experiment> experiments)
        {
            // The study cache is cleared before loading, and only the first experiment's settings
            // are read; the single-experiment overload ignores experiments that are not RQ.
            if (experiments == null || experiments.Count() == 0)
                return;

            Study.ClearCache();
            LoadAnalysisSettings(experiments.FirstOrDefault());
        }

        public void RemoveAnalysisSettings(ObservableCollection<Experiment> experiments)
        {
            RqSetting.ReloadSettings(experiments);
        }

        /// <summary>
        /// This is an overload rather than an override of object.Equals. RQ settings are compared
        /// only for RQ studies, while the assay lists are always compared.
        /// </summary>
        public bool Equals(AnalysisSetting obj)
        {
            if (obj == null) return false;

            bool rqEquals = (Study.IsRq) ? RqSetting.Equals(obj.RqSetting) : true;

            if (obj.Study == null || !ObjectUtility.Compare<Assay>(Study.Assays, obj.Study.Assays))
                return false;

            return rqEquals;
        }
        #endregion
    }
}
