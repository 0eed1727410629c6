/*
 * Holds helper types nested in the partial ProjectController: an identity comparer for facility
 * models, a settings object for animation and UI timing, a disposable guard that holds the
 * controller's isClosing2 flag true, and a cache of delegate-typed static fields next to one
 * shared instance whose methods fit some of them. The settings object clamps numeric input in its
 * setters and labels its properties with System.ComponentModel attributes for a property grid. The
 * guard reads and writes the owner's isClosing2 field, so guards must be disposed in reverse order
 * of creation. The cache's static fields are shared by every controller.
 */
using System.ComponentModel;
using System.Linq;
using AgentStatistics;

namespace Commands
{
    internal sealed partial class ProjectController : System.IDisposable
    {
        /// <summary>
        /// Compares facility models by identity rather than by reference, so two separate objects
        /// for the same model count as one in a HashSet, a Dictionary or LINQ Distinct given this
        /// comparer. Equals and GetHashCode rely on different calls, HasSameGuid and GetModelId.
        /// The IEqualityComparer contract requires that any two models Equals accepts also give the
        /// same hash code, so a change to either method must keep that pairing intact.
        /// </summary>
        private class ObjectEqualityComparer : System.Collections.Generic.IEqualityComparer<App.Facility.FacilityModel>
        {
            /// <summary>
            /// Delegates the whole decision to HasSameGuid on x, passing y through unchanged, so
            /// whatever HasSameGuid decides for a given y is the answer here.
            /// </summary>
            public bool Equals(App.Facility.FacilityModel x, App.Facility.FacilityModel y)
            {
                return x.HasSameGuid(y);
            }

            /// <summary>
            /// The hash is the model id's own GetHashCode, so bucket spread in a hashed collection
            /// depends on that id type; two models share a bucket whenever their ids hash equally.
            /// </summary>
            public int GetHashCode(App.Facility.FacilityModel obj)
            {
                return obj.GetModelId().GetHashCode();
            }
        }

        /// <summary>
        /// Groups animation and UI responsiveness options for display and editing. Category,
        /// DisplayName and Description are what a PropertyGrid reads to group, label and explain
        /// each property, so renaming a property in code leaves the label users see unchanged. The
        /// numeric setters clamp out-of-range input instead of throwing, so an editor can write any
        /// int without an exception; AnimationType2 and LargeWorldSpaceEnhancements store their
        /// input as given.
        /// </summary>
        private class AnimationAndUiSettings
        {
            /// <summary>
            /// Backing field for AnimationType2; with no initializer it starts at the enum's
            /// default value.
            /// </summary>
            private AnimationType animationType;
            /// <summary>
            /// Backing field for LargeWorldSpaceEnhancements; it starts false, so the enhancements
            /// are off until something sets them.
            /// </summary>
            private bool largeWorldSpaceEnabled;

            /// <summary>
            /// The setter stores any value unchanged; a C# enum property accepts any value of its
            /// underlying type through a cast, not only declared members.
            /// </summary>
            [Category("Animation")]
            [DisplayName("Animation Type")]
            public AnimationType AnimationType2
            {
                get
                {
                    return this.animationType;
                }
                set
                {
                    this.animationType = value;
                }
            }
            /// <summary>
            /// Shares the "Animation" category with AnimationType2 and LargeWorldSpaceEnhancements,
            /// so a categorized property grid shows the three together.
            /// </summary>
            [Category("Animation")]
            [DisplayName("Minimum Number Of Frames To Display Idle Animations")]
            [Description("If a full cycle of a default idle animation will last less than this many animation frames, then Dorvetec will instead just show the first frame of the idle animation. This gives the effect of faster animation speeds showing static poses (instead of very jerky animation), and slower animation speeds showing the full idle animation.")]
            public int MinIdleAnimationFrames
            {
                get
                {
                    return this.minIdleAnimationFrames;
                }
                set
                {
                    // Clamps only from below: -5 becomes 0 and 0 stays 0, while a large value such
                    // as 10000 is kept as is, because there is no upper bound.
                    this.minIdleAnimationFrames = System.Math.Max(0, value);
                }
            }
            /// <summary>
            /// The flag is only stored; this setter triggers nothing else, which matches the
            /// description's note that the project must be reloaded before the change shows.
            /// </summary>
            [Category("Animation")]
            [DisplayName("Large World Space Enhancements")]
            [Description("Enables some enhancements to allow for displaying and interacting with things more correctly at larger distances from the origin (several hundred km). The enhancements sacrifice some drawing performance for correctness. The project will need to be reloaded to see this take effect.")]
            public bool LargeWorldSpaceEnhancements
            {
                get
                {
                    return this.largeWorldSpaceEnabled;
                }
                set
                {
                    // Plain assignment with no change notification, since the class does not
                    // implement INotifyPropertyChanged; a view already showing the old value is
                    // not told about the change by this class.
                    this.largeWorldSpaceEnabled = value;
                }
            }
            /// <summary>
            /// The "UI Responsiveness" category groups this property with MinUiUpdatesPerSecond in
            /// the grid.
            /// </summary>
            [Category("UI Responsiveness")]
            [DisplayName("Calendar Events Between UI Updates")]
            [Description("For the standard interactive run, indicates how many calendar events should execute before the UI is updated (including repainting the view for animation). A lower number may provide smoother animation and a more responsive UI, a larger number will increase simulation speed a small amount.")]
            public int CalendarEventsBetweenUiUpdates
            {
                get
                {
                    return this.calendarEventsBetweenUiUpdates;
                }
                set
                {
                    // Clamps to the range 1 to 1000, taking the larger of 1 and value first and
                    // then the smaller of that and 1000: 0 or -7 becomes 1, 5000 becomes 1000, 32
                    // stays 32. Together with the initializer of 32 this keeps the stored count
                    // positive at all times.
                    this.calendarEventsBetweenUiUpdates = System.Math.Min(1000, System.Math.Max(1, value));
                }
            }
            [Category("UI Responsiveness")]
            [DisplayName("Minimum number of UI updates per second")]
            [Description("For the interactive runs (including fast-forward and plan), indicates the minimum number of UI updates (including repainting the view for animation) that should be done per second. A larger number may provide a more responsive UI, a lower number will increase simulation speed a small amount. Setting a value of zero here indicates to only use a count of executed calendar event to indicate when to update the UI.")]
            public int MinUiUpdatesPerSecond
            {
                get
                {
                    return this.minUiUpdatesPerSecond;
                }
                set
                {
                    // Clamps to the range 0 to 30: -1 becomes 0, 45 becomes 30, 5 stays 5. Unlike
                    // CalendarEventsBetweenUiUpdates, zero is a legal value here; the description
                    // gives it the meaning of updating on the event count alone.
                    this.minUiUpdatesPerSecond = System.Math.Min(30, System.Math.Max(0, value));
                }
            }

            /// <summary>
            /// Field initializers set the defaults without passing through the clamping setters.
            /// Each default lies inside its setter's range (10 is at least 0, 32 is within 1 to
            /// 1000, 5 is within 0 to 30), so a new instance starts valid; a default changed to an
            /// out-of-range number would be stored unclamped until the property is first set.
            /// </summary>
            private int minIdleAnimationFrames = 10;

