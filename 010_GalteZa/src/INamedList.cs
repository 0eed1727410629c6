/*
 * A named list with an editable description, its rows, and a membership test by name.
 */
namespace GalteZa
{
  public interface INamedList
  {
    string Name { get; }
    string Description { get; set; }
    IRows Rows { get; }
    bool Contains(string name);
  }
}
