/*
 * Named scenario collection that can create and remove scenarios; CreateScenario is obsolete in
 * favour of the inherited Create overloads.
 */
using System;

namespace GalteZa
{
	public interface IScenarios : INamedDorvetecCollection<IScenario>, INamedMutableDorvetecCollection<IScenario> 
	{
    [Obsolete("Use Create() or Create(string name) instead.")]
    IScenario CreateScenario(String Name);
  }
}
