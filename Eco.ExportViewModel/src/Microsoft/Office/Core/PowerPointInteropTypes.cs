using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    // The PowerPoint types that PowerPointInterop.cs names and does not declare, and the
    // application that the ProgID "PowerPoint.Application" starts. Like the types there, they are
    // local declarations of the PowerPoint type library (91493440-5A91-11CF-8700-00AA0060263B)
    // holding only the members the export uses. They are called through IDispatch, so the DispIds
    // decide which member PowerPoint runs.

    /// <summary>
    /// The application. ExportPowerPoint creates it from its ProgID.
    /// </summary>
    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B"), TypeIdentifier,
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Presentations Presentations { [DispId(2001)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(2021)]
        void Quit();
    }

    /// <summary>
    /// Base of PowerPoint's collections; no member of its own is used.
    /// </summary>
    [ComImport, Guid("91493450-5A91-11CF-8700-00AA0060263B"), TypeIdentifier,
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Collection
    {
    }

    [ComImport, Guid("9149349D-5A91-11CF-8700-00AA0060263B"), TypeIdentifier,
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Presentation
    {
        Slides Slides { [DispId(2011)][return: MarshalAs(UnmanagedType.Interface)]get; }
        /// <summary>
        /// Saves in the default format of the version installed (".pptx", or ".ppt" up to 2003).
        /// </summary>
        [DispId(2035)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(2038)]
        void Close();
    }

    [ComImport, Guid("9149346A-5A91-11CF-8700-00AA0060263B"), TypeIdentifier,
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Slide
    {
        Shapes Shapes { [DispId(2003)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    /// <summary>
    /// Returned by TabStops.Add; no member of its own is used.
    /// </summary>
    [ComImport, Guid("91493494-5A91-11CF-8700-00AA0060263B"), TypeIdentifier,
     InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TabStop
    {
    }

    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpSlideLayout")]
    public enum PpSlideLayout
    {
        /// <summary>
        /// A slide with no placeholders.
        /// </summary>
        ppLayoutBlank = 12,
    }
}
