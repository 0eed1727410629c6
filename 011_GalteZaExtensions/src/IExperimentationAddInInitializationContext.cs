using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Lets an experimentation add-in define the parameters of its experiment.
	/// </summary>
	public interface IExperimentationAddInInitializationContext
	{
		IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue);
	}
}
