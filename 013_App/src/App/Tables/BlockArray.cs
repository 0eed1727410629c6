namespace App.Tables
{
    /// <summary>
    /// The values of an array state, by flat index, held in blocks of a fixed size so that a large
    /// array needs no single large allocation. A new store holds the default value in every slot.
    /// </summary>
    internal class BlockArray<T>
    {
        private readonly long count;
        private readonly long blockSize;
        private readonly T[][] blocks;

        public BlockArray(long count, long blockSize)
        {
            this.count = count;
            this.blockSize = blockSize;
            // The last block is only as long as the slots left over, so 10000 slots in blocks of
            // 8192 give blocks of 8192 and 1808.
            blocks = new T[(count + blockSize - 1) / blockSize][];
            for (long block = 0; block < blocks.Length; block++)
            {
                blocks[block] = new T[System.Math.Min(blockSize, count - block * blockSize)];
            }
        }

        /// <summary>
        /// A store of the same size and block size as the source, holding its values.
        /// </summary>
        public BlockArray(BlockArray<T> source) : this(source.count, source.blockSize)
        {
            CopyFrom(source);
        }

        /// <summary>The number of slots.</summary>
        public long GetCount() => count;

        /// <summary>The value at a flat index.</summary>
        public T GetValue(long index) => blocks[index / blockSize][index % blockSize];

        /// <summary>Stores a value at a flat index.</summary>
        public void SetValue(long index, T value)
        {
            blocks[index / blockSize][index % blockSize] = value;
        }

        /// <summary>
        /// Takes on the values of a store of the same size, slot by slot.
        /// </summary>
        public void CopyFrom(BlockArray<T> source)
        {
            for (long index = 0; index < count; index++)
            {
                SetValue(index, source.GetValue(index));
            }
        }
    }
}
