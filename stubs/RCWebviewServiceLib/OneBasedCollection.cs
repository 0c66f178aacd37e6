// Part of the stand-in for the device service (see Webview.cs): the base of its collections
// (MTLCollection, BACnetObjectCollection, ...), which count their items from 1 as COM collections do.

using System.Collections.Generic;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A list whose first item has the index 1.
    /// </summary>
    public class OneBasedCollection<T>
    {
        /// <summary>
        /// Gets the items, the first at 0.
        /// </summary>
        internal List<T> Items { get; } = new List<T>();

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Items.Count;
            }
        }

        /// <summary>
        /// Gets the item at the index, the first at 1.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return this.Items[index - 1];
            }
        }

        /// <summary>
        /// Adds the item at the end.
        /// </summary>
        public void Add(T item)
        {
            this.Items.Add(item);
        }
    }
}
