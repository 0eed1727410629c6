/*
 * Saves an experiment to XML and loads it back, keeping bulky result sets in separate archive
 * entries that the main element points to through FileRef children. CopyExperiment builds a copy
 * by writing the experiment into an in-memory container and then reading it back as a fragment.
 * The rest supports property-grid value lists, changed-handler registration without locks,
 * deferred edits through BeginEdit and EndEdit, and input sensitivity found by least-squares
 * regression. Loading must run ReadExperiment inside LoadExperiment, because that method creates
 * the instance through the runner and resets files saved before version 11.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Expressions3;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support;
using App.Support2;
using App.Tables;
using AutoCompleteProviders;
using Containers;
using Csv;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using GalteZa;
using Dorvetec.DorvetecEnums;
using FenleVio;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Experimentation;

internal sealed partial class Experiment2 : PropertyGridContext, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IValueProvider2, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IUnitContext, IDisposable, ICollectionProvider, IEditableObject {
	/// <summary>
	/// Holds only the browsable properties of ExperimentScenario. They are fetched once, when the
	/// type is initialized, and every instance shares them.
	/// </summary>
	private static readonly PropertyDescriptorCollection baseDescriptors =
	    TypeDescriptor.GetProperties(typeof(ExperimentScenario), [new BrowsableAttribute(true)]);

	/// <summary>
	/// Writes a single experiment element in a fixed order: attributes, warmup, add-in, parameters,
	/// scenarios, controls, responses, constraints, statistics, optional result-file references,
	/// and finally the custom writer's content, all before the element is closed.
	/// </summary>
	public void WriteExperiment(XmlWriter writer, XmlWriteContext context, AddInDataSource.XmlWriteContext customWriter) {
		ExperimentWriteContext state = new ExperimentWriteContext();
		state.Writer = writer;
		state.Context = context;
		state.Writer.WriteStartElement(ExperimentElement);
		XmlHelper.WriteAttribute(state.Writer, "Name", Name);
		XmlHelper.WriteAttribute(state.Writer, "ConfidenceLevel", ConfidenceLevel.ToString());
		XmlHelper.WriteOptionalAttribute(state.Writer, "LowerPercentile", GetLowerPercentile(), 0);
		XmlHelper.WriteOptionalAttribute(state.Writer, "UpperPercentile", GetUpperPercentile(), 0);
		XmlHelper.WriteAttribute(state.Writer, "DefaultReplications", DefaultReplicationsRequired.ToString());
		XmlHelper.WriteOptionalAttribute(state.Writer, "ConcurrentReplicationLimit", GetConcurrentReplicationLimit(), 0);
		// ReplicationRunner is written only when it differs from the enum's default value, so a
		// default runner leaves no attribute.
		if (GetReplicationRunner() != default(ReplicationRunType))
			XmlHelper.WriteOptionalAttribute(state.Writer, "ReplicationRunner", GetReplicationRunner().ToString());

		XmlHelper.WriteOptionalAttribute(state.Writer, "DistributeRuns", GetDistributeRuns());
		// GenerateStatistics is written only when it is false; a true setting leaves no attribute
		// at all.
		if (!GetGenerateStatistics())
			XmlHelper.WriteAttribute(state.Writer, "GenerateStatistics", GetGenerateStatistics());

		XmlHelper.WriteOptionalAttribute(state.Writer, "NumberOfReplicationsPerInputUncertaintyBootstrap", Replications(), 1);
		XmlHelper.WriteOptionalAttribute(state.Writer, "UseControlValuesWhenGeneratingScenarioNames", GetUseControlValuesForNames());

		// The warmup period is stored both as the Value attribute and as the element's text. Its
		// units are written as the time-unit abbreviation looked up from the stored unit index.
		state.Writer.WriteStartElement("Warmup");
		XmlHelper.WriteOptionalAttribute(state.Writer, "Value", GetWarmupPeriod(), 0d);
		var units = UnitConverter.GetAbbreviation(UnitType.Time, GetWarmupUnitIndex());
		XmlHelper.WriteAttribute(state.Writer, "Units", units);
		state.Writer.WriteString(GetWarmupPeriod().ToString());
		state.Writer.WriteEndElement();

		// The add-in reference is written only when it exists and carries a non-empty id.
		if (addInReference != null && addInReference.GetId() != Guid.Empty) {
			state.Writer.WriteStartElement("AddIn");
			XmlHelper.WriteAttribute(state.Writer, "Name", addInReference.GetName());
			XmlHelper.WriteAttribute(state.Writer, "Id", addInReference.GetId().ToString());
			state.Writer.WriteEndElement();
		}

		// Each parameter is serialized by the write context's WriteParameter callback.
		if (experimentParameters != null && experimentParameters.Count > 0) {
			state.Writer.WriteStartElement("Parameters");
			experimentParameters.ForEach(state.WriteParameter);
			state.Writer.WriteEndElement();
		}

		// Each scenario row is serialized by the write context's WriteInstance callback.
		if (GetScenarioRows().Count > 0) {
			// Write the value table for the controls
			state.Writer.WriteStartElement("Scenarios");
			GetScenarioRows().ForEach(state.WriteInstance);
			state.Writer.WriteEndElement();
		}

		// Controls are read through the IExperiment interface, but each one is cast to
		// ExperimentControl to write it. The collection must therefore hold only that concrete
		// type, or the cast throws.
		IExperimentControls controls = ((IExperiment)this).Controls;
		if (controls.Count > 0) {
			state.Writer.WriteStartElement("Controls");
			foreach (IExperimentControl control in controls) {
				((ExperimentControl)control).WriteXml(state.Writer, state.Context);
			}

			state.Writer.WriteEndElement();
		}

		if (Responses() != null && Responses().Count > 0) {
			state.Writer.WriteStartElement("Responses");
			foreach (var response in Responses())
				response.WriteXml(state.Writer, state.Context);
			state.Writer.WriteEndElement();
		}

		// The items returned by Parameters() are written under a Constraints element, each through
		// its own WriteXml.
		if (Parameters() != null && Parameters().Count > 0) {
			state.Writer.WriteStartElement("Constraints");
			foreach (var constraint in Parameters())
				constraint.WriteXml(state.Writer, state.Context);
			state.Writer.WriteEndElement();
		}

		// Statistics results are written on every save, before the write context is asked whether
		// result files should be produced.
		Statistics().WriteResults(state.Writer, state.Context, this);

		// Each of the three blocks below runs only when at least one item actually holds data. The
		// block creates an archive entry named Results\<model>\<experiment> <kind>.xml, streams
		// the data into it, and leaves a FileRef naming that entry. For example, model "M" and
		// experiment "E" give Results\M\E ResponseResults.xml.
		if (state.Context.WritesResults()) {
			if (ResponseStatistics != null && ResponseStatistics.Count > 0) {
				if (ResponseStatistics.FirstOrDefault(DelegateCache.Instance.HasObservations) != null) {
					state.Writer.WriteStartElement(ResponseResultsElement);
					IArchiveEntry response = state.Context.GetArchive().CreateEntry($@"Results\{Model2.Name}\{Name} ResponseResults.xml");
					// The entry stream is closed before the FileRef element is written, so the
					// entry's content is complete by then.
					using (Stream stream = response.OpenWriteStream())
					{
						WriteResponseResults(stream);
					}

					state.Writer.WriteStartElement("FileRef");
					XmlHelper.WriteAttribute(state.Writer, "Name", response.Name);
					state.Writer.WriteEndElement();
					// The first end tag closes FileRef and the second closes the ResponseResults
					// element around it.
					state.Writer.WriteEndElement();
				}
			}

			// Works like the response block, but for constraint observations that hold values.
			if (Constraints != null && Constraints.Count > 0) {
				if (Constraints.FirstOrDefault(DelegateCache.Instance.HasValues) != null) {
					state.Writer.WriteStartElement(InputParameterResultsElement);
					IArchiveEntry ip = state.Context.GetArchive().CreateEntry($@"Results\{Model2.Name}\{Name} InputParameterResults.xml");
					using (Stream stream = ip.OpenWriteStream())
					{
						WriteInputParameterResults(stream);
					}

					state.Writer.WriteStartElement("FileRef");
					XmlHelper.WriteAttribute(state.Writer, "Name", ip.Name);
					state.Writer.WriteEndElement();
					state.Writer.WriteEndElement();
				}
			}

			// Works the same way for input-uncertainty analyses that hold samples.
			if (ExperimentInputList != null && ExperimentInputList.Count > 0) {
				if (ExperimentInputList.FirstOrDefault(DelegateCache.Instance.HasSamples) != null) {
					state.Writer.WriteStartElement(InputUncertaintyAnalysisNodeName);
					IArchiveEntry ua = state.Context.GetArchive().CreateEntry($@"Results\{Model2.Name}\{Name} InputUncertaintyAnalysisResults.xml");
					using (Stream stream = ua.OpenWriteStream())
					{
						WriteUncertaintyResults(stream);
					}

					state.Writer.WriteStartElement("FileRef");
					XmlHelper.WriteAttribute(state.Writer, "Name", ua.Name);
					state.Writer.WriteEndElement();
					state.Writer.WriteEndElement();
				}
			}
		}

		// The custom writer runs last, inside the still-open experiment element, so whatever it
		// adds becomes a child of this experiment.
		if (customWriter != null)
		{
			// Write any additional pieces of information associated with this Element/Experiment
			customWriter(this, state.Writer, state.Context);
		}

		state.Writer.WriteEndElement();
	}

	/// <summary>
	/// Reads through the state object's ReadSettings and ReadElement callbacks, which also set
	/// HasChanges. The boolean from XmlHelper.ReadElement is returned unchanged.
	/// </summary>
	private bool ReadExperiment(XmlReader reader, LoadContext context, AddInDataSource.CustomReaderHandler readExperimentDel) {
		ExperimentReadContext state = new ExperimentReadContext();
		state.Context = context;
		state.Model3 = this;
		state.Reader = reader;
		state.CustomReader = readExperimentDel;
		state.HasChanges = false;

		bool result = XmlHelper.ReadElement(state.Reader, ExperimentElement, state.ReadSettings, state.ReadElement);
		// A warning is recorded when the file names an add-in that AddIn() cannot resolve; the
		// load itself still goes on.
		if (addInReference != null && AddIn() == null) {

			// The add-in id is shown between braces after its quoted name.
			state.Context.AddWarning(string.Format("Could not find experimentation add-in \"{0}\" {1}{2}{3}", addInReference.GetName(), "{", addInReference.GetId(), "}"), null);
		}

		// When the read changed the experiment, the current scenario is moved back to the first
		// one.
		if (state.HasChanges)
			CurrentScenarioIndex = 0;
		return result;
	}

	/// <summary>
	/// Writes a standalone XML document in the projects namespace that holds the response
	/// statistics. The Model attribute is added only when Model2 is set, and the Experiment
	/// attribute is always added.
	/// </summary>
	private void WriteResponseResults(Stream stream) {
		using (StreamWriter streamWriter = new StreamWriter(stream)) {
			using (XmlWriter writer = XmlWriter.Create(streamWriter, XmlSettings.DocumentWriterSettings)) {
				XmlWriteContext writeContext = new XmlWriteContext();
				writer.WriteStartDocument();
				writer.WriteStartElement(ResponseResultsElement, "http://www.modeling.example/projects/v1");
				if (Model2 != null)
					XmlHelper.WriteAttribute(writer, "Model", Model2.Name);
				XmlHelper.WriteAttribute(writer, "Experiment", Name);
				writeContext.WriteHeader(writer);
				foreach (StatisticCollector statistic in ResponseStatistics)
					statistic.WriteXml(writer);
				writer.WriteEndElement();
				writer.Flush();
			}
		}
	}

	/// <summary>
	/// Uses the same document layout as the response results, but for the constraint observations,
	/// each cast to ScenarioObservations.
	/// </summary>
	private void WriteInputParameterResults(Stream stream) {
		using (StreamWriter streamWriter = new StreamWriter(stream)) {
			using (XmlWriter writer = XmlWriter.Create(streamWriter, XmlSettings.DocumentWriterSettings)) {
				XmlWriteContext writeContext = new XmlWriteContext();
				writer.WriteStartDocument();
				writer.WriteStartElement(InputParameterResultsElement, "http://www.modeling.example/projects/v1");
				if (Model2 != null)
					XmlHelper.WriteAttribute(writer, "Model", Model2.Name);
				XmlHelper.WriteAttribute(writer, "Experiment", Name);
				writeContext.WriteHeader(writer);
				foreach (ScenarioObservations observations in Constraints)
					observations.WriteXml(writer);
				writer.WriteEndElement();
				writer.Flush();
			}
		}
	}

	/// <summary>
	/// Uses the same document layout again, for the input-uncertainty analyses in
	/// ExperimentInputList.
	/// </summary>
	private void WriteUncertaintyResults(Stream stream) {
		using (StreamWriter streamWriter = new StreamWriter(stream)) {
			using (XmlWriter writer = XmlWriter.Create(streamWriter, XmlSettings.DocumentWriterSettings)) {
				XmlWriteContext writeContext = new XmlWriteContext();
				writer.WriteStartDocument();
				writer.WriteStartElement(InputUncertaintyAnalysisNodeName, "http://www.modeling.example/projects/v1");
				if (Model2 != null)
					XmlHelper.WriteAttribute(writer, "Model", Model2.Name);
				XmlHelper.WriteAttribute(writer, "Experiment", Name);
				writeContext.WriteHeader(writer);
				foreach (InputUncertaintyAnalysis analysis in ExperimentInputList)
					analysis.WriteXml(writer);
				writer.WriteEndElement();
				writer.Flush();
			}
		}
	}

	/// <summary>
	/// Loads the response statistics while list-change notifications are turned off, then runs
	/// RunReplications on each scenario row. It then rebuilds every scenario's per-replication
	/// response results from the observation records.
	/// </summary>
	private void ReadResponseResults(Stream stream) {
		using (StreamReader streamReader = new StreamReader(stream)) {
			using (XmlReader reader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings)) {
				reader.MoveToContent();
				new LoadContext(OwnerProject, LoadContext.ExperimentFormat.Standard);

				ResponseStatistics.RaiseListChangedEvents = false;
				XmlHelper.ReadElement(reader, ResponseResultsElement, null, ReadResponse);
				GetScenarioRows().ForEach(DelegateCache.Instance.RunReplications);
				foreach (StatisticCollector result in ResponseStatistics) {
					int count = 1;
					foreach (ObservationRecord value in result.ObservationRecords) {
						// A record with replication -1 takes its 1-based position in its collector
						// instead. For example, records with replications -1, -1, 5 are filed
						// under replications 1, 2 and 5.
						result.Scenario.GetOrCreateReplicationResult(value.GetReplication() == -1 ? count : value.GetReplication()).GetResponseResults().Add(new RunReplicationResponseResult
						{
							Name = result.ResponseName,
							Value = value.GetValue(),
							DisplayName = result.ResponseDefinition.DisplayNameWithUnits
						});

						++count;
					}
				}

				// Notifications are turned back on and one reset is raised, so bound views refresh
				// once instead of once per added item.
				ResponseStatistics.RaiseListChangedEvents = true;
				ResponseStatistics.ResetBindings();
			}
		}
	}

	/// <summary>
	/// Mirrors ReadResponseResults for input-parameter observations, putting each value into the
	/// replication's input-parameter results.
	/// </summary>
	private void ReadInputParameterResults(Stream stream) {
		using (StreamReader streamReader = new StreamReader(stream)) {
			using (XmlReader reader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings)) {
				reader.MoveToContent();
				new LoadContext(OwnerProject, LoadContext.ExperimentFormat.Standard);

				Constraints.RaiseListChangedEvents = false;
				XmlHelper.ReadElement(reader, InputParameterResultsElement, null, ReadConstraint);
				GetScenarioRows().ForEach(DelegateCache.Instance.RunReplicationsAgain);
				foreach (ScenarioObservations result in Constraints) {
					int count = 1;
					foreach (ObservationRecord value in result.GetObservations()) {
						// The -1 replication rule applies here too: such a record is placed at its
						// running position, counted from 1.
						result.Scenario.GetOrCreateReplicationResult(value.GetReplication() == -1 ? count : value.GetReplication()).GetInputParameterResults().Add(new RunReplicationInputParameterResult
						{
							Name = result.GetInputParameter(),
							Value = value.GetValue()
						});

						++count;
					}
				}

				Constraints.RaiseListChangedEvents = true;
				Constraints.ResetBindings();
			}
		}
	}

	/// <summary>
	/// Only reads the uncertainty analyses through ReadParameter; no per-replication results are
	/// rebuilt from them.
	/// </summary>
	private void ReadUncertaintyResults(Stream stream) {
		using (StreamReader streamReader = new StreamReader(stream)) {
			using (XmlReader reader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings)) {
				reader.MoveToContent();
				new LoadContext(OwnerProject, LoadContext.ExperimentFormat.Standard);

				XmlHelper.ReadElement(reader, InputUncertaintyAnalysisNodeName, null, ReadParameter);
			}
		}
	}

	/// <summary>
	/// Creates an experiment through the given runner and reads its responses, controls,
	/// constraints and scenarios from the given reader.
	/// </summary>
	/// <returns>A reference to the created <see cref="Experiment2"/></returns>
	public static Experiment2 LoadExperiment(XmlReader reader, LoadContext context, ExperimentRunner runner, AddInDataSource.CustomReaderHandler readExperimentDel) {
		// Read the contents of the node
		if (reader.Name == "Experiment" && runner != null) {

			// Nothing is created unless the reader sits on an Experiment element and a runner is
			// given; otherwise the method returns null.
			Experiment2 experiment = runner.AddExperiment();
			// Validation-error updates are batched for the whole read. If the runner has no
			// validation list, the using statement receives null, which C# allows.
			using (runner?.GetValidationErrors()?.BeginUpdate()) {
				experiment.ReadExperiment(reader, context, readExperimentDel);
			}
			// If the saved file is an older version, we need to regenerate the experiment fields.
			if (context.GetFileVersion() < 11) {
				// Files older than format version 11 are reset after reading, so their experiment
				// fields are regenerated.
				experiment.Reset();
			}

			return experiment;
		}

		return null;
	}

	/// <summary>
	/// Copies the experiment by writing it into an unsigned in-memory container as a Fragment and
	/// then reading that container back. The copy is whatever state.ReadExperimentElement stores in
	/// LoadedExperiment, and null is returned if nothing is stored.
	/// </summary>
	public Experiment2 CopyExperiment(AddInDataSource.XmlWriteContext customWriter, AddInDataSource.CustomReaderHandler customReader) {
		ExperimentCopyContext state = new ExperimentCopyContext();
		state.Target = this;
		state.Reader = customReader;

		state.LoadedExperiment = null;
		global::Packaging2.XmlContainerFactory containerFactory = new global::Packaging2.XmlContainerFactory();
		byte[] experimentReadElementDataBytes = null;
		// 1048576 bytes is only the buffer's starting capacity; the memory stream grows when the
		// experiment is larger.
		using (MemoryStream buffer = new MemoryStream(1048576)) {
			using (IContainerStore container = containerFactory.OpenContainerForWrite(buffer, ContainerSigningMode.Unsigned)) {
				using (Stream stream = container.OpenMainStream()) {
					using (StreamWriter streamWriter = new StreamWriter(stream)) {
						using (XmlWriter writer = XmlWriter.Create(streamWriter, XmlSettings.FragmentWriterSettings)) {
							XmlWriteContext writeContext = new XmlWriteContext();

							writer.WriteStartElement("Fragment");
							WriteExperiment(writer, writeContext, customWriter);
							// The write context gathers definitions while the experiment is being
							// written, so they can only be emitted afterwards, inside the same
							// Fragment.
							writeContext.WriteDefinitions(writer);
							writer.WriteEndElement();
						}
					}
				}
			}

			// The bytes are taken only after the container and its writers have been disposed, so
			// everything they buffered has reached the memory stream.
			experimentReadElementDataBytes = buffer.ToArray();
		}

		state.Context = new LoadContext(OwnerProject, LoadContext.ExperimentFormat.Standard);
		// The context is built with the standard format and then switched to Fragment, matching
		// the wrapper element that was written.
		state.Context.SetFormat(LoadContext.ExperimentFormat.Fragment);
		using (MemoryStream buffer = new MemoryStream(experimentReadElementDataBytes)) {
			using (IContainerStore container = containerFactory.OpenContainerForRead(buffer)) {
				state.Context.SetStreamStore(container.StreamStore);
				using (Stream stream = container.OpenMainStream()) {
					using (XmlReader reader = XmlReader.Create(stream, XmlSettings.ReaderSettings)) {
						reader.MoveToContent();
						// A first pass over the main stream preloads the definitions. The second
						// pass can then resolve them while it reads the experiment, even though
						// they follow it in the stream.
						state.Context.PreloadDefinitions(reader);
					}
				}

				using (Stream stream = container.OpenMainStream()) {
					using (StreamReader streamReader = new StreamReader(stream)) {
						using (XmlReader reader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings)) {
							reader.MoveToContent();
							XmlHelper.ReadElement(reader, "Fragment", null, state.ReadExperimentElement);
						}
					}
				}
			}
		}

		return state.LoadedExperiment;
	}

	/// <summary>
	/// Asks the owning model for its units and returns 0 when no model is attached.
	/// </summary>
	public int GetUnitsFor(UnitType unitType) {
		var model = Model2;
		if (model != null)
			return model.GetUnitsFor(unitType);

		return 0;
	}

	public UnitConversionsSet UnitConversions => Model2?.UnitConversions;

	/// <summary>
	/// The results writer is set to null after disposal, so calling Dispose again does nothing to
	/// it. An active run is finished as well.
	/// </summary>
	public void Dispose() {
		if (resultsWriter != null) {
			resultsWriter.Dispose();
			resultsWriter = null;
		}

		if (activeRun != null)
			FinishRun();
	}

	/// <summary>
	/// Responses are cast to ExperimentResponse and constraints to ExperimentConstraint before
	/// being passed to the action, so both collections must hold those types.
	/// </summary>
	internal void ForEachListener(Action<IParentObjectListener> action) {
		if (Responses() != null) {
			foreach (ExperimentResponse response in Responses())
				action(response);
		}

		if (Parameters() != null) {
			foreach (ExperimentConstraint constraint in Parameters())
				action(constraint);
		}
	}

	/// <summary>
	/// The property name's suffix picks the kind of list, and the text before the suffix is the
	/// name to look up. For example, "Speed_ExperimentControl" looks up definition "Speed". The
	/// check IndexOf &gt; 0 means a name that starts with the suffix never matches, and null is
	/// returned when nothing matches.
	/// </summary>
	public IList GetValuesFor(string propertyName, object component) {
		int num = propertyName.IndexOf("_ExperimentControl", StringComparison.Ordinal);
		if (num > 0)
		{
			PropertyDefinition definition = PropertyDefinitions.Find(propertyName.Remove(num), RuleOrigin.All);
			if (definition != null)
				return definition.GetValueList(ModelDocument().GetModel());
		}

		num = propertyName.IndexOf("_ExperimentTableBinding", StringComparison.Ordinal);
		if (num > 0)
		{
			// A missing table gives null, not an empty list.
			Table2 table = ModelDocument().GetModel().GetTables().Find(propertyName.Remove(num));
			if (table == null)
				return null;
			return table.GetImportBindings().Select(DelegateCache.Instance.GetOutputName).ToArray<string>();
		}

		num = propertyName.IndexOf("_ExperimentImporterConfiguration", StringComparison.Ordinal);
		if (num > 0)
		{
			ExpectedNameMatcher matcher = new ExpectedNameMatcher();
			matcher.ExpectedName = propertyName.Remove(num);
			DataImporter importer = ModelDocument().GetModel().GetImporters().OfType<DataImporter>().FirstOrDefault(matcher.MatchesName);
			if (importer != null)
			{
				// The array has one extra slot, so that "[Default]" comes first and the importer's
				// configuration names follow in order.
				string[] names = new string[importer.GetConfigurations().Count + 1];
				names[0] = "[Default]";
				int index = 1;
				foreach (Configuration2 configuration in importer.GetConfigurations())
				{
					names[index] = configuration.GetName();
					index++;
				}
				return names;
			}
		}

		return null;
	}

	/// <summary>
	/// Adds the handler without a lock. If another thread changed the field between the read and
	/// the compare-exchange, the loop combines again with the newer value.
	/// </summary>
	public void AddChangedHandler(EventHandler handler) {
		EventHandler current =
		    changedHandlers;
		EventHandler previous;
		do {
			previous = current;
			EventHandler combined =
			    (EventHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(
			    ref changedHandlers, combined, previous);
		} while ((object)current != previous);
	}

	/// <summary>
	/// Removes the handler with the same compare-and-retry loop, so concurrent adds and removes are
	/// not lost.
	/// </summary>
	public void RemoveChangedHandler(EventHandler handler) {
		EventHandler current =
		    changedHandlers;
		EventHandler previous;
		do {
			previous = current;
			EventHandler remaining =
			    (EventHandler)(
			        Delegate.Remove(previous, handler));
			current = Interlocked.CompareExchange(
			    ref changedHandlers, remaining, previous);
		} while ((object)current != previous);
	}

	internal void RaiseChanged(ExperimentResponse response) {
		// The handler field is copied to a local, so a removal on another thread cannot empty it
		// between the null check and the call.
		EventHandler eventHandler = changedHandlers;
		eventHandler?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Returns the keys of scenario-row groups, grouped by GetInstanceName, that pass the
	/// HasDuplicates test.
	/// </summary>
	public List<string> GetGroupNames() {
		return GetScenarioRows().GroupBy(DelegateCache.Instance.GetInstanceName).Where(DelegateCache.Instance.HasDuplicates).Select(DelegateCache.Instance.GetGroupKey).ToList();
	}

	/// <summary>
	/// A collection is returned only for a repeating property whose grid name matches and whose
	/// component is an ObjectInstance holding a RepeatGroup under that property's group id; all
	/// other cases give null.
	/// </summary>
	public object GetCollectionOf(string propertyName, object component) {
		foreach (PropertyDefinition definition in GetDefinition().GetProperties()) {
			if (definition.Name + "_ExperimentControl" == propertyName) {
				if (definition is RepeatingPropertyDefinition repeating && component is ObjectInstance instance && instance.propertyGroup[repeating.GroupId] is RepeatGroup group)
					return new RepeatGroupCollection(group);
			}
		}

		return null;
	}

	/// <summary>
	/// Fits each response by least squares on an intercept plus every input parameter of the
	/// scenario, and reports each input's coefficient as its sensitivity. The checks run in order
	/// and stop at the first failure, which sets error and returns null.
	/// </summary>
	public List<ExperimentInputSensitivityRecord> ComputeInputSensitivity(ExperimentScenario scenario, out string error)
    {
		ScenarioComponentMatcher matcher = new ScenarioComponentMatcher();
		matcher.Target = scenario;
		error = null;
		ScenarioObservations[] inputs = Constraints.Where(matcher.MatchesTargetScenario).ToArray();
		StatisticCollector[] results = ResponseStatistics.Where(matcher.MatchesTargetOwner).ToArray();
		if (matcher.Target.ReplicationsCompleted == 0)
		{
			error = string.Format(ResourceStrings.NoReplicationsCompleted(), matcher.Target.Name);
			return null;
		}
		if (!inputs.Any())
		{
			error = ResourceStrings.NoInputParameterResults();
			return null;
		}
		if (!results.Any())
		{
			error = ResourceStrings.NoResponseResults();
			return null;
		}
		IEnumerable<int> inputCounts = inputs.Select(DelegateCache.Instance.CountValues);
		IEnumerable<int> resultCounts = results.Select(DelegateCache.Instance.CountSamples);
		IEnumerable<int> counts = inputCounts.Concat(resultCounts).Distinct<int>();
		// All inputs and responses must have exactly the same number of observations; two
		// different counts fail here.
		if (counts.Count<int>() != 1)
		{
			error = ResourceStrings.ObservationCountsDiffer();
			return null;
		}
		int num = counts.First<int>();
		// There must be more observations than inputs. For example, three inputs need at least
		// four observations.
		if (inputs.Count<ScenarioObservations>() + 1 > num)
		{
			error = string.Format(ResourceStrings.NotEnoughObservations(), inputs.Count<ScenarioObservations>(), inputs.Count<ScenarioObservations>() + 1);
			return null;
		}
		List<ExperimentInputSensitivityRecord> list = [];
		List<DenseVector> columns = [];
		foreach (ScenarioObservations input in inputs)
		{
			columns.Add(DenseVector.OfEnumerable(input.GetObservations().Select(DelegateCache.Instance.GetValue2)));
		}

		// A column of ones is placed first to act as the intercept. Coefficient 0 is that
		// intercept, which is why sensitivities are read from index j+1.
		columns.Insert(0, DenseVector.OfEnumerable(Enumerable.Repeat(1.0, num)));
		DenseMatrix denseMatrix = DenseMatrix.OfColumnVectors(columns.ToArray());
		foreach (StatisticCollector statistic in results)
		{
			// The thin QR decomposition solves the overdetermined system. With 10 replications and
			// 2 inputs, the 10x3 matrix gives 3 coefficients, and entries 1 and 2 become the two
			// sensitivities.
			Vector<double> vector = denseMatrix.QR(QRMethod.Thin).Solve(DenseVector.OfEnumerable(statistic.ObservationRecords.Select(DelegateCache.Instance.GetRawValue)));
			for (int j = 0; j < inputs.Length; j++)
			{
				list.Add(new ExperimentInputSensitivityRecord
				{
					InputName = inputs[j].GetInputParameter(),
					OutputName = statistic.ResponseName,
					Sensitivity = vector[j + 1]
				});
			}
		}
		return list;
	}

	/// <summary>
	/// While an edit holds the deferral, the action is queued instead of run.
	/// </summary>
	private void ExecuteOrDefer(Action action)
    {
		if (deferredUpdate.IsHeld())
		{
			deferredActions.Add(action);
			return;
		}
		action();
	}

	/// <summary>
	/// Each BeginEdit takes one hold; queued actions wait until every hold has been released.
	/// </summary>
	public void BeginEdit()
    {
		deferredUpdate.Acquire();
	}

	/// <summary>
	/// Queued actions are dropped only when this release leaves no hold; an outer edit keeps them.
	/// </summary>
	public void CancelEdit()
    {
		deferredUpdate.Release();
		if (!deferredUpdate.IsHeld())
		{
			deferredActions.Clear();
		}
	}

	/// <summary>
	/// Without a hold there is nothing to finish. Once the last hold is released, the queued
	/// actions run in the order they were added, and the queue is then emptied.
	/// </summary>
	public void EndEdit()
    {
		if (!deferredUpdate.IsHeld())
		{
			return;
		}
		deferredUpdate.Release();
		if (!deferredUpdate.IsHeld())
		{
			foreach (Action action in deferredActions)
			{
				action();
			}
			deferredActions.Clear();
		}
	}

	private void RefreshBindings() {
		FlushPending();
	}

	private void ResetList() {
		RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
	}

	/// <summary>
	/// Only a full reset rebuilds the statistics details; item-level changes are ignored.
	/// </summary>
	private void OnListChanged(object sender, ListChangedEventArgs e) {
		if (e.ListChangedType == ListChangedType.Reset)
			RebuildStatisticsDetails();
	}

	private void OnSourceChanged(object source) {
		FlushPending();
	}

	/// <summary>
	/// Only a reset rebuilds the result details.
	/// </summary>
	private void OnItemsChanged(object sender, ListChangedEventArgs e) {
		if (e.ListChangedType == ListChangedType.Reset)
			RebuildResultDetails();
	}

	private void SetConfidenceLevel(StatisticConfidenceIntervalType level) {
		ApplyConfidenceLevel(level);
	}

	private double GetWarmupValue() {
		return GetWarmupPeriod();
	}

	private void SetWarmupValue(double value) {
		SetWarmupPeriod(value);
	}

	/// <summary>
	/// The stored unit index is turned into its time-unit abbreviation, the same form
	/// WriteExperiment saves.
	/// </summary>
	private string GetWarmupUnits() {
		return UnitConverter.GetAbbreviation(UnitType.Time, GetWarmupUnitIndex());
	}

	/// <summary>
	/// The abbreviation is turned back into a time-unit index before it is stored.
	/// </summary>
	private void SetWarmupUnits(string units)
	{
		SetWarmupUnitIndex(UnitConverter.GetUnitIndex(UnitType.Time, units, false));
	}

	/// <summary>
	/// The unit names offered are filtered through the model document's unit filter holder.
	/// </summary>
	private string[] GetUnitsList()
    {
		return UnitConverter.GetUnitNames(UnitType.Time, ModelDocument().GetUnitFilterHolder());
	}

	private int GetReplicationsRequired()
    {
		return DefaultReplicationsRequired;
	}

	private void SetReplicationsRequired(int count)
    {
		DefaultReplicationsRequired = count;
	}

	private string GetDisplayName()
    {
		return DisplayName;
	}

	/// <summary>
	/// The name goes through Rename, not straight into a field.
	/// </summary>
	private void SetName(string name)
    {
		Rename(name);
	}
}
