/*
 * Flow rate unit built from a volume unit and a time unit.
 */
namespace GalteZa
{
   public interface IVolumeFlowRateUnit : IUnitBase
    {
      VolumeUnit Volume { get; set; }
      TimeUnit Time { get; set; }
    }
}
