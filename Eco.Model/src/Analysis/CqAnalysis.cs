using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Common;

namespace Eco.Model.Analysis
{
    /// <summary>
    /// Holds per-well baseline fits, baseline-corrected curves and Cq values; all per-well arrays
    /// share one index, the position of the row in Rows.
    /// </summary>
    [Serializable]
    public class CqAnalysis
    {
        #region [ CONSTANTS ]

        public static readonly double NoCqFound = double.NaN;
        public const double DefaultAutoThreshold = 0.02;
        public const int NumCycles4NoAmp = 10; // max number of cycles used to determine no amplification curve

        // no amplification curves are expected to be essentially flat with noise
        // we place a limit on how steep curves can be to be consided "flat"
        // this has been arbitrarily decided based on the shapes we see necessary to eliminate
        public const double MaxLinearSlope = 0.005; 

        /// <summary>
        /// Maximum absolute error (in data units) allowed when fitting a line to fit a curve
        /// </summary>
        public const double MaxFitError = 0.002;

        /// <summary>
        /// Maximum relative error (i.e. abs err / val) allowed when fitting a line to fit a curve
        /// </summary>
        public const double MaxFitRelErr = 0.01;

        /// <summary>
        /// Rows is enumerated several times, so it must yield the same rows in the same order on
        /// every pass or the per-well arrays fall out of step.
        /// </summary>
        public readonly IEnumerable<RowData> Rows;

        public double[] CqValues;
        public double[] BaselineSlope;
        public double[] BaselineOffset;

        /// <summary>
        /// Cycle number in which the baseline begins.
        /// </summary>
        public int[] BaselineStart;

        /// <summary>
        /// Last cycle number (inclusive) of the baseline.
        /// </summary>
        public int[] BaselineEnd;
        public List<double[]> BaselineCorrected;
        public Assay Setting;

        #endregion

        /// <summary>
        /// Populates the analysis results back into the experiment.
        /// </summary>
        public static void PopulateAnalysisResults(IList<WellRow> wellRows, CqAnalysis analysis)
        {
            double[] cqValues = analysis.CqValues;
            int index = 0;
            // wellRows must be in the same order as the analysed rows and no longer than them, or
            // the arrays are indexed out of step or out of range.
            foreach (var wellRow in wellRows)
            {
                // NaN marks a curve that never crossed the threshold; it is stored as a null Cq
                // rather than a number.
                wellRow.Cq = double.IsNaN(cqValues[index]) ? null : cqValues[index];
                // The stored curve is smoothed, while Cq was found on a separately smoothed copy
                // of the same corrected data, so both see the same values.
                wellRow.AmplificationDeltaRnData.Fluorescences = ThreePointSmooth(analysis.BaselineCorrected[index]);
                wellRow.CqThreshold = analysis.Setting.DeltaRnThreshold;
                wellRow.BaselineStart = analysis.BaselineStart[index];
                wellRow.BaselineEnd = analysis.BaselineEnd[index];
                index++;
            }
        }

        #region [ CQ ANALYSIS ]

        public CqAnalysis(IEnumerable<RowData> rowData, Assay setting)
        {
            Rows = rowData;
            Setting = setting;

            // Order matters: the baseline must exist before it is subtracted, and the auto
            // threshold reads the fitted baselines and must be stored before FindAllCqValues reads
            // DeltaRnThreshold.
            CalculateBaseline();
            RemoveBaselineFromComponentPcr();
            if (setting.IsAutoThreshold)
            {
                setting.AutoDeltaRnThreshold = AutoSetCqThreshold();
            }
            FindAllCqValues();
        }

        /// <summary>
        /// Sorts the caller's list in place. An empty list sets Error and returns NaN, so callers
        /// must check Error before using the value.
        /// </summary>
        private double GetMedian(List<double> Vals, ref bool Error)

        {
            if (Vals.Count() == 0)
            {
                Error = true;
                return (double.NaN);
            }
            Error = false;

            if (Vals.Count() ==1 )
            {
                return (Vals[0]);
            }

            Vals.Sort();

            int center = Vals.Count() / 2;
            if (Vals.Count() % 2 == 0)
            {
                // even number of elements, no single median; return average of the two adjacent middle values
                return (0.5 * (Vals[center] + Vals[center - 1]));
            }
            else
            {
                // odd number of elemnts, there's a center one
                return (Vals[center]);
            }
        }

