/*
 * Default index value, held as a string, for one dimension of a state reference.
 */
namespace GalteZa
{
  public interface IStatePropertyDefaultIndex
  {
    int Dimension { get; }
    string DefaultIndexValue { get; set; }
  }
}
