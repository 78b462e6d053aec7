/*
 * Checks a loaded PlateTemplate and collects readable error messages. Validate runs every instance
 * check in a fixed order and ignores their bool results, so all problems are reported together;
 * the last check also changes wells. The static IsValid methods check single wells against the
 * lists they are given and are not called by Validate. All of them add their findings to the
 * caller's errorMessages.
 */
using System;
using System.Collections.Generic;
using Eco.Common;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using Lorroza.Enumerations;

namespace PlateLayoutTemplate
{
    public class Validator
    {
        private readonly PlateTemplate _plateTemplate;

        public Validator(PlateTemplate plateTemplate)
        {
            _plateTemplate = plateTemplate;
        }

        public void Validate(List<string> errorMessages)
        {
            IsBothAssaysAndSamplesEmpty(errorMessages);
            IsAssayNamesHasCommas(errorMessages);
            AreAlleleBasesUnassigned(errorMessages);
            AreMarkerBasesInConflict(errorMessages);
            AreMarkerChannelsInConflict(errorMessages);
            IsSampleNamesHasCommas(errorMessages);
            IsControlTypeNamesHasCommas(errorMessages);
            IsControlTypeShortNamesTooLongOrEmpty(errorMessages);
            IsSampleConflictAssignment(errorMessages);
        }

