// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
using System.Collections.Generic;

namespace Gigasoft.ProEssentials
{
    /// <summary>A 1-D property array: grows on write, reads default where nothing was written.</summary>
    public class PeArray<T>
    {
        private readonly List<T> _items = new List<T>();

        public T this[int i]
        {
            get { return i < _items.Count ? _items[i] : default(T); }
            set
            {
                while (_items.Count <= i)
                {
                    _items.Add(default(T));
                }
                _items[i] = value;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>Highest written index + 1.</summary>
        public int Length()
        {
            return _items.Count;
        }
    }
}
