/*
 * Unit setting that holds a mass unit.
 */
namespace GalteZa
{
    public interface IMassUnit : IUnitBase
    {
        MassUnit Mass { get; set; }
    }
}
