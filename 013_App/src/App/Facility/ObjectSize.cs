using System;

namespace App.Facility
{
    /// <summary>
    /// The size of an object: its length, width and height, in model length
    /// units. A part that is not a number means "leave that part unchanged" where a size is applied.
    /// </summary>
    internal struct ObjectSize : IEquatable<ObjectSize>
    {
        public double Length;
        public double Width;
        public double Height;

        /// <summary>No size: every part not a number, so applying it leaves the object's size as it is (what a size query answers when no one gives a size).</summary>
        public static readonly ObjectSize None = new ObjectSize(double.NaN, double.NaN, double.NaN);

        public ObjectSize(double length, double width, double height)
        {
            this.Length = length;
            this.Width = width;
            this.Height = height;
        }

        public bool Equals(ObjectSize other) => this.Length == other.Length && this.Width == other.Width && this.Height == other.Height;

        public override bool Equals(object obj) => obj is ObjectSize other && this.Equals(other);

        public override int GetHashCode() => ((17 * 23 + this.Length.GetHashCode()) * 23 + this.Width.GetHashCode()) * 23 + this.Height.GetHashCode();

        public static bool operator ==(ObjectSize left, ObjectSize right) => left.Equals(right);

        public static bool operator !=(ObjectSize left, ObjectSize right) => !left.Equals(right);
    }
}
