namespace TransformScopes
{
    using GalteZa;

    using UnitType = Dorvetec.DorvetecEnums.UnitType;

    /// <summary>
    /// Translates the model's unit kinds to the kinds the add-in API shows, and back. Both enums list
    /// the same kinds in the same order, so a kind keeps its number on either side.
    /// </summary>
    internal static class UnitConverter
    {
        /// <summary>The API's kind for a model unit kind.</summary>
        public static DorvetecUnitType ToApiUnitType(UnitType unitType) => (DorvetecUnitType)(int)unitType;

        /// <summary>The model's unit kind for an API kind.</summary>
        public static UnitType ToLocalUnitType(DorvetecUnitType unitType) => (UnitType)(int)unitType;

        public static DorvetecUnitType A(UnitType unitType) => ToApiUnitType(unitType);

        public static UnitType A(DorvetecUnitType unitType) => ToLocalUnitType(unitType);

        public static DorvetecUnitType Convert(UnitType unitType) => ToApiUnitType(unitType);

        public static UnitType Convert(DorvetecUnitType unitType) => ToLocalUnitType(unitType);

        public static UnitType ToSchemaUnitType(DorvetecUnitType unitType) => ToLocalUnitType(unitType);
    }
}
