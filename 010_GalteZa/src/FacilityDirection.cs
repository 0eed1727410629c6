namespace GalteZa
{
    using System;

    /// <summary>
    /// Immutable 3D offset or vector. It pairs with FacilityLocation: location minus location gives
    /// a direction.
    /// </summary>
    public struct FacilityDirection : IEquatable<FacilityDirection>
    {
        public readonly double dX;
        public readonly double dY;
        public readonly double dZ;

        /// <summary>
        /// The zero vector. Normalizing it gives NaN components.
        /// </summary>
        public static readonly FacilityDirection Zero = new FacilityDirection(0.0, 0.0, 0.0);

        public FacilityDirection(double dx, double dy, double dz)
        {
            dX = dx;
            dY = dy;
            dZ = dz;
        }

        /// <summary>
        /// Calculates the length of this direction.
        /// </summary>
        /// <returns>The length.</returns>
        public double ComputeLength()
        {
            // Euclidean length; for example (3, 4, 0) gives 5.
            return Math.Sqrt((dX * dX) + (dY * dY) + (dZ * dZ));
        }

        /// <summary>
        /// Computes the resulting vector when this vector is converted to unit length.
        /// </summary>
        /// <remarks>
        /// If this vector is zero, dividing by length will produce NaNs, which is consistent with returning "undefined" results for
        /// this behavior which is also consistent with how the System.Numerics.Vector3.Normalize method works.
        /// </remarks>
        public FacilityDirection ToUnitLength()
        {
            // For example (3, 4, 0) becomes (0.6, 0.8, 0). A zero vector divides by 0 and yields
            // NaN components.
            return this / ComputeLength();
        }

        public static FacilityDirection operator +(FacilityDirection dirA, FacilityDirection dirB)
        {
            return new FacilityDirection(dirA.dX + dirB.dX, dirA.dY + dirB.dY, dirA.dZ + dirB.dZ);
        }

        public static FacilityDirection operator -(FacilityDirection dirA, FacilityDirection dirB)
        {
            return new FacilityDirection(dirA.dX - dirB.dX, dirA.dY - dirB.dY, dirA.dZ - dirB.dZ);
        }

        /// <summary>
        /// Dividing by zero gives infinities or NaN, not an exception.
        /// </summary>
        public static FacilityDirection operator /(FacilityDirection dir, double scaleFactor)
        {
            return new FacilityDirection(dir.dX / scaleFactor, dir.dY / scaleFactor, dir.dZ / scaleFactor);
        }

        public static FacilityDirection operator *(FacilityDirection dir, double scaleFactor)
        {
            return new FacilityDirection(dir.dX * scaleFactor, dir.dY * scaleFactor, dir.dZ * scaleFactor);
        }

        /// <summary>
        /// Performs a Dot (inner) product with a vector of this dimensionality.
        /// </summary>
        /// <param name="other">Vector to dot with.</param>
        /// <returns>Dot product of the two vectors.</returns>
        public double Dot(FacilityDirection other)
        {
            // Perpendicular vectors give 0; for example (1, 2, 3)·(4, 5, 6) = 32.
            return (dX * other.dX) + (dY * other.dY) + (dZ * other.dZ);
        }

        /// <summary>
        /// Performs a Cross product with another vector.
        /// </summary>
        /// <param name="other">Vector to cross with.</param>
        /// <returns>Cross product of the vectors.</returns>
        public FacilityDirection Cross(FacilityDirection other)
        {
            // Right-handed: (1, 0, 0) × (0, 1, 0) = (0, 0, 1). Swapping the operands negates the
            // result.
            return new FacilityDirection((dY * other.dZ) - (dZ * other.dY), (dZ * other.dX) - (dX * other.dZ), (dX * other.dY) - (dY * other.dX));
        }

        public bool Equals(FacilityDirection other)
        {
            // Exact floating-point comparison with no tolerance. A vector holding NaN is never
            // equal to itself.
            return dX == other.dX && dY == other.dY && dZ == other.dZ;
        }

        public override bool Equals(object obj)
        {
            // Delegates to == and so to Equals(FacilityDirection), keeping all equality paths
            // consistent.
            return obj is FacilityDirection && (this == (FacilityDirection)obj);
        }

        public static bool operator ==(FacilityDirection x, FacilityDirection y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(FacilityDirection x, FacilityDirection y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // XOR of the component hashes, so vectors that are Equals always share a hash.
            return dX.GetHashCode() ^ dY.GetHashCode() ^ dZ.GetHashCode();
        }
    }
}
