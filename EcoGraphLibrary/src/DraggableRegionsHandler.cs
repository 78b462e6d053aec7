namespace EcoGraphLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using Eco.Model;
    using Eco.Model.AnalysisSettings;
    using Eco.Model.Messages;
    using Eco.ViewModel;

    using Gigasoft.ProEssentials;
    using Gigasoft.ProEssentials.Enums;
    using Gigasoft.ProEssentials.EventArg;

    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// The draggable cursors handler.
    /// </summary>
    public class DraggableRegionsHandler
    {
        /// <summary>
        /// The non dragged.
        /// </summary>
        private const int NonDragged = -1;

        /// <summary>
        /// The cursor being dragged index.
        /// </summary>
        private int _cursorIndexBeingDragged = NonDragged;

        /// <summary>
        /// The cursor color.
        /// </summary>
        public static Color CursorColor = Color.FromArgb(255, 255, 170, 24);

        /// <summary>
        /// The graph.
        /// </summary>
        private readonly EcoGraph _graph;

        /// <summary>
        /// The cursors.
        /// </summary>
        private List<DraggableRegion> _regions = new List<DraggableRegion>();

        /// <summary>
        /// The region being dragged.
        /// </summary>
        private DraggableRegion _regionBeingDragged;

        /// <summary>
        /// The num cursors.
        /// </summary>
        private const int NumRegions = 2;

        /// <summary>
        /// The number of annotations used by one region.
        /// </summary>
        private const int NumRegionAnnotations = 9;

        /// <summary>
        /// The pre melt start index.
        /// </summary>
        private const int PreMeltStartIndex = 0;

        /// <summary>
        /// The pre melt end index.
        /// </summary>
        private const int PreMeltEndIndex = 1;

        /// <summary>
        /// The post melt start index.
        /// </summary>
        private const int PostMeltStartIndex = 2;

        /// <summary>
        /// The post melt end index.
        /// </summary>
        private const int PostMeltEndIndex = 3;

        /// <summary>
        /// The settings.
        /// </summary>
        private AnalysisSetting _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="DraggableRegionsHandler"/> class.
        /// </summary>
        /// <param name="graph">
        /// The graph.
        /// </param>
        public DraggableRegionsHandler(EcoGraph graph)
        {
            this._graph = graph;

            Settings = null;

            Pesgo.PeAnnotation.Graph.TextSize = 100;
            
            this.Pesgo.PeUserInterface.HotSpot.XAxisLineAnnotation = AnnotationHotSpot.Medium;
            this.Pesgo.PeUserInterface.HotSpot.GraphAnnotation = AnnotationHotSpot.Medium;
            this.Pesgo.PeUserInterface.Cursor.Hand = 10;
            this.Register();
            this.ConfigureFastestDrawing(false);
            // The graph is redrawn whenever another component publishes new normalised regions.
            Messenger.Default.Register<NormalizedRegionsUpdated>(this, this.OnAnalysisSettingChanged);
        }

        /// <summary>
        /// Gets or sets the study settings.
        /// </summary>
        public AnalysisSetting Settings
        {
            get
            {
                return this._settings;
            }

            set
            {
                // A null value is ignored, so once settings have been set they cannot be cleared
                // through this property.
                if (value != null)
                {
                    this._settings = value;
                }
            }
        }

        /// <summary>
        /// Gets the pego.
        /// </summary>
        private Pego Pego
        {
            get
            {
                return this._graph.Pego;
            }
        }

        /// <summary>
        /// Gets the pesgo.
        /// </summary>
        private Pesgo Pesgo
        {
            get
            {
                return this._graph.Pesgo;
            }
        }
        
        /// <summary>
        /// The register.
        /// </summary>
        public void Register()
        {
            this.Pesgo.PeVertLineAnnotHotSpot += new Pesgo.VertLineAnnotHotSpotEventHandler(this.CursorClicked);
            this.Pesgo.MouseDown += this.MouseDown;
            this.Pesgo.MouseUp += this.MouseUp;
            this.Pesgo.MouseMove += this.MouseMove;
        }

        /// <summary>
        /// The un register.
        /// </summary>
        public void UnRegister()
        {
            this.Pesgo.PeVertLineAnnotHotSpot -= new Pesgo.VertLineAnnotHotSpotEventHandler(this.CursorClicked);
            this.Pesgo.MouseDown -= this.MouseDown;
            this.Pesgo.MouseUp -= this.MouseUp;
            this.Pesgo.MouseMove -= this.MouseMove;
        }

        /// <summary>
        /// Called event handler for when an analysisSetting has changed.
        /// </summary>
        /// <param name="update">
        /// The update.
        /// </param>
        public void OnAnalysisSettingChanged(NormalizedRegionsUpdated update)
        {
            this.Render(update.AnalysisSetting);
        }

        /// <summary>
        /// The render.
        /// </summary>
        /// <param name="newSetting">
        /// The new settings.
        /// </param>
        public void Render(AnalysisSetting newSetting)
        {
            // The hand cursor setting is applied again on every render, not only in the
            // constructor.
            this.Pesgo.PeUserInterface.Cursor.Hand = 10;
            if (newSetting != null)
            {
                this.Settings = newSetting;
            }

            var index = 0;
            
            // Every annotation array is cleared so that slot indexes start again at 0 and line up
            // with the cursor arithmetic in MoveCursor.
            this.Pesgo.PeAnnotation.Graph.X.Clear();
            this.Pesgo.PeAnnotation.Graph.Y.Clear();
            this.Pesgo.PeAnnotation.Graph.Type.Clear();
            this.Pesgo.PeAnnotation.Graph.Color.Clear();
            this.Pesgo.PeAnnotation.Graph.Text.Clear();

            this.Pesgo.PeAnnotation.Line.YAxis.Clear();
            this.Pesgo.PeAnnotation.Line.XAxis.Clear();
            this._regions.Clear();

            // The annotation lists are cleared before this check, so a graph that is not a melt
            // curve or HRM derivative ends up showing no regions at all.
            var shouldDraw = this.Settings != null && this._graph != null && this._graph.GraphInfo != null
                             && (this._graph.GraphInfo.Type == GraphInfo.GraphType.ComponentMeltData
                                 || this._graph.GraphInfo.Type == GraphInfo.GraphType.MeltData);

            if (!shouldDraw)
            {
                return;
            }

            // Slots are taken in assay order, two regions per selected assay. For an HRM study
            // only the first selected assay is drawn.
            foreach (var setting in this.Settings.Study.Assays)
            {
                if (this.IsAssaySelected(setting))
                {
                    this._regions.Add(new DraggableRegion(
                        setting.HrmSetting.PreMeltStart,
                        setting.HrmSetting.PreMeltEnd,
                        CursorColor.ToArgb(),
                        index,
                        this.Pesgo));

                    index += NumRegionAnnotations;

                    this._regions.Add(new DraggableRegion(
                        setting.HrmSetting.PostMeltStart,
                        setting.HrmSetting.PostMeltEnd,
                        CursorColor.ToArgb(),
                        index,
                        this.Pesgo));

                    index += NumRegionAnnotations;

                    if (this.Settings.Study.IsHrm)
                    {
                        break;
                    }
                }
            }

            // All is used only to run Render on every region, and it stops at the first region
            // whose Render returns false.
            this._regions.All(region => region.Render());
            
            Pesgo.PeFont.LineAnnotationTextSize = 100;
            this.Pesgo.PeAnnotation.Line.XAxisShow = true;
            
            this.Pesgo.PeAnnotation.Graph.Show = true;
            this.Pesgo.Refresh();
        }
        
        /// <summary>
        /// The reset.
        /// </summary>
        public void Reset()
        {
            this._regions.Clear();
        }

        private void CursorClicked(object sender, GraphAnnotHotSpotEventArgs e)
        {
            if (this._graph.GraphInfo.Type == GraphInfo.GraphType.ComponentMeltData
                || this._graph.GraphInfo.Type == GraphInfo.GraphType.MeltData)
            {
                this._cursorIndexBeingDragged = e.AnnotationIndex;
            }
        }

        /// <summary>
        /// Invoked when the mouse key is pressed.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        private void MouseDown(object sender, MouseEventArgs e)
        {
            if (this._graph == null || this._graph.GraphInfo == null
                || (this._graph.GraphInfo.Type != GraphInfo.GraphType.ComponentMeltData
                    && this._graph.GraphInfo.Type != GraphInfo.GraphType.MeltData))
            {
                return;
            }
            
            var gX = 0.0;
            var gY = 0.0;
            // A result of 0 means the pixel could not be converted, and the press is then ignored.
            var result = this.PixelToGraph(e.X, e.Y, ref gX, ref gY);

            if (result != 0)
            {
                // Only the drawing mode changes here. The drag itself starts from the annotation
                // hotspot event, which sets _cursorIndexBeingDragged.
                var regionBeingDragged = this._regions.FirstOrDefault(region => region.IsWithin(gX, gY));
                
                if (regionBeingDragged != null)
                {
                    this.ConfigureFastestDrawing(true);
                }
            }
        }

        /// <summary>
        /// Invoked when the mouse key is let go after a button down.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        private void MouseUp(object sender, MouseEventArgs e)
        {
            // Reanalysis is requested only when a drag was in progress. This check has to come
            // before the graph-type check below, so a drag that ends after the graph type has
            // changed still sends its request.
            if (this._cursorIndexBeingDragged != NonDragged || this._regionBeingDragged != null)
            {
                Messenger.Default.Send(new AnalysisRequest { SuppressGraphUpdate = false });
            }

            if (this._graph == null || this._graph.GraphInfo == null
                || (this._graph.GraphInfo.Type != GraphInfo.GraphType.ComponentMeltData
                    && this._graph.GraphInfo.Type != GraphInfo.GraphType.MeltData))
            {
                return;
            }
            this.ConfigureFastestDrawing(false);
            this._cursorIndexBeingDragged = NonDragged;
            this._regionBeingDragged = null;
        }

        /// <summary>
        /// The mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (this._cursorIndexBeingDragged == NonDragged && this._regionBeingDragged == null)
            {
                return;
            }

            if (this._graph == null || this._graph.GraphInfo == null
                || (this._graph.GraphInfo.Type != GraphInfo.GraphType.ComponentMeltData
                    && this._graph.GraphInfo.Type != GraphInfo.GraphType.MeltData))
            {
                return;
            }
            
            var nx = e.X;
            var ny = e.Y;
            
            var index = 0;
            var gx = 0.0;
            var gy = 0.0;

            // Here the axis index is passed by ref, and nx and ny are the values tested against
            // the graph rectangle below.
            this.Pesgo.PeFunction.ConvPixelToGraph(ref index, ref nx, ref ny, ref gx, ref gy, false, false, false);

            var graphRect = this.Pesgo.PeFunction.GetRectGraph();

            // When the pointer leaves the plot area the drag ends with no rollback, and the
            // analysis request is sent here, because MouseUp sees both drag fields cleared.
            if (!graphRect.Contains(nx, ny))
            {
                Messenger.Default.Send(new AnalysisRequest { SuppressGraphUpdate = false });
                this._cursorIndexBeingDragged = NonDragged;
                this._regionBeingDragged = null;
                return;
            }

            // Values are rounded to one decimal place, so a drag stores settings in steps of 0.1
            // on the x axis.
            gx = Math.Round(gx, 1);

            if (this._cursorIndexBeingDragged > NonDragged)
            {
                this.MoveCursor(gx);
            }
            else if (this._regionBeingDragged != null)
            {
                this.SlideRegion(gx);
            }
            else
            {
                return;
            }

            this.Render(this.Settings);
        }
        
        /// <summary>
        /// Moves the selected cursor to the specified graph x value.
        /// </summary>
        /// <param name="gX">
        /// The graph x value.
        /// </param>
        private void MoveCursor(double gX)
        {
            if (this.Settings == null)
            {
                return;
            }

            // Each region owns NumRegionAnnotations consecutive annotation slots and each region
            // holds two cursors, so the region number times two gives the first cursor number.
            // Example: annotation 12 gives region 1, then (12 % 9) /
            // DraggableCursor.NumAnnotations is added to 2.
            var cursorRegionNum = this._cursorIndexBeingDragged / NumRegionAnnotations;
            var cursorNum = ((this._cursorIndexBeingDragged % NumRegionAnnotations) / DraggableCursor.NumAnnotations)
                            + (cursorRegionNum * NumRegions);

            var setting = this.Settings.Study.Assays.FirstOrDefault(this.IsAssaySelected);

            if (setting == null || cursorNum < 0)
            {
                return;
            }

            // Cursor numbers follow the order in which Render adds regions: pre-melt start,
            // pre-melt end, post-melt start, post-melt end. A number from a second assay's regions
            // matches no case, so nothing is moved.
            switch (cursorNum)
            {
                case PreMeltStartIndex:
                    // Each bound has to stay strictly between its neighbours, so the four cursors
                    // keep their order. The pre-melt end and post-melt start may meet, because
                    // that comparison uses <=.
                    if (HrmExperiment.DerivativeMeltStart < gX && gX < setting.HrmSetting.PreMeltEnd)
                    {
                        setting.HrmSetting.PreMeltStart = gX;
                    }

                    break;
                case PreMeltEndIndex:
                    if (setting.HrmSetting.PreMeltStart < gX && gX <= setting.HrmSetting.PostMeltStart)
                    {
                        setting.HrmSetting.PreMeltEnd = gX;
                    }

                    break;
                case PostMeltStartIndex:
                    if (setting.HrmSetting.PreMeltEnd <= gX && gX < setting.HrmSetting.PostMeltEnd)
                    {
                        setting.HrmSetting.PostMeltStart = gX;
                    }

                    break;
                case PostMeltEndIndex:
                    if (setting.HrmSetting.PostMeltStart <= gX && gX < HrmExperiment.DerivativeMeltEnd)
                    {
                        setting.HrmSetting.PostMeltEnd = gX;
                    }

                    break;
            }
        }

        /// <summary>
        /// The slide region.
        /// </summary>
        private void SlideRegion(double gX)
        {
            if (this.Settings == null)
            {
                return;
            }

            var regionBeingDragged = this._regionBeingDragged;
        }

        /// <summary>
        /// Tests if this assay is selected and in use.
        /// </summary>
        /// <param name="setting">
        /// The setting.
        /// </param>
        /// <returns>
        /// If the assay is selected and in use.
        /// </returns>
        private bool IsAssaySelected(Assay setting)
        {
            // An assay counts only if it is selected and the study reports its name as in use.
            return setting.IsSelected && this.Settings.Study.IsAssayInUse(setting.Name);
        }

        #region Conversions

        /// <summary>
        /// Converts the pixel to the specified measure.
        /// </summary>
        /// <param name="nX">
        /// The screen x coordinate.
        /// </param>
        /// <param name="nY">
        /// The screen y coordinate.
        /// </param>
        /// <param name="dX">
        /// The output x coordinate.
        /// </param>
        /// <param name="dY">
        /// The output y coordinate.
        /// </param>
        /// <returns>
        /// The value returned from <see cref="Pesgo"/>
        /// </returns>
        public int PixelToGraph(int nX, int nY, ref double dX, ref double dY)
        {
            var nAxis = 0; // Y1-axis
            var result = this.Pesgo.PeFunction.ConvPixelToGraph(
                ref nAxis, ref nX, ref nY, ref dX, ref dY, false, false, false);

            return result;
        }

        /// <summary>
        /// Converts the X/Y to corresponding pixel position.
        /// </summary>
        /// <param name="dX">
        /// The X value.
        /// </param>
        /// <param name="dY">
        /// The Y value.
        /// </param>
        /// <param name="nX">
        /// The output x coordinate.
        /// </param>
        /// <param name="nY">
        /// The output y coordinate.
        /// </param>
        /// <returns>
        /// The value returned from <see cref="Pesgo"/>
        /// </returns>
        public int GraphToPixel(double dX, double dY, ref int nX, ref int nY)
        {
            var nAxis = 0; // Y1-axis
            // The final true reverses the conversion, so graph units are turned into pixels.
            var result = this.Pesgo.PeFunction.ConvPixelToGraph(
                ref nAxis, ref nX, ref nY, ref dX, ref dY, false, false, true);

            return result;
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Configures fast drawing mode, if turned on. If false, draws as usual.
        /// </summary>
        /// <param name="on">
        /// Simluates drags making the drag render faster.
        /// </param>
        public void ConfigureFastestDrawing(bool on)
        {
            // During a drag, GDI+ without graphics anti-aliasing makes the frequent redraws
            // cheaper. Direct2D with anti-aliasing is restored when the drag ends.
            if (on)
            {
                this.Pesgo.PeConfigure.RenderEngine = RenderEngine.GdiPlus;
                this.Pesgo.PeConfigure.AntiAliasGraphics = false;
                this.Pesgo.PeConfigure.AntiAliasText = true;
                this.Pesgo.PeData.SpeedBoost = 100;
            }
            else
            {
                this.Pesgo.PeConfigure.RenderEngine = RenderEngine.Direct2D;
                this.Pesgo.PeConfigure.AntiAliasGraphics = true;
                this.Pesgo.PeConfigure.AntiAliasText = true;
                this.Pesgo.PeData.SpeedBoost = 100;
            }
        }

        #endregion
    }
}
