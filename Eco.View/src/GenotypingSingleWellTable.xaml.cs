/*
 * Sets up the single-well genotyping table grid and hands it to the shared base class as its well
 * table.
 */
using System.Windows;
using Eco.Model;
using DataGridFilterLibrary;

namespace Eco.View
{
    /// <summary>
    /// Interaction logic for GenotypingSingleWellTable.xaml
    /// </summary>
    public partial class GenotypingSingleWellTable : GenotypingWellTableBase
    {
        public GenotypingSingleWellTable()
        {
            InitializeComponent();

            DataGridFilterLibrary.DataGridColumnExtensions.SetDoNotGenerateFilterControl(statusColumn, true);

            // Every shared base-class operation goes through WellTable, so it must point at this
            // grid.
            WellTable = WellTableGrid;
        }
    }
}
