/*
 * Well table for RqExperiment studies: it hands its grid to the shared WellTableBase logic and can
 * hide the DeltaCq and Tm result columns when no row has a value for them.
 */
using System;
using System.Linq;
using System.Windows;
using DataGridFilterLibrary;
using Eco.Model;

namespace Eco.View
{
	/// <summary>
	/// Interaction logic for RqWellTable.xaml
	/// </summary>
	public partial class RqWellTable : WellTableBase
	{
		bool _emptyColumnsRemoved;

		public RqWellTable( )
		{
			InitializeComponent( );
			this.statusColumn.SetDoNotGenerateFilterControl( true );
			// The base class reads WellTable in all of its selection and graph logic, so it is set
			// right after the grid is created.
			WellTable = WellTableGrid;
		}

		/// <summary>
		/// hide the result columns that hold no values
		/// </summary>
		public void RemoveEmptyColumns()
		{
			// Acts at most once per instance and only after rows exist: a call on an empty grid
			// does nothing and leaves a later call free to act.
			if ( _emptyColumnsRemoved || WellTable.Items.Count == 0 )
				return;

			_emptyColumnsRemoved = true;

			// A column stays visible if at least one row has a value that is neither null nor NaN;
			// the DeltaCq check requires every item to be an RqWellRow.
			DeltaCqColumn.Visibility = WellTable.Items.Cast<RqWellRow>( ).Any( item => item.DeltaCq.HasValue && !double.IsNaN( item.DeltaCq.Value ) ) ? Visibility.Visible : Visibility.Collapsed;
			Tm1Column.Visibility = WellTable.Items.Cast<WellRow>( ).Any( item => item.Tm1.HasValue && !double.IsNaN( item.Tm1.Value ) ) ? Visibility.Visible : Visibility.Collapsed;
			Tm2Column.Visibility = WellTable.Items.Cast<WellRow>( ).Any( item => item.Tm2.HasValue && !double.IsNaN( item.Tm2.Value ) ) ? Visibility.Visible : Visibility.Collapsed;
			Tm3Column.Visibility = WellTable.Items.Cast<WellRow>( ).Any( item => item.Tm3.HasValue && !double.IsNaN( item.Tm3.Value ) ) ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Is UI compatible with the specified study type
		/// </summary>
		public override bool IsCompatibleStudyType( Type studyType )
		{
			return ( studyType == typeof( RqExperiment ) );
		}
	}
}
