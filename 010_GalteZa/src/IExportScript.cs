/*
 * Export script with a settable name.
 */
namespace GalteZa
{
    public interface IExportScript
    {
        string Name { get; set; }
    }
}
