using System;

namespace App.Facility
{
    /// <summary>
    /// The size of an object: its length (bKX), width (bKx) and height (bKY), in model length
    /// units. A part that is not a number means "leave that part unchanged" where a size is applied.
    /// </summary>
    internal struct ObjectSize : IEquatable<ObjectSize>
    {
        public double bKX;
        public double bKx;
        public double bKY;

        /// <summary>No size: every part not a number, so applying it leaves the object's size as it is (what a size query answers when no one gives a size).</summary>
        public static readonly ObjectSize bKy = new ObjectSize(double.NaN, double.NaN, double.NaN);

        public ObjectSize(double length, double width, double height)
        {
            this.bKX = length;
            this.bKx = width;
            this.bKY = height;
        }

        public bool Equals(ObjectSize other) => this.bKX == other.bKX && this.bKx == other.bKx && this.bKY == other.bKY;

        public override bool Equals(object obj) => obj is ObjectSize other && this.Equals(other);

        public override int GetHashCode() => ((17 * 23 + this.bKX.GetHashCode()) * 23 + this.bKx.GetHashCode()) * 23 + this.bKY.GetHashCode();

        public static bool operator ==(ObjectSize left, ObjectSize right) => left.Equals(right);

        public static bool operator !=(ObjectSize left, ObjectSize right) => !left.Equals(right);
    }
}
