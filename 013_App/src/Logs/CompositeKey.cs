/*
 * A value key made of three strings for use in hashed collections. Equality compares each pair of
 * strings ordinally and case-sensitively, and two nulls count as equal. The hash starts at 17 and,
 * for each non-null string, multiplies by 23 and XORs in that string's hash, skipping null
 * strings.
 */
namespace Logs
{
    using System;

    readonly struct CompositeKey : IEquatable<CompositeKey>
    {
        public readonly string First;
        public readonly string Second;
        public readonly string Third;

        public CompositeKey(string first, string second, string third)
        {
            this.First = first;
            this.Second = second;
            this.Third = third;
        }

        public override bool Equals(object obj)
        {
            return obj is CompositeKey other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            // String hash codes can vary between processes on .NET Core, so these hashes are only
            // meaningful within one run.
            int hash = 17;
            if (this.First != null)
            {
                hash = (hash * 23) ^ this.First.GetHashCode();
            }

            if (this.Second != null)
            {
                hash = (hash * 23) ^ this.Second.GetHashCode();
            }

            if (this.Third != null)
            {
                hash = (hash * 23) ^ this.Third.GetHashCode();
            }

            return hash;
        }

        public bool Equals(CompositeKey other)
        {
            return this.First == other.First
                && this.Second == other.Second
                && this.Third == other.Third;
        }
    }
}
