/*
 * Draws relative quantity results as grouped bar charts on a ProEssentials graph, with min/max
 * error bars built from graph annotations. The chart has either one bar group per sample with a
 * bar per assay, or the reverse. Render resets the graph and picks linear or log10 scaling. One of
 * two plotting passes then fills data, labels, subset colours and error bars while tracking the
 * lowest and highest value. SetGraphMinMaxY turns that range into manual Y limits with a 5%
 * margin. The last GraphInfo is kept so a SampleSelection message can replay Render against the
 * current selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.Model.Messages;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using GalaSoft.MvvmLight.Messaging;

namespace EcoGraphLibrary
{
    internal class RqAnalysisPlotRenderSupport : IGraphRenderSupport
    {
        // When we plot this data, we add a buffer on top and bottom of the plot
        private const double PLOT_BUFFER = 0.05;

        // Needed to invalidate plot when sample selection changes, but no new data is had
        private readonly EcoGraph _parent;
        /// <summary>
        /// Set on each Render and read by every plotting and helper method, so those methods depend
        /// on a prior Render.
        /// </summary>
        private RelativeQuantityAnalysis _analysis;
        private GraphInfo _lastGraphInfo;
        private bool IsLogScale { get; set; }

        public Pego Pego
        {
            get { return _parent.Pego; }
        }

        public RqAnalysisPlotRenderSupport(EcoGraph graph)
        {
            _parent = graph;

            // The constructor readies the shared graph for bars, with annotations shown in front
            // and fixed in place, and the legend on the right.
            Pego.PeAnnotation.Show = true;
            Pego.PeAnnotation.Graph.Show = true;
            Pego.PeAnnotation.InFront = true;
            Pego.PeAnnotation.Graph.Moveable = false;
            Pego.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            Pego.PePlot.Method = GraphPlottingMethod.Bar;
            Pego.PeLegend.Location = LegendLocation.Right;

            GraphHelper.ShowPego(_parent);

            // Whenever a sample is selected, we should refresh this graph too
            Messenger.Default.Register<SampleSelection>(this, OnSampleSelection);
        }

        private void OnSampleSelection(SampleSelection obj)
        {
            // Until the first Render there is nothing to redraw, so the message is ignored.
            if (_lastGraphInfo == null)
            {
                return;
            }
            // Replaying recomputes the selected-and-included filters, so the new sample selection
            // takes effect.
            this.Render(_lastGraphInfo);
        }

        public void Render(GraphInfo obj)
        {
            // as yields null for any other PlotableItem type.
            _analysis = obj.PlotableItem as RelativeQuantityAnalysis;

            GraphHelper.CleanPego(_parent);
            GraphHelper.UpdatePegoAnnotation(_parent, obj);

            IsLogScale = (obj.ScaleSystem == GraphInfo.GraphScaleSystem.Log10); // <-- Allows us to move that redundant logic somewhere else

            // Scaling must be decided before plotting, because GetScaledValue and the log padding
            // both read IsLogScale.
            Pego.PeGrid.Configure.YAxisScaleControl = IsLogScale ? ScaleControl.Log : ScaleControl.Normal;
            Pego.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;

            EcoGraph.UpdateNullDataSettings(IsLogScale, _parent.Pego);

            // Render can get called a second time if the user clicks a sample
            if (obj.Type == GraphInfo.GraphType.RqAssay)
            {
                PlotRqVsAssay();
            }
            else
            {
                PlotRqVsSample();
            }

            GraphHelper.RefreshPego(_parent);

            // Stored only after a full render, so a selection message replays the latest request.
            _lastGraphInfo = obj;
        }

        /// <summary>
        /// The id, visibility, highlight and count members report nothing or do nothing; plotting
        /// relies on _analysis alone.
        /// </summary>
        public IEnumerable<int> GetIdsRendered()
        {
            return new List<int>();
        }

        public void SetVisibleItems(IEnumerable<int> series)
        {
        }

        public void HighlightItem(int subset)
        {
        }

        private float GetRqValue(RelativeQuantityAnalysis.RqKey key)
        {
            var rq = _analysis.RelativeQuantities[key];
            // A missing or NaN quantity becomes 0 before scaling, so it plots as 0 on a linear
            // axis and becomes EcoGraph.NullDataValue on a log axis.
            var value = (rq.HasValue && !Double.IsNaN(rq.Value)) ? (float) rq.Value : 0;
            return (float)GetScaledValue(value);
        }

        private double GetScaledValue(double value)
        {
            var output = value;
            if (IsLogScale)
            {
                // log10 is defined only for positives: 100 gives 2, 0.01 gives -2, and 0 or less
                // gives the null marker.
                output = value > 0 ? Math.Log10(value) : EcoGraph.NullDataValue;
            }
            return output;
        }

        private void PlotRqVsSample()
        {
            var assayNames = _analysis.TargetAssays.Where(assayName => _analysis.AnalysisSource.IsAssaySelectedAndIncluded(assayName));
            var numAssays = assayNames.Count();
            // With no assays selected nothing is plotted and the Y limits are not updated.
            if (numAssays == 0)
            {
                return;
            }

            var unorderedSamples = _analysis.TechnicalReplicates.Where(replicate => _analysis.AnalysisSource.IsSampleSelectedAndIncluded(replicate.Sample));
            var samples = TechnicalReplicate.GetAllNonNtcReplicates(unorderedSamples);
            var numSamples = samples.Count();

            var assayColors = ExtractAssayColors();

            // One X point per sample, and one subset, which is one bar in each group, per assay.
            Pego.PeData.Points = numSamples;
            Pego.PeData.Subsets = numAssays;

            var minY = Double.MaxValue;
            var maxY = Double.MinValue;

            var barWidth = Pego.PePlot.Option.BarWidth = 0.72;
            // The bars of a group together span barWidth, split evenly so that each bar is
            // groupWidth wide.
            var groupWidth = barWidth/numAssays;

            var errorBarCounter = 0;

            var subsetIndex = 0;
            foreach (var assayName in assayNames)
            {
                // Assays without a colour entry keep the graph's default subset colour.
                if (assayColors.ContainsKey(assayName)) {
                    Pego.PeColor.SubsetColors[subsetIndex] = assayColors[assayName];
                }

                var pointIndex = 0;
                foreach (var sample in samples)
                {
                    var key = new RelativeQuantityAnalysis.RqKey(sample, assayName);
                    var value = GetRqValue(key);

                    // Minimum and maximum values are used to determine graph limits
                    UpdateMinMax(ref minY, ref maxY, value);

                    Pego.PeData.X[subsetIndex, pointIndex] = pointIndex;
                    // The null marker is drawn as a 0-height bar; UpdateMinMax has already kept it
                    // out of the range.
                    Pego.PeData.Y[subsetIndex, pointIndex] = (value == EcoGraph.NullDataValuef) ? 0 : value;
                    if (sample.Sample != null)
                    {
                        // Labels are rewritten with the same sample names on each assay pass; a
                        // null name leaves that label unchanged.
                        Pego.PeString.PointLabels[pointIndex] = sample.Sample;
                    }

                    // Bar centre: with barWidth 0.72 and 3 assays, groupWidth is 0.24, so at
                    // pointIndex 0 subsets 0, 1 and 2 sit at 0.76, 1.0 and 1.24, centred on
                    // pointIndex + 1.
                    var xOffset = (pointIndex + 1) - (barWidth / 2) + (groupWidth / 2) + subsetIndex * groupWidth;

                    // errorBarCounter runs across the whole pass from 0, so each error bar gets
                    // fresh annotation slots.
                    BuildErrorBar(ref errorBarCounter, ref minY, ref maxY, xOffset, key);

                    pointIndex++;
                }
                Pego.PeString.SubsetLabels[subsetIndex] = assayName;
                subsetIndex++;

            }

            SetGraphMinMaxY(minY, maxY);
        }

        private void UpdateMinMax(ref double minY, ref double maxY, float value)
        {
            // The null marker and NaN are skipped so they never set a limit.
            if (value == EcoGraph.NullDataValuef || Single.IsNaN(value))
            {
                return;
            }
            minY = Math.Min(minY, value);
            maxY = Math.Max(maxY, value);
        }

        /// <summary>
        /// Mirror of PlotRqVsSample with the roles swapped: assays are the X points and each sample
        /// is a subset, so groupWidth divides by the sample count.
        /// </summary>
        private void PlotRqVsAssay()
        {
            var assayNames = _analysis.TargetAssays.Where(assayName => _analysis.AnalysisSource.IsAssaySelectedAndIncluded(assayName));
            var numAssays = assayNames.Count();
            if (numAssays == 0)
            {
                return;
            }

            var unorderedSamples = _analysis.TechnicalReplicates.Where(replicate => _analysis.AnalysisSource.IsSampleSelectedAndIncluded(replicate.Sample));
            var samples = TechnicalReplicate.GetAllNonNtcReplicates(unorderedSamples);
            var numSamples = samples.Count();

            var sampleColors = ExtractSampleColors();

            Pego.PeData.Points = numAssays;
            Pego.PeData.Subsets = numSamples;

            var minY = Double.MaxValue;
            var maxY = Double.MinValue;

            var xwidth = Pego.PePlot.Option.BarWidth = 0.72;
            var groupWidth = xwidth/numSamples;

            var errorBarCounter = 0;

            var subsetIndex = 0;
            foreach (var sample in samples)
            {
                var sampleName = sample.Sample;
                if (sampleColors.ContainsKey(sampleName)) {
                    // Sample colours are stored as packed ARGB integers and converted here;
                    // samples without an entry keep the default colour.
                    Pego.PeColor.SubsetColors[subsetIndex] = Color.FromArgb(sampleColors[sampleName]);
                }

                var pointIndex = 0;
                foreach (var assay in assayNames)
                {
                    var key = new RelativeQuantityAnalysis.RqKey(sample, assay);
                    var value = GetRqValue(key);

                    UpdateMinMax(ref minY, ref maxY, value);

                    Pego.PeData.X[subsetIndex, pointIndex] = pointIndex;
                    Pego.PeData.Y[subsetIndex, pointIndex] = (value == EcoGraph.NullDataValuef) ? 0 : value;
                    // Point labels are assay names, rewritten identically on each sample pass.
                    Pego.PeString.PointLabels[pointIndex] = assay;

                    var xOffset = (pointIndex + 1) - (xwidth / 2) + (groupWidth / 2) + subsetIndex * groupWidth;

                    BuildErrorBar(ref errorBarCounter, ref minY, ref maxY, xOffset, key);

                    pointIndex++;
                }
                Pego.PeString.SubsetLabels[subsetIndex] = sampleName;
                subsetIndex++;

            }

            SetGraphMinMaxY(minY, maxY);
        }

        /// <summary>
        /// A limit is set only if a value was recorded, pushed out by 5% of its magnitude: minY -2
        /// and maxY 4 give -2.1 and 4.2, and minY 0.5 gives 0.475.
        /// </summary>
        private void SetGraphMinMaxY(double minY, double maxY)
        {
            if (minY < Double.MaxValue)
            {
                Pego.PeGrid.Configure.ManualMinY = minY - PLOT_BUFFER * Math.Abs(minY);
            }
            if (maxY > Double.MinValue)
            {
                Pego.PeGrid.Configure.ManualMaxY = maxY + PLOT_BUFFER * Math.Abs(maxY);
            }

            // This must come after otherwise it has no effect.
            PaddingSpaceOnTopAndBottomOfLogGraph();
        }

        private void PaddingSpaceOnTopAndBottomOfLogGraph()
        {
            if (IsLogScale)
            {
                // In log mode the limits are in log10 units, and 0.02 more is added on each side;
                // when no value was found this pass, the earlier limits are the ones moved.
                Pego.PeGrid.Configure.ManualMinY -= 0.02;
                Pego.PeGrid.Configure.ManualMaxY += 0.02;
            }
        }

        /// <summary>
        /// Scales both bounds like the bar itself and widens the running range with them, so the
        /// whole error bar falls inside the Y limits.
        /// </summary>
        protected void BuildErrorBar(ref int annotationCounter, ref double minY, ref double maxY, double xOffset, RelativeQuantityAnalysis.RqKey key)
        {
            var minRq = _analysis.RqMin.ContainsKey(key) ? _analysis.RqMin[key] : null;
            var maxRq = _analysis.RqMax.ContainsKey(key) ? _analysis.RqMax[key] : null;

            // Both RqMin and RqMax must hold a value for the key, or no bar is drawn; with bounds
            // everywhere, 2 samples and 3 assays fill slots 0 to 23.
            if (minRq == null || maxRq == null) return;

            minRq = GetScaledValue(minRq.Value);
            maxRq = GetScaledValue(maxRq.Value);

            UpdateMinMax(ref minY, ref maxY, (float)minRq.Value);
            UpdateMinMax(ref minY, ref maxY, (float)maxRq.Value);

            // Four annotations share the bar's centre X: type 38 at the max, type 45 at the min,
            // then type 72 at each bound.
            DrawErrorBarSegment(ref annotationCounter, xOffset, maxRq.Value, 38);
            DrawErrorBarSegment(ref annotationCounter, xOffset, minRq.Value, 45);

            DrawErrorBarSegment(ref annotationCounter, xOffset, maxRq.Value, 72);
            DrawErrorBarSegment(ref annotationCounter, xOffset, minRq.Value, 72);
        }

        /// <summary>
        /// Writes one black, text-free annotation with no hotspot, in front of the data, at slot
        /// annotationCounter, then advances the counter.
        /// </summary>
        private void DrawErrorBarSegment(ref int annotationCounter, double xOffset, double yValue, int annotationType)
        {
            Pego.PeAnnotation.Graph.X[annotationCounter] = xOffset;
            Pego.PeAnnotation.Graph.Y[annotationCounter] = yValue;
            Pego.PeAnnotation.Graph.Type[annotationCounter] = annotationType;
            Pego.PeAnnotation.Graph.Color[annotationCounter] = Color.Black;
            Pego.PeAnnotation.Graph.Text[annotationCounter] = "";
            Pego.PeAnnotation.Graph.HotSpot[annotationCounter] = AnnotationHotSpot.NoHotSpot;
            Pego.PeAnnotation.Graph.InFront[annotationCounter] = AnnotationInFront.InFront;
            annotationCounter++;
        }

        public int GetMaxNumPoints()
        {
            return 0;
        }

        public int GetNumSubsets()
        {
            return 0;
        }

        /// <summary>
        /// ToDictionary throws if two assays share a name.
        /// </summary>
        private Dictionary<string, Color> ExtractAssayColors()
        {
            return _analysis.AnalysisSource.Assays.ToDictionary(assay => assay.Name,
                                                     assay => Color.FromArgb(assay.Color));
        }

        /// <summary>
        /// Each sample takes the colour recorded on its first well row. Samples with no well rows
        /// are left out, and Add throws on a repeated sample name.
        /// </summary>
        private Dictionary<string, int> ExtractSampleColors()
        {
            var colors = new Dictionary<string, int>();
            foreach (var sample in _analysis.AnalysisSource.Samples)
            {
                var wells = _analysis.AnalysisSource.GetWellRowsBySample(sample.Name);
                if (wells.Any())
                {
                    var color = wells.First().WellSlot.Well.Sample.Color;
                    colors.Add(sample.Name, color);
                }
            }
            return colors;
        }
    }
}
