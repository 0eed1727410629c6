using App.Facility;

namespace Containers
{
    /// <summary>
    /// This struct is a simple data carrying structure. Defining custom struct's instead of
    /// Tuples without the reference overhead.
    /// </summary>
    internal struct ObjectAmountPair
    {
        private readonly ObjectRunSpace source;
        private readonly ObjectRunSpace target;
        private readonly double amount;

        public ObjectAmountPair(ObjectRunSpace sourceObject, ObjectRunSpace targetObject, double value)
        {
            source = sourceObject;
            target = targetObject;
            amount = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public readonly ObjectRunSpace Source()
        {
            return source;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public readonly ObjectRunSpace Target()
        {
            return target;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public readonly double Amount()
        {
            return amount;
        }
    }
}
