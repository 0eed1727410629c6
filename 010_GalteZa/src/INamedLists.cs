/*
 * Named, mutable collection of lists; each Add method creates a list of one kind (string, object,
 * node or transporter) under the given name.
 */
using System;

namespace GalteZa
{
  public interface INamedLists : INamedDorvetecCollection<INamedList>, IMutableDorvetecCollection<INamedList>
  {
    INamedList AddStringList(String Name);
    INamedList AddObjectList(String Name);
    INamedList AddNodeList(String Name);
    INamedList AddTransporterList(String Name);
  }
}
