/*
 * Stores minimum, maximum and average unit counts as plain doubles, all defaulting to zero.
 * Nothing here enforces that the average lies between the minimum and the maximum, or that the
 * minimum does not exceed the maximum.
 */
namespace ScriptHost
{
    internal class ResourceUnitRange
    {
        private double _minimumUnits;
        private double _maximumUnits;
        private double _averageUnits;

        public double MinimumUnits
        {
            get
            {
                return _minimumUnits;
            }
            set
            {
                _minimumUnits = value;
            }
        }

        public double MaximumUnits
        {
            get
            {
                return _maximumUnits;
            }
            set
            {
                _maximumUnits = value;
            }
        }

        public double AverageUnits
        {
            get
            {
                return _averageUnits;
            }
            set
            {
                _averageUnits = value;
            }
        }
    }
}
