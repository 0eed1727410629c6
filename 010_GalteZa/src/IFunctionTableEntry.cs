/*
 * One point of a function table that pairs an X value with Fx.
 */
namespace GalteZa
{
    public interface IFunctionTableEntry
    {
        double X { get; set; }
        double Fx { get; set; }
    }
}
