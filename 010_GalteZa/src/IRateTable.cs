/*
 * Rate table defined by an interval size with its time unit, a number of intervals, and the
 * intervals that hold the rates.
 */
namespace GalteZa
{
  public interface IRateTable
  {
    string Name { get; set; }
    double IntervalSize { get; set; }
    TimeUnit IntervalSizeUnit { get; set; }
    int NumberOfIntervals { get; set; }   
    IRateTableIntervals Intervals { get; }
  }
}
