/*
 * Checks a study for conditions that block or limit analysis and collects the resulting texts in
 * an AnalysisValidatorMessage. The constructor runs every check at once, so Message is filled as
 * soon as the object exists and is not rebuilt afterwards. A validator made before the study
 * changes keeps the old result. Three independent groups of checks run in order: plate controls
 * for multi-experiment, non-genotyping studies, reference assay and sample setup for RQ studies,
 * and reference wells and melt data for HRM studies. Missing plate controls are recorded through
 * CanContinue, and the RQ and HRM problems through NotAnalyzable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.Common;
using Eco.Model.AnalysisSettings;

namespace Eco.Model.Analysis
{
    public class AnalysisValidator
    {
        /// <summary>
        /// Cap on how many experiment names the plate-control message lists; any further names are
        /// replaced by a single ellipsis line.
        /// </summary>
        private const int MAX_ERROR_COUNT = 10;
        private readonly Study _study;
        private AnalysisValidatorMessage _message;

        public AnalysisValidatorMessage Message
        {
            get { return _message; }
        }
        public AnalysisValidator(Study study)
        {
            _study = study;
            CheckIfValid();
        }

        private void CheckIfValid()
        {

            // A fresh message is created before any check runs, so all three groups record into
            // the same new object.
            _message = new AnalysisValidatorMessage();

            // Group analysis requires that every experiment has plate control
            if (_study.IsMultiExperimentStudy && !_study.IsGenotyping)
            {
                // Without a master plate, only this combined text is recorded and the
                // per-experiment plate-control check is skipped.
                if (!_study.IsMasterPlateExist())
                {
                    _message.CanContinue("Missing 'Mother Plate' and 'Plate Control'.\n\nPlease assign a 'Mother Plate' from 'Plate Layout'.");
                }
                else
                {
                    List<string> experimentNames;
                    // The names returned through experimentNames are the ones listed in the
                    // message built below.
                    if (!_study.IsEachExperimentHasPlateControlAssigned(out experimentNames))
                    {
                        _message.CanContinue(MissingPlateControlMessage(experimentNames));
                    }
                }
            }

            if (_study.IsRq)
            {
                var setting = _study.AnalysisSetting;
                var assays = _study.Assays;
                var samples = _study.Samples;

                const string notSetRqHintMessage = "Select reference assay and sample in Analysis Settings to display histogram.";
                // The RQ checks form an else-if chain, so only the first failing condition is
                // reported. For example, a study with no reference sample chosen gets the hint
                // text even if it also lacks target assays.
                var refAssays = setting.RqSetting.ReferenceAssays;
                if (refAssays.Count == 0 || setting.RqSetting.ReferenceSample == null)
                    _message.NotAnalyzable(notSetRqHintMessage);
                else if (refAssays.Count == assays.Count)
                {
                    // Reaching here with every assay chosen as a reference, for example 3 assays
                    // and 3 reference assays, leaves no target assay.
                    _message.NotAnalyzable("Study must contain at least one Target Assay and one Reference Assay to display histogram.");
                }
                else if (samples.Count(sample => sample.IsReference) == 0 || samples.Count(sample => !sample.IsReference) == 0)
                {
                    // These counts come from the IsReference flag on the samples, apart from the
                    // reference sample chosen in the settings.
                    _message.NotAnalyzable("Study must contain at least one Target Sample and one Reference Sample to display histogram.");
                }
                else if (_study.HasNoTargetSampleAssigned || _study.HasNoReferenceSampleAssigned)
                {
                    _message.NotAnalyzable("Study must contain at least one Target Sample and one Reference Sample assigned to display histogram.");
                }
                else if (_study.HasNoTargetAssayAssigned || _study.HasNoReferenceAssayAssigned)
                {
                    _message.NotAnalyzable("Study must contain at least one Target Assay and one Reference Assay assigned to display histogram.");
                }
            }

            if (_study.IsHrm)
            {
                var noAnalysisMessage = string.Empty;
                // Only the first selected assay is examined; other selected assays are not checked
                // for a reference well.
                var selectedAssay = _study.Assays.FirstOrDefault(assay => assay.IsSelected);
                if (selectedAssay != null)
                {
                    // Well rows are matched to the assay by name, and a reference well is looked
                    // for among them.
                    if (!_study.WellRows.Any(item => item.WellSlot.Assay.Name == selectedAssay.Name && item.WellSlot.Well.IsReference))
                        noAnalysisMessage = "Select reference sample for each displayed assay to display difference plot.";
                }
                // Only the first well row's melt data is inspected, and an empty Xticks array
                // there is taken as no HRM stage. With no well rows, this check is skipped.
                if (_study.WellRows.Any() && _study.WellRows.First().MeltCurveData.Xticks.Length == 0)
                {
                    // The two texts are joined with CRLF, so both problems reach one NotAnalyzable
                    // call.
                    noAnalysisMessage = !string.IsNullOrEmpty(noAnalysisMessage)
                                            ? noAnalysisMessage + "\r\nExperiment does not contain a High Resolution Melt stage in Thermal Profile."
                                            : "Experiment does not contain a High Resolution Melt stage in Thermal Profile.";
                }
                if (noAnalysisMessage.Length > 0)
                {
                    _message.NotAnalyzable(noAnalysisMessage);
                }
            }
        }

        /// <summary>
        /// Builds the plate-control text. For example, 12 names list the first 10, one per indented
        /// line, then a '...' line and the request to assign controls; 3 names list all three and
        /// add no ellipsis.
        /// </summary>
        private string MissingPlateControlMessage(ICollection<string> experimentNames)
        {
            var totalCount = experimentNames.Count;
            var msg = new StringBuilder();
            msg.Append(StringUtility.Pluralize("The following experiment{0} not have 'Plate Control' assigned:\n\n  ", experimentNames.Count, "s do", " does"));
            msg.Append(string.Join("\n  ", experimentNames.ToArray(), 0, totalCount > MAX_ERROR_COUNT ? MAX_ERROR_COUNT : totalCount));
            if (totalCount > MAX_ERROR_COUNT) msg.Append("\n...");
            msg.Append("\n\nPlease assign a 'Plate Control' for each experiment.");

            return msg.ToString();
        }
    }
}
