// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
namespace Gigasoft.ProEssentials.Enums
{
    public enum RenderEngine { Direct2D, GdiPlus }
    public enum ZoomStyle { Ro2Not }
    public enum AllowZooming { None, HorzAndVert }
    public enum TABorder { SingleLine, Inset, Simple }
    public enum DataShadows { None }
    public enum GridLineControl { Both }
    public enum GridStyle { Thin }
    public enum ScaleControl { Normal, Linear, Log }
    public enum ManualScaleControl { None, MinMax }
    public enum LineType { ThinSolid, ThickSolid }
    public enum SGraphPlottingMethod { Line, Points }
    public enum GraphPlottingMethod { Bar }
    public enum LegendLocation { Right }
    public enum PointType { Square, DotSolid }
    public enum PointSize { Small }
    public enum SGraphTALocation { Center, TopLeft }
    public enum TAJustification { Left, Center }
    public enum AnnotationHotSpot { None, NoHotSpot, Medium, ResizeMove, UpperMiddle }
    public enum AnnotationInFront { On, InFront, Within, Outside, Top }
    public enum LineAnnotationType { Dash, MediumSolid, Range }
    public enum ScaleType { }
}
