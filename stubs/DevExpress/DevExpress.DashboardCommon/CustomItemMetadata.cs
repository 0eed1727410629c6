// Stand-in for the dashboard library's custom item description (DevExpress.DashboardCommon.CustomItemMetadata and its
// attributes): the data slots a custom item offers, their values kept by name, and how the designer presents them.
using System;
using System.Collections.Generic;

namespace DevExpress.DashboardCommon
{
    public abstract class CustomItemMetadata
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected T GetPropertyValue<T>(string propertyName)
        {
            return values.TryGetValue(propertyName, out object value) ? (T)value : default;
        }

        protected void SetPropertyValue<T>(T value, string propertyName)
        {
            values[propertyName] = value;
        }
    }

    /// <summary>A data slot that takes a field to group by.</summary>
    public class Dimension
    {
        public string DataMember { get; set; } = string.Empty;
    }

    /// <summary>A data slot that takes a field to sum up.</summary>
    public class Measure
    {
        public string DataMember { get; set; } = string.Empty;
    }

    public enum DataSourceFieldType
    {
        Unknown, Text, Integer, Float, Double, Decimal, DateTime, Bool, Custom, DiscreteDate
    }

    public enum DateTimeGroupInterval
    {
        Year, Quarter, Month, Day, Hour, Minute, Second, DayOfYear, DayOfWeek, WeekOfYear, WeekOfMonth, MonthYear, QuarterYear,
        DayMonthYear, DateHour, DateHourMinute, DateHourMinuteSecond, None
    }

    public enum DefaultColoringMode
    {
        None,
        Hue
    }

    /// <summary>The resource name of the item's icon.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomItemImageAttribute : Attribute
    {
        public CustomItemImageAttribute(string resourceName) => ResourceName = resourceName;

        public string ResourceName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomItemDescriptionAttribute : Attribute
    {
        public CustomItemDescriptionAttribute(string description) => Description = description;

        public string Description { get; }
    }

    /// <summary>The slot's values can be used to filter other items.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SupportInteractivityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SupportColoringAttribute : Attribute
    {
        public SupportColoringAttribute(DefaultColoringMode mode) => Mode = mode;

        public DefaultColoringMode Mode { get; }
    }

    /// <summary>The text shown in an empty slot.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EmptyDataItemPlaceholderAttribute : Attribute
    {
        public EmptyDataItemPlaceholderAttribute(string text) => Text = text;

        public string Text { get; }
    }

    /// <summary>The field types the slot takes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SupportedDataTypesAttribute : Attribute
    {
        public SupportedDataTypesAttribute(params DataSourceFieldType[] types) => Types = types;

        public DataSourceFieldType[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultGroupIntervalAttribute : Attribute
    {
        public DefaultGroupIntervalAttribute(DateTimeGroupInterval interval) => Interval = interval;

        public DateTimeGroupInterval Interval { get; }
    }

    /// <summary>The custom item kinds a dashboard knows, by their metadata class.</summary>
    public class CustomItemMetadataTypeCollection
    {
        private readonly List<Type> types = new List<Type>();

        public void Register<T>() where T : CustomItemMetadata
        {
            if (!types.Contains(typeof(T)))
                types.Add(typeof(T));
        }

        internal Type Find(string name) => types.Find(t => t.Name == name || t.FullName == name);
    }

    /// <summary>Drivers that build data extracts, by name.</summary>
    public interface ICustomExtractDriver
    {
    }

    public static class ExtractDriverStorage
    {
        private static readonly Dictionary<string, ICustomExtractDriver> Drivers = new Dictionary<string, ICustomExtractDriver>();

        public static void RegisterCustomDriver(string name, ICustomExtractDriver driver)
        {
            Drivers[name] = driver;
        }
    }
}
