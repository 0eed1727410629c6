/*
 * Unit setting that holds a length unit.
 */
namespace GalteZa
{
    public interface ILengthUnit : IUnitBase
    {
        LengthUnit Length { get; set; }
    }
}
