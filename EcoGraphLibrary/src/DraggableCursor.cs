/*
 * Draws a movable vertical marker on a ProEssentials graph at an x offset, with a label showing
 * that offset. Render fills three annotation slots from a running index: first a draggable x-axis
 * line annotation, then two graph annotations at the same x, one of type 7 in the cursor colour
 * and one black text label. The label's height comes from InnerGraphHeight, which converts the
 * plot rectangle's pixel edges into graph units. Because the index is passed by reference and
 * advanced, several cursors can be rendered one after another without overwriting each other's
 * slots.
 */
using System;
using System.Drawing;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

namespace EcoGraphLibrary
{
    public class DraggableCursor
    {
        /// <summary>
        /// Prefix written before the offset value in the text label annotation.
        /// </summary>
        public static string VerticalCursorTextFormattingString = "|f   ";

        /// <summary>
        /// Number of annotation slots one Render call consumes, matching its three increments of
        /// annotationIndex.
        /// </summary>
        public static int NumAnnotations = 3;

        public double Offset { get; set; }

        public Color Color { get; set; }

        public double VerticalTextPosition { get; set; }

        private Pesgo Pesgo { get; set; }

        public DraggableCursor(double offset, Color color, double verticalTextPosition, Pesgo pesgo)
        {
            Offset = offset;
            Color = color;
            VerticalTextPosition = verticalTextPosition;
            Pesgo = pesgo;
        }

        /// <summary>
        /// Advances annotationIndex by three and also returns it; starting at 0 it writes line slot
        /// 0 and graph slots 1 and 2, then returns 3. The line and graph annotations sit in
        /// separate arrays but share the same running index.
        /// </summary>
        public int Render(ref int annotationIndex)
        {
            // vertical_line
            Pesgo.PeUserInterface.HotSpot.XAxisLineAnnotations[annotationIndex] = AnnotationHotSpot.ResizeMove;
            // allows to move vertical line left/right
            Pesgo.PeUserInterface.HotSpot.YAxisLineAnnotations[annotationIndex] = AnnotationHotSpot.ResizeMove;
            Pesgo.PeFont.LineAnnotationTextSize = 100;
            Pesgo.PeAnnotation.Line.XAxis[annotationIndex] = Offset;
            Pesgo.PeAnnotation.Line.XAxisType[annotationIndex] = LineAnnotationType.Range;
            Pesgo.PeAnnotation.Line.XAxisColor[annotationIndex] = Color;
            Pesgo.PeAnnotation.Line.XAxisText[annotationIndex] = "";
            // \vertical_line
            annotationIndex++;

            // vertical_line_text
            Pesgo.PeAnnotation.Graph.HotSpot[annotationIndex] = AnnotationHotSpot.None;
            Pesgo.PeAnnotation.Graph.X[annotationIndex] = Offset;
            // The label's y value is the visible height in data units scaled by
            // VerticalTextPosition; a height of 200 and a position of 0.9 give 180.
            Pesgo.PeAnnotation.Graph.Y[annotationIndex] = InnerGraphHeight * VerticalTextPosition;
            Pesgo.PeAnnotation.Graph.Type[annotationIndex] = 7;
            Pesgo.PeAnnotation.Graph.Color[annotationIndex] = Color;
            Pesgo.PeAnnotation.Graph.Text[annotationIndex] = "";
            Pesgo.PeAnnotation.Graph.Shadow[annotationIndex] = false;
            annotationIndex++;
            Pesgo.PeAnnotation.Graph.HotSpot[annotationIndex] = AnnotationHotSpot.None;
            Pesgo.PeAnnotation.Graph.X[annotationIndex] = Offset;
            Pesgo.PeAnnotation.Graph.Y[annotationIndex] = InnerGraphHeight * VerticalTextPosition;
            Pesgo.PeAnnotation.Graph.Type[annotationIndex] = 0;
            Pesgo.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
            // Offset is shown with one decimal after the prefix, so 12.34 appears as 12.3.
            Pesgo.PeAnnotation.Graph.Text[annotationIndex] = VerticalCursorTextFormattingString + Offset.ToString("F1");
            annotationIndex++;
            // \vertical_line_text
            return annotationIndex;
        }

        /// <summary>
        /// Converts the plot rectangle's left pixel and right pixel plus one into x values and
        /// returns their absolute difference, so the result is non-negative whichever edge maps to
        /// the larger value.
        /// </summary>
        public double InnerGraphWidth
        {
            get
            {
                Rectangle rect = Pesgo.PeFunction.GetRectGraph();
                int subset = 0;
                int index = 0;
                int left = rect.Left;
                int right = rect.Right + 1;

                double yValue = 0d;
                double leftValue = 0d;
                double rightValue = 0d;

                Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref left, ref index, ref leftValue, ref yValue, false, false, false);
                Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref right, ref index, ref rightValue, ref yValue, false, false, false);

                return Math.Abs(rightValue - leftValue);
            }
        }

        /// <summary>
        /// Same conversion as InnerGraphWidth but vertical: top and bottom plus one go through the
        /// third ref argument and the y results are differenced. The library is queried on every
        /// read, so the value tracks the current axis range.
        /// </summary>
        public double InnerGraphHeight
        {
            get
            {
                Rectangle rect = Pesgo.PeFunction.GetRectGraph();
                int subset = 0;
                int index = 0;
                int top = rect.Top;
                int bottom = rect.Bottom + 1;

                double xValue = 0d;
                double topValue = 0d;
                double bottomValue = 0d;

                Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref index, ref top, ref xValue, ref topValue, false, false, false);
                Pesgo.PeFunction.ConvPixelToGraph(ref subset, ref index, ref bottom, ref xValue, ref bottomValue, false, false, false);

                return Math.Abs(bottomValue - topValue);
            }
        }

    }
}
