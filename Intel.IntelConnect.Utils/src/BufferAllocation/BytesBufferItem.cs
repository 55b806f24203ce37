/*
 * A poolable byte array of fixed size. Offset and Length mark the used region, and both go back to
 * zero on Dispose. The array contents are not cleared.
 */
using System;

namespace Intel.IntelConnect.Utils.BufferAllocation
{
    public class BytesBufferItem : BaseBufferItem
    {
        public byte[] Buffer { get; private set; }

        public int Length { get; set; } = 0;

        public int Offset { get; set;} = 0;

        public BytesBufferItem(int size, Action<BaseBufferItem> returnItem) : base(returnItem)
        {
            Buffer = new byte[size];
        }

        protected override void ResetItem()
        {
            Length = 0;
            Offset = 0;
        }
    }
}
