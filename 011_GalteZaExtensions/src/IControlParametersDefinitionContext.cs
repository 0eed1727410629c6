using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Lets an experimentation add-in define the parameters of a new control.
	/// </summary>
	public interface IControlParametersDefinitionContext
	{
		IExperimentControl Control { get; }
		IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue);
	}
}
