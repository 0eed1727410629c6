/*
 * Keeps 32 random number streams, one per index, each seeded from its index, and creates streams
 * for higher indices only when they are first asked for, caching them in a dictionary. Reads go
 * through the indexer, which serves in-range indices straight from the array unless a suspend
 * scope is open. While any scope is open, index 0 returns a separate stream built at construction,
 * and every other index behaves as usual. SetBaseSeed reseeds every stream that exists and records
 * the seed so streams created later get the same reseed.
 */
using System;
using System.Collections.Generic;
using App.Collections;

namespace Containers
{
    class RandomStreamCache
    {
        /// <summary>
        /// Size of the eagerly built array; indices at or above this go to extraStreams.
        /// </summary>
        private const int StreamCount = 32;

        public RandomStreamCache()
            {
            for(int i = 0; i < this.streams.Length; i++)
                {
                // baseSeed is still 1 here, so these streams keep their index-derived seed.
                this.streams[i] = this.CreateStream((uint)i);
                }

            // Built at construction while baseSeed is 1, so it is not reseeded here; (2147483648 +
            // 9) * 345 wraps modulo 2^32 in the default unchecked context.
            this.suspendedStream = this.CreateStream(2147483648);
            }

        /// <summary>
        /// Each call adds one to suspendCount until its scope is disposed; nested scopes stack, so
        /// index 0 is swapped back only after the outermost one is disposed.
        /// </summary>
        public RandomStreamCache.StreamCacheScope Suspend()
            {
            return new RandomStreamCache.StreamCacheScope(this);
            }

        /// <summary>
        /// Initial seed is (index + 9) * 345, e.g. index 0 gives 3105 and index 31 gives 13800; a
        /// base seed other than 1 then reseeds the new stream.
        /// </summary>
        private RandomNumberSource CreateStream(uint index)
            {
            RandomNumberSource stream = new RandomNumberSource((index + 9U) * 345U, false);
            if(this.baseSeed != 1U)
                {
                stream.Reseed(this.baseSeed);
                }

            return stream;
            }

        public RandomNumberSource this[int index]
            {
            get
                {
                // Fast path only; negative, out-of-range or suspended requests fall through to
                // GetStreamSlow.
                if(index >= 0 && index < this.streams.Length && this.suspendCount == 0)
                    {
                    return this.streams[index];
                    }

                return this.GetStreamSlow(index);
                }
            }

        /// <summary>
        /// These three members all forward to the indexer.
        /// </summary>
        public RandomNumberSource A(int index) => this[index];

        public RandomNumberSource GetStream(int index) => this[index];

        public RandomNumberSource GetRSByID(int index) => this[index];

        /// <summary>
        /// Negative index gives null; when suspended, index 0 gives suspendedStream; indices 32 and
        /// up are created once and then returned from the cache.
        /// </summary>
        private RandomNumberSource GetStreamSlow(int index)
            {
            if(index >= 0)
                {
                if(this.suspendCount > 0 && index == 0)
                    {
                    return this.suspendedStream;
                    }

                if(index < this.streams.Length)
                    {
                    return this.streams[index];
                    }

                RandomNumberSource stream = null;
                if(!this.extraStreams.TryGetValue(index, out stream))
                    {
                    // Created with the current baseSeed, so a late stream matches streams reseeded
                    // earlier.
                    stream = this.CreateStream((uint)index);
                    this.extraStreams[index] = stream;
                    }

                return stream;
                }
            else
                {
                return null;
                }
            }

        /// <summary>
        /// Reseeds array and dictionary streams; suspendedStream is not touched here.
        /// </summary>
        public void SetBaseSeed(uint seed)
            {
            RandomNumberSource[] streams = this.streams;
            for(int i = 0; i < streams.Length; i++)
                {
                RandomNumberSource stream = streams[i];
                if(stream != null)
                    {
                    stream.Reseed(seed);
                    }
                }

            using(Dictionary<int, RandomNumberSource>.Enumerator enumerator = this.extraStreams.GetEnumerator())
                {
                while(enumerator.MoveNext())
                    {
                    KeyValuePair<int, RandomNumberSource> keyValuePair = enumerator.Current;
                    if(keyValuePair.Value != null)
                        {
                        keyValuePair.Value.Reseed(seed);
                        }
                    }
                }

            // Stored after reseeding so CreateStream applies it to later streams; a seed of 1 is
            // treated as no reseed there, so new streams keep their index-derived seed.
            this.baseSeed = seed;
            }

        private readonly RandomNumberSource[] streams = new RandomNumberSource[StreamCount];

        private readonly RandomNumberSource suspendedStream;

        private readonly Dictionary<int, RandomNumberSource> extraStreams = new Dictionary<int, RandomNumberSource>();

        /// <summary>
        /// Number of open StreamCacheScope values; index 0 is redirected while this is above zero.
        /// </summary>
        private int suspendCount;

        /// <summary>
        /// A value of 1 means CreateStream skips the reseed.
        /// </summary>
        private uint baseSeed = 1U;

        /// <summary>
        /// Disposing decrements the shared counter, so each scope must be disposed exactly once,
        /// typically with using.
        /// </summary>
        public struct StreamCacheScope: IDisposable
            {
            public StreamCacheScope(RandomStreamCache cache)
                {
                this.cache = cache;
                this.cache.suspendCount++;
                }

            public void Dispose()
                {
                this.cache.suspendCount--;
                }

            readonly RandomStreamCache cache;
            }
        }
    }
