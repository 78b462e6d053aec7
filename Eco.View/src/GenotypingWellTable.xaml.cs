using System.Windows.Controls;
using Eco.ViewModel;

namespace Eco.View
{
    /// <summary>
    /// Interaction logic for GenotypingWellTable.xaml
    /// </summary>
    public partial class GenotypingWellTable : GenotypingWellTableBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenotypingWellTable"/> class.
        /// </summary>
        public GenotypingWellTable()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates statusColumn. The status column then
            // gets no filter control.
            DataGridFilterLibrary.DataGridColumnExtensions.SetDoNotGenerateFilterControl(statusColumn, true);
            // Hands the grid to the base class through WellTable.
            WellTable = WellTableGrid;
        }
    }
}
