using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Intel.IntelConnect.FenriTro
{
    /// <summary>
    /// Thread-safe set implementation using ConcurrentDictionary for concurrent access and modification.
    /// </summary>
    public class ConcurrentSet<T>
    {
        /// <summary>
        /// Byte values are never read; only the keys form the set, so the smallest value type keeps
        /// per-entry overhead low.
        /// </summary>
        private readonly ConcurrentDictionary<T, byte> _dict = new();

        /// <summary>
        /// Adds an item to the set. Returns true if the item was added, false if it already existed.
        /// </summary>
        public bool Add(T item) => _dict.TryAdd(item, 0);

        /// <summary>
        /// Removes an item from the set. Returns true if the item was removed, false if it didn't exist.
        /// </summary>
        public bool Remove(T item) => _dict.TryRemove(item, out _);

        /// <summary>
        /// Checks if an item exists in the set.
        /// </summary>
        public bool Contains(T item) => _dict.ContainsKey(item);

        /// <summary>
        /// Gets all items in the set.
        /// </summary>
        public IEnumerable<T> Items => _dict.Keys;

        /// <summary>
        /// Gets the count of items in the set.
        /// </summary>
        public int Count => _dict.Count;
    }
}
