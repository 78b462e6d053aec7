using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Shapes;
using Eco.Model;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PeGraphContainer;
using Line = System.Windows.Shapes.Line;

namespace EcoGraphLibrary
{
    class LinePlotInteractiveSupport : IGraphicInteractiveSupport
    {
        private readonly EcoGraph _parent;
        private static LinePlotInteractiveSupport _currentInstance;

        public LinePlotInteractiveSupport(EcoGraph graph)
        {
            _parent = graph;
        }

        #region Lasso Support
        private bool _lassoStarted;
        private bool _isLassoEnabled;

        private PointF _selectionOrigin;
        private PointF _selectionLast;
        private Point _graphUpperLeftAtLassoStart;
        private Point _graphLowerRightAtLassoStart;

        private List<int> _lassoedCurves = new List<int>();

        private static readonly Pen _linePen = new Pen(Color.DarkOrange, 2.0F);

        public void PeMouseEventHandler(object sender, MouseEventArgs e)
        {
            var pesgo = _parent.Pesgo as PesgoGraph;
            if (pesgo == null)
            {
                return;
            }
            var vm = _parent.DataContext as MainViewModel;
            if (vm != null)
            {
                if (vm.IsLassoEnabled && vm.IsLassoButtonEnabled)
                {
                    pesgo.PeUserInterface.Allow.Zooming = AllowZooming.None;
                }
                else
                {
                    pesgo.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert; // this allows zooming in and out to reset the graph view
                }
                _isLassoEnabled = vm.IsLassoEnabled;
            }
            // Only one instance at a time stays attached to the shared Painted event. The previous
            // instance's handler is moved to this one, so the rubber band is drawn by whichever
            // instance received the latest mouse event.
            if (_currentInstance != null && !ReferenceEquals(_currentInstance, this))
            {
                pesgo.Painted -= _currentInstance.PaintGraph;
                pesgo.Painted += PaintGraph;
                _currentInstance = this;
            }
            if (_currentInstance == null)
            {
                _currentInstance = this;
                pesgo.Painted += PaintGraph;
            }
            if (_isLassoEnabled)
            {
                if (
                       e.Button == MouseButtons.Left 
                       && !_lassoStarted
                    )
                {
                    // Lasso selection never starts on melt-curve graphs, so the mouse is left free
                    // there for dragging regions.
                    if (_parent.GraphInfo.Type == GraphInfo.GraphType.ComponentMeltData)
                    {
                        return;
                    }
                    var pnX = 0;
                    var pnY = 0;
                    // The lasso bounds are the pixel corners of the manual axis range, fixed when
                    // the drag starts. Later clamping uses these same corners.
                    GraphToPixel(pesgo.PeGrid.Configure.ManualMinX, pesgo.PeGrid.Configure.ManualMaxY, ref pnX, ref pnY);
                    this._graphUpperLeftAtLassoStart = new Point(pnX, pnY);
                    GraphToPixel(pesgo.PeGrid.Configure.ManualMaxX, pesgo.PeGrid.Configure.ManualMinY, ref pnX, ref pnY);
                    this._graphLowerRightAtLassoStart = new Point(pnX, pnY);

                    // outside of the defined rectangle, don't allow the lasso selection to start
                    if (e.Location.X < this._graphUpperLeftAtLassoStart.X ||
                            e.Location.X > this._graphLowerRightAtLassoStart.X ||
                            e.Location.Y < this._graphUpperLeftAtLassoStart.Y ||
                            e.Location.Y > this._graphLowerRightAtLassoStart.Y)
                    {
                        return;
                    }

                    this._selectionOrigin = e.Location;
                    // The end point starts one pixel off the origin, so the rubber band never has
                    // zero length.
                    this._selectionLast = new PointF(e.Location.X + 1, e.Location.Y + 1);
                    this._lassoStarted = true;
                    // trigger paint event
                    pesgo.Invalidate();
                }
                // The left mouse button is held and the mouse is moving. Make sure the last point is either 
                //  a set of (x+1, y) or (x, y+1) of the origin to prevent a divide by zero error.
                if (
                       e.Button == MouseButtons.Left 
                       && this._lassoStarted
                    )
                {
                    pesgo.Invalidate();
                    this._selectionLast = e.Location;
                    // Moving the end point one pixel off when it shares the origin's X keeps the
                    // band from becoming a vertical zero-width segment.
                    if (this._selectionOrigin.X == this._selectionLast.X)
                    {
                        this._selectionLast.X += 1;
                    }
                    // constrain lasso points to be within the plot area
                    if (this._selectionLast.X < this._graphUpperLeftAtLassoStart.X)
                    {
                        this._selectionLast.X = this._graphUpperLeftAtLassoStart.X;
                    }
                    if (this._selectionLast.X > this._graphLowerRightAtLassoStart.X)
                    {
                        this._selectionLast.X = this._graphLowerRightAtLassoStart.X;
                    }
                    if (this._selectionLast.Y < this._graphUpperLeftAtLassoStart.Y)
                    {
                        this._selectionLast.Y = this._graphUpperLeftAtLassoStart.Y;
                    }
                    if (this._selectionLast.Y > this._graphLowerRightAtLassoStart.Y)
                    {
                        this._selectionLast.Y = this._graphLowerRightAtLassoStart.Y;
                    }
                }
                // The mouse button has been released or is outside the graph. Perform lasso functions.
                if (e.Button == MouseButtons.None && this._lassoStarted)
                {
                    this._lassoStarted = false;
                    this._lassoedCurves = GetIntersectingCurves();
                    _parent.GraphInfo.LassoedPlotsOrCurves = this._lassoedCurves;
                    if (vm != null)
                    {
                        // Series indexes are mapped back to wells, so the lasso selects table
                        // rows.
                        vm.GraphViewModel.SelectedRows = new ObservableCollection<int>(_parent.Dictionary.MapSeriesToWell(this._lassoedCurves));
                    }
                }
            }
            // Any held button skips highlighting, so the highlight is never updated while a drag
            // is under way.
            if (IsDraggingEvent(e))
            {
                // dragged items are only moved on MouseUp but highlights momentarily get in the way
                return;
            }
            // Start code to highlight the plot and also set the variable that shows the highlighted subset
            var pX = e.X;
            var pY = e.Y;
            var nAxis = 0;  // Y1-Axis
            var dPointX = 0.0;   // Return X value in graph units
            var dPointY = 0.0;   // Return Y value in graph units
            _parent.Pesgo.PeFunction.ConvPixelToGraph(ref nAxis, ref pX, ref pY, ref dPointX, ref dPointY, false, false, false);

            var curveNumber = -1;   // default result is to disable highlight
            var rect = _parent.Pesgo.PeFunction.GetRectGraph();
            // The non-short-circuit & evaluates both sides. No curve is highlighted while all
            // items are hidden.
            if (rect.Contains(pX, pY) & !_parent.AllItemsHidden)
            {
                // Call the function to determine which curve is visible AND is closest to the y-value
                //  of the mouse pointer's location.
                curveNumber = FindClosestCurve(dPointX, dPointY);
            }
            _parent.HighlightedSubset = curveNumber;
        }