            /// <summary>
            /// Default of 32 events between UI updates; the setter's range of 1 to 1000 does not
            /// apply to this initializer.
            /// </summary>
            private int calendarEventsBetweenUiUpdates = 32;

            /// <summary>
            /// Default of 5 updates per second; the setter's range of 0 to 30 does not apply to
            /// this initializer.
            /// </summary>
            private int minUiUpdatesPerSecond = 5;
        }

        /// <summary>
        /// Sets the owning controller's isClosing2 flag to true for the lifetime of a using block
        /// and puts the earlier value back on Dispose. Because it saves and restores instead of
        /// clearing, guards nest: an outer guard saves false and sets true, an inner one saves
        /// true, disposing the inner one leaves true, and disposing the outer one brings back
        /// false. Guards must be disposed in reverse order of creation; disposing the outer one
        /// first would restore false, and the later inner Dispose would then set true again.
        /// </summary>
        private class ReentrancyGuard : System.IDisposable
        {
            /// <summary>
            /// Cleared by Dispose; a null owner is how a second Dispose call is recognised and
            /// turned into a no-op.
            /// </summary>
            private ProjectController owner;
            /// <summary>
            /// The flag's value at construction, captured before it is overwritten so Dispose can
            /// write it back.
            /// </summary>
            private bool previousFlag;

            /// <summary>
            /// The read of isClosing2 must come before the write; swapped, previousFlag would
            /// always be true and the flag could never return to false. A null controller throws
            /// NullReferenceException at that read, since owner is dereferenced with no check.
            /// </summary>
            internal ReentrancyGuard(ProjectController controller)
            {
                this.owner = controller;
                this.previousFlag = this.owner.isClosing2;
                this.owner.isClosing2 = true;
            }

            /// <summary>
            /// Restores the saved value only once: the null check makes repeated Dispose calls
            /// harmless, as IDisposable expects, and clearing the reference means the guard no
            /// longer keeps the controller reachable.
            /// </summary>
            public void Dispose()
            {
                if (this.owner != null)
                {
                    // Writes back the captured value rather than false, so the flag ends as it was
                    // before the guard was created; any change made to the flag during the guard's
                    // lifetime is overwritten here.
                    this.owner.isClosing2 = this.previousFlag;
                    this.owner = null;
                }
            }
        }

