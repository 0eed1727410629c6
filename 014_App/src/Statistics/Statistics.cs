/*
 * Declares the contracts for statistics. An archive factory creates a named archive with a
 * capacity, and a provider returns data source info by name as a plain struct of type, object,
 * source and category strings. A settings interface exposes unit choices, a confidence level and
 * unit conversions. The remaining enums name statistics scope, replication status, unit system and
 * series kind.
 */
using Numeric;

namespace Statistics
{
    internal interface IArchiveFactory
    {
        App.Expressions3.IStatisticsArchive CreateArchive(string name, int capacity);
    }

    public interface IStatisticsSourceProvider
    {
        DataSourceInfo GetStatisticsDataSourceInfo(string name);
    }

    internal enum StatisticsScope
    {
        Model = 0,
        Experiment = 1,
        Scenario = 2,
    }

    public enum ReplicationStatus
    {
        Pending = 0,
        Running = 1,
        Done = 2,
    }

    internal enum UnitSystem
    {
        Metric = 0,
        Imperial = 1,
    }

    internal interface IStatisticsSettings
    {
        int GetUnitsFor(Dorvetec.DorvetecEnums.UnitType unitType);
        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel { get; }
        AutoCompleteProviders.UnitConversionsSet UnitConversions { get; }
    }

    public struct DataSourceInfo
    {
        public string TypeName;
        public string ObjectName;
        public string DataSource;
        public string Category;
    }

    public enum SeriesKind
    {
        Bar = 0,
        Line = 1,
    }
}
