/*
 * Hosts the ProEssentials scientific graph (Pesgo) and bar graph (Pego) inside a WPF control and
 * chooses how they are drawn from bound view-model data. Setting GraphInfo runs DrawNewGraph,
 * which picks a render method by the runtime type of PlotableItem. Each render method installs a
 * new RenderSupport and, in most cases, swaps the mouse-move handler through ReplaceInteractive.
 * VisibleItems and HighlightedWellId arrive as well ids and are translated to series indices
 * through Dictionary. Hover on the graph flows back the other way through HighlightedSubset,
 * HighlightedWellId and a messenger broadcast, so Dictionary has to be assigned before any of this
 * takes effect.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Eco.ViewModel;
using Eco.Model.Analysis;
using Eco.Model;
using Eco.Model.AnalysisSettings;
using Eco.Model.Messages;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using GalaSoft.MvvmLight.Messaging;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PeGraphContainer;
using MessageBox = System.Windows.MessageBox;
using System.Drawing;
using System.Linq;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Application = System.Windows.Application;
using ScaleType = Gigasoft.ProEssentials.Enums.ScaleType;
using System.Collections;
using TextBox = System.Windows.Controls.TextBox;
using Canvas = System.Windows.Controls.Canvas;
using UserControl = System.Windows.Controls.UserControl;


namespace EcoGraphLibrary
{    
    ///  <summary>
    ///  Interaction logic for EcoGraph.xaml
    ///  
    /// </summary>
    public partial class EcoGraph : UserControl
    {
        private const int Dpi = 600;
        public AnalysisSetting AnalysisSetting { get; set; }
        public bool IsLog { get; set; }

        #region Nullvalue of graphs
        /// <summary>
        /// Marker for missing data given to both graphs. The double is widened from the float, so
        /// values stored as float and this marker compare equal after conversion.
        /// </summary>
        public static float NullDataValuef = 9999.987f;
        public static double NullDataValue = NullDataValuef;
        #endregion

        #region GraphInfo DependencyProperty

        /// <summary>
        /// Registered with a change callback, so assigning a different GraphInfo redraws the graph;
        /// assigning the same instance again does not.
        /// </summary>
        public static readonly DependencyProperty GraphInfoProperty = DependencyProperty.Register("GraphInfo", typeof(GraphInfo), typeof(EcoGraph), new PropertyMetadata(null, OnGraphInfoChanged));
        public GraphInfo GraphInfo
        {
            get { return (GraphInfo)GetValue(GraphInfoProperty); }
            set { SetValue(GraphInfoProperty, value); }
        }
        /// <summary>
        /// A null GraphInfo is ignored and the current drawing stays. Otherwise the X and Y axis
        /// line annotations are cleared before redrawing, so lines from the previous graph do not
        /// carry over.
        /// </summary>
        private static void OnGraphInfoChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var myObj = obj as EcoGraph;
            var newGraphInfo = e.NewValue as GraphInfo;
            if(newGraphInfo == null)
                return;
            myObj.Pesgo.PeAnnotation.Line.XAxis.Clear();
            myObj.Pesgo.PeAnnotation.Line.YAxis.Clear();
            DrawNewGraph(newGraphInfo, myObj);
        }
        #endregion

        #region plotted from VM

        public static readonly DependencyProperty VisibleItemsProperty = DependencyProperty.Register(
            "VisibleItems", typeof(IEnumerable<int>), typeof(EcoGraph), new PropertyMetadata(new List<int>(), OnVisibleItemsChanged));

        public IEnumerable<int> VisibleItems
        {
            get { return GetValue(VisibleItemsProperty) as IEnumerable<int>; }
            set { SetValue(VisibleItemsProperty, value); }
        }
       
        static void OnVisibleItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is EcoGraph)
                (obj as EcoGraph).OnVisibleItemsChanged(e);
        }
       

        /// <summary>
        /// Accepts either a single int or a sequence of ints as well ids; nothing happens until
        /// Dictionary is set.
        /// </summary>
        private void OnVisibleItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Dictionary != null)
            {
                IEnumerable<int> visibleItems = null;
                if (e.NewValue is int)
                    visibleItems = new List<int> { (int)e.NewValue };
                if (e.NewValue is IEnumerable<int>)
                    visibleItems = (IEnumerable<int>)e.NewValue;

                RenderSupport.SetVisibleItems(Dictionary.MapWellToSeries(visibleItems));
            }
        }

        #endregion

        #region HighlightedWell

        public static readonly DependencyProperty HighlightedWellIdProperty = DependencyProperty.Register(
            "HighlightedWellId", typeof(int), typeof(EcoGraph), new PropertyMetadata(-1, OnHighlightedChanged));
        public int HighlightedWellId
        {
            get { return (int)GetValue(HighlightedWellIdProperty); }
            // The setter broadcasts HighlightedRow on every assignment, even when the value is
            // unchanged. OnHighlightedChanged runs only when the dependency property value
            // actually changes.
            set { SetValue(HighlightedWellIdProperty, value); Messenger.Default.Send(new HighlightedRow(value)); }
        }

        /// <summary>
        /// The well id is mapped to a series index and passed to the current RenderSupport; the
        /// default of -1 means no well is highlighted.
        /// </summary>
        private static void OnHighlightedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var sender = obj as EcoGraph;
            if (sender == null) return;
            if (sender.Dictionary != null)
            {
                int highlightedSubset;

                    highlightedSubset = sender.Dictionary.MapWellToSeries((int)e.NewValue);
                
            
                sender.RenderSupport.HighlightItem(highlightedSubset);
            }
        }

        #endregion

        /// <summary>
        /// Maps between well ids and series indices in both directions. HighlightedSubset uses it
        /// without a null check, so it must be assigned before hover highlighting runs.
        /// </summary>
        public WellId2SubsetDictionary Dictionary;
        public DraggableBarHandler DragHandler;
        public DraggableRegionsHandler RegionsHandler;


        private Pesgo _pesgo;
        private Pego _pego;
        /// <summary>
        /// Series index last set through HighlightedSubset; the cluster hover code sets -1 when
        /// nothing is near the cursor.
        /// </summary>
        private int _highlightedSubset;
        private IGraphRenderSupport _render;
        private IGraphicInteractiveSupport _interactive;

        /// <summary>
        /// InitializeComponent must run first, because InitializeCanvas reaches the graphs through
        /// _graphHost.Child.
        /// </summary>
        public EcoGraph()
        {
            InitializeComponent();
            InitializeCanvas();
            DragHandler = new DraggableBarHandler(this);
            RegionsHandler = new DraggableRegionsHandler(this);
            GraphHelper.ShowPesgo(this); // Default view of the control (empty PesgoGraph)                        
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }


        #region Graph Initialization

        /// <summary>
        /// Gives both graphs the same look: Direct2D rendering, anti-aliasing, thin grid lines in
        /// both directions, no shadows, a hidden annotation table, empty titles and a DPI of 600.
        /// IsLog is false when the constructor runs, so null gaps start off.
        /// </summary>
        private void InitializeCanvas()
        {
            var gridColor = System.Drawing.Color.Gainsboro;
            var axisColor = System.Drawing.Color.Black;

            // Pesgo
            Pesgo.PeConfigure.RenderEngine = RenderEngine.Direct2D;
            Pesgo.PeUserInterface.Allow.ZoomStyle = ZoomStyle.Ro2Not;
            Pesgo.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
            Pesgo.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
            Pesgo.PeLegend.SubsetsToLegend[0] = -1; // Show all the legend content under Subset information for line plots
            Pesgo.PeConfigure.AntiAliasGraphics = true;
            Pesgo.PeConfigure.AntiAliasText = true;

            Pesgo.PeConfigure.BorderTypes = TABorder.SingleLine;
            Pesgo.PePlot.DataShadows = DataShadows.None;
            Pesgo.PeSpecial.DpiX = Dpi; Pesgo.PeSpecial.DpiY = Dpi;
            Pesgo.PeGrid.LineControl = GridLineControl.Both;
            Pesgo.PeGrid.Style = GridStyle.Thin;

            Pesgo.PeColor.GraphForeground = gridColor; // x-axis, y-axis color
            Pesgo.PeColor.YAxis = axisColor;
            Pesgo.PeColor.XAxis = axisColor;
            Pesgo.PeColor.Text = axisColor; //axis caption color

            Pesgo.PeAnnotation.Graph.ShowShadows = false;
            Pesgo.PeAnnotation.Table.Show = false;

            Pesgo.PeUserInterface.Dialog.AllowWmfExport = false; // hides the export item in right click context menu

            //This property gets updated when the customer value of the delta editbox changes in the scale settings.
            Pesgo.PeUserInterface.Cursor.HourGlassThreshold = int.MaxValue;

            UpdateNullDataSettings(IsLog, Pesgo);

            //No Titles
            Pesgo.PeString.MainTitle = "";
            Pesgo.PeString.SubTitle = "";
            Pesgo.PeString.XAxisLabel = "";
            Pesgo.PeString.YAxisLabel = "";


            // Pego
            Pego.PeConfigure.RenderEngine = RenderEngine.Direct2D;
            Pego.PeUserInterface.Allow.ZoomStyle = ZoomStyle.Ro2Not;
            Pego.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
            Pego.PeUserInterface.Dialog.AllowWmfExport = false;
            Pego.PeConfigure.AntiAliasGraphics = true;
            Pego.PeConfigure.AntiAliasText = true;

            Pego.PeConfigure.BorderTypes = TABorder.SingleLine;
            Pego.PePlot.DataShadows = DataShadows.None;
            Pego.PeSpecial.DpiX = Dpi; Pego.PeSpecial.DpiY = Dpi;
            Pego.PeGrid.LineControl = GridLineControl.Both;
            Pego.PeGrid.Style = GridStyle.Thin;

            Pego.PeColor.GraphForeground = gridColor; // x-axis, y-axis color
            Pego.PeColor.YAxis = axisColor;
            Pego.PeColor.XAxis = axisColor;
            Pego.PeColor.Text = axisColor; //axis caption color

            Pego.PeAnnotation.Graph.ShowShadows = false;
            Pego.PeAnnotation.Table.Show = false;

            UpdateNullDataSettings(IsLog, Pesgo); //Should change for Pego, but maybe not becuase we don't display any notifications on Cq analysis graph

            //No Titles
            Pego.PeString.MainTitle = "";
            Pego.PeString.SubTitle = "";
            Pego.PeString.XAxisLabel = "";
            Pego.PeString.YAxisLabel = "";


        }

        /// <summary>
        /// Both branches set the same null marker for Y and X; only NullDataGaps differs, so
        /// missing values leave gaps on a log scale and not on a linear one.
        /// </summary>
        public static void UpdateNullDataSettings(bool isLog, Pesgo pesgo)
        {
            if (isLog)
            {
                pesgo.PeData.NullDataValue = NullDataValue;
                pesgo.PeData.NullDataValueX = NullDataValue;
                pesgo.PePlot.Option.NullDataGaps = true;
            }
            else
            {
                pesgo.PeData.NullDataValue = NullDataValue;
                pesgo.PeData.NullDataValueX = NullDataValue;
                pesgo.PePlot.Option.NullDataGaps = false;
            }
        }

        /// <summary>
        /// The same null marker for the bar chart, which has no X data.
        /// </summary>
        public static void UpdateNullDataSettings(bool isLog, Pego pego)
        {
            // Same effect as the Pesgo overload, except that no X marker is set and gaps follow
            // isLog directly.
            pego.PeData.NullDataValue = NullDataValue;
            pego.PePlot.Option.NullDataGaps = isLog;
        }

        #endregion Graph Initialization

        public Pesgo Pesgo
        {
            get
            {
                // Resolved lazily from the hosted PeGraph container and then cached; the same
                // container supplies Pego.
                if (_pesgo == null)
                {
                    var container = _graphHost.Child as PeGraph;
                    _pesgo = container.GetGraph();
                }
                return _pesgo;
            }
        }

        public Pego Pego
        {
            get
            {
                if (_pego == null) // if UI initialization could be a slow process it may be better to cache it...
                {
                    var container = _graphHost.Child as PeGraph;
                    _pego = container.GetPegoGraph();
                }
                return _pego;
            }
        }


        /// <summary>
        /// Both counts come from the current RenderSupport, which is null until the first render
        /// method has run.
        /// </summary>
        public int NumSubsets
        {
            get { return RenderSupport.GetNumSubsets(); }
        }

        public int MaxNumPoints
        {
            get { return RenderSupport.GetMaxNumPoints(); }
        }

        public int HighlightedSubset
        {
            get { return _highlightedSubset; }
            // Setting a series index also sets HighlightedWellId to the mapped well. That
            // broadcasts the row and triggers OnHighlightedChanged, which is how hover in the
            // interactive handlers reaches the view model and the renderer.
            set
            {
                _highlightedSubset = value;
                HighlightedWellId = Dictionary.MapSeriesToWell(_highlightedSubset);
            }
        }

        public bool AllItemsHidden
        {
            get
            {
                // Only a LinePlotRenderSupport or a subclass can report every item hidden; any
                // other renderer reports false.
                if (!(RenderSupport is LinePlotRenderSupport))
                    return false;
                return (RenderSupport as LinePlotRenderSupport).AllItemsHidden;
            }
        }

        #region Render Support select / define renders + interactives here

        public IGraphRenderSupport RenderSupport
        {
            set { _render = value; }
            get { return _render; }
        }

        private void RenderLinePlot(GraphInfo info)
        {
            // When called with a type that differs from the current GraphInfo, the assignment
            // fires OnGraphInfoChanged, which draws through DrawNewGraph before this method
            // continues. When this method is reached from DrawNewGraph, the types already match
            // and nothing is reassigned.
            if (GraphInfo == null || GraphInfo.Type != info.Type)
                GraphInfo = info;
            // IsLog is set before UpdateNullDataSettings so the gaps match the new scale system,
            // and the Pesgo is shown before anything is rendered into it.
            IsLog = info.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;
            GraphHelper.ShowPesgo(this);
            UpdateNullDataSettings(IsLog, Pesgo);
            RenderSupport = new LinePlotRenderSupport(this);
            RenderSupport.Render(info);
            // Draggable bars appear only on the delta-R amplification plot, and draggable regions
            // only on melt data plots.
            if (info.Type == GraphInfo.GraphType.AmplificationPlotDeltaR)
            {
                DragHandler.Render(AnalysisSetting);
            }
            if (info.Type == GraphInfo.GraphType.ComponentMeltData || info.Type == GraphInfo.GraphType.MeltData)
            { 
                RegionsHandler.Render(AnalysisSetting);
            }
            // Installed after rendering; it replaces whatever mouse-move handler the previous
            // graph used.
            ReplaceInteractive(new LinePlotInteractiveSupport(this));
        }

        public void RenderClusterPlot(GraphInfo info)
        {
            if (GraphInfo == null || GraphInfo.Type != info.Type)
                GraphInfo = info;
            IsLog = info.ScaleSystem == GraphInfo.GraphScaleSystem.Log10;
            GraphHelper.ShowPesgo(this);
            UpdateNullDataSettings(IsLog, Pesgo);
            RenderSupport = new ClusterPlotRenderSupport(this);
            RenderSupport.Render(info);
            ReplaceInteractive(new ClusterPlotInteractiveSupport(this));
        }

        /// <summary>
        /// Only the renderer changes here; the visible graph and the mouse-move handler stay as
        /// they were.
        /// </summary>
        private void RenderMessage(GraphInfo info)
        {
            RenderSupport = new MessageRenderSupport(this);
            RenderSupport.Render(info);
        }

        private void RenderRqAnalysisResult(GraphInfo info)
        {
            GraphHelper.ShowPego(this);
            RenderSupport = new RqAnalysisPlotRenderSupport(this);
            RenderSupport.Render(info);
            // The bar graph gets no interactive support, so any mouse-move handler on the Pesgo is
            // removed.
            ReplaceInteractive(null);
        }
        private void RenderCqAnalysisResult(GraphInfo info)
        {
            GraphHelper.ShowPesgo(this);
            RenderSupport = new CqAnalysisPlotRenderSupport(this);
            RenderSupport.Render(info);
            ReplaceInteractive(new CqAnalysisPlotInteractiveSupport(this));
        }


        /// <summary>
        /// The old handler is unsubscribed before the new one is subscribed, so moves are not
        /// handled by two supports at once; passing null only detaches.
        /// </summary>
        private void ReplaceInteractive(IGraphicInteractiveSupport newSupport)
        {
            if (_interactive != null)
                Pesgo.MouseMove -= _interactive.PeMouseEventHandler;
            _interactive = newSupport;
            if (newSupport != null)
                Pesgo.MouseMove += _interactive.PeMouseEventHandler;
        }
        #endregion

        #region Render graph

        /// <summary>
        /// The type checks are independent ifs, so the branch taken follows the runtime type of
        /// PlotableItem. Null data returns and leaves the graph untouched.
        /// </summary>
        internal static void DrawNewGraph(GraphInfo info, EcoGraph g)
        {
            object data = info.PlotableItem;
            if (data == null)
                return;

            if (data is IEnumerable<StandardCurveAnalysis>) // CQ analysis
            {
                g.RenderCqAnalysisResult(info);
            }
            if (data is RelativeQuantityAnalysis) // RQ analysis
            {
                g.RenderRqAnalysisResult(info);
            }
            if (data is string)
            {
                g.RenderMessage(info);
            }

            if (data is IEnumerable<RowData>) // amplification or melt plot
            {
                // An empty row list for a cluster plot leaves the previous drawing in place, while
                // an empty list for any other graph type cleans and refreshes the Pesgo.
                if (info.Type == GraphInfo.GraphType.ClusterPlot)
                {
                    if (((IEnumerable<RowData>)data).Count() > 0)
                        g.RenderClusterPlot(info);
                }
                else
                {
                    if (((IEnumerable<RowData>)data).Count() > 0)
                        g.RenderLinePlot(info);
                    else
                    {
                        GraphHelper.CleanPesgoSafe(g);
                        GraphHelper.RefreshPesgo(g);
                    }
                }
            }
        }

        /// <summary>
        /// Indices 0 to n-1 are passed straight through as series indices, not mapped through
        /// Dictionary as VisibleItems are; for example, three subsets give 0, 1 and 2.
        /// </summary>
        internal void ShowAllSubsets()
        {
            var items = new List<int>();
            for (int i = 0; i < RenderSupport.GetNumSubsets(); i++)
                items.Add(i);

            RenderSupport.SetVisibleItems(items);
        }

        #endregion

        #region Interactive

        /// <summary>
        /// Re-applies the canvas settings with the current IsLog and forces the host to redraw; the
        /// render support and the interactive handler stay as they are.
        /// </summary>
        public void Reset()
        {
            if (RegionsHandler != null)
            {
                RegionsHandler.Reset();
            }
            InitializeCanvas();
            _graphHost.InvalidateVisual();
        }

        #endregion 
    }
}
