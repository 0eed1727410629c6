using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Lets an experimentation add-in define the parameters of a new response.
	/// </summary>
	public interface IResponseParametersDefinitionContext
	{
		IExperimentResponse Response { get; }
		IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue);
	}
}
