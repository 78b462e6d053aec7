/*
 * Holds a study's relative-quantification options, the singleplex flag and the Rq algorithm, and
 * raises change notifications when they are set. Values come from a loaded experiment through
 * LoadSettings or ReloadSettings. The read-only properties query the study for its reference
 * assays, its reference sample and whether any run's plate is multiplex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eco.Model.AnalysisSettings
{
    [Serializable]
    public class RqSetting : NotificationObject
    {
        private const String None = "<None>";
        private bool _isSingleplexMethod;
        private RqAlgorithm _rqAlgorithm;
        private readonly Study _study;

        public RqSetting(Study study)
        {
            _study = study;
        }

        /// <summary>
        /// Falls back to singleplex when either the experiment or the study is missing. Otherwise
        /// the experiment's flag is copied only while the study is empty, so a non-empty study
        /// keeps its current choice.
        /// </summary>
        public void LoadSettings(RqExperiment experiment)
        {
            if (experiment == null || _study == null)
            {
                IsSingleplexMethod = true;
                return;
            }
            
            if (_study.IsEmpty)
                IsSingleplexMethod = experiment.IsSingleplexMethod;
            
        }

        /// <summary>
        /// Only the first experiment is considered, and only when its runtime type is exactly
        /// RqExperiment; any other first experiment leaves the settings unchanged.
        /// </summary>
        public void ReloadSettings(ObservableCollection<Experiment> experiments)
        {
            var experiment = experiments.FirstOrDefault();
            if (experiment == null)
            {
                LoadSettings(null);
                return;
            }
            if (experiment.GetType() == typeof(RqExperiment))
                LoadSettings((RqExperiment)experiment);
        }
        public bool IsSingleplexMethod
        {
            get { return _isSingleplexMethod; }
            set
            {
                _isSingleplexMethod = value;
                RaisePropertyChanged(() => IsSingleplexMethod);
            }
        }

        public RqAlgorithm RqAlgorithm
        {
            get { return _rqAlgorithm; }
            set
            {
                if (_rqAlgorithm != value)
                {
                    _rqAlgorithm = value;
                    RaisePropertyChanged(() => RqAlgorithm);
                }
            }
        }

        public IList<Assay> ReferenceAssays
        {
            get { return _study.Assays.Where(assay => assay.IsReference).ToList(); }
        }

        public Sample ReferenceSample
        {
            get
            {
                return _study.Samples.FirstOrDefault(sample => sample.IsReference);
            }      
        }

        public bool CanHaveMultiplexMethod
        {
            get
            {
                return _study.AllExperiments.Any(item => item.PlateLayout.IsMultiplex);
            }
        }

        /// <summary>
        /// Equality looks only at the singleplex flag, and a null argument is never equal.
        /// </summary>
        public bool Equals(RqSetting obj)
        {
            if (obj == null) return false;
            return IsSingleplexMethod == obj.IsSingleplexMethod;
        }
    }
}
