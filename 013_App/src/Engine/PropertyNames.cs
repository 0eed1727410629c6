/*
 * Declares the fixed name strings for built-in properties and functions, such as row lookups,
 * time-indexed values, schedule values and value statistics. The fields are static readonly rather
 * than const, so callers read the values from this class at run time instead of having them copied
 * into their own compiled code. Each field name is its string value followed by "Name".
 */
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using App.Model;

namespace Engine
{
  internal static class PropertyNames
  {
    public static readonly string NothingName = "Nothing";
    public static readonly string AvailableRowCountName = "AvailableRowCount";
    public static readonly string RandomRowName = "RandomRow";
    public static readonly string RowForKeyName = "RowForKey";
    public static readonly string ColumnForNameName = "ColumnForName";
    /// <summary>
    /// The four time-indexed names share the "TimeIndexed" prefix and differ only in their suffix.
    /// </summary>
    public static readonly string TimeIndexedRowName = "TimeIndexedRow";
    public static readonly string TimeIndexedValueName = "TimeIndexedValue";
    public static readonly string TimeIndexedIntervalName = "TimeIndexedInterval";
    public static readonly string TimeIndexedOffsetName = "TimeIndexedOffset";
    public static readonly string FunctionName = "Function";
    public static readonly string ListName = "List";
    /// <summary>
    /// The doubled suffix follows the naming pattern: the value is "Name", and "Name" is appended
    /// to it.
    /// </summary>
    public static readonly string NameName = "Name";
    public static readonly string IsDefinedName = "IsDefined";
    public static readonly string HasValueName = "HasValue";
    public static readonly string IsName = "Is";
    public static readonly string ColorName = "Color";
    public static readonly string ScheduleName = "Schedule";
    public static readonly string ValueName = "Value";
    public static readonly string NextValueName = "NextValue";
    public static readonly string TimeOfNextValueName = "TimeOfNextValue";
    public static readonly string TimeUntilNextValueName = "TimeUntilNextValue";
    /// <summary>
    /// Average, minimum, maximum and random value names form one group; the next-value names above
    /// form another.
    /// </summary>
    public static readonly string AverageValueName = "AverageValue";
    public static readonly string MinimumValueName = "MinimumValue";
    public static readonly string MaximumValueName = "MaximumValue";
    public static readonly string RandomValueName = "RandomValue";
    public static readonly string MatrixName = "Matrix";
  }
}
