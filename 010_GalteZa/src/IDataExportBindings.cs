/*
 * Named collection of export bindings, one of which is set as active.
 */
namespace GalteZa
{
    public interface IDataExportBindings : INamedDorvetecCollection<IDataExportBinding>
    {
        IDataExportBinding ActiveExportBinding { get; set; }
    }
}
