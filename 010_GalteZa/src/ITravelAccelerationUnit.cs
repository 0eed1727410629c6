/*
 * Acceleration unit built from a length unit and a time unit.
 */
namespace GalteZa
{
   public interface ITravelAccelerationUnit : IUnitBase
    {
      LengthUnit Length { get; set; }

      TimeUnit Time { get; set; }
    }
}
