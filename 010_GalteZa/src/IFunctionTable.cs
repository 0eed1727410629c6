/*
 * Named function table with a description, holding X to Fx entries.
 */
namespace GalteZa
{
    public interface IFunctionTable
    {
        string Name { get; set; }
        string Description { get; set; }
        IFunctionTableEntries Entries { get; }
    }
}
