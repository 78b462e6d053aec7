// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System.Collections.Generic;

namespace Gigasoft.ProEssentials
{
    /// <summary>A 2-D property array: keeps what is written, reads default elsewhere.</summary>
    public class PeArray2D<T>
    {
        private readonly Dictionary<(int, int), T> _items = new Dictionary<(int, int), T>();

        public T this[int i, int j]
        {
            get { return _items.TryGetValue((i, j), out var value) ? value : default(T); }
            set { _items[(i, j)] = value; }
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
