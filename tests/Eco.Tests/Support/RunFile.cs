using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lorroza.Enumerations;

namespace Eco.Tests.Support
{
    /// <summary>
    /// Writes a run file (.ecod) in the plain-text format that the EcoData stand-in reads (format
    /// documented at the top of stubs/EcoData/ecodata.c), from values a test gives. The run has a
    /// PCR stage of <c>pcrCycles</c> cycles; assays and samples get ids in the order they are
    /// added; wells are 0..47 (A1 = 0, A2 = 1, ..., F8 = 47).
    /// </summary>
    /// <example>
    /// var run = new RunFile();
    /// int gapdh = run.AddAssay("GAPDH", enumReporter.FAM);
    /// int s1 = run.AddSample("S1");
    /// run.AddWell(0, s1, gapdh, enumAssayRole.Unknown);
    /// run.AddAmplification(0, enumReporter.FAM, curve);
    /// run.Write(path);
    /// </example>
    public class RunFile
    {
        private readonly List<string> _lines = new List<string>();
        private readonly List<string> _stages = new List<string>();
        private int _assayCount;
        private int _sampleCount;

        public RunFile(
            enumApplicationOptions application = enumApplicationOptions.enumAbsoluteQuant,
            enumExperimentType experimentType = enumExperimentType.enumStandardCurve,
            enumDetectionChemistry chemistry = enumDetectionChemistry.TAQ_PROBE,
            int pcrCycles = 40)
        {
            Application = application;
            ExperimentType = experimentType;
            Chemistry = chemistry;
            _stages.Add(Line("stage", (int)enumStageType.PCR, pcrCycles, "PCR"));
            _stages.Add(Line("step", 95, 10, 0, 0, 0));
            _stages.Add(Line("step", 60, 30, 0, 0, 1));
        }

        public enumApplicationOptions Application { get; set; }
        public enumExperimentType ExperimentType { get; set; }
        public enumDetectionChemistry Chemistry { get; set; }
        public bool RoxNormalization { get; set; }
        public bool Singleplex { get; set; }

        /// <summary>Adds a melt stage from <paramref name="from"/> to <paramref name="to"/> °C.</summary>
        public RunFile AddMeltStage(double from = 60, double to = 95)
        {
            _stages.Add(Line("stage", (int)enumStageType.MELT_CURVE, 1, "Melt"));
            _stages.Add(Line("step", from, 15, 0, 1, 0));
            _stages.Add(Line("step", to, 15, 0, 0, 0));
            return this;
        }

        /// <summary>Adds an assay (amplicon) and returns its id. A NaN threshold means none is set.</summary>
        public int AddAssay(string name, enumReporter reporter, enumQuencher quencher = enumQuencher.NFQ,
            int color = unchecked((int)0xFF0000FF), bool reference = false, double efficiency = 1.0,
            int baselineStart = 3, int baselineEnd = 15, double threshold = double.NaN, string unit = "",
            params double[] quantities)
        {
            _lines.Add(Line("amplicon", name, (int)reporter, (int)quencher, color, reference, efficiency,
                baselineStart, baselineEnd, threshold, unit, List(quantities)));
            return _assayCount++;
        }

        /// <summary>Adds a sample and returns its id.</summary>
        public int AddSample(string name, int color = unchecked((int)0xFF808080), bool reference = false)
        {
            _lines.Add(Line("sample", name, color, reference));
            return _sampleCount++;
        }

        /// <summary>Defines a well with one assay in slot 0.</summary>
        public RunFile AddWell(int well, int sample, int assay, enumAssayRole role, int quantityIndex = -1)
        {
            return AddWell(well, sample, new[] { assay }, new[] { role }, new[] { quantityIndex });
        }

        /// <summary>
        /// Defines a well: its sample (-1 for none) and per slot the assay id, role and
        /// standard-quantity index (-1 for none).
        /// </summary>
        public RunFile AddWell(int well, int sample, int[] assays, enumAssayRole[] roles, int[] quantityIndexes = null,
            bool omit = false, bool reference = false)
        {
            quantityIndexes = quantityIndexes ?? assays.Select(a => -1).ToArray();
            _lines.Add(Line("well", well, sample, omit, reference, List(assays), List(roles.Select(r => (int)r)),
                List(quantityIndexes)));
            return this;
        }

        /// <summary>
        /// Adds an amplification curve (one value per cycle) of a well: the component curve of the
        /// reporter and the Rn and delta Rn curves of the next slot. Call once per slot, in slot order.
        /// </summary>
        public RunFile AddAmplification(int well, enumReporter reporter, double[] values)
        {
            AddCurve(well, enumResultType.Fluorescence, reporter, values);
            AddCurve(well, enumResultType.AmplificationRn, reporter, values);
            return AddCurve(well, enumResultType.AmplificationDeltaRn, reporter, values);
        }

        /// <summary>
        /// Adds a melt curve (values at the given temperatures) of the next slot of a well, as both
        /// the melt curve and the component melt curve.
        /// </summary>
        public RunFile AddMelt(int well, enumReporter reporter, double[] temperatures, double[] values)
        {
            AddCurve(well, enumResultType.MeltCurveFluorescence, reporter, values, temperatures);
            return AddCurve(well, enumResultType.MeltCurveComponentPcr, reporter, values, temperatures);
        }

        /// <summary>Adds one result curve of a well; x values (temperatures) are optional.</summary>
        public RunFile AddCurve(int well, enumResultType type, enumReporter reporter, double[] values, double[] x = null)
        {
            _lines.Add(Line("curve", well, (int)type, (int)reporter, List(values), List(x ?? new double[0])));
            return this;
        }

        public void Write(string path)
        {
            var text = new StringBuilder();
            text.AppendLine("ecod\t1");
            text.AppendLine(Line("session", (int)Application, (int)ExperimentType, (int)Chemistry, 0,
                Path.GetFileNameWithoutExtension(path), "ECO-TEST", "test", "test"));
            text.AppendLine(Line("run", 0, 0));
            text.AppendLine(Line("protocol", "Test"));
            _stages.ForEach(line => text.AppendLine(line));
            text.AppendLine(Line("rox", RoxNormalization));
            text.AppendLine(Line("rq", Singleplex));
            _lines.ForEach(line => text.AppendLine(line));
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        private static string Line(params object[] fields)
        {
            return string.Join("\t", fields.Select(Format));
        }

        private static string List<T>(IEnumerable<T> values)
        {
            return string.Join(",", values.Select(v => Format(v)));
        }

        private static string Format(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture).Replace("NaN", "nan");
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
