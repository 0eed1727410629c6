namespace Engine
{
    using System;
    using System.Globalization;
    using App.Memory;

    /// <summary>
    /// A point of the model's space (x east, y up, z south), in model length units. A location whose
    /// coordinates are not numbers is unset.
    /// </summary>
    internal struct Location2 : IEquatable<Location2>
    {
        public double x;
        public double y;
        public double z;

        /// <summary>The origin; new objects and undefined node positions start here.</summary>
        public static readonly Location2 Zero = new Location2(0.0, 0.0, 0.0);
        public static readonly Location2 Origin = Zero;
        public static readonly Location2 Empty = Zero;
        public static readonly Location2 bif = Zero;
        public static readonly Location2 biG = Zero;

        /// <summary>No location at all (every coordinate is NaN).</summary>
        public static readonly Location2 Unset = new Location2(double.NaN, double.NaN, double.NaN);
        public static readonly Location2 Unknown = Unset;

        public Location2(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
        public double Z { get => z; set => z = value; }

        public double biE => x;
        public double bie => y;
        public double biF => z;

        public bool IsUnset() => double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z);

        public bool IsZero() => x == 0.0 && y == 0.0 && z == 0.0;

        public static Location2 FromVector(DoubleVector3 vector) => new Location2(vector.bGL, vector.bGl, vector.bGM);

        public DoubleVector3 ToVector() => new DoubleVector3(x, y, z);

        /// <summary>The location as the renderer's vector (its vertices and positions).</summary>
        public AldaLix.Vector3 ToVector3() => new AldaLix.Vector3(x, y, z);

        /// <summary>The same point as the add-in API's facility location, and back.</summary>
        public static explicit operator GalteZa.FacilityLocation(Location2 location) => new GalteZa.FacilityLocation(location.x, location.y, location.z);

        public static explicit operator Location2(GalteZa.FacilityLocation location) => new Location2(location.X, location.Y, location.Z);

        public double DistanceTo(Location2 other) => (this - other).Length();

        /// <summary>Reads "x y z" (invariant culture, separated by blanks or commas).</summary>
        public static bool TryParse(string text, out Location2 location)
        {
            location = Zero;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string[] parts = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return false;
            double[] values = new double[3];
            for (int i = 0; i < 3; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            }
            location = new Location2(values[0], values[1], values[2]);
            return true;
        }

        public static Location2 operator +(Location2 location, DoubleVector3 offset) => new Location2(location.x + offset.bGL, location.y + offset.bGl, location.z + offset.bGM);

        public static Location2 operator -(Location2 location, DoubleVector3 offset) => new Location2(location.x - offset.bGL, location.y - offset.bGl, location.z - offset.bGM);

        public static DoubleVector3 operator -(Location2 first, Location2 second) => new DoubleVector3(first.x - second.x, first.y - second.y, first.z - second.z);

        public static bool operator ==(Location2 first, Location2 second) => first.Equals(second);

        public static bool operator !=(Location2 first, Location2 second) => !first.Equals(second);

        /// <summary>Unset locations equal each other, though NaN never equals NaN.</summary>
        public bool Equals(Location2 other)
        {
            if (IsUnset() || other.IsUnset())
                return IsUnset() && other.IsUnset();
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj) => obj is Location2 other && Equals(other);

        public override int GetHashCode() => IsUnset() ? 0 : ((x.GetHashCode() * 397) ^ y.GetHashCode()) * 397 ^ z.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", x, y, z);

        /// <summary>The text TryParse(string, out Location2) reads back, as a node's Location attribute is saved.</summary>
        public string A() => ToString();

        /// <summary>The location as a value of its own, as a link keeps each interior point it is given.</summary>
        public Location2 Copy() => new Location2(x, y, z);
    }
}
