/*
 * Keeps the recorded values of one input parameter for one experiment scenario, each paired with a
 * replication number, and saves and loads them as an Observations XML element. ReadScenario
 * matches the Scenario attribute to an experiment scenario by instance name and builds the object.
 * DeserializeObservation then feeds each Observation child through DeserializeSample into
 * AddObservation. InputUncertaintyResult is the immutable value that
 * InputUncertaintyAnalysis.Analyze returns: either NaN with a message, or an uncertainty with
 * per-parameter entries.
 */
#region Using directives

using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using AddInLoader;
using App.Experimentation;
using Csv;
using Parsing;

#endregion

namespace App.Diagnostics
{
	/// <summary>
	/// This class holds a list of observations (each being value and replication index) for
	/// a given scenario and input parameter.
	/// </summary>
	internal class ScenarioObservations
	{
		/// <summary>
		/// Constructor
		/// </summary>
		internal ScenarioObservations(ExperimentScenario scenario, string inputParameter, int scenarioIndex)
		{
			Scenario = scenario;
			m_inputParameter = inputParameter;
			m_scenarioIndex = scenarioIndex;
		}

		public string GetInputParameter()
		{
			return m_inputParameter;
		}

		public int GetScenarioIndex()
		{
			return m_scenarioIndex;
		}

		public List<ObservationRecord> GetObservations()
		{
			return m_observations;
		}

		internal void AddObservation(double value, int replicationNumber)
		{
			// Records are kept in call order. -1 is the replication number used when none was
			// recorded.
			m_observations.Add(new ObservationRecord(value, replicationNumber));
		}

		public void WriteXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(ObservationsElement);

			XmlHelper.WriteAttribute(xmlWriter, "Scenario", Scenario.InstanceName);
			XmlHelper.WriteAttribute(xmlWriter, "InputParameter", this.GetInputParameter());

			foreach (var observation in m_observations)
			{
				xmlWriter.WriteStartElement("Observation");

				// Value is written with the invariant culture so the decimal separator does not
				// depend on the machine's locale.
				XmlHelper.WriteAttribute(xmlWriter, "Value", observation.GetValue().ToString(CultureInfo.InvariantCulture));

				// RepNum is left out for -1, and DeserializeObservationInternal restores -1 when
				// it is missing.
				if (observation.GetReplication() != -1)
					XmlHelper.WriteNonDefaultAttribute(xmlWriter, "RepNum", observation.GetReplication(), -1);

				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		private void DeserializeObservation(XmlReader xmlReader)
		{
			XmlHelper.ReadElement(xmlReader, ObservationsElement, null, new XmlHelper.ElementHandler(DeserializeSample));
		}

		/// <summary>
		/// Creates the observations from XML by deserializing.  This function
		/// will control the reading of the xmlReader cursor, it assumes that the cursor starts at
		/// the beginning of the element (i.e., IsStartElement must be true).
		/// </summary>
		public static ScenarioObservations ReadScenario(XmlReader xmlReader, Experiment2 projectMap)
		{
			// Returns null without moving the reader when the element name differs or no
			// scenario's instance name matches. A missing InputParameter attribute leaves the
			// parameter null.
			if (xmlReader.Name == ObservationsElement)
			{
				string scenarioId = xmlReader.GetAttribute("Scenario");
				string inputParameter = xmlReader.GetAttribute("InputParameter");

				ExperimentScenario scenario = null;
				int scenarioIndex = 0;
				for (int i = 0; i < projectMap.GetScenarios().Count; ++i)
				{
					ExperimentScenario nextScenario = (projectMap.GetScenarios()[i] as ExperimentScenario);

					if ((!NameComparer.AreEqual(nextScenario.InstanceName, scenarioId)) == false)
					{
						scenario = nextScenario;
						scenarioIndex = i;
						break;
					}
				}

				if (scenario != null)
				{
					var sampleList = new ScenarioObservations(scenario, inputParameter, scenarioIndex);
					sampleList.DeserializeObservation(xmlReader);
					return sampleList;
				}
			}

			return null;
		}

		private bool DeserializeSample(XmlReader xmlReader)
		{
			return XmlHelper.ReadElement(xmlReader, "Observation", new XmlHelper.ElementReadAction(DeserializeObservationInternal), null);
		}

		private void DeserializeObservationInternal(XmlReader xmlReader)
		{
			// A missing Value becomes NaN here, unlike BootstrapEntry observations, where it
			// becomes zero.
			double observation = double.NaN;
			XmlHelper.ReadAttribute(xmlReader, "Value", (double d) => observation = d);

			int replicationNumber = -1;
			XmlHelper.ReadAttribute(xmlReader, "RepNum", (int i) => replicationNumber = i);

			AddObservation(observation, replicationNumber);
		}

		private readonly string m_inputParameter;
		private readonly List<ObservationRecord> m_observations = new List<ObservationRecord>();
		public readonly ExperimentScenario Scenario;
		/// <summary>
		/// Position of the matched scenario in the experiment's scenario list.
		/// </summary>
		private int m_scenarioIndex;

		private const string ObservationsElement = "Observations";
	}

	/// <summary>
	/// Analyze fills InputParameterName with the response name it analyzed. When the analysis
	/// cannot run, Message is set and Entries is null; otherwise Message is null and Entries holds
	/// one row per input parameter.
	/// </summary>
	internal struct InputUncertaintyResult
	{
		public readonly double Uncertainty;
		public readonly string InputParameterName;
		public readonly string Message;
		public readonly Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry[] Entries;

		public InputUncertaintyResult(double uncertainty, string inputParameterName, string message, Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry[] entries)
		{
			Uncertainty = uncertainty;
			InputParameterName = inputParameterName;
			Message = message;
			Entries = entries;
		}
	}

}
