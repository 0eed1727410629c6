/*
 * Stores a fixed set of bootstrap samples for one experiment scenario and turns them into an input
 * uncertainty estimate for a response. Each BootstrapEntry keeps its replication observations per
 * response, plus a collector of per-parameter moments. Analyze regresses the per-bootstrap
 * response means on the standardized first and second moments of every input parameter. It then
 * combines the fitted coefficients with each parameter's InputParameterInfo moments to get
 * variance contributions. All three types save to and load from nested XML elements, with
 * ReadAnalysis driving the read. Analyze needs entries and infos filled first, either by
 * ReadAnalysis or through GetEntries and SetInputParameterInfos.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using AddInContexts;
using App.Experimentation;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueStore = App.Diagnostics.ParameterItem;

#endregion

namespace App.Diagnostics
{
	/// <summary>
	/// Name, sample count and moments of one input parameter's data. Analyze uses them as the
	/// weights and divisors of each parameter's variance contribution.
	/// </summary>
	internal struct InputParameterInfo
	{
		public readonly string Name;
		public readonly int SampleCount;
		public readonly SampleMoments Moments;

		private const string InfoElement = "InputParameterInfo";

		public InputParameterInfo(string name, int sampleCount, SampleMoments moments)
		{
			Name = name;
			SampleCount = sampleCount;
			Moments = moments;
		}

		/// <summary>
		/// Writes one InputParameterInfo element. The sample count and each moment are omitted when
		/// zero, and the zero defaults in TryReadXml restore them on read.
		/// </summary>
		public void WriteXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(InfoElement);

			XmlHelper.WriteStringAttribute(xmlWriter, "Name", Name);
			XmlHelper.WriteNonDefaultAttribute(xmlWriter, "NumberOfSamples", SampleCount, 0);
			// The three moments are written in order under the SecondMoment, ThirdMoment and
			// FourthMoment attribute names. TryReadXml reads those same names and passes them in
			// that order to the SampleMoments constructor.
			XmlHelper.WriteNonDefaultAttribute(xmlWriter, "SecondMoment", Moments.FirstMoment, 0.0);
			XmlHelper.WriteNonDefaultAttribute(xmlWriter, "ThirdMoment", Moments.SecondMoment, 0.0);
			XmlHelper.WriteNonDefaultAttribute(xmlWriter, "FourthMoment", Moments.ThirdMoment, 0.0);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Returns false with a default info when the reader is not on an InputParameterInfo
		/// element or when XmlHelper.ReadElement reports failure. Otherwise it builds the info from
		/// whatever attributes were found, leaving Name null if that attribute was absent.
		/// </summary>
		public static bool TryReadXml(XmlReader xmlReader, out InputParameterInfo info)
		{
			XmlReader reader = xmlReader;
			if (reader.Name == InfoElement)
			{
				string name = null;
				int samples = 0;
				double secondMoment = 0.0;
				double thirdMoment = 0.0;
				double fourthMoment = 0.0;

				if (XmlHelper.ReadElement(reader, InfoElement, delegate (XmlReader attributeReader)
				{
					XmlHelper.ReadAttribute(reader, "Name", delegate (string value)
					{
						name = value;
					});

					XmlHelper.ReadAttribute(reader, "NumberOfSamples", delegate (int value)
					{
						samples = value;
					});

					XmlHelper.ReadAttribute(reader, "SecondMoment", delegate (double value)
					{
						secondMoment = value;
					});

					XmlHelper.ReadAttribute(reader, "ThirdMoment", delegate (double value)
					{
						thirdMoment = value;
					});

					XmlHelper.ReadAttribute(reader, "FourthMoment", delegate (double value)
					{
						fourthMoment = value;
					});
				}, null))
				{
					info = new InputParameterInfo(name, samples, new SampleMoments(secondMoment, thirdMoment, fourthMoment));
					return true;
				}
			}

			info = default(InputParameterInfo);
			return false;
		}
	}

	/// <summary>
	/// This class holds a set of upfront bootstrap samples for input uncertainty analysis for a given scenario.
	/// </summary>
	internal class InputUncertaintyAnalysis
	{
		/// <summary>
		/// Constructor
		/// </summary>
		internal InputUncertaintyAnalysis(ExperimentScenario scenario, int scenarioIndex)
		{
			// Entries start empty and m_selectedBootstrap stays at -1 until ReadContent completes
			// successfully.
			Scenario = scenario;
			m_scenarioIndex = scenarioIndex;
		}

		public int GetReplicationsPerBootstrap()
		{
			return m_replicationsPerBootstrap;
		}

		public void SetReplicationsPerBootstrap(int value)
		{
			m_replicationsPerBootstrap = value;
		}

		public InputParameterInfo[] GetInputParameterInfos()
		{
			return m_inputParameterInfos;
		}

		public void SetInputParameterInfos(InputParameterInfo[] value)
		{
			m_inputParameterInfos = value;
		}

		public int GetSelectedBootstrap()
		{
			return m_selectedBootstrap;
		}

		public void SetSelectedBootstrap(int value)
		{
			m_selectedBootstrap = value;
		}

		public int GetScenarioIndex()
		{
			return m_scenarioIndex;
		}

		/// <summary>
		/// Returns the live list, so entries added by a caller are the ones Analyze and WriteXml
		/// see.
		/// </summary>
		public List<BootstrapEntry> GetEntries()
		{
			return m_entries;
		}

		/// <summary>
		/// Mean of the first moment for the given input parameter.
		/// </summary>
		public double MeanFirstMoment(string parameterName)
		{
			// Averages each entry's collector FirstMoment for the parameter. With no entries this
			// is 0.0 divided by 0, which gives NaN.
			return m_entries.Sum(delegate (BootstrapEntry entry)
				{
					return entry.GetCollector().FirstMoment(parameterName);
				}) / m_entries.Count;
		}

		/// <summary>
		/// Mean of the second moment for the given input parameter.
		/// </summary>
		public double MeanSecondMoment(string parameterName)
		{
			return m_entries.Sum(delegate (BootstrapEntry entry)
				{
					return entry.GetCollector().SecondMoment(parameterName);
				}) / m_entries.Count;
		}

		/// <summary>
		/// Sum of the squared first moments for the given input parameter.
		/// </summary>
		public double TotalFirstMoment(string parameterName)
		{
			// This is the raw sum of squares, not divided by the count. SampleStandardDeviation
			// divides it later.
			return m_entries.Sum(delegate (BootstrapEntry entry)
				{
					return entry.GetCollector().FirstMoment(parameterName) * entry.GetCollector().FirstMoment(parameterName);
				});
		}

		/// <summary>
		/// Sum of the squared second moments for the given input parameter.
		/// </summary>
		public double TotalSecondMoment(string parameterName)
		{
			return m_entries.Sum(delegate (BootstrapEntry entry)
				{
					return entry.GetCollector().SecondMoment(parameterName) * entry.GetCollector().SecondMoment(parameterName);
				});
		}

		/// <summary>
		/// Uses the one-pass form: mean of squares minus squared mean, scaled by count/(count-1)
		/// for the sample estimate. For first moments 2 and 4: sumOfSquares is 20 and mean is 3, so
		/// (10 - 9) * 2 / 1 = 2 and the result is sqrt(2). With a single entry the divisor is zero
		/// and the result is NaN.
		/// </summary>
		public double SampleStandardDeviation(string parameterName)
		{
			double sumOfSquares = TotalFirstMoment(parameterName);
			double mean = MeanFirstMoment(parameterName);
			int count = m_entries.Count;

			// This is really standard deviation
			return System.Math.Sqrt((sumOfSquares / count - mean * mean) * count / (count - 1.0));
		}

		/// <summary>
		/// Same computation over second moments. count - 1 is integer arithmetic here, but the
		/// division is still floating point because the left operand is a double.
		/// </summary>
		public double SampleStandardDeviationOfSecond(string parameterName)
		{
			double sumOfSquares = TotalSecondMoment(parameterName);
			double mean = MeanSecondMoment(parameterName);
			int count = m_entries.Count;

			// This is really standard deviation
			return System.Math.Sqrt((sumOfSquares / count - mean * mean) * count / (count - 1));
		}

		/// <summary>
		/// Standardized first moment of the given entry for the given input parameter.
		/// </summary>
		public double StandardScoreFirst(BootstrapEntry entry, string parameterName)
		{
			// Each call recomputes the mean and deviation over all entries, so Analyze repeats
			// that work for every entry it scores. A zero deviation, as when every entry has the
			// same moment, makes the score infinite or NaN.
			double value = entry.GetCollector().FirstMoment(parameterName);
			double mean = MeanFirstMoment(parameterName);
			double deviation = SampleStandardDeviation(parameterName);

			return (value - mean) / deviation;
		}

		/// <summary>
		/// Standardized second moment of the given entry for the given input parameter.
		/// </summary>
		public double StandardScoreSecond(BootstrapEntry entry, string parameterName)
		{
			double value = entry.GetCollector().SecondMoment(parameterName);
			double mean = MeanSecondMoment(parameterName);
			double deviation = SampleStandardDeviationOfSecond(parameterName);

			return (value - mean) / deviation;
		}

		internal InputUncertaintyResult Analyze(
			string responseName
			)
		{
			// When there are no bootstraps or no input parameter infos, returns a NaN result with
			// a message naming the scenario instead of fitting.
			if (m_entries.Count == 0 || GetInputParameterInfos() == null || GetInputParameterInfos().Length == 0)
			{
				string message = string.Format(ResourceStrings.NoInputUncertaintyBootstraps(), Scenario.InstanceName);
				return new InputUncertaintyResult(double.NaN, responseName, message, null);
			}

			// Every bootstrap must hold exactly the configured number of replications for this
			// response. An entry lacking the response counts as zero values, so it fails this
			// check unless the configured count is zero.
			if (m_entries.Any(delegate (BootstrapEntry entry)
				{
					return entry.CountValues(responseName) != GetReplicationsPerBootstrap();
				}))
			{
				string message = string.Format(ResourceStrings.InputUncertaintyReplicationMismatch(), Scenario.InstanceName);
				return new InputUncertaintyResult(double.NaN, responseName, message, null);
			}

			int entryCount = m_entries.Count;
			int replicationsRequired = Scenario.ReplicationsRequired;
			int parameterCount = GetInputParameterInfos().Length;

			double[] firstDeviations = new double[parameterCount];
			double[] secondDeviations = new double[parameterCount];
			// One response mean per bootstrap, in entry order, so row i of the design must
			// describe m_entries[i].
			double[] responseMeans = m_entries.Select(delegate (BootstrapEntry entry)
			{
				return entry.MeanValue(responseName);
			}).ToArray();

			// The design matrix is stored column by column with entryCount rows. Column 0 is all
			// ones; parameter j uses column 2j+1 for its standardized first moment and 2j+2 for
			// its standardized second moment. With 2 parameters and 5 entries the array holds 25
			// values, and parameter 1's second-moment column starts at index 20.
			double[] design = new double[(2 * parameterCount + 1) * entryCount];
			for (int i = 0; i < entryCount; ++i)
				design[i] = 1;
			for (int j = 0; j < GetInputParameterInfos().Length; ++j)
			{
				string parameterName = GetInputParameterInfos()[j].Name;
				// The deviations are kept so the coefficients of the standardized columns can be
				// brought back to the scale of the raw moments below.
				firstDeviations[j] = SampleStandardDeviation(parameterName);
				secondDeviations[j] = SampleStandardDeviationOfSecond(parameterName);

				for (int i = 0; i < entryCount; ++i)
				{
					design[(2 * j + 1) * entryCount + i] = StandardScoreFirst(m_entries[i], parameterName);
					design[(2 * j + 2) * entryCount + i] = StandardScoreSecond(m_entries[i], parameterName);
				}
			}

			LinearSolver.LinearFitResult fit = default(LinearSolver.LinearFitResult);
			// The coefficients are read below at the same column positions used in the design,
			// with index 0 belonging to the column of ones.
			LinearSolver.Fit(responseMeans, design, out fit);

			double totalVariance = 0.0;

			// bestIndex starts at the first parameter; the entry it ends on supplies the benefit
			// all others are divided by after the loop.
			int bestIndex = 0;

			var results = new List<Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry>();

			for (int p = 0; p < parameterCount; ++p)
			{
				InputParameterInfo info = GetInputParameterInfos()[p];

				double firstCoefficient = fit.Coefficients[2 * p + 1];
				double secondCoefficient = fit.Coefficients[2 * p + 2];

				// Each contribution is a quadratic form in the two coefficients, each divided by
				// its matching deviation. The weights are FirstMoment for the first term,
				// ThirdMoment minus FirstMoment squared for the second, and SecondMoment for the
				// cross term, all divided by SampleCount.
				double contribution = firstCoefficient * firstCoefficient * info.Moments.FirstMoment / (info.SampleCount * firstDeviations[p] * firstDeviations[p])
					+ secondCoefficient * secondCoefficient * (info.Moments.ThirdMoment - info.Moments.FirstMoment * info.Moments.FirstMoment) / (info.SampleCount * secondDeviations[p] * secondDeviations[p])
					+ 2.0 * firstCoefficient * secondCoefficient * info.Moments.SecondMoment / (info.SampleCount * firstDeviations[p] * secondDeviations[p]);
				totalVariance += contribution;
				// Stored as the sensitivity argument, which BenefitOfAdditionalSamples negates
				// back to contribution over SampleCount. For example, contribution 0.6 with 30
				// samples reads as benefit 0.02.
				double sensitivity = -contribution / info.SampleCount;

				results.Add(new Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry(info.Name, contribution, sensitivity));
				if (results[bestIndex].BenefitOfAdditionalSamples > sensitivity)
					bestIndex = p;
			}

			// Rebuilds each entry with its contribution as a share of totalVariance, so
			// contributions 3 and 1 become 0.75 and 0.25. Its benefit divided by bestBenefit is
			// passed as the new sensitivity argument.
			double bestBenefit = results[bestIndex].BenefitOfAdditionalSamples;
			for (int i = 0; i < parameterCount; ++i)
			{
				Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry writeEntry = results[i];
				results[i] = new Dorvetec.Experimentation.ExperimentInputUncertaintyAnalysisResultEntry(
					writeEntry.InputParameterName, writeEntry.ContributionToUncertainty / totalVariance,
					writeEntry.BenefitOfAdditionalSamples / bestBenefit);
			}

			// Scales the summed variance by the ratio of required replications to replications per
			// bootstrap (10 over 5 doubles it), then divides its square root by the fit's standard
			// error.
			double relativeError = System.Math.Sqrt(totalVariance * replicationsRequired / GetReplicationsPerBootstrap()) / fit.StandardError;

			// Reports sqrt(1 + r²): a relative error of 0.75 gives 1.25, and zero input variance
			// gives exactly 1.
			return new InputUncertaintyResult(System.Math.Sqrt(1 + relativeError * relativeError),
				responseName, null, results.ToArray());
		}

		/// <summary>
		/// Writes the scenario by instance name, which ReadAnalysis uses to find it again. The
		/// replication count is dropped when zero, and the infos element appears only when infos
		/// are set. The entries element is always written, possibly empty, and the selected
		/// bootstrap is not saved.
		/// </summary>
		public void WriteXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(AnalysisElement);

			XmlHelper.WriteAttribute(xmlWriter, "Scenario", Scenario.InstanceName);
			XmlHelper.WriteNonDefaultAttribute(xmlWriter, "ReplicationsPerBootstrap", this.GetReplicationsPerBootstrap(), 0);
			if (GetInputParameterInfos() != null)
			{
				xmlWriter.WriteStartElement(InfosElement);

				foreach (InputParameterInfo info in GetInputParameterInfos())
				{
					info.WriteXml(xmlWriter);
				}

				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteStartElement(EntriesElement);

			// Write out the samples.
			foreach (BootstrapEntry entry in m_entries)
			{
				entry.WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Reads the ReplicationsPerBootstrap attribute, then accepts InputParameterInfos and
		/// BootstrapEntries children; any other child makes the child handler return false. Entries
		/// are appended to m_entries as they are read. The infos array and the selected bootstrap
		/// of 0 are set only when the whole element reads successfully.
		/// </summary>
		private void ReadContent(XmlReader xmlReader, string primaryResponseName)
		{
			var infos = new List<InputParameterInfo>();

			// Read out the samples.
			if (XmlHelper.ReadElement(xmlReader, AnalysisElement, delegate (XmlReader reader)
				{
					XmlHelper.ReadAttribute(reader, "ReplicationsPerBootstrap", delegate (int value)
					{
						SetReplicationsPerBootstrap(value);
					});
				},
				delegate (XmlReader reader)
				{
					if (XmlHelper.ReadElement(reader, InfosElement, null, delegate (XmlReader infoReader)
						{
							InputParameterInfo info;
							if (InputParameterInfo.TryReadXml(infoReader, out info))
							{
								infos.Add(info);
								return true;
							}

							return false;
						}))
					{
						return true;
					}

					if (XmlHelper.ReadElement(reader, EntriesElement, null, delegate (XmlReader entryReader)
						{
							// Observations in each entry's primary block are filed under
							// primaryResponseName.
							BootstrapEntry entry = BootstrapEntry.ReadEntry(entryReader, primaryResponseName);

							if (entry != null)
							{
								m_entries.Add(entry);
								return true;
							}

							return false;
						}))
					{
						return true;
					}

					return false;
				}))
			{
				SetInputParameterInfos(infos.ToArray());
				m_selectedBootstrap = 0;
			}
		}

		/// <summary>
		/// Creates from XML by deserializing.  This function
		/// will control the reading of the xmlReader cursor, it assumes that the cursor starts at
		/// the beginning of the element (i.e., IsStartElement must be true).
		/// </summary>
		public static InputUncertaintyAnalysis ReadAnalysis(XmlReader xmlReader, Experiment2 experiment)
		{
			// Returns null without moving the reader when it is not on an InputUncertainty element
			// or no scenario matches, since GetAttribute does not advance the reader.
			if (xmlReader.Name == AnalysisElement)
			{
				string scenarioName = xmlReader.GetAttribute("Scenario");

				ExperimentScenario scenario = null;

				int scenarioIndex = 0;
				// Takes the first scenario whose instance name matches through NameComparer; the
				// double negation in the test reduces to a plain match. That scenario's position
				// in the list becomes the scenario index.
				for (int i = 0; i < experiment.GetScenarios().Count; ++i)
				{
					ExperimentScenario nextScenario = (experiment.GetScenarios()[i] as ExperimentScenario);

					if ((!NameComparer.AreEqual(nextScenario.InstanceName, scenarioName)) == false)
					{
						scenario = nextScenario;
						scenarioIndex = i;
						break;
					}
				}

				if (scenario != null)
				{
					var analysis = new InputUncertaintyAnalysis(scenario, scenarioIndex);
					// The experiment's selected response name, or null when none is selected,
					// becomes the key for primary observations in every entry.
					analysis.ReadContent(xmlReader, experiment.SelectedResponse() != null ? experiment.SelectedResponse().Name : null);
					return analysis;
				}
			}

			return null;
		}

		#region Constant Declarations

		private int m_replicationsPerBootstrap;
		private InputParameterInfo[] m_inputParameterInfos;
		private int m_scenarioIndex;
		/// <summary>
		/// Stays -1 until a successful ReadContent sets it to 0.
		/// </summary>
		private int m_selectedBootstrap = -1;

		private const string AnalysisElement = "InputUncertainty";
		private const string EntriesElement = "BootstrapEntries";
		private const string InfosElement = "InputParameterInfos";

		/// <summary>
		/// Created once per analysis and never replaced; GetEntries hands out this same list.
		/// </summary>
		private readonly List<BootstrapEntry> m_entries = new List<BootstrapEntry>();

		#endregion

		/// <summary>
		/// Scenario
		/// </summary>
		public readonly ExperimentScenario Scenario;
	}

	/// <summary>
	/// Represents a single Bootstrap entry.  For each response,
	/// it holds an ordered list of observations in the order that they were added.  
	///
	/// In other words, the ith entry corresponds to the observation of
	/// the same replication.  
	/// </summary>
	internal class BootstrapEntry
	{
		#region Constant Declarations

		/// <summary>
		/// Maps each response name to its observations in the order added, so list position i is
		/// replication i for that response.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<double>> m_values = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<double>>();
		/// <summary>
		/// Holds the per-bootstrap input parameter data whose FirstMoment and SecondMoment Analyze
		/// queries. It is written before the observations, and on read it is offered each child
		/// element first.
		/// </summary>
		private readonly ValueStore m_collector = new ValueStore();

		private const string PrimaryObservationsElement = "PrimaryResponseObservations";
		private const string EntryElement = "BootstrapEntry";
		private const string PrimaryObservationElement = "PrimaryResponseObservation";
		private const string ObservationElement = "ResponseObservation";
		private const string ObservationsElement = "ResponseObservations";

		#endregion

		internal ValueStore GetCollector()
		{
			return m_collector;
		}

		/// <summary>
		/// Adds an observation for a given response.
		/// </summary>
		internal void AddValue(string responseName, double value)
		{
			// The list for a response is created on its first value, so a response exists in the
			// dictionary only after something was added for it.
			System.Collections.Generic.List<double> values = null;
			if (!m_values.TryGetValue(responseName, out values))
			{
				values = new System.Collections.Generic.List<double>();
				m_values[responseName] = values;
			}

			values.Add(value);
		}

		/// <summary>
		/// Peeks in at one set of observations to determine the number of replications
		/// </summary>
		internal int GetCount()
		{
			// Reads the length of whichever list the dictionary yields first, so it is the
			// replication count only when every response has the same number of observations. With
			// no responses it returns 0.
			if (m_values.Values.Any())
			{
				return m_values.Values.First().Count;
			}

			return 0;
		}

		/// <summary>
		/// Returns whether any observations have been recorded for the given response
		/// </summary>
		internal bool HasValues(string responseName)
		{
			System.Collections.Generic.List<double> values = null;
			return m_values.TryGetValue(responseName, out values) && values.Count > 0;
		}

		/// <summary>
		/// Returns the count of observations for the given response.
		/// </summary>
		internal int CountValues(string responseName)
		{
			System.Collections.Generic.List<double> values = null;
			// A response never added counts as 0, which is what lets the replication check in
			// Analyze reject entries missing it.
			if (m_values.TryGetValue(responseName, out values))
			{
				return values.Count;
			}

			return 0;
		}

		/// <summary>
		/// Returns the observations for a given response.
		/// </summary>
		internal System.Collections.Generic.IEnumerable<double> GetValues(string responseName)
		{
			System.Collections.Generic.List<double> values = null;
			if (m_values.TryGetValue(responseName, out values))
			{
				return values;
			}

			// An unknown response gives an empty sequence rather than null.
			return Enumerable.Empty<double>();
		}

		/// <summary>
		/// Returns the sample mean of the previously entered values for
		/// a given response.
		/// </summary>
		public double MeanValue(string responseName)
		{
			System.Collections.Generic.List<double> values = null;
			if (m_values.TryGetValue(responseName, out values))
			{
				// Summing in ascending order makes the result independent of the order the values
				// were added. An unknown response gives NaN, and an empty list gives 0 divided by
				// 0, also NaN.
				double sum = values.OrderBy(delegate (double value) { return value; }).Sum();

				return sum / values.Count;
			}
			return double.NaN;
		}

		public void WriteXml(XmlWriter xmlWriter)
		{
			// Every response, including the primary one, is written as a named
			// ResponseObservations element. PrimaryResponseObservations is only accepted on read.
			xmlWriter.WriteStartElement(EntryElement);

			if (this.GetCollector() != null)
				this.GetCollector().WriteXml(xmlWriter);

			foreach (var kvp in m_values)
			{
				xmlWriter.WriteStartElement(ObservationsElement);

				XmlHelper.WriteStringAttribute(xmlWriter, "Name", kvp.Key);

				foreach (double value in kvp.Value)
				{
					xmlWriter.WriteStartElement(ObservationElement);

					// A value of 0 is written without a Value attribute. On read a missing Value
					// is taken as 0, so zeros survive a round trip.
					XmlHelper.WriteNonDefaultAttribute(xmlWriter, "Value", value, 0.0);

					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Each child of the BootstrapEntry element is offered first to the collector, then read as
		/// an unnamed primary block filed under primaryResponseName, then as a named block. A child
		/// that none of these accepts makes the handler return false.
		/// </summary>
		private void ReadContent(XmlReader xmlReader, string primaryResponseName)
		{
			// Read in the samples.
			XmlHelper.ReadElement(xmlReader, EntryElement, null, delegate (XmlReader reader)
			{
				if (GetCollector().TryReadXml(xmlReader))
					return true;

				// Reset to null for each child. A ResponseObservations block without a Name would
				// pass null as the dictionary key, which Dictionary rejects with an exception; the
				// same holds for primary blocks when primaryResponseName is null.
				string responseName = null;
				if (XmlHelper.ReadElement(reader, PrimaryObservationsElement, null, delegate (XmlReader observationReader)
						{
							return DeserializeResponseObservationInternal(observationReader, PrimaryObservationElement, primaryResponseName);
						})
					)
				{
					return true;
				}

				// The Name attribute is handled before the child observations, so responseName is
				// set by the time values are filed.
				if (XmlHelper.ReadElement(reader, ObservationsElement, delegate (XmlReader attributeReader)
					{
						XmlHelper.ReadAttribute(attributeReader, "Name", delegate (string name)
						{
							responseName = name;
						});
					},
					delegate (XmlReader observationReader)
					{
						return DeserializeResponseObservationInternal(observationReader, ObservationElement, responseName);
					}
				))
				{
					return true;
				}

				return false;
			}
			);
		}

		private void DeserializeObservationValueInternal(XmlReader xmlReader, string responseName)
		{
			System.Collections.Generic.List<double> values = null;
			if (!m_values.TryGetValue(responseName, out values))
			{
				values = new System.Collections.Generic.List<double>();
				m_values[responseName] = values;
			}

			// The list is created even before a value is read, and an element without a Value
			// attribute adds 0.0.
			double observed = 0.0;
			XmlHelper.ReadAttribute(xmlReader, "Value", delegate (double value)
			{
				observed = value;
			});
			values.Add(observed);
		}

		/// <summary>
		/// Reads one observation element of the given name and appends its value to the response's
		/// list. It returns ReadElement's result so the enclosing handler can report whether it
		/// accepted the child.
		/// </summary>
		private bool DeserializeResponseObservationInternal(XmlReader xmlReader, string elementName, string responseName)
		{
			return XmlHelper.ReadElement(xmlReader, elementName, delegate (XmlReader valueReader)
			{
				DeserializeObservationValueInternal(valueReader, responseName);
			}, null);
		}

		/// <summary>
		/// Creates from XML by deserializing.  This function
		/// will control the reading of the xmlReader cursor, it assumes that the cursor starts at
		/// the beginning of the element (i.e., IsStartElement must be true).
		/// </summary>
		public static BootstrapEntry ReadEntry(XmlReader xmlReader, string primaryResponseName)
		{
			// Returns null without reading when the reader is not on a BootstrapEntry element; the
			// analysis reader then rejects that child.
			if (xmlReader.Name == EntryElement)
			{
				var entry = new BootstrapEntry();
				entry.ReadContent(xmlReader, primaryResponseName);
				return entry;
			}

			return null;
		}
	}
}
