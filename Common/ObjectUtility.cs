using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Eco.Common
{
    /// <summary>
    /// Comparison and copying of objects and lists.
    /// </summary>
    public static class ObjectUtility
    {
        /// <summary>
        /// True when both lists hold the same items: the same count, and each item has a partner with the same id
        /// and the same content.
        /// </summary>
        public static bool Compare<T>(this IEnumerable<T> list1, IEnumerable<T> list2) where T : IEqual<T>
        {
            if (list1 == null || list2 == null)
            {
                return list1 == null && list2 == null;
            }

            var items2 = list2.ToList();
            return list1.Count() == items2.Count
                   && list1.All(item1 => items2.Any(item2 => item1.IsIdMatch(item2) && item1.Equals(item2)));
        }

        /// <summary>
        /// As <see cref="Compare{T}"/>, with the <see cref="IEqual2{T}"/> comparison, item by item in order.
        /// </summary>
        public static bool Compare2<T>(this IEnumerable<T> list1, IEnumerable<T> list2) where T : IEqual2<T>
        {
            if (list1 == null || list2 == null)
            {
                return list1 == null && list2 == null;
            }

            var items1 = list1.ToList();
            var items2 = list2.ToList();
            return items1.Count == items2.Count && items1.Zip(items2, (item1, item2) => item1.Equals2(item2)).All(equal => equal);
        }

        /// <summary>
        /// A deep copy of a serializable object: later edits of the original do not reach the copy.
        /// </summary>
        public static T Clone<T>(this T obj)
        {
            if (obj == null)
            {
                return default(T);
            }

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
