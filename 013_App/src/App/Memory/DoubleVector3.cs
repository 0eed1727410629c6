namespace App.Memory
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A direction or offset in the model's space, in double precision (bGL along x, bGl along y
    /// (up), bGM along z).
    /// </summary>
    internal partial struct DoubleVector3 : IEquatable<DoubleVector3>
    {
        public double bGL;
        public double bGl;
        public double bGM;

        public static readonly DoubleVector3 Zero = new DoubleVector3(0.0, 0.0, 0.0);
        public static readonly DoubleVector3 bGm = Zero;

        public DoubleVector3(double x, double y, double z)
        {
            bGL = x;
            bGl = y;
            bGM = z;
        }

        public DoubleVector3(DoubleVector3 other) : this(other.bGL, other.bGl, other.bGM)
        {
        }

        public double X => bGL;
        public double Y => bGl;
        public double Z => bGM;

        public double Length() => Math.Sqrt(bGL * bGL + bGl * bGl + bGM * bGM);

        public bool IsZero() => bGL == 0.0 && bGl == 0.0 && bGM == 0.0;

        /// <summary>Whether a component is NaN, the mark of an unset value (as Location2.IsUnset).</summary>
        public bool a() => double.IsNaN(bGL) || double.IsNaN(bGl) || double.IsNaN(bGM);

        public DoubleVector3 Normalized()
        {
            double length = Length();
            return length == 0.0 ? Zero : new DoubleVector3(bGL / length, bGl / length, bGM / length);
        }

        public DoubleVector3 Normalize() => Normalized();

        public double A() => Length();

        public DoubleVector3 B() => Normalized();

        /// <summary>
        /// The heading of the direction in degrees, as FromAngles takes it (turned from the -z axis
        /// towards +x); a vertical or zero vector has heading 0.
        /// </summary>
        public double GetHeading()
        {
            if (bGL == 0.0 && bGM == 0.0)
                return 0.0;
            return Math.Atan2(bGL, -bGM) * 180.0 / Math.PI;
        }

        /// <summary>The pitch of the direction in degrees (up from the horizontal plane), as FromAngles takes it; 0 for a zero vector.</summary>
        public double GetPitch()
        {
            double length = Length();
            return length == 0.0 ? 0.0 : Math.Asin(Math.Max(-1.0, Math.Min(1.0, bGl / length))) * 180.0 / Math.PI;
        }

        /// <summary>
        /// The unit direction of a heading (degrees turned from the -z axis towards +x) and a pitch
        /// (degrees up from the horizontal plane).
        /// </summary>
        public static DoubleVector3 FromAngles(double heading, double pitch)
        {
            double h = heading * Math.PI / 180.0;
            double p = pitch * Math.PI / 180.0;
            return new DoubleVector3(Math.Sin(h) * Math.Cos(p), Math.Sin(p), -Math.Cos(h) * Math.Cos(p));
        }

        public static DoubleVector3 A(double heading, double pitch) => FromAngles(heading, pitch);

        public static DoubleVector3 operator +(DoubleVector3 a, DoubleVector3 b) => new DoubleVector3(a.bGL + b.bGL, a.bGl + b.bGl, a.bGM + b.bGM);

        public static DoubleVector3 operator -(DoubleVector3 a, DoubleVector3 b) => new DoubleVector3(a.bGL - b.bGL, a.bGl - b.bGl, a.bGM - b.bGM);

        public static DoubleVector3 operator -(DoubleVector3 a) => new DoubleVector3(-a.bGL, -a.bGl, -a.bGM);

        public static DoubleVector3 operator *(DoubleVector3 a, double factor) => new DoubleVector3(a.bGL * factor, a.bGl * factor, a.bGM * factor);

        public static DoubleVector3 operator /(DoubleVector3 a, double divisor) => new DoubleVector3(a.bGL / divisor, a.bGl / divisor, a.bGM / divisor);

        public static bool operator ==(DoubleVector3 a, DoubleVector3 b) => a.Equals(b);

        public static bool operator !=(DoubleVector3 a, DoubleVector3 b) => !a.Equals(b);

        public bool Equals(DoubleVector3 other) => bGL == other.bGL && bGl == other.bGl && bGM == other.bGM;

        public override bool Equals(object obj) => obj is DoubleVector3 other && Equals(other);

        public override int GetHashCode() => ((bGL.GetHashCode() * 397) ^ bGl.GetHashCode()) * 397 ^ bGM.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", bGL, bGl, bGM);
    }
}
