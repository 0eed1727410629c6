/*
 * Holds the DelegateCache part of ProjectController: a set of small instance methods whose
 * signatures fit Predicate, Func, Comparison and Action slots, plus ExportTokenFactory for
 * export-binding entries. Most methods forward one call or property access on their argument. A
 * few lazily build a delegate to another DelegateCache method bound to Instance and keep it in a
 * field with ??=, so that delegate is created on first use and reused afterwards. Methods that
 * take IPositionedObject test the runtime type, while the getters and setters beside them take the
 * concrete type and touch it directly. Which underlying member a getter or setter reaches is set
 * by its body, not by its name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AgentModel;
using AgentPopulations;
using AgentStatistics;
using App.Adapters2;
using App.Bindings;
using App.Caching;
using App.Commands;
using App.Containers;
using App.Definitions;
using App.Drawing;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Gauges;
using App.Model;
using App.Model2;
using App.Properties;
using App.Storage;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Constraints;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Displays;
using NamedView = App.Caching.NamedView;
using ICurrencyConversion = App.Support2.ICurrencyConversion;
using Editing;
using Presentation;
using Dorvetec.Engine.Libraries;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using EvlaRex;
using ValueProviders;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;


namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
		private sealed partial class DelegateCache
		{
			/// <summary>
			/// True when the value from conversion.CurrencyInfo.a() and CurrencyConverter.coT
			/// differ under that type's != operator; conversion and its CurrencyInfo must be
			/// non-null because both are dereferenced.
			/// </summary>
			internal bool IsNotBaseCurrency(ICurrencyConversion conversion)
			{
				return conversion.CurrencyInfo.a() != CurrencyConverter.coT;
			}
	
			/// <summary>
			/// Property-name tests for the work-day exception table: this and IsWorkDayDateEntry
			/// give the same result, true only when NameComparer.A accepts property.Name together
			/// with the fixed column name, so either can serve as the Predicate for that column.
			/// </summary>
			internal bool IsWorkDayDate(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDate");
			}
	
			internal bool IsWorkDayDateEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDate");
			}
	
			/// <summary>
			/// Writes the text straight into the time property's Value; this method does no parsing
			/// or checking of its own.
			/// </summary>
			internal void SetDateValue(ITimeProperty property, string value)
			{
				property.Value = value;
			}
	
			/// <summary>
			/// Reads the day-pattern cell of a work-day exception row. Returns null both when row.A
			/// yields nothing and when what it yields is not a ResourceValueColumn, so callers
			/// cannot tell those two cases apart.
			/// </summary>
			internal string GetDayPattern(TableRow row)
			{
				// DayPatternPredicate is filled on the first call through ??= and reused
				// afterwards, so lookups over many rows share one delegate; the delegate is bound
				// to Instance.
				ResourceValueColumn column = row.A(DayPatternPredicate ??= new Predicate<PropertyInstance>(Instance.IsDayPatternProperty), RuleOrigin.Cod) as ResourceValueColumn;
				if (column == null)
				{
					return null;
				}
				return column.HXJ;
			}
	
			internal bool IsDayPatternProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDayPattern");
			}
	
			/// <summary>
			/// Returns pattern.Name, giving a Func&lt;DayPattern2, string&gt; shape.
			/// </summary>
			internal string GetSourceName(DayPattern2 pattern)
			{
				return pattern.Name;
			}
	
			internal bool IsDayPatternEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDayPattern");
			}
	
			/// <summary>
			/// Stores the value in HXJ, the same member GetDayPattern reads back.
			/// </summary>
			internal void SetDayPattern(ResourceValueColumn column, string value)
			{
				column.HXJ = value;
			}
	
			/// <summary>
			/// Same lookup as GetDayPattern but for the description column and with no cast: any
			/// non-null result of row.A has its HXJ returned, and a null one gives null.
			/// </summary>
			internal string GetDescription(TableRow row)
			{
				PropertyInstance property = row.A(DescriptionPredicate ??= new Predicate<PropertyInstance>(Instance.IsDescriptionProperty), RuleOrigin.Cod);
				if (property == null)
				{
					return null;
				}
				return property.HXJ;
			}
	
			internal bool IsDescriptionProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDescription");
			}
	
			internal bool IsDescriptionEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkDayExceptionsDescription");
			}
	
			/// <summary>
			/// Writes the string into property.Value; SetPeriodDescription has the same body, so
			/// either can serve as the Action for a description cell.
			/// </summary>
			internal void SetEntryValue(PropertyInstance property, string value)
			{
				property.Value = value;
			}
	
			/// <summary>
			/// The start-time and end-time predicates come in identical pairs, each pair matching
			/// one fixed WorkPeriodExceptions column name through NameComparer.A.
			/// </summary>
			internal bool IsStartTimeProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsStartTime");
			}
	
			internal bool IsStartTimeEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsStartTime");
			}
	
			/// <summary>
			/// SetStartTimeValue and SetEndTimeValue both assign Value on the ITimeProperty passed
			/// in, so which column changes depends only on that argument.
			/// </summary>
			internal void SetStartTimeValue(ITimeProperty property, string value)
			{
				property.Value = value;
			}
	
			internal bool IsEndTimeProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsEndTime");
			}
	
			internal bool IsEndTimeEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsEndTime");
			}
	
			internal void SetEndTimeValue(ITimeProperty property, string value)
			{
				property.Value = value;
			}
	
			/// <summary>
			/// Reads the numeric value cell of a work-period exception row. When row.A yields null
			/// or something that is not a NumericProperty, the result is double.NaN, not zero; NaN
			/// compares unequal to everything, itself included, so callers must test with
			/// double.IsNaN.
			/// </summary>
			internal double GetPeriodValue(TableRow row)
			{
				NumericProperty numeric = row.A(PeriodValuePredicate ??= new Predicate<PropertyInstance>(Instance.IsValueProperty), RuleOrigin.Cod) as NumericProperty;
				if (numeric == null)
				{
					return double.NaN;
				}
				return numeric.GetRealValue();
			}
	
			internal bool IsValueProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsValue");
			}
	
			internal bool IsValueEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsValue");
			}
	
			/// <summary>
			/// Assigns the text as given to Value; GetPeriodValue later reads the number back
			/// through GetRealValue.
			/// </summary>
			internal void SetValueText(NumericProperty property, string value)
			{
				property.Value = value;
			}
	
			/// <summary>
			/// Works like GetDescription but through PeriodDescriptionPredicate, its own cached
			/// delegate, so the work-day and work-period description columns are matched
			/// separately.
			/// </summary>
			internal string GetPeriodDescription(TableRow row)
			{
				PropertyInstance property = row.A(PeriodDescriptionPredicate ??= new Predicate<PropertyInstance>(Instance.IsPeriodDescriptionProperty), RuleOrigin.Cod);
				if (property == null)
				{
					return null;
				}
				return property.HXJ;
			}
	
			internal bool IsPeriodDescriptionProperty(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsDescription");
			}
	
			internal bool IsPeriodDescriptionEntry(PropertyInstance property)
			{
				return NameComparer.A(property.Name, "WorkPeriodExceptionsDescription");
			}
	
			internal void SetPeriodDescription(PropertyInstance property, string value)
			{
				property.Value = value;
			}
	
			/// <summary>
			/// GetItemName and GetItemText both return runner.Name; IsActive and IsActiveState both
			/// return scenario.Active and fit a Predicate over experiment scenarios.
			/// </summary>
			internal string GetItemName(ExperimentRunner runner)
			{
				return runner.Name;
			}
	
			internal bool IsActive(ExperimentScenario scenario)
			{
				return scenario.Active;
			}
	
			internal bool IsActiveState(ExperimentScenario scenario)
			{
				return scenario.Active;
			}
	
			/// <summary>
			/// Orders two lookup tuples by Label first and by Index15 only on a tie; the
			/// dictionaries in Item2 take no part. Labels that compare unequal decide at once,
			/// while two keys with equal Label and equal Index15 give 0. Both Item1 keys and the
			/// first Label must be non-null.
			/// </summary>
			internal int CompareTuplesByKey(Tuple<LookupKey, Dictionary<string, double>> first, Tuple<LookupKey, Dictionary<string, double>> second)
			{
				int result = first.Item1.Label.CompareTo(second.Item1.Label);
				if (result == 0)
				{
					LookupKey key = first.Item1;
					result = key.Index15.CompareTo(second.Item1.Index15);
				}
				return result;
			}
	
			/// <summary>
			/// Validator shape: null means the name is accepted, and any other return is the
			/// message to show. "View1" gives null; null or an empty name gives the
			/// NameForNamedViewError text; a name of only spaces passes, since IsNullOrEmpty does
			/// not count whitespace as empty.
			/// </summary>
			internal string EmptyStringFallback(string name)
			{
				if (!string.IsNullOrEmpty(name))
				{
					return null;
				}
				return LocalizedStrings.NameForNamedViewError();
			}
	
			/// <summary>
			/// The three Text comparers share one body, string.CompareTo under the current culture:
			/// negative when first.Text sorts earlier, so "Apple" against "Banana" gives a negative
			/// value. first.Text must be non-null; a null second.Text makes any non-null first sort
			/// after it.
			/// </summary>
			internal int CompareTextAscending(IMenuItem first, IMenuItem second)
			{
				return first.Text.CompareTo(second.Text);
			}
	
			internal int CompareTextOrdinal(IMenuItem first, IMenuItem second)
			{
				return first.Text.CompareTo(second.Text);
			}
	
			/// <summary>
			/// Returns the view's Public flag, fitting a Predicate&lt;NamedView&gt; filter.
			/// </summary>
			internal bool IsPublic(NamedView view)
			{
				return view.Public;
			}
	
			internal int CompareTextDescending(IMenuItem first, IMenuItem second)
			{
				return first.Text.CompareTo(second.Text);
			}
	
			internal string GetTableName(Table2 table)
			{
				return table.Name;
			}
	
			/// <summary>
			/// Builds an AddTableReport menu command whose caption and command parameter are both
			/// the table's name, so the command carries the name rather than the Table2 object.
			/// </summary>
			internal CommandMenuItem CreateAddTableReportCommand(Table2 table)
			{
				return new CommandMenuItem(table.Name, DorvetecCommand.AddTableReport, table.Name);
			}
	
			internal string GetTableDisplayName(Table2 table)
			{
				return table.Name;
			}
	
			/// <summary>
			/// Same shape as the add command above, but with ImportTableReport.
			/// </summary>
			internal CommandMenuItem CreateImportTableReportCommand(Table2 table)
			{
				return new CommandMenuItem(table.Name, DorvetecCommand.ImportTableReport, table.Name);
			}
	
			/// <summary>
			/// Projects each library object to its ObjectDefinition. Select is deferred, so
			/// library.Objects is enumerated only when the result is, and again on each new
			/// enumeration; the selector delegate is built once and kept in
			/// ObjectDefinitionSelector.
			/// </summary>
			internal IEnumerable<FacilityModel> SelectObjectDefinitions(ILibrary2 library)
			{
				return library.Objects.Select(ObjectDefinitionSelector ??= new Func<IExternalObject, FacilityModel>(Instance.GetObjectDefinition));
			}
	
			internal FacilityModel GetObjectDefinition(IExternalObject externalObject)
			{
				return externalObject.ObjectDefinition;
			}
	
			/// <summary>
			/// GetExpressionIdentifier and GetExpressionKey both return ExpressionIdentifier, so
			/// either fits a key selector over FacilityModel values.
			/// </summary>
			internal string GetExpressionIdentifier(FacilityModel model)
			{
				return model.ExpressionIdentifier;
			}
	
			/// <summary>
			/// Returns the entry's Definition, the same object CreateAddDataTableCommand passes as
			/// its command parameter.
			/// </summary>
			internal FacilityModel GetDefinitionFromTable(ReferenceStore.ReferenceEntry entry)
			{
				return entry.Definition;
			}
	
			internal string GetExpressionKey(FacilityModel model)
			{
				return model.ExpressionIdentifier;
			}
	
			internal string GetNodeName(ElementDefinitionBase definition)
			{
				return definition.Name;
			}
	
			/// <summary>
			/// The caption is entry.Name while the parameter is the FacilityModel definition
			/// itself, unlike the table report commands, which pass a name.
			/// </summary>
			internal CommandMenuItem CreateAddDataTableCommand(ReferenceStore.ReferenceEntry entry)
			{
				return new CommandMenuItem(entry.Name, DorvetecCommand.AddDataTableFromSchema, entry.Definition);
			}
	
			internal string GetTextValue(IMenuItem item)
			{
				return item.Text;
			}
	
			/// <summary>
			/// Identity function for a Func&lt;string, string&gt; slot; PassThroughName,
			/// PassThroughTitle and PassThroughKey have the same body.
			/// </summary>
			internal string PassThroughText(string text)
			{
				return text;
			}
	
			/// <summary>
			/// False for null, empty or whitespace-only text such as "  ", so it rejects more than
			/// the IsNullOrEmpty test in EmptyStringFallback.
			/// </summary>
			internal bool IsNotBlank(string text)
			{
				return !string.IsNullOrWhiteSpace(text);
			}

			/// <summary>
			/// Static, so one value is shared by every DelegateCache instance; it starts null until
			/// something assigns it.
			/// </summary>
			public static System.Func<string, bool> Eyi;

			/// <summary>
			/// Returns its argument unchanged, a Func&lt;bool, bool&gt; identity.
			/// </summary>
			internal bool A(bool value)
			{
				return value;
			}

			/// <summary>
			/// The A and a overloads on ExperimentRunner forward to three runner setters: A with a
			/// bool calls SetTraceOn, a with a bool calls SetTraceResolveTableRow, and both
			/// TraceType overloads call SetTraceType. The case of the name and the argument type
			/// pick which runner setting changes.
			/// </summary>
			internal void A(AddInRegistry.ExperimentRunner runner, bool value)
			{
				runner.SetTraceOn(value);
			}

			internal void A(AddInRegistry.ExperimentRunner runner, AddInRegistry.ExperimentRunner.TraceType value)
			{
				runner.SetTraceType(value);
			}

			internal void a(AddInRegistry.ExperimentRunner runner, AddInRegistry.ExperimentRunner.TraceType value)
			{
				runner.SetTraceType(value);
			}

			internal void a(AddInRegistry.ExperimentRunner runner, bool value)
			{
				runner.SetTraceResolveTableRow(value);
			}

			/// <summary>
			/// Hands the entity to definition.SetFixedInstance, with the definition as first
			/// argument and the entity second.
			/// </summary>
			internal void A(FixedDefinition definition, VolumetricEntityElement entity)
			{
				definition.SetFixedInstance(entity);
			}
	
			/// <summary>
			/// Chart members come in three families keyed by concrete type: StatusChart2 for the
			/// TextBox methods, StatusChartBar for the Label methods and StatusChart for the
			/// RichText methods. Each family's Is... test takes IPositionedObject, while its
			/// getters and setters need a value of the concrete type.
			/// </summary>
			internal bool IsTextBoxItem(IPositionedObject item)
			{
				return item is StatusChart2;
			}
	
			/// <summary>
			/// Reads the chart title through GetTitle; SetTextBoxValue writes it back through
			/// SetTitle, and SetTextBoxAlternateText writes through SetLook.
			/// </summary>
			internal string GetTextBoxValue(StatusChart2 chart)
			{
				return chart.GetTitle();
			}
	
			internal void SetTextBoxValue(StatusChart2 chart, string value)
			{
				chart.SetTitle(value);
			}
	
			internal void SetTextBoxAlternateText(StatusChart2 chart, string value)
			{
				chart.SetLook(value);
			}
	
			/// <summary>
			/// IsTextBoxEnabled and IsTextBoxVisible both read the legend flag that SetTextBoxFlag
			/// writes; IsTextBoxReadOnly and IsTextBoxLocked both read the hide-zero-values flag
			/// that SetTextBoxLocked writes.
			/// </summary>
			internal bool IsTextBoxEnabled(StatusChart2 chart)
			{
				return chart.GetShowLegend();
			}
	
			internal bool IsTextBoxVisible(StatusChart2 chart)
			{
				return chart.GetShowLegend();
			}
	
			internal void SetTextBoxFlag(StatusChart2 chart, bool value)
			{
				chart.SetShowLegend(value);
			}
	
			internal bool IsTextBoxReadOnly(StatusChart2 chart)
			{
				return chart.GetHideZeroValuesInLegend();
			}
	
			internal bool IsTextBoxLocked(StatusChart2 chart)
			{
				return chart.GetHideZeroValuesInLegend();
			}
	
			internal void SetTextBoxLocked(StatusChart2 chart, bool value)
			{
				chart.SetHideZeroValuesInLegend(value);
			}
	
			/// <summary>
			/// Text scale moves as a float here, whereas the NumericDisplay pair further down moves
			/// it as a double.
			/// </summary>
			internal float GetTextBoxScale(StatusChart2 chart)
			{
				return chart.GetTextScale();
			}
	
			internal void SetTextBoxScale(StatusChart2 chart, float value)
			{
				chart.SetTextScale(value);
			}
	
			internal bool IsLabelItem(IPositionedObject item)
			{
				return item is StatusChartBar;
			}
	
			internal string GetLabelText(StatusChartBar chart)
			{
				return chart.GetTitle();
			}
	
			internal void SetLabelText(StatusChartBar chart, string value)
			{
				chart.SetTitle(value);
			}
	
			/// <summary>
			/// For bar charts the alternate-text pair carries the X-axis label, GetLabelFlagText
			/// and SetLabelAuxText carry the Y-axis label, and SetLabelSecondaryText goes to
			/// SetLook.
			/// </summary>
			internal string GetLabelAlternateText(StatusChartBar chart)
			{
				return chart.GetXAxisLabel();
			}
	
			internal void SetLabelAlternateText(StatusChartBar chart, string value)
			{
				chart.SetXAxisLabel(value);
			}
	
			internal string GetLabelFlagText(StatusChartBar chart)
			{
				return chart.GetYAxisLabel();
			}
	
			internal void SetLabelAuxText(StatusChartBar chart, string value)
			{
				chart.SetYAxisLabel(value);
			}
	
			internal void SetLabelSecondaryText(StatusChartBar chart, string value)
			{
				chart.SetLook(value);
			}
	
			/// <summary>
			/// IsLabelEnabled and IsLabelVisible both read the legend flag that SetLabelFlag
			/// writes.
			/// </summary>
			internal bool IsLabelEnabled(StatusChartBar chart)
			{
				return chart.GetShowLegend();
			}
	
			internal bool IsLabelVisible(StatusChartBar chart)
			{
				return chart.GetShowLegend();
			}
	
			internal void SetLabelFlag(StatusChartBar chart, bool value)
			{
				chart.SetShowLegend(value);
			}
	
			internal float GetLabelScale(StatusChartBar chart)
			{
				return chart.GetTextScale();
			}
	
			internal void SetLabelScaleValue(StatusChartBar chart, float value)
			{
				chart.SetTextScale(value);
			}
	
			internal bool IsRichTextItem(IPositionedObject item)
			{
				return item is StatusChart;
			}
	
			/// <summary>
			/// On StatusChart, SetRichTextPrimary writes the look string, SetRichTextBody the
			/// title, SetRichTextSecondary the X-axis label and SetRichTextAux the Y-axis label;
			/// GetRichTextValue, GetRichTextAlternate and GetRichTextFlag read title, X and Y
			/// labels back.
			/// </summary>
			internal void SetRichTextPrimary(StatusChart chart, string value)
			{
				chart.SetLook(value);
			}
	
			internal string GetRichTextValue(StatusChart chart)
			{
				return chart.GetTitle();
			}
	
			internal void SetRichTextBody(StatusChart chart, string value)
			{
				chart.SetTitle(value);
			}
	
			internal string GetRichTextAlternate(StatusChart chart)
			{
				return chart.GetXAxisLabel();
			}
	
			internal void SetRichTextSecondary(StatusChart chart, string value)
			{
				chart.SetXAxisLabel(value);
			}
	
			internal string GetRichTextFlag(StatusChart chart)
			{
				return chart.GetYAxisLabel();
			}
	
			internal void SetRichTextAux(StatusChart chart, string value)
			{
				chart.SetYAxisLabel(value);
			}
	
			/// <summary>
			/// Range interval and range unit are both ints on StatusChart: SetRichTextIndex sets
			/// the interval and SetRichTextCount sets the unit.
			/// </summary>
			internal int GetRichTextIndex(StatusChart chart)
			{
				return chart.GetRangeInterval();
			}
	
			internal void SetRichTextIndex(StatusChart chart, int value)
			{
				chart.SetRangeInterval(value);
			}
	
			/// <summary>
			/// Returns the string UnitConverter.A yields for UnitType.Time and the chart's current
			/// range unit, the value SetRichTextCount stores.
			/// </summary>
			internal string FormatUnitText(StatusChart chart)
			{
				return UnitConverter.A(UnitType.Time, chart.GetRangeUnit());
			}
	
			internal void SetRichTextCount(StatusChart chart, int value)
			{
				chart.SetRangeUnit(value);
			}
	
			internal float GetRichTextScale(StatusChart chart)
			{
				return chart.GetTextScale();
			}
	
			internal void SetRichTextScaleValue(StatusChart chart, float value)
			{
				chart.SetTextScale(value);
			}
	
			/// <summary>
			/// StackedBarObject exposes three enum settings, shape, scale type and floor display
			/// type, each with a plain get and set pair here.
			/// </summary>
			internal bool IsStackedBarItem(IPositionedObject item)
			{
				return item is StackedBarObject;
			}
	
			internal StackedBarShape GetStackedBarShape(StackedBarObject bar)
			{
				return bar.GetShape();
			}
	
			internal void SetStackedBarShape(StackedBarObject bar, StackedBarShape value)
			{
				bar.SetShape(value);
			}
	
			internal StackedBarScaleType GetStackedBarScaleType(StackedBarObject bar)
			{
				return bar.GetScaleType();
			}
	
			internal void SetStackedBarScaleType(StackedBarObject bar, StackedBarScaleType value)
			{
				bar.SetScaleType(value);
			}
	
			internal StackedBarFloorDisplayType GetStackedBarFloorDisplay(StackedBarObject bar)
			{
				return bar.GetFloorDisplayType();
			}
	
			internal void SetStackedBarFloorDisplay(StackedBarObject bar, StackedBarFloorDisplayType value)
			{
				bar.SetFloorDisplayType(value);
			}
	
			internal bool IsNumericItem(IPositionedObject item)
			{
				return item is NumericDisplay;
			}
	
			/// <summary>
			/// Reads the display's text scale, widened to double; SetNumericValue writes the same
			/// setting.
			/// </summary>
			internal double GetNumericValue(NumericDisplay numeric)
			{
				return numeric.GetTextScale();
			}
	
			internal void SetNumericValue(NumericDisplay numeric, double value)
			{
				numeric.SetTextScale(value);
			}
	
			/// <summary>
			/// False both when the item is not an IPathShape and when it is one with CanEdit false;
			/// the ?? false covers the null left by the failed cast.
			/// </summary>
			internal bool IsEditableItem(IPositionedObject item)
			{
				IPathShape shape = item as IPathShape;
			    return shape?.CanEdit ?? false;
			}
	
			/// <summary>
			/// True only for an IPathSegment whose ObjectInstance exists and has AutoCreated false.
			/// A null ObjectInstance makes the lifted comparison null == false, which is false, so
			/// such segments are excluded. IsNonAutoCreatedInstance has the same body.
			/// </summary>
			internal bool IsNonAutoCreatedObject(IPositionedObject item)
			{
				IPathSegment segment = item as IPathSegment;
				return segment != null && segment.ObjectInstance?.AutoCreated == false;
			}
	
			internal bool IsNonAutoCreatedInstance(IPositionedObject item)
			{
				IPathSegment segment = item as IPathSegment;
				return segment != null && segment.ObjectInstance?.AutoCreated == false;
			}
	
			/// <summary>
			/// Passes only a ChartSettings whose ObjectInstance is a FacilityNode that is not
			/// auto-created, has a null HIX and exactly two links, none of them auto-created. A
			/// node with one or three links returns false without looking at its links, and All
			/// over the two links stops at the first auto-created one.
			/// </summary>
			internal bool AllChildrenNotAutoCreated(IPositionedObject item)
			{
				ChartSettings settings = item as ChartSettings;
				if (settings != null)
				{
					FacilityNode node = settings.ObjectInstance as FacilityNode;
					if (node != null && node.AutoCreated == false && node.HIX == null && node.CountLinks() == 2)
					{
						return node.EnumerateLinks().All(AutoCreatedFilter ??= new Func<NetworkLink, bool>(Instance.IsNotAutoCreated));
					}
				}
				return false;
			}
	
			/// <summary>
			/// Predicate for the All call above, kept in AutoCreatedFilter after its first use.
			/// </summary>
			internal bool IsNotAutoCreated(NetworkLink link)
			{
				return link.AutoCreated == false;
			}
	
			/// <summary>
			/// FloorLabel accessors: IsAttached needs both the flag and a non-null AttachedObject,
			/// and GetAttachedInstanceName dereferences AttachedObject without a check, so it
			/// belongs after IsAttached returns true.
			/// </summary>
			internal bool IsAttachableItem(IPositionedObject item)
			{
				return item is FloorLabel;
			}
	
			internal bool IsAttached(FloorLabel label)
			{
				return label.IsAttached && label.AttachedObject != null;
			}
	
			internal string GetAttachedInstanceName(FloorLabel label)
			{
				return label.AttachedObject.InstanceName;
			}
	
			internal string GetAttachedValue(FloorLabel label)
			{
				return label.GetText();
			}
	
			/// <summary>
			/// Text goes through SetText; SetAttachedIndex and GetAttachedCount move
			/// chars-per-line, and the Flags pair moves the back colour as a uint.
			/// </summary>
			internal void SetAttachedValue(FloorLabel label, string value)
			{
				label.SetText(value);
			}
	
			internal void SetAttachedIndex(FloorLabel label, int value)
			{
				label.SetCharsPerLine(value);
			}
	
			internal int GetAttachedCount(FloorLabel label)
			{
				return label.GetCharsPerLine();
			}
	
			internal void SetAttachedFlags(FloorLabel label, uint value)
			{
				label.SetBackColor(value);
			}
	
			internal uint GetAttachedFlags(FloorLabel label)
			{
				return label.GetBackColor();
			}
	
			/// <summary>
			/// Default font get and set pair for the label, typed as RichLabelDefaultFont.
			/// </summary>
			internal void SetAttachedFont(FloorLabel label, RichLabelDefaultFont value)
			{
				label.SetDefaultFont(value);
			}
	
			internal RichLabelDefaultFont GetAttachedFont(FloorLabel label)
			{
				return label.GetDefaultFont();
			}
	
			/// <summary>
			/// QueueShape and QueueSetLabel share the QueueShape.AlignmentType enum and have
			/// parallel methods: an alignment get and set pair, a no-shift flag and an inline test.
			/// </summary>
			internal bool IsAlignmentItem(IPositionedObject item)
			{
				return item is QueueShape;
			}
	
			internal void SetAlignment(QueueShape alignment, QueueShape.AlignmentType value)
			{
				alignment.SetAlignment(value);
			}
	
			internal QueueShape.AlignmentType GetAlignment(QueueShape alignment)
			{
				return alignment.GetAlignment();
			}
	
			/// <summary>
			/// IsAlignmentFlag and IsAlignmentEnabled both read the no-shift flag that
			/// SetAlignmentFlag writes; IsAlignmentLocked and IsAlignmentVisible both read the
			/// match-animation-speed flag that SetAlignmentLocked writes.
			/// </summary>
			internal bool IsAlignmentFlag(QueueShape alignment)
			{
				return alignment.GetNoShift();
			}
	
			internal void SetAlignmentFlag(QueueShape alignment, bool value)
			{
				alignment.SetNoShift(value);
			}
	
			/// <summary>
			/// True for AttachedToParent or Inline and false for any other alignment value;
			/// IsLabelInline applies the same test to a QueueSetLabel.
			/// </summary>
			internal bool IsInlineAlignment(QueueShape alignment)
			{
				return alignment.GetAlignment() == QueueShape.AlignmentType.AttachedToParent || alignment.GetAlignment() == QueueShape.AlignmentType.Inline;
			}
	
			internal bool IsAlignmentEnabled(QueueShape alignment)
			{
				return alignment.GetNoShift();
			}
	
			internal bool IsAlignmentLocked(QueueShape alignment)
			{
				return alignment.GetMatchAnimationSpeed();
			}
	
			internal void SetAlignmentLocked(QueueShape alignment, bool value)
			{
				alignment.SetMatchAnimationSpeed(value);
			}
	
			/// <summary>
			/// True only when the shape's AttachedObject is an AgentInstance; a null AttachedObject
			/// gives false.
			/// </summary>
			internal bool IsAttachedToKR(QueueShape alignment)
			{
				return alignment.AttachedObject is AgentInstance;
			}
	
			internal bool IsAlignmentVisible(QueueShape alignment)
			{
				return alignment.GetMatchAnimationSpeed();
			}
	
			internal bool IsLabelAlignmentItem(IPositionedObject item)
			{
				return item is QueueSetLabel;
			}
	
			internal void SetLabelAlignment(QueueSetLabel label, QueueShape.AlignmentType value)
			{
				label.SetAlignment(value);
			}
	
			internal QueueShape.AlignmentType GetLabelAlignment(QueueSetLabel label)
			{
				return label.GetAlignment();
			}
	
			/// <summary>
			/// IsLabelWrapped and IsLabelHighlighted both read the label's no-shift flag, which
			/// SetLabelWrapped writes.
			/// </summary>
			internal bool IsLabelWrapped(QueueSetLabel label)
			{
				return label.GetNoShift();
			}
	
			internal void SetLabelWrapped(QueueSetLabel label, bool value)
			{
				label.SetNoShift(value);
			}
	
			internal bool IsLabelInline(QueueSetLabel label)
			{
				return label.GetAlignment() == QueueShape.AlignmentType.AttachedToParent || label.GetAlignment() == QueueShape.AlignmentType.Inline;
			}
	
			internal bool IsLabelHighlighted(QueueSetLabel label)
			{
				return label.GetNoShift();
			}
	
			/// <summary>
			/// IsLineItem accepts IDisplayStyled and IsShapeItem accepts IHeightful; an object
			/// implementing both passes both tests.
			/// </summary>
			internal bool IsLineItem(IPositionedObject item)
			{
				return item is IDisplayStyled;
			}
	
			internal bool IsShapeItem(IPositionedObject item)
			{
				return item is IHeightful;
			}
	
			internal double GetShapeHeight(IHeightful shape)
			{
				return shape.Height;
			}
	
			internal void SetShapeHeight(IHeightful shape, double value)
			{
				shape.Height = value;
			}
	
			internal double GetLineWidth(IDisplayStyled display)
			{
				return display.LineWidth;
			}
	
			internal void SetLineWidth(IDisplayStyled display, double value)
			{
				display.LineWidth = value;
			}
	
			/// <summary>
			/// IsTileTexture and IsNotTileTexture return opposite values of one flag;
			/// SetTileTexture and SetTileTextureFlag both store the value as given, with no
			/// inversion.
			/// </summary>
			internal bool IsTileTexture(IDisplayStyled display)
			{
				return display.TileTexture;
			}
	
			internal void SetTileTexture(IDisplayStyled display, bool value)
			{
				display.TileTexture = value;
			}
	
			internal bool IsNotTileTexture(IDisplayStyled display)
			{
				return !display.TileTexture;
			}
	
			internal void SetTileTextureFlag(IDisplayStyled display, bool value)
			{
				display.TileTexture = value;
			}
	
			internal void SetLineStyle(IDisplayStyled display, LineStyle value)
			{
				display.LineStyle = value;
			}
	
			/// <summary>
			/// IsLockableItem gates the lock methods; GetEditsLocked and IsEditsLocked are the same
			/// read of EditsLocked.
			/// </summary>
			internal bool IsLockableItem(IPositionedObject item)
			{
				return item is ILockable;
			}
	
			internal bool GetEditsLocked(ILockable lockable)
			{
				return lockable.EditsLocked;
			}
	
			internal bool IsEditsLocked(ILockable lockable)
			{
				return lockable.EditsLocked;
			}
	
			internal void SetEditsLocked(ILockable lockable, bool value)
			{
				lockable.EditsLocked = value;
			}
	
			/// <summary>
			/// Passes only rotation-capable items that report location support; a
			/// non-IRotationBehavior short-circuits to false before the property is read.
			/// IsRotationOrientationItem does the same for orientation.
			/// </summary>
			internal bool IsRotationLocationItem(IPositionedObject item)
			{
				IRotationBehavior rotation = item as IRotationBehavior;
			    return rotation != null && rotation.SupportsRotationChangesLocation;
			}
	
			internal bool SupportsRotationChangesLocation(IRotationBehavior rotation)
			{
				return rotation.SupportsRotationChangesLocation;
			}
	
			internal bool IsParentRotationChangesLocation(IRotationBehavior rotation)
			{
				return rotation.ParentRotationChangesLocation;
			}
	
			internal bool GetParentRotationChangesLocation(IRotationBehavior rotation)
			{
				return rotation.ParentRotationChangesLocation;
			}
	
			/// <summary>
			/// Writes ParentRotationChangesLocation as given; the orientation methods below mirror
			/// this group with ParentRotationChangesOrientation.
			/// </summary>
			internal void SetParentRotationChangesLocation(IRotationBehavior rotation, bool value)
			{
				rotation.ParentRotationChangesLocation = value;
			}
	
			internal bool IsRotationOrientationItem(IPositionedObject item)
			{
				IRotationBehavior rotation = item as IRotationBehavior;
			    return rotation != null && rotation.SupportsRotationChangesOrientation;
			}
	
			internal bool SupportsRotationChangesOrientation(IRotationBehavior rotation)
			{
				return rotation.SupportsRotationChangesOrientation;
			}
	
			internal bool GetParentRotationChangesOrientation(IRotationBehavior rotation)
			{
				return rotation.ParentRotationChangesOrientation;
			}
	
			internal bool IsParentRotationChangesOrientation(IRotationBehavior rotation)
			{
				return rotation.ParentRotationChangesOrientation;
			}
	
			internal void SetParentRotationChangesOrientation(IRotationBehavior rotation, bool value)
			{
				rotation.ParentRotationChangesOrientation = value;
			}
	
			/// <summary>
			/// External-view methods: one type test, two identical reads of UseInExternalView and
			/// one write.
			/// </summary>
			internal bool IsExternalViewItem(IPositionedObject item)
			{
				return item is IExternalViewOption;
			}
	
			internal bool UsesInExternalView(IExternalViewOption option)
			{
				return option.UseInExternalView;
			}
	
			internal bool IsUsedInExternalView(IExternalViewOption option)
			{
				return option.UseInExternalView;
			}
	
			internal void SetUseInExternalView(IExternalViewOption option, bool value)
			{
				option.UseInExternalView = value;
			}
	
			/// <summary>
			/// Same type test as IsAlignmentItem; this group works on the externally-visible flag.
			/// IsAlignmentScaled and IsAlignmentResizable both read it, and SetAlignmentHidden
			/// passes the value straight through without negation.
			/// </summary>
			internal bool IsAlignmentControlItem(IPositionedObject item)
			{
				return item is QueueShape;
			}
	
			internal bool IsAlignmentScaled(QueueShape alignment)
			{
				return alignment.GetExternallyVisible();
			}
	
			internal bool IsAlignmentResizable(QueueShape alignment)
			{
				return alignment.GetExternallyVisible();
			}
	
			internal void SetAlignmentHidden(QueueShape alignment, bool value)
			{
				alignment.SetExternallyVisible(value);
			}
	
			/// <summary>
			/// CircleGauge and LinearGauge2 get separate type tests and separate LookIndex setters,
			/// while the range methods below work on any ILookSettings.
			/// </summary>
			internal bool IsLookIndexItem(IPositionedObject item)
			{
				return item is CircleGauge;
			}
	
			internal bool IsLookIndexAltItem(IPositionedObject item)
			{
				return item is LinearGauge2;
			}
	
			internal bool IsRangeItem(IPositionedObject item)
			{
				return item is ILookSettings;
			}
	
			internal void SetLookIndex(CircleGauge gauge, string value)
			{
				gauge.LookIndex = value;
			}
	
			internal void SetLookIndexAlt(LinearGauge2 gauge, string value)
			{
				gauge.LookIndex = value;
			}
	
			/// <summary>
			/// Minimum, maximum and tick count are separate get and set pairs, and each setter
			/// writes only its own property.
			/// </summary>
			internal float GetMinimumValue(ILookSettings settings)
			{
				return settings.MinimumValue;
			}
	
			internal void SetMinimumValue(ILookSettings settings, float value)
			{
				settings.MinimumValue = value;
			}
	
			internal float GetMaximumValue(ILookSettings settings)
			{
				return settings.MaximumValue;
			}
	
			internal void SetMaximumValue(ILookSettings settings, float value)
			{
				settings.MaximumValue = value;
			}
	
			internal int GetTickCount(ILookSettings settings)
			{
				return settings.Ticks;
			}
	
			internal void SetTickCount(ILookSettings settings, int value)
			{
				settings.Ticks = value;
			}
	
			/// <summary>
			/// For a ChartSettings, IsNotLinkedTarget and IsLinkedTarget are opposites, decided by
			/// whether Cm() returns a FacilityNode; for any other item both return false.
			/// IsLinkedTargetChecked gives the same result as IsLinkedTarget.
			/// </summary>
			internal bool IsNotLinkedTarget(IPositionedObject item)
			{
				ChartSettings settings = item as ChartSettings;
			    return settings != null && !(settings.Cm() is FacilityNode);
			}
	
			internal bool IsLinkedTarget(IPositionedObject item)
			{
				ChartSettings settings = item as ChartSettings;
			    return settings != null && settings.Cm() is FacilityNode;
			}
	
			internal bool IsLinkedTargetChecked(IPositionedObject item)
			{
				return item is ChartSettings && (item as ChartSettings).Cm() is FacilityNode;
			}
	
			/// <summary>
			/// IsCopyable and IsCopyableFlag both read the parking-queue animation flag.
			/// </summary>
			internal bool IsCopyable(ChartSettings settings)
			{
				return settings.GetAnimateParkingQueue();
			}
	
			internal bool IsCopyableFlag(ChartSettings settings)
			{
				return settings.GetAnimateParkingQueue();
			}
	
			internal void SetCopyable(ChartSettings settings, bool value)
			{
				// The copyable flag is stored through SetAnimateParkingQueue; this getter and setter pair goes through
				// GetAnimateParkingQueue and SetAnimateParkingQueue.
				settings.SetAnimateParkingQueue(value);
			}
	
			/// <summary>
			/// Forwards the merge type as given; SetNodeLinkIncluded, next, writes through
			/// SetShowFlowShape.
			/// </summary>
			internal void SetNodeLinkMergeType(ChartSettings settings, NodeLinkMergeType value)
			{
				settings.SetNodeLinkMergeType(value);
			}
	
			internal void SetNodeLinkIncluded(ChartSettings settings, bool value)
			{
				settings.SetShowFlowShape(value);
			}
	
			/// <summary>
			/// Type tests: IsHighlightItem accepts CurveBase and IsLabelObjectItem accepts
			/// IPathSegment.
			/// </summary>
			internal bool IsHighlightItem(IPositionedObject item)
			{
				return item is CurveBase;
			}
	
			internal bool IsLabelObjectItem(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			/// <summary>
			/// Empty body with the Action shape; calling it has no effect.
			/// </summary>
			internal void DoNothing()
			{
			}
	
			/// <summary>
			/// The enabled state comes from runner.Be(), and the text from runner.Name.
			/// </summary>
			internal bool IsItemEnabled(ExperimentRunner runner)
			{
				return runner.Be();
			}
	
			internal string GetItemText(ExperimentRunner runner)
			{
				return runner.Name;
			}
	
			/// <summary>
			/// Colour and instance-name accessors on a StepBase, plus an instance-name setter for
			/// ProcessElement; each assigns the value as given.
			/// </summary>
			internal Color GetColor(StepBase step)
			{
				return step.Color;
			}
	
			internal void SetColor(StepBase step, Color color)
			{
				step.Color = color;
			}
	
			internal void SetInstanceName(StepBase step, string name)
			{
				step.InstanceName = name;
			}
	
			internal void SetObjectInstanceName(ProcessElement process, string name)
			{
				process.InstanceName = name;
			}
	
			/// <summary>
			/// Tries two routes: a ChartSettings whose Cm() is IBreakpointable returns true at
			/// once; otherwise, including a ChartSettings that fails that test, the item is tried
			/// as an IPathSegment with a non-null CG(). An item matching neither gives false.
			/// </summary>
			internal bool IsBoundNodeItem(IPositionedObject item)
			{
				ChartSettings settings = item as ChartSettings;
				if (settings != null)
				{
					if (settings.Cm() is IBreakpointable)
					{
						return true;
					}
				}
				IPathSegment segment = item as IPathSegment;
				return segment != null && segment.CG() != null;
			}
	
			/// <summary>
			/// Returns null rather than throwing when Cm() is not IBreakpointable, because of the
			/// as cast.
			/// </summary>
			internal IBreakpointable GetBreakpointFromNode(ChartSettings settings)
			{
				return settings.Cm() as IBreakpointable;
			}
	
			internal IBreakpointable GetBreakpointFromLabel(IPathSegment segment)
			{
				return segment.CG();
			}
	
			/// <summary>
			/// HasBreakpoint and HasActiveBreakpoint are the same null test on Breakpoint; the
			/// argument itself must be non-null.
			/// </summary>
			internal bool HasBreakpoint(IBreakpointable breakpointable)
			{
				return breakpointable.Breakpoint != null;
			}
	
			internal bool HasActiveBreakpoint(IBreakpointable breakpointable)
			{
				return breakpointable.Breakpoint != null;
			}
	
			internal string PassThroughName(string name)
			{
				return name;
			}
	
			internal string PassThroughTitle(string title)
			{
				return title;
			}
	
			/// <summary>
			/// Four factory shapes over FacilityModel, each passing null to a different
			/// Create...List method: string, object, transporter and node lists.
			/// </summary>
			internal ListDefinition CreateDefaultUnitExpression(FacilityModel model)
			{
				return model.CreateStringList(null);
			}
	
			internal ListDefinition CreateDefaultExpression(FacilityModel model)
			{
				return model.CreateObjectList(null);
			}
	
			internal ListDefinition CreateDefaultTypedExpression(FacilityModel model)
			{
				return model.CreateTransporterList(null);
			}
	
			internal ListDefinition CreateDefaultValueExpression(FacilityModel model)
			{
				return model.CreateNodeList(null);
			}
	
			/// <summary>
			/// The AttachedObjectType tests split into two families: the Linked ones check for
			/// FacilityNode and the Monitor ones for TransporterInstance. Every name, label,
			/// caption and title getter in both families returns InstanceName, so only the type
			/// test differs.
			/// </summary>
			internal bool IsLinkedInstance(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal bool IsLinkedInstanceFlag(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal bool IsLinkedInstanceCheck(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal string GetLinkedInstanceName(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			internal bool IsLinkedInstanceState(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal string GetLinkedInstanceLabel(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			internal bool IsLinkedInstanceActive(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal bool IsMonitorInstance(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal bool IsLinkedInstanceEnabled(AttachedObjectType element)
			{
				return element is FacilityNode;
			}
	
			internal bool IsMonitorInstanceFlag(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal string GetMonitorInstanceName(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			internal string GetMonitorInstanceLabel(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			internal bool IsMonitorInstanceReady(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal bool IsMonitorInstanceVisible(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal bool IsMonitorInstanceActive(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal string GetMonitorInstanceCaption(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			internal bool IsMonitorInstanceEnabled(AttachedObjectType element)
			{
				return element is TransporterInstance;
			}
	
			internal string GetMonitorInstanceTitle(AttachedObjectType element)
			{
				return element.InstanceName;
			}
	
			/// <summary>
			/// Forwards the expression to model.SetCurrentDefinition, with the model as first
			/// argument.
			/// </summary>
			internal void BindDefinition(FacilityModel model, ResourceUsageLogExpression expression)
			{
				model.SetCurrentDefinition(expression);
			}
	
			/// <summary>
			/// Six more IPathSegment type tests with one shared body; they differ only in name.
			/// </summary>
			internal bool IsLabelObject(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			internal bool IsLabelSlot(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			internal bool IsLabelOwner(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			internal bool IsLabelHost(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			internal bool IsLabelLink(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			internal bool IsLabelRef(IPositionedObject item)
			{
				return item is IPathSegment;
			}
	
			/// <summary>
			/// IsTableLinked reads IsLinked and SetTableAutoImportEnabled writes SetLinked, so
			/// those two form a pair; both import-mode setters assign ImportMode.
			/// </summary>
			internal bool IsTableLinked(Table2 table)
			{
				return table.IsLinked();
			}
	
			/// <summary>
			/// HasActiveExportBinding and IsExportBindingActive are the same null test on
			/// ActiveExportBinding.
			/// </summary>
			internal bool HasActiveExportBinding(ExportableLogBase log)
			{
				return log.ActiveExportBinding != null;
			}
	
			internal bool IsExportBindingActive(ExportableLogBase log)
			{
				return log.ActiveExportBinding != null;
			}
	
			internal void SetTableImportMode(Table2 table, Table2.TableImportMode value)
			{
				table.ImportMode = value;
			}
	
			internal void SetTableImportModeValue(Table2 table, Table2.TableImportMode value)
			{
				table.ImportMode = value;
			}
	
			internal void SetTableAutoImportEnabled(Table2 table, bool value)
			{
				table.SetLinked(value);
			}
	
			/// <summary>
			/// Sets the collection-wide automatic bound-table import switch;
			/// SetExpressionAutomaticLogExport does the same for log export on a FacilityModel.
			/// </summary>
			internal void SetAutomaticBoundTableImporting(TableCollection tables, bool value)
			{
				tables.EnableAutomaticBoundTableImporting = value;
			}
	
			internal void SetTableImportType(Table2 table, Table2.TableImportType value)
			{
				table.ImportType = value;
			}
	
			/// <summary>
			/// Each Table2 setter in this run forwards to one Table2 member: AutoRefresh to
			/// SetReadOnly, Locked to SetImportEnabled, Visible to SetRequired, Hidden to
			/// SetHidden, Enabled to SetCached, ReadOnly to SetLocked, Dirty to SetVisible and
			/// Selectable to SetDirty.
			/// </summary>
			internal void SetTableAutoRefresh(Table2 table, bool value)
			{
				table.SetReadOnly(value);
			}
	
			internal void SetTableLocked(Table2 table, bool value)
			{
				table.SetImportEnabled(value);
			}
	
			/// <summary>
			/// The ExportableLogBase setters map to export triggers: Active to plan run complete,
			/// Visible to risk-analysis run complete, Locked to end of replication, Enabled to
			/// project save, ReadOnly to plan on project save and Dirty to publish plan.
			/// </summary>
			internal void SetExportBindingActive(ExportableLogBase log, bool value)
			{
				log.SetExportOnPlanRunComplete(value);
			}
	
			internal void SetTableVisible(Table2 table, bool value)
			{
				table.SetRequired(value);
			}
	
			internal void SetExportBindingVisible(ExportableLogBase log, bool value)
			{
				log.SetExportOnRiskAnalysisRunComplete(value);
			}
	
			internal void SetTableHidden(Table2 table, bool value)
			{
				table.SetHidden(value);
			}
	
			internal void SetExportBindingLocked(ExportableLogBase log, bool value)
			{
				log.SetExportOnEndOfReplication(value);
			}
	
			internal void SetTableEnabled(Table2 table, bool value)
			{
				table.SetCached(value);
			}
	
			internal void SetExportBindingEnabled(ExportableLogBase log, bool value)
			{
				log.SetExportOnProjectSave(value);
			}
	
			internal void SetTableReadOnly(Table2 table, bool value)
			{
				table.SetLocked(value);
			}
	
			internal void SetExportBindingReadOnly(ExportableLogBase log, bool value)
			{
				log.SetExportPlanOnProjectSave(value);
			}
	
			internal void SetTableDirty(Table2 table, bool value)
			{
				table.SetVisible(value);
			}
	
			internal void SetExportBindingDirty(ExportableLogBase log, bool value)
			{
				log.SetExportOnPublishPlan(value);
			}
	
			internal void SetTableSelectable(Table2 table, bool value)
			{
				table.SetDirty(value);
			}
	
			internal void SetExpressionAutomaticLogExport(FacilityModel model, bool value)
			{
				model.EnableAutomaticBoundTableLogExporting = value;
			}
	
			/// <summary>
			/// The four getters using ?. return null for a null table instead of throwing.
			/// GetPrimaryExportBinding returns ImportBinding and GetExportBindingList returns
			/// GetImportBindings(), while the Active pair reads ActiveExportBinding and
			/// GetExportBindings().
			/// </summary>
			internal NamedDataBinding GetPrimaryExportBinding(Table2 table)
			{
				return table?.ImportBinding;
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingList(Table2 table)
			{
				return table?.GetImportBindings();
			}
	
			internal NamedDataBinding GetActiveExportBinding(Table2 table)
			{
				return table?.ActiveExportBinding;
			}
	
			internal IEnumerable<NamedDataBinding> GetActiveExportBindingList(Table2 table)
			{
				return table?.GetExportBindings();
			}
	
			internal string GetExportBindingName(NamedDataBinding binding)
			{
				return binding.Name;
			}
	
			/// <summary>
			/// Without ?., these need a non-null table. GetAllExportBindings, GetExportBindingGroup
			/// and GetExportBindingMatches read GetImportBindings(); GetExportBindingsCollection,
			/// GetExportBindingSet and GetExportBindingSubset read GetExportBindings();
			/// GetDefaultExportBinding reads ImportBinding.
			/// </summary>
			internal IEnumerable<NamedDataBinding> GetAllExportBindings(Table2 table)
			{
				return table.GetImportBindings();
			}
	
			internal string GetExportBindingLabel(NamedDataBinding binding)
			{
				return binding.Name;
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingsCollection(Table2 table)
			{
				return table.GetExportBindings();
			}
	
			internal NamedDataBinding GetDefaultExportBinding(Table2 table)
			{
				return table.ImportBinding;
			}
	
			internal string GetExportBindingTitle(NamedDataBinding binding)
			{
				return binding.Name;
			}
	
			internal string GetExportBindingCaption(NamedDataBinding binding)
			{
				return binding.Name;
			}
	
			internal string PassThroughKey(string key)
			{
				return key;
			}
	
			/// <summary>
			/// Counts by enumerating the group. Grouping ["a", "b", "a"] with PassThroughKey as key
			/// selector gives an "a" group of two, for which this returns true, and a "b" group of
			/// one, which returns false.
			/// </summary>
			internal bool HasDuplicateKeys(IGrouping<string, string> group)
			{
				return group.Count<string>() > 1;
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingGroup(Table2 table)
			{
				return table.GetImportBindings();
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingSet(Table2 table)
			{
				return table.GetExportBindings();
			}
	
			/// <summary>
			/// Reads ExportBindings from any ITableBindings owner, not only a Table2.
			/// </summary>
			internal IEnumerable<NamedDataBinding> GetExportBindingsFromSource(ITableBindings source)
			{
				return source.ExportBindings;
			}
	
			/// <summary>
			/// Field readers for BindingPair, giving Func shapes for the data binding name, the
			/// multi-binding flag and the table name.
			/// </summary>
			internal string GetDataBindingNameOf(BindingPair<string, string, bool> pair)
			{
				return pair.DataBindingName;
			}
	
			internal bool IsMultiBindingOf(BindingPair<string, string, bool> pair)
			{
				return pair.MultiBinding;
			}
	
			internal string GetTableNameOf(BindingPair<string, string, bool> pair)
			{
				return pair.TableName;
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingMatches(Table2 table)
			{
				return table.GetImportBindings();
			}
	
			/// <summary>
			/// True only when Item1 is above 1 and Item2 is above 0: (2, 1) passes, while (1, 5)
			/// and (3, 0) do not. HasRepeatableCommand has the same body.
			/// </summary>
			internal bool IsRepeatedCommand(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item1 > 1 && tuple.Item2 > 0;
			}
	
			/// <summary>
			/// GetCommandFromTuple and GetCommandItem both return Item3; AsTextItem and
			/// AsTextItemFromCommand only widen CommandMenuItem to IMenuItem.
			/// </summary>
			internal CommandMenuItem GetCommandFromTuple(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item3;
			}
	
			internal IMenuItem AsTextItem(CommandMenuItem item)
			{
				return item;
			}
	
			internal IEnumerable<NamedDataBinding> GetExportBindingSubset(Table2 table)
			{
				return table.GetExportBindings();
			}

			/// <summary>
			/// Builds a factory holding the owner and maps each export binding through
			/// factory.CreateToken. factory.Source.ExportBindings is read now, but Select is
			/// deferred, so the tokens, and the Source.Name inside each, are made only as the
			/// result is enumerated.
			/// </summary>
			internal IEnumerable<GlobalBindingPair<string, string, bool>> BuildExportBindingPairs(ITableBindings source)
			{
				ExportTokenFactory factory = new ExportTokenFactory();
				factory.Source = source;
				return factory.Source.ExportBindings.Select(factory.CreateToken);
			}
	
			internal string GetPairDataBindingName(GlobalBindingPair<string, string, bool> pair)
			{
				return pair.DataBindingName;
			}
	
			/// <summary>
			/// Calls ToString on the parameter, so Item3 and its CommandParameter must be non-null;
			/// GetCommandParameter returns the raw object instead.
			/// </summary>
			internal string GetCommandParameterText(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item3.CommandParameter.ToString();
			}
	
			/// <summary>
			/// GlobalBindingPair readers: the multi-binding flag twice, then the host name, which
			/// CreateToken fills from Source.Name.
			/// </summary>
			internal bool IsPairMultiBinding(GlobalBindingPair<string, string, bool> pair)
			{
				return pair.MultiBinding;
			}
	
			internal bool IsPairMultiBindingFlag(GlobalBindingPair<string, string, bool> pair)
			{
				return pair.MultiBinding;
			}
	
			internal string GetPairHostName(GlobalBindingPair<string, string, bool> pair)
			{
				return pair.HostName;
			}
	
			internal object GetCommandParameter(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item3.CommandParameter;
			}
	
			internal bool HasRepeatableCommand(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item1 > 1 && tuple.Item2 > 0;
			}
	
			internal CommandMenuItem GetCommandItem(Tuple<int, int, CommandMenuItem> tuple)
			{
				return tuple.Item3;
			}
	
			internal IMenuItem AsTextItemFromCommand(CommandMenuItem item)
			{
				return item;
			}
	
			/// <summary>
			/// SceneView flags pair up by the member they call, not by the ordinal in the name.
			/// SetPrimaryFlag and IsPrimaryFlag reach the grid; SetPrimaryEnabled and
			/// IsSecondaryFlag reach the axis; SetSecondaryFlag writes label visibility, read back
			/// by IsTertiaryFlag and IsTertiaryEnabled. The same shift of one continues down to
			/// breakpoints.
			/// </summary>
			internal void SetPrimaryFlag(SceneView view, bool value)
			{
				view.SetGridVisible(value);
			}
	
			internal bool IsPrimaryFlag(SceneView view)
			{
				return view.GetGridVisible();
			}
	
			internal bool IsPrimaryEnabled(SceneView view)
			{
				return view.GetGridVisible();
			}
	
			internal void SetPrimaryEnabled(SceneView view, bool value)
			{
				view.SetAxisVisible(value);
			}
	
			internal bool IsSecondaryFlag(SceneView view)
			{
				return view.GetAxisVisible();
			}
	
			internal bool IsSecondaryEnabled(SceneView view)
			{
				return view.GetAxisVisible();
			}
	
			internal void SetSecondaryFlag(SceneView view, bool value)
			{
				view.SetLabelsVisible(value);
			}
	
			internal bool IsTertiaryFlag(SceneView view)
			{
				return view.GetLabelsVisible();
			}
	
			internal void SetTertiaryFlag(SceneView view, bool value)
			{
				view.SetLinkLabelsVisible(value);
			}
	
			internal bool IsQuaternaryFlag(SceneView view)
			{
				return view.GetLinkLabelsVisible();
			}
	
			internal void SetQuaternaryFlag(SceneView view, bool value)
			{
				view.SetNodeLabelsVisible(value);
			}
	
			internal bool IsQuinaryFlag(SceneView view)
			{
				return view.GetNodeLabelsVisible();
			}
	
			internal void SetQuinaryFlag(SceneView view, bool value)
			{
				view.SetDynamicLabelsVisible(value);
			}
	
			internal bool IsSenaryFlag(SceneView view)
			{
				return view.GetDynamicLabelsVisible();
			}
	
			internal void SetSenaryFlag(SceneView view, bool value)
			{
				view.SetBreakpointsVisible(value);
			}
	
			internal bool IsSeptenaryFlag(SceneView view)
			{
				return view.GetBreakpointsVisible();
			}
	
			internal bool IsTertiaryEnabled(SceneView view)
			{
				return view.GetLabelsVisible();
			}
	
			internal bool IsQuaternaryEnabled(SceneView view)
			{
				return view.GetLinkLabelsVisible();
			}
	
			internal bool IsQuinaryEnabled(SceneView view)
			{
				return view.GetNodeLabelsVisible();
			}
	
			internal bool IsSenaryEnabled(SceneView view)
			{
				return view.GetDynamicLabelsVisible();
			}
	
			internal bool IsSeptenaryEnabled(SceneView view)
			{
				return view.GetBreakpointsVisible();
			}
	
			/// <summary>
			/// SetSenaryEnabled writes the size hint, and IsOctonaryFlag and IsOctonaryEnabled both
			/// read it.
			/// </summary>
			internal void SetSenaryEnabled(SceneView view, bool value)
			{
				view.SetSizeHint(value);
			}
	
			internal bool IsOctonaryFlag(SceneView view)
			{
				return view.GetSizeHint();
			}
	
			internal bool IsOctonaryEnabled(SceneView view)
			{
				return view.GetSizeHint();
			}
	
			internal void SetSeptenaryFlag(SceneView view, bool value)
			{
				view.SetPolylineArrows(value);
			}
		}

		/// <summary>
		/// Turns each export binding of one owner into the entry the global export-binding menu
		/// groups by name: the binding's name, the owner's name, and whether the binding is native
		/// (has no add-in), as the menu builder does for tables.
		/// </summary>
		private sealed class ExportTokenFactory
		{
			/// <summary>
			/// The owner whose bindings become tokens; it must be set before CreateToken runs,
			/// since CreateToken reads Source.Name on each call.
			/// </summary>
			public ITableBindings Source;

			/// <summary>
			/// For a binding "Orders" with no add-in on an owner named "Table1", the result holds
			/// ("Orders", "Table1", true); a binding with an add-in gives false in the third place.
			/// </summary>
			internal GlobalBindingPair<string, string, bool> CreateToken(NamedDataBinding binding)
			{
				return new GlobalBindingPair<string, string, bool>(binding.Name, Source.Name, binding.AddIn == null);
			}
		}
	}
}
