/*
 * Draws a cluster scatter plot of paired fluorescence readings on the parent EcoGraph's Pesgo
 * chart. Render groups the incoming rows by experiment and then by well. Each well with at least
 * two rows becomes one point, with the first row's last fluorescence as X and the second row's as
 * Y. The points are drawn as graph annotations rebuilt by RefreshGraph from the shared
 * _clusterPoints list. Visibility and highlight calls change flags or annotation slots on that
 * list and then redraw, and any GraphUiManipulation message resets the chart.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eco.Model;
using Eco.Model.Messages;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

namespace EcoGraphLibrary
{
    public class ClusterPlotRenderSupport : IGraphRenderSupport
    {
        /// <summary>
        /// A highlighted point takes this colour in its own annotation slot and in the extra
        /// overlay slot at index _numSubsets.
        /// </summary>
        static readonly Color HighlightColor = Color.FromArgb(255, 170, 24);
        static readonly Color LegendForeColor = Color.LightGray;
        static readonly Color LegendBackColor = Color.FromArgb(255, 252, 246);
        static readonly Color UndeterminedColor = Color.LightGray;

        /// <summary>
        /// HideAllItems writes this into SubsetsToShow[0].
        /// </summary>
        private const int PlotFirst = 9;
        /// <summary>
        /// Number of input rows with at least one fluorescence value, not the number of clusters.
        /// It sets the chart's subset count, the length of _assayColors and the index of the
        /// highlight overlay slot.
        /// </summary>
        private int _numSubsets;
        /// <summary>
        /// Length of the longest fluorescence array among the input rows; rows with 40, 45 and 0
        /// values give 45.
        /// </summary>
        private int _maxNumPoints;

        /// <summary>
        /// Set by HideAllItems; while true, clearing the highlight with a negative index hides the
        /// items again.
        /// </summary>
        public bool AllItemsHidden;

        /// <summary>
        /// Colour written to each annotation slot by RefreshGraph, read back by HighlightItem to
        /// restore a point after its highlight is removed.
        /// </summary>
        Color[] _assayColors;
        /// <summary>
        /// Well slot ids of the first two rows of every well group that had two or more rows, two
        /// per group in grouping order. It stays null until the first Render with row data.
        /// </summary>
        private List<int> _idsPlotted;

        /// <summary>
        /// Position in _clusterPoints of the highlighted point; -1 means none, and
        /// InitializeCounters resets it to -1.
        /// </summary>
        private int _lastHighlighted;
        private readonly EcoGraph _parent;
        /// <summary>
        /// Annotation type codes, chosen by a control's position in GraphInfo.ClusterControls; the
        /// same four values repeat to fill twelve positions.
        /// </summary>
        private static int[] _clusterAnnotations = new[]{34,30,36,32, 34, 30, 36, 32, 34, 30, 36, 32 };
        /// <summary>
        /// Legend symbols for the control columns; entry i here and entry i of the font array below
        /// are used together for the control at position i.
        /// </summary>
        private static char[] _clusterAnnotationsChar = new[] { 'p', 'n', 'q', 't', 'p', 'n', 'q', 't', 'p', 'n', 'q', 't' };
        private static string[] _clusterAnnotationsFont = new[] { "Wingdings 3", "Wingdings", "Wingdings 3", "Wingdings", "Wingdings 3", "Wingdings", "Wingdings 3", "Wingdings", "Wingdings 3", "Wingdings", "Wingdings 3", "Wingdings" };

        public bool IsLog
        {
            get; set;
        }

        /// <summary>
        /// Forwards to the parent graph, so the dictionary built in Render is the one the parent
        /// holds.
        /// </summary>
        public WellId2SubsetDictionary Dictionary
        {
            get
            {
                return _parent.Dictionary;
            }
            set
            {
                _parent.Dictionary = value;
            }
        }

        private Pesgo Pesgo
        {
            get
            {
                return _parent.Pesgo;
            }
        }

        /// <summary>
        /// One plotted cluster. RowId is the ordinal of its well group among groups with two or
        /// more rows, and Color is an ARGB integer taken from the first row.
        /// </summary>
        private class ClusterPoint
        {
            public double X;
            public double Y;
            public int RowId;
            public int Color;
            public AssayRole ControlType;
            public bool IsVisible;
            public bool IsSelected;
        }

        /// <summary>
        /// CollectClusters clears and refills this same list on every load; RefreshGraph and
        /// HighlightItem read from it.
        /// </summary>
        private List<ClusterPoint> _clusterPoints=new List<ClusterPoint>();


        /// <summary>
        /// The X axis is always linear. IsLog is true only when the graph's info asks for a Log10
        /// scale. Registering with the default messenger makes every GraphUiManipulation message
        /// reset the chart.
        /// </summary>
        public ClusterPlotRenderSupport(EcoGraph graph)
        {
            _parent = graph;
            Pesgo.PeGrid.Configure.XAxisScaleControl = ScaleControl.Linear; 
            IsLog = graph != null && graph.GraphInfo != null && graph.GraphInfo.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;
            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);
            Messenger.Default.Register<GraphUiManipulation>(this, OnUiCommand);

        }

        /// <summary>
        /// The steps run in this order: scale settings, legend, points, axis limits, well-to-subset
        /// dictionary, then visibility.
        /// </summary>
        public void Render(GraphInfo obj)
        {
            GraphHelper.UpdatePesgoAnnotation(_parent, obj);
            var raw = obj.PlotableItem;
            IsLog = (obj.ScaleSystem == GraphInfo.GraphScaleSystem.Log10);
            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);
            Pesgo.PeGrid.Configure.YAxisScaleControl = IsLog ? ScaleControl.Log : ScaleControl.Linear;
            // Scale settings apply even when nothing can be plotted. Input that is null or not a
            // sequence of RowData returns here and leaves the previous points in place.
            if (raw == null || !(raw is IEnumerable<RowData>)) return;

            InitializeLegends();
            GraphHelper.ShowPesgo(_parent);

            // Fills _clusterPoints and _idsPlotted; the axis limits and the dictionary below both
            // depend on them.
            LoadItemsIntoGraph(raw as IEnumerable<RowData>);
            AutoScaleXYAxis();

            Pesgo.PeUserInterface.Cursor.Hand = 1;

            Dictionary = WellId2SubsetDictionary.CreateDictionaryForCluster(_idsPlotted);

            
            // Only the parent's visible wells stay shown after rendering; ShowVisibleItems matches
            // the mapped series ids against each point's RowId.
            var series = Dictionary.MapWellToSeries(_parent.VisibleItems);
            ShowVisibleItems(series);
            Pesgo.PeAnnotation.Graph.Show = true;
        }

        
        /// <summary>
        /// Pads each axis by a tenth of the data range on both sides. For X values from 2 to 12 the
        /// range is 10 and the pad 1, giving an axis from 1 to 13. If every point shares one value,
        /// the pad is 0 and min equals max.
        /// </summary>
        private void AutoScaleXYAxis()
        {
            if(_clusterPoints.Count <1) return;
            var minX = _clusterPoints.Select(point => point.X).Min();
            var maxX = _clusterPoints.Select(point => point.X).Max();
            var minY = _clusterPoints.Select(point => point.Y).Min();
            var maxY = _clusterPoints.Select(point => point.Y).Max();
            var borderPercentageX = (maxX - minX)/10;

            var borderPercentageY = (maxY - minY)/10;

            
            Pesgo.PeGrid.Configure.ManualMinX = minX - borderPercentageX;
            Pesgo.PeGrid.Configure.ManualMaxX = maxX + borderPercentageX;
            Pesgo.PeGrid.Configure.ManualMinY = minY - borderPercentageY;
            Pesgo.PeGrid.Configure.ManualMaxY = maxY + borderPercentageY;
            Pesgo.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            Pesgo.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;


         }


        /// <summary>
        /// Returns the well slot ids gathered by the last load, two per cluster.
        /// </summary>
        public IEnumerable<int> GetIdsRendered()
        {
            return _idsPlotted;
        }


        public void SetVisibleItems(IEnumerable<int> series)
        {
            if(series == null) return;
            ShowVisibleItems(series);
        }



        /// <summary>
        /// Every point is hidden first, then each point whose RowId appears in series is shown. Ids
        /// with no matching point are ignored, and a repeated id has no extra effect. The graph is
        /// redrawn even if nothing changed.
        /// </summary>
        private void ShowVisibleItems(IEnumerable<int> series)
        {
            if (series == null) return;

            foreach (var item in _clusterPoints)
            {
                item.IsVisible = false;
            }

            foreach (var index in series)
            {
                foreach (var clusterPoint in _clusterPoints)
                {
                    if (clusterPoint.RowId == index)
                    {
                        clusterPoint.IsVisible = true;
                    }
                }
                
            }
            RefreshGraph();
        }
        /// <summary>
        /// The index is a position in _clusterPoints, and -1 clears the highlight. For an index
        /// from 0 to _numSubsets - 1, the overlay slot _numSubsets gets a copy of the point's
        /// marker, and both it and the point's own slot are coloured with HighlightColor.
        /// </summary>
        public void HighlightItem(int index)
        {
            if (index >= _clusterPoints.Count) return;
            if (index >= 0 && index < _numSubsets)
            {
                Pesgo.PeAnnotation.Graph.HotSpot[_numSubsets] = AnnotationHotSpot.UpperMiddle;
                Pesgo.PeAnnotation.Graph.X[_numSubsets] = _clusterPoints[index].X;
                Pesgo.PeAnnotation.Graph.Y[_numSubsets] = _clusterPoints[index].Y;
                Pesgo.PeAnnotation.Graph.Type[_numSubsets] = PickAnnotationBasedOnControl(_clusterPoints[index].ControlType);
                Pesgo.PeAnnotation.Graph.Text[_numSubsets] = "";
                Pesgo.PeAnnotation.Graph.Color[_numSubsets] = HighlightColor;
                Pesgo.PeAnnotation.Graph.Color[index] = HighlightColor;
            }
            // On clearing, the overlay takes the recorded colour of the previously highlighted
            // slot, and its marker type is set to 0 when that point is hidden.
            if (index == -1 && _lastHighlighted >= 0)
            {
                Pesgo.PeAnnotation.Graph.Color[_numSubsets] = _assayColors[_lastHighlighted];
                if (!_clusterPoints[_lastHighlighted].IsVisible)
                {
                    Pesgo.PeAnnotation.Graph.Type[_numSubsets] = 0;
                }
            }
            // The previous point's colour is restored and the chart refreshed only when the index
            // changes, so repeating the same index does nothing visible.
            var canUpdate = (index != _lastHighlighted);
            if (_lastHighlighted >= 0 )
            {
                if (canUpdate && _clusterPoints[_lastHighlighted].IsVisible)
                {
                    Pesgo.PeAnnotation.Graph.Color[_lastHighlighted] = _assayColors[_lastHighlighted];
                }
            }
            if (AllItemsHidden && index < 0)
            {
                HideAllItems();
            }
            _lastHighlighted = index;
            if (canUpdate)
                Pesgo.Refresh();
        }

        private void OnUiCommand(GraphUiManipulation command)
        {
            GraphHelper.ResetPesgo(_parent);
        }

        /// <summary>
        /// Rows are grouped by experiment name and then well name. For well A1 with rows r0, r1 and
        /// r2, the ids of r0 and r1 are recorded and the point is (last of r0, last of r1) in r0's
        /// colour; r2 is ignored. A well with a single row adds nothing.
        /// </summary>
        private List<ClusterPoint> CollectClusters(IEnumerable<RowData> data)
        {
            _clusterPoints.Clear();
            var experiments = data.GroupBy(item => item.WellSlot.Experiment.Name);
            var clusterIndex = 0;
            _idsPlotted = new List<int>();
            foreach (var experiment in experiments)
            {
                var wells = experiment.GroupBy(item => item.WellSlot.Well.Name); //by well
                foreach (var items in wells)
                {
                    var group = items.ToList();
                    if (group.Count > 1)
                    {
                        _idsPlotted.Add(group[0].WellSlot.Id);
                        _idsPlotted.Add(group[1].WellSlot.Id);
                        // The ids are recorded even when either row has no fluorescence; no point
                        // is added then, but clusterIndex still advances.
                        if (group[0].Fluorescences.Count() > 0 && group[1].Fluorescences.Count() > 0)
                        {
                            _clusterPoints.Add(new ClusterPoint()
                            {
                                X = group[0].Fluorescences.Last(),
                                Y = group[1].Fluorescences.Last(),
                                RowId = clusterIndex,
                                Color = group[0].Color,
                                ControlType = group[0].WellSlot.CallType ?? group[0].WellSlot.AssayRole,
                                IsVisible = true
                            });
                        }

                        // Counts every group with two or more rows, so RowId numbering skips past
                        // groups that produced no point.
                        clusterIndex++;
                    }
                }
            }

            return _clusterPoints;
        }

        /// <summary>
        /// InitializeCounters must run before RefreshGraph because it allocates _assayColors and
        /// resets the highlight index.
        /// </summary>
        private void LoadItemsIntoGraph(IEnumerable<RowData> data)
        {
            _clusterPoints = CollectClusters(data);

            InitializeCounters(data);

            RefreshGraph();

        }

        /// <summary>
        /// Clears the annotation arrays and writes one annotation per visible point into the slot
        /// equal to its list position. Hidden points leave gaps, which keeps slot numbers equal to
        /// the indices HighlightItem uses.
        /// </summary>
        private void RefreshGraph()
        {
            GraphHelper.CleanPesgo(_parent);

            Pesgo.PeData.Points = _maxNumPoints;
            Pesgo.PeData.Subsets = _numSubsets;
            Pesgo.PeAnnotation.Graph.X.Clear();
            Pesgo.PeAnnotation.Graph.Y.Clear();
            Pesgo.PeAnnotation.Graph.Type.Clear();
            Pesgo.PeAnnotation.Graph.Color.Clear();
            Pesgo.PeAnnotation.Graph.Text.Clear();


            var number = 0;
            foreach (var point in _clusterPoints)
            {
                if (point.IsVisible)
                {
                    Pesgo.PeAnnotation.Graph.HotSpot[number] = AnnotationHotSpot.UpperMiddle;
                    Pesgo.PeAnnotation.Graph.X[number] = point.X;
                    Pesgo.PeAnnotation.Graph.Y[number] = point.Y;
                    Pesgo.PeAnnotation.Graph.Type[number] = PickAnnotationBasedOnControl(point.ControlType);
                    Pesgo.PeAnnotation.Graph.Color[number] = Color.FromArgb(point.Color);
                    _assayColors[number] = Pesgo.PeAnnotation.Graph.Color[number];
                    Pesgo.PeAnnotation.Graph.InFront[number] = AnnotationInFront.On;
                    Pesgo.PeAnnotation.Graph.Text[number] = "";
                    Pesgo.PeAnnotation.Graph.Shadow[number] = false;

                }
                
                number++;
            }
            GraphHelper.RefreshPesgo(_parent);
        }

        /// <summary>
        /// A control found in GraphInfo.ClusterControls gets the code at its position, taking
        /// precedence over the Unknown and NTC checks. Otherwise NTC gets 2, and Unknown or any
        /// other role gets 27.
        /// </summary>
        private int PickAnnotationBasedOnControl(AssayRole controlType)
        {
            var clusters = _parent.GraphInfo.ClusterControls;
            if (clusters != null && controlType is ControlType)
            {
                
                var index = clusters.IndexOf((ControlType)controlType);
                if (index != -1)
                {
                    return _clusterAnnotations[index];
                }
            }
            if (controlType.IsUnknown)
            {
                return 27;
            }
            if (controlType.IsNTC)
            {
                return 2;
            }
            return 27;
        }

        /// <summary>
        /// Only subset 0 is changed, to a fully transparent colour; the annotation markers are left
        /// as they are.
        /// </summary>
        private void HideAllItems()
        {
            if (_numSubsets > 0)
            {
                Pesgo.PeColor.SubsetColors[0] = Color.FromArgb(0, 0, 0, 0);
                Pesgo.PeData.SubsetsToShow[0] = PlotFirst;
            }
            AllItemsHidden = true;
        }

        /// <summary>
        /// Counts rows, not clusters. Three wells of two rows each, all with data, give 6 subsets.
        /// With no data rows, _assayColors stays null.
        /// </summary>
        private void InitializeCounters(IEnumerable<RowData> data)
        {
            _numSubsets = 0;
            _maxNumPoints = 0;
            _assayColors = null;
            _lastHighlighted = -1;

            EcoGraph.UpdateNullDataSettings(IsLog, Pesgo);

            foreach (var rawData in data)
            {
                _maxNumPoints = System.Math.Max(_maxNumPoints, rawData.Fluorescences.Length);
                if(rawData.Fluorescences.Length >0) _numSubsets++;
            }

            if (_numSubsets > 0)
            {
                _assayColors = new Color[_numSubsets];
            }
            Pesgo.PePlot.Method = SGraphPlottingMethod.Points;
        } 

        /// <summary>
        /// Builds a two-row legend table with one column per cluster control plus two more. Column
        /// 0 is NTC, columns 1 to n follow ClusterControls order, and the last column is
        /// Undetermined. Row 0 holds a symbol in the control's colour and row 1 its short name.
        /// </summary>
        protected void InitializeLegends()
        {
            var controls = _parent.GraphInfo.ClusterControls;

            Pesgo.PeAnnotation.Table.Working = 1;
            Pesgo.PeAnnotation.Table.Rows = 2;
            Pesgo.PeAnnotation.Table.Columns = controls.Count + 2;
            Pesgo.PeAnnotation.Table.TextSize = 16*10;
            Pesgo.PeAnnotation.Table.Font = "Cordia New";
            var column = 1;
            foreach (var control in controls)
            {
                Pesgo.PeAnnotation.Table.Justification[0, column] = TAJustification.Center;
                Pesgo.PeAnnotation.Table.Color[0, column] = Color.FromArgb(control.Color);
                // The control's column minus one gives its symbol and font, so the first control
                // uses entry 0.
                Pesgo.PeAnnotation.Table.Text[0, column] =_clusterAnnotationsChar[column-1].ToString();
                Pesgo.PeAnnotation.Table.Fonts[0, column] = _clusterAnnotationsFont[column-1];
                Pesgo.PeAnnotation.Table.Color[1, column] = System.Drawing.Color.Black;
                Pesgo.PeAnnotation.Table.Justification[1, column] = TAJustification.Center;
                Pesgo.PeAnnotation.Table.Text[1, column] = " "+control.ShortName+" ";
                Pesgo.PeAnnotation.Table.Fonts[1, column] = "Cordia New";


                column++;
            }

            Pesgo.PeAnnotation.Table.Location = SGraphTALocation.TopLeft;

            Pesgo.PeAnnotation.Table.Border = TABorder.Simple;
            Pesgo.PeAnnotation.Table.ForeColor = LegendForeColor; 
            Pesgo.PeAnnotation.Table.BackColor = LegendBackColor;
            Pesgo.PeAnnotation.Table.HeaderColumn = false;
            Pesgo.PeAnnotation.Table.HeaderRows = 0;
            Pesgo.PeAnnotation.Table.Show = true;
            Pesgo.PeAnnotation.Table.Text[0, 0] = "Í";
            Pesgo.PeAnnotation.Table.Fonts[0, 0] = "Wingdings 2";
            Pesgo.PeAnnotation.Table.Color[0, 0] = Color.Black;
            Pesgo.PeAnnotation.Table.Color[1, 0] = Color.Black;
            Pesgo.PeAnnotation.Table.Text[1, 0] = "  NTC  ";
            Pesgo.PeAnnotation.Table.Fonts[1, 0] = "Cordia New";
            Pesgo.PeAnnotation.Table.Justification[0, 0] = TAJustification.Center;
            Pesgo.PeAnnotation.Table.Justification[1, 0] = TAJustification.Center;


            // The Undetermined column sits just past the last control column, at index
            // controls.Count + 1.
            Pesgo.PeAnnotation.Table.Text[0, controls.Count+1] = "¡";
            Pesgo.PeAnnotation.Table.Fonts[0, controls.Count+1] = "Wingdings";
            Pesgo.PeAnnotation.Table.Color[0, controls.Count+1] = UndeterminedColor;
            Pesgo.PeAnnotation.Table.Text[1, controls.Count+1] = " Undetermined ";
            Pesgo.PeAnnotation.Table.Fonts[1, controls.Count+1] = "Cordia New";
            Pesgo.PeAnnotation.Table.Color[1, controls.Count+1] = Color.Black;
            Pesgo.PeAnnotation.Table.Justification[1, controls.Count+1] = TAJustification.Center;
            Pesgo.PeAnnotation.Table.Justification[0, controls.Count+1] = TAJustification.Center;


            Pesgo.PeAnnotation.Table.Working = 0;
        }




        /// <summary>
        /// Value set by the last InitializeCounters call.
        /// </summary>
        public int GetMaxNumPoints()
        {
            return _maxNumPoints;
        }

        /// <summary>
        /// Value set by the last InitializeCounters call; it counts rows with data, not plotted
        /// points.
        /// </summary>
        public int GetNumSubsets()
        {
            return _numSubsets;
        }
    }
}
