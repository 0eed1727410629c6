/*
 * Import script with a settable name.
 */
namespace GalteZa
{
    public interface IImportScript
    {
        string Name { get; set; }
    }
}
