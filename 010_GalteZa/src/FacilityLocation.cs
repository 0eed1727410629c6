/*
 * Immutable point in facility space with X, Y and Z coordinates. Subtracting two locations gives a
 * FacilityDirection, and adding a direction to a location gives a new location, so positions and
 * offsets stay separate types. Equality compares all three coordinates exactly.
 */
namespace GalteZa
{
    using System;

    public struct FacilityLocation : IEquatable<FacilityLocation>
    {
        public readonly double X;
        public readonly double Y;
        public readonly double Z;

        public static readonly FacilityLocation Zero = new FacilityLocation(0.0, 0.0, 0.0);

        public FacilityLocation(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Gives the direction from b to a, for example (5, 2, 0) minus (1, 1, 0) gives (4, 1, 0).
        /// </summary>
        public static FacilityDirection operator -(FacilityLocation a, FacilityLocation b)
        {
            return new FacilityDirection(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Moves the location by the offset, for example (4, 1, 0) plus (1, 1, 0) gives (5, 2, 0).
        /// </summary>
        public static FacilityLocation operator +(FacilityLocation loc, FacilityDirection offset)
        {
            return new FacilityLocation(loc.X + offset.dX, loc.Y + offset.dY, loc.Z + offset.dZ);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type give false.
            if (!(obj is FacilityLocation))
                return false;
            FacilityLocation other = (FacilityLocation)obj;
            return Equals(other);
        }

        public bool Equals(FacilityLocation other)
        {
            // Uses exact double comparison, so a NaN coordinate never compares equal, even to
            // itself.
            return other.X == this.X && other.Y == this.Y && other.Z == this.Z;
        }

        public override string ToString()
        {
            // Formats the three coordinates with the current culture's number format.
            return string.Format("{0}, {1}, {2}", X, Y, Z);
        }
    }
}
