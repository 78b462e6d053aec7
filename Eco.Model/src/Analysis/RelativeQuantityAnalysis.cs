/*
 * Computes relative quantities (RQ) for a study's well rows, using either the delta-delta Cq
 * method or an efficiency-corrected method, as chosen in the RQ settings. AnalyzeStudy clears
 * earlier results, runs a Cq analysis per assay, computes standard curve statistics and validates
 * the study before constructing the analysis. The constructor splits technical replicates into
 * reference-sample and target-sample groups. It then fills a chain of dictionaries keyed by
 * replicate and assay (Cq mean, delta Cq, its standard deviation, delta-delta Cq, RQ and RQ
 * bounds) and copies those values onto each RqWellRow. Each stage reads dictionaries written by
 * the stage before it, so call order matters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Eco.Model.AnalysisSettings;

namespace Eco.Model.Analysis
{
    [Serializable]
    public class RelativeQuantityAnalysis
    {
        #region Constants Definition

        private const double OneHundredPercent = 100.0;
        /// <summary>
        /// Tolerance for comparing PCR efficiency with 100%; 1E-323 is close to the smallest
        /// positive double, so the comparison acts as near-exact equality.
        /// </summary>
        private const double Delta = 1E-323;

        #endregion Constants Definition

        #region Member Variable Definitions
        
        public readonly IAnalysisSource AnalysisSource;
        /// <summary>
        /// Per-assay Cq analyses keyed by assay name; only AnalyzeStudy sets this, after
        /// construction, so it stays null when the constructor is called directly.
        /// </summary>
        private Dictionary<string, CqAnalysis> _cqAnalyses;
        private IList<string> _referenceAssays;
        private IList<string> _targetAssays;
        private string _referenceSample;
        private IList<string> _targetSamples;
        private IList<TechnicalReplicate> _technicalReplicates;
        private IList<TechnicalReplicate> _allTechnicalReplicates;
        private IList<TechnicalReplicate> _referenceSampleReplicates;
        private IList<TechnicalReplicate> _targetSampleReplicates;
        /// <summary>
        /// Mean Cq per replicate/assay pair over rows that have a Cq; read by both delta Cq
        /// calculations and by PopulateRqResult.
        /// </summary>
        private Dictionary<RqKey, double> _cqMean;
        /// <summary>
        /// Delta Cq per replicate/assay pair. The sign convention differs: target assay minus
        /// reference assay in the delta-delta method, reference sample minus target sample in the
        /// efficiency method.
        /// </summary>
        private Dictionary<RqKey, double?> _deltaCqMean;
        private Dictionary<RqKey, double?> _deltaCqStdDev;
        private Dictionary<RqKey, double?> _deltaDeltaCq;
        /// <summary>
        /// Per-replicate divisor for the efficiency method: the geometric mean of E^deltaCq over
        /// reference assays.
        /// </summary>
        private Dictionary<TechnicalReplicate, double> _sampleNormalizers;
        private Dictionary<RqKey, double?> _relativeQuantities;

        /// <summary>
        /// Lower RQ bound per replicate/assay pair; null for reference assays and wherever inputs
        /// are missing.
        /// </summary>
        public Dictionary<RqKey, double?> RqMin
        {
            get;
            protected set;
        }

        public Dictionary<RqKey, double?> RqMax
        {
            get;
            protected set;
        }
        
        #endregion Member Variable Definitions

        #region Method
        
        /// <summary>
        /// True only with exactly one reference assay and every assay at 100% PCR efficiency. A
        /// null efficiency counts as 0% and fails the check. This only reports the conditions;
        /// PerformRqAnalysis picks the algorithm from RqSetting.RqAlgorithm instead.
        /// </summary>
        public bool IsUsingDeltaDeltaCqMethod()
        {
            bool isUsingDeltaDeltaCqMethod = _referenceAssays.Count() == 1;
            foreach (Assay assay in AnalysisSource.Assays)
            {
                if (Math.Abs(assay.PcrEfficiency.GetValueOrDefault() - OneHundredPercent) > Delta)
                {
                    isUsingDeltaDeltaCqMethod = false;
                    break;
                }
            }

            return isUsingDeltaDeltaCqMethod;
        }

        #endregion Method

        #region Property Definitions

        public Dictionary<RqKey, double?> RelativeQuantities
        {
            get { return _relativeQuantities; }
        }

        public IList<string> TargetAssays
        {
            get
            {
                return this._targetAssays;
            }
        }

        private RqSetting RqSetting
        {
            get
            {
                return this.AnalysisSource.AnalysisSetting.RqSetting;
            }
        }

        /// <summary>
        /// A list of replicates filtered according to RQ settings and analysis setting
        /// </summary>
        public IList<TechnicalReplicate> TechnicalReplicates
        {
            get
            {
                return this._technicalReplicates;
            }
        }

        #endregion Property Definitions

        #region Member Functions
         /// <summary>
        /// Analyze the Study for Rq.
        /// </summary>
        /// <returns>
        /// The method returns the calculated RqResult if the analysis is successfully finished;
        /// otherwise, the method returns null.
        /// </returns>
        public static RelativeQuantityAnalysis AnalyzeStudy(IAnalysisSource source)
        {
            // Results are cleared first, so values from a previous run never survive on rows the
            // new analysis does not reach.
            CleanUpResult(source.WellRows.OfType<RqWellRow>());

            // Runs over each assay's full set of well rows; the resulting map is attached to the
            // analysis object further down.
            Dictionary<string, CqAnalysis> cqAnalyses = PerformCqAnalysis(source);

            //do statistics on standard curve, using filtered data
            StandardCurveStatisticsHandler.CalculateStatistics(source.GetFilteredWellRows());

            // The cast requires the source to be a Study; any other IAnalysisSource throws
            // InvalidCastException here. A not-analyzable study returns null before any RQ work is
            // done.
            AnalysisValidator validator = new AnalysisValidator((Study)source);
            if (validator.Message.Type == AnalysisValidatorMessage.AnalysisValidationType.NotAnalyzable)
            {
                return null;
            }

            // The constructor performs the whole RQ computation; the Cq analyses are attached
            // afterwards.
            RelativeQuantityAnalysis result = new RelativeQuantityAnalysis(source);
            result._cqAnalyses = cqAnalyses;

            return result;
        }

        /// <summary>
        /// ParseSampleAndAssayNames must run first because it builds the replicate and assay lists
        /// every later step reads. PopulateRqResult must run last because it reads every dictionary
        /// the analysis fills.
        /// </summary>
        public RelativeQuantityAnalysis(IAnalysisSource source)
        {
            this.AnalysisSource = source;

            ParseSampleAndAssayNames();
            PerformRqAnalysis();
            PopulateRqResult();
        }

        #region Analysis

        private void PerformRqAnalysis()
        {
            // The algorithm comes from the setting, not from IsUsingDeltaDeltaCqMethod, so
            // delta-delta Cq runs whenever selected, even if efficiencies are not 100%.
            if (AnalysisSource.AnalysisSetting.RqSetting.RqAlgorithm == RqAlgorithm.DeltaDeltaCq)
            {
                this.AnalyzeUsingDeltaDeltaCqMethod();
            }
            else
            {
                this.AnalyzeUsingEfficiencyMethod();
            }
        }

        /// <summary>
        /// Builds one CqAnalysis per assay and writes its results back to that assay's rows;
        /// Dictionary.Add throws if two assays share a name.
        /// </summary>
        private static Dictionary<string, CqAnalysis> PerformCqAnalysis(IAnalysisSource analysisSource)
        {
            Dictionary<string, CqAnalysis> cqAnalyses = new Dictionary<string, CqAnalysis>();
            foreach (Assay assay in analysisSource.Assays)
            {
                //for an RQ Analysis the cq analysis should handle ALL well rows so that the calculated mean is accurate
                IList<WellRow> wellRows = analysisSource.GetWellRowsByAssay(assay.Name);
                IEnumerable<RowData> rows = AnalysisBase.ExtractRowData(wellRows);
                CqAnalysis cqAnalysis = new CqAnalysis(rows, assay);

                cqAnalyses.Add(assay.Name, cqAnalysis);
                CqAnalysis.PopulateAnalysisResults(wellRows, cqAnalysis);
            }

            return cqAnalyses;
        }

        /// <summary>
        /// Each step reads the dictionary filled by the one before it, so the order cannot change.
        /// </summary>
        private void AnalyzeUsingDeltaDeltaCqMethod()
        {
            CalculateCqMean();
            CalculateDeltaCqMeanUsingDeltaDeltaCqMethod();
            CalculateDeltaCqStdDevUsingDeltaDeltaCqMethod();
            CalculateDeltaDeltaCqAndRq();

            CalculateRqMinAndMaxUsingDeltaDeltaCqMethod();
        }

        /// <summary>
        /// Bounds are 2^-(ddCq + sd) and 2^-(ddCq - sd), where sd is the delta Cq standard
        /// deviation. Example: ddCq = -2 and sd = 0.5 give min 2^1.5 ≈ 2.83 and max 2^2.5 ≈ 5.66
        /// around RQ 4. Reference assays and pairs missing either input get null bounds.
        /// </summary>
        private void CalculateRqMinAndMaxUsingDeltaDeltaCqMethod()
        {
            RqMin = new Dictionary<RqKey, double?>();
            RqMax = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                foreach (string assay in replicate.Assays)
                {
                    RqKey rqKey = new RqKey(replicate, assay);
                    // Skips keys already added, so a repeated assay name in replicate.Assays does
                    // not make Add throw.
                    if (!RqMin.ContainsKey(rqKey) && !RqMax.ContainsKey(rqKey))
                    {
                        double? min = null;
                        double? max = null;
                        if (!_referenceAssays.Contains(assay))
                        {
                            if(_deltaCqStdDev[rqKey] != null && _deltaDeltaCq[rqKey] != null)
                            {
                                min = Math.Pow(2, -(_deltaDeltaCq[rqKey].Value + _deltaCqStdDev[rqKey].Value));
                                max = Math.Pow(2, -(_deltaDeltaCq[rqKey].Value - _deltaCqStdDev[rqKey].Value));
                            }
                        }

                        RqMin.Add(rqKey, min);
                        RqMax.Add(rqKey, max);
                    }
                }
            }
        }

        /// <summary>
        /// Within each replicate, combines each target assay's Cq deviation with that of the first
        /// reference assay; reference assays get null.
        /// </summary>
        private void CalculateDeltaCqStdDevUsingDeltaDeltaCqMethod()
        {
            _deltaCqStdDev = new Dictionary<RqKey, double?>();
            string referenceAssay = _referenceAssays.First();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                var refCqStdDev = GetReferenceCqStdDev(replicate, referenceAssay);
                foreach (string assay in replicate.Assays)
                {
                    RqKey rqKey = new RqKey(replicate, assay);
                    if (_referenceAssays.Contains(assay))
                    {
                        _deltaCqStdDev[rqKey] = null;
                    }
                    else
                    {
                        _deltaCqStdDev[rqKey] = CalculateDeltaCqStdDev(replicate, assay, refCqStdDev);
                    }
                }
            }
        }

        /// <summary>
        /// Takes CqStdDev from the first row of the assay group; a null value, a missing assay or
        /// an empty group all give 0.
        /// </summary>
        private static double GetReferenceCqStdDev(TechnicalReplicate replicate, string assay)
        {
            double refCqStdDev = 0.0;
            if (replicate.GroupedWellRows.ContainsKey(assay) && replicate.GroupedWellRows[assay].Count > 0)
            {
                refCqStdDev = replicate.GroupedWellRows[assay][0].CqStdDev.GetValueOrDefault();
            }
            return refCqStdDev;
        }

        /// <summary>
        /// Propagates error as sqrt(sdTarget^2 + sdRef^2); for example, 0.3 and 0.4 give 0.5. The
        /// target deviation comes from the first row that has one. The result is null when the
        /// assay is absent or no row has a deviation. The Cast throws if the group holds a row that
        /// is not an RqWellRow.
        /// </summary>
        private double? CalculateDeltaCqStdDev(TechnicalReplicate replicate, string assay, double refCqStdDev)
        {
            if (replicate.GroupedWellRows.ContainsKey(assay))
            {
                var firstRowWithVariation = replicate.GroupedWellRows[assay].Cast<RqWellRow>().Where(wellRow => wellRow.CqStdDev.HasValue).FirstOrDefault();
                if (firstRowWithVariation != null)
                {
                    double cqStdDev = firstRowWithVariation.CqStdDev.Value;
                    return Math.Sqrt(Math.Pow(cqStdDev, 2) + Math.Pow(refCqStdDev, 2));
                }
            }

            return null;
        }

        /// <summary>
        /// The normalizer needs the delta Cq means. RQ needs those means plus the normalizers. The
        /// bounds need RQ, delta Cq and its deviation, so this order is required.
        /// </summary>
        private void AnalyzeUsingEfficiencyMethod()
        {
            CalculateCqMean();
            CalculateDeltaCqMeanUsingEfficiencyMethod();
            CalculateDeltaCqStdDevUsingEfficiencyMethod();
            CalculateSampleNormalizer();
            SetDeltaDeltaCqToNull();
            CalculateRqUsingEfficiencyMethod();

            CalculateRqMinAndMaxUsingEfficiencyMethod();
        }

        /// <summary>
        /// Nulls every computed field on each row, Cq itself included.
        /// </summary>
        private static void CleanUpResult(IEnumerable<RqWellRow> rqWellRows)
        {
            //Clean up previous run result
            foreach (RqWellRow wellRow in rqWellRows)
            {
                wellRow.Cq = null;
                wellRow.CqMean = null;
                wellRow.CqStdDev = null;
                wellRow.DeltaCq = null;
                wellRow.DeltaCqMean = null;
                wellRow.DeltaCqStdDev = null;
                wellRow.DeltaDeltaCq = null;
                wellRow.Rq = null;
                wellRow.RqLowerBound = null;
                wellRow.RqUpperBound = null;
            }
        }

        /// <summary>
        /// Copies computed values onto each RqWellRow of every replicate/assay group and skips
        /// other WellRow kinds. Every lookup except RQ uses the indexer, so each key must exist. RQ
        /// is guarded because the efficiency method stores it only for target assays.
        /// </summary>
        private void PopulateRqResult()
        {
            bool isUsingDeltaDeltaCqMethod = AnalysisSource.AnalysisSetting.RqSetting.RqAlgorithm == RqAlgorithm.DeltaDeltaCq;
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                foreach (string assay in replicate.Assays)
                {
                    RqKey key = new RqKey(replicate, assay);
                    var rows = replicate.GroupedWellRows[assay];
                    // Counts distinct wells in the group: a single-well group stores its delta Cq
                    // in DeltaCq, a multi-well group in DeltaCqMean.
                    int wellName = rows.Select(item => item.WellSlot.Well.Name).Distinct().Count();

                    foreach (WellRow row in rows)
                    {
                        RqWellRow rqRow = row as RqWellRow;
                        if (rqRow == null)
                        {
                            continue;
                        }
                        rqRow.CqMean = _cqMean[key];
                        if (wellName <= 1)
                        {
                            rqRow.DeltaCq = _deltaCqMean[key];
                        }
                        else
                        {
                            rqRow.DeltaCqMean = _deltaCqMean[key];
                        }
                        // Delta-delta Cq is written only for that algorithm; otherwise the row
                        // keeps its current value.
                        if (isUsingDeltaDeltaCqMethod)
                        {
                            rqRow.DeltaDeltaCq = _deltaDeltaCq[key];
                        }
                        if (_relativeQuantities.ContainsKey(key))
                        {
                            rqRow.Rq = _relativeQuantities[key];
                        }

                        rqRow.DeltaCqStdDev = _deltaCqStdDev[key];

                        rqRow.RqLowerBound = RqMin[key];
                        rqRow.RqUpperBound = RqMax[key];
                    }
                }
            }
        }

        /// <summary>
        /// Groups filtered well rows into singleplex or multiplex replicates as the setting says;
        /// both replicate fields end up referencing the same list.
        /// </summary>
        private void ExtractReplicatesAccordingToSetting()
        {
            _technicalReplicates = new List<TechnicalReplicate>();

            Well.Plexity plexity = AnalysisSource.AnalysisSetting.RqSetting.IsSingleplexMethod
                                       ? Well.Plexity.Single
                                       : Well.Plexity.Multi;
            _allTechnicalReplicates = TechnicalReplicate.ExtractReplicates(AnalysisSource.GetFilteredWellRows(),
                                                          plexity);
            _technicalReplicates = _allTechnicalReplicates;
        }

        /// <summary>
        /// Builds assay and sample name lists from the RQ setting, then splits replicates into
        /// reference-sample and target-sample groups. Replicates with no sample go with the
        /// targets.
        /// </summary>
        private void ParseSampleAndAssayNames()
        {
            ExtractReplicatesAccordingToSetting();
            _referenceAssays = new List<string>();
            _targetAssays = new List<string>();
            _targetSamples = new List<string>();
            foreach (Assay assay in RqSetting.ReferenceAssays)
            {
                _referenceAssays.Add(assay.Name);
            }

            foreach (Assay assay in AnalysisSource.Assays)
            {
                if (_referenceAssays.Contains(assay.Name))
                    continue;
                _targetAssays.Add(assay.Name);
            }

            _referenceSample = RqSetting.ReferenceSample.Name;
            foreach (Sample sample in AnalysisSource.Samples)
            {
                // Samples named "NTC" are left out, along with the reference sample.
                if (sample.Name != "NTC" && _referenceSample != sample.Name)
                    _targetSamples.Add(sample.Name);
            }

            _targetSampleReplicates = new List<TechnicalReplicate>();
            _referenceSampleReplicates = new List<TechnicalReplicate>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                //If the target is the well is reference, then the well was an NTC
                if (replicate.Sample == null)
                {
                    _targetSampleReplicates.Add(replicate);
                }
                    //If the target equals the reference, then the well was not an NTC
                else if (replicate.Sample == _referenceSample)
                {
                    _referenceSampleReplicates.Add(replicate);
                }
                    //Otherwise, the target must was another sample
                else
                {
                    _targetSampleReplicates.Add(replicate);
                }
            }
        }

        /// <summary>
        /// A mean is stored for every replicate and for every assay key in that replicate's grouped
        /// rows.
        /// </summary>
        private void CalculateCqMean()
        {
            _cqMean = new Dictionary<RqKey, double>();

            // Organize all the technical replicates into a Dictionary mapping assay to row
            foreach (TechnicalReplicate technicalReplicate in _allTechnicalReplicates)
            {
                Dictionary<string, IList<WellRow>> groupedWellRows = technicalReplicate.GroupedWellRows;
                foreach (string assayName in groupedWellRows.Keys)
                {
                    double meanCq = CalculateMeanOfCqs(groupedWellRows[assayName]);
                    RqKey rqKey = new RqKey(technicalReplicate, assayName);
                    _cqMean.Add(rqKey, meanCq);
                }
            }
        }

        /// <summary>
        /// Delta Cq is the target assay's Cq mean minus the first reference assay's Cq mean in the
        /// same replicate; for example, 24 - 20 = 4. It is null for reference assays and when the
        /// replicate lacks either assay. Only the first reference assay is ever used.
        /// </summary>
        private void CalculateDeltaCqMeanUsingDeltaDeltaCqMethod()
        {
            _deltaCqMean = new Dictionary<RqKey, double?>();
            string currReferenceAssay = _referenceAssays.First();

            foreach (Assay assay in AnalysisSource.Assays)
            {
                foreach (TechnicalReplicate technicalReplicate in _technicalReplicates)
                {
                    RqKey targetKey = new RqKey(technicalReplicate, assay.Name);
                    RqKey referenceKey = new RqKey(technicalReplicate, currReferenceAssay);
                    if (_referenceAssays.Contains(assay.Name)
                        || !technicalReplicate.Assays.Contains(currReferenceAssay)
                        || !technicalReplicate.Assays.Contains(assay.Name))
                    {
                        _deltaCqMean.Add(targetKey, null);
                    }
                    else
                    {
                        //deltaCqMean = targetCqMean - referenceCqMean
                        double value = _cqMean[targetKey] - _cqMean[referenceKey];
                        _deltaCqMean.Add(targetKey, value);
                    }
                }
            }
        }

        /// <summary>
        /// Delta-delta Cq is this replicate's delta Cq minus the matching reference-sample
        /// replicate's delta Cq for the same assay, and RQ = 2^-ddCq. Example: 4 against 6 gives
        /// ddCq -2 and RQ 4. A reference-sample replicate matching itself gives ddCq 0 and RQ 1.
        /// Reference assays, unmatched replicates or a null delta Cq on either side give null,
        /// since nullable subtraction propagates null.
        /// </summary>
        private void CalculateDeltaDeltaCqAndRq()
        {
            _deltaDeltaCq = new Dictionary<RqKey, double?>();
            _relativeQuantities = new Dictionary<RqKey, double?>();

            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                TechnicalReplicate correspondingReferenceSampleReplicate = FindCorrespondingReferenceSampleReplica(replicate);
                foreach (Assay assay in AnalysisSource.Assays)
                {
                    //By default, deltaDeltaCq and relative quantity are null
                    double? deltaDeltaCq = null;
                    RqKey targetKey = new RqKey(replicate, assay.Name);
                    //deltaDeltaCq = DeltaCq(target) - DeltaCq(Reference)

                    if (!_referenceAssays.Contains(assay.Name) && correspondingReferenceSampleReplicate != null)
                    {
                        RqKey referenceKey = new RqKey(correspondingReferenceSampleReplicate, assay.Name);
                        deltaDeltaCq = _deltaCqMean[targetKey] - _deltaCqMean[referenceKey];
                    }
                    _deltaDeltaCq[targetKey] = deltaDeltaCq;

                    double? rq = deltaDeltaCq == null ? null : Math.Pow(2, -deltaDeltaCq.Value);
                    _relativeQuantities[targetKey] = rq;
                }
            }
        }

        /// <summary>
        /// Returns the first reference-sample replicate whose assays include every assay of the
        /// given replicate, or null. List order decides when several qualify.
        /// </summary>
        private TechnicalReplicate FindCorrespondingReferenceSampleReplica(TechnicalReplicate targetReplica)
        {
            foreach (TechnicalReplicate replicate in _referenceSampleReplicates)
            {
                if (!targetReplica.Assays.Any(assay => !replicate.Assays.Contains(assay)))
                {
                    return replicate;
                }
            }

            return null;
        }

        /// <summary>
        /// Here delta Cq is the reference-sample Cq mean minus this replicate's Cq mean for the
        /// same assay, the opposite order from the delta-delta method; for example, 25 - 23 = 2. It
        /// is null when there is no mean for the target key or no matching reference replicate.
        /// Reference assays are included because the normalizer needs them.
        /// </summary>
        private void CalculateDeltaCqMeanUsingEfficiencyMethod()
        {
            _deltaCqMean = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                TechnicalReplicate referenceReplicate = FindCorrespondingReferenceSampleReplica(replicate);
                foreach (Assay assay in AnalysisSource.Assays)
                {
                    RqKey referenceKey = new RqKey(referenceReplicate, assay.Name);
                    RqKey targetKey = new RqKey(replicate, assay.Name);
                    if (_cqMean.ContainsKey(targetKey) && referenceReplicate != null)
                    {
                        _deltaCqMean[targetKey] = _cqMean[referenceKey] - _cqMean[targetKey];
                    }
                    else
                    {
                        _deltaCqMean[targetKey] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the delta-delta version, the reference deviation comes from the same assay in the
        /// matching reference-sample replicate, not from a reference assay in this replicate.
        /// </summary>
        private void CalculateDeltaCqStdDevUsingEfficiencyMethod()
        {
            _deltaCqStdDev = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                TechnicalReplicate referenceReplicate = FindCorrespondingReferenceSampleReplica(replicate);

                foreach (Assay assay in AnalysisSource.Assays)
                {
                    double? stdDev = null;
                    RqKey targetKey = new RqKey(replicate, assay.Name);

                    if (!_referenceAssays.Contains(assay.Name) && referenceReplicate != null)
                    {
                        var refCqStdDev = GetReferenceCqStdDev(referenceReplicate, assay.Name);
                        stdDev = CalculateDeltaCqStdDev(replicate, assay.Name, refCqStdDev);
                    }
                    _deltaCqStdDev[targetKey] = stdDev;
                }

            }
        }

        /// <summary>
        /// Geometric mean over reference assays of E^deltaCq, counting only assays whose delta Cq
        /// is not null. Example: one assay with E = 2 and delta Cq 0.5 gives 2^0.5 ≈ 1.414; two
        /// assays giving 2 and 8 give sqrt(16) = 4.
        /// </summary>
        private void CalculateSampleNormalizer()
        {
            _sampleNormalizers = new Dictionary<TechnicalReplicate, double>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                double temp = 1;
                int referenceCount = 0;
                foreach (string refAssay in _referenceAssays)
                {
                    RqKey refKey = new RqKey(replicate, refAssay);
                    if (_deltaCqMean[refKey] != null)
                    {
                        double eValue = CalculateEvalue(AnalysisSource.GetAssayByName(refAssay).PcrEfficiency.GetValueOrDefault());
                        temp *= Math.Pow(eValue, _deltaCqMean[refKey].Value);
                        ++referenceCount;
                    }
                }

                temp = Math.Pow(temp, 1.0 / referenceCount);
                _sampleNormalizers.Add(replicate, temp);
            }
        }

        /// <summary>
        /// Stores a null delta-delta Cq for every replicate/assay pair, since the efficiency method
        /// produces none.
        /// </summary>
        private void SetDeltaDeltaCqToNull()
        {
            _deltaDeltaCq = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                foreach (string assay in replicate.Assays)
                {
                    RqKey key = new RqKey(replicate, assay);
                    _deltaDeltaCq[key] = null;

                }
            }
        }

        /// <summary>
        /// Bounds are RQ ± RQ·sqrt((dCq·eErr/E)^2 + (ln E·sd)^2), where eErr is the efficiency
        /// error as a fraction. Example: E = 2, eErr = 0.05, dCq = 2, sd = 0.3 and RQ = 4 give
        /// 0.0025 + 0.0432, a deviation of about 0.855, and bounds of about 3.145 and 4.855. Unlike
        /// the delta-delta bounds, these are symmetric about RQ.
        /// </summary>
        private void CalculateRqMinAndMaxUsingEfficiencyMethod()
        {
            RqMin = new Dictionary<RqKey, double?>();
            RqMax = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                foreach (string assay in replicate.Assays)
                {
                    RqKey rqKey = new RqKey(replicate, assay);
                    if (!RqMin.ContainsKey(rqKey) && !RqMax.ContainsKey(rqKey))
                    {
                        double? min = null;
                        double? max = null;
                        if (!_referenceAssays.Contains(assay))
                        {
                            if (_relativeQuantities[rqKey] != null && _deltaCqMean[rqKey] != null   && _deltaCqStdDev[rqKey] != null)
                            {
                                Assay currAssay = AnalysisSource.GetAssayByName(assay);
                                double e = CalculateEvalue(currAssay.PcrEfficiency.GetValueOrDefault());
                                double eError = currAssay.EfficiencyError.GetValueOrDefault() / OneHundredPercent;
                                double west = Math.Pow(_deltaCqMean[rqKey].Value * eError / e, 2);
                                double c = Math.Pow(Math.Log(e) * _deltaCqStdDev[rqKey].Value, 2);
                                double derivation = Math.Sqrt(Math.Pow(_relativeQuantities[rqKey].Value, 2) * (west + c));
                                min = _relativeQuantities[rqKey] - derivation;
                                max = _relativeQuantities[rqKey] + derivation;
                            }
                        }
                        RqMin.Add(rqKey, min);
                        RqMax.Add(rqKey, max);
                    }
                }
            }
        }

        /// <summary>
        /// RQ is E^deltaCq divided by the replicate's normalizer, for target assays only; for
        /// example, 2^2 / 1.414 ≈ 2.83. A null delta Cq gives a null RQ.
        /// </summary>
        private void CalculateRqUsingEfficiencyMethod()
        {
            _relativeQuantities = new Dictionary<RqKey, double?>();
            foreach (TechnicalReplicate replicate in _technicalReplicates)
            {
                foreach (string assay in _targetAssays)
                {
                    double eValue = CalculateEvalue(AnalysisSource.GetAssayByName(assay).PcrEfficiency.GetValueOrDefault());
                    RqKey key = new RqKey(replicate, assay);
                    if (_deltaCqMean[key] != null)
                    {
                        double temp = Math.Pow(eValue, _deltaCqMean[key].Value);
                        double sampleNormalizer = _sampleNormalizers[replicate];
                        _relativeQuantities[key] = temp / sampleNormalizer;
                    }
                    else
                    {
                        _relativeQuantities[key] = null;
                    }
                }
            }
        }

        #endregion Analysis

        #region Helpers

        /// <summary>
        /// Averages only non-null Cq values; with none, 0.0 / 0 yields NaN rather than throwing.
        /// </summary>
        private double CalculateMeanOfCqs(IEnumerable<WellRow> rows)
        {
            double cqs = 0;
            int cqCount = 0;
            foreach (var wellRow in rows)
            {
                cqCount += (wellRow.Cq != null) ? 1 : 0;
                cqs += (wellRow.Cq != null) ? wellRow.Cq.Value : 0;
            }

            return cqs / cqCount;
        }

        /// <summary>
        /// Converts percent efficiency to an amplification factor: 100% gives 2.0, 90% gives 1.9.
        /// </summary>
        private double CalculateEvalue(double pcrEfficiencyPercent)
        {
            return 1.0 + pcrEfficiencyPercent/OneHundredPercent;
        }

        #endregion Helpers
        #endregion Member Functions

        #region Nested Type: RqKey

        /// <summary>
        /// Dictionary key that pairs a replicate with an assay name.
        /// </summary>
        [Serializable]
        public class RqKey
        {
            public readonly TechnicalReplicate TechnicalReplicate;
            public readonly string AssayName;

            public RqKey(TechnicalReplicate replicate, string assay)
            {
                this.TechnicalReplicate = replicate;
                this.AssayName = assay;
            }

            /// <summary>
            /// Hash and equality use the same two parts: the replicate is compared with ==, the
            /// assay name with string.Equals. A null assay name or replicate makes this hash throw.
            /// </summary>
            public override int GetHashCode()
            {
                return this.AssayName.GetHashCode() ^ this.TechnicalReplicate.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                RqKey other = obj as RqKey;
                if (other == null)
                {
                    return false;
                }
                bool retVal = other.TechnicalReplicate == this.TechnicalReplicate;
                return retVal && this.AssayName.Equals(other.AssayName);
            }

            public override string ToString()
            {
                // Formats as sample, then the shared hyphen constant, then assay name.
                return this.TechnicalReplicate.Sample + Eco.Model.Analysis.TechnicalReplicate.Hyphen + this.AssayName;
            }
        }

        #endregion
    }
}
