/*
 * Holds the nested helpers of Experiment2: a read context that sends each child element of an
 * experiment to its handler, small objects that carry a name or target for predicates, two async
 * state machines that run a whole experiment or one scenario's parameter samples on a background
 * task, and enumerators over controls and scenarios. The two runners share the owner's
 * cancellation field. A run starts only when that field is null; it then creates the source and
 * disposes and clears it when the run ends or throws. A start made while a run is active therefore
 * completes at once without doing any work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using App.Diagnostics;
using App.Expressions3;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support2;
using App.Tables;
using Csv;
using Parsing;
using Resources;
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using App.Adapters;
using App.OwnerGantt;

namespace App.Experimentation
{
	internal sealed partial class Experiment2 : PropertyGridContext, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IValueProvider2, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IUnitContext, IDisposable, ICollectionProvider, IEditableObject
	{
		private static class ScenarioFilterCache
		{
			public static Func<Table2, bool> ScenarioFilter;
		}

		[Obfuscation(Exclude = true)]
		public enum ReplicationRunType
		{
			InProcess,
			External,
			None
		}

		private sealed partial class ExperimentReadContext
		{
			/// <summary>
			/// Tries each known child element in a fixed order and returns true at the first
			/// handler that takes the element. Only when none matches does CustomReader get a
			/// chance, and when CustomReader is null the element is reported as not read. Handler
			/// delegates are stored in fields on first use through the ?? assignments, so later
			/// elements reuse them.
			/// </summary>
			internal bool ReadElement(XmlReader reader)
			{
				// Parameter reading needs the reader together with this context, so a separate
				// handler object carries both.
				ParameterSetReaderHandler handler = new ParameterSetReaderHandler();
				handler.Parent = this;
				handler.Reader = reader;
				if (XmlHelper.A(handler.Reader, "Warmup", StatisticEditorA ?? (StatisticEditorA = ReadWarmup), StatisticEditorB ?? (StatisticEditorB = ReadWarmupContent)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "AddIn", AddInElementHandler ?? (AddInElementHandler = ReadAddIn), null))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "Parameters", null, handler.ReadParameterSet))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "Scenarios", ScenariosElementHandler ?? (ScenariosElementHandler = ClearScenarios), ScenariosContentHandler ?? (ScenariosContentHandler = ReadScenarios)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "Controls", null, ControlsContentHandler ?? (ControlsContentHandler = ReadControls)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "Responses", null, ResponsesContentHandler ?? (ResponsesContentHandler = ReadResponses)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, "Constraints", null, ConstraintsContentHandler ?? (ConstraintsContentHandler = ReadConstraints)))
				{
					return true;
				}
				// When Model3.Statistics().A returns true for the element, HasChanges is set and
				// the element counts as read.
				if (Model3.Statistics().A(handler.Reader, Context, Model3))
				{
					HasChanges = true;
					return true;
				}
				if (XmlHelper.A(handler.Reader, ResponseResultsElement, null, DataFileContentHandler ?? (DataFileContentHandler = ReadDataFileRef)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, InputParameterResultsElement, null, ReplicationFileContentHandler ?? (ReplicationFileContentHandler = ReadReplicationFileRef)))
				{
					return true;
				}
				if (XmlHelper.A(handler.Reader, InputUncertaintyAnalysisNodeName, null, OutputFileContentHandler ?? (OutputFileContentHandler = ReadOutputFileRef)))
				{
					return true;
				}
				// The delegate is read once into a local, so the null check and the call use the
				// same handler.
				AddInDataSource.CustomReaderHandler customReader = CustomReader;
				return customReader != null && customReader(Model3, Reader, Context);
			}

			internal void ReadWarmup(XmlReader reader)
			{
				XmlHelper.A(Reader, "Value", ValueSetter ?? (ValueSetter = new Action<double>(SetWarmupValue)));
				// Units is optional; when it is missing or empty, the model's current warmup time
				// unit stays as it is.
				string attribute = reader.GetAttribute("Units");
				if (!string.IsNullOrEmpty(attribute))
				{
					Model3.SetWarmupTimeUnit(UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, attribute, false));
				}
			}

			internal void SetWarmupValue(double value)
			{
				Model3.ApplyWarmupPeriod(value);
			}

			internal bool ReadWarmupContent(XmlReader reader)
			{
				return XmlHelper.A(reader, NameSetter ?? (NameSetter = new Action<string>(ApplyWarmupText)));
			}

			internal void ApplyWarmupText(string text)
			{
				// Element text is only a fallback: it applies while the warmup period is still 0,
				// so a nonzero period already set from the Value attribute wins. The text is
				// parsed with the current culture first and then with the invariant culture, and
				// text that parses in neither is ignored.
				double num = 0d;
				if (Model3.GetWarmupPeriod() != 0d)
				{
					return;
				}
				if (!double.TryParse(text, out num) && !double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
				{
					return;
				}
				Model3.ApplyWarmupPeriod(num);
			}

			internal void ReadAddIn(XmlReader reader)
			{
				string attribute = reader.GetAttribute("Name");
				string attribute2 = reader.GetAttribute("Id");
				// A reference is recorded only when Id is non-empty. A malformed Id makes the Guid
				// constructor throw out of the read, and a missing Name leaves the reference with
				// a null name.
				if (!string.IsNullOrEmpty(attribute2))
				{
					Guid guid = new Guid(attribute2);
					Model3.addInReference = new NamedIdentifier(guid, attribute);
					Model3.addInLoaded = false;
				}
			}

			/// <summary>
			/// Existing scenarios are removed when the Scenarios element starts, so the scenarios
			/// in the file replace the current ones instead of adding to them.
			/// </summary>
			internal void ClearScenarios(XmlReader reader)
			{
				((IList)Model3).Clear();
			}

			internal bool ReadScenarios(XmlReader reader)
			{
				// Scenarios are read only when Context.blg is true; otherwise each scenario child
				// is reported as not read.
				return (Context.blg && ExperimentScenario.ReadScenario(reader, Context, Model3) != null);
			}

			internal bool ReadControls(XmlReader reader)
			{
				return ExperimentControl.ReadControl(reader, Context, Model3) != null;
			}

			internal bool ReadResponses(XmlReader reader)
			{
				return ExperimentResponse.TryReadResponse(reader, Context, Model3) != null;
			}

			internal bool ReadConstraints(XmlReader reader)
			{
				return ExperimentConstraint.CreateFromXml(reader, Context, Model3) != null;
			}

			internal bool ReadDataFileRef(XmlReader reader)
			{
				// HasChanges is set as soon as the element is seen, even if the referenced file
				// then fails to load.
				HasChanges = true;
				return XmlHelper.A(reader, "FileRef", DataFileElementHandler ?? (DataFileElementHandler = new XmlHelper.ElementReadAction(LoadDataFile)), null);
			}

			internal void LoadDataFile(XmlReader reader)
			{
				string attribute = reader.GetAttribute("Name");
				// Opens the file named by the Name attribute from the load context's archive. A
				// null stream is skipped silently, and a read failure becomes a warning on the
				// context instead of stopping the load.
				using (Stream stream = Context.GetArchive().OpenReadStream(attribute))
				{
					if (stream != null)
					{
						try
						{
							Model3.ReadResponseResults(stream);
						}
						catch (Exception ex)
						{
							Context.AddWarning(string.Format("Exception while loading: {0}, Message: {1}", attribute, ex.Message), null);
						}
					}
				}
			}

			internal bool ReadReplicationFileRef(XmlReader reader)
			{
				HasChanges = true;
				return XmlHelper.A(reader, "FileRef", ReplicationFileElementHandler ?? (ReplicationFileElementHandler = new XmlHelper.ElementReadAction(LoadReplicationFile)), null);
			}

			internal void LoadReplicationFile(XmlReader reader)
			{
				string attribute = reader.GetAttribute("Name");
				using (Stream stream = Context.GetArchive().OpenReadStream(attribute))
				{
					if (stream != null)
					{
						try
						{
							Model3.ReadInputParameterResults(stream);
						}
						catch (Exception ex)
						{
							Context.AddWarning(string.Format("Exception while loading: {0}, Message: {1}", attribute, ex.Message), null);
						}
					}
				}
			}

			internal bool ReadOutputFileRef(XmlReader reader)
			{
				// Unlike the two other result file handlers, this one does not set HasChanges.
				return XmlHelper.A(reader, "FileRef", OutputFileElementHandler ?? (OutputFileElementHandler = new XmlHelper.ElementReadAction(LoadOutputFile)), null);
			}

			internal void LoadOutputFile(XmlReader reader)
			{
				string attribute = reader.GetAttribute("Name");
				using (Stream stream = Context.GetArchive().OpenReadStream(attribute))
				{
					if (stream != null)
					{
						try
						{
							Model3.ReadUncertaintyResults(stream);
						}
						catch (Exception ex)
						{
							Context.AddWarning(string.Format("Exception while loading: {0}, Message: {1}", attribute, ex.Message), null);
						}
					}
				}
			}
		}

		private sealed class ParameterSetReaderHandler
		{
			/// <summary>
			/// Reads from the reader captured when the handler was created, not from the argument,
			/// and adds the parameter through the parent's Context and Model3.
			/// </summary>
			internal bool ReadParameterSet(XmlReader reader)
			{
				return ExperimentParameter.ReadExperimentParameter(Reader, Parent.Context, Parent.Model3) != null;
			}

			public XmlReader Reader;

			public ExperimentReadContext Parent;
		}

		private sealed class StatisticsCollector2
		{
			internal void AddStatisticDetail(Observation observation)
			{
				// Each observation becomes one detail row with the summary's identifier, unit type
				// and calculation context, plus the observation's sequence and value. The row is
				// appended to the owner's statisticsDetails.
				Owner.statisticsDetails.Add(new StatisticsReturnValueDetail(Summary.Identifier, observation.Sequence, observation.Value, Summary.UnitType, Summary.CalculationContext));
			}

			public Experiment2 Owner;

			public StatisticsReturnValueSummary Summary;
		}

		private sealed class ExperimentCopyContext
		{
			internal bool ReadExperimentElement(XmlReader reader)
			{
				// Loads only an element whose name matches ExperimentElement ordinally, into the
				// target's model document. The result is kept in LoadedExperiment, and a null
				// result reports the element as not read.
				if (string.CompareOrdinal(reader.Name, ExperimentElement) == 0)
				{
					LoadedExperiment = Experiment2.LoadExperiment(reader, Context, Target.ModelDocument(), Reader);
					return LoadedExperiment != null;
				}
				return false;
			}

			public LoadContext Context;

			public Experiment2 Target;

			public AddInDataSource.CustomReaderHandler Reader;

			public Experiment2 LoadedExperiment;
		}

		private sealed class ExpectedNameMatcher
		{
			internal bool MatchesName(DataImporter importer)
			{
				// The comparison is ordinal and case-sensitive, so Orders does not match orders.
				return string.CompareOrdinal(importer.Name, ExpectedName) == 0;
			}

			public string ExpectedName;
		}

		private sealed class ScenarioComponentMatcher
		{
			internal bool MatchesTargetScenario(ScenarioObservations observations)
			{
				// True only for the target scenario's observation set, and only when every record
				// passes the cached IsNotNaN filter; an empty set passes All.
				return observations.Scenario == Target && Enumerable.All<ObservationRecord>(observations.GetObservations(), DelegateCache.ObservationValueFilter ?? (DelegateCache.ObservationValueFilter = new Func<ObservationRecord, bool>(DelegateCache.Instance.IsNotNaN)));
			}

			internal bool MatchesTargetOwner(StatisticCollector collector)
			{
				return collector.Scenario == Target;
			}

			public ExperimentScenario Target;
		}

		private sealed class ResponseNameMatcher
		{
			internal bool MatchesResponseName(ExperimentResponse response)
			{
				return NameComparer.a(response.Name, TableName);
			}

			public string TableName;
		}

		private sealed class ConstraintNameMatcher
		{
			internal bool MatchesConstraintName(ExperimentConstraint constraint)
			{
				return NameComparer.a(constraint.Name, ImporterName);
			}

			public string ImporterName;
		}

		/// <summary>
		/// Runs the prepared experiment on a background task; a call while a run is active completes
		/// at once.
		/// </summary>
		[AsyncStateMachine(typeof(ExperimentRunStateMachine))]
		private System.Threading.Tasks.Task StartRunAsync()
		{
			ExperimentRunStateMachine stateMachine = default(ExperimentRunStateMachine);
			stateMachine.builder = AsyncTaskMethodBuilder.Create();
			stateMachine.experiment = this;
			stateMachine.state = -1;
			stateMachine.builder.Start(ref stateMachine);
			return stateMachine.builder.Task;
		}

		/// <summary>
		/// Runs the replications of one scenario over the given parameter samples on a background task.
		/// </summary>
		[AsyncStateMachine(typeof(ParameterApplyStateMachine))]
		private System.Threading.Tasks.Task RunReplicationsAsync(ParameterItem[] parameters, ExperimentScenario target, int index)
		{
			ParameterApplyStateMachine stateMachine = default(ParameterApplyStateMachine);
			stateMachine.builder = AsyncTaskMethodBuilder.Create();
			stateMachine.experiment = this;
			stateMachine.parameters = parameters;
			stateMachine.target = target;
			stateMachine.index = index;
			stateMachine.state = -1;
			stateMachine.builder.Start(ref stateMachine);
			return stateMachine.builder.Task;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ExperimentRunStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// State -1 marks the first call, 0 the resumption after the await, and -2 completion.
			/// On the first call the run goes ahead only when the owner has no cancellation source.
			/// It then creates one, takes a hold from refreshThrottle and another from
			/// SummaryBinder().A(), and runs RunWithCancellation through TaskRunner.A with the
			/// token.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				RunCancellationContext context = null;
				int num = state;
				Experiment2 owner = experiment;
				bool alreadyRunning = false;
				try
				{
					if (num != 0)
					{
						context = new RunCancellationContext();
						context.Owner = experiment;
						if (owner.cancellation != null)
						{
							alreadyRunning = true;
						}
						else
						{
							owner.cancellation = new CancellationTokenSource();
							context.Token = owner.cancellation.Token;
							pendingLock = owner.refreshThrottle.BeginHold();
						}
					}
					if (!alreadyRunning)
					{
						try
						{
							if (num != 0)
							{
								secondaryLock = owner.SummaryBinder().A();
							}
							try
							{
								TaskAwaiter taskAwaiter;
								if (num != 0)
								{
									// If the task is still running, the state becomes 0 and the
									// method returns. The builder calls MoveNext again when the
									// task finishes, which skips the setup and resumes with the
									// stored awaiter.
									taskAwaiter = TaskRunner.A(new Action(context.RunWithCancellation), new CancellationToken?(context.Token)).GetAwaiter();
									if (!taskAwaiter.IsCompleted)
									{
										int num2 = 0;
										num = num2;
										state = num2;
										awaiter = taskAwaiter;
										builder.AwaitUnsafeOnCompleted<TaskAwaiter, ExperimentRunStateMachine>(ref taskAwaiter, ref this);
										return;
									}
								}
								else
								{
									taskAwaiter = awaiter;
									awaiter = default(TaskAwaiter);
									int num3 = -1;
									num = num3;
									state = num3;
								}
								// GetResult rethrows any exception from the run; the finally
								// blocks release the holds before the catch below sees it.
								taskAwaiter.GetResult();
							}
							finally
							{
								// The num < 0 test keeps the holds while the method is suspended
								// at the await, when num is 0. The holds are released once the run
								// has finished or failed.
								if (num < 0 && secondaryLock != null)
								{
									secondaryLock.Dispose();
								}
							}
							secondaryLock = null;
						}
						finally
						{
							if (num < 0 && pendingLock != null)
							{
								pendingLock.Dispose();
							}
						}
						pendingLock = null;
						// The cancellation source is cleared after the run so the next run can
						// start, also when the run throws.
						if (owner.cancellation != null)
						{
							owner.cancellation.Dispose();
							owner.cancellation = null;
						}
					}
				}
				catch (Exception exception)
				{
					// The alreadyRunning check stops a rejected second call from disposing the
					// active run's cancellation source.
					if (!alreadyRunning && owner.cancellation != null)
					{
						owner.cancellation.Dispose();
						owner.cancellation = null;
					}
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}

			public int state;

			public AsyncTaskMethodBuilder builder;

			public Experiment2 experiment;

			private IDisposable pendingLock;

			private IDisposable secondaryLock;

			private TaskAwaiter awaiter;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ParameterApplyStateMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				// Uses the same start guard as the whole-experiment run, but takes no refresh or
				// summary holds and passes no token to TaskRunner.A. The token reaches RunSamples
				// only through the context, with the parameters, the target scenario and the index
				// stored as Count.
				int num = state;
				Experiment2 owner = experiment;
				bool alreadyRunning = false;
				try
				{
					SampleRunContext context;
					TaskAwaiter taskAwaiter = default(TaskAwaiter);
					if (num != 0)
					{
						context = new SampleRunContext();
						context.Owner = experiment;
						context.Configurations = parameters;
						context.Instance = target;
						context.Count = index;
						if (owner.cancellation != null)
						{
							alreadyRunning = true;
						}
						else
						{
							owner.cancellation = new CancellationTokenSource();
							context.Token = owner.cancellation.Token;
							taskAwaiter = TaskRunner.A(new Action(context.RunSamples), null).GetAwaiter();
							if (!taskAwaiter.IsCompleted)
							{
								int num2 = 0;
								num = num2;
								state = num2;
								awaiter = taskAwaiter;
								builder.AwaitUnsafeOnCompleted<TaskAwaiter, ParameterApplyStateMachine>(ref taskAwaiter, ref this);
								return;
							}
						}
					}
					else
					{
						taskAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						int num3 = -1;
						num = num3;
						state = num3;
					}
					if (!alreadyRunning)
					{
						// Reached directly when the task finished synchronously, or after
						// resumption with the saved awaiter. In both cases GetResult raises any
						// failure, and the catch then clears the source.
						taskAwaiter.GetResult();
						if (owner.cancellation != null)
						{
							owner.cancellation.Dispose();
							owner.cancellation = null;
						}
					}
				}
				catch (Exception exception)
				{
					if (!alreadyRunning && owner.cancellation != null)
					{
						owner.cancellation.Dispose();
						owner.cancellation = null;
					}
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}

			public int state;

			public AsyncTaskMethodBuilder builder;

			public Experiment2 experiment;

			public ParameterItem[] parameters;

			public ExperimentScenario target;

			public int index;

			private TaskAwaiter awaiter;
		}

		/// <summary>
		/// Yields a wrapped control for each property definition from experiment.Bw().a() that
		/// IsVisibleControl accepts, and then a wrapped entry for each DataImporter from
		/// EnumerateResponses. State 0 means not started, 1 paused among definitions, 2 paused
		/// among importers, and -3 and -4 inside those loops; -1 and -2 mean finished or disposed.
		/// The owner field is read on every MoveNext, so it must be set before the first call.
		/// </summary>
		private sealed class ControlEnumerator : IEnumerator<IExperimentControl>, IEnumerator, IDisposable
		{
			[DebuggerHidden]
			public ControlEnumerator(int state)
			{
				this.state = state;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// Disposes only the inner enumerator that is live in the current state, then moves
				// to -2 so that later MoveNext calls return false.
				switch (state)
				{
				case -3:
				case 1:
					try
					{
					}
					finally
					{
						DisposeParameters();
					}
					break;
				case -4:
				case 2:
					try
					{
					}
					finally
					{
						DisposeSources();
					}
					break;
				}
				parameterEnumerator = default(List<PropertyDefinition>.Enumerator);
				sourceEnumerator = null;
				state = -2;
			}

			bool IEnumerator.MoveNext()
			{
				bool completed = false;
				try
				{
					Experiment2 experiment = owner;
					bool readParameters;
					switch (state)
					{
					case 0:
						state = -1;
						parameterEnumerator = experiment.Bw().a();
						state = -3;
						readParameters = true;
						break;
					case 1:
						state = -3;
						readParameters = true;
						break;
					case 2:
						state = -4;
						readParameters = false;
						break;
					default:
						completed = true;
						return false;
					}
					if (readParameters)
					{
						while (parameterEnumerator.MoveNext())
						{
							PropertyDefinition current = parameterEnumerator.Current;
							if (experiment.IsVisibleControl(current))
							{
								currentControl = experiment.WrapResponse(current);
								state = 1;
								completed = true;
								return true;
							}
						}
						// When the definitions run out, their enumerator is disposed and the
						// importer enumeration starts. State -4 makes a failure in the next step
						// dispose the importer enumerator.
						DisposeParameters();
						parameterEnumerator = default(List<PropertyDefinition>.Enumerator);
						sourceEnumerator = experiment.EnumerateResponses().GetEnumerator();
						state = -4;
					}
					if (sourceEnumerator.MoveNext())
					{
						DataImporter current2 = sourceEnumerator.Current;
						currentControl = experiment.WrapEntry(current2);
						state = 2;
						completed = true;
						return true;
					}
					DisposeSources();
					sourceEnumerator = null;
					completed = true;
					return false;
				}
				finally
				{
					// completed is false only when an exception escapes, and the enumerator then
					// disposes itself before the exception propagates.
					if (!completed)
					{
						((IDisposable)this).Dispose();
					}
				}
			}

			private void DisposeParameters()
			{
				// Setting -1 first means a later Dispose call finds no live inner enumerator and
				// does not dispose it a second time.
				state = -1;
				parameterEnumerator.Dispose();
			}

			private void DisposeSources()
			{
				state = -1;
				if (sourceEnumerator != null)
				{
					sourceEnumerator.Dispose();
				}
			}

			IExperimentControl IEnumerator<IExperimentControl>.Current
			{
				[DebuggerHidden]
				get
				{
					return currentControl;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				// Reset is not supported; a new enumeration is needed to start over.
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return currentControl;
				}
			}

			private int state;

			private IExperimentControl currentControl;

			public Experiment2 owner;

			private List<PropertyDefinition>.Enumerator parameterEnumerator;

			private IEnumerator<DataImporter> sourceEnumerator;
		}

		/// <summary>
		/// Yields each ObjectInstance from experiment.BX(), cast to IScenario, with the same state
		/// scheme as ControlEnumerator but with one inner list enumerator. An item that is not an
		/// IScenario makes the cast throw, and the enumerator then disposes itself.
		/// </summary>
		private sealed class ScenarioEnumerator : IEnumerator<IScenario>, IEnumerator, IDisposable
		{
			[DebuggerHidden]
			public ScenarioEnumerator(int state)
			{
				this.state = state;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				int num = state;
				if (num == -3 || num == 1)
				{
					try
					{
					}
					finally
					{
						DisposeScenarioItems();
					}
				}
				// Resetting to the default enumerator drops the reference to the list once
				// enumeration has ended.
				scenarioItems = default(List<ObjectInstance>.Enumerator);
				state = -2;
			}

			bool IEnumerator.MoveNext()
			{
				bool completed = false;
				try
				{
					int num = state;
					Experiment2 experiment = owner;
					if (num != 0)
					{
						if (num != 1)
						{
							completed = true;
							return false;
						}
						state = -3;
					}
					else
					{
						state = -1;
						// BX() is called on the first MoveNext, not when the enumerator is
						// constructed.
						scenarioItems = experiment.BX().GetEnumerator();
						state = -3;
					}
					if (scenarioItems.MoveNext())
					{
						ObjectInstance current = scenarioItems.Current;
						currentScenario = (IScenario)current;
						state = 1;
						completed = true;
						return true;
					}
					DisposeScenarioItems();
					scenarioItems = default(List<ObjectInstance>.Enumerator);
					completed = true;
					return false;
				}
				finally
				{
					if (!completed)
					{
						((IDisposable)this).Dispose();
					}
				}
			}

			private void DisposeScenarioItems()
			{
				state = -1;
				scenarioItems.Dispose();
			}

			IScenario IEnumerator<IScenario>.Current
			{
				[DebuggerHidden]
				get
				{
					return currentScenario;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return currentScenario;
				}
			}

			private int state;

			private IScenario currentScenario;

			public Experiment2 owner;

			private List<ObjectInstance>.Enumerator scenarioItems;
		}
	}
}
