using System;

namespace welviza.connect
{
    /// <summary>
    /// A window (offset, count) on a byte array. GetInt and GetLong read big-endian (network order,
    /// as the phone writes them) when their flag is true, little-endian otherwise; indexes are
    /// relative to offset.
    /// </summary>
    public class ByteArray
    {
        public byte[] array;
        public int offset;
        public int count;

        public ByteArray(byte[] array) : this(array, 0, array.Length)
        {
        }

        public ByteArray(byte[] array, int offset, int count)
        {
            this.array = array;
            this.offset = offset;
            this.count = count;
        }

        public int Length
        {
            get { return count; }
        }

        public byte At(int index)
        {
            return array[offset + index];
        }

        public bool GetBool(int index)
        {
            return At(index) != 0;
        }

        public int GetInt(int index, bool bigEndian)
        {
            return (int)GetNumber(index, 4, bigEndian);
        }

        public long GetLong(int index, bool bigEndian)
        {
            return GetNumber(index, 8, bigEndian);
        }

        private long GetNumber(int index, int size, bool bigEndian)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | At(index + (bigEndian ? i : size - 1 - i));
            }
            return value;
        }

        /// <summary>
        /// True when the data ends with the marker 00 00 00 01.
        /// </summary>
        public bool EndWith0001()
        {
            return count >= 4 && At(count - 4) == 0 && At(count - 3) == 0 && At(count - 2) == 0 && At(count - 1) == 1;
        }

        public void CopyTo(int index, int length, byte[] dst, int dstOffset)
        {
            Buffer.BlockCopy(array, offset + index, dst, dstOffset, length);
        }
    }
}