        // 
        // Input - None
        // Outputs - the chosen threshold, or the default threshold when no good answer is found
        //

        private double AutoSetCqThreshold()
        {
            double AutoThreshold = DefaultAutoThreshold;
            // Relative signal level on each well's fitted sigmoid; it is raised by 0.01 per retry
            // and never passes 0.1.
            double RelThreshold = 0.05;  // Make sure that the asymptote flourescence signal is at least RelThreshold*max signal.

            List<double> DRnAtThreshold = new List<double>();
            List<double> DRnAt90 = new List<double>();
            int NumRows = 0;

            List<SigmoidModel> ModelCache = new List<SigmoidModel>();

            foreach (var rowdata in Rows)
            {
                double[] Fluorescences = rowdata.Fluorescences;
                SigmoidModel CurrentModel = new SigmoidModel(Fluorescences, BaselineOffset[NumRows], BaselineSlope[NumRows]);
                ModelCache.Add(CurrentModel);

                double Dataval = CurrentModel.GetBaselineSubtractedSignalAtThresholdVal(RelThreshold);
                if (CurrentModel.IsValidThreshold(Dataval))
                {
                    DRnAtThreshold.Add(Dataval);
                }

                // Despite the list name, this samples the fitted sigmoid at 0.6, and that is the
                // upper reference level.
                Dataval = CurrentModel.GetPredictedSigmoidSignal(0.6);
                if (CurrentModel.IsValidThreshold(Dataval))
                {
                    DRnAt90.Add(Dataval);
                }
                NumRows += 1;
            }

            int NumElements = NumRows;

            bool Error = false;
            double TargetVal = GetMedian(DRnAtThreshold, ref Error);
            bool Error90 = false;
            double Target90Val = GetMedian(DRnAt90, ref Error90);

            // A negative median means typical curves are still below zero at this level, so the
            // level is raised step by step. The loop ends once the median turns non-negative, a
            // list comes up empty, or the level reaches 0.1.
            while ((!Error) && (TargetVal < 0.0) && (RelThreshold < 0.1))
            {
                RelThreshold += MaxFitRelErr;

                DRnAtThreshold = new List<double>();
                for (int index = 0; index < NumElements; index++)
                {
                    SigmoidModel CurrentModel = ModelCache[index];
                    double Dataval = CurrentModel.GetBaselineSubtractedSignalAtThresholdVal(RelThreshold);
                    if (CurrentModel.IsValidThreshold(Dataval))
                    {
                        DRnAtThreshold.Add(Dataval);
                    }
                }

                Error = false;
                TargetVal = GetMedian(DRnAtThreshold, ref Error);
            }

            // The upper level must lie above the lower one for the log-scale blend below to place
            // thresholds between them.
            if ((Error) || (Error90) || (Target90Val <= TargetVal) )
            {
                // Give up and go with the default threshold
                AutoThreshold = DefaultAutoThreshold;
                return (AutoThreshold);
            }

            // Both values must be positive so Log10 below stays finite.
            if ((TargetVal <= 0.0) || (Target90Val <= 0.0))
            {
                // Just another edge case that we don't want to have to think about
                AutoThreshold = DefaultAutoThreshold;
                return (AutoThreshold);
            }
            

            // Raise the threshold until no curve shows a pathological rise in its first cycles.
            bool AllClear = false;
            // Each pass raises the target by 1 percent until every curve clears its first five
            // cycles. There is no cap on passes, so the loop runs until ClearsFirstNCycles passes
            // every curve.
            while (!AllClear)
            {
                int index = 0;
                AllClear = true;
                foreach (var rowdata in Rows)
                {
                    if (! ModelCache[index].ClearsFirstNCycles(TargetVal, NumCycles4NoAmp / 2, MaxLinearSlope, 0.1))
                    {
                        AllClear = false;
                        break;
                    }
                    index++;
                }
                if (!AllClear)
                {
                    TargetVal *= 1.01;
                }
            }

            //Blend two thresholds placed between the target and the 90% level on a log scale
            double LogTarget90 = Math.Log10(Target90Val);
            double LogTarget = Math.Log10(TargetVal);
            // The log gap is split into quarters. For example, target 0.01 and upper 1.0 give
            // LogStep 0.5, blend values 0.0316 and 0.1, and a threshold of 0.9*0.0316 + 0.1*0.1,
            // about 0.0385.
            double LogStep = (LogTarget90 - LogTarget) / 4.0;
            double LowerBlendVal = Math.Pow(10.0, LogTarget + LogStep);
            double UpperBlendVal = Math.Pow(10.0, LogTarget + 2.0 * LogStep);
            double w1 = 0.90; double w2 = 1.0-w1;
            AutoThreshold = w1*LowerBlendVal + w2*UpperBlendVal;

            return (AutoThreshold);
        }

