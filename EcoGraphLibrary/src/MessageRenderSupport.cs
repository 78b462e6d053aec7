/*
 * Implements the graph render interface for a plain text message. Render shows and cleans the
 * scatter graph, places the text in a single centred cell of an annotation table, then refreshes.
 * Render(GraphInfo) takes the text from PlotableItem and applies the graph's annotation after that
 * refresh.
 */
using System.Collections.Generic;
using System.Drawing;
using Eco.ViewModel;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

namespace EcoGraphLibrary
{
    public class MessageRenderSupport : IGraphRenderSupport
    {
        private EcoGraph _graph;

        public MessageRenderSupport(EcoGraph graph)
        {
            _graph = graph;
        }

        private Pesgo Pesgo
        {
            get { return _graph.Pesgo; }
        }

        public void Render(string text)
        {
            GraphHelper.ShowPesgo(_graph);
            GraphHelper.CleanPesgo(_graph);

            // The table is sized to one row and one column, with a fixed width and text size,
            // before cell 0,0 receives the text; Show is set last.
            Pesgo.PeAnnotation.Table.Location = SGraphTALocation.Center;
            Pesgo.PeAnnotation.Table.Border = TABorder.Inset;
            Pesgo.PeAnnotation.Table.Working = 0;
            Pesgo.PeAnnotation.Table.Rows = 1;
            Pesgo.PeAnnotation.Table.Columns = 1;
            Pesgo.PeAnnotation.Table.Justification[0, 0] = TAJustification.Left;
            Pesgo.PeAnnotation.Table.TextMode = true;
            Pesgo.PeAnnotation.Table.TextSize = 120;
            Pesgo.PeAnnotation.Table.Width = 300;
            Pesgo.PeAnnotation.Table.Text[0, 0] = text;
            Pesgo.PeAnnotation.Table.Color[0, 0] = Color.Black;
            Pesgo.PeAnnotation.Table.Show = true;

            GraphHelper.RefreshPesgo(_graph);
        }

        public void Render(GraphInfo obj)
        {
            // as string yields null when PlotableItem holds anything else, and that null is passed
            // on as the text.
            Render(obj.PlotableItem as string);
            GraphHelper.UpdatePesgoAnnotation(_graph, obj);
        }

        /// <summary>
        /// No plotted data here: no ids, no points or subsets, and visibility and highlight
        /// requests are ignored.
        /// </summary>
        public IEnumerable<int> GetIdsRendered()
        {
            return new List<int>();
        }

        public void SetVisibleItems(IEnumerable<int> series)
        {
        }

        public void HighlightItem(int subset)
        {
        }

        public int GetMaxNumPoints()
        {
            return 0;
        }

        public int GetNumSubsets()
        {
            return 0;
        }
    }
}
