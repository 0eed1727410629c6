/*
 * Mutable object dimensions whose public Length, Width and Height fields can be set by the
 * constructor or directly.
 */
namespace GalteZa
{
    public struct FacilitySize
    {
        public FacilitySize(double length, double width, double height)
        {
            this.Length = length;
            this.Width = width;
            this.Height = height;
        }

        public double Length;
        public double Width;
        public double Height;
    }
}
