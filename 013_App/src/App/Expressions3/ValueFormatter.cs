namespace App.Expressions3
{
    using Dorvetec.DorvetecEnums;

    /// <summary>
    /// Shows state values in the units the viewer has chosen, and names the unit types of a
    /// state's rate and acceleration from the unit type of its value.
    /// </summary>
    internal static class ValueFormatter
    {
        /// <summary>
        /// The value is held in base units; with a unit context it is converted to the context's
        /// unit for the type first. Without one the base value is shown.
        /// </summary>
        public static string Format(double value, IUnitContext unitContext, UnitType unitType)
        {
            if (unitContext != null)
            {
                value = Csv.UnitConverter.ConvertFromBase(unitType, unitContext.GetUnitsFor(unitType), unitContext.UnitConversions, value);
            }
            return value.ToString();
        }

        public static string A(double value, IUnitContext unitContext, UnitType unitType)
        {
            return Format(value, unitContext, unitType);
        }

        /// <summary>
        /// The unit type of the value's change per time, e.g. a level in volume changes in volume
        /// per time and a position in length at a travel rate.
        /// </summary>
        public static UnitType GetRateUnitType(UnitType unitType)
        {
            return Csv.UnitConverter.GetRateType(unitType);
        }

        public static UnitType A(UnitType unitType)
        {
            return GetRateUnitType(unitType);
        }

        /// <summary>
        /// The rate of the rate: a position in length accelerates in travel rate per time.
        /// </summary>
        public static UnitType GetAccelerationUnitType(UnitType unitType)
        {
            return GetRateUnitType(GetRateUnitType(unitType));
        }

        public static UnitType a(UnitType unitType)
        {
            return GetAccelerationUnitType(unitType);
        }
    }
}
