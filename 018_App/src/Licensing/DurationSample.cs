/*
 * Mutable sample of an amount between start and end offsets, with a count.
 */
using System;

namespace Licensing
{
    internal struct DurationSample
    {
        public double Amount;
        public TimeSpan StartOffset;
        public TimeSpan EndOffset;
        public int Count;
    }
}
