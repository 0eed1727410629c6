/*
 * A geometry type and colour with a ByteBuffer held by value, whose array is shared when the
 * struct is copied.
 */
namespace App.ResourceLocations
{
    struct GeometryRecord
    {
        public AldaLix.GeometryType Geometry;
        public AldaLix.ColourValue Colour;
        public ByteBuffer Data;
    }
}