        private void RemoveBaselineFromComponentPcr()
        {
            BaselineCorrected = new List<double[]>();
            int rowIndex = 0;

            foreach (var rowdata in Rows)
            {
                double[] Fluorescences = rowdata.Fluorescences;

                int numCycles = Fluorescences.Length;
                double[] NewFluorescences = new double[numCycles];
                for (int i = 0; i < numCycles; i++)
                {
                    // Index i is the zero-based cycle index, matching the x values used when the
                    // baseline was fitted in FitBaselineManual.
                    double BaselineVal = BaselineSlope[rowIndex] * i + BaselineOffset[rowIndex];
                    NewFluorescences[i] = Fluorescences[i] - BaselineVal;
                }

                BaselineCorrected.Add(NewFluorescences);
                rowIndex++;
            }
        }

        private void CalculateBaseline()
        {
            int numRows = Rows.Count();
            BaselineSlope = new double[numRows];
            BaselineOffset = new double[numRows];
            BaselineStart = new int[numRows];
            BaselineEnd = new int[numRows];

            int index = 0;
            foreach (var rowdata in Rows)
            {
                float[] baselineParms = FitBaseline(rowdata.Fluorescences);
                BaselineOffset[index] = baselineParms[0];
                BaselineSlope[index] = baselineParms[1];
                // The fit returns cycle numbers as floats, so they are rounded to the nearest
                // whole cycle.
                BaselineStart[index] = (int) (Math.Round(baselineParms[2]));  // cycle numbers should always end up being integer or a half
                BaselineEnd[index] = (int) (Math.Round(baselineParms[3]));  // but just in case their not convert to nearest cycle to follow convention
                index++;
            }
        }

        /// <summary>
        /// Returns the baseline offset and slope for this amplification curve.
        /// If baseline is in automatic mode, this function determines the optimal baseline
        /// </summary>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        private float[] FitBaseline(double[] amplitude)
        {
            float[] outputBaseline;
            if (Setting.IsAutoBaseline)
            {
                outputBaseline = FitBaselineAutomatic(amplitude);
            }
            else
            {
                // Manual start and end are one-based cycle numbers. They must have values here,
                // since .Value throws when they are null.
                float[] sloff = FitBaselineManual(amplitude, Setting.BaselineStart.Value, Setting.BaselineEnd.Value);
                outputBaseline = new float[4];
                outputBaseline[0] = sloff[0];
                outputBaseline[1] = sloff[1];
                outputBaseline[2] = Setting.BaselineStart.Value;
                outputBaseline[3] = Setting.BaselineEnd.Value;
            }
            return outputBaseline;
        }

