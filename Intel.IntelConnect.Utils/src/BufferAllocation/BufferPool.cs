/*
 * A thread-safe pool that hands out up to a fixed number of newly made items and then reuses only
 * the ones handed back. The factory gets the pool's ReturnItem as the callback, so disposing an
 * item puts it back in the queue. Allocate returns null once that number is used up and the queue
 * is empty. For example, with size 2 and nothing returned, the first two calls create items,
 * leaving the counter at 1 and then 0. The third call takes the counter to -1 and gets null.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Intel.IntelConnect.Utils.BufferAllocation
{
    public class BufferPool<T> where T : BaseBufferItem
    {

        Func<Action<BaseBufferItem>, T> _factory;

        int _sizeToAllocate = 0;

        private ConcurrentQueue<T> _items = new ConcurrentQueue<T>();
        
        public BufferPool(int size, Func<Action<BaseBufferItem>, T> factory)
        {
            _sizeToAllocate = size;
            _factory = factory;
        }

        public void ReturnItem(BaseBufferItem buffer)
        {
            _items.Enqueue((T)buffer);
        }

        public T? Allocate()
        {
            if(_items.TryDequeue(out var result))
            {
                return result;
            }

            if (Interlocked.Decrement(ref _sizeToAllocate) < 0)
            {
                return null;
            }

            var item = _factory.Invoke(ReturnItem);
            return item;
        }
    }
}
