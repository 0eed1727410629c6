/*
 * Declares a registry of result factories. A struct pairs a key with a function that builds a
 * property definition from a string, the registry exposes a list of those pairs, and a lookup
 * returns string values under a container. The remaining types are enums for statistic fields,
 * time series, report scope, result levels, visibility and time direction.
 */
using System;
using System.Collections.Generic;
using ElementContainer = App.Facility.FacilityModel;

namespace Factories
{
    internal struct ResultFactory
    {
        public string FactoryKey;
        public Func<string, App.Model.PropertyDefinition> FactoryMethod;
    }

    internal enum StatisticField
    {
        Name = 0,
        Description = 1,
        Units = 2,
        Category = 3,
        Value = 4,
        Minimum = 5,
        Maximum = 6,
        Average = 7,
        Total = 8,
        Count = 9,
        Sum = 10,
        Variance = 11,
        Deviation = 12,
        Median = 13,
        Percentile = 14,
    }

    public enum TimeSeriesMode
    {
        Cumulative = 0,
        Periodic = 1,
    }

    public enum ReportScope
    {
        Local = 0,
        Global = 1,
    }

    /// <summary>
    /// Same shape as Func&lt;string, App.Model.PropertyDefinition&gt;, but the two delegate types do not convert
    /// to each other implicitly; wrap one in the other to pass it across.
    /// </summary>
    internal delegate App.Model.PropertyDefinition FactoryDelegate(string key);

    internal interface IFactoryRegistry
    {
        /// <summary>
        /// The mutable List itself is exposed, so callers can add or remove factories directly.
        /// </summary>
        List<ResultFactory> Factories { get; }
    }

    internal interface IValueLookup
    {
        string[] GetValuesUnder(ElementContainer container);
    }

    internal enum ResultLevel
    {
        Summary = 0,
        Detail = 1,
        Raw = 2,
    }

    public enum DisplayVisibility
    {
        Hidden = 0,
        Shown = 1,
    }

    public enum TimeDirection
    {
        Start = 0,
        End = 1,
    }
}
