/*
 * Builds synthetic qPCR data for standard-curve and Cq-variation tests. It loads stored experiment
 * files, rewrites each well's assay, role and quantity, and replaces the well's amplification data
 * with a generated logistic curve on a linear baseline. The setup methods fill Data and
 * WellRowData side by side, standard plate first and unknown plate second, so the two lists share
 * one order. CreateCqVarationTestData instead assembles a two-plate Study: a master plate of
 * standards with plate controls at quantity 5000, and a slave plate whose curves are all shifted
 * by a requested number of cycles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eco.Model.AnalysisSettings;

namespace Eco.Model.Analysis
{
    public class StandardCurveTestData
    {
        /// <summary>
        /// These shape constants drive GenerateFlourescenceData. Each curve has 45 cycles and grows
        /// by a factor of 1 + PcrEfficiency per cycle, and its midpoint cycle is 53 -
        /// 3·ln(quantity).
        /// </summary>
        public static readonly int NumCycles = 45;
        public static readonly double PcrEfficiency = 0.9;
        public static readonly string AssayName = "TestAssay";
        public static readonly double CqVsQuantitySlope = 3;
        public static readonly double CqVsQuantityOffset = -53;
        public static readonly double BaselineSlope = 0.1;
        public static readonly double BaselineOffset = 2.0;
        /// <summary>
        /// Cycles below this index carry only the baseline and no amplification component.
        /// </summary>
        public static readonly double MinimumSafeBaselineCycle = 5;

        private const string StandardExperiment = "Experiments\\02-03-11  standard curve PBGD.ecod";
        private const string UnkownExperiment = "Experiments\\02-03-11  standard curve_Feb03_2011_123118PM.ecod";
        public List<RowData> Data;
        public List<WellRow> WellRowData;

        /// <summary>
        /// Data is left unset here, and each factory method supplies it before any plate setup
        /// runs.
        /// </summary>
        private StandardCurveTestData()
        {
            WellRowData = new List<WellRow>();
        }

        public static List<RowData> CreateCqTestData()
        {
            var myself = new StandardCurveTestData {Data = new List<RowData>()};
            myself.SetupStandardPlate();
            myself.SetupUnknownPlate();
            return myself.Data;
        }

        /// <summary>
        /// This runs the same setup as CreateCqTestData, so both plates are reloaded and new random
        /// quantities are drawn; only the returned list differs.
        /// </summary>
        public static List<WellRow> CreateCqTestWellRowData()
        {
            var myself = new StandardCurveTestData {Data = new List<RowData>()};
            myself.SetupStandardPlate();
            myself.SetupUnknownPlate();
            return myself.WellRowData;
        }

        private void SetupUnknownPlate()
        {
            Experiment exp = Experiment.Load(UnkownExperiment, null, null, null, false);
            int number = exp.WellTable.WellRows.Count;
            var quantities = new ObservableCollection<double>();
            // The generator is unseeded, so unknown quantities differ from run to run. Each lies
            // in [2500, 20000), the same span as the standard plate.
            Random rand = new Random();
            for (int i = 0; i < number; i++)
                quantities.Add((rand.NextDouble() * 17500 + 2500));

            int index = 0;
            foreach (WellRow wellRow in exp.WellTable.WellRows)
            {
                // Only the first row becomes a standard and carries the random quantity list.
                // Every later row is an unknown, and its slot quantity still sets the position of
                // its curve.
                if (index == 0)
                {
                    wellRow.WellSlot.Assay.Name = AssayName;
                    wellRow.WellSlot.AssayRole = AssayRole.StandardRole;
                    wellRow.WellSlot.Assay.Quantities = quantities;
                    wellRow.WellSlot.Quantity = quantities[index];
                    var fluorescenceData = GenerateFlourescenceData(quantities[index], PcrEfficiency, 0);
                    RowData rowData = new RowData(wellRow.WellSlot, fluorescenceData);
                    wellRow.ComponentPcrData = rowData;
                    WellRowData.Add(wellRow);
                    Data.Add(rowData);
                }
                else
                {
                    wellRow.WellSlot.Assay.Name = AssayName;
                    wellRow.WellSlot.AssayRole = AssayRole.UnknownRole;
                    wellRow.WellSlot.Quantity = quantities[index];
                    var fluorescenceData = GenerateFlourescenceData(quantities[index], PcrEfficiency, 0);
                    var rowData = new RowData(wellRow.WellSlot, fluorescenceData);
                    wellRow.ComponentPcrData = rowData;
                    WellRowData.Add(wellRow);
                    Data.Add(rowData);
                }
                index++;
            }
        }

        private void SetupStandardPlate()
        {
            Experiment exp = Experiment.Load(StandardExperiment, null, null, null, false);
            ObservableCollection<double> quantities = new ObservableCollection<double>
                                                          {
                                                              2500,
                                                              5000,
                                                              10000,
                                                              20000
                                                          };

            var index = 0;
            foreach (WellRow wellRow in exp.WellTable.WellRows)
            {
                wellRow.WellSlot.Assay.Name = AssayName;
                wellRow.WellSlot.AssayRole = AssayRole.StandardRole;
                wellRow.WellSlot.Assay.Quantities = quantities;
                // Quantities cycle through the four standards by row order: rows 0 to 3 get 2500,
                // 5000, 10000 and 20000, and row 4 starts again at 2500.
                var qIndex = index % 4;
                wellRow.WellSlot.Quantity = quantities[qIndex];
                var fluorescenceData = GenerateFlourescenceData(quantities[qIndex], PcrEfficiency, 0);
                var rowData = new RowData(wellRow.WellSlot, fluorescenceData);
                wellRow.ComponentPcrData = rowData;
                WellRowData.Add(wellRow);
                Data.Add(rowData);
                index++;
            }
        }

        /// <summary>
        /// Each cycle gets the logistic value 1/(1+(1+efficiency)^-(cycle-offset)), which is 0.5
        /// above baseline at cycle = offset. Math.Log is the natural log, so quantity 2500 gives
        /// offset -(3·7.82 - 53) ≈ 29.5 and quantity 20000 gives about 23.3: more template rises
        /// earlier. A positive cqOffset delays the whole curve by that many cycles.
        /// </summary>
        private static double[] GenerateFlourescenceData(double quantity, double efficiency, double cqOffset)
        {
            double[] result = new double[NumCycles];
            var offset = -(CqVsQuantitySlope * Math.Log(quantity) + CqVsQuantityOffset) + cqOffset;

            for (int i = 0; i < NumCycles; i++)
            {
                var exponent = i - offset;
                // Early cycles are forced to zero before the baseline is added, so they stay flat.
                result[i] = i < MinimumSafeBaselineCycle ? 0 : 1 / (1 + Math.Pow(1 + efficiency, -exponent));
                result[i] += CalculateBaselineLevel(i);
            }

            return result;
        }

        /// <summary>
        /// This linear drift is added to every cycle: cycle 0 reads 2.0 and cycle 44 reads 6.4.
        /// </summary>
        private static double CalculateBaselineLevel(double cycle)
        {
            return BaselineSlope * cycle + BaselineOffset;
        }

        /// <summary>
        /// The master plate is added first, so AllExperiments[0] is the master and the assay set up
        /// below is the one on its first well row. Automatic baseline and threshold are switched
        /// off and fixed values are set in their place.
        /// </summary>
        public static IAnalysisSource CreateCqVarationTestData(double variation)
        {
            var study = new Study();

            study.AddExperiment(CreateMasterPlate());
            study.AddExperiment(CreateSlavePlate(variation));

            Assay assay = study.AllExperiments[0].WellTable.WellRows[0].WellSlot.Assay;
            assay.IsAutoBaseline = false;
            assay.IsAutoThreshold = false;
            assay.ManualDeltaRnThreshold = 0.5;
            assay.BaselineStart = 1;
            assay.BaselineEnd = 6;
            assay.BaselineStart = 1;
            assay.BaselineEnd = 6;
            assay.CqVariationThreshold = 0.5;
            var assays = new List<Assay> {assay};
            study.Assays = new ItemSelectCollection<Assay>(assays);
            study.AnalysisSetting = new AnalysisSetting(study);

            return study;
        }


        private static Experiment CreateMasterPlate()
        {
            Experiment exp = Experiment.Load(StandardExperiment, null, null, null, false);
            exp.PlateLayout.IsMasterPlate = true;
            ObservableCollection<double> quantities = new ObservableCollection<double>
                                                          {
                                                              2500,
                                                              5000,
                                                              10000,
                                                              20000
                                                          };

            var index = 0;
            foreach (WellRow wellRow in exp.WellTable.WellRows)
            {
                wellRow.WellSlot.Assay.Name = "Assay_0";
                wellRow.WellSlot.AssayRole = AssayRole.StandardRole;
                wellRow.WellSlot.Assay.Quantities = quantities;
                wellRow.WellSlot.Well.Excluded = false;
                var qIndex = index % 4;
                wellRow.WellSlot.Quantity = quantities[qIndex];
                // In each run of four rows, the second row is the 5000 standard and becomes a
                // plate control, matching the 5000 control placed on the slave plate.
                if (wellRow.WellSlot.Quantity == 5000)
                    wellRow.WellSlot.Well.IsPlateControl = true;
                var fluorescenceData = GenerateFlourescenceData(quantities[qIndex], PcrEfficiency, 0);
                wellRow.ComponentPcrData = new RowData(wellRow.WellSlot, fluorescenceData);
                index++;
            }

            return exp;
        }

        private static Experiment CreateSlavePlate(double cqVariation)
        {
            // Every curve on this plate, the control included, is shifted by cqVariation. The
            // control's midpoint therefore sits that many cycles away from the master's 5000
            // controls.
            Experiment exp = Experiment.Load(UnkownExperiment, null, null, null, false);
            exp.PlateLayout.IsMasterPlate = false;

            int number = exp.WellTable.WellRows.Count;
            var quantities = new ObservableCollection<double>();
            Random rand = new Random();
            for (int i = 0; i < number; i++)
                quantities.Add((rand.NextDouble() * 17500 + 2500));

            int index = 0;
            foreach (WellRow wellRow in exp.WellTable.WellRows)
            {
                wellRow.WellSlot.Well.Excluded = false;
                if (index == 0)
                {
                    wellRow.WellSlot.Assay.Name = "Assay_0";
                    wellRow.WellSlot.AssayRole = AssayRole.StandardRole;
                    wellRow.WellSlot.Well.IsPlateControl = true;
                    wellRow.WellSlot.Assay.Quantities = quantities;
                    // The first row is set to 5000 both in the shared list and on its slot, so its
                    // curve matches the master controls apart from the shift.
                    quantities[0] = 5000;
                    wellRow.WellSlot.Quantity = 5000;
                    var fluorescenceData = GenerateFlourescenceData(quantities[0], PcrEfficiency, cqVariation);
                    wellRow.ComponentPcrData = new RowData(wellRow.WellSlot, fluorescenceData);
                }
                else
                {
                    wellRow.WellSlot.Assay.Name = "Assay_0";
                    wellRow.WellSlot.AssayRole = AssayRole.UnknownRole;
                    wellRow.WellSlot.Quantity = quantities[index];
                    var fluorescenceData = GenerateFlourescenceData(quantities[index], PcrEfficiency, cqVariation);
                    wellRow.ComponentPcrData = new RowData(wellRow.WellSlot, fluorescenceData);
                }
                index++;
            }

            return exp;
        }
    }
}
