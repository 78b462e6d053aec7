/*
 * Builds an in-memory study for relative-quantity tests from a saved experiment file, in one of
 * two flavours chosen at construction. The factory runs the private constructor, which creates the
 * study and fills it at once, so only the finished study leaves the class. Each flavour loads the
 * experiment and creates four numbered assays and four numbered samples, the first of each marked
 * as reference. It writes them into the plate layout, stamps every well with an assay, a sample
 * and a synthetic Cq, then adds the experiment to the study and loads its well data. The
 * efficiency flavour also sets per-assay efficiencies and attaches an RQ setting before the
 * experiment is added.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Eco.Model.Analysis
{
    public class RelativeQuantityTestData
    {
        /// <summary>
        /// Efficiency given to assay "1" in the efficiency-method data; every other assay gets
        /// UnknownAssayEfficiency.
        /// </summary>
        public const double ReferenceAssayEfficiency = 90;
        public const double UnknownAssayEfficiency = 80;

        private const string SimplexExperimentName = "Experiments\\011011 - RQ.ecod";

        private readonly bool _isDeltaDeltaCqData;
        private Experiment _experiment;
        private Study _analysisSource;

        public Study Study { get { return _analysisSource; } }

        /// <summary>
        /// Returns only the study; the helper instance that filled it is not kept.
        /// </summary>
        public static IAnalysisSource CreateRqTestData(bool isDeltaDeltaCq)
        {
            var instance = new RelativeQuantityTestData(isDeltaDeltaCq);
            return instance._analysisSource;
        }

        private RelativeQuantityTestData(bool isDeltaDeltaCq)
        {
            // The study must exist before SetupTestData, which writes settings and the experiment
            // into it.
            _analysisSource = new Study();
            _isDeltaDeltaCqData = isDeltaDeltaCq;
            SetupTestData();
        }

        private void SetupTestData()
        {
            if (_isDeltaDeltaCqData)
            {
                SetupDeltaDeltaCqTestData();
            }
            else
            {
                SetupEfficiencyMethodTestData();
            }
        }

        private void SetupEfficiencyMethodTestData()
        {
            _experiment = Experiment.Load(SimplexExperimentName, null, null, null, false);

            #region For Efficiency method Rq

            //initialize cqs
            var sampleIndex = 1;
            var assayIndex = 1;
            const int maxAssayCount = 4;
            const int maxSampleCount = 4;
            var assays = CreateAllDummyAssays(maxAssayCount);
            var samples = CreateAllDummySamples(maxSampleCount);
            foreach (var assay in assays)
            {
                // Overrides the default of 100 set in CreateAllDummyAssays, so assay "1" gets 90
                // and assays "2" to "4" get 80.
                assay.PcrEfficiency = assay.Name == "1" ? ReferenceAssayEfficiency : UnknownAssayEfficiency;
            }

            // Samples and assays go into the plate layout before the wells refer to them by object
            // and by name.
            _experiment.PlateLayout.Samples = samples;
            _experiment.PlateLayout.Assays = assays;

            // Walks the wells in table order, cycling assays 1 to 4 within each sample and then
            // samples 1 to 4, so 16 wells cover every sample and assay pair once and later wells
            // repeat the pattern. Cq is sampleIndex * (assayIndex + 1), so sample 2 with assay 3
            // gives 2 * 3 + 2 = 8.
            foreach (var wellRow in _experiment.WellTable.WellRows)
            {
                wellRow.WellSlot.AssayRole = AssayRole.UnknownRole;
                wellRow.WellSlot.Assay = assays[assayIndex - 1];
                wellRow.SampleName = samples[sampleIndex - 1].Name;
                wellRow.Cq = sampleIndex * assayIndex + sampleIndex;

                assayIndex++;
                if (assayIndex > maxAssayCount)
                {
                    sampleIndex++;
                    if (sampleIndex > maxSampleCount)
                    {
                        sampleIndex = 1;
                    }
                    assayIndex = 1;
                }
            }

            //create cq settings
            _analysisSource.AnalysisSetting.RqSetting = SetupRqSetting(assays, samples);

            // Well data is loaded only after the experiment has been added to the study.
            _analysisSource.AddExperiment(_experiment);

            _analysisSource.LoadWellDataFromExperiments();



            #endregion
        }

        /// <summary>
        /// Same plate, assays, samples and Cq pattern as the efficiency flavour, but the assays
        /// keep the default efficiency of 100 and no RQ setting is attached.
        /// </summary>
        private void SetupDeltaDeltaCqTestData()
        {
            _experiment = Experiment.Load(SimplexExperimentName, null, null, null, false);

            #region For delta-Ddelta Cq method Rq

            //initialize cqs
            var sampleIndex = 1;
            var assayIndex = 1;
            const int maxAssayCount = 4;
            const int maxSampleCount = 4;
            var assays = CreateAllDummyAssays(maxAssayCount);
            var samples = CreateAllDummySamples(maxSampleCount);

            _experiment.PlateLayout.Samples = samples;
            _experiment.PlateLayout.Assays = assays;

            foreach (var wellRow in _experiment.WellTable.WellRows)
            {
                wellRow.WellSlot.AssayRole = AssayRole.UnknownRole;
                wellRow.WellSlot.Assay = assays[assayIndex - 1];
                wellRow.SampleName = samples[sampleIndex - 1].Name;
                wellRow.Cq = sampleIndex * assayIndex + sampleIndex;

                assayIndex++;
                if (assayIndex > maxAssayCount)
                {
                    sampleIndex++;
                    if (sampleIndex > maxSampleCount)
                    {
                        sampleIndex = 1;
                    }
                    assayIndex = 1;
                }
            }

            _analysisSource.AddExperiment(_experiment);

            _analysisSource.LoadWellDataFromExperiments();



            #endregion
        }

        private ObservableCollection<Assay> CreateDummyCqSettings(List<Assay> assays)
        {
            var cqSettings = new ObservableCollection<Assay>();
            //create cqSettings
            foreach (var assay in assays)
            {
                cqSettings.Add(assay);
            }
            return cqSettings;
        }

        /// <summary>
        /// Builds an RQ setting whose values are loaded from the current experiment, so _experiment
        /// must already be loaded.
        /// </summary>
        private AnalysisSettings.RqSetting SetupRqSetting(List<Assay> assays, List<Sample> samples)
        {
            var rqSetting = new AnalysisSettings.RqSetting(null);
            CreateDummyCqSettings(assays);

            //Load settings from experiment
            rqSetting.LoadSettings(_experiment as RqExperiment);

            return rqSetting;
        }

        /// <summary>
        /// Samples are named "1" to maxNumSamples and only "1" is the reference; a count of zero or
        /// less yields an empty list.
        /// </summary>
        private List<Sample> CreateAllDummySamples(int maxNumSamples)
        {
            var samples = new List<Sample>();
            for (var index = 1; index <= maxNumSamples; index++)
            {
                var sample = new Sample
                                 {
                                     Name = index.ToString(),
                                     IsReference = (index == 1),
                                     Color = 1
                                 };
                samples.Add(sample);
            }
            return samples;
        }

        /// <summary>
        /// Assays are named "1" to maxNumAssays with efficiency 100 and the FAM reporter; only "1"
        /// is the reference.
        /// </summary>
        private List<Assay> CreateAllDummyAssays(int maxNumAssays)
        {
            var assays = new List<Assay>();
            for (var index = 1; index <= maxNumAssays; index++)
            {
                var assay = new Assay
                                {
                                    Name = index.ToString(),
                                    PcrEfficiency = 100,
                                    IsReference = (index == 1),
                                    Reporter = Lorroza.Enumerations.enumReporter.FAM
                                };
                assays.Add(assay);
            }
            return assays;
        }
    }
}
