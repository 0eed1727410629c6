/*
 * Lists the units an area can be expressed in, from square meters to acres.
 */
namespace GalteZa
{
    public enum AreaUnit
    {
        SquareMeters,
        SquareKilometers,
        SquareCentimeters,
        SquareInches,
        SquareFeet,
        SquareYards,
        SquareMiles,
        Hectares,
        Acres
    }
}
