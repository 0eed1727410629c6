/*
 * Unit that holds a single time unit, settable through Time.
 */
namespace GalteZa
{
   public interface ITimeUnit : IUnitBase
    {
      TimeUnit Time { get; set; }
    }
}
