/*
 * Builds a zipped study file for the view-model tests through chained calls. Sample, Target and
 * Add collect top-level XML in _items. Run creates a RunFile per plate, saved under the plate name
 * plus a dash and a GUID. Well records one react element per well index for a plate, so Run must
 * come first for that plate name. Write saves each run file, puts the plate layouts into the study
 * XML with the cycling steps, and zips everything into Packed.ecos. Dispose deletes the folder and
 * the run and study files of the same names in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Eco.Tests.Support;
using Ionic.Zip;
using Lorroza.Enumerations;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Writes a study file (.ecos): the study XML in the form the model's RdmlReader reads (as in
    /// Model/StudyFileTests), one run file per plate written with <see cref="RunFile"/>, and the zip
    /// around them. Run names get a unique suffix, since Study.Open extracts the runs to the temp folder.
    /// </summary>
    internal class StudyFile : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps each instance's files apart from those of every other
        /// test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EcoTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The study name is random too; Dispose also deletes a file with this name from the temp
        /// folder.
        /// </summary>
        private readonly string _studyName = "Study-" + Guid.NewGuid().ToString("N") + ".ecos";
        private readonly string _experimentClass;
        private readonly string _experimentAttributes;
        private readonly enumApplicationOptions _application;
        private readonly enumExperimentType _experimentType;
        private readonly StringBuilder _items = new StringBuilder();
        /// <summary>
        /// A list keeps the runs in the order they were added, and Write saves them in that order;
        /// each key is the plate's saved name.
        /// </summary>
        private readonly List<KeyValuePair<string, RunFile>> _runs = new List<KeyValuePair<string, RunFile>>();
        /// <summary>
        /// Keyed by plate name without the suffix, then by well index, holding that well's react
        /// XML.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, string>> _wells = new Dictionary<string, Dictionary<int, string>>();

        /// <param name="experimentClass">StdCurveExperiment, RqExperiment, HrmExperiment or GenotypingExperiment.</param>
        public StudyFile(string experimentClass, int pcrCycles, bool melt = false, string experimentAttributes = "",
            enumApplicationOptions application = enumApplicationOptions.enumAbsoluteQuant,
            enumExperimentType experimentType = enumExperimentType.enumStandardCurve)
        {
            _application = application;
            _experimentType = experimentType;
            _experimentClass = experimentClass;
            _experimentAttributes = experimentAttributes;
            PcrCycles = pcrCycles;
            HasMelt = melt;
            Directory.CreateDirectory(_folder);
        }

        public int PcrCycles { get; private set; }

        public bool HasMelt { get; private set; }

        public string Folder
        {
            get { return _folder; }
        }

        /// <summary>Adds any top-level element (marker, controlType) as it is.</summary>
        public StudyFile Add(string xml)
        {
            _items.AppendLine(xml);
            return this;
        }

        public StudyFile Sample(string name, bool reference = false)
        {
            return Add(string.Format("  <sample id=\"{0}\" color=\"ff808080\" reference=\"{1}\" />", name, Bool(reference)));
        }

        public StudyFile Target(string name, string dye, bool reference = false, string quantities = "", string extra = "")
        {
            // The quantities and extra strings are inserted raw, so extra can add attributes to
            // the opening tag.
            return Add(string.Format(
                "  <target id=\"{0}\" color=\"ff0000ff\" quencher=\"NFQ\" reference=\"{1}\" quantityUnit=\"copies\" quantities=\"{2}\" " +
                "autoBaseline=\"true\" autoThreshold=\"true\" baselineStart=\"3\" baselineEnd=\"10\" threshold=\"0.1\" cqVariation=\"0.5\" {3}>" +
                "<dyeId>{4}</dyeId><amplificationEfficiency>100</amplificationEfficiency></target>",
                name, Bool(reference), quantities, extra, dye));
        }

        /// <summary>Adds a plate and returns its run file, for the curves.</summary>
        public RunFile Run(string name)
        {
            // Every plate gets the study's cycle count, and a melt stage when the study has melt.
            var run = new RunFile(_application, _experimentType, pcrCycles: PcrCycles);
            if (HasMelt)
            {
                run.AddMeltStage();
            }
            _runs.Add(new KeyValuePair<string, RunFile>(name + "-" + Guid.NewGuid().ToString("N"), run));
            // Starts an empty layout for the plate; wells never laid are written blank by Wells.
            _wells[name] = new Dictionary<int, string>();
            return run;
        }

        /// <summary>The run file of a plate, for more curves.</summary>
        public RunFile Plate(string name)
        {
            // Matching on the name plus a dash keeps "Plate" apart from "Plate2", since
            // "Plate2-..." does not start with "Plate-".
            return _runs.Single(run => run.Key.StartsWith(name + "-")).Value;
        }

        /// <summary>The saved name of a plate.</summary>
        public string RunName(string name)
        {
            return _runs.Single(run => run.Key.StartsWith(name + "-")).Key;
        }

        /// <summary>Lays one slot per target into a well of a plate (index 0 = A1).</summary>
        public StudyFile Well(string run, int index, string sample, string role, params string[] targets)
        {
            return Well(run, index, sample, role, null, null, targets);
        }

        public StudyFile Well(string run, int index, string sample, string role, double? quantity, string callType, params string[] targets)
        {
            var slots = new StringBuilder();
            // Data ids are index * 4 + slot + 1, so well 2, slot 1 gives 10; ids stay unique while
            // a well has at most four targets.
            for (var i = 0; i < targets.Length; i++)
            {
                // The invariant culture writes quantities with a dot, whatever the machine's
                // culture.
                slots.AppendFormat(CultureInfo.InvariantCulture,
                    "<data id=\"{0}\" index=\"{1}\"><tar id=\"{2}\" assayRole=\"{3}\"{4}{5} /></data>",
                    index * 4 + i + 1, i, targets[i], role,
                    quantity == null ? "" : string.Format(CultureInfo.InvariantCulture, " quantity=\"{0}\"", quantity),
                    callType == null ? "" : string.Format(" callType=\"{0}\"", callType));
            }
            // Throws if Run has not been called for this plate name; laying the same index again
            // replaces the well.
            _wells[run][index] = React(index, sample, slots.ToString());
            return this;
        }

        /// <summary>A well element; the plate has all 48, as the program saves them.</summary>
        private static string React(int index, string sample, string slots)
        {
            return string.Format(
                "      <react id=\"{0}\" index=\"{1}\" reference=\"false\" excl=\"false\" plateControl=\"false\"><sample id=\"{2}\" />{3}</react>\n",
                Eco.Model.Well.GetName(index), index, sample, slots);
        }

        /// <summary>Writes the runs, the study XML and the zip; returns the .ecos path.</summary>
        public string Write()
        {
            var runs = new StringBuilder();
            foreach (var run in _runs)
            {
                run.Value.Write(Path.Combine(_folder, run.Key + ".ecod"));
                runs.AppendFormat(
                    "    <run id=\"{0}\" start=\"2011-02-03T10:00:00\" finish=\"2011-02-03T11:00:00\" computer=\"PC\" ecoversion=\"4.1\" intrumentId=\"ECO-1\" instrumentVersion=\"1.0\" roxNormalization=\"false\" motherPlate=\"false\">\n" +
                    "      <thermalCyclingConditions id=\"0\" />\n{1}    </run>\n",
                    run.Key, Wells(_wells[run.Key.Substring(0, run.Key.LastIndexOf('-'))]));
            }
            var melt = HasMelt
                ? "    <step type=\"MELT_CURVE\" stage=\"2\" collectRamp=\"true\" collectHold=\"false\"><nr>3</nr><description>Melt</description><temperature><temperature>95</temperature><duration>15</duration></temperature></step>\n"
                : "";
            // Step 2 loops back to step 1 PcrCycles times; the experiment id is the
            // namespace-qualified class name.
            var xml =
                "<rdml version=\"1.1\" rdmlEcoVersion=\"4.0\">\n" + _items +
                "  <thermalCyclingConditions id=\"0\">\n" +
                "    <step type=\"PCR\" stage=\"1\" collectRamp=\"false\" collectHold=\"true\"><nr>1</nr><description>PCR</description><temperature><temperature>60</temperature><duration>30</duration></temperature></step>\n" +
                "    <step><nr>2</nr><loop><goto>1</goto><repeat>" + PcrCycles + "</repeat></loop></step>\n" + melt +
                "  </thermalCyclingConditions>\n" +
                "  <experiment id=\"Eco.Model." + _experimentClass + "\" " + _experimentAttributes + ">\n" +
                "    <description>" + _experimentClass + "</description>\n" + runs +
                "  </experiment>\n</rdml>\n";
            var xmlPath = Path.Combine(_folder, _studyName);
            File.WriteAllText(xmlPath, xml);
            var studyPath = Path.Combine(_folder, "Packed.ecos");
            using (var zip = new ZipFile())
            {
                // An empty directory puts each file at the root of the zip.
                zip.AddFile(xmlPath, string.Empty);
                foreach (var run in _runs)
                {
                    zip.AddFile(Path.Combine(_folder, run.Key + ".ecod"), string.Empty);
                }
                zip.Save(studyPath);
            }
            return studyPath;
        }

        /// <summary>A rising amplification curve whose midpoint is at cycle <paramref name="midpoint"/>.</summary>
        public double[] Amplification(double midpoint)
        {
            // A logistic curve over cycles 1..PcrCycles that rises from 0.1 toward 1.1; at the
            // midpoint it is 0.1 + 0.5 = 0.6, so with midpoint 15, cycle 15 gives 0.6.
            return Enumerable.Range(1, PcrCycles).Select(cycle => 0.1 + 1.0 / (1.0 + Math.Exp(-(cycle - midpoint)))).ToArray();
        }

        /// <summary>A curve that does not rise.</summary>
        public double[] Flat()
        {
            return Enumerable.Repeat(0.1, PcrCycles).ToArray();
        }

        public void Dispose()
        {
            // Deletes the folder recursively, then the run and study files of the same names in
            // the temp folder, where Study.Open extracts them.
            Directory.Delete(_folder, true);
            File.Delete(Path.Combine(Path.GetTempPath(), _studyName));
            foreach (var run in _runs)
            {
                File.Delete(Path.Combine(Path.GetTempPath(), run.Key + ".ecod"));
            }
        }

        private static string Wells(Dictionary<int, string> wells)
        {
            // Always writes 48 react elements; an index with no laid well gets an empty well with
            // an empty sample id.
            return string.Concat(Enumerable.Range(0, 48).Select(index => wells.ContainsKey(index) ? wells[index] : React(index, "", "")));
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }
    }
}
