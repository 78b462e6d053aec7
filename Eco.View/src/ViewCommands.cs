/*
 * Declares the routed commands the application's views raise, each a static RoutedCommand
 * identified by a name and an owner type. A RoutedCommand holds no logic: when invoked it travels
 * through the element tree from the focused element until a CommandBinding for it runs its
 * Executed and CanExecute handlers. Two commands also carry default key gestures, which fire them
 * without a menu or button.
 */
using System.Windows.Input;
using System.Windows;

namespace Eco.View
{
	/// <summary>
	/// Only static fields are declared, so the class acts as a shared registry that XAML and code
	/// can reference by field.
	/// </summary>
	public class ViewCommands
	{
		/// <summary>
		/// The string becomes the command's Name and the type its OwnerType; most commands here
		/// name MainWindow as owner.
		/// </summary>
		public static RoutedCommand NewStudyCmd = new RoutedCommand( "NewStudy", typeof( MainWindow ));
		/// <summary>
		/// Ctrl+F1 is registered as an input gesture, so that key combination invokes the command
		/// wherever a binding for it is in scope; the third argument is only the display text.
		/// </summary>
		public static RoutedCommand ShowClippyCmd = 
			new RoutedCommand( "ShowClippy", typeof( MainWindow ), new InputGestureCollection { new KeyGesture( Key.F1, ModifierKeys.Control, "Ctrl+F1" )});
		public static RoutedCommand OpenStudyCmd = new RoutedCommand( "OpenStudy", typeof( MainWindow ));
		public static RoutedCommand CloseStudyCmd = new RoutedCommand( "CloseStudy", typeof( MainWindow ));
		public static RoutedCommand SaveStudyCmd = new RoutedCommand( "SaveStudy", typeof( MainWindow ));
		public static RoutedCommand SaveAsStudyCmd = new RoutedCommand( "SaveAsStudy", typeof( MainWindow ));
		public static RoutedCommand HelpSupportCmd = new RoutedCommand( "HelpSupport", typeof( MainWindow ));
		public static RoutedCommand HelpAboutCmd = new RoutedCommand( "HelpAbout", typeof( MainWindow ));
		public static RoutedCommand HelpEcoStudyCmd = new RoutedCommand( "HelpEcoStudy", typeof( MainWindow ));
		public static RoutedCommand CloseAppCmd = new RoutedCommand( "CloseApp", typeof( MainWindow ));
		public static RoutedCommand AddFileCmd = new RoutedCommand( "AddFile", typeof( MainWindow ));
		public static RoutedCommand RemoveFileCmd = new RoutedCommand( "RemoveFile", typeof( MainWindow ));
		/// <summary>
		/// Owned by PlateLayout rather than MainWindow, as are ClearWells and SetWellReference
		/// below.
		/// </summary>
		public static RoutedCommand RemovePlateFileCmd = new RoutedCommand( "RemovePlateFile", typeof( PlateLayout ));
		public static RoutedCommand SelectAllCmd = new RoutedCommand( "SelectAll", typeof( MainWindow ));
		public static RoutedCommand ClearFiltersCmd = new RoutedCommand( "ClearFilters", typeof( MainWindow ));
		public static RoutedCommand ManualCallSingleCmd = new RoutedCommand( "ManualCallSingle", typeof( MainWindow ));
		public static RoutedCommand ManualCallCmd = new RoutedCommand( "ManualCall", typeof( MainWindow ));
		public static RoutedCommand ClearCallCmd = new RoutedCommand( "ClearCall", typeof( MainWindow ));
		public static RoutedCommand AnalysisSettingsCmd = new RoutedCommand( "AnalysisSettings", typeof( MainWindow ));
		public static RoutedCommand ControlTypesCmd = new RoutedCommand( "ControlTypes", typeof( MainWindow ));
		/// <summary>
		/// Its Name is "SetPc", not "SetPlateControl", so any lookup by command name must use the
		/// shorter string.
		/// </summary>
		public static RoutedCommand SetPlateControlCmd = new RoutedCommand( "SetPc", typeof( MainWindow ));
		public static RoutedCommand ResetPlateControlCmd = new RoutedCommand( "ResetPlateControl", typeof( MainWindow ));
		public static RoutedCommand ExportCmd = new RoutedCommand( "Export", typeof( MainWindow ));
		public static RoutedCommand IncludeWellsCmd = new RoutedCommand( "IncludeWells", typeof( MainWindow ));
		public static RoutedCommand ExcludeWellsCmd = new RoutedCommand( "ExcludeWells", typeof( MainWindow ));
		/// <summary>
		/// Pressing Delete alone, with no modifier keys, invokes this command where it is bound.
		/// </summary>
		public static RoutedCommand ClearWellsCmd = new RoutedCommand( "ClearWells", typeof( PlateLayout ), new InputGestureCollection { new KeyGesture( Key.Delete, ModifierKeys.None, "Delete") });
		public static RoutedCommand IncludeWellslotCmd = new RoutedCommand( "IncludeWellslot", typeof( MainWindow ));
		public static RoutedCommand ExcludeWellslotCmd = new RoutedCommand( "ExcludeWellslot", typeof( MainWindow ));
		public static RoutedCommand SetWellReferenceCmd = new RoutedCommand( "SetWellReference", typeof( PlateLayout ));
		public static RoutedCommand UndoZoomCmd = new RoutedCommand( "UndoZoom", typeof( MainWindow ));
		public static RoutedCommand ExportPlateTemplateCmd = new RoutedCommand( "ExportPlateTemplate", typeof( MainWindow ));
		public static RoutedCommand ImportPlateTemplateCmd = new RoutedCommand( "ImportPlateTemplate", typeof( MainWindow ));
	}
}//nmsp