        /// <summary>
        /// Fallback baseline: cycles 3 to 5 at a flat line through the third point. With four or
        /// more cycles it looks for the longest window starting at cycle 3 that is flat and fits
        /// well.
        /// </summary>
        private static float[] FitBaselineDefault(double[] amplitude)
        {
            float offset = 0.0F;
            if (amplitude.Length > 2)
            {
                offset = (float)amplitude[2];
            }
            float[] finalBaseline = new float[] { offset, 0.0F, 3.0F, 5.0F};
            
            // initial values
            int numCycles = amplitude.Length;
            if (numCycles > 3)
            {
                int baselineStart = 3;
                int baselineEnd = 5;
                // Window ends count down from 90 percent of the run; the first window that passes
                // the slope and fit tests wins. For example, 40 cycles tries ends 36, 35, and so
                // on down to 6.
                for (int newbaselineEnd = (int)(numCycles * 0.9); newbaselineEnd > (baselineStart + 2); newbaselineEnd--)
                {
                    float[] resultSloffPair = FitBaselineManual(amplitude, baselineStart, newbaselineEnd);
                    float slope = resultSloffPair[1];
                    float error = resultSloffPair[2];
                    float relerr = resultSloffPair[3];

                    if (slope > MaxLinearSlope)
                    {
                        continue;
                    }

                    // A window is rejected only when both the absolute and the relative error are
                    // too large; passing either test is enough.
                    if ((error > MaxFitError) && (relerr > MaxFitRelErr))
                    {
                        continue;
                    }

                    finalBaseline[0] = resultSloffPair[0];
                    finalBaseline[1] = resultSloffPair[1];
                    finalBaseline[2] = baselineStart;
                    finalBaseline[3] = newbaselineEnd;

                    if (newbaselineEnd <= NumCycles4NoAmp)
                    {
                        // can't reduce the end any further so we're in the clear
                        break;
                    }

                    // For a long window, the end is pulled back three cycles, keeping the baseline
                    // clear of where the rise may begin.
                    finalBaseline[3] = newbaselineEnd - 3;
                    break;
                }
            }
            else if (numCycles < 3)
            {
                finalBaseline[1] = 0.0F;
                finalBaseline[2] = 1.0F;
                finalBaseline[3] = numCycles;
                if (numCycles > 0)
                {
                    finalBaseline[0] = (float) amplitude[0];
                }
                else
                {
                    finalBaseline[0] = 0.0F;
                }

            }
            return finalBaseline;
        }

