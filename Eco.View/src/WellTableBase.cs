/*
 * Shared behaviour for the well tables: a derived control assigns its DataGrid to WellTable, and
 * the base keeps the grid selection and the graph's row selection in step. Selection coming from
 * the graph, from experiments or from assays funnels through SelectRows, which replaces the grid
 * selection and then sends the selected, non-excluded slot ids back through UpdateGraph. The
 * _skipGraphUpdate flag stops this round trip from feeding back on itself. The class also drives
 * include/exclude of wells, Up/Down keyboard selection tracked by LastRow and AnchorRow,
 * mouse-over highlighting and the context menu for genotyping and HRM studies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Eco.Model;
using Eco.Model.Messages;
using Eco.ViewModel;
using Eco.Common;
using EcoGraphLibrary;

namespace Eco.View
{
	/// <summary>
	/// Common logic shared by the well tables
	/// </summary>
	public class WellTableBase : UserControl
	{
		/// <summary>
		/// True only while SelectRows rewrites the grid selection; during that time SelectRows,
		/// WellTableSelectionChanged and UpdateGraph return at once, so the per-item selection
		/// changes do not each reach the graph.
		/// </summary>
		bool _skipGraphUpdate;

		protected WellTableBase( )
		{
			// event registration
			Messenger.Default.Register<HighlightedRow>( this, OnHighlightedRow );
			this.DataContextChanged += WellTableBase_DataContextChanged;
		}

		/// <summary>
		/// Moves the RowSelectionChanged handler from the old MainViewModel's GraphViewModel to the
		/// new one, so only the current view model's graph drives this table's selection.
		/// </summary>
		private void WellTableBase_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			if ( e.OldValue != null )
			{
				var it = e.OldValue as MainViewModel;
				if ( it == null ) return;
				it.GraphViewModel.RowSelectionChanged -= GraphViewModel_RowSelectionChanged;
			}

			if ( e.NewValue != null )
			{
				var it = e.NewValue as MainViewModel;
				if ( it == null ) return;
				it.GraphViewModel.RowSelectionChanged += GraphViewModel_RowSelectionChanged;
			}
		}

		/// <summary>
		/// Maps slot ids selected in the graph to table rows; when a matched row's assay has a
		/// Marker, the first other row with the same well name and experiment name is taken too. If
		/// e.Rows is null or empty, SelectRows receives an empty list and the selection is cleared.
		/// </summary>
		void GraphViewModel_RowSelectionChanged( object sender, RowsChangedEventArgs e )
		{
			var rows = new List<WellRow>( );
			// With no rows in the table the current selection is left untouched instead of being
			// cleared.
			if ( WellTable.Items.IsEmpty ) return;

			if(!WellTable.Items.IsEmpty && e.Rows != null && e.Rows.Any( ) )
				foreach(var currRow in e.Rows )
					foreach(WellRow row in WellTable.Items )
					{
						if(row.WellSlot.Id == currRow )
						{
							rows.Add( row );

							// also select the partner row of the same well and experiment
							if ( row.WellSlot.Assay.Marker != null )
							{
								foreach ( WellRow other in WellTable.Items )
								{
									if ( other.WellSlot.Well.Name == row.WellSlot.Well.Name && other.ExperimentName == row.ExperimentName && !ReferenceEquals( other, row ) )
									{
										rows.Add( other );
										break;
									}
								}
							}
						}

					}

			SelectRows( rows );
		}

		/// <summary>
		/// Rows are gathered in the order of experimentNames, so the first match for the first name
		/// is the row scrolled into view.
		/// </summary>
		public void SelectRowsByExperiments( IList<String> experimentNames )
		{
			var rows =
				from experimentName in experimentNames
				from WellRow item in WellTable.Items
				where item.ExperimentName == experimentName
				select item;

			SelectRows( rows );
		}

		/// <summary>
		/// Selects rows whose assay name matches the chosen assay, together with any row whose slot
		/// id is in selectedRows.
		/// </summary>
		public void SelectRowsByAssays(AssaySelection assaySelection, List<int> selectedRows)
		{
			var rows = from WellRow item
						 in WellTable.Items
					 where item.WellSlot.Assay.Name == assaySelection.Assay.Name || selectedRows.Contains(item.WellSlot.Id)
					 select item;

			SelectRows(rows);
		}
		
		public List<int> GetSelectedRow()
		{
			return ( from WellRow row in WellTable.SelectedItems select row.WellSlot.Id ).ToList( );
		}

		public IEnumerable<Well> GetSelectedWells( )
		{
			// Distinct because several selected rows can share one well.
			return ( from WellRow row in WellTable.SelectedItems select row.WellSlot.Well ).Distinct( );
		}

		public IEnumerable<Well> GetSelectedManualCalledWells()
		{
			return ( from WellRow row in WellTable.SelectedItems 
					 where ( row.WellSlot.CallType != null )
					     select row.WellSlot.Well ).Distinct( );
		}

		public void Include()
		{
			// Include also refreshes the graph, since UpdateGraph leaves out excluded wells and
			// the re-included ones must now be sent to it.
			PerformExcludeWells( false );
			UpdateGraph( );
		}

		public void Exclude()
		{
			PerformExcludeWells( true );
		}

		/// <summary>
		/// Include/exclude selected wells and update the graph
		/// </summary>
		private void PerformExcludeWells( bool exclude )
		{
			// Built from the selection before any change; a well appears once for each selected
			// row that refers to it.
			List<Well> wellsToUpdate = new List<Well>( from WellRow item in WellTable.SelectedItems select item.WellSlot.Well );

			Well.ExcludeWells( wellsToUpdate, exclude );

			// refresh well table tm
			UpdateWellTable( exclude );

			// update plate layout sheet
			var viewModel = this.DataContext as MainViewModel;
			// Without a MainViewModel the wells and rows are still updated, but the plate layouts
			// are not saved or reanalysed.
			if ( viewModel == null )
				return;

			if ( !exclude )
			{
				// Only on include is the plate control reset before the layouts are saved and
				// analysed.
				viewModel.PlateViewModel.SetPlateControlWithoutCheck();
			}

			//We need to recalculate layouts
			viewModel.SavePlateLayoutsAndAnalyze( );
		}

		/// <summary>
		/// clear or restore the calculated data of the selected rows
		/// </summary>
		protected virtual void UpdateWellTable( bool exclude )
		{
			// Excluding clears each selected row's calculated data, while including restores only
			// its Tm data; derived tables can override this.
			foreach ( WellRow item in WellTable.SelectedItems )
			{

				if ( exclude )
				{
					item.ClearCalculatedData();
				} else
				{
					item.RestoreTmData();
				}

			}
		}

		/// <summary>
		/// check if there are excluded wells in the selected rows
		/// </summary>
		public bool CanInclude()
		{
			// This and CanExclude both return false for an empty selection, and both return true
			// for a mix of excluded and included rows.
			return WellTable.SelectedItems.Cast<WellRow>( ).Any( item => item.Excluded );
		}

		/// <summary>
		/// check if there are not-excluded wells in the selected rows
		/// </summary>
		public bool CanExclude()
		{
			return WellTable.SelectedItems.Cast<WellRow>( ).Any( item => !item.Excluded );
		}

		private void SelectRows(IEnumerable<WellRow> rows)
		{
			// A call made while another SelectRows is rewriting the selection is dropped.
			if ( _skipGraphUpdate ) return;

			_skipGraphUpdate = true;

			// clear all selected items in well table
			WellTable.SelectedItems.Clear( );

			// select all the rows based on dual highlight mode
			foreach ( WellRow row in rows )
			{
				// rows may be a deferred query over WellTable.Items; Count and ElementAt below
				// enumerate it again against the same items.
				WellTable.SelectedItems.Add( row );
			}

			//Scroll into view first row?
			if ( rows.Count( ) > 0 )
			{
				// Only the first row is brought into view; with no rows the grid does not scroll.
				WellTable.ScrollIntoView( rows.ElementAt( 0 ) );
			}

			// The flag is cleared before UpdateGraph, which would otherwise return at once; the
			// whole rewrite thus ends in a single graph update.
			_skipGraphUpdate = false;

			// update graph based on data in well table
			UpdateGraph( );
		}
	
		/// <summary>
		/// Must be assigned by the derived control before any member here that reads WellTable
		/// runs.
		/// </summary>
		public DataGrid WellTable { get; set; }
		/// <summary>
		/// Row container last clicked or reached with Up/Down; keyboard moves start from it and do
		/// nothing while it is null.
		/// </summary>
		public DataGridRow LastRow { get; set; }
		/// <summary>
		/// Row where a Shift+Up/Down range started; a plain key move or a mouse click clears it so
		/// the next Shift move starts a new range.
		/// </summary>
		public DataGridRow AnchorRow { get; set; }

		protected void OnHighlightedRow( HighlightedRow obj )
		{
			var viewModel = this.DataContext as MainViewModel;
			if ( viewModel == null )
				return;

			{
				// Finds the first row with the message's slot id and scrolls to it only when
				// AutoScroll is on; the selection is not changed.
				object item = WellTable.Items.Cast<WellRow>( ).FirstOrDefault( item1 => item1.WellSlot.Id == obj.RowId );
				if ( item != null )
				{
					if ( viewModel.AutoScroll )
						WellTable.ScrollIntoView( item );
				}
			}

		}

		public void WellTableSelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Ignores the selection events raised while SelectRows adds items one by one.
			if ( _skipGraphUpdate ) return;

			UpdateGraph( );
		}

		/// <summary>
		/// update the graph control
		/// </summary>
		public void UpdateGraph( )
		{
			if ( _skipGraphUpdate ) return;

			var viewModel = this.DataContext as MainViewModel;
			if ( viewModel == null ) return;

			// Only ids of selected rows whose well is not excluded reach the graph.
			var selectedRows = (from WellRow item in WellTable.SelectedItems where !item.WellSlot.Well.Excluded select item.WellSlot.Id).ToList();

			// send selection to graphs
			viewModel.GraphViewModel.SelectRows( new ObservableCollection<int>( selectedRows ) );
		}

		/// <summary>
		/// handles mouse enter event for well table
		/// </summary>
		protected void WellTableMouseOver( object sender, MouseEventArgs e )
		{
			var row = sender as DataGridRow;
			if ( row == null ) return;

			var wellRow = row.Item as WellRow;
			
			var index = row.GetIndex();

			var viewModel = this.DataContext as MainViewModel;
			// The highlight is set only for a row the graph lists among its ActiveRows, any other
			// row sets HighlightedRow to -1; DualHighlightMode is held false during the assignment
			// and then set back from the view model.
			if ( wellRow != null && viewModel != null && viewModel.GraphViewModel.ActiveRows != null )
			{
				LinePlotRenderSupport.DualHighlightMode = false;

				// check if the moused over row is in the active rows list
				var found = false;
				foreach (var r in viewModel.GraphViewModel.ActiveRows)
				{
					if (r.Id == wellRow.WellSlot.Id)
					{
						found = true;
						break;
					}
				}

				viewModel.GraphViewModel.HighlightedRow = found ? wellRow.WellSlot.Id : -1;

				LinePlotRenderSupport.DualHighlightMode = viewModel.DualHighlightMode;
			}
		}

		protected void WellTableKeyDown( object sender, KeyEventArgs e )
		{
			var viewModel = this.DataContext as MainViewModel;
			if ( viewModel == null )
				return;

			// Up and Down are handled only while keyboard focus is inside the grid and a LastRow
			// is known.
			if ( !WellTable.IsKeyboardFocusWithin ) return;

			if ( ( Key.Up == e.Key ) || ( Key.Down == e.Key ) )
			{
				if ( LastRow != null )
				{
					var nextRow = GetNextRow( LastRow, e.Key );
					if ( nextRow != null )
					{
						switch ( e.KeyboardDevice.Modifiers )
						{
							// With no modifier or with Ctrl the selection collapses to the next
							// row and any Shift range ends.
							case ModifierKeys.None:
							case ModifierKeys.Control:
								WellTable.SelectedItems.Clear( );
								nextRow.IsSelected = true;
								WellTable.SelectedItems.Add( nextRow );
								LastRow = nextRow;
								AnchorRow = null;
								break;
							// Example: with LastRow on row 3 and no anchor, Shift+Down selects row
							// 4, sets AnchorRow to row 3 and LastRow to row 4; Shift+Up then finds
							// row 3 already selected and, because AnchorRow differs from LastRow,
							// deselects row 4 and returns LastRow to row 3.
							case ModifierKeys.Shift:
								if ( !nextRow.IsSelected )
								{
									nextRow.IsSelected = true;
									WellTable.SelectedItems.Add( nextRow );
									// Extending adds the name of the row being left (LastRow, not
									// nextRow) to SelectedExperimentNames; shrinking removes the
									// name of the row being deselected.
									var wr = LastRow.Item as WellRow; if ( wr != null ) viewModel.SelectedExperimentNames.Add( wr.Name );
								} else
								{
									if ( AnchorRow != LastRow )
									{
										LastRow.IsSelected = false;
										WellTable.SelectedItems.Remove( LastRow );
										var wr = LastRow.Item as WellRow; if ( wr != null ) viewModel.SelectedExperimentNames.Remove( wr.Name );
									}
								}

								if ( AnchorRow == null )
								{
									AnchorRow = LastRow;
								}

								LastRow = nextRow;

								break;
						}

						// The row reached is scrolled into view for any modifier, including ones
						// with no case above.
						WellTable.ScrollIntoView( nextRow );
					}
				}
			}
		}

		private DataGridRow GetNextRow( DataGridRow row, Key key )
		{
			DataGridRow nextRow = null;
			if ( LastRow != null )
			{
				// The index comes from the row container, so a step past either end of the items
				// gives null and the key has no effect.
				var index = WellTable.ItemContainerGenerator.IndexFromContainer( row );

				switch ( key )
				{
					case Key.Down: index++; break;
					case Key.Up: index--; break;
				}

				if ( ( 0 <= index ) && ( index < WellTable.Items.Count ) )
				{
					nextRow = WellTable.ItemContainerGenerator.ContainerFromIndex( index ) as DataGridRow;
				}
			}

			return nextRow;
		}

		/// <summary>
		/// handles mouse enter and down event for well table
		/// </summary>
		protected void WellTableMouseDown(object sender, MouseButtonEventArgs e)
		{
			var row = sender as DataGridRow;
			if ( row != null )
			{
				var wellRow = row.Item as WellRow;
				if ( wellRow != null )
				{
					// A click adds the row's item without removing other selected items and
					// records the clicked container as LastRow; the Shift range ends even when the
					// row holds no WellRow.
					if ( !WellTable.SelectedItems.Contains( wellRow ) ) WellTable.SelectedItems.Add( wellRow );
					LastRow = row;
				}
				AnchorRow = null;
			}
		}

		protected void ContextMenu_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// HACK: we need this to refresh the status properly on the ContextMenu after user re-selected a well
			( sender as ContextMenu ).PlacementTarget.Focus( );
		}

		/// <summary>
		/// Is UI compatible with the specified study type
		/// </summary>
		public virtual bool IsCompatibleStudyType( Type studyType )
		{
			// The base table accepts no study type; derived tables override this.
			return false;
		}

		protected ContextMenu CreateContextMenu( DataGrid dataGrid, WellRow wellRow )
		{
			// get the study state 
			var viewModel = this.DataContext as MainViewModel;
			// No menu unless a study is loaded with IsGenotyping or IsHrm set.
			if ( ( viewModel == null ) || ( viewModel.Study == null ) || ( !viewModel.Study.IsGenotyping && !viewModel.Study.IsHrm ) ) return null;

			var ctxMenu = new ContextMenu( );

			// add include command...
			var incMenu = new MenuItem( );
			incMenu.Header = "Include";
			incMenu.CommandTarget = dataGrid;
			incMenu.Command = ViewCommands.IncludeWellslotCmd;
			ctxMenu.Items.Add( incMenu );

			// add exclude command...
			var excMenu = new MenuItem( );
			excMenu.Header = "Exclude";
			excMenu.CommandTarget = dataGrid;
			excMenu.Command = ViewCommands.ExcludeWellslotCmd;
			ctxMenu.Items.Add( excMenu );

			// The calling entries are added only when the named tab control, found through the
			// visual tree, has tab index 2 or 3 selected; if either element is not found they are
			// skipped.
			var mainDockPanel = dataGrid.FindVisualParent<DockPanel>( "MainDockPanel" );
			if ( mainDockPanel != null )
			{
				var mainTabControl = mainDockPanel.FindVisualChild<TabControl>( "mainTabControl" );
				if ( mainTabControl != null )
				{
					if ( ( mainTabControl.SelectedIndex == 2 ) || ( mainTabControl.SelectedIndex == 3 ) )
					{
						if ( wellRow != null )
						{
							// We can "manual call" callgroup assays and control assays (the latter is required for genotyping)

							var curMenu = new MenuItem( );
							curMenu.Header = String.Format( "Manual Call Well ({0})", wellRow.Name );
							foreach(var c in viewModel.Study.ControlTypes )
							{
								// The single-well command parameter joins the control type name
								// and the well name in braces, so type X on well A1 gives "X{A1}";
								// the selection command below gets the bare type name.
								curMenu.Items.Add( new MenuItem { Header = c.CombinedName, Command = ViewCommands.ManualCallSingleCmd, CommandParameter = c.Name +"{" + wellRow.Name + "}" } );
							}
							
							ctxMenu.Items.Add( curMenu );

						}

						// allow manual call on a selection
						if ( viewModel.GraphViewModel != null 
							&& viewModel.GraphViewModel.SelectedRows.Count > 1 )
						{
							// This submenu appears only when the graph has more than one row
							// selected.
							var curMenu = new MenuItem( );
							curMenu.Header = "Manual Call Selected Wells";
							foreach ( var c in viewModel.Study.ControlTypes )
							{
								curMenu.Items.Add( new MenuItem { Header = c.CombinedName, Command = ViewCommands.ManualCallCmd, CommandParameter = c.Name } );
							}
							ctxMenu.Items.Add( curMenu );
						}

						ctxMenu.Items.Add( new Separator( ) );

						// add clear call command...
						var clearMenu = new MenuItem( );
						clearMenu.Header = "Clear Call Selected Wells";
						clearMenu.Command = ViewCommands.ClearCallCmd;
						ctxMenu.Items.Add( clearMenu );

					}
				}
			}

			return ( ctxMenu.Items.Count > 0 ) ? ctxMenu : null;
		}
	}
}
