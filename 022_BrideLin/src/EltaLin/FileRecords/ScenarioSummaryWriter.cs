/*
 * Writes binary scenario-summary records through a BinaryWriter supplied by internal code. Each
 * record holds the scenario name and the completed-replication count, then four count-prefixed
 * arrays (control values, response values, connector configurations and active table bindings),
 * and ends with the active flag. A reader has to consume the fields in exactly this order.
 */
using System;
using System.IO;
using BrideLin.DTO;

namespace EltaLin.FileRecords
{
	public struct ScenarioSummaryWriter : IDisposable
	{
		private readonly BinaryWriter _writer;

		internal ScenarioSummaryWriter(BinaryWriter writer)
		{
			_writer = writer;
		}

		public void WriteRecord(string scenarioName, int replicationsCompleted, 
			ExperimentRunScenarioControlValueDTO[] controlValues, 
			ExperimentRunScenarioResponseValueDTO[] responseValues,
			ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] connectorConfigs,
			ExperimentRunActiveTableBindingDTO[] activeTableBindings,
			Boolean isActive)
		{
			_writer.Write(scenarioName);			
			_writer.Write(replicationsCompleted);

			// A null array is written as a zero count, so a reader cannot tell it apart from an
			// empty array; null strings inside entries are written as empty strings.
			if (controlValues == null)
				_writer.Write(0);
			else
			{
				_writer.Write(controlValues.Length);
				for (int i = 0; i < controlValues.Length; i++)
				{
					_writer.Write(controlValues[i].Name ?? String.Empty);
					_writer.Write(controlValues[i].Value ?? String.Empty);
				}
			}

			if (responseValues == null)
				_writer.Write(0);
            else
			{
				_writer.Write(responseValues.Length);
				for (int i = 0; i < responseValues.Length; i++)
				{
					_writer.Write(responseValues[i].Name ?? String.Empty);
					_writer.Write(responseValues[i].Value);
					_writer.Write(responseValues[i].Description ?? String.Empty);

					// Each optional bound and the objective are written as a presence flag,
					// followed by the value only when it is present. For example, a missing lower
					// bound writes a single false, while a present one writes true and then its
					// value.
					if (!responseValues[i].LowerBound.HasValue)
						_writer.Write(false);
                    else
					{
						_writer.Write(true);
						_writer.Write(responseValues[i].LowerBound.Value);
					}

					if (!responseValues[i].UpperBound.HasValue)
						_writer.Write(false);
                    else
					{
						_writer.Write(true);
						_writer.Write(responseValues[i].UpperBound.Value);
					}

					if (!responseValues[i].Objective.HasValue)
						_writer.Write(false);
                    else
					{
						_writer.Write(true);
						_writer.Write(responseValues[i].Objective.Value);
					}					
				}
			}

			if (connectorConfigs == null)
				_writer.Write(0);
			else
			{
				_writer.Write(connectorConfigs.Length);
				for (int i = 0; i < connectorConfigs.Length; i++)
				{
					_writer.Write(connectorConfigs[i].DataConnectorName ?? String.Empty);
					_writer.Write(connectorConfigs[i].CurrentConfigurationName ?? String.Empty);
				}
			}

			if (activeTableBindings == null)
				_writer.Write(0);
			else
			{
				_writer.Write(activeTableBindings.Length);
				for (int i = 0; i < activeTableBindings.Length; i++)
				{
					_writer.Write(activeTableBindings[i].TableName ?? String.Empty);
					_writer.Write(activeTableBindings[i].ActiveBindingName ?? String.Empty);
				}
			}

			_writer.Write(isActive);
		}

		public void Dispose()
		{
			// Disposing the BinaryWriter also closes the stream it wraps, unless that writer was
			// built to leave the stream open.
			_writer.Dispose();
		}
	}
}
