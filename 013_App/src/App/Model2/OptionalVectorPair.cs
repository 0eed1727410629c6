using AldaLix;

namespace App.Model2
{
    /// <summary>
    /// Two vectors, each independently optional; null means not supplied.
    /// </summary>
    internal struct OptionalVectorPair
    {
        private readonly Vector3? first;
        private readonly Vector3? second;

        public OptionalVectorPair(Vector3? first, Vector3? second)
        {
            this.first = first;
            this.second = second;
        }

        public Vector3? First
        {
            get
            {
                return first;
            }
        }

        public Vector3? Second
        {
            get
            {
                return second;
            }
        }

        // The drawing view reads the pair (the x and the z construction line) under these names.
        public Vector3? A() => First;

        public Vector3? a() => Second;
    }
}
