/*
 * Declares local copies of the Office and PowerPoint COM types the exporters use, with only the
 * members called. Each carries TypeIdentifier, so the runtime treats it as equivalent to the
 * Office type with the same GUID, or with the same type-library scope and name. Each member
 * carries the dispatch ID Office assigns to it. Strings are marshaled as BSTRs and objects as COM
 * interfaces, so every ID, GUID and enum value here must match the Office type library exactly.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Enums have no GUID of their own for equivalence. They are matched by the two TypeIdentifier
    /// arguments: the type-library scope and the full Office type name.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTextOrientation")]
    public enum MsoTextOrientation
    {
        msoTextOrientationMixed = -2,
        msoTextOrientationHorizontal = 1,
        msoTextOrientationUpward = 2,
        msoTextOrientationDownward = 3,
        msoTextOrientationVerticalFarEast = 4,
        msoTextOrientationVertical = 5,
        msoTextOrientationHorizontalRotatedFarEast = 6,
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// msoTrue is -1, the COM VARIANT_BOOL true, while msoCTrue is 1. The two are distinct
        /// values when passed to Office.
        /// </summary>
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// DefaultMember makes RGB the value used when the colour object itself is read as a value by
    /// late-bound callers.
    /// </summary>
    [ComImport,
      TypeIdentifier,
      Guid("91493452-5A91-11CF-8700-00AA0060263B"),
      DefaultMember("RGB")]
    public interface ColorFormat
    {
        /// <summary>
        /// The colour is packed as a Windows COLORREF with red in the low byte. For example, red
        /// 255, green 128 and blue 0 gives 255 + 128 * 256 = 33023.
        /// </summary>
        int RGB { [DispId(0)]get; [DispId(0)][param: In]set; }
    }

    [ComImport, Guid("91493495-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface Font
    {
        ColorFormat Color { [DispId(2003)][return: MarshalAs(UnmanagedType.Interface)]get; }
        /// <summary>
        /// Font size in points.
        /// </summary>
        float Size { [DispId(2014)]get; [DispId(2014)][param: In]set; }
        string Name
        {
            [DispId(2015)][return: MarshalAs(UnmanagedType.BStr)]get;
            [DispId(2015)][param: In, MarshalAs(UnmanagedType.BStr)]set;
        }
    }

    [ComImport, Guid("9149347F-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface LineFormat
    {
        ColorFormat ForeColor
        {
            [DispId(108)][return: MarshalAs(UnmanagedType.Interface)]get;
            [DispId(108)][param: In, MarshalAs(UnmanagedType.Interface)]set;
        }
        /// <summary>
        /// Line thickness in points.
        /// </summary>
        float Weight { [DispId(113)]get; [DispId(113)][param: In]set; }
    }

    [ComImport, Guid("91493496-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface ParagraphFormat
    {
        /// <summary>
        /// This reads back ppAlignmentMixed (-2) when the text spans paragraphs with different
        /// alignments.
        /// </summary>
        PpParagraphAlignment Alignment { [DispId(2003)]get; [DispId(2003)][param: In]set; }
    }

    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpParagraphAlignment"),
     Guid("07012DE4-763E-467D-8B87-1E10304332F8")]
    public enum PpParagraphAlignment
    {
        ppAlignmentMixed = -2,
        ppAlignLeft = 1,
        ppAlignCenter = 2,
        ppAlignRight = 3,
        ppAlignJustify = 4,
        ppAlignDistribute = 5,
        ppAlignThaiDistribute = 6,
        ppAlignJustifyLow = 7,
    }

    [Guid("F08DD520-1E7A-4812-9CE2-A96B079299D1"),
     TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpTabStopType")]
    public enum PpTabStopType
    {
        ppTabStopMixed = -2,
        ppTabStopLeft = 1,
        ppTabStopCenter = 2,
        ppTabStopRight = 3,
        ppTabStopDecimal = 4,
    }

    /// <summary>
    /// Omitted optional arguments are compiled into the caller as the defaults shown. Add therefore
    /// opens the new presentation in a window, and Open gives an editable presentation shown in a
    /// window.
    /// </summary>
    [ComImport, Guid("91493462-5A91-11CF-8700-00AA0060263B"), DefaultMember("Item"), TypeIdentifier]
    public interface Presentations : Collection, System.Collections.IEnumerable
    {
        [DispId(2003)][return: MarshalAs(UnmanagedType.Interface)]
        Presentation Add([In] Microsoft.Office.Core.MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);
        [DispId(2005)][return: MarshalAs(UnmanagedType.Interface)]
        Presentation Open([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] Microsoft.Office.Core.MsoTriState ReadOnly = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState Untitled = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);
    }

    [ComImport, TypeIdentifier, Guid("91493490-5A91-11CF-8700-00AA0060263B")]
    public interface Ruler
    {
        TabStops TabStops { [DispId(2003)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    [ComImport, Guid("91493479-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface Shape
    {
        LineFormat Line { [DispId(112)][return: MarshalAs(UnmanagedType.Interface)]get; }
        TextFrame TextFrame { [DispId(121)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    [ComImport, Guid("91493475-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface Shapes : System.Collections.IEnumerable
    {
        int Count { [DispId(2)]get; }
        /// <summary>
        /// Index is marshaled as a VARIANT, since UnmanagedType.Struct on an object means a
        /// VARIANT, so either a number or a shape name can be passed.
        /// </summary>
        Shape this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(14)][return: MarshalAs(UnmanagedType.Interface)]
        Shape AddLine([In] float BeginX, [In] float BeginY, [In] float EndX, [In] float EndY);
        /// <summary>
        /// Width and Height default to -1, and that value is passed to PowerPoint unchanged when
        /// the caller omits them. LinkToFile and SaveWithDocument take MsoTriState, not bool.
        /// </summary>
        [DispId(15)][return: MarshalAs(UnmanagedType.Interface)]
        Shape AddPicture([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] Microsoft.Office.Core.MsoTriState LinkToFile, [In] Microsoft.Office.Core.MsoTriState SaveWithDocument, [In] float Left, [In] float Top, [In] float Width = -1, [In] float Height = -1);
        /// <summary>
        /// Left, Top, Width and Height are floats in points.
        /// </summary>
        [DispId(19)][return: MarshalAs(UnmanagedType.Interface)]
        Shape AddTextbox([In] Microsoft.Office.Core.MsoTextOrientation Orientation, [In] float Left, [In] float Top, [In] float Width, [In] float Height);
    }

    [ComImport, TypeIdentifier, Guid("91493469-5A91-11CF-8700-00AA0060263B"), DefaultMember("Item")]
    public interface Slides : Collection, System.Collections.IEnumerable
    {
        /// <summary>
        /// Index is the 1-based position the new slide takes among the existing slides.
        /// </summary>
        [DispId(2004)][return: MarshalAs(UnmanagedType.Interface)]
        Slide Add([In] int Index, [In] PpSlideLayout Layout);
    }

    [ComImport, TypeIdentifier, Guid("91493493-5A91-11CF-8700-00AA0060263B"), DefaultMember("Item")]
    public interface TabStops : Collection, System.Collections.IEnumerable
    {
        /// <summary>
        /// Each call adds one stop to the ruler reached through TextFrame.Ruler.TabStops.
        /// </summary>
        [DispId(2004)][return: MarshalAs(UnmanagedType.Interface)]
        TabStop Add([In] PpTabStopType Type, [In] float Position);
    }

    [ComImport, Guid("91493484-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface TextFrame
    {
        TextRange TextRange { [DispId(2004)][return: MarshalAs(UnmanagedType.Interface)]get; }
        Ruler Ruler { [DispId(2005)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    /// <summary>
    /// DefaultMember Text makes the range's default value its text.
    /// </summary>
    [ComImport, DefaultMember("Text"), Guid("9149348F-5A91-11CF-8700-00AA0060263B"), TypeIdentifier]
    public interface TextRange : Collection, System.Collections.IEnumerable
    {
        /// <summary>
        /// Reading or writing Text transfers the whole range's content as one BSTR.
        /// </summary>
        string Text
        {
            [DispId(0)][return: MarshalAs(UnmanagedType.BStr)]get;
            [DispId(0)][param: In, MarshalAs(UnmanagedType.BStr)]set;
        }
        Font Font { [DispId(2022)][return: MarshalAs(UnmanagedType.Interface)]get; }
        ParagraphFormat ParagraphFormat { [DispId(2023)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }
}
