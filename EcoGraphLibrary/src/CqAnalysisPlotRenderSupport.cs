/*
 * Draws a Cq analysis scatter plot on the parent graph's Pesgo control. Each standard or unknown
 * well becomes its own one-point subset at (quantity, Cq) on a log X axis, and each selected
 * standard curve is added as a start/end pair of graph annotations. Render runs
 * InitializeCounters, LoadDataIntoGraph and PlotStandardCurve in that order, because the counters
 * size the color and selection arrays that the loader fills. The list of plotted well ids fixes
 * the subset order and builds the well-to-subset dictionary, which SetVisibleItems and
 * HighlightItem then use by subset index. Per-subset colors and show values are cached so that a
 * highlight can be undone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GalaSoft.MvvmLight.Messaging;
using Gigasoft.ProEssentials.Enums;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.Model.Messages;
using Eco.ViewModel;
using System.Linq;

namespace EcoGraphLibrary
{
    class CqAnalysisPlotRenderSupport : IGraphRenderSupport
    {
        /// <summary>
        /// Values written to SubsetsToShow: 0 hides a subset, while SendToBack and BringToFront
        /// show it; the highlighted subset gets BringToFront and later returns to its cached value.
        /// </summary>
        private const int SendToBack = 9, BringToFront = 1, NoHighlight = -1;
        /// <summary>
        /// Graph annotation types for the two ends of a standard curve, written in pairs by
        /// PlotStandardCurve.
        /// </summary>
        private const int CurveStartAnnotationType = 38, CurveEndAnnotationType = 45;
        public int NumSubsets, MaxNumPoints;
        private readonly EcoGraph _parent;
        /// <summary>
        /// Original color of each subset, kept so that HighlightItem can put it back after painting
        /// the highlight color.
        /// </summary>
        private Color[] _assayColors;
        /// <summary>
        /// Show value of each subset as last set by LoadDataIntoGraph or SetVisibleItems; it is
        /// restored when the highlight moves away.
        /// </summary>
        private int[] _selected;
        private static readonly Color HighlightColor = Color.FromArgb(255, 170, 24);
        /// <summary>
        /// Well ids in subset order: entry i is the well drawn as subset i.
        /// </summary>
        private List<int> _idPlotted;
        /// <summary>
        /// Subset currently highlighted, or -1 when none; Render sets it back to -1 because it
        /// rebuilds the subsets.
        /// </summary>
        private int _lastHighlighted;

        public WellId2SubsetDictionary Dictionary
        {
            get { return _parent.Dictionary; }
            set { _parent.Dictionary = value; }
        }

        private Gigasoft.ProEssentials.Pesgo Pesgo
        {
            get { return _parent.Pesgo; }
        }

        public bool IsLog { get; set; }

        public CqAnalysisPlotRenderSupport(EcoGraph graph)
        {
            _parent = graph;
            // Any GraphUiManipulation message, whatever it contains, undoes the zoom on this
            // graph.
            Messenger.Default.Register<GraphUiManipulation>(this, OnUiCommand);
        }

        public void Render(GraphInfo obj)
        {
            Pesgo.PeAnnotation.Graph.Text.Clear();
            GraphHelper.UpdatePesgoAnnotation(_parent, obj);
            // The log flag only feeds the null-data settings in InitializeCounters; the Y axis is
            // always linear, and InitializeCounters sets the X axis to log.
            IsLog = obj.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;
            Pesgo.PeGrid.Configure.YAxisScaleControl = ScaleControl.Linear;

            // For other plotable item types the loading steps are skipped, so the subset counts
            // and plotted ids keep their values from the previous render.
            var sca = obj.PlotableItem as IEnumerable<StandardCurveAnalysis>;
            if (sca != null)
            {
                var listOfSca = sca;
                InitializeCounters(listOfSca);
                LoadDataIntoGraph(listOfSca);
                PlotStandardCurve(listOfSca);
                Pesgo.PeAnnotation.Table.Rows = 0;
            }

            InitializeLegends();
            // Built after loading so that the dictionary matches the subset order in _idPlotted.
            Dictionary = WellId2SubsetDictionary.CreateDictionary(_idPlotted);
            _lastHighlighted = -1;

            var items = Dictionary.MapWellToSeries(_parent.VisibleItems);
            SetVisibleItems(items);
        }

        private void InitializeLegends()
        {
            // Table.Working selects which annotation table later settings apply to: table 1 is
            // hidden, then index 0 is selected again.
            Pesgo.PeAnnotation.Table.Working = 1;
            Pesgo.PeAnnotation.Table.Show = false;
            Pesgo.PeAnnotation.Table.Working = 0;
        }

        public IEnumerable<int> GetIdsRendered()
        {
            return _idPlotted;
        }

        public void SetVisibleItems(IEnumerable<int> items)
        {
            // With no subsets the per-subset arrays may never have been allocated, so there is
            // nothing to show.
            if (NumSubsets <= 0 || items == null)
            {
                return;
            }

            for (var i = 0; i < NumSubsets; i++)
            {
                Pesgo.PeData.SubsetsToShow[i] = 0;
                _selected[i] = 0;
            }

            // Restores subset 0's color in case an earlier call made it transparent.
            Pesgo.PeColor.SubsetColors[0] = _assayColors[0];

            // When no items are requested, subset 0 is still shown but in a fully transparent
            // color, so one subset stays visible without a point being drawn.
            if (items.Count() == 0 && NumSubsets > 0)
            {
                Pesgo.PeColor.SubsetColors[0] = Color.FromArgb(0, 0, 0, 0);
                Pesgo.PeData.SubsetsToShow[0] = 1;
            }

            foreach (var whatever in items)
            {
                // Negative entries from the mapping are skipped; any other entry is used directly
                // as a subset index, so it must be below NumSubsets.
                if (whatever >= 0)
                {
                    Pesgo.PeData.SubsetsToShow[whatever] = SendToBack;
                    _selected[whatever] = SendToBack;
                }
            }

            Pesgo.PeAnnotation.Show = true;
            Pesgo.PeAnnotation.Table.Show = true;
            Pesgo.PeAnnotation.InFront = false;
            GraphHelper.RefreshPesgo(_parent);
        }

        /// <summary>
        /// Example with 3 subsets: highlighting 1 and then 2 paints subset 2 orange and brings it
        /// forward, then returns subset 1 to its cached color and show value. An out-of-range value
        /// such as -1 only clears the previous highlight, and repeating the same subset changes
        /// nothing and skips the redraw.
        /// </summary>
        public void HighlightItem(int subset)
        {
            if (subset >= 0 && subset < NumSubsets)
            {
                Pesgo.PeColor.SubsetColors[subset] = HighlightColor;
                Pesgo.PeData.SubsetsToShow[subset] = BringToFront;
            }

            var needsRedraw = subset != _lastHighlighted;
            if (_lastHighlighted >= 0)
            {
                if (needsRedraw)
                {
                    Pesgo.PeColor.SubsetColors[_lastHighlighted] = _assayColors[_lastHighlighted];
                    Pesgo.PeData.SubsetsToShow[_lastHighlighted] = _selected[_lastHighlighted];
                    
                }
            }

            _lastHighlighted = subset;
            if (needsRedraw)
            {
                GraphHelper.RefreshPesgo(_parent);
            }
        }

        private void OnUiCommand(GraphUiManipulation command)
        {
            GraphHelper.ResetPesgo(_parent);
        }

        #region Render helper functions

        private void PlotStandardCurve(IEnumerable<StandardCurveAnalysis> analyses)
        {
            int dataIndex = 0;
            foreach (var osca in analyses)
            {
                // A curve is drawn when the analysis has no Cq setting or its setting is selected;
                // dataIndex grows only for drawn curves, so the annotation slots stay packed.
                if (osca.CqAnalysis == null || osca.CqAnalysis.Setting == null || osca.CqAnalysis.Setting.IsSelected)
                {
                    Color color = Color.FromArgb(osca.Setting.Color);
                    var sc = osca.StandardCurve;
                    // The curve is a line in log10 quantity, Cq = m·log10(q) + b, and X is turned
                    // back into a quantity with 10^x for the log X axis. Example: m = -3.3, b = 35
                    // and minX = 1 give a start at (10, 31.7).
                    var m = sc.CurveCoefficients[1];
                    var b = sc.CurveCoefficients[0];
                    var minX = sc.MinX;
                    Pesgo.PeAnnotation.Graph.X[dataIndex] = Math.Pow(10, minX);
                    Pesgo.PeAnnotation.Graph.Y[dataIndex] = m * minX + b;
                    Pesgo.PeAnnotation.Graph.Type[dataIndex] = CurveStartAnnotationType;
                    Pesgo.PeAnnotation.Graph.Color[dataIndex] = color;
                    var maxX = sc.MaxX;
                    Pesgo.PeAnnotation.Graph.X[dataIndex + 1] = Math.Pow(10, maxX);
                    Pesgo.PeAnnotation.Graph.Y[dataIndex + 1] = m * maxX + b;
                    Pesgo.PeAnnotation.Graph.Type[dataIndex + 1] = CurveEndAnnotationType;
                    Pesgo.PeAnnotation.Graph.Color[dataIndex + 1] = color;
                    dataIndex += 2;
                }
            }
        }

        private void InitializeCounters(IEnumerable<StandardCurveAnalysis> analyses)
        {
            GraphHelper.CleanPesgo(_parent);
            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);

            Pesgo.PeGrid.Configure.XAxisScaleControl = ScaleControl.Log;

            // Each subset holds exactly one point, so the point count is fixed at 1 and the subset
            // count is the number of wells.
            MaxNumPoints = 1;
            NumSubsets = 0;

            // Counts every standard or unknown row, including rows that LoadDataIntoGraph later
            // skips because of a null CqAnalysis or a zero (quantity, Cq) pair.
            foreach (var item in analyses)
            {
                foreach (var point in item.Rows)
                {
                    if ((point.WellSlot.AssayRole.IsUnknown | point.WellSlot.AssayRole.IsStandard))
                    {
                        NumSubsets++;
                    }
                }
            }

            // When no row qualifies, the arrays keep their earlier contents; SetVisibleItems
            // returns early when NumSubsets is 0.
            if (NumSubsets > 0)
            {
                _assayColors = new Color[NumSubsets];
                _selected = new int[NumSubsets];
            }
            Pesgo.PeData.Points = MaxNumPoints;
            Pesgo.PeData.Subsets = NumSubsets;
            _idPlotted = new List<int>();
        }

        private void LoadDataIntoGraph(IEnumerable<StandardCurveAnalysis> analyses)
        {
            int numPlotted = 0;
            foreach (var item in analyses)
            {
                if (item.CqAnalysis == null)
                {
                    continue;
                }
                // subIdx walks Quantities and CqValues in step with Rows, so it also advances for
                // skipped rows; numPlotted counts only drawn rows and serves as the subset index.
                var subIdx = 0;
                foreach (var point in item.Rows)
                {
                    var actualCurrent = point.WellSlot.AssayRole.IsStandard;
                    var actualUnknown = point.WellSlot.AssayRole.IsUnknown;
                    var x = (float)item.Quantities[subIdx];
                    var y = (float)item.CqAnalysis.CqValues[subIdx];

                    // Rows that are neither standard nor unknown, and rows whose quantity and Cq
                    // are both 0, are not plotted.
                    if (!((actualUnknown) || actualCurrent) || (x == 0 && y == 0))
                    {
                        subIdx++;
                        continue;
                    }
                    Pesgo.PeData.X[numPlotted, 0] = x;
                    Pesgo.PeData.Y[numPlotted, 0] = y;
                    Pesgo.PeColor.SubsetColors[numPlotted] = Color.FromArgb(point.Color);
                    _assayColors[numPlotted] = Pesgo.PeColor.SubsetColors[numPlotted];
                    _selected[numPlotted] = SendToBack;
                    // Standards are drawn as squares and unknowns as solid dots.
                    Pesgo.PePlot.SubsetPointTypes[numPlotted] = actualCurrent ? PointType.Square : PointType.DotSolid;
                    Pesgo.PePlot.PointSize = PointSize.Small;
                    // Ids are appended in subset order; the dictionary built in Render depends on
                    // this.
                    _idPlotted.Add(point.Id);
                    subIdx++;
                    numPlotted++;
                }
            }

            Pesgo.PePlot.Method = SGraphPlottingMethod.Line;
        }

        #endregion

        #region IGraphRenderSupport Members

        public int GetMaxNumPoints()
        {
            return MaxNumPoints;
        }

        public int GetNumSubsets()
        {
            return NumSubsets;
        }

        #endregion
    }
}
