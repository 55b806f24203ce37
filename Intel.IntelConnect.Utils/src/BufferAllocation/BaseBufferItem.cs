/*
 * An abstract pooled item: Dispose resets the item's state and then passes it to the callback it
 * was built with, instead of freeing anything.
 */
using System;

namespace Intel.IntelConnect.Utils.BufferAllocation
{
    public abstract class BaseBufferItem : IDisposable
    {
        private Action<BaseBufferItem> _returnItem;

        protected abstract void ResetItem();

        public BaseBufferItem(Action<BaseBufferItem> returnItem)
        {
            _returnItem = returnItem;
        }

        public void Dispose()
        {
            // Resetting comes first so that the pool never holds an item with stale state.
            ResetItem();
            _returnItem.Invoke(this);
        }
    }
}
