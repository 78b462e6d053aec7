using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.ViewModel;
using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// Selection shared by the well table and the graph, through GraphViewModel.
    /// </summary>
    [Collection(ViewModelCollection.Name)]
    public class GraphSelectionTests : ViewModelTestBase
    {
        [Fact]
        public void RowsSelectedInTheTableAreTheGraphsSelectionAndTheHighlightIsOneOfThem()
        {
            Open(TestStudies.StdCurve());
            var graph = Main.GraphViewModel;
            graph.SetAmplificationPlotAndGraphType();
            var ids = graph.ActiveRows.Select(row => row.Id).Take(2).ToList();
            var raised = new List<RowsChangedEventArgs>();
            var changingWhileRaised = false;
            graph.RowSelectionChanged += (sender, e) =>
            {
                raised.Add(e);
                changingWhileRaised = GraphViewModel.SelectionChanging;
            };

            graph.SelectRows(new ObservableCollection<int>(ids));
            graph.HighlightedRow = ids[1];

            Assert.Equal(ids, graph.SelectedRows);
            Assert.Equal(ids, Assert.Single(raised).Rows);
            Assert.True(changingWhileRaised);
            Assert.False(GraphViewModel.SelectionChanging);
            Assert.Contains(graph.HighlightedRow, graph.SelectedRows);
            Assert.Equal(ids[1], graph.GetWellRowByID(graph.HighlightedRow).WellSlot.Id);
        }
    }
}
