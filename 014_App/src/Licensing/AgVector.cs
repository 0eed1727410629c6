using System;

namespace Licensing
{
    /// <summary>
    /// A vector of three doubles, as the continuous states keep an amount and a profile.
    /// </summary>
    public struct AgVector
    {
        public double akz;
        public double aLA;
        public double aLa;

        public AgVector(double x, double y, double z)
        {
            akz = x;
            aLA = y;
            aLa = z;
        }

        public double X
        {
            get { return akz; }
        }

        /// <summary>
        /// The vector scaled to length 1, with its length given out. A zero vector gives NaN
        /// components.
        /// </summary>
        public AgVector Normalized(out double length)
        {
            length = Math.Sqrt(akz * akz + aLA * aLA + aLa * aLa);
            return new AgVector(akz / length, aLA / length, aLa / length);
        }
    }
}
