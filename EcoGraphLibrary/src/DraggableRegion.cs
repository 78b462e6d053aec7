/*
 * Draws a draggable region on a ProEssentials scientific graph as a run of graph annotations: two
 * cursor markers, two corner annotations that span the region, and a translucent middle marker.
 * Render writes them into consecutive annotation slots, starting at the index given to the
 * constructor. It passes the running index through each cursor and then through RenderRect.
 * TopLeftIndex and BottomRightIndex record where the corners landed, and IsWithin tests an X
 * position against the two cursor offsets.
 */
using System.Drawing;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

namespace EcoGraphLibrary
{
    public class DraggableRegion
    {
        public const int NumAnnotations = 9; // 2 cursors + shaded rect(+ start/end line, + tooltip, + tooltip border)
        public const double FirstVerticalCursorTextPosition = 0.8;
        public const double SecondVerticalCursorTextPosition = 0.77;

        public DraggableCursor Start { get; set; }
        public DraggableCursor End { get; set; }

        private Color Color { get; set; }
        private int StartingAnnotationIndex { get; set; }
        private Pesgo Pesgo { get; set; }

        public static Color TransparentRectColor = Color.FromArgb(72, 255, 230, 35);

        // Their utility is providing mouseover details
        public int TopLeftIndex { get; set; }
        public int BottomRightIndex { get; set; }

        /// <summary>
        /// color is a packed ARGB integer. Both cursors share the resulting Color and differ only
        /// in their text position, 0.8 versus 0.77.
        /// </summary>
        public DraggableRegion(double start, double end, int color, int annotationIndex, Pesgo pesgo)
        {
            Color = Color.FromArgb(color);
            Start = new DraggableCursor(start, Color, FirstVerticalCursorTextPosition, pesgo);
            End = new DraggableCursor(end, Color, SecondVerticalCursorTextPosition, pesgo);
            StartingAnnotationIndex = annotationIndex;
            Pesgo = pesgo;
        }

        /// <returns>False if drawing should be avoided.</returns>
        public bool Render()
        {
            // i is the running annotation slot: each step writes from i onward, and its return
            // value becomes i again, so the cursors must render before the rectangle.
            var i = StartingAnnotationIndex;
            i = Start.Render(ref i);
            i = End.Render(ref i);
            i = RenderRect(ref i);
            return true;
        }

        private int RenderRect(ref int annotationIndex)
        {
            // First corner: X at the start cursor, Y set far beyond any plotted value.
            TopLeftIndex = annotationIndex;
            Pesgo.PeAnnotation.Graph.HotSpot[annotationIndex] = AnnotationHotSpot.Medium;
            Pesgo.PeAnnotation.Graph.X[annotationIndex] = Start.Offset;
            Pesgo.PeAnnotation.Graph.Y[annotationIndex] = 1e20;
            Pesgo.PeAnnotation.Graph.Type[annotationIndex] = 46;
            Pesgo.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Top;
            // The ++ inside the last indexer advances the slot only after all of this annotation's
            // fields are written.
            Pesgo.PeAnnotation.Graph.Shadow[annotationIndex++] = false;

            BottomRightIndex = annotationIndex;
            Pesgo.PeAnnotation.Graph.HotSpot[annotationIndex] = AnnotationHotSpot.Medium;
            Pesgo.PeAnnotation.Graph.X[annotationIndex] = End.Offset;
            // A log axis cannot hold zero or negatives, so in log mode the far-below bound becomes
            // the tiny positive 1e-20 instead of -1e20.
            Pesgo.PeAnnotation.Graph.Y[annotationIndex] = Pesgo.PeGrid.Configure.YAxisScaleControl == ScaleControl.Log ? 1e-20 : -1e20;
            Pesgo.PeAnnotation.Graph.Type[annotationIndex] = 47;
            Pesgo.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Top;
            Pesgo.PeAnnotation.Graph.Shadow[annotationIndex++] = false;

            // Set them again because now they have a meaning: dragging this region moves it side-by-side
            Pesgo.PeUserInterface.HotSpot.GraphAnnotation = AnnotationHotSpot.Medium;
            Pesgo.PeUserInterface.HotSpot.XAxisAnnotation = AnnotationHotSpot.Medium;
            Pesgo.PeUserInterface.HotSpot.YAxisAnnotation = true;

            // Start/End line annotations - used to identify dragging start/end when overlapping
            Pesgo.PeAnnotation.Graph.HotSpot[annotationIndex] = AnnotationHotSpot.Medium;
            // Midpoint marker: with offsets 2 and 6 it sits at X 4, Y 0, drawn in the alpha-72
            // TransparentRectColor.
            Pesgo.PeAnnotation.Graph.X[annotationIndex] = (End.Offset + Start.Offset) / 2;
            Pesgo.PeAnnotation.Graph.Y[annotationIndex] = 0.0;
            Pesgo.PeAnnotation.Graph.Type[annotationIndex] = 55;
            Pesgo.PeAnnotation.Graph.Color[annotationIndex] = TransparentRectColor;
            Pesgo.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Top;
            Pesgo.PeAnnotation.Graph.Shadow[annotationIndex++] = false;

            // Three slots are used here, so the caller's next free slot is the incoming index plus
            // 3.
            return annotationIndex;
        }

        public bool IsWithin(double dX, double dY)
        {
            // True only strictly between the two offsets, so a point exactly on either cursor
            // counts as outside; dY is not consulted.
            return Start.Offset < dX && End.Offset > dX;
        }
    }
}