        [System.Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// DelegateCache holds delegate-typed static fields next to one shared object,
            /// Instance, whose methods fit some of them: HasModelInstance fits
            /// HasModelInstanceFilter, and SetEndTimeUnitSubType fits EndTimeUnitSubTypeSetter. The
            /// static fields are shared by every ProjectController and every thread, and each is
            /// null until assigned; invoking a null delegate throws NullReferenceException, so a
            /// caller must check or fill a field before calling it. Static fields take no part in
            /// serialization, so the Serializable attribute carries none of these delegates.
            /// </summary>
            public static System.Func<AddInRegistry.AddInDataSource.ReferenceItem, bool> HasModelInstanceFilter;
            /// <summary>
            /// ModelNameSelector and LoadTaskSelector fit GetModelName and GetLoadTask, which
            /// dereference the item's model without a null check; their input should first pass
            /// HasModelInstanceFilter or ModelLoadedFilter, whose methods test for a present model.
            /// </summary>
            public static System.Func<AddInRegistry.AddInDataSource.ReferenceItem, string> ModelNameSelector;
            public static System.Func<AddInRegistry.AddInDataSource.ReferenceItem, bool> ModelLoadedFilter;
            public static System.Func<AddInRegistry.AddInDataSource.ReferenceItem, System.Threading.Tasks.Task> LoadTaskSelector;
            /// <summary>
            /// ComponentClassFilter fits IsComponentClass; ShowableRunFilter fits CanBeShown;
            /// TypeNameSelector and ExceptionMessageSelector fit GetTypeName and
            /// GetExceptionMessage, both of which turn a null input into "[Unknown]" instead of
            /// throwing.
            /// </summary>
            public static System.Func<System.Type, bool> ComponentClassFilter;
            public static System.Func<AddInRegistry.ExperimentRunner, bool> ShowableRunFilter;
            public static System.Func<System.Type, string> TypeNameSelector;
            public static System.Func<System.Exception, string> ExceptionMessageSelector;
            /// <summary>
            /// The UndoManager.ValueSetter fields over App.Diagnostics.DateParser fit the setter
            /// methods further down: the type arguments name the value type first and the
            /// DateParser target second, while each fitting method, such as
            /// SetEndTimeUnitSubType(DateParser, int), takes the target as its first parameter and
            /// the value as its second.
            /// </summary>
            public static UndoManager.ValueSetter<int, App.Diagnostics.DateParser> EndTimeUnitSubTypeSetter;
            public static UndoManager.ValueSetter<Dorvetec.RunStartType, App.Diagnostics.DateParser> RunStartTypeSetter;
            public static UndoManager.ValueSetter<Dorvetec.RunStartCurrentTimeType, App.Diagnostics.DateParser> RunStartCurrentTimeTypeSetter;
            public static UndoManager.ValueSetter<bool, App.Diagnostics.DateParser> DisableRandomnessSetter;
            public static UndoManager.ValueSetter<bool, App.Diagnostics.DateParser> LogInteractiveRuntimeDataSetter;
            public static UndoManager.ValueSetter<bool, App.Diagnostics.DateParser> GenerateProfileReportSetter;
            /// <summary>
            /// LocationSetter, CenterLocationSetter and ReferenceLocationSetter share one delegate
            /// type, and their fitting methods ApplyLocation, ApplyCenterLocation and
            /// ApplyReferenceLocation all write the same two settings, latitude and longitude, in
            /// the same order.
            /// </summary>
            public static UndoManager.ValueSetter<GeoCoordinate, App.Diagnostics.DateParser> LocationSetter;
            /// <summary>
            /// NamedValueSelector fits AsObject, which returns its argument typed as object.
            /// </summary>
            public static System.Func<NamedValue, object> NamedValueSelector;
            public static UndoManager.ValueSetter<GeoCoordinate, App.Diagnostics.DateParser> CenterLocationSetter;
            public static UndoManager.ValueSetter<GeoCoordinate, App.Diagnostics.DateParser> ReferenceLocationSetter;
            public static UndoManager.ValueSetter<Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType, App.Diagnostics.DateParser> ConfidenceIntervalTypeSetter;
            /// <summary>
            /// IntValueSetter fits SetIntValue, which goes through SetUnitValue;
            /// RunDoubleValueSetter and WorkDayStringSetter fit SetDoubleValue and SetStringValue,
            /// whose targets are an ExperimentRunner and a CurrencyFilterStore rather than a
            /// DateParser.
            /// </summary>
            public static UndoManager.ValueSetter<int, App.Diagnostics.DateParser> IntValueSetter;
            public static UndoManager.ValueSetter<double, AddInRegistry.ExperimentRunner> RunDoubleValueSetter;
            public static UndoManager.ValueSetter<string, AutoCompleteProviders.CurrencyFilterStore> WorkDayStringSetter;
            /// <summary>
            /// LookupDisplayNameSelector fits GetStringValue; ToExchangeRateSelector and
            /// FromExchangeRateSelector fit ToCurrencyExchangeRate and FromCurrencyExchangeRate,
            /// which convert in opposite directions; CurrencyInfoFilter fits HasCurrencyInfo.
            /// </summary>
            public static System.Func<App.Support2.LookupResult, string> LookupDisplayNameSelector;
            public static System.Func<App.Support2.ICurrencyConversion, CurrencyExchangeRate> ToExchangeRateSelector;
            public static System.Func<CurrencyExchangeRate, App.Support2.ICurrencyConversion> FromExchangeRateSelector;
            public static System.Func<App.Support2.ICurrencyConversion, bool> CurrencyInfoFilter;
            public static System.Func<App.Support2.ICurrencyConversion, bool> NonBaseCurrencyFilter;
            /// <summary>
            /// The App.Model.PropertyInstance predicates come in pairs, such as
            /// WorkDayDatePredicate and WorkDayDateEntryPredicate, with getters and setters between
            /// them; getters belong to the App.Memory.CommonValueFinder.ValueSelector family and
            /// setters to UndoManager.ValueSetter, the same two families used by the drawing groups
            /// further down.
            /// </summary>
            public static System.Predicate<App.Model.PropertyInstance> WorkDayDatePredicate;
            public static System.Predicate<App.Model.PropertyInstance> WorkDayDateEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Storage.ITimeProperty> DateValueSetter;
            public static System.Predicate<App.Model.PropertyInstance> DayPatternPredicate;
            /// <summary>
            /// DayPatternGetter reads a string from a TableRow, while DayPatternSetter writes a
            /// string to a ResourceValueColumn, so the getter and setter of this pair act on
            /// different target types.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Model.TableRow> DayPatternGetter;
            public static System.Func<AutoCompleteProviders.DayPattern2, string> SourceNameSelector;
            public static System.Predicate<App.Model.PropertyInstance> DayPatternEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Elements.ResourceValueColumn> DayPatternSetter;
            public static System.Predicate<App.Model.PropertyInstance> DescriptionPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Model.TableRow> DescriptionGetter;
            public static System.Predicate<App.Model.PropertyInstance> DescriptionEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Model.PropertyInstance> EntryValueSetter;
            public static System.Predicate<App.Model.PropertyInstance> StartTimePredicate;
            public static System.Predicate<App.Model.PropertyInstance> StartTimeEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Storage.ITimeProperty> StartTimeSetter;
            public static System.Predicate<App.Model.PropertyInstance> EndTimePredicate;
            public static System.Predicate<App.Model.PropertyInstance> EndTimeEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Storage.ITimeProperty> EndTimeSetter;
            public static System.Predicate<App.Model.PropertyInstance> PeriodValuePredicate;
            /// <summary>
            /// PeriodValueGetter reads a double, while ValueTextSetter writes a string to a
            /// NumericProperty, so the value read and the value written here differ in type.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<double, App.Model.TableRow> PeriodValueGetter;
            public static System.Predicate<App.Model.PropertyInstance> PeriodValueEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Properties.NumericProperty> ValueTextSetter;
            public static System.Predicate<App.Model.PropertyInstance> PeriodDescriptionPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Model.TableRow> PeriodDescriptionGetter;
            public static System.Predicate<App.Model.PropertyInstance> PeriodDescriptionEntryPredicate;
            public static UndoManager.ValueSetter<string, App.Model.PropertyInstance> PeriodDescriptionSetter;
            public static System.Func<AddInRegistry.ExperimentRunner, string> RunNameSelector;
            public static System.Func<App.Experimentation.ExperimentScenario, bool> ActiveScenarioFilter;
            public static System.Func<App.Experimentation.ExperimentScenario, bool> ActiveStateScenarioFilter;
            /// <summary>
            /// LookupKeyComparison orders tuples of a LookupKey and a string-to-double dictionary.
            /// A System.Comparison returns a negative, zero or positive int, the form List.Sort and
            /// Array.Sort take; the three IMenuItem comparisons below share that delegate type.
            /// </summary>
            public static System.Comparison<System.Tuple<LookupKey, System.Collections.Generic.Dictionary<string, double>>> LookupKeyComparison;
            public static StringTransform TextTransform;
            public static System.Comparison<IMenuItem> TextAscendingComparison;
            public static System.Comparison<IMenuItem> TextDescendingComparison;
            public static System.Func<App.Caching.NamedView, bool> PublicViewFilter;
            public static System.Comparison<IMenuItem> TextOrdinalComparison;
            /// <summary>
            /// The Table2 selectors come in pairs of a string selector and a CommandMenuItem
            /// selector, TableNameSelector with AddTableReportItemSelector and
            /// TableDisplayNameSelector with ImportTableReportItemSelector.
            /// </summary>
            public static System.Func<App.Tables.Table2, string> TableNameSelector;
            public static System.Func<App.Tables.Table2, App.Commands.CommandMenuItem> AddTableReportItemSelector;
            public static System.Func<App.Tables.Table2, string> TableDisplayNameSelector;
            public static System.Func<App.Tables.Table2, App.Commands.CommandMenuItem> ImportTableReportItemSelector;
            /// <summary>
            /// These selectors yield App.Facility.FacilityModel values, the type
            /// ObjectEqualityComparer compares. LibraryDefinitionsSelector returns a sequence, the
            /// shape SelectMany takes, while the others return one model each.
            /// </summary>
            public static System.Func<Dorvetec.Engine.Libraries.IExternalObject, App.Facility.FacilityModel> ObjectDefinitionSelector;
            public static System.Func<Constraints.ILibrary2, System.Collections.Generic.IEnumerable<App.Facility.FacilityModel>> LibraryDefinitionsSelector;
            public static System.Func<App.Facility.FacilityModel, string> ExpressionIdentifierSelector;
            public static System.Func<ValueProviders.ReferenceStore.ReferenceEntry, App.Facility.FacilityModel> ReferenceDefinitionSelector;
            public static System.Func<App.Facility.FacilityModel, string> ExpressionKeySelector;
            public static System.Func<App.Elements.ElementDefinitionBase, string> NodeNameSelector;
            public static System.Func<ValueProviders.ReferenceStore.ReferenceEntry, App.Commands.CommandMenuItem> AddDataTableItemSelector;
            public static System.Func<IMenuItem, string> MenuTextSelector;
            /// <summary>
            /// EmptyStringFallbackSelector maps string to string and NonBlankFilter maps string to
            /// bool, the shapes of LINQ Select and Where over strings.
            /// </summary>
            public static System.Func<string, string> EmptyStringFallbackSelector;
            public static System.Func<string, bool> NonBlankFilter;
            /// <summary>
            /// Each IPositionedObject predicate opens a group: the predicate picks the objects that
            /// belong, followed by ValueSelector getters and ValueSetter setters over one target
            /// type, here StatusChart2, then StatusChartBar and StatusChart. The number of getters
            /// and setters differs between groups, so not every value read has a matching writer.
            /// </summary>
            public static System.Predicate<AgentPopulations.IPositionedObject> TextBoxItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChart2> TextBoxValueGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart2> TextBoxValueSetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart2> TextBoxAlternateTextSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChart2> TextBoxVisibleGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChart2> TextBoxEnabledGetter;
            public static UndoManager.ValueSetter<bool, App.Gauges.StatusChart2> TextBoxFlagSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChart2> TextBoxReadOnlyGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChart2> TextBoxLockedGetter;
            public static UndoManager.ValueSetter<bool, App.Gauges.StatusChart2> TextBoxLockedSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<float, App.Gauges.StatusChart2> TextBoxScaleGetter;
            public static UndoManager.ValueSetter<float, App.Gauges.StatusChart2> TextBoxScaleSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChartBar> LabelTextGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChartBar> LabelTextSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChartBar> LabelAlternateTextGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChartBar> LabelAlternateTextSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChartBar> LabelFlagTextGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChartBar> LabelAuxTextSetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChartBar> LabelSecondaryTextSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChartBar> LabelEnabledGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Gauges.StatusChartBar> LabelFlagGetter;
            public static UndoManager.ValueSetter<bool, App.Gauges.StatusChartBar> LabelFlagSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<float, App.Gauges.StatusChartBar> LabelScaleGetter;
            public static UndoManager.ValueSetter<float, App.Gauges.StatusChartBar> LabelScaleSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> RichTextItemPredicate;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart> RichTextPrimarySetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChart> RichTextValueGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart> RichTextBodySetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChart> RichTextAlternateGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart> RichTextSecondarySetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChart> RichTextFlagGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.StatusChart> RichTextAuxSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<int, App.Gauges.StatusChart> RichTextIndexGetter;
            public static UndoManager.ValueSetter<int, App.Gauges.StatusChart> RichTextIndexSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.StatusChart> RichTextAuxGetter;
            public static UndoManager.ValueSetter<int, App.Gauges.StatusChart> RichTextCountSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<float, App.Gauges.StatusChart> RichTextScaleGetter;
            public static UndoManager.ValueSetter<float, App.Gauges.StatusChart> RichTextScaleSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> StackedBarItemPredicate;
            /// <summary>
            /// The stacked bar group has three getter and setter pairs over StackedBarObject, one
            /// each for shape, scale type and floor display type.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<EvlaRex.StackedBarShape, App.Gauges.StackedBarObject> StackedBarShapeGetter;
            public static UndoManager.ValueSetter<EvlaRex.StackedBarShape, App.Gauges.StackedBarObject> StackedBarShapeSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<EvlaRex.StackedBarScaleType, App.Gauges.StackedBarObject> StackedBarScaleTypeGetter;
            public static UndoManager.ValueSetter<EvlaRex.StackedBarScaleType, App.Gauges.StackedBarObject> StackedBarScaleTypeSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<EvlaRex.StackedBarFloorDisplayType, App.Gauges.StackedBarObject> StackedBarFloorDisplayGetter;
            public static UndoManager.ValueSetter<EvlaRex.StackedBarFloorDisplayType, App.Gauges.StackedBarObject> StackedBarFloorDisplaySetter;
            /// <summary>
            /// The numeric group has one getter and one setter, both typed double over
            /// NumericDisplay.
            /// </summary>
            public static System.Predicate<AgentPopulations.IPositionedObject> NumericItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<double, AgentModel.NumericDisplay> NumericValueGetter;
            public static UndoManager.ValueSetter<double, AgentModel.NumericDisplay> NumericValueSetter;
            /// <summary>
            /// Three predicates with no getter or setter, then AutoCreatedFilter on NetworkLink as
            /// a Func rather than a Predicate. Func of T to bool and Predicate of T are distinct
            /// delegate types with no conversion between them, so LINQ Where needs the Func form
            /// and List.FindAll the Predicate form.
            /// </summary>
            public static System.Predicate<AgentPopulations.IPositionedObject> NonAutoCreatedInstancePredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> NonAutoCreatedObjectPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> AllChildrenNotAutoCreatedPredicate;
            public static System.Func<App.Containers.NetworkLink, bool> AutoCreatedFilter;
            public static System.Predicate<AgentPopulations.IPositionedObject> AttachableItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> AttachedLabelItemPredicate;
            /// <summary>
            /// AttachedFilter and AttachedInstanceNameSelector are Func-typed, fitting LINQ Where
            /// and Select, while the FloorLabel getters and setters that follow use the
            /// ValueSelector and ValueSetter families.
            /// </summary>
            public static System.Func<App.Gauges.FloorLabel, bool> AttachedFilter;
            public static System.Func<App.Gauges.FloorLabel, string> AttachedInstanceNameSelector;
            public static App.Memory.CommonValueFinder.ValueSelector<string, App.Gauges.FloorLabel> AttachedValueGetter;
            public static UndoManager.ValueSetter<string, App.Gauges.FloorLabel> AttachedValueSetter;
            public static UndoManager.ValueSetter<int, App.Gauges.FloorLabel> AttachedIndexSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<int, App.Gauges.FloorLabel> AttachedCountGetter;
            /// <summary>
            /// The flag accessors for FloorLabel are typed uint, not bool, so they carry a whole
            /// set of bits at once.
            /// </summary>
            public static UndoManager.ValueSetter<uint, App.Gauges.FloorLabel> AttachedFlagsSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<uint, App.Gauges.FloorLabel> AttachedFlagsGetter;
            public static UndoManager.ValueSetter<EvlaRex.RichLabelDefaultFont, App.Gauges.FloorLabel> AttachedFontSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<EvlaRex.RichLabelDefaultFont, App.Gauges.FloorLabel> AttachedFontGetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> AlignmentItemPredicate;
            /// <summary>
            /// AlignmentSetter and AlignmentGetter use the nested enum QueueShape.AlignmentType;
            /// the QueueSetLabel alignment accessors further down reuse that same enum type.
            /// </summary>
            public static UndoManager.ValueSetter<App.Drawing.QueueShape.AlignmentType, App.Drawing.QueueShape> AlignmentSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<App.Drawing.QueueShape.AlignmentType, App.Drawing.QueueShape> AlignmentGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> InlineAlignmentGetter;
            public static UndoManager.ValueSetter<bool, App.Drawing.QueueShape> AlignmentFlagSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentFlagGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentEnabledGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentVisibleGetter;
            public static UndoManager.ValueSetter<bool, App.Drawing.QueueShape> AlignmentHiddenSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentScaledGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentResizableGetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelAlignmentItemPredicate;
            public static UndoManager.ValueSetter<App.Drawing.QueueShape.AlignmentType, App.Drawing.QueueSetLabel> LabelAlignmentSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<App.Drawing.QueueShape.AlignmentType, App.Drawing.QueueSetLabel> LabelAlignmentGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueSetLabel> LabelInlineGetter;
            public static UndoManager.ValueSetter<bool, App.Drawing.QueueSetLabel> LabelWrappedSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueSetLabel> LabelWrappedGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueSetLabel> LabelHighlightedGetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> HeightItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LineItemPredicate;
            /// <summary>
            /// The height, line width and texture accessors are typed to the interfaces IHeightful
            /// and IDisplayStyled rather than to concrete classes, so one delegate serves every
            /// implementer.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<double, AgentPopulations.IHeightful> ShapeHeightGetter;
            public static UndoManager.ValueSetter<double, AgentPopulations.IHeightful> ShapeHeightSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<double, Displays.IDisplayStyled> LineWidthGetter;
            public static UndoManager.ValueSetter<double, Displays.IDisplayStyled> LineWidthSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, Displays.IDisplayStyled> TileTextureGetter;
            public static UndoManager.ValueSetter<bool, Displays.IDisplayStyled> TileTextureSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, Displays.IDisplayStyled> NonTileTextureGetter;
            public static UndoManager.ValueSetter<bool, Displays.IDisplayStyled> TileTextureFlagSetter;
            public static UndoManager.ValueSetter<EvlaRex.LineStyle, Displays.IDisplayStyled> LineStyleSetter;
            /// <summary>
            /// The lockable, rotation-location, rotation-orientation, external-view and
            /// alignment-control groups each have one predicate, two bool getters and one bool
            /// setter; the two rotation groups add a Func filter over IRotationBehavior.
            /// </summary>
            public static System.Predicate<AgentPopulations.IPositionedObject> LockableItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentPopulations.ILockable> EditsLockedGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentPopulations.ILockable> EditsLockedFlagGetter;
            public static UndoManager.ValueSetter<bool, AgentPopulations.ILockable> EditsLockedSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> RotationLocationItemPredicate;
            public static System.Func<App.Model2.IRotationBehavior, bool> RotationChangesLocationFilter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Model2.IRotationBehavior> ParentRotationLocationGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Model2.IRotationBehavior> ParentRotationLocationFlagGetter;
            public static UndoManager.ValueSetter<bool, App.Model2.IRotationBehavior> ParentRotationLocationSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> RotationOrientationItemPredicate;
            public static System.Func<App.Model2.IRotationBehavior, bool> RotationChangesOrientationFilter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Model2.IRotationBehavior> ParentRotationOrientationGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Model2.IRotationBehavior> ParentRotationOrientationFlagGetter;
            public static UndoManager.ValueSetter<bool, App.Model2.IRotationBehavior> ParentRotationOrientationSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> ExternalViewItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentPopulations.IExternalViewOption> ExternalViewGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentPopulations.IExternalViewOption> ExternalViewFlagGetter;
            public static UndoManager.ValueSetter<bool, AgentPopulations.IExternalViewOption> ExternalViewSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> AlignmentControlItemPredicate;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentLockedGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, App.Drawing.QueueShape> AlignmentLockedFlagGetter;
            public static UndoManager.ValueSetter<bool, App.Drawing.QueueShape> AlignmentLockedSetter;
            /// <summary>
            /// The gauge look group sets a string look on CircleGauge and on LinearGauge2
            /// separately, then shares float minimum, float maximum and int tick count accessors
            /// through the ILookSettings interface.
            /// </summary>
            public static System.Predicate<AgentPopulations.IPositionedObject> LookIndexItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LookIndexAltItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> RangeItemPredicate;
            public static UndoManager.ValueSetter<string, App.Gauges.CircleGauge> CircleGaugeLookSetter;
            public static UndoManager.ValueSetter<string, App.Gauges.LinearGauge2> LinearGaugeLookSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<float, Presentation.ILookSettings> MinimumValueGetter;
            public static UndoManager.ValueSetter<float, Presentation.ILookSettings> MinimumValueSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<float, Presentation.ILookSettings> MaximumValueGetter;
            public static UndoManager.ValueSetter<float, Presentation.ILookSettings> MaximumValueSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<int, Presentation.ILookSettings> TickCountGetter;
            public static UndoManager.ValueSetter<int, Presentation.ILookSettings> TickCountSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> BoundNodeItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelSlotPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelRefPredicate;
            /// <summary>
            /// The ChartSettings accessors pair bool copyable getters and setter with setters for a
            /// node link merge type and an inclusion flag.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentModel.ChartSettings> CopyableGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentModel.ChartSettings> CopyableFlagGetter;
            public static UndoManager.ValueSetter<bool, AgentModel.ChartSettings> CopyableSetter;
            public static UndoManager.ValueSetter<EvlaRex.NodeLinkMergeType, AgentModel.ChartSettings> NodeLinkMergeTypeSetter;
            public static UndoManager.ValueSetter<bool, AgentModel.ChartSettings> NodeLinkIncludedSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> NotLinkedTargetPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelObjectItemPredicate;
            public static System.Action NoOpAction;
            public static System.Func<AddInRegistry.ExperimentRunner, bool> EnabledRunFilter;
            public static System.Func<AddInRegistry.ExperimentRunner, string> RunTextSelector;
            /// <summary>
            /// StepColorGetter and StepColorSetter carry a System.Drawing.Color over StepBase; the
            /// two name setters write strings to StepBase and ProcessElement.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<System.Drawing.Color, App.Tables.StepBase> StepColorGetter;
            public static UndoManager.ValueSetter<System.Drawing.Color, App.Tables.StepBase> StepColorSetter;
            public static UndoManager.ValueSetter<string, App.Tables.StepBase> StepInstanceNameSetter;
            public static UndoManager.ValueSetter<string, App.Facility.ProcessElement> ProcessInstanceNameSetter;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelObjectPredicate;
            /// <summary>
            /// NodeBreakpointSelector and LabelBreakpointSelector map two different source types to
            /// IBreakpointable, so BreakpointGetter and ActiveBreakpointGetter, typed over that
            /// interface, apply to the results of either.
            /// </summary>
            public static System.Func<App.Support2.ChartSettings, AgentStatistics.IBreakpointable> NodeBreakpointSelector;
            public static System.Func<AgentModel.IPathSegment, AgentStatistics.IBreakpointable> LabelBreakpointSelector;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentStatistics.IBreakpointable> BreakpointGetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentStatistics.IBreakpointable> ActiveBreakpointGetter;
            public static System.Func<string, string> PassThroughTextSelector;
            public static System.Func<string, string> PassThroughNameSelector;
            /// <summary>
            /// Four fields of the ListsView.ItemFactory delegate type.
            /// </summary>
            public static App.ListViews.ListsView.ItemFactory FirstItemFactory;
            public static App.ListViews.ListsView.ItemFactory SecondItemFactory;
            public static App.ListViews.ListsView.ItemFactory ThirdItemFactory;
            public static App.ListViews.ListsView.ItemFactory FourthItemFactory;
            /// <summary>
            /// The AttachedObjectType filters and string selectors are Func-typed and fit LINQ
            /// Where and Select chains over attached objects.
            /// </summary>
            public static System.Func<App.Facility.AttachedObjectType, bool> LinkedInstanceFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> LinkedInstanceCheckFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> LinkedInstanceFlagFilter;
            public static System.Func<App.Facility.AttachedObjectType, string> LinkedInstanceNameSelector;
            public static System.Func<App.Facility.AttachedObjectType, bool> LinkedInstanceActiveFilter;
            public static System.Func<App.Facility.AttachedObjectType, string> MonitorInstanceNameSelector;
            public static System.Func<App.Facility.AttachedObjectType, bool> LinkedInstanceEnabledFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> MonitorInstanceFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> MonitorInstanceFlagFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> MonitorInstanceActiveFilter;
            public static System.Func<App.Facility.AttachedObjectType, string> MonitorInstanceLabelSelector;
            public static System.Func<App.Facility.AttachedObjectType, string> MonitorInstanceCaptionSelector;
            public static System.Func<App.Facility.AttachedObjectType, bool> ExportableObjectFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> SecondExportableObjectFilter;
            public static System.Func<App.Facility.AttachedObjectType, bool> ThirdExportableObjectFilter;
            public static System.Func<App.Facility.AttachedObjectType, string> MonitorInstanceTitleSelector;
            public static System.Func<App.Facility.AttachedObjectType, bool> FourthExportableObjectFilter;
            public static System.Func<App.Facility.AttachedObjectType, string> ObjectInstanceNameSelector;
            /// <summary>
            /// DefinitionBinder writes a ResourceUsageLogExpression value to a FacilityModel
            /// target.
            /// </summary>
            public static UndoManager.ValueSetter<App.Tables.ResourceUsageLogExpression, App.Facility.FacilityModel> DefinitionBinder;
            public static System.Predicate<AgentPopulations.IPositionedObject> LabelOwnerPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> PathSegmentPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> LinkItemPredicate1;
            public static System.Predicate<AgentPopulations.IPositionedObject> LinkItemPredicate2;
            public static System.Predicate<AgentPopulations.IPositionedObject> LinkItemPredicate3;
            public static System.Predicate<AgentPopulations.IPositionedObject> LinkItemPredicate4;
            /// <summary>
            /// Bool setters over Table2 alternate with bool setters over ExportableLogBase, next to
            /// import mode and import type setters over Table2; the enum setters use types nested
            /// in Table2.
            /// </summary>
            public static System.Func<App.Tables.Table2, bool> AutomaticImportTableFilter;
            public static System.Func<App.Elements.ExportableLogBase, bool> ActiveExportBindingFilter;
            public static System.Func<App.Elements.ExportableLogBase, bool> ExportBindingActiveFilter;
            public static UndoManager.ValueSetter<App.Tables.Table2.TableImportMode, App.Tables.Table2> TableImportModeSetter;
            public static UndoManager.ValueSetter<App.Tables.Table2.TableImportMode, App.Tables.Table2> TableImportModeValueSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableAutoImportSetter;
            public static UndoManager.ValueSetter<bool, App.Definitions.TableCollection> AutomaticBoundTableImportingSetter;
            public static UndoManager.ValueSetter<App.Tables.Table2.TableImportType, App.Tables.Table2> TableImportTypeSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableLockedSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableAutoRefreshSetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportBindingActiveSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableVisibleSetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportBindingLockedSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableReadOnlySetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportBindingVisibleSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableDirtySetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportBindingEnabledSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableSelectableSetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportOnEndOfReplicationSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableRequiredSetter;
            public static UndoManager.ValueSetter<bool, App.Elements.ExportableLogBase> ExportOnPublishPlanSetter;
            public static UndoManager.ValueSetter<bool, App.Tables.Table2> TableHiddenSetter;
            public static UndoManager.ValueSetter<bool, App.Facility.FacilityModel> ExpressionAutomaticLogExportSetter;
            /// <summary>
            /// Some NamedDataBinding selectors return one binding per table and others a sequence;
            /// the sequence forms fit SelectMany, the single forms fit Select.
            /// </summary>
            public static System.Func<App.Tables.Table2, App.Definitions.NamedDataBinding> ActiveExportBindingSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ExportBindingListSelector;
            public static System.Func<App.Tables.Table2, App.Definitions.NamedDataBinding> DefaultExportBindingSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ActiveExportBindingListSelector;
            public static System.Func<App.Definitions.NamedDataBinding, string> ExportBindingNameSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> AllExportBindingsSelector;
            public static System.Func<App.Definitions.NamedDataBinding, string> ExportBindingTitleSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ExportBindingsCollectionSelector;
            public static System.Func<App.Tables.Table2, App.Definitions.NamedDataBinding> FirstExportBindingSelector;
            public static System.Func<App.Definitions.NamedDataBinding, string> ExportBindingLabelSelector;
            public static System.Func<App.Definitions.NamedDataBinding, string> ExportBindingCaptionSelector;
            /// <summary>
            /// KeySelector and DuplicateKeyFilter have the shapes of GroupBy's key selector over
            /// strings and of a Where over the resulting IGrouping values.
            /// </summary>
            public static System.Func<string, string> KeySelector;
            public static System.Func<System.Linq.IGrouping<string, string>, bool> DuplicateKeyFilter;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ExportBindingMatchesSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ExportBindingSubsetSelector;
            public static System.Func<ValueProviders.ITableBindings, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> SourceExportBindingsSelector;
            /// <summary>
            /// The BindingPair selectors pull string parts and a bool out of a three-part pair;
            /// MultiBindingFilter works on the bool form.
            /// </summary>
            public static System.Func<BindingPair<string, string, bool>, string> BindingNameSelector;
            public static System.Func<BindingPair<string, string, bool>, bool> MultiBindingFilter;
            public static System.Func<BindingPair<string, string, bool>, string> BindingTableNameSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> ImportBindingsSelector;
            /// <summary>
            /// The Tuple selectors work on triples of two ints and a CommandMenuItem; Item3 is the
            /// menu item and Item1 and Item2 the ints.
            /// </summary>
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, bool> RepeatedCommandFilter;
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, App.Commands.CommandMenuItem> CommandItemSelector;
            public static System.Func<App.Commands.CommandMenuItem, IMenuItem> TextItemSelector;
            public static System.Func<App.Tables.Table2, System.Collections.Generic.IEnumerable<App.Definitions.NamedDataBinding>> BindingsSelector;
            /// <summary>
            /// ExportBindingPairsSelector flattens ITableBindings into GlobalBindingPair values,
            /// which the following name, host and multi-binding selectors then read.
            /// </summary>
            public static System.Func<ValueProviders.ITableBindings, System.Collections.Generic.IEnumerable<GlobalBindingPair<string, string, bool>>> ExportBindingPairsSelector;
            public static System.Func<GlobalBindingPair<string, string, bool>, string> PairBindingNameSelector;
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, string> CommandParameterTextSelector;
            public static System.Func<GlobalBindingPair<string, string, bool>, bool> PairMultiBindingFilter;
            public static System.Func<GlobalBindingPair<string, string, bool>, bool> PairMultiBindingFlagFilter;
            public static System.Func<GlobalBindingPair<string, string, bool>, string> PairHostNameSelector;
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, object> CommandParameterSelector;
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, bool> SecondRepeatedCommandFilter;
            public static System.Func<System.Tuple<int, int, App.Commands.CommandMenuItem>, App.Commands.CommandMenuItem> SecondCommandItemSelector;
            public static System.Func<App.Commands.CommandMenuItem, IMenuItem> CommandTextItemSelector;
            /// <summary>
            /// The SceneView option accessors number 34 getters and 17 setters. The numbers alone
            /// do not pair a setter with a getter: ViewOptionSetter2 follows ViewOptionGetter2, but
            /// ViewOptionSetter3 follows ViewOptionGetter4.
            /// </summary>
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter1;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter1;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter2;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter2;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter3;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter4;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter3;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter5;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter4;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter6;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter5;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter7;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter6;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter8;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter7;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter9;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter10;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter11;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter12;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter13;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter14;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter8;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter15;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter16;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter9;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter17;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter18;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter10;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter19;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter20;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter11;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter21;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter22;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter12;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter23;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter24;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter13;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter25;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter26;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter14;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter27;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter28;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter15;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter29;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter30;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter16;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter31;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter32;
            public static System.Action<App.Adapters2.SceneView, bool> ViewOptionSetter17;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter33;
            public static System.Func<App.Adapters2.SceneView, bool> ViewOptionGetter34;
            /// <summary>
            /// AnimationInfoSelector builds an AnimationInfo from a tuple of an int and a string.
            /// </summary>
            public static System.Func<System.Tuple<int, string>, AnimationInfo> AnimationInfoSelector;
            public static System.Predicate<AgentPopulations.IPositionedObject> AnimationItemPredicate;
            public static System.Predicate<AgentPopulations.IPositionedObject> SecondAnimationItemPredicate;
            public static System.Func<App.Facility.FacilityModel, bool> ModelFilter;
            /// <summary>
            /// RunFlagSetter, TraceTypeSetter and their second forms write a bool or a nested
            /// ExperimentRunner.TraceType to an ExperimentRunner.
            /// </summary>
            public static UndoManager.ValueSetter<bool, AddInRegistry.ExperimentRunner> RunFlagSetter;
            public static UndoManager.ValueSetter<AddInRegistry.ExperimentRunner.TraceType, AddInRegistry.ExperimentRunner> TraceTypeSetter;
            public static UndoManager.ValueSetter<AddInRegistry.ExperimentRunner.TraceType, AddInRegistry.ExperimentRunner> SecondTraceTypeSetter;
            public static UndoManager.ValueSetter<bool, AddInRegistry.ExperimentRunner> SecondRunFlagSetter;
            public static UndoManager.ValueSetter<App.Containers.VolumetricEntityElement, AgentModel.FixedDefinition> FixedInstanceSetter;
            /// <summary>
            /// BoolIdentityGetter has bool as both its value type and its source type.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<bool, bool> BoolIdentityGetter;
            /// <summary>
            /// ImageListWriter takes an ImageList2 and an XmlWriter; an Action returns nothing, so
            /// any result has to reach the writer itself.
            /// </summary>
            public static System.Action<App.ModelHelper.ImageList2, System.Xml.XmlWriter> ImageListWriter;
            public static UndoManager.ValueSetter<string, App.Drawing.FreeSpaceSteeringModel> SteeringModelNameSetter;
            public static UndoManager.ValueSetter<string, AddInRegistry.ExperimentRunner> RunNameSetter;
            public static UndoManager.ValueSetter<string, App.Experimentation.Experiment2> ExperimentNameSetter;
            public static System.Func<App.Model.ObjectInstance, bool> InstanceFilter;
            public static System.Func<App.Model.ObjectInstance, string> InstanceNameSelector;
            public static System.Func<string, string> NameTransform;
            public static System.Func<ElementRecord, bool> ElementRecordFilter;
            public static System.Func<ElementRecord, bool> SecondElementRecordFilter;
            /// <summary>
            /// ElementRecordKeySelector returns a Tuple of Guid, int, string and int. Tuple
            /// overrides Equals and GetHashCode over all its items, so it can serve as a GroupBy or
            /// Dictionary key that compares all four parts together.
            /// </summary>
            public static System.Func<ElementRecord, System.Tuple<System.Guid, int, string, int>> ElementRecordKeySelector;
            /// <summary>
            /// The ReferenceItem selectors come as string selectors, filters and FacilityModel
            /// selectors, three filter and model-selector pairs in all.
            /// </summary>
            public static System.Func<ReferenceItem, string> ReferenceNameSelector;
            public static System.Func<ReferenceItem, App.Facility.FacilityModel> ReferenceModelSelector;
            public static System.Func<ReferenceItem, string> SecondReferenceNameSelector;
            public static System.Func<ReferenceItem, bool> ReferenceFilter;
            public static System.Func<ReferenceItem, bool> SecondReferenceFilter;
            public static System.Func<ReferenceItem, App.Facility.FacilityModel> SecondReferenceModelSelector;
            public static System.Func<ReferenceItem, bool> ThirdReferenceFilter;
            public static System.Func<ReferenceItem, App.Facility.FacilityModel> ThirdReferenceModelSelector;
            public static System.Func<AgentModel.AgentInstance, string> AgentInstanceNameSelector;
            public static System.Func<AgentModel.AgentInstance, App.Commands.CommandMenuItem> AgentInstanceItemSelector;
            public static System.Func<ValueProviders.ReferenceStore.ReferenceEntry, App.Facility.FacilityModel> ReferenceEntryDefinitionSelector;
            public static System.Func<App.Facility.FacilityModel, bool> UnusedModelFilter;
            public static System.Func<App.Facility.FacilityModel, string> FacilityModelNameSelector;
            public static System.Func<App.Facility.FacilityModel, App.Commands.CommandMenuItem> FacilityModelItemSelector;
            /// <summary>
            /// ProcessStepsSelector returns a sequence, fitting SelectMany, and
            /// StepDefinitionSelector maps each StepBase to a Step2 that the following filter, name
            /// selector and menu item selector take.
            /// </summary>
            public static System.Func<App.Facility.ProcessElement, System.Collections.Generic.IEnumerable<App.Tables.StepBase>> ProcessStepsSelector;
            public static System.Func<App.Tables.StepBase, App.Tables.Step2> StepDefinitionSelector;
            public static System.Func<App.Tables.Step2, bool> StepDefinitionFilter;
            public static System.Func<App.Tables.Step2, string> StepDefinitionNameSelector;
            public static System.Func<App.Tables.Step2, App.Commands.CommandMenuItem> StepDefinitionItemSelector;
            /// <summary>
            /// The vertical orientation accessors are two bool getters and one bool setter over
            /// IPathSegment.
            /// </summary>
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentModel.IPathSegment> VerticalOrientGetter;
            public static UndoManager.ValueSetter<bool, AgentModel.IPathSegment> VerticalOrientSetter;
            public static App.Memory.CommonValueFinder.ValueSelector<bool, AgentModel.IPathSegment> VerticalOrientFlagGetter;
            /// <summary>
            /// Created once during type initialization and never replaced, since the field is
            /// readonly. The methods below read only their parameters and a static
            /// ProjectController method, so one shared object serves every caller.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// True when the item has a model; IsModelLoaded performs the same test.
            /// </summary>
            internal bool HasModelInstance(AddInRegistry.AddInDataSource.ReferenceItem item)
            {
                return item.GetModel() != null;
            }

            /// <summary>
            /// No null check: item.GetModel() must return a model, or reading Name throws
            /// NullReferenceException. Pair this with HasModelInstance. GetModel is called again
            /// here, not taken from an earlier filter.
            /// </summary>
            internal string GetModelName(AddInRegistry.AddInDataSource.ReferenceItem item)
            {
                return item.GetModel().Name;
            }

            /// <summary>
            /// Same test as HasModelInstance, so the two fields that fit these methods give the
            /// same answer for any item.
            /// </summary>
            internal bool IsModelLoaded(AddInRegistry.AddInDataSource.ReferenceItem item)
            {
                return item.GetModel() != null;
            }

            /// <summary>
            /// Returns the model's LoadTask unchanged; the same precondition as GetModelName
            /// applies, since GetModel() is dereferenced without a check.
            /// </summary>
            internal System.Threading.Tasks.Task GetLoadTask(AddInRegistry.AddInDataSource.ReferenceItem item)
            {
                return item.GetModel().LoadTask;
            }

            /// <summary>
            /// Accepts concrete classes assignable to CommandBase. Interfaces and structs fail
            /// IsClass, abstract classes fail IsAbstract, and CommandBase itself passes if it is
            /// not abstract, because IsAssignableFrom is true for a type and itself. The &amp;&amp;
            /// chain stops at the first false, so the assignability check runs only for concrete
            /// classes.
            /// </summary>
            internal bool IsComponentClass(System.Type type)
            {
                return type.IsClass && !type.IsAbstract && typeof(App.Support2.CommandBase).IsAssignableFrom(type);
            }

            /// <summary>
            /// Because &amp;&amp; short-circuits, IsEnabled is consulted only for runs without a
            /// parent run. Example: an enabled child run gives false at the first check; a
            /// top-level disabled run gives false at the second.
            /// </summary>
            internal bool CanBeShown(AddInRegistry.ExperimentRunner run)
            {
                return !run.HasParentRun() && run.IsEnabled();
            }

            /// <summary>
            /// Null gives "[Unknown]". Type.Name is the short name without namespace, and for a
            /// generic type such as List&lt;int&gt; it is "List`1", so types with the same short
            /// name in different namespaces print alike.
            /// </summary>
            internal string GetTypeName(System.Type type)
            {
                if (type == null)
                {
                    return "[Unknown]";
                }
                return type.Name;
            }

            /// <summary>
            /// A null exception gives the same "[Unknown]" placeholder as GetTypeName; otherwise
            /// the text comes entirely from ProjectController.FormatExceptionDetails, so the
            /// message format is set there.
            /// </summary>
            internal string GetExceptionMessage(System.Exception exception)
            {
                if (exception == null)
                {
                    return "[Unknown]";
                }
                return ProjectController.FormatExceptionDetails(exception);
            }

            /// <summary>
            /// Stores the int as given; no range check happens here.
            /// </summary>
            internal void SetEndTimeUnitSubType(App.Diagnostics.DateParser settings, int value)
            {
                settings.EndTimeUnitSubType = value;
            }

            internal void SetRunStartType(App.Diagnostics.DateParser settings, Dorvetec.RunStartType value)
            {
                settings.RunStartType = value;
            }

            /// <summary>
            /// Goes through the SetRunStartCurrentTimeType method on the settings rather than a
            /// property assignment like its neighbours.
            /// </summary>
            internal void SetRunStartCurrentTimeType(App.Diagnostics.DateParser settings, Dorvetec.RunStartCurrentTimeType value)
            {
                settings.SetRunStartCurrentTimeType(value);
            }

            /// <summary>
            /// Stores the bool directly, as do the two setters that follow.
            /// </summary>
            internal void SetDisableRandomness(App.Diagnostics.DateParser settings, bool value)
            {
                settings.DisableRandomness = value;
            }

            internal void SetLogInteractiveRuntimeData(App.Diagnostics.DateParser settings, bool value)
            {
                settings.LogInteractiveRuntimeData = value;
            }

            internal void SetGenerateProfileReport(App.Diagnostics.DateParser settings, bool value)
            {
                settings.GenerateProfileReport = value;
            }

            /// <summary>
            /// Writes latitude first and longitude second through two separate calls on the same
            /// settings object.
            /// </summary>
            internal void ApplyLocation(App.Diagnostics.DateParser settings, GeoCoordinate location)
            {
                settings.SetLatitude(location.Latitude);
                settings.SetLongitude(location.Longitude);
            }

            /// <summary>
            /// Returns the argument itself typed as object, which gives it the Func of NamedValue
            /// to object shape NamedValueSelector needs.
            /// </summary>
            internal object AsObject(NamedValue value)
            {
                return value;
            }

            /// <summary>
            /// Makes the same two calls in the same order as ApplyLocation.
            /// </summary>
            internal void ApplyCenterLocation(App.Diagnostics.DateParser settings, GeoCoordinate location)
            {
                settings.SetLatitude(location.Latitude);
                settings.SetLongitude(location.Longitude);
            }

            /// <summary>
            /// Makes the same two calls in the same order as ApplyLocation.
            /// </summary>
            internal void ApplyReferenceLocation(App.Diagnostics.DateParser settings, GeoCoordinate location)
            {
                settings.SetLatitude(location.Latitude);
                settings.SetLongitude(location.Longitude);
            }

            /// <summary>
            /// Passes the enum value through the settings' SetConfidenceIntervalType method
            /// unchanged.
            /// </summary>
            internal void SetConfidenceIntervalType(App.Diagnostics.DateParser settings, Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType value)
            {
                settings.SetConfidenceIntervalType(value);
            }

            /// <summary>
            /// The int reaches the settings through SetUnitValue, not through EndTimeUnitSubType.
            /// </summary>
            internal void SetIntValue(App.Diagnostics.DateParser settings, int value)
            {
                settings.SetUnitValue(value);
            }

            /// <summary>
            /// Passes the value unchanged to the run's SetFrameIntervalSeconds; no range check
            /// happens here.
            /// </summary>
            internal void SetDoubleValue(AddInRegistry.ExperimentRunner run, double value)
            {
                run.SetFrameIntervalSeconds(value);
            }

            /// <summary>
            /// Stores the string unchanged as the entry's DefaultCurrency, null included.
            /// </summary>
            internal void SetStringValue(AutoCompleteProviders.CurrencyFilterStore entry, string value)
            {
                entry.DefaultCurrency = value;
            }

            /// <summary>
            /// Returns whatever GetDisplayName gives for the result.
            /// </summary>
            internal string GetStringValue(App.Support2.LookupResult result)
            {
                return result.GetDisplayName();
            }

            /// <summary>
            /// Copies the currency code from CurrencyInfo.GetCode() and the conversion factor into
            /// a new CurrencyExchangeRate; FromCurrencyExchangeRate performs the reverse mapping.
            /// </summary>
            internal CurrencyExchangeRate ToCurrencyExchangeRate(App.Support2.ICurrencyConversion conversion)
            {
                return new CurrencyExchangeRate { Currency = conversion.CurrencyInfo.GetCode(), Rate = conversion.ConversionFactor };
            }

            internal App.Support2.ICurrencyConversion FromCurrencyExchangeRate(CurrencyExchangeRate rate)
            {
                // The code is trimmed and cut to at most three characters before lookup: " USDX "
                // trims to "USDX" and Take(3) keeps "USD", while "EU" stays "EU". A null Currency
                // throws NullReferenceException at Trim. Each call builds a new
                // ProjectContext.CurrencyConversion object.
                AutoCompleteProviders.ProjectContext.CurrencyConversion conversion = new AutoCompleteProviders.ProjectContext.CurrencyConversion(App.Support2.CurrencyConverter.FindCurrency(new string(rate.Currency.Trim().Take(3).ToArray())));
                // The rate is applied after construction, so the conversion holds the given factor
                // however FindCurrency resolved the code.
                conversion.SetConversionFactor(rate.Rate);
                return conversion;
            }

            /// <summary>
            /// Dereferences CurrencyInfo with no null check, so the conversion must have
            /// CurrencyInfo set; the result is true only when GetDetails() returns a non-null
            /// value.
            /// </summary>
            internal bool HasCurrencyInfo(App.Support2.ICurrencyConversion conversion)
            {
                return conversion.CurrencyInfo.GetDetails() != null;
            }
        }
    }
}
