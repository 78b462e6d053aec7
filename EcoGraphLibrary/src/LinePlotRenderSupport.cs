/*
 * Turns a sequence of RowData rows into line subsets of the parent graph's Pesgo control and
 * manages which subsets are shown and highlighted. Render sets the y scale, then
 * LoadItemsIntoGraph fills one subset per row that has values and records each row id in
 * _idPlotted; the parent's Dictionary is rebuilt from those ids to map visible well ids to subset
 * indices. HighlightItem recolours a subset, or a pair in dual mode, and undoes the previous
 * highlight from _assayColors and _selected, which must come from the same load as _numSubsets.
 */
using System;
using Eco.Model;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PeGraphContainer;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EcoGraphLibrary
{
    /* Note that for each physical well, an assay has an
     * individual well. Most (I hope this is the case) functions
     * deal with wells.
     */
    public class LinePlotRenderSupport : IGraphRenderSupport
    {
        // Default line type and highlight line type
        private const LineType RegularLinetype = LineType.ThinSolid;

        private const LineType HighlightLinetype = LineType.ThickSolid;

        // Color used to highlight a well
        static readonly Color HighlightColor = Color.FromArgb(255, 170, 24);

        // XY Graph rendering details
        private const int PlotFirst = 9;

        private const int PlotOnTop = 1;

        private const int CycleShift = 1;

        #region Private members

        /// <summary>
        /// Count of rows with at least one fluorescence value in the last load; valid subset
        /// indices run from 0 to this minus one.
        /// </summary>
        private int _numSubsets;
        /// <summary>
        /// Length of the longest fluorescence array in the last load; every subset is given this
        /// many points.
        /// </summary>
        private int _maxNumPoints;
        public bool AllItemsHidden = false;
        private Color[] _assayColors;
        /// <summary>
        /// Per-subset SubsetsToShow value outside highlighting, written back when a highlight is
        /// undone.
        /// </summary>
        private int[] _selected;

        private List<int> _idPlotted; /* Keep the well id that are plotted */
        private readonly EcoGraph _parent;

        /// <summary>
        /// Subset highlighted by the last HighlightItem call, or a negative value when none;
        /// _lastHighlighted2 holds its dual-mode partner.
        /// </summary>
        private int _lastHighlighted;
        private int _lastHighlighted2;

        #endregion

        #region Constructor

        public LinePlotRenderSupport(EcoGraph graph)
        {
            this._parent = graph;

            // Always use linear scaling in x-axis grid
            Pesgo.PeGrid.Configure.XAxisScaleControl = ScaleControl.Linear;

            // IsLog is false when there is no graph or GraphInfo; Render recomputes it from each
            // GraphInfo it receives.
            IsLog = graph != null && graph.GraphInfo != null && graph.GraphInfo.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;

            // Initially set the y axis grid, however, it will be refreshed every time in rendering.
            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);

            // While registered, every GraphUiManipulation message sent through the default
            // messenger reaches OnUiCommand.
            Messenger.Default.Register<GraphUiManipulation>(this, OnUiCommand);
        }

        public bool IsLog { get; set; }

        #region Interface requirements

        public WellId2SubsetDictionary Dictionary
        {
            get { return _parent.Dictionary; }
            set { _parent.Dictionary = value; }
        }

        private Pesgo Pesgo
        {
            get { return _parent.Pesgo; }
        }

 
        #endregion

        #endregion

        #region Rendering

        /// <summary>
        /// The scale settings are applied before the type check, so a GraphInfo without a RowData
        /// sequence still changes the y-axis mode but leaves the plotted data untouched.
        /// </summary>
        public void Render(GraphInfo obj)
        {
            GraphHelper.UpdatePesgoAnnotation(_parent, obj);

            object itemsObj = obj.PlotableItem;

            IsLog = obj.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;
            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);
            Pesgo.PeGrid.Configure.YAxisScaleControl = IsLog ? ScaleControl.Log : ScaleControl.Linear;

            if (itemsObj == null || !(itemsObj is IEnumerable<RowData>))
            {
                return;
            }

            InitializeLegends();
            GraphHelper.ShowPesgo(_parent);
            LoadItemsIntoGraph(itemsObj as IEnumerable<RowData>);
            AutoScaleXYAxis();

            // Rebuilt after loading because subset numbers are positions in _idPlotted; rows
            // without values are skipped there, so a row's subset can differ from its position in
            // the input.
            Dictionary = WellId2SubsetDictionary.CreateDictionary(_idPlotted);

            // Keep the highlighted wells
            IEnumerable<int> visibleSubsets = Dictionary.MapWellToSeries(_parent.VisibleItems);

            // The parent's visible well ids are translated to subset indices so the earlier
            // selection carries over to the new data.
            ShowVisibleItems(visibleSubsets);
        }

        #endregion

        #region Private members

        #region Graph legend and annotation

        private void InitializeLegends()
        {
            // Hide any table annotation
            Pesgo.PeAnnotation.Table.Working = 1;
            Pesgo.PeAnnotation.Table.Show = false;
            Pesgo.PeAnnotation.Table.Working = 0;
        }

        #endregion

        #region Graph contents creation

        /*
         * Axis auto scaling
         */
        private void AutoScaleXYAxis()
        {
            Pesgo.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
            Pesgo.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
        }

        public IEnumerable<int> GetIdsRendered()
        {
            return _idPlotted;
        }


        /// <summary>
        /// Unlike Render, these values go straight to ShowVisibleItems as subset indices with no
        /// well-id mapping; a null argument leaves visibility unchanged.
        /// </summary>
        public void SetVisibleItems(IEnumerable<int> series)
        {
            if (series == null)
            {
                return;
            }

            ShowVisibleItems(series);
        }
        #endregion

        #region Highlight items
        // Dual highlight mode


        public static bool DualHighlightMode = false;

        /*
         * Highlight a specific well
         */
        public void HighlightItem(int subset)
        {
            // In dual mode subsets pair as even/odd neighbours: 4 pairs with 5 and 5 with 4. For
            // -1 the C# remainder is -1, giving partner -2, which later checks treat as none. An
            // even last subset without a neighbour, such as 4 of 5 subsets, gets 5, which is
            // cleared to -1 below.
            int secondSubset = DualHighlightMode ? subset % 2 == 0 ? subset + 1 : subset - 1 : -1;
            if (secondSubset >= _numSubsets)
            {
                secondSubset = -1;
            }

            // Save plotted wells
            if (subset >= 0 && subset < _numSubsets)
            {
                // Set highlight color and highlight line type
                Pesgo.PeColor.SubsetColors[subset] = HighlightColor;
                Pesgo.PePlot.SubsetLineTypes[subset] = HighlightLinetype;
                Pesgo.PeData.SubsetsToShow[subset] = PlotOnTop;

                if (DualHighlightMode && secondSubset >= 0)
                {
                    Pesgo.PeColor.SubsetColors[secondSubset] = HighlightColor;
                    Pesgo.PePlot.SubsetLineTypes[secondSubset] = HighlightLinetype;
                    Pesgo.PeData.SubsetsToShow[secondSubset] = PlotOnTop;    
                }
            }
            
            // Hovering over the same subset again changes nothing and skips the redraw.
            bool targetChanged = subset != _lastHighlighted;

            // Restore the last highlighted well
            if (_lastHighlighted >= 0)
            {
                // Restore color and line type
                if (targetChanged && _lastHighlighted != secondSubset)
                {
                    Pesgo.PeColor.SubsetColors[_lastHighlighted] = _assayColors[_lastHighlighted];
                    Pesgo.PePlot.SubsetLineTypes[_lastHighlighted] = RegularLinetype;
                    Pesgo.PeData.SubsetsToShow[_lastHighlighted] = _selected[_lastHighlighted];
                }
            }

            // Restore the secondary hightlighted well (if any)
            if (_lastHighlighted2 > -1 && _lastHighlighted != subset && subset != _lastHighlighted2 && _lastHighlighted != _lastHighlighted2)
            {
                Pesgo.PeColor.SubsetColors[_lastHighlighted2] = _assayColors[_lastHighlighted2];
                Pesgo.PePlot.SubsetLineTypes[_lastHighlighted2] = RegularLinetype;
                Pesgo.PeData.SubsetsToShow[_lastHighlighted2] = _selected[_lastHighlighted2];
            }

            // Clear up
            if (AllItemsHidden & subset < 0)
            {
                HideAllItems();
            }

            // Stored only after the restore steps so the next call knows which subsets to undo.
            _lastHighlighted = subset;
            _lastHighlighted2 = secondSubset;

            // Refresh necessary
            if (targetChanged)
            {
                Pesgo.Refresh();
            }
        }
        #endregion

        #region Control mechanism
        private void OnUiCommand(GraphUiManipulation command)
        {
            GraphHelper.ResetPesgo(_parent);
        }

        #endregion

        #region Rendering process
        /*
         * Load subset data into PESGO.
         */
        private void LoadItemsIntoGraph(IEnumerable<RowData> data)
        {
            GraphHelper.CleanPesgo(_parent);
            // Must run before Points and Subsets are set, because it computes both counts and
            // allocates the per-subset arrays.
            InitializeCounters(data);

            Pesgo.PeData.Points = _maxNumPoints;
            Pesgo.PeData.Subsets = _numSubsets;

            _idPlotted = new List<int>();

            // subset: i-th data in data or i-th subset in Pesgo
            int subset = 0;
            // subset advances only for kept rows, so subsets are packed without gaps and end at
            // _numSubsets.
            foreach (RowData rowData in data)
            {
                // Ignore empty assay wells
                double[] fluorescences = rowData.Fluorescences;
                double[] ticks = rowData.Xticks;

                if (fluorescences.Length < 1)
                {
                    continue;
                }

                #region Set X and Y values

                // point: point in assay or point in subset
                for (int point = 0; point < fluorescences.Length; point++)
                {
                    // Ticks are used only when there is one for every value; 40 values with 39
                    // ticks plot at x = 1 to 40 instead.
                    bool noProvidedXticks = ticks == null || ticks.Length < fluorescences.Length;

                    Pesgo.PeData.X[subset, point] = noProvidedXticks ?
                                                            point + 1:
                                                            (float) ticks[point];

                    Pesgo.PeData.Y[subset, point] = GetValidDataPoint(fluorescences, point);
                }

                // Extend the last curve to the end (with the same value) if it cannot make up all
                int lastPoint = fluorescences.Length - 1;
                // Shorter rows are padded to _maxNumPoints by repeating the last point: a 40-point
                // row in a 45-point load gets points 40 to 44 copied from point 39. The padded y
                // is the raw value rather than the GetValidDataPoint result.
                float lastDataX = Pesgo.PeData.X[subset, lastPoint];
                float lastDataY = (float)fluorescences[lastPoint];
                for (int processingPoint = lastPoint + 1; processingPoint < _maxNumPoints; processingPoint++)
                {
                    Pesgo.PeData.X[subset, processingPoint] = lastDataX;
                    Pesgo.PeData.Y[subset, processingPoint] = lastDataY;
                }

                #endregion Set X and Y values for points in this subset

                #region Set color for the subset

                // Graphic settings
                _assayColors[subset] = Color.FromArgb(rowData.Color);
                // Each kept subset starts with the PlotFirst value; ShowVisibleItems later
                // overwrites these with the visible set.
                _selected[subset] = PlotFirst;

                Pesgo.PeColor.SubsetColors[subset] = _assayColors[subset];
                Pesgo.PeLegend.SubsetLineTypes[subset] = RegularLinetype;

                #endregion Set color

                #region Collect RowData ids
                _idPlotted.Add(rowData.Id);
                #endregion

                subset++;
            }
        }

        /// <summary>
        /// In log mode a value becomes the null-data value when it is zero or negative, or when
        /// every neighbour it has is zero or negative, so a positive value survives only beside a
        /// positive neighbour. In [3, 0, 4] index 0 is nulled; in [0, 5, -1] index 1 is nulled; in
        /// [2, 5, 0] only index 2 is.
        /// </summary>
        private float GetValidDataPoint(double[] values, int index)
        {
            var point = (float)values[index];
            
            // In case of data for log-scale
            if (!IsLog)
            {
                return point;
            }

            if (point <= 0 || (
                                index > 0 && index < values.Length-1
                                && values[index-1] <= 0 && values[index + 1] <= 0)
                ||
                            (index == 0 && values.Length > 1 && values[1] <=0) 
                ||
                            (index == values.Length-1 && values.Length > 1 && values[index-1] <=0)
                ||
                            (index == 0 && values.Length == 1 && values[0] <= 0))
            {
                point = EcoGraph.NullDataValuef;
            }

            return point;
        }

        /*
         * For those wells that should be plotted, highlight their assays.
         */
        private void ShowVisibleItems(IEnumerable<int> items)
        {
            // Cleared first and set again only for an empty selection, so an early return below
            // leaves it false.
            AllItemsHidden = false;

            if (_numSubsets <= 0 || items == null)
            {
                return;
            }
         
            // Hide assays not to plot, also allow all wells remain invisible.
            for (int i = 0; i < _numSubsets; i++)
            {
                // Every subset is hidden and its stored visibility reset, so only the listed ones
                // end up shown.
                Pesgo.PeData.SubsetsToShow[i] = 0;
                _selected[i] = 0;
            }

            // Empty selection ?
            if (items.Count() == 0)
            {
                HideAllItems();
                GraphHelper.RefreshPesgo(_parent);
                return;
            }

            // Show assays for those selected wells
            foreach (int target in items.Where(item => item >= 0))
            {
                // Values are used directly as subset indices; negative ones were dropped by the
                // filter.
                Pesgo.PeData.SubsetsToShow[target] = PlotFirst;
                _selected[target] = PlotFirst;
            }

            GraphHelper.RefreshPesgo(_parent);
        }

        private void HideAllItems()
        {
            AllItemsHidden = true;
        }

        /// <summary>
        /// Resetting both highlight trackers to -1 keeps HighlightItem from restoring indices that
        /// belonged to earlier data. When no row has values, both arrays stay null.
        /// </summary>
        private void InitializeCounters(IEnumerable<RowData> data)
        {
            _numSubsets = 0;
            _maxNumPoints = 0;

            _assayColors = null;
            _selected = null;

            _lastHighlighted = -1;
            _lastHighlighted2 = -1;

            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);

            // Get statistics
            foreach (RowData plotData in data)
            {
                _maxNumPoints = Math.Max(_maxNumPoints, plotData.Fluorescences.Length);

                if (plotData.Fluorescences.Length > 0)
                {
                    ++_numSubsets;
                }
            }

            if (_numSubsets > 0)
            {
                _assayColors = new Color[_numSubsets];
                _selected = new int[_numSubsets];
            }

            Pesgo.PePlot.Method = SGraphPlottingMethod.Line;
        }

        #endregion

        #region Implement interface IGraphRenderSupport
        
        /// <summary>
        /// Both counts reflect the last load and are zero before any data has been loaded.
        /// </summary>
        public int GetMaxNumPoints()
        {
            return _maxNumPoints;
        }

        public int GetNumSubsets()
        {
            return _numSubsets;
        }
        
        #endregion
        
        #endregion
    }
}
