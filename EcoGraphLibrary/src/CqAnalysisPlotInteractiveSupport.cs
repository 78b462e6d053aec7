/*
 * Handles mouse events on the plot so that hovering picks the nearest visible subset and
 * highlights it. The handler turns rectangle zooming off while the lasso is active. Then, only
 * when no button is pressed, it converts the pointer pixel to graph coordinates and asks
 * FindClostestPoint for the nearest subset. The result, or -1 when nothing is near enough, goes to
 * the parent graph's HighlightedSubset.
 */
using System;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using GalaSoft.MvvmLight.Messaging;

namespace EcoGraphLibrary
{
    /*
     * Provide selecting and zooming support.
     */
    class CqAnalysisPlotInteractiveSupport: IGraphicInteractiveSupport
    {
        /// <summary>
        /// Largest distance at which a subset still counts as hit, measured as FindClostestPoint
        /// does (log of x, plain y); beyond it the search returns -1.
        /// </summary>
        private const double MinDistanceToSelectGraphUnit = 0.5;

        private readonly EcoGraph _parent;

        public CqAnalysisPlotInteractiveSupport(EcoGraph graph)
        {
            _parent = graph;
        }

        public void PeMouseEventHandler(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            PeGraphContainer.PesgoGraph pesgoGraph = this._parent.Pesgo as PeGraphContainer.PesgoGraph;
            if (pesgoGraph == null)
            {
                return;
            }

            MainViewModel mainVm = this._parent.DataContext as MainViewModel;
            if (mainVm != null)
            {
                // In case lasso is enabled, rectangle zooming should be disabled
                if (mainVm.IsLassoEnabled && mainVm.IsLassoButtonEnabled)
                {
                    pesgoGraph.PeUserInterface.Allow.Zooming = AllowZooming.None;
                }
                else
                {
                    pesgoGraph.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
                }
            }


            // ConvPixelToGraph takes the pixel x and y through its second and third ref arguments
            // and writes the graph x and y into xValue and yValue.
            int row = e.X;
            int index = e.Y;
            int subset = 0;
            double xValue = 0d, yValue = 0d;

            // Only plain mouse moves go on to hit-testing; events with a button held return here,
            // after the zoom mode has already been set above.
            if (e.Button != System.Windows.Forms.MouseButtons.None)
                return;

            _parent.Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref row, ref index, ref xValue, ref yValue, false, false, false);

            int index2 = FindClostestPoint(xValue, yValue);

            _parent.HighlightedSubset = index2;
        }

        /// <summary>
        /// Compares the point only with the first data point of each subset, taking the x
        /// difference between natural logarithms and the y difference directly. Example: a click at
        /// x=10, y=2 against a subset starting at x≈27.2, y=2.3 gives deltaX=1, deltaY=0.3,
        /// distance≈1.04, which exceeds 0.5, so -1 is returned unless a closer subset exists.
        /// </summary>
        private int FindClostestPoint(double x, double y)
        {
            int closestPoint = -1;
            double threshold = double.MaxValue;

            for (int subset = 0; subset < _parent.NumSubsets; subset++)
            { 
                double deltaX = Math.Log(_parent.Pesgo.PeData.X[subset, 0]) - Math.Log(x);
                double deltaY = (_parent.Pesgo.PeData.Y[subset, 0]) - y;

                double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                if (distance >= threshold)
                {
                    continue;
                }
                
                // Subsets whose SubsetsToShow value is zero or below are skipped, so only visible
                // curves can be picked.
                if (_parent.Pesgo.PeData.SubsetsToShow[subset] <= 0)
                {
                    continue;
                }

                threshold = distance;
                closestPoint = subset;
            }

            // Avoid selecting points too far away from the click
            if (threshold > MinDistanceToSelectGraphUnit)
            {
                closestPoint = -1;
            }

            return closestPoint;
        }
    }
}