        private void PaintGraph(object sender, PaintEventArgs e)
        {
            if (_lassoStarted)
            {
                e.Graphics.DrawLine(_linePen, this._selectionOrigin, this._selectionLast);
                List<PointF> intersections = this.GetIntersectingPoints();
                foreach (PointF p in intersections)
                {
                    e.Graphics.DrawEllipse(Pens.Red, p.X - 5, p.Y - 5, 10, 10);
                }
            }
        }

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
        #region Lasso helper methods
        /// <summary>
        /// Determines the points where the lasso selection rubber band overlaps the plot curves
        /// </summary>
        /// <returns>the list of points the selection point overlaps the plots</returns>
        private List<PointF> GetIntersectingPoints()
        {
            List<PointF> result = new List<PointF>();
            if (_parent.VisibleItems == null)
            {
                return result;
            }
            // The segment endpoints in Screen coordinates (pixels)
            var l1 = new Line
            {
                X1 = this._selectionOrigin.X,     // a one-pixel tall horizontal line could have X2==X1, divide by 0 error
                Y1 = this._selectionOrigin.Y,
                X2 = this._selectionLast.X,
                Y2 = this._selectionLast.Y
            };
            var viewableSeries = _parent.Dictionary.MapWellToSeries(_parent.VisibleItems);
            foreach (var nSeries in viewableSeries)
            {
                // This stops one segment earlier than GetIntersectingCurves, so the last segment
                // of each curve draws no marker.
                for (var nPoint = 0; nPoint < this._parent.MaxNumPoints - 2; nPoint++)
                {
                    // Get graph pixel points
                    var fX = _parent.Pesgo.PeData.X[nSeries, nPoint];
                    var fY = _parent.Pesgo.PeData.Y[nSeries, nPoint];
                    var nx = 0;
                    var ny = 0;
                    this.GraphToPixel(fX, fY, ref nx, ref ny);
                    var p1 = new PointF(nx, ny);

                    fX = _parent.Pesgo.PeData.X[nSeries, nPoint + 1];
                    fY = _parent.Pesgo.PeData.Y[nSeries, nPoint + 1];
                    this.GraphToPixel(fX, fY, ref nx, ref ny);
                    var p2 = new PointF(nx, ny);
                    var p3 = new PointF();

                    var l2 = new Line
                    {
                        X1 = p1.X,  // p1 &P2 contain the pixel connpoints
                        Y1 = p1.Y,
                        X2 = p2.X,
                        Y2 = p2.Y
                    };

                    // l1 is the Line Annotation, l2 is the line we are testig for intersection.
                    if (DoLinesIntersect(l1, l2, ref p3))
                    {
                        result.Add(p3);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Determines the list of unhidden curves that intersect the specified lasso selection rubber band
        /// </summary>
        /// <returns>a list of indexes of curves that intersect the selection rectangle</returns>
        private List<int> GetIntersectingCurves()
        {
            // The segment endpoints in Screen coordinates (pixels)
            var l1 = new Line
            {
                X1 = this._selectionOrigin.X,     // a one-pixel tall horizontal line could have X2==X1, divide by 0 error
                Y1 = this._selectionOrigin.Y,
                X2 = this._selectionLast.X,
                Y2 = this._selectionLast.Y
            };
            var result = new List<int>();
            if (_parent.VisibleItems == null){
                return result;
            }
            var viewableSeries = _parent.Dictionary.MapWellToSeries(_parent.VisibleItems);
            foreach (var nSeries in viewableSeries)
            {
                // Only the first crossing per series is needed, so the loop breaks once a curve is
                // added.
                for (var nPoint = 0; nPoint < this._parent.MaxNumPoints - 1; nPoint++)
                {
                    // Get graph pixel points
                    var fX = _parent.Pesgo.PeData.X[nSeries, nPoint];
                    var fY = _parent.Pesgo.PeData.Y[nSeries, nPoint];
                    var nx = 0;
                    var ny = 0;
                    this.GraphToPixel(fX, fY, ref nx, ref ny);
                    var p1 = new PointF(nx, ny);

                    fX = _parent.Pesgo.PeData.X[nSeries, nPoint + 1];
                    fY = _parent.Pesgo.PeData.Y[nSeries, nPoint + 1];
                    this.GraphToPixel(fX, fY, ref nx, ref ny);
                    var p2 = new PointF(nx, ny);
                    var p3 = new PointF();

                    var l2 = new Line
                    {
                        X1 = p1.X,  // p1 &P2 contain the pixel connpoints
                        Y1 = p1.Y,
                        X2 = p2.X,
                        Y2 = p2.Y
                    };

                    // l1 is the Line Annotation, l2 is the line we are testig for intersection.
                    if (DoLinesIntersect(l1, l2, ref p3))
                    {
                        result.Add(nSeries);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether two lines intersect.
        /// </summary>
        /// <param name="l1">First line segment.</param>
        /// <param name="l2">Second line segment.</param>
        /// <param name="ptIntersection">The point where the line segments intersect.</param>
        /// <returns>true if the line segments intersect, false otherwise.</returns>
        public static bool DoLinesIntersect(Line l1, Line l2, ref PointF ptIntersection)
        {
            // q is the cross product of the two direction vectors and is 0 when the lines are
            // parallel. ua and ub are the positions along l1 and l2, with 0 to 1 meaning the
            // crossing lies within that segment.
            var q = (l2.Y2 - l2.Y1) * (l1.X2 - l1.X1) - (l2.X2 - l2.X1) * (l1.Y2 - l1.Y1);
            var numA = (l2.X2 - l2.X1) * (l1.Y1 - l2.Y1) - (l2.Y2 - l2.Y1) * (l1.X1 - l2.X1);
            var numB = (l1.X2 - l1.X1) * (l1.Y1 - l2.Y1) - (l1.Y2 - l1.Y1) * (l1.X1 - l2.X1);

            // Parallel or coincident lines are treated as not intersecting
            if (q == 0)
                return false;

            var ua = numA / q;
            var ub = numB / q;

            // if line segments instersect, pt of intersect falls between 0 and 1
            if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
            {
                // The intersection point is taken along l1, which is the lasso band.
                ptIntersection.X = (float)(l1.X1 + ua * (l1.X2 - l1.X1));
                ptIntersection.Y = (float)(l1.Y1 + ua * (l1.Y2 - l1.Y1));
                return true;
            }
            // Otherwise, no collision
            return false;
        }


        private int FindClosestCurve(double x, double y)
        {
            var pos1 = -1;
            var pos2 = -1;

            var i = 0;
            // find location of x in data set
            for (i = 0; i < _parent.MaxNumPoints - 1; i++)
            {
                // A negative product means x lies between two adjacent samples. Series 0's x
                // values are used for every subset.
                if ((_parent.Pesgo.PeData.X[0, i] - x) * (_parent.Pesgo.PeData.X[0, i + 1] - x) < 0.0)
                {
                    pos1 = i;
                    pos2 = i + 1;
                    break;
                }
            }
            // If x is not bracketed, both positions fall back to 0. xdiff is then 0, and the
            // interpolation divides by zero.
            pos1 = pos1 > 0 ? pos1 : 0;
            pos2 = pos2 > 0 ? pos2 : 0;
            var x1 = _parent.Pesgo.PeData.X[0, pos1];    // all subsets have same x-axis values
            var x2 = _parent.Pesgo.PeData.X[0, pos2];
            var xdiff = x2 - x1;

            var closestPos = -1;
            var mindiff = double.MaxValue;

            for (i = 0; i < _parent.NumSubsets; i++)
            {
                var y1 = _parent.Pesgo.PeData.Y[i, pos1];
                var y2 = _parent.Pesgo.PeData.Y[i, pos2];

                var curveY = (y2 - y1) * (x - x1) / xdiff + y1; // linear interpolation
                var mouseyDiff = Math.Abs(curveY - y);
                // Subsets that are not shown cannot be highlighted, even when they are nearest.
                if (mouseyDiff < mindiff && _parent.Pesgo.PeData.SubsetsToShow[i] > 0)
                {
                    mindiff = mouseyDiff;
                    closestPos = i;
                }
            }
            var visibleRange = _parent.Pesgo.PeGrid.Configure.ManualMaxRY - _parent.Pesgo.PeGrid.Configure.ManualMinRY;
            // The threshold is 1.5/20 of the visible Y range. Example: a range of 200 gives 15
            // units, and a farther curve is not highlighted.
            var tenGraphPix = 1.5 * (Math.Abs(visibleRange) / 20);

            if (mindiff > tenGraphPix)
            {
                closestPos = -1;
            }
            return closestPos;
        }
        #endregion

        bool IsDraggingEvent(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.None) return false;

            return true;
        }

        #endregion // Lasso Support
        public int GraphToPixel(double dX, double dY, ref int nX, ref int nY)
        {
            var nAxis = 0; // Y1-axis
            // The final true reverses the conversion, so graph units are turned into pixels.
            var result = _parent.Pesgo.PeFunction.ConvPixelToGraph(
                ref nAxis, ref nX, ref nY, ref dX, ref dY, false, false, true);

            return result;
        }

    }
}
