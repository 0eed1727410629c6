/*
 * Stores a long-indexed number of elements by splitting them over fixed-size bucket arrays, all
 * allocated up front in the constructor. The indexer maps a long index to a bucket and an offset
 * into it. The copy constructor builds an array with the same capacity and bucket size, then
 * CopyFrom copies bucket by bucket.
 */
using System;

#nullable enable

namespace Helpers
{
    /// <summary>
    /// An array that is much larger than array limits (i.e. handles indices are of type long).
    /// </summary>
    internal class LargeArray<T0>
    {
        private readonly long capacity;
        private readonly long bucketSize;
        private readonly T0[][] buckets;

        private const int DefaultBucketSize = 8192;

        public LargeArray(long capacity, long bucketSize = DefaultBucketSize)
        {
            if (capacity < 0)
                throw new ArgumentException("Capacity must be >= 0", nameof(capacity));
            if (bucketSize <= 0)
                throw new ArgumentException("Bucket size must be > 0", nameof(bucketSize));

            this.capacity = capacity;
            this.bucketSize = bucketSize;

            // This is one bucket more than the whole-bucket count, so capacity 10000 with bucket
            // size 8192 gives 2 buckets.
            var totalBuckets = this.capacity / this.bucketSize + 1;

            if (totalBuckets >= 0x0FFF_FFFF)
                throw new ArgumentException("Capacity / bucket size must be >= 268,435,456", nameof(capacity));

            this.buckets = new T0[totalBuckets][];

            for (var i = 0; i < this.buckets.Length; i++)
            {
                var bs = this.bucketSize;
                if (i == this.buckets.Length - 1)
                {
                    // The last bucket holds what the full buckets before it do not. For capacity
                    // 10000, prev is 8192 and the last bucket gets 10000 % 8192 = 1808 slots. With
                    // a single bucket prev is 0, so that bucket takes the whole capacity. An exact
                    // multiple such as 16384 leaves an empty last bucket.
                    var prev = this.bucketSize * (this.buckets.Length - 1);
                    if (prev == 0)
                    {
                        bs = this.capacity;
                    }
                    else
                    {
                        bs = this.capacity % prev;
                    }
                }

                this.buckets[i] = new T0[bs];
            }
        }

        public LargeArray(LargeArray<T0> original) : this(original.capacity, original.bucketSize)
        {
            this.CopyFrom(original);
        }

        public void CopyFrom(LargeArray<T0> oth)
        {
            if (this.Capacity != oth.Capacity)
                throw new InvalidOperationException("Lengths differ");

            for (var i = 0; i < this.buckets.Length; i++)
            {
                Array.Copy(oth.buckets[i], this.buckets[i], oth.buckets[i].Length);
            }
        }

        public T0 this[long index]
        {
            get
            {
                // Index 9000 with bucket size 8192 maps to bucket 1, offset 808. Indices past the
                // allocated slots, or negative ones, throw IndexOutOfRangeException from the inner
                // arrays.
                var bIdx = index / bucketSize;
                var bOffset = index % bucketSize;
                return this.buckets[bIdx][bOffset];
            }
            set
            {
                var bIdx = index / bucketSize;
                var bOffset = index % bucketSize;
                this.buckets[bIdx][bOffset] = value;
            }
        }

        public long Capacity => this.capacity;

        /// <summary>
        /// Calculates the total capacity of a storage using a given bucket size.
        /// </summary>
        public static long MaxCapacity(long bucketSize = LargeArray<T0>.DefaultBucketSize)
        {
            if (bucketSize <= 0)
                throw new ArgumentException("Bucket size must be > 0", nameof(bucketSize));
            // Multiplies the bucket size by the same bucket-count limit that the constructor
            // enforces.
            return 0x0FFF_FFFF * bucketSize;
        }
    }
}