        /// <summary>
        /// Returns true if the given sample matches a no amplification pattern
        /// </summary>
        private static bool ConsistentWithNoAmplification(double[] amplitude, ref float slope, ref float offset)
        {
            // fit a line near the start of the data (global) and a line further along (local)
            // then check how well each line fits the last cycles of the data
            float globalPredictedSlope = 0.0f;
            float globalPredictedIntercept = 0.0f;
            float localPredictedSlope = 0.0f;
            float localPredictedIntercept = 0.0f;

            FitCurve(2, 5, 0, amplitude, ref globalPredictedSlope, ref globalPredictedIntercept);
            // The local fit uses at most 5 points from index 5 onward. The caller only passes
            // curves of 10 or more cycles, so the count stays positive.
            FitCurve(5, Math.Min(5, amplitude.Length - 5), 0, amplitude, ref localPredictedSlope, ref localPredictedIntercept);
            // A negative slope means the short fits were unsuitable, so both fits are retried over
            // wider ranges. A NaN slope fails this test and is not retried.
            if ((globalPredictedSlope < 0.0f) || (localPredictedSlope < 0.0f)) // fitting by startcycle=2, 5 pts, no skip failed, try wider range
            {
                FitCurve(2, NumCycles4NoAmp, 0, amplitude, ref globalPredictedSlope, ref globalPredictedIntercept);
                FitCurve(NumCycles4NoAmp, Math.Min(NumCycles4NoAmp, amplitude.Length - NumCycles4NoAmp), 
                    0, amplitude, ref localPredictedSlope, ref localPredictedIntercept);
                if (globalPredictedSlope < 0.0f)  // still failed, take all remaining half of the data and fit that
                {
                    FitCurve(2, amplitude.Length / 2, 0, amplitude, ref globalPredictedSlope, ref globalPredictedIntercept);
                }
            }
            int startTakeAllCycles = amplitude.Length - NumCycles4NoAmp;
            
            // The last index is left out, so the comparison covers indices from Length - 10 up to
            // Length - 2, nine points. The tenth slot keeps cycle 0 with amplitude 0.
            int maxNumCycles = amplitude.Length - 1;  // add 1 extra for intepolation purposes
            int maxLinePts = NumCycles4NoAmp; // max points to fit the line
            float[] justCyclesGlobal = new float[maxLinePts];
            float[] justAmplitudesGlobal = new float[maxLinePts];

            float[] justCyclesPastInitialPointLocal = null;
            float[] justAmplitudesPastInitialPointLocal = null;

            int globalCount = 0;
            // Only indices of 10 or more go into the local comparison. On short runs this trims
            // the local window so it does not overlap the early cycles.
            int startTakeLocalCycles = Math.Max(NumCycles4NoAmp, startTakeAllCycles);
            int numForLocal = NumCycles4NoAmp;
            if (startTakeLocalCycles > startTakeAllCycles)
            {
                numForLocal -= startTakeLocalCycles - startTakeAllCycles;
            }
            justCyclesPastInitialPointLocal = new float[numForLocal];
            justAmplitudesPastInitialPointLocal = new float[numForLocal];
            int localCount = 0;
            for (int i = startTakeAllCycles; i < maxNumCycles; i++)
            {
                justCyclesGlobal[globalCount] = i;
                justAmplitudesGlobal[globalCount] = (float)amplitude[i];
                globalCount++;
                if (i >= NumCycles4NoAmp)
                {
                    justCyclesPastInitialPointLocal[localCount] = i;
                    justAmplitudesPastInitialPointLocal[localCount] = (float) amplitude[i];
                    localCount++;
                }
            }

            float[] predictedLineGlobal = { globalPredictedIntercept, globalPredictedSlope };
            float[] fitErrorsGlobal = ComputeFitError(justCyclesGlobal, justAmplitudesGlobal, predictedLineGlobal);
            float absoluteErrorGlobal = fitErrorsGlobal[0];
            float relativeErrorGlobal = fitErrorsGlobal[1];

            float[] predictedLineLocal = { localPredictedIntercept, localPredictedSlope };
            float[] fitErrorsLocal = ComputeFitError(justCyclesPastInitialPointLocal, justAmplitudesPastInitialPointLocal, predictedLineLocal);
            float absoluteErrorLocal = fitErrorsLocal[0];
            float relativeErrorLocal = fitErrorsLocal[1];

            // its consistent if local line fits near that curve
            if ((absoluteErrorLocal <= MaxFitError) || (relativeErrorLocal <= MaxFitRelErr))
            {
                slope = localPredictedSlope;
                offset = localPredictedIntercept;
                return true;
            }

            // if the local line doesn't fit -  check the global line. if Global fit fails return false
            if ((absoluteErrorGlobal <= MaxFitError) || (relativeErrorGlobal <= MaxFitRelErr))
            {
                slope = globalPredictedSlope;
                offset = globalPredictedIntercept;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fit a curve against (x,y) pairs starting from start_cycle, taking points, taking [point] per y value
        /// </summary>
        /// <param name="start_cycle">starting cycle</param>
        /// <param name="pts"># of points to take</param>
        /// <param name="skip"># of indices to skip going to next point</param>
        /// <param name="amplitudes">amplitude data</param>
        /// <param name="slope">returned slope</param>
        /// <param name="intercept">returned intercept</param>
        private static void FitCurve(int start_cycle, int pts, int skip, double[] amplitudes,
            ref float slope, ref float intercept)
        {
            float[] xvals = new float[pts];
            float[] yvals = new float[pts];
            // Results stay NaN when any requested point falls past the end of the data; callers
            // test for NaN to skip that placement.
            slope = float.NaN;
            intercept = float.NaN;
            for (int i = 0; i < pts; i++)
            {
                // For example, start 4, skip 1 and 3 points gives x values 4, 6 and 8.
                xvals[i] = (float) start_cycle + i * (skip + 1);
                if (xvals[i] >= amplitudes.Length)
                {
                    return;
                }
                yvals[i] = (float) amplitudes[(int) xvals[i]];
            }
            float[] resultPair = LinearFit(xvals, yvals);
            slope = resultPair[1];
            intercept = resultPair[0];
        }

        private static double[] ThreePointSmooth(double[] amplitude)
        {
            // each inner point is replaced by the average of itself and its two neighbours;
            // the first and last points keep their raw values
            double[] newAmplitude = new double[amplitude.Count()];
            if (amplitude.Count() < 3)
            {
                for (int i = 0; i < amplitude.Count(); i++)
                {
                    newAmplitude[i] = amplitude[i];
                }
                return newAmplitude;
            }
            newAmplitude[0] = amplitude[0];
            int lastElement = amplitude.Count() - 1;
            newAmplitude[lastElement] = amplitude[lastElement];
            for (int i = 1; i < amplitude.Count() - 1; i++)
            {
                newAmplitude[i] = (amplitude[i - 1] + amplitude[i] + amplitude[i + 1]) / 3;
            }
            return newAmplitude;
        }

        private static float[] FitBaselineAutomatic(double[] amplitude)
        {
            float[] outputBaseline = new float[4];
            // Fewer than 10 cycles is too short for the no-amplification check, which reads
            // windows of 10 cycles.
            if (amplitude.Length < NumCycles4NoAmp) // trivially default
            {
                return FitBaselineDefault(amplitude);
            }
            float predictedSlope = 0.0f; float predictedIntercept = 0.0f;

            // check if its a simple no amplification curve. if it fails we'll proceed the longer way
            bool isNoAmp = ConsistentWithNoAmplification(amplitude, ref predictedSlope, ref predictedIntercept);
            if (isNoAmp)
            {
                outputBaseline[0] = predictedIntercept;
                outputBaseline[1] = predictedSlope;
                outputBaseline[2] = ConvertIndexToCycleNumber(2); // cycle number starts at 1, but baseline starts at 3rd cycle
                outputBaseline[3] = ConvertIndexToCycleNumber(amplitude.Length-1);
                return outputBaseline;
            }
            // figure it out the long way

            // legal combos: startCycle spaced 5, 7, or 9 apart, test skip values 0,1,2,3 (every,every other, every three, every four)
            int[] startCycleSpacings = { 5, 7, 9 };
            int[] skipValues = { 0, 1, 2, 3 };

            List<Tuple<double, SigmoidModel>> errorList = new List<Tuple<double, SigmoidModel>>(); 

            // iterate through parameters sets, try all combinations of those points
            foreach (int startStep in startCycleSpacings)
            {
                foreach (int skip in skipValues)
                {
                    // The last start cycle is limited so that every sampled point, plus one more
                    // cycle, fits inside the data.
                    int maxStartCycle = amplitude.Length - startStep * (skip + 1) - 1;
                    for (int startCycle = 2; startCycle < maxStartCycle; startCycle++)
                    {
                        FitCurve(startCycle, startStep, skip, amplitude, ref predictedSlope,
                            ref predictedIntercept);
                        if (float.IsNaN(predictedIntercept) || float.IsNaN(predictedSlope))
                        {
                            continue;
                        }

                        // compute the predicted sigmoid curve for each segment
                        SigmoidModel curSigmoidModel = new SigmoidModel(amplitude, predictedIntercept, predictedSlope);
                        // get median error of simple sigmoid model starting at that point
                        double avgError = curSigmoidModel.ComputeMedianError();
                        errorList.Add(new Tuple<double, SigmoidModel>(avgError,curSigmoidModel));
                    }
                }
            }

            // sort by error
            errorList.Sort((eltA, eltB) => eltA.Item1.CompareTo(eltB.Item1));

            const double baselineRelativeSlopeThreshold = 0.025;
            // The best model is the first entry after sorting. If no placement produced a fit,
            // errorList is empty and indexing it throws.
            int tentativeLineStart = errorList[0].Item2.GetLastLinearCycle(baselineRelativeSlopeThreshold);
            double sigmoidOffset = errorList[0].Item2.GetSigmoidOffset();  // cycle number of the point of inflection
            if (tentativeLineStart < 5)  // if its crazy early assume there's some hope we can just do the default
            {
                return FitBaselineDefault(amplitude);
            }

            // When the linear part ends ten or more cycles before the inflection point, the end is
            // moved to ten cycles before the inflection point.
            if (tentativeLineStart <= sigmoidOffset - NumCycles4NoAmp) // fit comes too quick on trailing amplification, push the threshold back a cycle or two grabbing less curvature data last
            {
                tentativeLineStart = (int)sigmoidOffset - NumCycles4NoAmp;
            }

            if (tentativeLineStart >= amplitude.Length) // if its too late in the curve, just default the line again
            {
                return FitBaselineDefault(amplitude);
            }
            
            // Blend fits over progressively longer segments that all end at the tentative line start
            //
            float NonlinearFraction = 0.70f;
            float LinearFraction = 1.0f - NonlinearFraction;
            int localStart = Math.Max(3, tentativeLineStart - 5);
            float blendedSlope = 0.0f;
            float blendedIntercept = 0.0f;
            FitCurve(localStart, tentativeLineStart - localStart + 1, 0, amplitude, ref blendedSlope, ref blendedIntercept);

            // Segments run from each earlier start up to tentativeLineStart inclusive, going back
            // as far as index 2.
            for (int segmentStart = localStart - 1; segmentStart >= 2; segmentStart--)
            {
                float segmentSlope = 0.0f;
                float segmentIntercept = 0.0f;
                FitCurve(segmentStart, tentativeLineStart - segmentStart + 1, 0, amplitude, ref segmentSlope, ref segmentIntercept);
                blendedIntercept = LinearFraction * segmentIntercept + NonlinearFraction * blendedIntercept;
                blendedSlope = LinearFraction * segmentSlope + NonlinearFraction * blendedSlope;
            }

            outputBaseline[0] = blendedIntercept;
            outputBaseline[1] = blendedSlope;
            outputBaseline[2] = ConvertIndexToCycleNumber(2); // cycle number starts at 1, but baseline starts at 3rd cycle
            // The end is stored as a one-based cycle number.
            outputBaseline[3] = ConvertIndexToCycleNumber(tentativeLineStart);

            return outputBaseline;
        }

        private static int ConvertCycleNumberToIndex(int cycle)
        {
            return cycle - 1;
        }

        private static int ConvertIndexToCycleNumber(int index)
        {
            return index + 1;
        }

        /// <summary>
        /// Given a baseline range, fit a line to the range of data and return [offset, slope, fittedness].
        /// The fittedness is the (largest absolute error, relative absolute error) the fit line has against the
        /// actual points in the range.
        /// </summary>
        /// <param name="amplitude"></param>
        /// <param name="startCycle"></param>
        /// <param name="endCycle"></param>
        /// <returns></returns>
        private static float[] FitBaselineManual(double[] amplitude, int startCycle, int endCycle)
        {
            float[] result = { 0, 0, 0, 0 };

            // Cycles are clamped into 1..Length. An empty or reversed range gives zero-length
            // arrays, which produce a zero line.
            startCycle = startCycle < 1 ? 1 : startCycle;
            endCycle = endCycle > amplitude.Length ? amplitude.Length : endCycle;
            
            int range = Math.Max(0, endCycle - startCycle + 1);
            float[] y = new float[range];
            float[] x = new float[range];

            for (int i = startCycle; i <= endCycle; i++)
            {
                int index = i - startCycle;
                // The array names are swapped: x holds amplitudes and y holds zero-based cycle
                // indices, and the calls below pass them as (x = cycles, y = amplitudes).
                x[index] = (float)amplitude[ConvertCycleNumberToIndex(i)];
                y[index] = ConvertCycleNumberToIndex(i);
            }
            float[] resultPair = LinearFit(y, x);
            float[] errorPair = ComputeFitError(y, x, resultPair);

            result[0] = resultPair[0]; result[1] = resultPair[1];
            result[2] = errorPair[0]; result[3] = errorPair[1];

            return result;
        }

        /// <summary>
        /// Find Cq values for all data
        /// </summary>
        private void FindAllCqValues()
        {
            int numRows = Rows.Count();
            CqValues = new double[numRows];
            double threshold = Setting.DeltaRnThreshold;
            int index = 0;
            foreach (var rowdata in Rows)
            {
                CqValues[index] = FindCqValue(rowdata.Xticks, BaselineCorrected[index], threshold, BaselineEnd[index]);
                index++;
            }
        }

        /// <summary>
        /// Finds the Cq value for a given amplification curve.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        private static double FindCqValue(double[] x, double[] data_not_smoothed, double threshold, double baselineEnd)
        {
            double[] data = ThreePointSmooth(data_not_smoothed);
            double cq = NoCqFound;
            // The search runs backward from the last cycle, so the last crossing at or after the
            // baseline end wins. A product at or below zero means the two points straddle or touch
            // the threshold.
            for (int index = data.Count() - 1; index >= baselineEnd; index--)
            {
                int leftIndex = index - 1;
                int leftCycle = leftIndex;
                int rightCycle = index;
                // Cycle positions are used only when Xticks has one value per data point;
                // otherwise the array indices stand in for cycles.
                if ((x != null) && (x.Length == data.Count()))
                {
                    leftCycle = (int) x[leftIndex];
                    rightCycle = (int) x[index];
                }
                double comparer = data[index] - threshold;
                double comparer2 = data[leftIndex] - threshold;
                double intersects = comparer * comparer2;
                if (intersects <= 0.0)
                {
                    // found it!
                    cq = FindIntersection(leftCycle, rightCycle, data[leftIndex], data[index], threshold);
                    break;
                }
            }
            return cq;
        }

        private static double FindIntersection(int c1, int c2, double f1, double f2, double y)
        {
            // Linear interpolation between the two points. For example, cycles 20 and 21 with
            // values 0.01 and 0.03 and threshold 0.02 give 20.5. Equal values divide by zero.
            double a = (y - f1) * (c2 - c1) / (f2 - f1);
            double x = c1 + a;
            return x;
        }

        #endregion

        #region [ CORE LINEAR FIT COMPUTATION ]

        public static float[] LinearFit(float[] x, float[] y)
        {
            float sum_xi = 0.0f;
            float sum_yi = 0.0f;
            float sum_xiyi = 0.0f;
            float sum_sq_xi = 0.0f;
            float slope = 0.0f;
            float offset = 0.0f;

            float[] returnValues = new float[2];
            if ((x != null) && (y != null) && (x.Length == y.Length))
            {
                for (int i = 0; i < x.Length; i++)
                {
                    sum_xi += x[i];
                }
                for (int i = 0; i < x.Length; i++)
                {
                    sum_yi += y[i];
                }

                for (int i = 0; i < x.Length; i++)
                {
                    sum_xiyi += x[i] * y[i];
                }
                for (int i = 0; i < x.Length; i++)
                {
                    sum_sq_xi += x[i] * x[i];
                }

                // A zero denominator means all x values are equal, or there are no points, and
                // then a zero line is returned.
                float denom = x.Length * sum_sq_xi - sum_xi * sum_xi;
                if (denom != 0.0f)
                {
                    slope = (x.Length * sum_xiyi - sum_xi * sum_yi) / denom;
                    offset = (sum_yi * sum_sq_xi - sum_xi * sum_xiyi) / denom;
                }
            }
            returnValues[0] = offset;
            returnValues[1] = slope;
            return returnValues;
        }

        /// <summary>
        /// Returns the third-largest absolute and relative residuals, or the largest when there are
        /// fewer than three points, so up to two outliers are ignored. Empty input gives zeros; y
        /// values of zero make the relative error infinite.
        /// </summary>
        public static float[] ComputeFitError(float[] x, float[] y, float[] fit)
        {
            float[] returnErrors = new float[2];
            List<float> errors = new List<float>();
            List<float> relativeErrors = new List<float>();
            float bias = fit[0];
            float slope = fit[1];
            if ((x != null) && (y != null) && (x.Length == y.Length))
            {
                for (int i = 0; i < x.Length; i++)
                {
                    float lineValue = slope * x[i] + bias;
                    float xMeasureToLine = Math.Abs(y[i] - lineValue);
                    errors.Add(Math.Abs(xMeasureToLine));
                    relativeErrors.Add(Math.Abs(xMeasureToLine / y[i]));
                }
            }
            if (errors.Count == 0)
            {
                return returnErrors;
            }

            errors.Sort();
            errors.Reverse();
            relativeErrors.Sort();
            relativeErrors.Reverse();
            returnErrors[0] = errors[Math.Min(2, y.Length - 1)]; // Take 3rd worst error (due to skipping of first two cycles)
            returnErrors[1] = relativeErrors[Math.Min(2, y.Length - 1)]; // Take 3rd worst relative error (due to skipping of first two cycles)
            return returnErrors;
        }

        #endregion

    }

}