        /// <summary>
        /// Groups rows by exact, case-sensitive well name. When a well appears more than once, its
        /// distinct non-empty sample names decide the result: two or more give a conflict message,
        /// exactly one is copied onto every row of that well, and none changes nothing. For A1
        /// listed twice, once with "S1" and once blank, both rows end up with S1.
        /// </summary>
        private void IsSampleConflictAssignment(List<string> errorMessages)
        {
            var wells = _plateTemplate.Wells.GroupBy(well => well.WellName).Select(
                group => group.First());

            foreach (var well in wells)
            {
                var matchedWells = _plateTemplate.Wells.Where(item => item.WellName == well.WellName);
                if (matchedWells.Count() > 1)
                {
                    var sampleNames = matchedWells.Where(item => !string.IsNullOrEmpty(item.SampleName)).Select(item => item.SampleName).Distinct();
                    if (sampleNames.Count() > 1)
                    {
                        // Only one message is added per well, however many names clash.
                        errorMessages.Add("Conflicting sample in well " + well.WellName);
                    }
                    else if (sampleNames.Count() == 1)
                    {
                        foreach (var matchedWell in matchedWells)
                        {
                            // This writes into the template's own wells, so anything that reads
                            // the template afterwards sees the filled-in names.
                            matchedWell.SampleName = sampleNames.First();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts exactly one letter from A to F followed by one digit from 1 to 8, in either
        /// case: "b7" passes, while "G1" and "A10" fail, which gives 48 valid names.
        /// </summary>
        public static Regex _wellRegex = new Regex("\\A([a-fA-F][1-8])\\Z", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// An empty name gets its own message before the pattern is tried.
        /// </summary>
        public static bool IsValidWellId(PlateWell well, List<string> errorMessages)
        {
            if (string.IsNullOrEmpty(well.WellName))
            {
                errorMessages.Add("Missing well name.");
                return false;
            }

            // The whole name must match, so surrounding spaces make it fail.
            if (!_wellRegex.IsMatch(well.WellName))
            {
                errorMessages.Add(string.Format("Invalid well name {0}", well.WellName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A blank assay name is allowed; otherwise it must equal some assay's name, ignoring case.
        /// </summary>
        public static bool IsValidAssayAssigned(List<PlateAssay> assays, PlateWell plateWell, List<string> errorMessages)
        {
            if (!string.IsNullOrEmpty(plateWell.AssayName)
                    && assays.All(assay => !assay.Name.Equals(plateWell.AssayName, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessages.Add(string.Format("Well {0} has an invalid assay {1}.", plateWell.WellName, plateWell.AssayName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as IsValidAssayAssigned but checked against marker names, with the same assay
        /// wording in the message.
        /// </summary>
        public static bool IsValidMarkerAssigned(List<PlateMarker> markers, PlateWell plateWell, List<string> errorMessages)
        {
            if (!string.IsNullOrEmpty(plateWell.AssayName)
                    && markers.All(marker => !marker.Name.Equals(plateWell.AssayName, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessages.Add(string.Format("Well {0} has an invalid assay {1}.", plateWell.WellName, plateWell.AssayName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// A blank sample name is allowed; otherwise it must match some sample's name, ignoring
        /// case.
        /// </summary>
        public static bool IsValidSampleAssigned(List<PlateSample> samples, PlateWell plateWell, List<string> errorMessages)
        {
            if (!string.IsNullOrEmpty(plateWell.SampleName)
                    && samples.All(sample => !sample.Name.Equals(plateWell.SampleName, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessages.Add(string.Format("Well {0} has an invalid sample {1}.", plateWell.WellName, plateWell.SampleName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports only when assays, markers and samples are all empty; having any one of them is
        /// enough to pass.
        /// </summary>
        private bool IsBothAssaysAndSamplesEmpty(List<string> errorMessages)
        {
            if (!_plateTemplate.Assays.Any()
                && !_plateTemplate.Markers.Any()
                && !_plateTemplate.Samples.Any())
            {
                errorMessages.Add("Assay and Sample sections cannot both be empty.");
                return true;
            }
            return false;
        }

        private bool IsAssayNamesHasCommas(List<string> errorMessages)
        {
            var isIncorrect = false;
            // Adds one message per assay whose name contains a comma, because names are written as
            // unquoted CSV fields and a comma would split the name in two.
            foreach (var assay in _plateTemplate.Assays.Where(assay => assay.Name.Contains(",")))
            {
                errorMessages.Add(string.Format("Assay name {0} has invalid character.", assay.Name));
                isIncorrect = true;
            }
            return isIncorrect;
        }

        private bool AreAlleleBasesUnassigned(List<string> errorMessages)
        {
            var isIncorrect = false;
            // The marker checks treat a null list as having nothing to report.
            if (_plateTemplate.Markers == null)
            {
                return false;
            }
            foreach (var marker in _plateTemplate.Markers)
            {
                // Both allele bases must be non-empty; each marker missing either one gets its own
                // message.
                if (string.IsNullOrEmpty(marker.Allele1Base)
                    || string.IsNullOrEmpty(marker.Allele2Base))
                {
                    errorMessages.Add(string.Format("The bases for assay {0} cannot be empty.", marker.Name));
                    isIncorrect = true;
                }
            }
            return isIncorrect;
        }

        private bool AreMarkerBasesInConflict(List<string> errorMessages)
        {
            var isIncorrect = false;
            if (_plateTemplate.Markers == null)
            {
                return false;
            }
            foreach (var marker in _plateTemplate.Markers)
            {
                // Bases that are equal ignoring case, such as "A" and "a", count as a conflict.
                // Two empty bases also compare equal, so such a marker gets this message as well
                // as the empty-base one.
                if (string.Compare(marker.Allele1Base, marker.Allele2Base, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    errorMessages.Add(string.Format("The bases for assay {0} cannot be similar.", marker.Name));
                    isIncorrect = true;
                }
            }
            return isIncorrect;
        }

        private bool AreMarkerChannelsInConflict(List<string> errorMessages)
        {
            var isIncorrect = false;
            if (_plateTemplate.Markers == null)
            {
                return false;
            }
            foreach (var marker in _plateTemplate.Markers)
            {
                if (HasDyeConflict(marker.Reporter1, marker.Reporter2))
                {
                    errorMessages.Add(string.Format("The reporters for assay {0} are in conflict.", marker.Name));
                    isIncorrect = true;
                }
            }
            return isIncorrect;
        }

        /// <summary>
        /// HasDyeConflict treats reporters that map to the same number as clashing.
        /// </summary>
        private static readonly Dictionary<enumReporter, int> DyeChannels = new Dictionary<enumReporter, int>
                                                                                {
                                                                                    {enumReporter.FAM, 0},
                                                                                    {enumReporter.MAX, 0},
                                                                                    {enumReporter.MNP, 1},
                                                                                    {enumReporter.TET, 2},
                                                                                    {enumReporter.Pentachlorofluorescein, 2},
                                                                                    {enumReporter.HEX, 3},
                                                                                    {enumReporter.TYE, 3}
                                                                                };
        /// <summary>
        /// True only when both reporters are in DyeChannels with the same number: FAM with MAX is a
        /// conflict and FAM with HEX is not. A reporter missing from the map never conflicts, and
        /// passing the same mapped reporter twice returns true.
        /// </summary>
        public static bool HasDyeConflict(enumReporter r1, enumReporter r2)
        {
            return DyeChannels.ContainsKey(r1) && DyeChannels.ContainsKey(r2) &&
                    DyeChannels[r1] == DyeChannels[r2];
        }

        private bool IsSampleNamesHasCommas(List<string> errorMessages)
        {
            var isIncorrect = false;
            // Applies the same comma rule as for assay names, here to sample names.
            foreach (var sample in _plateTemplate.Samples.Where(sample => sample.Name.Contains(",")))
            {
                errorMessages.Add(string.Format("Sample name {0} has invalid character.", sample.Name));
                isIncorrect = true;
            }
            return isIncorrect;
        }

        private bool IsControlTypeNamesHasCommas(List<string> errorMessages)
        {
            // The control type checks are skipped when the template says control types don't
            // apply.
            if (!_plateTemplate.IsControlTypeApplicable)
            {
                return false;
            }

            var isIncorrect = false;
            // Only names are checked here; abbreviations are left to the next check.
            foreach (var controlType in _plateTemplate.ControlTypes.Where(item => item.Name.Contains(",")))
            {
                errorMessages.Add(string.Format("Control type name {0} has invalid character.", controlType.Name));
                isIncorrect = true;
            }
            return isIncorrect;
        }

        private bool IsControlTypeShortNamesTooLongOrEmpty(List<string> errorMessages)
        {
            if (!_plateTemplate.IsControlTypeApplicable)
            {
                return false;
            }

            var isIncorrect = false;
            // Each control type gets at most one message, either for a missing abbreviation or for
            // one longer than MaxShortnameLength, which is declared as 2.
            foreach (var controlType in _plateTemplate.ControlTypes)
            {
                if (string.IsNullOrEmpty(controlType.ShortName))
                {
                    errorMessages.Add(string.Format("Control type name {0} has no abbreviated name.", controlType.Name));
                    isIncorrect = true;
                }
                else if (controlType.ShortName.Length > PlateControlType.MaxShortnameLength)
                {
                    errorMessages.Add(string.Format("Control type {0} contains an invalid abbreviated name.", controlType.Name));
                    isIncorrect = true;
                }
            }
            return isIncorrect;
        }
    }
}
