/*
 * Summary statistic for one scenario result row: object, data source, time period, category,
 * statistic type and item, with average, minimum, maximum, half width and standard deviation.
 */
namespace GalteZa
{
  public interface IScenarioResult
  {
    string ObjectType { get; }
    string ObjectName { get; }
    string DataSource { get; }
    string TimePeriod { get; }
    string StatisticCategory { get; }
    string StatisticType { get; }
    string DataItem { get; }

    double Average { get; }
    double Minimum { get; }
    double Maximum { get; }
    double HalfWidth { get; }
    double StandardDeviation { get; }
  }
}
