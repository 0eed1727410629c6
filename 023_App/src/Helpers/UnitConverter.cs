/*
 * Turns unit kinds and unit indices into names, parses names back into indices, and converts
 * values to and from each kind's base unit. Plain kinds (Time, Length, TravelRate, Volume, Weight,
 * Area) live in the Units table, where each row pairs a per-kind index with a label and a factor
 * into the kind's index-0 unit. Rate kinds have no rows: their id packs a numerator index in the
 * high 16 bits and a time index in the low 16, their names read "X per Y" or "X per Y Squared",
 * and their factor is the numerator's factor over the time's. Currency goes to CurrencyUnits.
 */
namespace Csv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GridStorage;

    using Helpers;

    using GalteZa;

    using UnitType = Dorvetec.DorvetecEnums.UnitType;
    using UnitFormat = Csv.IUnitFilterSource;
    using UnitDisplayFilter = Csv.IUnitFilterHolder;
    using EnumerableIndexer = Csv.SequenceHelper;

    internal static class UnitConverter
    {
        #region 常量

        /// <summary>
        /// Each offset is the position in Units of a plain kind's index-0 row. TryGetFactor adds
        /// the unit index to it, so the offsets must follow the table's row order and counts: Time
        /// 5 rows, Length 8, TravelRate 9, Volume 6, Weight 6, Area 9, 43 in all.
        /// </summary>
        private const int TimeOffset = 0;

        private const int LengthOffset = 5;

        private const int TravelRateOffset = 13;

        private const int VolumeOffset = 22;

        private const int WeightOffset = 28;

        private const int AreaOffset = 34;

        /// <summary>
        /// These are the patterns that rate names follow. GetCompoundName and the Format methods
        /// write the same text inline, and ParseUnitId splits names on the PER and SQUARED words in
        /// them.
        /// </summary>
        internal const string PerFormat = "{0} per {1}";

        internal const string SquaredFormat = "{0} per {1} Squared";

        #endregion

        #region 公共方法和操作符

        /// <summary>
        /// Lists the names a picker offers for the kind. filter reaches only the currency branch,
        /// and form is only passed on to CurrencyUnits.GetNames, so every other kind gives one
        /// fixed list.
        /// </summary>
        public static string[] GetUnitNames(UnitType unitType, UnitDisplayFilter filter, NameForm form = NameForm.Singular)
        {
            var list = new List<string>();

            if (unitType == UnitType.Currency || unitType == UnitType.CurrencyPerTimeUnit)
            {
                // A null filter becomes a null predicate, which lets every currency code through.
                var names = CurrencyUnits.GetNames(unitType, (filter != null) ? filter.GetFilterFunc() : null, form);
                if (names != null)
                {
                    list.AddRange(names);
                }

            }
            else if (unitType == UnitType.WeightFlowRate)
            {
                // Weight flow, volume flow and area rates pair each index their sequence (ModeSet,
                // LevelSet, FlagSet) yields with every time name from GetPrefixedNames. For
                // example, weight 0 and time 0 would give "Kilograms per Hour".
                list.AddRange(ModeSet.Modes.SelectMany(index => GetPrefixedNames(GetUnitName(UnitType.Weight, index))));
            }
            else if (unitType == UnitType.VolumeFlowRate)
            {
                list.AddRange(LevelSet.Levels.SelectMany(index => GetPrefixedNames(GetUnitName(UnitType.Volume, index))));

            }
            else if (unitType == UnitType.AreaRate)
            {
                list.AddRange(FlagSet.Flags.SelectMany(index => GetPrefixedNames(GetUnitName(UnitType.Area, index))));

            }
            else if (unitType == UnitType.TravelAcceleration)
            {
                // Travel acceleration has a fixed list of nine names, built from Length rows 0, 1,
                // 4, 6 and 7 and Time rows 0 to 2. Meters and feet get hour, minute and second;
                // kilometers, miles and nautical miles get hour only; for example, "Meters per
                // Second Squared".
                string lengthName = GetUnitName(UnitType.Length, 0);
                list.Add(FormatPerTimeSquared(lengthName, 0));
                list.Add(FormatPerTimeSquared(lengthName, 1));
                list.Add(FormatPerTimeSquared(lengthName, 2));
                lengthName = GetUnitName(UnitType.Length, 1);
                list.Add(FormatPerTimeSquared(lengthName, 0));
                lengthName = GetUnitName(UnitType.Length, 4);
                list.Add(FormatPerTimeSquared(lengthName, 0));
                list.Add(FormatPerTimeSquared(lengthName, 1));
                list.Add(FormatPerTimeSquared(lengthName, 2));
                lengthName = GetUnitName(UnitType.Length, 6);
                list.Add(FormatPerTimeSquared(lengthName, 0));
                lengthName = GetUnitName(UnitType.Length, 7);
                list.Add(FormatPerTimeSquared(lengthName, 0));
            }
            else
            {
                // Plain kinds list their table rows in table order. A kind with no rows, such as
                // Unspecified, gives an empty array.
                foreach (UnitEntry entry in Units)
                {
                    if (entry.Kind == unitType)
                    {
                        list.Add(entry.Label);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// The inverse of GetUnitName: it returns the index or packed id for a name, and -1 when
        /// the name is not found.
        /// </summary>
        public static int GetUnitId(UnitType unitType, string name, bool requireKnown = false)
        {
            if (unitType == UnitType.Currency)
            {
                // With requireKnown set, a code the converter cannot resolve to a currency is
                // refused before its index is looked up.
                if (requireKnown && CurrencyUnits.Find(name).GetCurrency() == null)
                {
                    return -1;
                }
                return CurrencyUnits.GetIndex(name);
            }
            else
            {
                if (unitType == UnitType.CurrencyPerTimeUnit)
                {
                    // Rate kinds are parsed as "numerator per time" text. TravelRate is not among
                    // them, because its names are rows of the table and its ids are plain indices.
                    return ParseUnitId(name, UnitType.Currency, false, requireKnown);
                }
                if (unitType == UnitType.AreaRate)
                {
                    return ParseUnitId(name, UnitType.Area, false, requireKnown);
                }
                if (unitType == UnitType.VolumeFlowRate)
                {
                    return ParseUnitId(name, UnitType.Volume, false, requireKnown);
                }
                if (unitType == UnitType.WeightFlowRate)
                {
                    return ParseUnitId(name, UnitType.Weight, false, requireKnown);
                }
                if (unitType == UnitType.TravelAcceleration)
                {
                    // TravelAcceleration parses with squared set, so its names must contain the
                    // Squared word.
                    return ParseUnitId(name, UnitType.Length, true, requireKnown);
                }
                // Labels are matched with string.CompareTo, a culture-sensitive comparison that
                // does not ignore case, so "meters" does not find Meters.
                foreach (UnitEntry entry in Units)
                {
                    if (entry.Kind == unitType && entry.Label.CompareTo(name) == 0)
                    {
                        return entry.Index;
                    }
                }
                return -1;
            }
        }

        public static string GetUnitName(UnitType unitType, int index)
        {
            // For rate kinds, index is a packed id, not a row number. For example, VolumeFlowRate
            // 65536 is volume 1 with time 0, which gives "Cubic Centimeters per Hour".
            if (unitType == UnitType.Currency)
            {
                return CurrencyUnits.GetName(index);
            }
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                return GetCompoundName(index, UnitType.Currency, false);
            }
            if (unitType == UnitType.AreaRate)
            {
                return GetCompoundName(index, UnitType.Area, false);
            }
            if (unitType == UnitType.VolumeFlowRate)
            {
                return GetCompoundName(index, UnitType.Volume, false);
            }
            if (unitType == UnitType.WeightFlowRate)
            {
                return GetCompoundName(index, UnitType.Weight, false);
            }
            if (unitType == UnitType.TravelAcceleration)
            {
                return GetCompoundName(index, UnitType.Length, true);
            }
            foreach (UnitEntry entry in Units)
            {
                if (entry.Kind == unitType && entry.Index == index)
                {
                    return entry.Label;
                }
            }
            // An index with no matching row gives string.Empty, not null.
            return string.Empty;
        }

        /// <summary>
        /// Gets the multiplier that takes a value in the given unit to its kind's index-0 unit.
        /// factor is left at 1 on every path that returns false.
        /// </summary>
        public static bool TryGetFactor(UnitType unitType, int index, UnitFormat format, out double factor)
        {
            factor = 1.0;
            if (unitType == UnitType.Currency)
            {
                return CurrencyUnits.TryGetFactor(index, format, out factor);
            }
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                return TryGetRatio(UnitType.Currency, index, format, out factor, false);
            }
            if (unitType == UnitType.AreaRate)
            {
                return TryGetRatio(UnitType.Area, index, format, out factor, false);
            }
            if (unitType == UnitType.VolumeFlowRate)
            {
                return TryGetRatio(UnitType.Volume, index, format, out factor, false);
            }
            if (unitType == UnitType.WeightFlowRate)
            {
                return TryGetRatio(UnitType.Weight, index, format, out factor, false);
            }
            if (unitType == UnitType.TravelAcceleration)
            {
                return TryGetRatio(UnitType.Length, index, format, out factor, true);
            }
            int offset = 0;
            if (unitType == UnitType.Unspecified)
            {
                return false;
            }
            if (unitType == UnitType.Time)
            {
                offset = TimeOffset;
            }
            else if (unitType == UnitType.Length)
            {
                offset = LengthOffset;
            }
            else if (unitType == UnitType.TravelRate)
            {
                offset = TravelRateOffset;
            }
            else if (unitType == UnitType.Volume)
            {
                offset = VolumeOffset;
            }
            else if (unitType == UnitType.Weight)
            {
                offset = WeightOffset;
            }
            else if (unitType == UnitType.Area)
            {
                offset = AreaOffset;
            }
            // A plain kind's row is its offset plus the index, so Length 4 (Feet) is row 9 with
            // factor 0.3048. Only the whole table's bounds are checked, so the index must be one
            // the kind actually has.
            offset += index;
            if (offset >= 0 && offset < Units.Length)
            {
                factor = Units[offset].Factor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Index 0 is the base unit of every table type, and converting zero is a no-op, so both
        /// return the value unchanged. Currency and currency per time are excluded from the
        /// index-0 rule because their factors come from CurrencyUnits.
        /// </summary>
        private static bool IsConvertible(UnitType unitType, int index, double value)
        {
            if (unitType == UnitType.Unspecified || (index == 0 && unitType != UnitType.Currency && unitType != UnitType.CurrencyPerTimeUnit || value == 0.0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Multiplies by the unit's factor. For example, 2 Kilometers (Length 1, factor 1000) gives
        /// 2000 meters, and 30 Minutes (factor 1/60) gives 0.5 hours. A unit with no factor leaves
        /// the value unchanged.
        /// </summary>
        public static double ConvertToBase(UnitType unitType, int index, UnitFormat format, double value)
        {
            if (!IsConvertible(unitType, index, value))
            {
                return value;
            }
            if (value > double.Epsilon || value < -double.Epsilon)
            {
                double factor = 1.0;
                if (TryGetFactor(unitType, index, format, out factor))
                {
                    return value * factor;
                }
            }
            return value;
        }

        /// <summary>
        /// The inverse of ConvertToBase: it divides by the factor, so 2000 meters in Kilometers
        /// gives 2.
        /// </summary>
        public static double ConvertFromBase(UnitType unitType, int index, UnitFormat format, double value)
        {
            if (!IsConvertible(unitType, index, value))
            {
                return value;
            }
            if (value > double.Epsilon || value < -double.Epsilon)
            {
                double factor = 1.0;
                if (TryGetFactor(unitType, index, format, out factor))
                {
                    return value / factor;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns 1 when the unit has no factor, so multiplying by the result then leaves a value
        /// unchanged.
        /// </summary>
        public static double GetInverseFactor(UnitType unitType, int index, UnitFormat format)
        {
            double factor = 1.0;
            if (TryGetFactor(unitType, index, format, out factor))
            {
                return 1.0 / factor;
            }
            return 1.0;
        }

        /// <summary>
        /// Reads "numerator per time", or "numerator per time Squared" when squared is set, and
        /// returns the packed id. It gives -1 when there is no PER word, when the presence of
        /// Squared does not match squared, or when either part is unknown.
        /// </summary>
        public static int ParseUnitId(string text, UnitType numeratorType, bool squared = false, bool requireKnown = false)
        {
            // A null separator array splits on white space, so runs of spaces collapse and the
            // words are rejoined below with single spaces.
            string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int perIndex = EnumerableIndexer.FindIndex(words, word => StringExtensions.EqualsIgnoreCase(word, "PER"));
            if (perIndex != -1)
            {
                // rest holds the words after PER, and timeName starts as all of them.
                string[] rest = EnumerableIndexer.FromIndex(words, perIndex + 1).Take(words.Length - perIndex - 1).ToArray();
                string numeratorName = string.Join(" ", words.Take(perIndex));
                string timeName = string.Join(" ", rest);
                int squaredIndex = EnumerableIndexer.FindIndex(rest, word => StringExtensions.EqualsIgnoreCase(word, "SQUARED"));
                if (squaredIndex != -1)
                {
                    if (!squared)
                    {
                        return -1;
                    }
                    // Any words after Squared are dropped along with it.
                    timeName = string.Join(" ", rest.Take(squaredIndex));
                }
                else if (squared)
                {
                    return -1;
                }
                int numeratorId = GetUnitId(numeratorType, numeratorName, requireKnown);
                // Time labels are plural, so the singular word in a rate name gets an "s" and
                // "Hour" finds "Hours". For example, "Meters per Second Squared" gives Length 0
                // and Time 2, which pack to 2.
                int timeId = GetUnitId(UnitType.Time, timeName + "s", requireKnown);
                return PackUnitIds(numeratorId, timeId);
            }
            return -1;
        }

        /// <summary>
        /// Puts highId in the upper 16 bits and lowId in the lower 16, so 1 and 2 give 65538. lowId
        /// must be below 65536 or it spills into the high part. If either id is -1, the result is
        /// -1.
        /// </summary>
        public static int PackUnitIds(int highId, int lowId)
        {
            if (highId != -1 && lowId != -1)
            {
                return highId << 16 | lowId;
            }
            return -1;
        }

        /// <summary>
        /// 65538 gives 1. The value -1 is returned as -1 rather than shifted.
        /// </summary>
        public static int UnpackHighId(int packed)
        {
            if (packed != -1)
            {
                return packed >> 16;
            }
            return -1;
        }

        /// <summary>
        /// 65538 gives 2.
        /// </summary>
        public static int UnpackLowId(int packed)
        {
            if (packed != -1)
            {
                return packed & 65535;
            }
            return -1;
        }

        /// <summary>
        /// Builds the name of a packed id. For id -1 the shift gives baseIndex -1, so -1 yields
        /// string.Empty; the time index, masked to 16 bits, can never be -1.
        /// </summary>
        private static string GetCompoundName(int unitId, UnitType unitType, bool squared = false)
        {
            int timeIndex = unitId & 65535;
            int baseIndex = unitId >> 16;
            if (timeIndex != -1 && baseIndex != -1)
            {
                string baseName = GetUnitName(unitType, baseIndex);
                string timeName = GetUnitName(UnitType.Time, timeIndex);
                // TrimEnd removes every trailing s, so "Hours" becomes "Hour".
                if (timeName != null && timeName.EndsWith("s"))
                {
                    timeName = timeName.TrimEnd(new char[]
                    {
                        's'
                    });
                }
                if (baseName != null && timeName != null)
                {
                    if (squared)
                    {
                        return string.Format("{0} per {1} Squared", baseName, timeName);
                    }
                    return string.Format("{0} per {1}", baseName, timeName);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Pairs a name with every time index that IndexSet.Indexes yields, as in "name per Hour".
        /// The sequence is lazy and is rebuilt each time it is enumerated.
        /// </summary>
        public static IEnumerable<string> GetPrefixedNames(string name)
        {
            return IndexSet.Indexes.Select(index => FormatPerTime(name, index));
        }

        private static string FormatPerTime(string name, int timeIndex)
        {
            string timeName = GetUnitName(UnitType.Time, timeIndex);
            if (timeName.EndsWith("s"))
            {
                timeName = timeName.TrimEnd(new char[]
                {
                    's'
                });
            }
            return string.Format("{0} per {1}", name, timeName);
        }

        private static string FormatPerTimeSquared(string name, int timeIndex)
        {
            string timeName = GetUnitName(UnitType.Time, timeIndex);
            if (timeName.EndsWith("s"))
            {
                timeName = timeName.TrimEnd(new char[]
                {
                    's'
                });
            }
            return string.Format("{0} per {1} Squared", name, timeName);
        }

        /// <summary>
        /// Computes a rate unit's factor as the numerator factor over the time factor, divided once
        /// more when squared. Square Kilometers per Day gives 1,000,000 / 24 ≈ 41,667 square meters
        /// per hour, and Meters per Second Squared gives 1 / (1/3600)² = 12,960,000. The call
        /// succeeds if either part is known, with an unknown part counting as 1.
        /// </summary>
        public static bool TryGetRatio(UnitType unitType, int unitId, UnitFormat format, out double factor, bool squared = false)
        {
            factor = 1.0;
            int timeIndex = unitId & 65535;
            int baseIndex = unitId >> 16;
            double baseFactor = 1.0;
            bool hasBase = TryGetFactor(unitType, baseIndex, format, out baseFactor);
            double timeFactor;
            // Only the numerator, which may be a currency, gets the format; time factors come from
            // the table alone.
            bool hasTime = TryGetFactor(UnitType.Time, timeIndex, null, out timeFactor);
            if (hasBase || hasTime)
            {
                factor = baseFactor / timeFactor;
                if (squared)
                {
                    factor /= timeFactor;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Length maps to the table kind TravelRate, whose ids are plain indices, while the other
        /// results are packed rate kinds. Time and any kind not listed give Unspecified.
        /// </summary>
        public static UnitType GetRateType(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Currency:
                    return UnitType.CurrencyPerTimeUnit;
                case UnitType.Length:
                    return UnitType.TravelRate;
                case UnitType.Area:
                    return UnitType.AreaRate;
                case UnitType.Volume:
                    return UnitType.VolumeFlowRate;
                case UnitType.Weight:
                    return UnitType.WeightFlowRate;
                case UnitType.TravelRate:
                    return UnitType.TravelAcceleration;
                default:
                    return UnitType.Unspecified;
            }
        }

        /// <summary>
        /// Only Length has a squared-rate kind.
        /// </summary>
        public static UnitType GetSquaredType(UnitType unitType)
        {
            if (unitType != UnitType.Length)
            {
                return UnitType.Unspecified;
            }
            return UnitType.TravelAcceleration;
        }

        /// <summary>
        /// Only pairs that have a TravelRate row succeed: meters and feet per hour, minute or
        /// second, and kilometers, miles or nautical miles per hour only. On false, the out value
        /// is MetersPerHour.
        /// </summary>
        public static bool TryGetTravelRate(LengthUnit lengthUnit, TimeUnit timeUnit, out TravelRateUnit travelRateUnit)
        {
            switch (lengthUnit)
            {
                case LengthUnit.Meters:
                    switch (timeUnit)
                    {
                        case TimeUnit.Hours:
                            travelRateUnit = TravelRateUnit.MetersPerHour;
                            return true;
                        case TimeUnit.Minutes:
                            travelRateUnit = TravelRateUnit.MetersPerMinute;
                            return true;
                        case TimeUnit.Seconds:
                            travelRateUnit = TravelRateUnit.MetersPerSecond;
                            return true;
                    }
                    break;
                case LengthUnit.Kilometers:
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.KilometersPerHour;
                        return true;
                    }
                    break;
                case LengthUnit.Feet:
                    switch (timeUnit)
                    {
                        case TimeUnit.Hours:
                            travelRateUnit = TravelRateUnit.FeetPerHour;
                            return true;
                        case TimeUnit.Minutes:
                            travelRateUnit = TravelRateUnit.FeetPerMinute;
                            return true;
                        case TimeUnit.Seconds:
                            travelRateUnit = TravelRateUnit.FeetPerSecond;
                            return true;
                    }
                    break;
                case LengthUnit.Miles:
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.MilesPerHour;
                        return true;
                    }
                    break;
                case LengthUnit.NauticalMiles:
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.NauticalMilesPerHour;
                        return true;
                    }
                    break;
            }
            travelRateUnit = TravelRateUnit.MetersPerHour;
            return false;
        }

        /// <summary>
        /// The inverse of TryGetTravelRate for the nine rates it produces. Any other value gives
        /// false, with Meters and Hours as the out values.
        /// </summary>
        public static bool TryGetLengthAndTime(TravelRateUnit travelRateUnit, out LengthUnit lengthUnit, out TimeUnit timeUnit)
        {
            switch (travelRateUnit)
            {
                case TravelRateUnit.MetersPerHour:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MetersPerSecond:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Seconds;
                    return true;
                case TravelRateUnit.KilometersPerHour:
                    lengthUnit = LengthUnit.Kilometers;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.FeetPerSecond:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Seconds;
                    return true;
                case TravelRateUnit.FeetPerMinute:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Minutes;
                    return true;
                case TravelRateUnit.FeetPerHour:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MilesPerHour:
                    lengthUnit = LengthUnit.Miles;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MetersPerMinute:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Minutes;
                    return true;
                case TravelRateUnit.NauticalMilesPerHour:
                    lengthUnit = LengthUnit.NauticalMiles;
                    timeUnit = TimeUnit.Hours;
                    return true;
            }
            lengthUnit = LengthUnit.Meters;
            timeUnit = TimeUnit.Hours;
            return false;
        }

        #endregion

        #region 调用方使用的其他名称

        // Callers reach the members above under these names as well; each forwards to its member.

        public static string[] A(UnitType unitType, UnitDisplayFilter filter, lxo form) => GetUnitNames(unitType, filter, (NameForm)form);

        public static string A(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string ToName(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string ToDescription(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string GetAbbreviation(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string GetUnitString(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string GetUnitSuffix(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string GetUnitsName(UnitType unitType, int index) => GetUnitName(unitType, index);

        public static string UnitTypeStrings(UnitType unitType, int index) => GetUnitName(unitType, index);

        /// <summary>
        /// The unit names of the unit type: every one (All), or those the display filter lets through
        /// (Filtered), as the units rows of the property grid list them.
        /// </summary>
        public static string[] UnitTypeStrings(UnitType unitType, UnitDisplayFilter filter, UnitListKind kind) => GetUnitNames(unitType, kind == UnitListKind.All ? null : filter);

        /// <summary>
        /// All passes no filter, but only the currency kinds ever use the filter, so for other
        /// kinds All and Filtered give the same list.
        /// </summary>
        public static string[] GetNames(UnitType unitType, UnitDisplayFilter filter, NameFilter kind) => GetUnitNames(unitType, kind == NameFilter.All ? null : filter);

        public static int A(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static int FromName(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static int GetUnitIndex(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static int GetUnitCode(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static int ParseUnit(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static int ParseUnitSubType(UnitType unitType, string name, bool requireKnown) => GetUnitId(unitType, name, requireKnown);

        public static bool A(UnitType unitType, int index, UnitFormat format, out double factor) => TryGetFactor(unitType, index, format, out factor);

        public static double A(UnitType unitType, int index, UnitFormat format, double value) => ConvertToBase(unitType, index, format, value);

        public static double ToBaseUnits(UnitType unitType, int index, UnitFormat format, double value) => ConvertToBase(unitType, index, format, value);

        /// <summary>
        /// For Time, the base unit is Hours, the row with factor 1. For any other kind, this
        /// converts to that kind's own index-0 unit.
        /// </summary>
        public static double ToHours(UnitType unitType, int index, UnitFormat format, double value) => ConvertToBase(unitType, index, format, value);

        public static double ConvertValue(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double ConvertTo(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double ConvertToDisplayUnits(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double ConvertToTarget(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double FromBase(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double FromBaseUnits(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static double FromHours(UnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(unitType, index, format, value);

        public static int A(int highId, int lowId) => PackUnitIds(highId, lowId);

        public static int Combine(int highId, int lowId) => PackUnitIds(highId, lowId);

        public static int CombineUnits(int highId, int lowId) => PackUnitIds(highId, lowId);

        public static int GetRateUnitCode(int highId, int lowId) => PackUnitIds(highId, lowId);

        public static int GetNumerator(int packed) => UnpackHighId(packed);

        public static int GetDenominator(int packed) => UnpackLowId(packed);

        public static UnitType A(UnitType unitType) => GetRateType(unitType);

        public static UnitType GetRateUnitType(UnitType unitType) => GetRateType(unitType);

        public static UnitType GetAccelerationUnitType(UnitType unitType) => GetSquaredType(unitType);

        public static bool A(LengthUnit lengthUnit, TimeUnit timeUnit, out TravelRateUnit travelRateUnit) => TryGetTravelRate(lengthUnit, timeUnit, out travelRateUnit);

        // The Gantt views pass the add-in API's unit kind; it is the model's kind under the same number.

        public static string GetUnitName(DorvetecUnitType unitType, int index) => GetUnitName(TransformScopes.UnitConverter.ToLocalUnitType(unitType), index);

        public static double ConvertFromBase(DorvetecUnitType unitType, int index, UnitFormat format, double value) => ConvertFromBase(TransformScopes.UnitConverter.ToLocalUnitType(unitType), index, format, value);

        #endregion

        /// <summary>
        /// Each kind's rows are contiguous and in index order, starting at the offsets above.
        /// Factor is the size of one unit in the kind's index-0 unit; for example, Feet per Minute
        /// is 0.3048 × 60 = 18.288 meters per hour. Labels serve both as the listed names and as
        /// the keys that GetUnitId matches.
        /// </summary>
        private static UnitEntry[] Units = new UnitEntry[]
        {
            new UnitEntry(UnitType.Time, 0, "Hours", 1.0),
            new UnitEntry(UnitType.Time, 1, "Minutes", 1.6666666666666666E-02),
            new UnitEntry(UnitType.Time, 2, "Seconds", 2.7777777777777779E-04),
            new UnitEntry(UnitType.Time, 3, "Days", 24.0),
            new UnitEntry(UnitType.Time, 4, "Weeks", 168.0),
            new UnitEntry(UnitType.Length, 0, "Meters", 1.0),
            new UnitEntry(UnitType.Length, 1, "Kilometers", 1000.0),
            new UnitEntry(UnitType.Length, 2, "Centimeters", 1.0E-02),
            new UnitEntry(UnitType.Length, 3, "Inches", 0.025400000000000002),
            new UnitEntry(UnitType.Length, 4, "Feet", 0.3048),
            new UnitEntry(UnitType.Length, 5, "Yards", 0.9144),
            new UnitEntry(UnitType.Length, 6, "Miles", 1609.344),
            new UnitEntry(UnitType.Length, 7, "Nautical Miles", 1852.0),
            new UnitEntry(UnitType.TravelRate, 0, "Meters per Hour", 1.0),
            new UnitEntry(UnitType.TravelRate, 1, "Meters per Second", 3600.0),
            new UnitEntry(UnitType.TravelRate, 2, "Kilometers per Hour", 1000.0),
            new UnitEntry(UnitType.TravelRate, 3, "Feet per Second", 1097.28),
            new UnitEntry(UnitType.TravelRate, 4, "Feet per Minute", 18.288),
            new UnitEntry(UnitType.TravelRate, 5, "Miles per Hour", 1609.344),
            new UnitEntry(UnitType.TravelRate, 6, "Meters per Minute", 60.0),
            new UnitEntry(UnitType.TravelRate, 7, "Feet per Hour", 0.3048),
            new UnitEntry(UnitType.TravelRate, 8, "Nautical Miles per Hour", 1852.0),
            new UnitEntry(UnitType.Volume, 0, "Cubic Meters", 1.0),
            new UnitEntry(UnitType.Volume, 1, "Cubic Centimeters", 1.0E-06),
            new UnitEntry(UnitType.Volume, 2, "Liters", 0.001),
            new UnitEntry(UnitType.Volume, 3, "Gallons", 0.00378541178),
            new UnitEntry(UnitType.Volume, 4, "Cubic Feet", 0.0283168),
            new UnitEntry(UnitType.Volume, 5, "Oil Barrels", 0.158987),
            new UnitEntry(UnitType.Weight, 0, "Kilograms", 1.0),
            new UnitEntry(UnitType.Weight, 1, "Grams", 0.001),
            new UnitEntry(UnitType.Weight, 2, "Pounds", 0.45359237),
            new UnitEntry(UnitType.Weight, 3, "Tons", 907.18474),
            new UnitEntry(UnitType.Weight, 4, "Metric Tons", 1000.0),
            new UnitEntry(UnitType.Weight, 5, "Long Tons", 1016.0469088000001),
            new UnitEntry(UnitType.Area, 0, "Square Meters", 1.0),
            new UnitEntry(UnitType.Area, 1, "Square Kilometers", 1000000.0),
            new UnitEntry(UnitType.Area, 2, "Square Centimeters", 0.0001),
            new UnitEntry(UnitType.Area, 3, "Square Inches", 0.0006451600000000001),
            new UnitEntry(UnitType.Area, 4, "Square Feet", 0.09290304),
            new UnitEntry(UnitType.Area, 5, "Square Yards", 0.83612736),
            new UnitEntry(UnitType.Area, 6, "Square Miles", 2589988.110336),
            new UnitEntry(UnitType.Area, 7, "Hectares", 10000.0),
            new UnitEntry(UnitType.Area, 8, "Acres", 4046.8564224)
        };

        /// <summary>
        /// Index is the unit's number within its kind, not its position in Units.
        /// </summary>
        private struct UnitEntry
        {
            internal readonly UnitType Kind;

            internal readonly int Index;

            internal readonly string Label;

            /// <summary>
            /// Factor is the multiplier into the kind's index-0 unit, which ConvertToBase
            /// multiplies by and ConvertFromBase divides by.
            /// </summary>
            internal readonly double Factor;

            internal UnitEntry(UnitType kind, int index, string label, double factor)
            {
                this.Kind = kind;
                this.Index = index;
                this.Label = label;
                this.Factor = factor;
            }
        }

        /// <summary>Which unit names a list gives: every one, or those the display filter lets through.</summary>
        public enum UnitListKind
        {
            All,
            Filtered
        }

        /// <summary>Which unit names a list gives: every one, or those the display filter lets through.</summary>
        public enum NameFilter
        {
            All,
            Filtered
        }

        /// <summary>
        /// Only the currency branch of GetUnitNames passes the form on.
        /// </summary>
        public enum NameForm
        {
            Singular,
            Plural
        }

        /// <summary>
        /// The name form under the name callers pass it by; the values keep NameForm's order.
        /// </summary>
        public enum lxo
        {
            eTW,
            eTw
        }
    }

    /// <summary>
    /// The currency units: the known currencies by their ISO codes, a currency's unit id its index
    /// among them (CurrencyConverter.GetCodes), its factor into the base currency from the
    /// project's conversions.
    /// </summary>
    internal static class CurrencyUnits
    {
        /// <summary>
        /// The codes the filter lets through (all with no filter); for a currency per time unit
        /// each code paired with each time unit ("USD per Hour"). A code has one form, so both
        /// name forms give the same names.
        /// </summary>
        public static IEnumerable<string> GetNames(UnitType unitType, Func<string, bool> filter, UnitConverter.NameForm form)
        {
            // A null filter keeps every code.
            IEnumerable<string> codes = global::App.Support2.CurrencyConverter.GetCodes().Where(code => filter == null || filter(code));
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                // ToList builds the names now, so the filter runs once here rather than on every
                // later enumeration.
                return codes.SelectMany(UnitConverter.GetPrefixedNames).ToList();
            }
            return codes.ToList();
        }

        public static global::App.Support2.CurrencyInfo Find(string name)
        {
            return global::App.Support2.CurrencyConverter.FindCurrency(name);
        }

        /// <summary>The unit id of a currency name (its code); -1 when not known.</summary>
        public static int GetIndex(string name)
        {
            return global::App.Support2.CurrencyConverter.IndexOf(name);
        }

        /// <summary>The code of a unit id; an empty string for an id that is not known.</summary>
        public static string GetName(int index)
        {
            IReadOnlyList<string> codes = global::App.Support2.CurrencyConverter.GetCodes();
            // Out-of-range ids, negative ones included, give string.Empty rather than throwing.
            return index >= 0 && index < codes.Count ? codes[index] : string.Empty;
        }

        /// <summary>
        /// The factor that converts an amount in the currency into the base currency: 1 for the
        /// base currency, else the project's conversion for the currency. False, with factor 1,
        /// when the project has no conversion for it.
        /// </summary>
        public static bool TryGetFactor(int index, UnitFormat format, out double factor)
        {
            factor = 1.0;
            if (index < 0)
            {
                return false;
            }
            if (index == global::App.Support2.CurrencyConverter.coT)
            {
                return true;
            }
            string code = GetName(index);
            // A null format or a null conversion list gives no conversion. The code match ignores
            // case.
            global::App.Support2.ICurrencyConversion conversion = format?.CurrencyConversions?.Conversions.Find(item => item.CurrencyInfo != null && string.Equals(item.CurrencyInfo.GetCode(), code, StringComparison.OrdinalIgnoreCase));
            if (conversion == null)
            {
                return false;
            }
            factor = conversion.ConversionFactor;
            return true;
        }

        /// <summary>
        /// The currencies the project offers in its unit lists: the default currency and the
        /// currencies chosen for conversion; every currency when the project has chosen none.
        /// </summary>
        public static Func<string, bool> GetFilterFunc(this UnitDisplayFilter filter)
        {
            global::App.Support2.ICurrencySettings settings = filter.CurrencyFilter;
            // With no conversion currencies chosen, the filter is null, and a null filter lets
            // every code through.
            if (settings == null || settings.ConversionCurrencies == null || !settings.ConversionCurrencies.Any())
            {
                return null;
            }
            // The predicate reads settings each time it runs, so it sees later changes to the
            // default currency or conversion list of that same settings object.
            return code => string.Equals(code, settings.DefaultCurrency, StringComparison.OrdinalIgnoreCase)
                || settings.ConversionCurrencies.Contains(code, StringComparer.OrdinalIgnoreCase);
        }
    }
}
