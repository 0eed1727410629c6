/*
 * Named collection of import bindings with a settable active binding.
 */
namespace GalteZa
{
  public interface ITableImportBindings : INamedDorvetecCollection<ITableImportBinding>
  {
    ITableImportBinding ActiveImportBinding { get; set; }
  }
}
