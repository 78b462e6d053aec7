/*
 * Lets the user drag per-assay threshold lines and baseline markers on the ΔRn amplification plot.
 * Render gives each assay k six annotation slots: a horizontal Y-axis line at slot 6k, then graph
 * annotations at 6k+1 to 6k+5 for the handle, the value label, the name label and, for manual
 * baselines, the start and end markers. A hotspot click records its slot index. MouseMove converts
 * the mouse position to graph units, writes the new threshold or baseline into the assay (index /
 * 6 picks the assay, index % 6 picks the marker) and re-renders. MouseUp, or leaving the plot
 * area, ends the drag and sends an AnalysisRequest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Eco.Model;
using Eco.Model.AnalysisSettings;
using Eco.Model.Messages;
using Eco.ViewModel;

namespace EcoGraphLibrary
{
    public class DraggableBarHandler
    {
        /// <summary>
        /// Value of both drag indices when no drag is in progress.
        /// </summary>
        private const int NonDragged = -1;
        /// <summary>
        /// Slots per assay in the layout Render writes; it must match the increments there, or drag
        /// indices map to the wrong assay or marker.
        /// </summary>
        private const int NumIndicesPerSetting = 6;
        private const int HandCursor = 11;
        private const int BaselineHandCursor = 10;
        private const int ThresholdHandleAnnotationType = 22;
        private const int BaselineHandleAnnotationType = 8;
        private readonly EcoGraph _graph;
        /// <summary>
        /// Slot index of the hotspot being dragged, or NonDragged; if both indices are set,
        /// MouseMove handles the threshold first.
        /// </summary>
        private int _thresholdindexBeingDragged;
        private int _baselineindexBeingDragged;
        /// <summary>
        /// X position for the next selected assay's handle and labels; Render resets it to 0.
        /// </summary>
        protected double _nextAvailableThresholdBarXOffset;
        public AnalysisSetting Settings { get; set; }

        private Pesgo Pesgo
        {
            get { return _graph.Pesgo; }
        }

        public DraggableBarHandler(EcoGraph graph)
        {
            _graph = graph;
            Settings = null;
            _thresholdindexBeingDragged = NonDragged;
            _baselineindexBeingDragged = NonDragged;

            Pesgo.PeAnnotation.Graph.TextSize = 100;
            Pesgo.PeUserInterface.HotSpot.YAxisLineAnnotation = AnnotationHotSpot.Medium;
            Pesgo.PeUserInterface.HotSpot.GraphAnnotation = AnnotationHotSpot.Medium;

            // Calling Register again without UnRegister would attach the same four handlers twice,
            // because C# events keep duplicate subscriptions.
            Register();
            // A ThresholdBarUpdated message re-renders with the setting it carries.
            Messenger.Default.Register<ThresholdBarUpdated>(this, OnAnalysisSettingChanged);
        }

        public void Register()
        {
            Pesgo.PeHorzLineAnnotHotSpot += ThresholdClicked;
            Pesgo.PeGraphAnnotHotSpot += BaselineClicked;
            Pesgo.MouseUp += MouseUp;
            Pesgo.MouseMove += MouseMove;
        }

        public void UnRegister()
        {
            Pesgo.PeHorzLineAnnotHotSpot -= ThresholdClicked;
            Pesgo.PeGraphAnnotHotSpot -= BaselineClicked;
            Pesgo.MouseUp -= MouseUp;
            Pesgo.MouseMove -= MouseMove;
        }

        public void OnAnalysisSettingChanged(ThresholdBarUpdated update)
        {
            Render(update.AnalysisSetting);
        }

        public double NextAvailableThresholdBarXOffset
        {
            get { return _nextAvailableThresholdBarXOffset; }
            set { _nextAvailableThresholdBarXOffset = value; }
        }

        public bool IsLogScale
        {
            get { return Pesgo.PeGrid.Configure.YAxisScaleControl == ScaleControl.Log; }
        }

        public void Render(AnalysisSetting newSetting)
        {
            // A null argument re-renders with the current Settings, as MouseMove does.
            if (newSetting != null) Settings = newSetting;

            if (_thresholdindexBeingDragged != NonDragged)
            {
                Pesgo.PeUserInterface.Cursor.Hand = HandCursor;
            }
            else if (_baselineindexBeingDragged != NonDragged)
            {
                Pesgo.PeUserInterface.Cursor.Hand = BaselineHandCursor;
            }

            // Threshold lines are cleared before the checks, so they disappear on other graph
            // types or when there is no PCR stage; graph annotations are cleared only after the
            // checks pass.
            Pesgo.PeAnnotation.Line.YAxis.Clear();

            if (Settings == null || _graph == null || _graph.GraphInfo == null || !Settings.Study.HasPcrStage || _graph.GraphInfo.Type != GraphInfo.GraphType.AmplificationPlotDeltaR)
            {
                return;
            }

            int indexInAnnotations = 0;

            Pesgo.PeAnnotation.Graph.X.Clear();
            Pesgo.PeAnnotation.Graph.Y.Clear();
            Pesgo.PeAnnotation.Graph.Type.Clear();
            Pesgo.PeAnnotation.Graph.Color.Clear();
            Pesgo.PeAnnotation.Graph.Text.Clear();

            //if we've changed datasets we need to be able to re-render the thresholds at an offset of 0
            _nextAvailableThresholdBarXOffset = 0;

            // Example: with 10 assays, three of them selected, their handles sit at X = 1, 2.5 and
            // 4; with more than 25 assays the step is 1.0.
            double betweenXoffsetSeparation = Settings.Study.Assays.Count > 25 ? 1.0 : 1.5;

            foreach (Assay assay in Settings.Study.Assays)
            {
                bool selected = IsAssaySelected(assay);
                double yThreshold = assay.DeltaRnThreshold;
                Color color = Color.FromArgb(assay.Color);
                // Unselected assays are drawn outside the plot area and do not move the X offset
                // forward.
                AnnotationInFront inFront = selected ? AnnotationInFront.Within : AnnotationInFront.Outside;

                // Slot 6k: the assay's horizontal threshold line, dashed when the threshold is
                // automatic.
                Pesgo.PeAnnotation.Line.YAxis[indexInAnnotations] = yThreshold;
                Pesgo.PeAnnotation.Line.YAxisText[indexInAnnotations] = "";
                Pesgo.PeAnnotation.Line.YAxisColor[indexInAnnotations] = color;
                Pesgo.PeAnnotation.Line.YAxisInFront[indexInAnnotations] = inFront;
                Pesgo.PeAnnotation.Line.YAxisType[indexInAnnotations] = assay.IsAutoThreshold
                                                                            ? LineAnnotationType.Dash
                                                                            : LineAnnotationType.MediumSolid;
                indexInAnnotations++;

                Pesgo.PeAnnotation.Graph.HotSpot[indexInAnnotations] = AnnotationHotSpot.Medium;
                Pesgo.PeAnnotation.Graph.X[indexInAnnotations] = 1 + NextAvailableThresholdBarXOffset;
                // Slot 6k+1 is the drag handle, placed just below the line: for a threshold of 0.2
                // it sits at 0.171 on a log scale (14.5% lower) or at 0.1925 on a linear scale.
                Pesgo.PeAnnotation.Graph.Y[indexInAnnotations] = yThreshold - (IsLogScale ? .145 * yThreshold : .0075);
                Pesgo.PeAnnotation.Graph.Type[indexInAnnotations] = ThresholdHandleAnnotationType;
                Pesgo.PeAnnotation.Graph.Color[indexInAnnotations] = color;
                Pesgo.PeAnnotation.Graph.InFront[indexInAnnotations] = inFront;
                Pesgo.PeAnnotation.Graph.Text[indexInAnnotations] = "";
                Pesgo.PeAnnotation.Graph.Shadow[indexInAnnotations] = false;
                indexInAnnotations++;

                // Slot 6k+2 shows the threshold value at the line's height.
                Pesgo.PeAnnotation.Graph.HotSpot[indexInAnnotations] = AnnotationHotSpot.Medium;
                Pesgo.PeAnnotation.Graph.X[indexInAnnotations] = 1 + NextAvailableThresholdBarXOffset;
                Pesgo.PeAnnotation.Graph.Y[indexInAnnotations] = yThreshold;
                Pesgo.PeAnnotation.Graph.Type[indexInAnnotations] = 0;
                Pesgo.PeAnnotation.Graph.Color[indexInAnnotations] = Color.Black;
                Pesgo.PeAnnotation.Graph.InFront[indexInAnnotations] = inFront;
                Pesgo.PeAnnotation.Graph.Text[indexInAnnotations] = "|e " + yThreshold;
                Pesgo.PeAnnotation.Graph.Font[indexInAnnotations] = "Arial";
                indexInAnnotations++;

                // Slot 6k+3 shows the assay name at the handle's height.
                Pesgo.PeAnnotation.Graph.HotSpot[indexInAnnotations] = AnnotationHotSpot.Medium;
                Pesgo.PeAnnotation.Graph.X[indexInAnnotations] = 1 + NextAvailableThresholdBarXOffset;
                Pesgo.PeAnnotation.Graph.Y[indexInAnnotations] = yThreshold - (IsLogScale ? .145 * yThreshold : .0075);
                Pesgo.PeAnnotation.Graph.Type[indexInAnnotations] = 0;
                Pesgo.PeAnnotation.Graph.Color[indexInAnnotations] = color;
                Pesgo.PeAnnotation.Graph.InFront[indexInAnnotations] = inFront;
                Pesgo.PeAnnotation.Graph.Text[indexInAnnotations] = "|E" + assay.NameTruncated + " ";
                Pesgo.PeAnnotation.Graph.Font[indexInAnnotations] = "Arial";
                if (inFront != AnnotationInFront.Outside)
                {
                    NextAvailableThresholdBarXOffset += betweenXoffsetSeparation;
                }
                
                // Manual baselines get start and end markers at slots 6k+4 and 6k+5, which
                // SlideBaselines identifies by index % 6; automatic baselines leave those two
                // slots empty.
                if (!assay.IsAutoBaseline)
                {
                    indexInAnnotations++;
                    Pesgo.PeAnnotation.InFront = false;
                    Pesgo.PeAnnotation.Graph.InFront[indexInAnnotations] = inFront;
                    Pesgo.PeAnnotation.Graph.X[indexInAnnotations] = (double)assay.BaselineStart;
                    Pesgo.PeAnnotation.Graph.Y[indexInAnnotations] = yThreshold;
                    Pesgo.PeAnnotation.Graph.Color[indexInAnnotations] = color;
                    Pesgo.PeAnnotation.Graph.Type[indexInAnnotations] = BaselineHandleAnnotationType;
                    Pesgo.PeAnnotation.Graph.Text[indexInAnnotations] = assay.BaselineStart.ToString();
                    Pesgo.PeAnnotation.Graph.HotSpot[indexInAnnotations] = AnnotationHotSpot.Medium;
                    indexInAnnotations++;
                    Pesgo.PeAnnotation.Graph.InFront[indexInAnnotations] = inFront;
                    Pesgo.PeAnnotation.Graph.X[indexInAnnotations] = (double)assay.BaselineEnd;
                    Pesgo.PeAnnotation.Graph.Y[indexInAnnotations] = yThreshold;
                    Pesgo.PeAnnotation.Graph.Color[indexInAnnotations] = color;
                    Pesgo.PeAnnotation.Graph.Type[indexInAnnotations] = BaselineHandleAnnotationType;
                    Pesgo.PeAnnotation.Graph.Text[indexInAnnotations] = assay.BaselineEnd.ToString();
                    Pesgo.PeAnnotation.Graph.HotSpot[indexInAnnotations] = AnnotationHotSpot.Medium;
                }
                else
                {
                    indexInAnnotations += 2;
                }

                // Moves to slot 6(k+1) for the next assay's threshold line.
                indexInAnnotations++;
            }

            Pesgo.PeFont.LineAnnotationTextSize = 100;
            Pesgo.PeAnnotation.Line.YAxisShow = true;
            Pesgo.PeAnnotation.Graph.Show = true;

            Pesgo.Refresh();
        }

        /// <summary>
        /// An assay without a marker counts as selected when it is selected and in use by name; an
        /// assay with a marker counts when its marker is selected and used among the filtered well
        /// rows.
        /// </summary>
        private bool IsAssaySelected(Assay assay)
        {
            if (null == assay.Marker)
            {
                return assay.IsSelected && Settings.Study.IsAssayInUse(assay.Name);
            }

            return assay.Marker.IsSelected && Settings.Study.IsAssayMarkerInUse(Settings.FilteredWellRows, assay);
        }


        private void ThresholdClicked(object sender, GraphAnnotHotSpotEventArgs e)
        {
            if (_graph.GraphInfo.Type == GraphInfo.GraphType.AmplificationPlotDeltaR ||
                _graph.GraphInfo.Type == GraphInfo.GraphType.AmplificationPlotDeltaR)
            {
                // Stores the clicked line's annotation index; MoveThresholds divides it by 6 to
                // find the assay.
                _thresholdindexBeingDragged = e.AnnotationIndex;
            }
        }

        private void BaselineClicked(object sender, GraphAnnotHotSpotEventArgs e)
        {
            if (_graph.GraphInfo.Type == GraphInfo.GraphType.AmplificationPlotDeltaR ||
                _graph.GraphInfo.Type == GraphInfo.GraphType.AmplificationPlotDeltaR)
            {
                // Stores the clicked marker's graph annotation index; SlideBaselines reads both
                // the assay and the marker from it.
                _baselineindexBeingDragged = e.AnnotationIndex;
            }
        }

        private void MouseUp(object sender, MouseEventArgs e)
        {
            if (_graph == null || _graph.GraphInfo == null
                || (_graph.GraphInfo.Type != GraphInfo.GraphType.AmplificationPlotDeltaR
                && _graph.GraphInfo.Type != GraphInfo.GraphType.AmplificationPlotDeltaR))
            {
                return;
            }

            // SuppressGraphUpdate is true when only a threshold was dragged and false when a
            // baseline was.
            if (_thresholdindexBeingDragged != NonDragged || _baselineindexBeingDragged != NonDragged)
                Messenger.Default.Send(new AnalysisRequest
                {
                    SuppressGraphUpdate = _baselineindexBeingDragged == NonDragged
                });

            _thresholdindexBeingDragged = NonDragged;
            _baselineindexBeingDragged = NonDragged;
            Pesgo.PeUserInterface.Cursor.Hand = HandCursor;
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (_thresholdindexBeingDragged == NonDragged && _baselineindexBeingDragged == NonDragged)
            {
                return;
            }

            if (_graph.GraphInfo.Type != GraphInfo.GraphType.AmplificationPlotDeltaR &&
                _graph.GraphInfo.Type != GraphInfo.GraphType.AmplificationPlotDeltaR)
            {
                return;
            }

            int xMousePos = e.X;
            int yMousePos = e.Y;
            int subset = 0;
            double gX = 0;
            double gY = 0;

            // Converts the mouse pixel position into graph coordinates gX and gY.
            Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref xMousePos, ref yMousePos,
                                                        ref gX, ref gY, false, false, false);
            Rectangle rect = Pesgo.PeFunction.GetRectGraph();
            // Dragging out of the plot area ends the drag in the same way as MouseUp, including
            // the analysis request.
            if (!rect.Contains(xMousePos, yMousePos))
            {
                if (_thresholdindexBeingDragged != NonDragged || _baselineindexBeingDragged != NonDragged)
                {
                    Messenger.Default.Send(new AnalysisRequest {SuppressGraphUpdate = _baselineindexBeingDragged == NonDragged});
                    _thresholdindexBeingDragged = NonDragged;
                    _baselineindexBeingDragged = NonDragged;
                    Pesgo.PeUserInterface.Cursor.Hand = HandCursor;
                }

                return;
            }

            if (_thresholdindexBeingDragged > NonDragged)
            {
                MoveThresholds(gY);
            }
            else if (_baselineindexBeingDragged > NonDragged)
            {
                SlideBaselines(gX);
            }
            else
            {
                return;
            }

            Render(Settings);
        }

        private void MoveThresholds(double gY)
        {
            //below 0.0 rendering in log mode is not good.
            if (gY < 0.001) gY = 0.001; 
            // Example: slot 12 gives assay 2. Writing a manual threshold also turns off the
            // automatic threshold.
            int indexOfAssayBeingDragged = _thresholdindexBeingDragged / NumIndicesPerSetting;
            Settings.Study.Assays[indexOfAssayBeingDragged].IsAutoThreshold = false;
            Settings.Study.Assays[indexOfAssayBeingDragged].ManualDeltaRnThreshold = gY;
        }

        private void SlideBaselines(double gX)
        {
            int indexOfAssayBeingDragged = _baselineindexBeingDragged / NumIndicesPerSetting;

            if (indexOfAssayBeingDragged < 0 || Settings.Study.Assays.Count <= 0)
            {
                return;
            }

            Assay assay = Settings.Study.Assays[indexOfAssayBeingDragged];
            // Example: slot 16 gives 16 % 6 = 4, the start marker of assay 2, and slot 17 is its
            // end marker.
            bool isBaselineStart = _baselineindexBeingDragged % NumIndicesPerSetting == 4;
            bool isBaselineEnd = _baselineindexBeingDragged % NumIndicesPerSetting == 5;

            // The automatic baseline is turned off even when the checks below reject the new
            // position.
            if (isBaselineStart || isBaselineEnd)
            {
                assay.IsAutoBaseline = false;
            }

            if (isBaselineStart)
            {
                // gX is truncated to a whole cycle, and the start must stay above 0 and below the
                // end. Example: with start 3 and end 15, dragging the start to 15.4 gives 15,
                // which is not below 15, so it is ignored.
                if ((int)gX < assay.BaselineEnd && (int)gX > 0)
                {
                    assay.BaselineStart = (int)gX;
                }
            }
            else if (isBaselineEnd)
            {
                // The end must stay above the start and must not exceed the graph's MaxNumPoints.
                if ((int)gX > assay.BaselineStart && (int)gX <= _graph.MaxNumPoints)
                {
                    assay.BaselineEnd = (int) gX;
                }
            }
        }
    }
}
