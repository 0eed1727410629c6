/*
 * Unit that holds one value from the VolumeUnit enumeration.
 */
namespace GalteZa
{
   public interface IVolumeUnit : IUnitBase
    {
      VolumeUnit Volume { get; set; }
    }
}
