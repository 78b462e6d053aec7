/*
 * Compares the average plate-control Cq of each assay on the master plate with the same average on
 * every other plate, and counts the pairs that differ by more than the assay's threshold. The
 * constructor runs the steps in a fixed order: split the experiments into master and slaves,
 * average the master's control wells per assay, average each slave's control wells for the same
 * assays, then test. Each step reads the dictionaries filled by the step before it. The full
 * comparison list is kept in VariationInformation, while only the out-of-range pairs are broadcast
 * through the default messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.Model.Analysis
{
    public class CqVariationMultiPlateHandler
    {
        private readonly IAnalysisSource _source;
        /// <summary>
        /// Set to the last experiment whose layout is flagged as master, and stays null if no
        /// experiment is.
        /// </summary>
        private Experiment _masterPlate;
        private IList<Experiment> _slavePlates;
        private Dictionary<string, double> _masterPlateCqBasis;
        /// <summary>
        /// Keyed by (plate, assay name), with an entry for every slave plate and every master
        /// plate-control assay, so each lookup in TestCqVariation finds its key.
        /// </summary>
        private Dictionary<Tuple<Experiment, string>, double> _slavePlatePcCqs;
        public CqVariationOutOfRange VariationInformation;

        public int NumViolations { get; private set; } 

        /// <summary>
        /// Finds the master and slave plates and tests the Cq variation of their plate controls.
        /// </summary>
        /// <param name="analysisSource"></param>
        public CqVariationMultiPlateHandler(IAnalysisSource analysisSource)
        {

            _source = analysisSource;

            FindMasterAndSlave();
            CalculateMasterCqBasis();
            CalculateCqVariation();

            TestCqVariation();
        }

        public void TestCqVariation()
        {
            var violationMessenger = new CqVariationOutOfRange(_masterPlate);
            var nominalMessenger = new CqVariationOutOfRange(_masterPlate);
            NumViolations = 0;

            foreach (var assayName in _masterPlateCqBasis.Keys)
            {
                var masterCq = _masterPlateCqBasis[assayName];
                var threshold = _source.AnalysisSetting.Study.GetAssayByName(assayName).CqVariationThreshold;

                foreach (var plate in _slavePlates)
                {
                    var plateCq = _slavePlatePcCqs[Tuple.Create(plate, assayName)];
                    var diff = Math.Abs(masterCq - plateCq);

                    nominalMessenger.AddInstance(plate, assayName, masterCq, plateCq);

                    // The test is strict: with master 20.0, slave 20.6 and threshold 0.5, the
                    // difference 0.6 counts as a violation, but a difference of exactly 0.5 does
                    // not. A NaN average makes the comparison false, so that pair is recorded as
                    // nominal only.
                    if (diff > threshold)
                    {
                        NumViolations ++;
                        violationMessenger.AddInstance(plate, assayName, masterCq, plateCq);
                    }
                }
            }

            VariationInformation = nominalMessenger;
            // The violation message is sent even when it holds no instances.
            Messenger.Default.Send(violationMessenger);
        }

        private void FindMasterAndSlave()
        {
            _slavePlates = new List<Experiment>();
            
            foreach(var experiment in _source.AllExperiments)
            {
                if (IsMaster(experiment))
                    _masterPlate = experiment;
                else
                    _slavePlates.Add(experiment);
            }
        }

        private static bool IsMaster(Experiment experiment)
        {
            return experiment.PlateLayout.IsMasterPlate;
        }

        private void CalculateMasterCqBasis()
        {
            _masterPlateCqBasis = new Dictionary<string, double>();

            var assayNames = _source.GetPcAssays(_masterPlate);
            
            foreach (var assayName in assayNames)
            {
                var masterRows = _source.GetWellRowsByExperimentAndAssay(_masterPlate, assayName);
                // On the master, only plate-control wells whose role is standard or unknown are
                // averaged; the slave query below takes every plate-control well regardless of
                // role.
                var pcWells = masterRows.Where(r => r.WellSlot.Well.IsPlateControl & (r.WellSlot.AssayRole.IsStandard | r.WellSlot.AssayRole.IsUnknown)).ToList();
                double averageCqBasis = CalculateAverageCq(pcWells);

                _masterPlateCqBasis.Add(assayName, averageCqBasis);
            }
        }

        private void CalculateCqVariation()
        {
            _slavePlatePcCqs = new Dictionary<Tuple<Experiment, string>, double>();

            var assayNames = _source.GetPcAssays(_masterPlate);
            
            foreach (var assayName in assayNames)
            {
                foreach (var plate in _slavePlates)
                {
                    var masterRows = _source.GetWellRowsByExperimentAndAssay(plate, assayName);
                    var pcWells = masterRows.Where(r => r.WellSlot.Well.IsPlateControl).ToList();
                    var averageCq = CalculateAverageCq(pcWells);
                    var idx = Tuple.Create(plate, assayName);
                    _slavePlatePcCqs.Add(idx, averageCq);
                }
            }
        }

        private static double CalculateAverageCq(IEnumerable<WellRow> rows)
        {
            var totalCq = 0.0;
            var numCq = 0;
            foreach(var row in rows)
            {
                if (row.Cq != null && !double.IsNaN(row.Cq.Value))
                {
                    totalCq += (double) row.Cq;
                    numCq++;
                }
            }

            // Null and NaN Cq values are skipped, so one failed well does not spoil the mean; with
            // no usable values this is 0.0 / 0, which yields NaN rather than throwing.
            return totalCq/numCq;
        }
    }
}
