using System.Collections.Generic;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// An experimentation add-in: it defines parameters on the experiment, its controls and responses, checks their values and gives the runner of the experiment.
	/// </summary>
	public interface IExperimentationAddIn
	{
		/// <summary>A message shown when the add-in is loaded, or null.</summary>
		string LoadTimeMessage { get; }
		/// <summary>Defines the experiment parameters.</summary>
		void Initialize(IExperimentationAddInInitializationContext context);
		/// <summary>Returns false, with a reason, to refuse a new parameter value.</summary>
		bool ExperimentParameterValueChanging(IExperiment experiment, IExperimentParameter parameter, string proposedValue, ref string failureReason);
		void ExperimentParameterValueChanged(IExperiment experiment, IExperimentParameter parameter);
		IEnumerable<string> GetExperimentParameterListValues(IExperiment experiment, IExperimentParameter parameter);
		void ControlAdded(IControlParametersDefinitionContext context);
		void ControlRemoved(IExperimentControl control);
		bool ControlValueChanging(IExperimentControl control, string proposedValue, ref string failureReason);
		void ControlValueChanged(IExperimentControl control);
		bool ControlParameterValueChanging(IExperimentControl control, IExperimentParameter parameter, string proposedValue, ref string failureReason);
		void ControlParameterValueChanged(IExperimentControl control, IExperimentParameter parameter);
		IEnumerable<string> GetControlParameterListValues(IExperimentControl control, IExperimentParameter parameter);
		void ResponseAdded(IResponseParametersDefinitionContext context);
		void ResponseRemoved(IExperimentResponse response);
		bool ResponseParameterValueChanging(IExperimentResponse response, IExperimentParameter parameter, string proposedValue, ref string failureReason);
		void ResponseParameterValueChanged(IExperimentResponse response, IExperimentParameter parameter);
		IEnumerable<string> GetResponseParameterListValues(IExperimentResponse response, IExperimentParameter parameter);
		/// <summary>Runs the experiment.</summary>
		IExperimentRunner ExperimentRunner { get; }
		/// <summary>Called when the add-in is no longer used by the experiment.</summary>
		void Terminate();
	}
}
