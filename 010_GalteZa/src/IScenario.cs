/*
 * One experiment scenario: active flag, required and completed replication counts, control and
 * response accessors, and value collections for controls, responses, constraints, table bindings
 * and data connector configurations.
 */
using System;

namespace GalteZa
{
	public interface IScenario
	{
		System.String Name { get; }
		Boolean Active { get; set; }
		Int32 ReplicationsRequired { get; set; }
		Int32 ReplicationsCompleted { get; }
		IExperiment Experiment { get; }

		Boolean SetControlValue(IExperimentControl iExperimentControl, System.String valueString);
		/// <summary>
		/// These getters report through their Boolean result and write the value into the ref
		/// argument, which C# requires the caller to initialise before the call.
		/// </summary>
		Boolean GetControlValue(IExperimentControl iExperimentControl, ref System.String valueString);

		Boolean GetResponseValue(IExperimentResponse iExperimentResponse, ref double responseValue);
		Boolean GetResponseValueForReplication(IExperimentResponse iExperimentResponse, Int32 replicationNumber, ref double responseValue);

		IControlValues ControlValues { get; }
		IResponseValues ResponseValues { get; }
		IConstraintValues ConstraintValues { get; }
		ITableBindingValues TableBindingValues { get; }
		IDataConnectorConfigurationValues DataConnectorConfigurationValues { get; }

		/// <summary>
		/// Returns a single Boolean over all of the scenario's constraints.
		/// </summary>
		Boolean SatisfiesAllConstraints();
	}
}
