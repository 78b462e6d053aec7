/*
 * A message object that carries the id of a row to highlight.
 */
namespace Eco.Model.Messages
{
    #region [ UI Messages ]
    public class HighlightedRow
    {
        public HighlightedRow(int rowId)
        {
            RowId = rowId;
        }

        public int RowId { get; set; }
    }   
    #endregion
}
