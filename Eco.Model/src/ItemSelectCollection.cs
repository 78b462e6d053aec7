/*
 * An observable collection of selectable items whose text form summarizes which of the items are
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eco.Model
{
    /// <summary>
    /// A collection of items that can be selected
    /// </summary>
    [Serializable]
    public class ItemSelectCollection<T> : ObservableCollection<T> where T : ISelect
    {
        public ItemSelectCollection()
            : base()
        {
        }
        public ItemSelectCollection(IEnumerable<T> items)
            : base(items)
        {
        }
        public override string ToString()
        {
            int selectedItems = Items.Count(item => item.IsSelected);
            // No selection gives an empty string, one gives that item's Name, and more than one
            // gives <All> when every item is selected, else <Combination>; for example, 3 of 3
            // gives <All> and 2 of 3 gives <Combination>.
            switch (selectedItems)
            {
                case 0:
                    return string.Empty;
                case 1:
                    return Items.First(item => item.IsSelected).Name;
                default:
                    return selectedItems == Items.Count
                            ? "<All>"
                            : "<Combination>";
            }
        }
    }
}
