/*
 * Supplies the experiment's glue for property grids, list binding, XML persistence and replication
 * runs. Paired private accessors route display properties to backing getters and setters, and
 * three readers turn XML elements into response, constraint and parameter items that are added to
 * the experiment's lists. Property descriptors expose each response as a read-only double column
 * on scenario rows, formatted to six significant digits, alongside a hidden companion property
 * that reports a background color from the response's bound checks. Small holder classes pair
 * captured state (an owner, a token, a name or an index) with one method, so that method can be
 * passed as a delegate for filtering, projecting, running replications or raising list-change
 * events. The read context routes each settings attribute to a setter on its Model3 experiment and
 * caches every setter delegate in a field after its first use.
 */
using System;
using System.Globalization;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Experimentation
{
	internal sealed partial class Experiment2 : App.Model.PropertyGridContext, System.ComponentModel.IBindingList, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList, System.ComponentModel.ITypedList, System.ComponentModel.ICancelAddNew, Dorvetec.IItemDescriptor, System.ComponentModel.INotifyPropertyChanged, App.Support2.IValueProvider2, GalteZa.IExperiment, GalteZa.IRunSetup, GalteZa.IExperimentControls, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentControl>, GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>, GalteZa.IExperimentResponses, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentResponse>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IExperimentConstraints, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentConstraint>, GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentConstraint>, GalteZa.IScenarios, GalteZa.INamedDorvetecCollection<GalteZa.IScenario>, GalteZa.IDorvetecCollection<GalteZa.IScenario>, System.Collections.Generic.IEnumerable<GalteZa.IScenario>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IExperimentParameters, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentParameter>, GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentParameter>, App.Expressions3.IUnitContext, System.IDisposable, global::Resources.ICollectionProvider, System.ComponentModel.IEditableObject
	{
		// The title is stored through the comparison-name accessors, so reading or writing the
		// title reads or writes the comparison name.
		private string GetTitle()
		{
			return this.GetComparisonName();
		}

		private void SetTitle(string value)
		{
			this.SetComparisonName(value);
		}

		// Forwards to cb with no transformation; SetLabel forwards to u.
		private string GetLabel()
		{
			return this.cb();
		}

		private void SetLabel(string value)
		{
			this.u(value);
		}

		// The instance tag is the SelectedResponseName property, so setting the tag changes which
		// response name is selected.
		private string GetInstanceTag()
		{
			return this.SelectedResponseName;
		}

		private void SetInstanceTag(string value)
		{
			this.SelectedResponseName = value;
		}

		// The replication count shares its storage with the replication batch size. The read
		// context's SetConcurrentLimit writes the same value, so the ConcurrentReplicationLimit
		// attribute and this property affect each other.
		private int GetReplicationCount()
		{
			return this.GetReplicationBatchSize();
		}

		private void SetReplicationCount(int value)
		{
			this.SetReplicationBatchSize(value);
		}

		private Experiment2.ReplicationRunType GetRunType()
		{
			return this.GetReplicationRunType();
		}

		private void SetRunType(Experiment2.ReplicationRunType value)
		{
			this.SetReplicationRunType(value);
		}

		// DistributeRuns is stored through the reset-statistics accessors, not through a field of
		// its own.
		private bool GetDistributeRuns()
		{
			return this.GetResetStatistics();
		}

		private void SetDistributeRuns(bool value)
		{
			this.SetResetStatistics(value);
		}

		// GenerateStatistics is stored through the show-statistics accessors.
		private bool GetGenerateStatistics()
		{
			return this.GetShowStatistics();
		}

		private void SetGenerateStatistics(bool value)
		{
			this.SetShowStatistics(value);
		}

		private string GetName()
		{
			return this.Name;
		}

		// The value must be non-null, because Trim is called on it. Leading and trailing
		// whitespace is dropped, so "  Run A " is stored as "Run A".
		private void SetName2(string value)
		{
			this.Name = value.Trim();
		}

		private void AddInstance(App.Model.ObjectInstance instance)
		{
			this.D(instance);
		}

		// Asks StatisticCollector.ReadStatistic for an item built against this experiment. A
		// non-null result is appended to ResponseStatistics and true is returned. A null result
		// adds nothing and returns false, so the bool tells the caller whether anything was taken
		// from the reader.
		private bool ReadResponse(System.Xml.XmlReader reader)
		{
			AddInLoader.StatisticCollector collector = AddInLoader.StatisticCollector.ReadStatistic(reader, this);
			if (collector != null)
			{
				this.ResponseStatistics.Add(collector);
				return true;
			}
			return false;
		}

		// Same pattern as ReadResponse: a non-null ScenarioObservations read from the element is
		// appended to Constraints and true is returned, otherwise nothing changes and false is
		// returned.
		private bool ReadConstraint(System.Xml.XmlReader reader)
		{
			App.Diagnostics.ScenarioObservations observations = App.Diagnostics.ScenarioObservations.ReadScenario(reader, this);
			if (observations != null)
			{
				this.Constraints.Add(observations);
				return true;
			}
			return false;
		}

		// Same pattern again: a non-null InputUncertaintyAnalysis goes into ExperimentInputList,
		// otherwise false is returned and the list is unchanged.
		private bool ReadParameter(System.Xml.XmlReader reader)
		{
			App.Diagnostics.InputUncertaintyAnalysis analysis = App.Diagnostics.InputUncertaintyAnalysis.ReadAnalysis(reader, this);
			if (analysis != null)
			{
				this.ExperimentInputList.Add(analysis);
				return true;
			}
			return false;
		}

		// Warning event arguments that carry an extra string key and integer index. The base
		// constructor is handed the source arguments, so the source's warning data comes along
		// with these two values.
		public class ExperimentEntry : App.Diagnostics.WarningEventArgs
		{
			public ExperimentEntry(string key, int index, App.Diagnostics.WarningEventArgs source) : base(source)
			{
				this.Key = key;
				this.Index = index;
			}

			[System.Runtime.CompilerServices.SpecialName]
			public string GetTime()
			{
				return this.Key;
			}

			[System.Runtime.CompilerServices.SpecialName]
			public int GetIndex()
			{
				return this.Index;
			}

			private string Key;

			private int Index;
		}

		// Adapts one add-in experiment parameter to a property grid row. Reads come straight from
		// the parameter's Value. Validation and changes are reported to the add-in under the
		// parameter's source key, and the add-in also supplies the drop-down choices.
		private class ParameterPropertyBinding : PropertyGrid.IGridProperty
		{
			internal ParameterPropertyBinding(AddInRegistry.ExperimentParameter parameter, GalteZa.Extensions.IExperimentationAddIn addIn)
			{
				this.Parameter = parameter;
				this.AddIn = addIn;
			}

			/// <summary>
			/// The value is taken with an "as string" cast, so a non-string value stores null. The
			/// add-in is notified only after Value has been updated, so it sees the new value.
			/// </summary>
			public void SetProperty(object value)
			{
				this.Parameter.Value = (value as string);
				this.AddIn.ExperimentParameterValueChanged(this.Parameter.GetSourceKey(), this.Parameter);
			}

			public object GetProperty()
			{
				return this.Parameter.Value;
			}

			/// <summary>
			/// Non-null values are converted with ToString before being passed to the add-in, and
			/// null is passed as null. The add-in's answer and any error text it writes into error
			/// are returned unchanged.
			/// </summary>
			public bool ValidateProperty(object value, ref string error)
			{
				return this.AddIn.ExperimentParameterValueChanging(this.Parameter.GetSourceKey(), this.Parameter, (value != null) ? value.ToString() : null, ref error);
			}

			/// <summary>
			/// Always true, so the grid always routes edits through ValidateProperty.
			/// </summary>
			public bool HasValidator()
			{
				return true;
			}

			public Type ValueType
			{
				get
				{
					return typeof(string);
				}
			}

			public bool IsVisible()
			{
				return true;
			}

			public bool IsEnabled()
			{
				return true;
			}

			/// <summary>
			/// Intentionally empty: the row reports itself as enabled at all times, whatever is
			/// requested here.
			/// </summary>
			public void SetEnabled(bool enabled)
			{
			}

			public System.Drawing.Color GetColor()
			{
				return System.Drawing.Color.Empty;
			}

			public int ImageIndex()
			{
				return -1;
			}

			/// <summary>
			/// With no add-in the grid gets null, meaning no list of choices. Otherwise the
			/// add-in's sequence for this parameter is copied into a new array, so later changes to
			/// the add-in's data do not alter the array already returned.
			/// </summary>
			public string[] DisplayedValuesNeeded()
			{
				if (this.AddIn == null)
				{
					return null;
				}
				return new System.Collections.Generic.List<string>(this.AddIn.GetExperimentParameterListValues(this.Parameter.GetSourceKey(), this.Parameter)).ToArray();
			}

			public string ErrorText
			{
				get
				{
					return null;
				}
			}

			public PropertyGrid.IObjectCollection GetChildren()
			{
				return null;
			}

			private AddInRegistry.ExperimentParameter Parameter;

			private GalteZa.Extensions.IExperimentationAddIn AddIn;
		}

		// Four separate lists for responses, constraints, parameters and return-value summaries.
		// Each starts empty. Being readonly, the list references cannot be replaced, but their
		// contents can still be changed.
		private class ExperimentDataLists
		{
			public ExperimentDataLists()
			{
			}

			public readonly System.Collections.Generic.List<AddInLoader.StatisticCollector> Responses = new System.Collections.Generic.List<AddInLoader.StatisticCollector>();

			public readonly System.Collections.Generic.List<App.Diagnostics.ScenarioObservations> Constraints = new System.Collections.Generic.List<App.Diagnostics.ScenarioObservations>();

			public readonly System.Collections.Generic.List<App.Diagnostics.InputUncertaintyAnalysis> Parameters = new System.Collections.Generic.List<App.Diagnostics.InputUncertaintyAnalysis>();

			public readonly System.Collections.Generic.List<Dorvetec.Containers.StatisticsReturnValueSummary> ReturnValueSummaries = new System.Collections.Generic.List<Dorvetec.Containers.StatisticsReturnValueSummary>();
		}

		// Exposes one add-in response as a read-only double column on ExperimentScenario rows. The
		// property name is the response name plus "_ExperimentResponse", so a response called
		// "Throughput" becomes "Throughput_ExperimentResponse".
		public class ResponseDescriptor : System.ComponentModel.PropertyDescriptor
		{
			public ResponseDescriptor(AddInRegistry.ExperimentResponse response) : base(response.Name + "_ExperimentResponse", null)
			{
				this.Response = response;
			}

			/// <summary>
			/// A new array is built on every read. The Responses category groups the columns. The
			/// display-name attribute reuses DisplayName, and the background-color attribute names
			/// this property plus "Color". That matches a ResponseColorPropertyDescriptor built
			/// with this descriptor's Name, giving for example
			/// "Throughput_ExperimentResponseColor". "G6" keeps six significant digits.
			/// </summary>
			protected override Attribute[] AttributeArray
			{
				get
				{
					return new Attribute[]
					{
						new System.ComponentModel.CategoryAttribute("Responses"),
						new System.ComponentModel.DisplayNameAttribute(this.DisplayName),
						new Dorvetec.Containers.DynamicDisplayBackgroundColorPropertyAttribute(this.Name + "Color"),
						new System.ComponentModel.DataAnnotations.DisplayFormatAttribute
						{
							DataFormatString = "G6"
						},
						new Dorvetec.Containers.UseTypeDescriptorForStringDisplayAttribute()
					};
				}
				set
				{
					base.AttributeArray = value;
				}
			}

			/// <summary>
			/// The response's name with its units is what the grid shows as the column header.
			/// </summary>
			public override string DisplayName
			{
				get
				{
					return this.Response.DisplayNameWithUnits;
				}
			}

			/// <summary>
			/// A null component yields null through the null-conditional call. Any other component
			/// must be an ExperimentScenario, or the cast throws. A scenario with no statistic for
			/// this response also yields null; otherwise the statistic's converted average is
			/// returned as a boxed double.
			/// </summary>
			public override object GetValue(object component)
			{
				AddInLoader.StatisticDisplay statistic = ((ExperimentScenario)component)?.GetResponseStatistic(this.Response);
				if (statistic == null)
				{
					return null;
				}
				return statistic.ConvertedAverage();
			}

			public override Type ComponentType
			{
				get
				{
					return typeof(ExperimentScenario);
				}
			}

			public override Type PropertyType
			{
				get
				{
					return typeof(double);
				}
			}

			public override bool IsReadOnly
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// The column is read-only, so setting and resetting both throw NotSupportedException,
			/// which agrees with IsReadOnly and CanResetValue.
			/// </summary>
			public override void SetValue(object component, object value)
			{
				throw new NotSupportedException();
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override void ResetValue(object component)
			{
				throw new NotSupportedException();
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}

			/// <summary>
			/// The column's converter is one SixDigitDoubleConverter instance per descriptor,
			/// created when the descriptor is created.
			/// </summary>
			public override System.ComponentModel.TypeConverter Converter
			{
				get
				{
					return this.ConverterInstance;
				}
			}

			private AddInRegistry.ExperimentResponse Response;

			private readonly System.ComponentModel.TypeConverter ConverterInstance = new Experiment2.SixDigitDoubleConverter();
		}

		// Extends DoubleConverter so that double-to-string conversion uses "G6". Other conversions
		// and other value types fall back to the base behavior.
		private class SixDigitDoubleConverter : System.ComponentModel.DoubleConverter
		{
			public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
			{
				return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
			}

			public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// Only values whose runtime type is exactly double take the "G6" path. For
				// example, 3.14159265 becomes "3.14159" and 1234567.0 becomes "1.23457E+06". A
				// null value, or any other type such as a boxed float, goes to the base converter.
				if (destinationType == typeof(string))
				{
					object candidate = value;
					if (candidate != null && candidate.GetType() == typeof(double))
					{
						return ((double)value).ToString("G6");
					}
				}
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		// A hidden companion property, named the given name plus "Color", that reports the
		// background colors for one response's cell on a scenario row.
		private class ResponseColorPropertyDescriptor : System.ComponentModel.PropertyDescriptor
		{
			internal ResponseColorPropertyDescriptor(string name, AddInRegistry.ExperimentResponse response) : base(name + "Color", null)
			{
				this.Response = response;
			}

			/// <summary>
			/// BrowsableAttribute(false) keeps this property out of the visible grid columns while
			/// still letting it be looked up by name.
			/// </summary>
			protected override Attribute[] AttributeArray
			{
				get
				{
					return new Attribute[]
					{
						new System.ComponentModel.BrowsableAttribute(false)
					};
				}
				set
				{
					base.AttributeArray = value;
				}
			}

			/// <summary>
			/// The checks are tried in order and the first match wins. A bad response gives primary
			/// LightGoldenrodYellow with no alternate. Below the lower bound gives primary Tomato
			/// with alternate BurlyWood. Above the upper bound keeps primary BurlyWood and sets
			/// alternate Tomato. Otherwise the result is BurlyWood with an empty alternate. The
			/// same defaults apply when the component is not an ExperimentScenario or has no
			/// statistic for the response.
			/// </summary>
			public override object GetValue(object component)
			{
				System.Drawing.Color color = System.Drawing.Color.BurlyWood;
				System.Drawing.Color alternateColor = System.Drawing.Color.Empty;
				ExperimentScenario scenario = component as ExperimentScenario;
				if (scenario != null)
				{
					AddInLoader.StatisticDisplay statistic = scenario.GetResponseStatistic(this.Response);
					if (statistic != null)
					{
						if (statistic.IsBadResponse())
						{
							color = System.Drawing.Color.LightGoldenrodYellow;
						}
						else if (statistic.IsBelowLowerBound())
						{
							alternateColor = color;
							color = System.Drawing.Color.Tomato;
						}
						else if (statistic.IsAboveUpperBound())
						{
							alternateColor = System.Drawing.Color.Tomato;
						}
					}
				}
				return new Dorvetec.Containers.DynamicDisplayBackgroundColorInfo(color, alternateColor);
			}

			public override Type PropertyType
			{
				get
				{
					return typeof(Dorvetec.Containers.DynamicDisplayBackgroundColorInfo);
				}
			}

			/// <summary>
			/// ComponentType is declared as ObjectInstance, but GetValue only reads statistics when
			/// the object is an ExperimentScenario.
			/// </summary>
			public override Type ComponentType
			{
				get
				{
					return typeof(App.Model.ObjectInstance);
				}
			}

			public override bool IsReadOnly
			{
				get
				{
					return true;
				}
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			/// <summary>
			/// Reset and set are deliberately empty, so writes are silently ignored instead of
			/// throwing as they do in ResponseDescriptor.
			/// </summary>
			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}

			private AddInRegistry.ExperimentResponse Response;
		}

		// A single stateless Instance whose methods serve as predicates, selectors and actions
		// over tables, bindings, importers, scenarios and observation records.
		[Serializable]
		private sealed class DelegateCache
		{
			public DelegateCache()
			{
			}

			internal bool IsBootstrapEligible(App.Tables.Table2 table)
			{
				return Experiment2.HasMultipleNodes(table);
			}

			/// <summary>
			/// A binding counts as having outputs only when it has an add-in and that add-in
			/// reports at least one configuration; a null add-in gives false without a call.
			/// </summary>
			internal bool HasOutputs(App.Definitions.NamedDataBinding binding)
			{
				return binding.AddIn != null && binding.AddIn.GetConfigurations().Count > 0;
			}

			internal bool IsCalibrated(App.Tables.Table2 table)
			{
				return Experiment2.HasNodeMatch(table);
			}

			internal bool IsSupported(App.Properties.DataImporter importer)
			{
				return Experiment2.HasBindings(importer);
			}

			internal int GetSampleCount(App.Diagnostics.BootstrapEntry entry)
			{
				return entry.GetCount();
			}

			/// <summary>
			/// Expects an ExperimentScenario and reports its IsResultsStale flag.
			/// </summary>
			internal bool IsPinned(App.Model.ObjectInstance instance)
			{
				return (instance as ExperimentScenario).IsResultsStale;
			}

			internal App.Diagnostics.ParameterItem GetSummary(App.Diagnostics.BootstrapEntry entry)
			{
				return entry.GetCollector();
			}

			/// <summary>
			/// Each (name, values) pair that the collector yields is expanded by SelectSamples into
			/// one sample per value, and every sample is tagged with the given replication. The
			/// result is lazy, so the collector's data is read only when the sequence is
			/// enumerated.
			/// </summary>
			internal System.Collections.Generic.IEnumerable<Dorvetec.Experimentation.ExperimentInputUncertaintyInputParameterSample> ExpandUncertaintySamples(App.Diagnostics.BootstrapEntry entry, int replication)
			{
				Experiment2.SampleSelectContext context = new Experiment2.SampleSelectContext();
				context.ReplicationIndex = replication;
				return entry.GetCollector().a().SelectMany(context.SelectSamples);
			}

			internal void ResetInstance(App.Model.ObjectInstance instance)
			{
				((ExperimentScenario)instance).ResetResults();
			}

			/// <summary>
			/// IsReadyToRun and IsComplete apply the same test: the table must have an export
			/// binding and be cached.
			/// </summary>
			internal bool IsReadyToRun(App.Tables.Table2 table)
			{
				return table.HasExportBinding() && table.IsCached();
			}

			internal bool IsComplete(App.Tables.Table2 table)
			{
				return table.HasExportBinding() && table.IsCached();
			}

			/// <summary>
			/// Accepts 1 and above. For 0 or a negative value, error is set to a resource string
			/// and false is returned.
			/// </summary>
			internal bool ValidateAboveZero(int value, ref string error)
			{
				if (value > 0)
				{
					return true;
				}
				error = AddInContexts.ResourceStrings.no();
				return false;
			}

			/// <summary>
			/// Accepts 0 and above; only negative values set error and return false.
			/// </summary>
			internal bool ValidateNonNegative(int value, ref string error)
			{
				if (value >= 0)
				{
					return true;
				}
				error = AddInContexts.ResourceStrings.nO();
				return false;
			}

			internal string GetResponseName(AddInRegistry.ExperimentResponse response)
			{
				return response.Name;
			}

			internal bool IsAvailable(App.Tables.Table2 table)
			{
				return Experiment2.HasMultipleNodes(table);
			}

			internal bool IsActiveReplication(App.Properties.DataImporter importer)
			{
				return Experiment2.HasBindings(importer);
			}

			internal bool HasObservations(AddInLoader.StatisticCollector collector)
			{
				return collector.Observations.Count > 0;
			}

			internal bool HasValues(App.Diagnostics.ScenarioObservations observations)
			{
				return observations.GetObservations().Count > 0;
			}

			internal bool HasSamples(App.Diagnostics.InputUncertaintyAnalysis analysis)
			{
				return analysis.GetEntries().Count > 0;
			}

			/// <summary>
			/// Calls GetOrCreateReplicationResult for numbers 1 through ReplicationsCompleted + 1.
			/// With two replications completed, for example, it asks for results 1, 2 and 3.
			/// Objects that are not ExperimentScenario are skipped. RunReplicationsAgain below
			/// performs the same loop.
			/// </summary>
			internal void RunReplications(App.Model.ObjectInstance instance)
			{
				ExperimentScenario scenario = instance as ExperimentScenario;
				if (scenario != null)
				{
					for (int index = 0; index <= scenario.ReplicationsCompleted; index++)
					{
						scenario.GetOrCreateReplicationResult(index + 1);
					}
				}
			}

			internal void RunReplicationsAgain(App.Model.ObjectInstance instance)
			{
				ExperimentScenario scenario = instance as ExperimentScenario;
				if (scenario != null)
				{
					for (int index = 0; index <= scenario.ReplicationsCompleted; index++)
					{
						scenario.GetOrCreateReplicationResult(index + 1);
					}
				}
			}

			internal string GetOutputName(App.Definitions.NamedDataBinding binding)
			{
				return binding.Name;
			}

			internal string GetInstanceName(App.Model.ObjectInstance instance)
			{
				return instance.InstanceName;
			}

			/// <summary>
			/// A group is a duplicate when it holds more than one instance. Count enumerates the
			/// whole group to find out.
			/// </summary>
			internal bool HasDuplicates(System.Linq.IGrouping<string, App.Model.ObjectInstance> group)
			{
				return group.Count<App.Model.ObjectInstance>() > 1;
			}

			internal string GetGroupKey(System.Linq.IGrouping<string, App.Model.ObjectInstance> group)
			{
				return group.Key;
			}

			/// <summary>
			/// Keeps records whose value is a real number; NaN values are filtered out.
			/// </summary>
			internal bool IsNotNaN(AddInLoader.ObservationRecord record)
			{
				return !double.IsNaN(record.GetValue());
			}

			internal int CountValues(App.Diagnostics.ScenarioObservations observations)
			{
				return observations.GetObservations().Count;
			}

			internal int CountSamples(AddInLoader.StatisticCollector collector)
			{
				return collector.ObservationRecords.Count;
			}

			internal double GetValue2(AddInLoader.ObservationRecord record)
			{
				return record.GetValue();
			}

			internal double GetRawValue(AddInLoader.ObservationRecord record)
			{
				return record.GetValue();
			}

			/// <summary>
			/// One shared instance, created once, whose methods can be bound to delegates.
			/// </summary>
			public static readonly Experiment2.DelegateCache Instance = new Experiment2.DelegateCache();

			/// <summary>
			/// Static delegate slots whose signatures line up with the instance methods above, such
			/// as Func&lt;Table2, bool&gt; for the table predicates, so a bound delegate can be
			/// stored once and reused.
			/// </summary>
			public static Func<App.Tables.Table2, bool> HasScenarioFilter;

			public static Func<App.Definitions.NamedDataBinding, bool> HasOutputsFilter;

			public static Func<App.Tables.Table2, bool> AfkFilterB;

			public static Func<App.Properties.DataImporter, bool> ReplicationFilterA;

			public static Func<App.Diagnostics.BootstrapEntry, int> SampleCountSelector;

			public static Func<App.Model.ObjectInstance, bool> IsPinnedFilter;

			public static Func<App.Diagnostics.BootstrapEntry, App.Diagnostics.ParameterItem> SummarySelector;

			public static Func<App.Diagnostics.BootstrapEntry, int, System.Collections.Generic.IEnumerable<Dorvetec.Experimentation.ExperimentInputUncertaintyInputParameterSample>> UncertaintySampleSelector;

			public static Action<App.Model.ObjectInstance> InstanceRunAction;

			public static Func<App.Tables.Table2, bool> AfkFilterC;

			public static Func<App.Tables.Table2, bool> AfkFilterD;

			public static PropertyGrid.PropertyValidator<int> IntListSelectorA;

			public static PropertyGrid.PropertyValidator<int> IntListSelectorB;

			public static Converter<AddInRegistry.ExperimentResponse, string> ResponseNameSelector;

			public static Func<App.Tables.Table2, bool> AfkFilterE;

			public static Func<App.Properties.DataImporter, bool> ReplicationFilterB;

			public static Func<AddInLoader.StatisticCollector, bool> ObservationFilter;

			public static Func<App.Diagnostics.ScenarioObservations, bool> SummaryFilter;

			public static Func<App.Diagnostics.InputUncertaintyAnalysis, bool> ValueFilter;

			public static Action<App.Model.ObjectInstance> InstanceRunActionB;

			public static Action<App.Model.ObjectInstance> InstanceResetAction;

			public static Func<App.Definitions.NamedDataBinding, string> OutputNameSelector;

			public static Func<App.Model.ObjectInstance, string> InstanceNameSelector;

			public static Func<System.Linq.IGrouping<string, App.Model.ObjectInstance>, bool> GroupFilter;

			public static Func<System.Linq.IGrouping<string, App.Model.ObjectInstance>, string> GroupKeySelector;

			public static Func<AddInLoader.ObservationRecord, bool> ObservationValueFilter;

			public static Func<App.Diagnostics.ScenarioObservations, int> SummaryCountSelector;

			public static Func<AddInLoader.StatisticCollector, int> ObservationCountSelector;

			public static Func<AddInLoader.ObservationRecord, double> ValueSelectorA;

			public static Func<AddInLoader.ObservationRecord, double> ValueSelectorB;
		}

		// Pairs an owner experiment with a cancellation token so that a parameterless method can
		// start a run. The run is given no configurations, no instance and a count of 0.
		private sealed class RunCancellationContext
		{
			public RunCancellationContext()
			{
			}

			internal void RunWithCancellation()
			{
				this.Owner.activeRun.RunReplications(this.Token, null, null, 0);
			}

			public Experiment2 Owner;

			public System.Threading.CancellationToken Token;
		}

		// Captures one instance so that input parameters can be filtered by whether they can
		// bootstrap from it.
		private sealed class ObservationFilterContext
		{
			public ObservationFilterContext()
			{
			}

			internal bool MatchesInstance(ValueProviders.InputParameter2 parameter)
			{
				return parameter.CanBootstrapFrom(this.Instance);
			}

			public App.Model.ObjectInstance Instance;
		}

		// Captures one scenario. It matches uncertainty analyses that belong to that scenario, and
		// it builds per-parameter info from the parameter's name, its bootstrap sample count and
		// its moments for that scenario.
		private sealed class ReplicationMomentsContext
		{
			public ReplicationMomentsContext()
			{
			}

			internal bool IsSameInstance(App.Diagnostics.InputUncertaintyAnalysis analysis)
			{
				// Uses == on the analysis's Scenario against the captured instance, so an analysis
				// matches only this scenario.
				return analysis.Scenario == this.Instance;
			}

			internal App.Diagnostics.InputParameterInfo BuildMoments(ValueProviders.InputParameter2 parameter)
			{
				return new App.Diagnostics.InputParameterInfo(parameter.Name, parameter.GetNumberOfDataSamplesForBootstrap(this.Instance), parameter.CalculateMoments(this.Instance));
			}

			public ExperimentScenario Instance;
		}

		// Holds everything one sampling run needs (owner, configurations, scenario, count and
		// token), so that RunSamples can be called with no arguments, for example from a task.
		private sealed class SampleRunContext
		{
			public SampleRunContext()
			{
			}

			internal void RunSamples()
			{
				this.Owner.activeRun.RunReplications(this.Token, this.Configurations, this.Instance, this.Count);
			}

			public Experiment2 Owner;

			public App.Diagnostics.ParameterItem[] Configurations;

			public ExperimentScenario Instance;

			public int Count;

			public System.Threading.CancellationToken Token;
		}

		// Keeps instances for which Csv.NameComparer.a returns true given the instance name and
		// the value that the captured event arguments return from A. The filters B, C and D below
		// differ only in their field names.
		private sealed class InstanceNameFilterA
		{
			public InstanceNameFilterA()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.NamePattern.A());
			}

			public App.Diagnostics.ReplicationEventArgs NamePattern;
		}

		private sealed class InstanceNameFilterB
		{
			public InstanceNameFilterB()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.NameFilterText.A());
			}

			public App.Diagnostics.ReplicationEventArgs NameFilterText;
		}

		private sealed class InstanceNameFilterC
		{
			public InstanceNameFilterC()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.PatternB.A());
			}

			public App.Diagnostics.ReplicationEventArgs PatternB;
		}

		private sealed class InstanceNameFilterD
		{
			public InstanceNameFilterD()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.PatternC.A());
			}

			public App.Diagnostics.ReplicationEventArgs PatternC;
		}

		// Matches instances against the scenario name of a captured replication result, using the
		// same Csv.NameComparer.a call; ListNameFilterB is identical.
		private sealed class ListNameFilterA
		{
			public ListNameFilterA()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.ListSource.GetScenarioName());
			}

			public AddInRegistry.ReplicationResult ListSource;
		}

		private sealed class ListNameFilterB
		{
			public ListNameFilterB()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.ListSourceB.GetScenarioName());
			}

			public AddInRegistry.ReplicationResult ListSourceB;
		}

		// Holds the replication number that SelectSamples stamps on every sample it creates.
		private sealed class SampleSelectContext
		{
			public SampleSelectContext()
			{
			}

			/// <summary>
			/// Turns one (name, values) pair into one sample per value through a fresh item
			/// context. For example, ("Arrival", [1.2, 3.4]) with ReplicationIndex 5 yields samples
			/// ("Arrival", 5, 1.2) and ("Arrival", 5, 3.4). The Select is deferred, so
			/// ReplicationIndex is read when the result is enumerated.
			/// </summary>
			internal System.Collections.Generic.IEnumerable<Dorvetec.Experimentation.ExperimentInputUncertaintyInputParameterSample> SelectSamples(System.Tuple<string, double[]> samples)
			{
				Experiment2.SampleItemContext item = new Experiment2.SampleItemContext();
				item.Parent = this;
				item.SampleTuple = samples;
				return item.SampleTuple.Item2.Select(item.CreateSample);
			}

			public int ReplicationIndex;
		}

		// Per-pair state for SelectSamples. The parameter name comes from the tuple, and the
		// replication number comes from the parent context at the moment each sample is created.
		private sealed class SampleItemContext
		{
			public SampleItemContext()
			{
			}

			internal Dorvetec.Experimentation.ExperimentInputUncertaintyInputParameterSample CreateSample(double value)
			{
				return new Dorvetec.Experimentation.ExperimentInputUncertaintyInputParameterSample(this.SampleTuple.Item1, this.Parent.ReplicationIndex, value);
			}

			public System.Tuple<string, double[]> SampleTuple;

			public Experiment2.SampleSelectContext Parent;
		}

		private sealed class ResponseSampleContext
		{
			public ResponseSampleContext()
			{
			}

			/// <summary>
			/// Reads the entry's values for the captured ResponseName and wraps each value with the
			/// replication number and that name. As with samples, the projection runs lazily.
			/// </summary>
			internal System.Collections.Generic.IEnumerable<Dorvetec.Experimentation.ExperimentInputUncertaintyResponseValue> SelectResponseValues(App.Diagnostics.BootstrapEntry entry, int replication)
			{
				Experiment2.ResponseSampleItemContext item = new Experiment2.ResponseSampleItemContext();
				item.Parent = this;
				item.ReplicationNumber = replication;
				return entry.GetValues(this.ResponseName).Select(item.CreateResponseValue);
			}

			public string ResponseName;
		}

		private sealed class ResponseSampleItemContext
		{
			public ResponseSampleItemContext()
			{
			}

			/// <summary>
			/// Reads ResponseName through Parent each time it runs, so changing the parent's name
			/// before enumeration changes the name on the values produced.
			/// </summary>
			internal Dorvetec.Experimentation.ExperimentInputUncertaintyResponseValue CreateResponseValue(double value)
			{
				return new Dorvetec.Experimentation.ExperimentInputUncertaintyResponseValue(this.ReplicationNumber, this.Parent.ResponseName, value);
			}

			public int ReplicationNumber;

			public Experiment2.ResponseSampleContext Parent;
		}

		// Keeps collectors whose ScenarioIndex is at least the reference's. With a reference at
		// index 3, collectors at 3, 4 and higher pass, while 0 through 2 are dropped. The two
		// filters below apply the same rule to observations and analyses.
		private sealed class MinimumOrderFilter
		{
			public MinimumOrderFilter()
			{
			}

			internal bool IsAtLeastReference(AddInLoader.StatisticCollector collector)
			{
				return collector.ScenarioIndex >= this.Reference.ScenarioIndex;
			}

			public AddInLoader.StatisticCollector Reference;
		}

		private sealed class MinimumSummaryFilter
		{
			public MinimumSummaryFilter()
			{
			}

			internal bool IsAtLeastReference(App.Diagnostics.ScenarioObservations observations)
			{
				return observations.GetScenarioIndex() >= this.Reference.GetScenarioIndex();
			}

			public App.Diagnostics.ScenarioObservations Reference;
		}

		private sealed class ExperimentInputFilter
		{
			public ExperimentInputFilter()
			{
			}

			internal bool IsAtLeastReference(App.Diagnostics.InputUncertaintyAnalysis analysis)
			{
				return analysis.GetScenarioIndex() >= this.Reference.GetScenarioIndex();
			}

			public App.Diagnostics.InputUncertaintyAnalysis Reference;
		}

		// Captures an owner, a control index and a property definition, so change notifications
		// for one control can be raised later without arguments.
		private sealed class ListChangeNotifier
		{
			public ListChangeNotifier()
			{
			}

			/// <summary>
			/// OnItemChanged forwards to NotifyControlAdded and OnItemAdded forwards to
			/// NotifyControlRemoved, each with the captured index and descriptor.
			/// </summary>
			internal void OnItemChanged()
			{
				this.Owner.NotifyControlAdded(this.Index, this.Descriptor);
			}

			internal void OnItemAdded()
			{
				this.Owner.NotifyControlRemoved(this.Index, this.Descriptor);
			}

			/// <summary>
			/// Control columns come after the shared base descriptors, so the event position is
			/// baseDescriptors.Count plus Index. With five base descriptors and Index 2, the
			/// reported position is 7. The event's descriptor is built from the captured property
			/// definition.
			/// </summary>
			internal void OnDescriptorChanged()
			{
				this.Owner.A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, Experiment2.baseDescriptors.Count + this.Index, App.Inventory.ExperimentControlDescriptor.CreateDescriptor(this.Descriptor)));
			}

			public Experiment2 Owner;

			public int Index;

			public App.Model.PropertyDefinition Descriptor;
		}

		private sealed class InstanceNameEqualsFilter
		{
			public InstanceNameEqualsFilter()
			{
			}

			/// <summary>
			/// The three filters below compare names through Csv.NameComparer.a against a captured
			/// string. NameEqualsFilter reads Name from objects it expects to be
			/// ExperimentScenario, and ParameterNameFilter compares experiment parameter names.
			/// </summary>
			internal bool MatchesInstanceName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a(instance.InstanceName, this.Name2);
			}

			public string Name2;
		}

		private sealed class NameEqualsFilter
		{
			public NameEqualsFilter()
			{
			}

			internal bool MatchesName(App.Model.ObjectInstance instance)
			{
				return Csv.NameComparer.a((instance as ExperimentScenario).Name, this.Name3);
			}

			public string Name3;
		}

		private sealed class ParameterNameFilter
		{
			public ParameterNameFilter()
			{
			}

			internal bool MatchesParameterName(GalteZa.IExperimentParameter parameter)
			{
				return Csv.NameComparer.a(parameter.Name, this.Name4);
			}

			public string Name4;
		}

		private sealed class InstanceNameCompareFilter
		{
			public InstanceNameCompareFilter()
			{
			}

			/// <summary>
			/// Unlike the neighboring filters, this one uses string.CompareTo, which is
			/// culture-sensitive and case-sensitive. The instance name must be non-null for the
			/// call to succeed.
			/// </summary>
			internal bool MatchesInstanceNameExactly(App.Model.ObjectInstance instance)
			{
				return instance.InstanceName.CompareTo(this.Name5) == 0;
			}

			public string Name5;
		}

		private sealed class ListChangedForwarder
		{
			public ListChangedForwarder()
			{
			}

			/// <summary>
			/// The state argument is ignored; the stored arguments are passed to Owner.A. The
			/// single object parameter fits callbacks such as System.Threading.SendOrPostCallback.
			/// </summary>
			internal void Forward(object state)
			{
				this.Owner.A(this.Args);
			}

			public Experiment2 Owner;

			public System.ComponentModel.ListChangedEventArgs Args;
		}

		private sealed class ExperimentWriteContext
		{
			public ExperimentWriteContext()
			{
			}

			/// <summary>
			/// Each parameter is expected to be an AddInRegistry.ExperimentParameter, and it writes
			/// itself to the shared writer.
			/// </summary>
			internal void WriteParameter(GalteZa.IExperimentParameter parameter)
			{
				(parameter as AddInRegistry.ExperimentParameter).WriteXml(this.Writer);
			}

			/// <summary>
			/// Objects that are not ExperimentScenario are skipped silently. Scenarios write
			/// themselves with both the writer and the write context.
			/// </summary>
			internal void WriteInstance(App.Model.ObjectInstance instance)
			{
				ExperimentScenario scenario = instance as ExperimentScenario;
				if (scenario != null)
				{
					scenario.WriteXml2(this.Writer, this.Context);
				}
			}

			public System.Xml.XmlWriter Writer;

			public Parsing.XmlWriteContext Context;
		}

		private sealed partial class ExperimentReadContext
		{
			public ExperimentReadContext()
			{
			}

			/// <summary>
			/// Reads the Name attribute first. When the load context's d() equals DQw, the name is
			/// passed through the model document's GenerateUniqueName. The model is renamed only
			/// when the result is non-empty and Csv.NameComparer.a returns false for it against the
			/// current name. Each later setting is handed to XmlHelper.A together with its
			/// attribute name and a setter on this context. Every setter delegate is created on
			/// first use and cached in its field, so repeated calls reuse the same delegates.
			/// </summary>
			internal void ReadSettings(System.Xml.XmlReader reader)
			{
				string text = reader.GetAttribute("Name");
				if (this.Context.d() == AddInContexts.LoadContext.ExperimentFormat.DQw)
				{
					text = this.Model3.ModelDocument().GenerateUniqueName(text);
				}
				if (!string.IsNullOrEmpty(text) && !Csv.NameComparer.a(text, this.Model3.Name))
				{
					this.Model3.Name = text;
				}
				Parsing.XmlHelper.A<StatisticConfidenceIntervalType>(reader, "ConfidenceLevel", this.ConfidenceLevelSetter ?? (this.ConfidenceLevelSetter = new System.Action<StatisticConfidenceIntervalType>(this.SetConfidenceLevel)));
				Parsing.XmlHelper.A(reader, "DefaultReplications", this.DefaultReplicationsSetter ?? (this.DefaultReplicationsSetter = new System.Action<int>(this.SetDefaultReplications)));
				Parsing.XmlHelper.A(reader, "ConcurrentReplicationLimit", this.ConcurrentLimitSetter ?? (this.ConcurrentLimitSetter = new System.Action<int>(this.SetConcurrentLimit)));
				Parsing.XmlHelper.A(reader, "LowerPercentile", this.LowerPercentileSetter ?? (this.LowerPercentileSetter = new System.Action<int>(this.SetLowerPercentile)));
				Parsing.XmlHelper.A(reader, "UpperPercentile", this.UpperPercentileSetter ?? (this.UpperPercentileSetter = new System.Action<int>(this.SetUpperPercentile)));
				Parsing.XmlHelper.A<Experiment2.ReplicationRunType>(reader, "ReplicationRunner", this.RunnerSetter ?? (this.RunnerSetter = new System.Action<Experiment2.ReplicationRunType>(this.SetRunner)));
				Parsing.XmlHelper.A(reader, "DistributeRuns", this.DistributeRunsSetter ?? (this.DistributeRunsSetter = new System.Action<bool>(this.SetDistributeRuns)));
				Parsing.XmlHelper.A(reader, "GenerateStatistics", this.GenerateStatisticsSetter ?? (this.GenerateStatisticsSetter = new System.Action<bool>(this.SetGenerateStatistics)));
				Parsing.XmlHelper.A(reader, "NumberOfReplicationsPerInputUncertaintyBootstrap", this.BootstrapReplicationsSetter ?? (this.BootstrapReplicationsSetter = new System.Action<int>(this.SetBootstrapReplications)));
				Parsing.XmlHelper.A(reader, "UseControlValuesWhenGeneratingScenarioNames", this.ControlValuesSetter ?? (this.ControlValuesSetter = new System.Action<bool>(this.SetControlValues)));
			}

			/// <summary>
			/// Stores the interval type before formatting, because the formatter reads the field
			/// that was just set to build confidenceLevelText. Reversing the two steps would leave
			/// the text describing the previous level.
			/// </summary>
			internal void SetConfidenceLevel(StatisticConfidenceIntervalType value)
			{
				this.Model3.confidenceIntervalType = value;
				this.Model3.confidenceLevelText = App.OwnerGantt.ConfidenceIntervalFormatter.FormatConfidenceInterval(this.Model3.confidenceIntervalType);
			}

			internal void SetDefaultReplications(int value)
			{
				this.Model3.DefaultReplicationsRequired = value;
			}

			/// <summary>
			/// Writes the replication batch size, the same storage that the outer
			/// SetReplicationCount uses.
			/// </summary>
			internal void SetConcurrentLimit(int value)
			{
				this.Model3.SetReplicationBatchSize(value);
			}

			internal void SetLowerPercentile(int value)
			{
				this.Model3.SetLowerPercentileValue(value);
			}

			internal void SetUpperPercentile(int value)
			{
				this.Model3.SetUpperPercentileValue(value);
			}

			internal void SetRunner(Experiment2.ReplicationRunType value)
			{
				this.Model3.SetReplicationRunType(value);
			}

			/// <summary>
			/// Mirrors the outer accessors: DistributeRuns goes to the reset-statistics setter and
			/// GenerateStatistics to the show-statistics setter.
			/// </summary>
			internal void SetDistributeRuns(bool value)
			{
				this.Model3.SetResetStatistics(value);
			}

			internal void SetGenerateStatistics(bool value)
			{
				this.Model3.SetShowStatistics(value);
			}

			internal void SetBootstrapReplications(int value)
			{
				this.Model3.SetReplications(value);
			}

			/// <summary>
			/// The UseControlValuesWhenGeneratingScenarioNames setting is routed to
			/// SetShowProgress.
			/// </summary>
			internal void SetControlValues(bool value)
			{
				this.Model3.SetShowProgress(value);
			}

			/// <summary>
			/// The load context whose d() result decides whether the loaded name is made unique.
			/// </summary>
			public AddInContexts.LoadContext Context;

			/// <summary>
			/// The experiment that receives every value read by this context.
			/// </summary>
			public Experiment2 Model3;

			public System.Xml.XmlReader Reader;

			public bool HasChanges;

			public AddInRegistry.AddInDataSource.CustomReaderHandler CustomReader;

			public System.Action<StatisticConfidenceIntervalType> ConfidenceLevelSetter;

			public System.Action<int> DefaultReplicationsSetter;

			public System.Action<int> ConcurrentLimitSetter;

			public System.Action<int> LowerPercentileSetter;

			public System.Action<int> UpperPercentileSetter;

			public System.Action<Experiment2.ReplicationRunType> RunnerSetter;

			public System.Action<bool> DistributeRunsSetter;

			public System.Action<bool> GenerateStatisticsSetter;

			public System.Action<int> BootstrapReplicationsSetter;

			public System.Action<bool> ControlValuesSetter;

			/// <summary>
			/// Further cached delegate and handler slots, each typed for one element or value
			/// reader. The null-coalescing pattern in ReadSettings fills slots like these on first
			/// use.
			/// </summary>
			public System.Action<double> ValueSetter;

			public Parsing.XmlHelper.ElementReadAction StatisticEditorA;

			public System.Action<string> NameSetter;

			public Parsing.XmlHelper.ElementHandler StatisticEditorB;

			public Parsing.XmlHelper.ElementReadAction AddInElementHandler;

			public Parsing.XmlHelper.ElementReadAction ScenariosElementHandler;

			public Parsing.XmlHelper.ElementHandler ScenariosContentHandler;

			public Parsing.XmlHelper.ElementHandler ControlsContentHandler;

			public Parsing.XmlHelper.ElementHandler ResponsesContentHandler;

			public Parsing.XmlHelper.ElementHandler ConstraintsContentHandler;

			public Parsing.XmlHelper.ElementReadAction DataFileElementHandler;

			public Parsing.XmlHelper.ElementHandler DataFileContentHandler;

			public Parsing.XmlHelper.ElementReadAction ReplicationFileElementHandler;

			public Parsing.XmlHelper.ElementHandler ReplicationFileContentHandler;

			public Parsing.XmlHelper.ElementReadAction OutputFileElementHandler;

			public Parsing.XmlHelper.ElementHandler OutputFileContentHandler;
		}
	}
}
