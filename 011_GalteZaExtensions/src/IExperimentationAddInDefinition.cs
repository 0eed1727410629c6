using System;
using System.Drawing;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines an experimentation add-in, created for each experiment that uses it.
	/// </summary>
	public interface IExperimentationAddInDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		IExperimentationAddIn CreateExperimentationAddIn(IExperiment experiment);
	}
}
