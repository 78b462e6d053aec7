/*
 * Checks the two paths of row selection through GraphViewModel. SelectRows is the table path: it
 * sets SelectedRows and raises one SelectedRows change while the static SelectionChanging flag is
 * set, with no RowSelectionChanged event. Assigning SelectedRows directly is the graph path, and
 * it raises RowSelectionChanged once.
 */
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
        public void TableSelectionIsNotEchoedAndGraphSelectionIsRaisedOnce()
        {
            Open(TestStudies.StdCurve());
            var graph = Main.GraphViewModel;
            graph.SetAmplificationPlotAndGraphType();
            // Takes the ids of the first two active rows; the standard curve study has four wells,
            // so two rows exist.
            var ids = graph.ActiveRows.Select(row => row.Id).Take(2).ToList();
            var raised = new List<RowsChangedEventArgs>();
            var changed = new List<bool>();
            graph.RowSelectionChanged += (sender, e) => raised.Add(e);
            // Records the static flag at the moment the notification fires, to show the
            // notification happens while the flag is set.
            graph.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "SelectedRows")
                {
                    changed.Add(GraphViewModel.SelectionChanging);
                }
            };

            // The table path: the assertions below expect no RowSelectionChanged event from it.
            graph.SelectRows(new ObservableCollection<int>(ids));
            graph.HighlightedRow = ids[1];

            Assert.Equal(ids, graph.SelectedRows);
            Assert.Empty(raised);
            // Assert.Single checks there was exactly one notification and returns the flag value
            // recorded with it, which must be true.
            Assert.True(Assert.Single(changed));
            Assert.False(GraphViewModel.SelectionChanging);
            Assert.Contains(graph.HighlightedRow, graph.SelectedRows);
            Assert.Equal(ids[1], graph.GetWellRowByID(graph.HighlightedRow).WellSlot.Id);

            // The graph path: it must raise RowSelectionChanged once, carrying only the first id.
            graph.SelectedRows = new ObservableCollection<int>(ids.Take(1));

            Assert.Equal(ids.Take(1), Assert.Single(raised).Rows);
        }
    }
}
