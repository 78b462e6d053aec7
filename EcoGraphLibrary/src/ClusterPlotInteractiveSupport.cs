/*
 * Lets the user draw a freehand lasso over a cluster graph and highlights the plotted point
 * nearest the cursor, driven only by mouse-move events from the graph control. While lasso mode is
 * on, a left-button move inside the plot area starts a polygon. Further left-button moves append
 * clamped points and repaint the polygon's bounding box. The first move with no button down closes
 * the polygon, collects the annotation points inside it and pushes them to the graph info and to
 * the view model as selected rows. The Painted hook that draws the polygon is tracked in a static
 * field and moved to whichever instance last received a mouse event. Moves with no button pressed
 * also drive hover highlighting through the parent's HighlightedSubset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Eco.Model;
using EcoGraphLibrary;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PeGraphContainer;
using Point = System.Drawing.Point;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using System.Windows;


namespace EcoGraphLibrary
{
    class ClusterPlotInteractiveSupport : IGraphicInteractiveSupport
    {
        public const int MaximumHighlightDistance = 10;

        private readonly EcoGraph _parent;
        private bool _lassoStarted;
        private bool _isLassoEnabled;
        /// <summary>
        /// Shared by every instance; records whose PaintGraph is currently subscribed to Painted,
        /// so the hook can be moved rather than added a second time.
        /// </summary>
        private static ClusterPlotInteractiveSupport _currentInstance;
        /// <summary>
        /// Pixel corners of the plot area captured when a lasso starts; later points are clamped
        /// into this box as it was at that moment.
        /// </summary>
        private Point _graphUpperLeftAtLassoStart;
        private Point _graphLowerRightAtLassoStart;
        private List<System.Drawing.Point> lasso = new List<System.Drawing.Point>();
        /// <summary>
        /// Orange with alpha 128 out of 255, so plotted points stay visible through the filled
        /// lasso.
        /// </summary>
        private readonly Brush _fillBrush = new SolidBrush(Color.FromArgb(128, Color.DarkOrange));
        /// <summary>
        /// Indices into the graph's annotation arrays from the last completed lasso, not well ids.
        /// </summary>
        public List<int> lassoedPoints = new List<int>();
        public ClusterPlotInteractiveSupport(EcoGraph graph)
        {
            _parent = graph;
        }

        /// <summary>
        /// Runs on every mouse move, so the button state is what tells dragging from hovering; a
        /// release is only noticed on the next move that has no button pressed.
        /// </summary>
        public void PeMouseEventHandler(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var g = _parent.Pesgo as PesgoGraph;
            if (g == null) return;
            var viewModel = _parent.DataContext as MainViewModel;
            if (viewModel != null)
            {
                // Zooming is turned off while lasso mode and its button are both enabled, so a
                // left drag draws the lasso instead of a zoom box; otherwise both-axis zoom is
                // restored on each move.
                if (viewModel.IsLassoEnabled && viewModel.IsLassoButtonEnabled)
                    g.PeUserInterface.Allow.Zooming = AllowZooming.None;
                else
                    g.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
                _isLassoEnabled = viewModel.IsLassoEnabled;
            }

            // If another instance holds the Painted hook, it is moved here so that the lasso
            // belonging to this instance is the one painted.
            if (_currentInstance != null && _currentInstance != this)
            {
                g.Painted -= _currentInstance.PaintGraph;
                g.Painted += PaintGraph;
                _currentInstance = this;
            }

            if (_currentInstance == null)
            {
                _currentInstance = this;
                g.Painted += PaintGraph;
            }

            if (_isLassoEnabled)
            {
                // If the mouse was released and lasso is in progress, finish it
                if (e.Button == System.Windows.Forms.MouseButtons.None && _lassoStarted)
                {
                    _lassoStarted = false;
                    // Points are collected before lasso is cleared, because GetPointsInLasso
                    // builds its region from that list.
                    lassoedPoints = GetPointsInLasso();
                    _parent.GraphInfo.LassoedPlotsOrCurves = lassoedPoints;
                    // Series indices are mapped to well ids so the view model selects the matching
                    // table rows.
                    if (viewModel != null)
                        viewModel.GraphViewModel.SelectedRows = new ObservableCollection<int>(_parent.Dictionary.MapSeriesToWell(lassoedPoints));
                    lasso.Clear();
                }

                // If the left mouse button was pressed (after it was released),
                // start new lasso 
                if (e.Button == System.Windows.Forms.MouseButtons.Left && !_lassoStarted)
                {
                    int x = 0;
                    int y = 0;
                    // Upper-left uses the minimum X and maximum Y of the manual axis range,
                    // because pixel Y grows downward; lower-right uses maximum X and minimum Y.
                    GraphToPixel(
                        g.PeGrid.Configure.ManualMinX,
                        g.PeGrid.Configure.ManualMaxY,
                        ref x,
                        ref y);
                    _graphUpperLeftAtLassoStart = new Point(x, y);
                    GraphToPixel(
                        g.PeGrid.Configure.ManualMaxX,
                        g.PeGrid.Configure.ManualMinY,
                        ref x,
                        ref y);
                    _graphLowerRightAtLassoStart = new Point(x, y);

                    // A press outside the plot area is ignored and no lasso starts.
                    if (e.Location.X < _graphUpperLeftAtLassoStart.X ||
                        e.Location.X > _graphLowerRightAtLassoStart.X ||
                        e.Location.Y < _graphUpperLeftAtLassoStart.Y ||
                        e.Location.Y > _graphLowerRightAtLassoStart.Y)
                        return;

                    lasso.Clear();
                    // Four copies of the press point bring the list to the four points PaintGraph
                    // needs. The block below then appends the same point again in this same event,
                    // because _lassoStarted is now true.
                    for (int n = 0; n < 4; n++)
                        lasso.Add(e.Location);
                    _lassoStarted = true;
                    g.Invalidate();

                }

                // If the mouse was pressed and we are in lasso mode
                if (e.Button == System.Windows.Forms.MouseButtons.Left && _lassoStarted)
                {
                    var p = e.Location;
                    // Clamping example: with the plot area from (50,20) to (450,320), a move to
                    // (500,10) is stored as (450,20).
                    if (p.X < _graphUpperLeftAtLassoStart.X)
                        p.X = _graphUpperLeftAtLassoStart.X;
                    if (p.X > _graphLowerRightAtLassoStart.X)
                        p.X = _graphLowerRightAtLassoStart.X;
                    if (p.Y < _graphUpperLeftAtLassoStart.Y)
                        p.Y = _graphUpperLeftAtLassoStart.Y;
                    if (p.Y > _graphLowerRightAtLassoStart.Y)
                        p.Y = _graphLowerRightAtLassoStart.Y;
                    lasso.Add(p);
                    

                    // We only invalidate the bounding rectangle of the lasso
                    var left = lasso.Select(pt => pt.X).Min();
                    var top = lasso.Select(pt => pt.Y).Min();
                    var right = lasso.Select(pt => pt.X).Max();
                    var bottom = lasso.Select(pt => pt.Y).Max();
                    var region = new Rectangle(left, top, right - left, bottom - top);
                    g.Invalidate(region);
                }
            }

            // Highlight the curve when moving the mouse
            if (e.Button == System.Windows.Forms.MouseButtons.None)
            {
                int nX = e.X, nY = e.Y;
                int subSet = 0; // has to be zero for x values
                double dX1 = 0, dY1 = 0;
                // The mouse pixel is converted to graph units in dX1 and dY1, so it can be
                // compared with the annotation coordinates.
                _parent.Pesgo.PeFunction.ConvPixelToGraph(ref subSet, ref nX, ref nY, ref dX1, ref dY1, false, false, false);

                var closestSeries = -1;
                var graphRect = _parent.Pesgo.PeFunction.GetRectGraph();
                // Hovering outside the plot rectangle, or with every item hidden, sets the
                // highlight to -1.
                if (graphRect.Contains(nX, nY) & !_parent.AllItemsHidden)
                {
					closestSeries = FindClosestPlot(dX1, dY1);
                }

                _parent.HighlightedSubset = closestSeries;
            }
        }

        /// <summary>
        /// Tension 0 draws straight segments, matching the polygon that GetPointsInLasso tests.
        /// Alternate fill leaves areas that the outline crosses an even number of times unfilled.
        /// </summary>
        private void PaintGraph(object sender, PaintEventArgs e)
        {
            if (_lassoStarted && lasso.Count >= 4)
            {
                e.Graphics.DrawClosedCurve(Pens.OrangeRed, lasso.ToArray(), 0.0f, FillMode.Alternate);
                e.Graphics.FillClosedCurve(_fillBrush, lasso.ToArray(), FillMode.Alternate, 0.0f);
            }
        }


        /// <summary>
        /// Each annotation point is converted to pixels and tested against a region built from the
        /// lasso polygon. The result holds annotation indices in ascending order, so lasso must
        /// still hold the finished polygon when this runs.
        /// </summary>
        private List<int> GetPointsInLasso()
        {
            var p = _parent.Pesgo;

            var path = new GraphicsPath();
            path.AddLines(lasso.ToArray());
            var region = new Region(path);
            path.Dispose();

            var lassoedIds = new List<int>();
            for (int i = 0; i < _parent.Pesgo.PeAnnotation.Graph.X.Length(); i++)
            {
                var dX = p.PeAnnotation.Graph.X[i];
                var dY = p.PeAnnotation.Graph.Y[i];
                int x = 0;
                int y = 0;
                GraphToPixel(dX, dY, ref x, ref y);
                var pt = new PointF(x, y);
                if (region.IsVisible(pt))
                    lassoedIds.Add(i);
            }
            return lassoedIds;
        }

        /// <summary>
        /// Find the closest plotted point to the graph point of the mouse
        /// </summary>
        /// <param name="dX">the X position of the mouse in the graph</param>
        /// <param name="dY">the Y position of the mouse in the graph</param>
        /// <returns></returns>
        private int FindClosestPlot(double dX, double dY)
        {
            // Linear scan by Euclidean distance in graph units, so the X and Y scales both weigh
            // in; strict less-than keeps the first of equally close points.
            int highlightedSeries = -1;
            double minimum = double.MaxValue;

            // The cutoff is a third of ManualXAxisLine in graph units; for example, 30 gives 10,
            // and anything farther is not highlighted. With no annotation points, minimum stays at
            // MaxValue and -1 is returned.
            var x = _parent.Pesgo.PeGrid.Configure.ManualXAxisLine / 3;

            for (int nSeries = 0; nSeries < _parent.Pesgo.PeAnnotation.Graph.X.Length(); nSeries++)
            {
                double distX = _parent.Pesgo.PeAnnotation.Graph.X[nSeries] - dX;
                double distY = _parent.Pesgo.PeAnnotation.Graph.Y[nSeries] - dY;

                var distance = System.Math.Sqrt(distX * distX + distY * distY);
                if (distance < minimum)
                {
                    minimum = distance;
                    highlightedSeries = nSeries;
                }
            }

            if (minimum > x) // The curve shouldn't be highlighted if the mouse is too far away from it
            {
                highlightedSeries = -1;
            }
            return highlightedSeries;
        }

		/// <summary>
		/// Makes the same conversion call as the hover code but with the last flag true; the pixel
		/// position comes back through nX and nY, and the library's return value is passed through.
		/// </summary>
		public int GraphToPixel(double dX, double dY, ref int nX, ref int nY)
        {
            int subSet = 0;
            int retval = _parent.Pesgo.PeFunction.ConvPixelToGraph(ref subSet, ref nX, ref nY, ref dX, ref dY, false, false, true);
            return retval;
        }
    }
}
