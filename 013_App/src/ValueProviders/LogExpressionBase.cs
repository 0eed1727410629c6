/*
 * Defines an abstract base for named log expressions that belong to a facility model. Assigning
 * the expression text compiles it against the owner. Evaluation then turns the compiled result
 * into one of seven typed value wrappers, picked by DataFormat, and the object is saved as an XML
 * element whose name the subclass supplies. Subclasses supply name counting and lookup, warning
 * texts, and flags that decide which Gantt and display options the property grid shows. Change
 * notices about referenced model objects are passed to a listener built over the compiled
 * evaluator, and that listener's callback recompiles the expression.
 */
using AddInContexts;
using PropertyGrid;
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using Csv;
using System.Linq;
using Parsing;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace ValueProviders
{
    /// <summary>
    /// Holds the settings of one log expression. The evaluator field is null whenever the last
    /// compile failed, and the Expression getter, EvaluateValue and NotifyListeners all branch on
    /// that. The unitCount field is an index into the unit names of unitType, not a count of
    /// anything.
    /// </summary>
    internal abstract class LogExpressionBase : GalteZa.ILogExpression, IGridObject, IParentObjectListener, IOwnershipCheck, System.ComponentModel.INotifyPropertyChanged { private App.Facility.FacilityModel owner; private string name; private string description; private string expressionText; private Engine.IExpressionEvaluator evaluator; private string expressionError; private Dorvetec.DorvetecEnums.UnitType unitType; private int unitCount; private GalteZa.ExpressionDataFormat dataFormat; private GalteZa.LogExpressionEvaluationType evaluationType; private ExpressionGanttDisplayType ganttDisplayType; private GalteZa.LogExpressionGanttColorType ganttColorType; private GalteZa.LogExpressionItemTextType ganttItemTextType; private bool showInTooltips; private bool showInDropdowns; private string traitFilter;

        /// <summary>
        /// Picks the first free default name, starting one past the owner's current expression
        /// count. For example, a count of 3 with "Expression4" already taken tries "Expression4"
        /// and then settles on "Expression5". With a null owner the name stays null.
        /// </summary>
        public LogExpressionBase(App.Facility.FacilityModel aa) { owner = aa; if (owner != null) { int ab = GetLogExpressionCount(owner) + 1; do { name = "Expression" + ab.ToString(); ab++; } while (HasNamedExpression(owner, name)); } }
        /// <summary>
        /// Lets the constructor start its numbering one past the existing expressions.
        /// </summary>
        protected abstract int GetLogExpressionCount(App.Facility.FacilityModel p0);
        /// <summary>
        /// Checks whether the owner already has an expression with the given name; used by the
        /// constructor loop and by ValidateName.
        /// </summary>
        protected abstract bool HasNamedExpression(
            App.Facility.FacilityModel p0,
            string p1);
        public App.Facility.FacilityModel GetOwner() { return owner; }
        public string GetName() { return name; }
        /// <summary>
        /// Raises a change on the Name property so bound views and the grid refresh the displayed
        /// name.
        /// </summary>
        public void SetName(string aa) { name = aa; this.RaisePropertyChanged(ResourceStrings.NameProperty()); }
        public string Description { get { return description; } set { description = value; } }
        /// <summary>
        /// Appends the unit name in parentheses only for Real or Integer formats with a unit type
        /// set, for example "Expression1 (unit name)". The unit index comes from the context, or is
        /// 0 when no context is given. In every other case the bare name is returned.
        /// </summary>
        public string GetDisplayName(App.Expressions3.IUnitContext aa) { if (IsNumericFormat() && unitType != default(Dorvetec.DorvetecEnums.UnitType)) { return string.Format("{0} ({1})", GetName(), Csv.UnitConverter.GetUnitName(unitType, aa != null ? aa.GetUnitsFor(unitType) : 0)); } return GetName(); }
        /// <summary>
        /// Raises a Name change rather than a units change, because GetDisplayName includes the
        /// unit name for numeric formats and must be redrawn when the context's units change.
        /// </summary>
        internal void NotifyUnitsChanged() { if (unitType != default(Dorvetec.DorvetecEnums.UnitType)) { this.RaisePropertyChanged(ResourceStrings.NameProperty()); } }
        public string Expression
        {
            // Once compiled, the text comes from the evaluator's ToString rather than from what
            // was typed, so callers may see a reformatted form of the stored text.
            get { if (evaluator != null) { return evaluator.ToString(); } return expressionText; }
            set
            {
                // Keeps the previous text so the change event at the end is raised only when the
                // text actually differs.
                string aa = expressionText;
                expressionText = value;
                expressionError = null;
                // Compiles on every assignment, even when the text is unchanged; Refresh and
                // OnReferenceChanged rely on this by assigning the expression to itself to force a
                // recompile. A failed compile leaves evaluator null and puts the message in
                // expressionError.
                evaluator = App.Memory.ExpressionCompiler.Compile(expressionText, owner, true, true, true, out expressionError);
                // Tells the owner about the expression through one of two different calls,
                // depending on whether compilation produced an evaluator.
                if (evaluator == null) { owner.ForwardElementRenamed(this, ResourceStrings.ExpressionProperty()); } else { owner.ForwardElementRenamedNotify(this, ResourceStrings.ExpressionProperty()); }
                if (aa != expressionText) { this.RaisePropertyChanged(ResourceStrings.ExpressionProperty()); }
            }
        }
        /// <summary>The expression, as the results export reads the active log expressions (ModelResultsSource).</summary>
        public string Bl() => Expression;
        /// <summary>
        /// Returns null after a successful compile, or the compiler's message after a failure; the
        /// grid shows this through GetExpressionErrorValue.
        /// </summary>
        public string GetExpressionError() { return expressionError; }
        public Dorvetec.DorvetecEnums.UnitType GetUnitType() { return unitType; }
        /// <summary>
        /// Resets the unit index to 0 because an index chosen for the old unit type does not mean
        /// the same unit under the new one. Anything that sets both values must therefore set the
        /// type first.
        /// </summary>
        public void SetUnitType(Dorvetec.DorvetecEnums.UnitType aa) { unitType = aa; unitCount = 0; this.RaisePropertyChanged(ResourceStrings.UnitTypeProperty()); }
        public int GetUnitCount() { return unitCount; }
        public void SetUnitCount(int aa) { unitCount = aa; }
        /// <summary>
        /// Turns the stored index back into a unit name for the current unit type; SetUnitsText
        /// does the reverse through GetUnitIndex.
        /// </summary>
        public string GetUnitsText() { return Csv.UnitConverter.GetUnitName(unitType, GetUnitCount()); }
        public void SetUnitsText(string aa) { this.SetUnitCount(Csv.UnitConverter.GetUnitIndex(unitType, aa, false)); }
        /// <summary>
        /// Unlike GetUnitsText, this uses the units the context selects for the unit type and
        /// ignores the stored index; it returns null when there is no context.
        /// </summary>
        public string GetFormattedUnits(App.Expressions3.IUnitContext aa) {
            if (aa == null) { return null; }
            return Csv.UnitConverter.GetUnitName(GetUnitType(), aa.GetUnitsFor(GetUnitType()));
        }
        public GalteZa.ExpressionDataFormat DataFormat
        {
            get { return dataFormat; }
            set
            {
                dataFormat = value;
                this.RaisePropertyChanged(ResourceStrings.DataFormatProperty());
            }
        }
        /// <summary>
        /// Maps each data format to the CLR type its values carry. A format outside the listed
        /// cases yields null.
        /// </summary>
        public System.Type GetDataType()
        {
            switch (dataFormat)
            {
                case GalteZa.ExpressionDataFormat.Real:
                    return typeof(double);
                case GalteZa.ExpressionDataFormat.Integer:
                    return typeof(int);
                case GalteZa.ExpressionDataFormat.Boolean:
                    return typeof(bool);
                case GalteZa.ExpressionDataFormat.DateTime:
                    // For the interval-over-time evaluation type, the DateTime format reports TimeSpan
                    // instead of DateTime.
                    if (EvaluationType == GalteZa.LogExpressionEvaluationType.EntityIntervalOverTime)
                    {
                        return typeof(TimeSpan);
                    }
                    return typeof(DateTime);
                case GalteZa.ExpressionDataFormat.TimeSpan:
                    return typeof(TimeSpan);
                case GalteZa.ExpressionDataFormat.String:
                    return typeof(string);
                case GalteZa.ExpressionDataFormat.Color:
                    return typeof(System.Drawing.Color);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Setting this raises no change event, unlike the other options, although GetDataType's
        /// answer for the DateTime format depends on it.
        /// </summary>
        public GalteZa.LogExpressionEvaluationType EvaluationType { get { return evaluationType; } set { evaluationType = value; } }
        /// <summary>
        /// Subclasses override these flags to add or hide grid rows. When SupportsGanttDisplayType
        /// is false, the getter always reports None.
        /// </summary>
        protected virtual bool SupportsEvaluationType { get { return true; } }
        protected virtual bool SupportsGanttDisplayType { get { return false; } }
        /// <summary>
        /// Hides any stored display type when the subclass does not support Gantt display. Because
        /// of this, WriteXml and the interface properties see None even if a value was set.
        /// </summary>
        public ExpressionGanttDisplayType GetGanttDisplayType() { if (!SupportsGanttDisplayType) { return ExpressionGanttDisplayType.None; } return ganttDisplayType; }
        public void SetGanttDisplayType(ExpressionGanttDisplayType aa) { ganttDisplayType = aa; this.RaisePropertyChanged("GanttDisplayType"); }
        public GalteZa.LogExpressionGanttColorType GanttColorType { get { return ganttColorType; } set { ganttColorType = value; this.RaisePropertyChanged("GanttColorType"); } }
        public GalteZa.LogExpressionItemTextType GanttItemTextType { get { return ganttItemTextType; } set { ganttItemTextType = value; this.RaisePropertyChanged("GanttItemTextType"); } }
        protected virtual bool SupportsGanttShowInTooltips { get { return false; } }
        public bool GetShowInTooltips() { return showInTooltips; }
        public void SetShowInTooltips(bool aa) { showInTooltips = aa; }
        protected virtual bool SupportsGanttShowInDropdowns { get { return false; } }
        public bool GetShowInDropdowns() { return showInDropdowns; }
        public void SetShowInDropdowns(bool aa) { showInDropdowns = aa; }
        public string GetTraitFilter() { return traitFilter; }
        public void SetTraitFilter(string aa) { traitFilter = aa; }
        /// <summary>
        /// Returns null when the expression did not compile. The run space used for the update
        /// scope and the run start time is the context if it is an ElementRunSpace, otherwise the
        /// parent run space.
        /// </summary>
        public IExpressionValue EvaluateValue(App.Facility.ObjectRunSpace parentRunSpace, App.Facility.ObjectRunSpace aa, App.Facility.ObjectRunSpace ab, AutoCompleteProviders.IRunSpaceContext ac, App.Elements.ElementRunSpace ad) { if (evaluator != null) { App.Elements.ElementRunSpace al = ac as App.Elements.ElementRunSpace ?? parentRunSpace;
                // An update scope is opened only when a run space is available, and the finally
                // block below disposes it on every exit path, including the early return after a
                // type mismatch.
                System.Nullable<App.ResourceLocations.UpdateLock.UpdateScope> ae = al != null ? new System.Nullable<App.ResourceLocations.UpdateLock.UpdateScope>(al.GetRunSpaceContext().BeginUpdateScope()) : null;
                try
                {
                    // Evaluates with the caller's context, or with an ExpressionContext built from
                    // the parent and associated run spaces, passing the stored unit type and
                    // index. The throwing error sink turns evaluation errors into exceptions,
                    // which the catch below reports as warnings.
                    Engine.ExpressionValue ag = evaluator.GetForeignExpressionValue(ac ?? new ExpressionContext(parentRunSpace, aa), parentRunSpace, ad, ab, unitType, unitCount, ((App.Elements.ElementRunSpace)parentRunSpace)?.GetRunSpaceContext().GetExecutionContext(), true, new AutoCompleteProviders.ThrowingErrorSink());
                    // Every format except String needs a number, so any result type other than the
                    // default or Any is rejected with a warning and a null value. String accepts
                    // any result.
                    switch (dataFormat)
                    {
                        case GalteZa.ExpressionDataFormat.Real:
                        case GalteZa.ExpressionDataFormat.Integer:
                        case GalteZa.ExpressionDataFormat.Boolean:
                        case GalteZa.ExpressionDataFormat.DateTime:
                        case GalteZa.ExpressionDataFormat.TimeSpan:
                        case GalteZa.ExpressionDataFormat.Color:
                            if (ag.ResultType != default(Dorvetec.ExpressionResultType) && ag.ResultType != Dorvetec.ExpressionResultType.Any) { this.ReportWarning(parentRunSpace, "Data type mismatch"); return null; }
                            break;
                    }
                    switch (dataFormat)
                    {
                        case GalteZa.ExpressionDataFormat.Real:
                            // The numeric conversions follow. Integer truncates through the cast
                            // (3.7 becomes 3, -3.7 becomes -3). Boolean is true only for values
                            // above zero, so 0 and -1 both give false.
                            return new DoubleValue(ag.GetNumber());
                        case GalteZa.ExpressionDataFormat.Integer:
                            return new IntegerValue((int)ag.GetNumber());
                        case GalteZa.ExpressionDataFormat.Boolean:
                            return new BooleanValue(ag.GetNumber() > 0d);
                        case GalteZa.ExpressionDataFormat.DateTime:
                            // Treats the number as hours through TimeSpanConverter.FromHours and
                            // adds it to the run start time. If no run space is available,
                            // DateTime.MinValue is used as the start.
                            return new DateTimeValue(((ac as App.Elements.ElementRunSpace ?? parentRunSpace)?.GetTimeSource().GetRunStartTime() ?? DateTime.MinValue) + global::TransformScopes.TimeSpanConverter.FromHours(ag.GetNumber()));
                        case GalteZa.ExpressionDataFormat.TimeSpan:
                            return new TimeSpanValue(global::TransformScopes.TimeSpanConverter.FromHours(ag.GetNumber()));
                        case GalteZa.ExpressionDataFormat.Color:
                            // Reads the number as a packed ARGB integer, the same encoding
                            // ColorValue writes with ToArgb.
                            return new ColorValue(System.Drawing.Color.FromArgb((int)ag.GetNumber()));
                        case GalteZa.ExpressionDataFormat.String:
                            return new StringValue(ag.ToString());
                    }
                }
                catch (System.Exception ex) when (!(ex is System.OperationCanceledException))
                {
                    this.ReportWarning(parentRunSpace, ex.Message);
                }
                finally
                {
                    if (ae != null)
                    {
                        ae.GetValueOrDefault().Dispose();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Produces a plausible value of the current format without evaluating anything. Real lies
        /// in [0, 100), Integer in 0–99, TimeSpan in [0, 24) hours, Color has each channel in 0–254
        /// at full alpha because Next excludes its upper bound, and String is "StringValue"
        /// followed by a non-negative integer.
        /// </summary>
        public IExpressionValue CreateRandomValue()
        {
            switch (this.dataFormat)
            {
                case GalteZa.ExpressionDataFormat.Real:
                    return new DoubleValue(random.NextDouble() * 100);
                case GalteZa.ExpressionDataFormat.Integer:
                    return new IntegerValue((int)(random.NextDouble() * 100));
                case GalteZa.ExpressionDataFormat.Boolean:
                    return new BooleanValue(random.NextDouble() > 0.5);
                case GalteZa.ExpressionDataFormat.DateTime:
                    return new DateTimeValue(DateTime.Now);
                case GalteZa.ExpressionDataFormat.TimeSpan:
                    return new TimeSpanValue(global::TransformScopes.TimeSpanConverter.FromHours(random.NextDouble() * 24));
                case GalteZa.ExpressionDataFormat.Color:
                    return new ColorValue(System.Drawing.Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255)));
                case GalteZa.ExpressionDataFormat.String:
                    return new StringValue($"StringValue{random.Next()}");
            }
            return null;
        }
        /// <summary>
        /// Sends a warning only when a run space with a run space context is present; otherwise the
        /// message is dropped. The warning is named by the subclass prefix plus this expression's
        /// name.
        /// </summary>
        private void ReportWarning(App.Facility.ObjectRunSpace aa, string ab) {
            if (aa != null && ((App.Elements.ElementRunSpace)aa).GetRunSpaceContext() != null) { ((App.Elements.ElementRunSpace)aa).GetRunSpaceContext().runtimeWarningHandler(aa, new App.Diagnostics.RuntimeWarning(WarningNomenPrefix + GetName()), null, WarningHeading, WarningContent, ab); }
        }
        /// <summary>
        /// Rebuilds a value from stored fields, using the same encodings the value classes write.
        /// The double is used only for Real, the string only for String, and the long for the rest:
        /// DateTime.ToBinary form, TimeSpan ticks, ARGB for Color, and non-zero meaning true for
        /// Boolean. Integer and Color go through Convert.ToInt32, which throws OverflowException
        /// for a long outside the int range.
        /// </summary>
        public static IExpressionValue CreateValue(GalteZa.ExpressionDataFormat aa, double ab, long ac, string ad)
        {
            switch (aa)
            {
                case GalteZa.ExpressionDataFormat.Real:
                    return new DoubleValue(ab);
                case GalteZa.ExpressionDataFormat.Integer:
                    return new IntegerValue(System.Convert.ToInt32(ac));
                case GalteZa.ExpressionDataFormat.Boolean:
                    return new BooleanValue(System.Convert.ToBoolean(ac));
                case GalteZa.ExpressionDataFormat.DateTime:
                    return new DateTimeValue(DateTime.FromBinary(ac));
                case GalteZa.ExpressionDataFormat.TimeSpan:
                    return new TimeSpanValue(TimeSpan.FromTicks(ac));
                case GalteZa.ExpressionDataFormat.String:
                    return new StringValue(ad);
                case GalteZa.ExpressionDataFormat.Color:
                    return new ColorValue(System.Drawing.Color.FromArgb(System.Convert.ToInt32(ac)));
            }
            return null;
        }
        public override string ToString()
        {
            return GetName(); }

        /// <summary>
        /// Applies the values saved by CaptureRowValues back to the list they were captured from.
        /// Entries are matched by reference equality on the BindingList, and values are applied in
        /// row order until the stored values run out. Matching is by position only: if rows A, B, C
        /// were captured as [a, c] because B was skipped, A receives a and B receives c.
        /// </summary>
        public static void RestoreRowValues<T>(object aa, BindingList<T> ab, Action<T, object> ac) { if (aa is List<Tuple<object, List<object>>> ad) { foreach (Tuple<object, List<object>> af in ad) { if (ab.Equals(af?.Item1)) { List<object> ag = af.Item2; if (ag?.Count > 0) { int ah = 0; foreach (T aj in ab) { if (ah == ag.Count) { break; } object ak = ag[ah]; ac(aj, ak); ah++; } } } } } }
        /// <summary>
        /// Collects the value of every row for which the callback's first item is true. It appends
        /// the list and its values as one entry to the existing state when that state has the
        /// expected shape, or to a new list otherwise. Passing the returned object back in lets
        /// several lists share one state object.
        /// </summary>
        public static object CaptureRowValues<T>(BindingList<T> aa, Func<T, Tuple<bool, IExpressionValue>> ab, object ac) { List<object> ad = new List<object>(); foreach (T ag in aa) { Tuple<bool, IExpressionValue> ah = ab(ag); if (ah.Item1) { ad.Add(ah.Item2); } }  List<Tuple<object, List<object>>> ae = ac as List<Tuple<object, List<object>>> ?? new List<Tuple<object, List<object>>>(); ae.Add(new Tuple<object, List<object>>(aa, ad)); return ae; }
        public string GetGridObjectClassName() { return ResourceStrings.LogExpressionClassName(); }
        public string GetGridObjectDescription() { return ResourceStrings.LogExpressionClassDescription(); }
        public string GetGridObjectInstanceName() { return GetName(); }
        /// <summary>
        /// Builds the grid rows under three categories. The Units row is parented to the Expression
        /// row rather than to a category. Rows for evaluation type, Gantt display, tooltips and
        /// dropdowns appear only when the matching Supports flag is true.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList aa, App.Model.PropertyGridContext ab) {
            PropertyGridItem ac = aa.AddCategory(ResourceStrings.ExpressionCategory());
            PropertyGridItem ad = aa.AddCategory(ResourceStrings.GeneralCategory());
            PropertyGridItem ae = aa.AddCategory(ResourceStrings.AdvancedCategory);
            aa.Add(new PropertyGridItem(ResourceStrings.NameProperty(), ad, GetName(), GetName(), Dorvetec.PropertyGridFeel.edit, ResourceStrings.NameHelp(), new GridPropertyBase<string>(GetNameValue, SetNameValue, ValidateName, null, null, null, null, null, null)));
            aa.Add(new PropertyGridItem(ResourceStrings.DescriptionProperty(), ae, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.DescriptionHelp(), new GridPropertyBase<string>(GetDescriptionValue, SetDescriptionValue, null, null, null, null, null, null, null)));
            PropertyGridItem af = new PropertyGridItem(ResourceStrings.ExpressionProperty(), ac, Expression, string.Empty, Dorvetec.PropertyGridFeel.editWithAutoComplete, ExpressionPropertyDescription, new GridPropertyBase<string>(GetExpressionValue, SetExpressionValue, null, null, GetExpressionErrorValue, null, null, null, null));
            aa.Add(af);
            // The Units row lists the unit names of the current unit type and is enabled only once
            // a unit type is chosen.
            aa.Add(new PropertyGridItem(ResourceStrings.UnitsProperty(), af, GetUnitsText(), GetUnitsText(), Dorvetec.PropertyGridFeel.list, ResourceStrings.UnitsHelp(), new GridPropertyBase<string>(GetUnitsValue, SetUnitsValue, null, GetUnitsList, null, IsUnitsEnabled, null, null, null)));
            aa.Add(new PropertyGridItem(ResourceStrings.DataFormatProperty(), ac, DataFormat, GalteZa.ExpressionDataFormat.Real, Dorvetec.PropertyGridFeel.list, ResourceStrings.DataFormatHelp(), new GridPropertyBase<GalteZa.ExpressionDataFormat>(GetDataFormatValue, SetDataFormatValue, null, null, null, null, null, null, null)));
            aa.Add(new PropertyGridItem(ResourceStrings.UnitTypeProperty(), ac, GetUnitType(), default(Dorvetec.DorvetecEnums.UnitType), Dorvetec.PropertyGridFeel.list, ResourceStrings.UnitTypeHelp(), new GridPropertyBase<Dorvetec.DorvetecEnums.UnitType>(GetUnitTypeValue, SetUnitTypeValue, null, null, null, IsUnitTypeEnabled, null, null, null)));
            if (SupportsEvaluationType) { aa.Add(new PropertyGridItem(ResourceStrings.EvaluationTypeProperty(), ac, EvaluationType, default(GalteZa.LogExpressionEvaluationType), Dorvetec.PropertyGridFeel.list, ResourceStrings.EvaluationTypeHelp(), new GridPropertyBase<GalteZa.LogExpressionEvaluationType>(GetEvaluationTypeValue, SetEvaluationTypeValue, null, null, null, null, null, null, null))); }
            if (SupportsGanttDisplayType) { aa.Add(new PropertyGridItem(ResourceStrings.GanttDisplayTypeProperty(), ad, GetGanttDisplayType(), ExpressionGanttDisplayType.None, Dorvetec.PropertyGridFeel.list, ResourceStrings.GanttDisplayTypeHelp(), new GridPropertyBase<ExpressionGanttDisplayType>(GetGanttDisplayTypeValue, SetGanttDisplayTypeValue, null, null, null, null, null, null, null))); aa.Add(new PropertyGridItem(ResourceStrings.GanttColorTypeProperty(), ad, GanttColorType, default(GalteZa.LogExpressionGanttColorType), Dorvetec.PropertyGridFeel.list, ResourceStrings.GanttColorTypeHelp(), new GridPropertyBase<GalteZa.LogExpressionGanttColorType>(GetGanttColorTypeValue, SetGanttColorTypeValue, null, null, null, IsGanttColorTypeEnabled, null, null, null))); aa.Add(new PropertyGridItem(ResourceStrings.GanttItemTextTypeProperty(), ad, GanttItemTextType, default(GalteZa.LogExpressionItemTextType), Dorvetec.PropertyGridFeel.list, ResourceStrings.GanttItemTextTypeHelp(), new GridPropertyBase<GalteZa.LogExpressionItemTextType>(GetGanttItemTextTypeValue, SetGanttItemTextTypeValue, null, null, null, IsGanttItemTextTypeEnabled, null, null, null))); }
            if (SupportsGanttShowInTooltips) { aa.Add(new PropertyGridItem(ResourceStrings.ShowInTooltipsProperty(), ad, GetShowInTooltips(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.ShowInTooltipsHelp(), new GridPropertyBase<bool>(GetShowInTooltipsValue, SetShowInTooltipsValue, null, null, null, null, null, null, null))); }
            if (SupportsGanttShowInDropdowns) { aa.Add(new PropertyGridItem(ResourceStrings.ShowInDropdownsProperty(), ad, GetShowInDropdowns(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.ShowInDropdownsHelp(), new GridPropertyBase<bool>(GetShowInDropdownsValue, SetShowInDropdownsValue, null, null, null, null, null, null, null))); }
            aa.Add(new PropertyGridItem(ResourceStrings.TraitFilterProperty(), ad, GetTraitFilter(), string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.TraitFilterHelp(), new GridPropertyBase<string>(GetTraitFilterValue, SetTraitFilterValue, null, null, null, null, null, null, null))); return aa;
        }
        /// <summary>
        /// Only Real and Integer count as numeric. This decides whether units are shown in the
        /// display name, whether the unit type can be edited, and whether unit attributes are
        /// written to XML.
        /// </summary>
        private bool IsNumericFormat() { return DataFormat == GalteZa.ExpressionDataFormat.Real || DataFormat == GalteZa.ExpressionDataFormat.Integer; }
        /// <summary>
        /// Keeping the current name, as compared by NameComparer, always passes. Any other name
        /// fails when the owner already has it, and the error text is put in the ref argument. With
        /// no owner, every name passes.
        /// </summary>
        public bool ValidateName(string aa, ref string ab) { if (!NameComparer.AreEqual(GetName(), aa) && owner != null && HasNamedExpression(owner, aa)) { ab = string.Format(ResourceStrings.DuplicateExpressionNameFormat(), (object)aa); return false; } return true; }
        /// <summary>
        /// Setting DisplayName through the interface validates first and throws
        /// InvalidOperationException with the duplicate-name message instead of returning false.
        /// </summary>
        string GalteZa.ILogExpression.DisplayName { get { return GetName(); } set { string aa = null; if (!this.ValidateName(value, ref aa)) { throw new System.InvalidOperationException(aa); } this.SetName(value); } }
        GalteZa.DorvetecUnitType GalteZa.ILogExpression.UnitType { get { return global::TransformScopes.UnitConverter.Convert(GetUnitType()); } set { this.SetUnitType(global::TransformScopes.UnitConverter.Convert(value)); } }
        /// <summary>
        /// Setting either Gantt flag to false sets the display type to None, whichever Gantt it was
        /// in. For example, setting VisibleInEntityGantt to false while the type is ResourceGantt
        /// still clears it.
        /// </summary>
        bool GalteZa.ILogExpression.VisibleInEntityGantt { get { return GetGanttDisplayType() == ExpressionGanttDisplayType.EntityGantt; } set { this.SetGanttDisplayType(value ? ExpressionGanttDisplayType.EntityGantt : ExpressionGanttDisplayType.None); } }
        bool GalteZa.ILogExpression.VisibleInResourceGantt { get { return GetGanttDisplayType() == ExpressionGanttDisplayType.ResourceGantt; } set { this.SetGanttDisplayType(value ? ExpressionGanttDisplayType.ResourceGantt : ExpressionGanttDisplayType.None); } }
        /// <summary>
        /// Recompiles by assigning the expression to itself, either when an indirect reference
        /// changed or when the last compile failed, so an earlier error can clear once its cause is
        /// fixed.
        /// </summary>
        public void Refresh(ReferenceKind aa) { if (aa == ReferenceKind.Indirect || expressionError != null) { Expression = Expression; } }
        /// <summary>
        /// Each forwarded notification goes to a listener the factory builds over the current
        /// evaluator, with OnReferenceChanged as its callback. When the expression did not compile,
        /// notifications are ignored.
        /// </summary>
        private void NotifyListeners(System.Action<IParentObjectListener> aa) { if (evaluator != null) { aa(Engine.ReferenceListenerFactory.Create(evaluator, OnReferenceChanged, null)); } }
        /// <summary>
        /// Every kind of change triggers the same full recompile, which picks up renamed or removed
        /// references.
        /// </summary>
        private void OnReferenceChanged(ChangeKind aa) { Expression = Expression; }
        public void UpdateForParentObjectPropertyChange(App.Model.PropertyDefinition aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectPropertyChange(aa, ab));
        }
        public void UpdateForParentObjectStateChange(App.Model.StateVariable2 aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectStateChange(aa, ab));
        }
        public void UpdateForParentObjectEventChange(App.FunctionBases.EventDefinition aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectEventChange(aa, ab));
        }
        public void UpdateForParentObjectMemberElementChange(App.Elements.Element aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectMemberElementChange(aa, ab));
        }
        public void UpdateForParentObjectListChange(App.Properties.ListDefinition aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectListChange(aa, ab));
        }
        public void UpdateForParentObjectListTupleChange(App.Properties.ListDefinition aa, App.Model.TableRow ab, ChangeKind ac) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectListTupleChange(aa, ab, ac));
        }
        public void UpdateForParentObjectTableChange(App.Tables.Table2 aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectTableChange(aa, ab));
        }
        public void UpdateForParentObjectTableColumnChange(App.Tables.Table2 aa, App.Model.PropertyDefinition ab, ChangeKind ac) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectTableColumnChange(aa, ab, ac));
        }
        public void UpdateForParentObjectTableKeyChange(App.Tables.Table2 aa, App.Model.TableRow ab, App.Model.PropertyInstance ac, ChangeKind ad) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectTableKeyChange(aa, ab, ac, ad));
        }
        public void UpdateForParentObjectWorkScheduleChange(App.Experimentation.WorkSchedule aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectWorkScheduleChange(aa, ab));
        }
        public void UpdateForParentObjectDayPatternChange(AutoCompleteProviders.DayPattern2 aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectDayPatternChange(aa, ab));
        }
        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectChangeoverMatrixChange(aa, ab));
        }
        public void UpdateForParentObjectLookupTableChange(AutoCompleteProviders.UserFunctionTable aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectLookupTableChange(aa, ab));
        }
        public void UpdateForParentObjectRateTableChange(AutoCompleteProviders.RateTable aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectRateTableChange(aa, ab));
        }
        public void UpdateForParentObjectNeuralNetworkModelChange(App.FunctionBases.NeuralNetworkModel aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectNeuralNetworkModelChange(aa, ab));
        }
        public void UpdateForParentObjectTokenDefinitionChange(App.Tokens.TokenDefinition aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectTokenDefinitionChange(aa, ab));
        }
        public void UpdateForParentObjectLibraryDefinitionChange(App.Facility.FacilityModel aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectLibraryDefinitionChange(aa, ab));
        }
        public void UpdateForParentObjectTransferPointChange(App.Elements.ExternalNode aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectTransferPointChange(aa, ab));
        }
        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectExpressionFunctionChange(aa, ab));
        }
        public void UpdateForParentObjectInputParameterChange(InputParameter2 aa, ChangeKind ab) { this.NotifyListeners(
            listener => listener.UpdateForParentObjectInputParameterChange(aa, ab));
        }
        public void UpdateForParentElementFunctionHasDuplicateName(string aa) { this.NotifyListeners(
            listener => listener.UpdateForParentElementFunctionHasDuplicateName(aa));
        }
        /// <summary>
        /// Reference collection goes through the same listener, so an expression that failed to
        /// compile reports no referenced objects.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector aa) { this.NotifyListeners(
            listener => listener.CollectReferencedObjects(aa));
        }
        /// <summary>
        /// Compares the owner with the grid context using ==.
        /// </summary>
        public bool IsOwnedBy(App.Model.PropertyGridContext aa) { return owner == aa; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the property name as given; the Gantt setters pass literal names, while the others
        /// use ResourceStrings.
        /// </summary>
        private void RaisePropertyChanged(string aa) { if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(aa)); } }
        /// <summary>
        /// Writes one element named by the subclass. UnitType is written only for numeric formats,
        /// and the Gantt attributes only when they differ from their defaults. The Expression child
        /// is written only when the text is non-empty, and it carries a Units attribute only for a
        /// numeric format with a unit type set.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter aa) {
            aa.WriteStartElement(LogExpressionXmlElement);
            XmlHelper.WriteAttribute(aa, "Name", GetName());
            XmlHelper.WriteAttribute(aa, "Description", Description);
            XmlHelper.WriteEnumAttribute<GalteZa.ExpressionDataFormat>(aa, "DataFormat", DataFormat);
            if (IsNumericFormat()) { XmlHelper.WriteEnumAttribute<Dorvetec.DorvetecEnums.UnitType>(aa, "UnitType", GetUnitType()); }
            XmlHelper.WriteEnumAttribute<GalteZa.LogExpressionEvaluationType>(aa, "EvaluationType", EvaluationType);
            if (GetGanttDisplayType() != ExpressionGanttDisplayType.None) { XmlHelper.WriteEnumAttribute<ExpressionGanttDisplayType>(aa, "GanttDisplayType", GetGanttDisplayType()); }
            if (GanttColorType != default(GalteZa.LogExpressionGanttColorType)) { XmlHelper.WriteEnumAttribute<GalteZa.LogExpressionGanttColorType>(aa, "GanttColorType", GanttColorType); }
            if (GanttItemTextType != default(GalteZa.LogExpressionItemTextType)) { XmlHelper.WriteEnumAttribute<GalteZa.LogExpressionItemTextType>(aa, "GanttItemTextType", GanttItemTextType); }
            XmlHelper.WriteBoolAttribute(aa, "ShowInTooltips", GetShowInTooltips());
            XmlHelper.WriteBoolAttribute(aa, "ShowInDropdowns", GetShowInDropdowns());
            XmlHelper.WriteOptionalAttribute(aa, "TraitFilter", GetTraitFilter());
            // Writes the Expression getter's value, which after a successful compile is the
            // evaluator's text form.
            if (!string.IsNullOrEmpty(Expression)) { aa.WriteStartElement("Expression"); if (GetUnitType() != default(Dorvetec.DorvetecEnums.UnitType) && IsNumericFormat()) { XmlHelper.WriteAttribute(aa, "Units", GetUnitsText()); } aa.WriteString(Expression); aa.WriteEndElement(); }
            aa.WriteEndElement();
        }
        /// <summary>
        /// Subclasses supply the texts and the XML element name that distinguish one kind of log
        /// expression from another.
        /// </summary>
        protected abstract string WarningNomenPrefix { get; }
        protected abstract string WarningHeading { get; }
        protected abstract string WarningContent { get; }
        protected abstract string ExpressionPropertyDescription { get; }
        protected abstract string LogExpressionXmlElement { get; }
        /// <summary>
        /// Name and Description are applied only when the attribute is non-empty, so a missing
        /// attribute keeps the constructor's default name. UnitType is read here, before the
        /// Expression child's Units attribute, because SetUnitType would otherwise reset the index
        /// that attribute sets.
        /// </summary>
        protected void ReadXml(System.Xml.XmlReader aa, LoadContext ab) {
            XmlHelper.ReadElement(aa, LogExpressionXmlElement, ac =>
            {
                string ad = ac.GetAttribute("Name");
                if (!string.IsNullOrEmpty(ad)) { SetName(ad); }
                string ae = ac.GetAttribute("Description");
                if (!string.IsNullOrEmpty(ae)) { Description = ae; }
                XmlHelper.ReadEnumAttribute<GalteZa.ExpressionDataFormat>(aa, "DataFormat", af => DataFormat = af);
                XmlHelper.ReadEnumAttribute<Dorvetec.DorvetecEnums.UnitType>(aa, "UnitType", SetUnitType);
                XmlHelper.ReadEnumAttribute<GalteZa.LogExpressionEvaluationType>(aa, "EvaluationType", af => EvaluationType = af);
                XmlHelper.ReadEnumAttribute<ExpressionGanttDisplayType>(aa, "GanttDisplayType", SetGanttDisplayType);
                XmlHelper.ReadEnumAttribute<GalteZa.LogExpressionGanttColorType>(aa, "GanttColorType", af => GanttColorType = af);
                XmlHelper.ReadEnumAttribute<GalteZa.LogExpressionItemTextType>(aa, "GanttItemTextType", af => GanttItemTextType = af);
                // For files with a version below 179, both display flags are set to true instead
                // of being read.
                if (ab.GetFileVersion() >= 179) {
                    XmlHelper.ReadBoolAttribute(aa, "ShowInTooltips", SetShowInTooltips);
                    XmlHelper.ReadBoolAttribute(aa, "ShowInDropdowns", SetShowInDropdowns);
                }
                else {
                    SetShowInDropdowns(true);
                    SetShowInTooltips(true);
                }
                XmlHelper.ReadStringAttribute(aa, "TraitFilter", SetTraitFilter);
            }, ReadExpressionElement);
        }
        /// <summary>
        /// Which Gantt chart, if any, shows the expression's values; None is also what
        /// GetGanttDisplayType reports when the subclass does not support Gantt display.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum ExpressionGanttDisplayType
        {
            None,
            ResourceGantt,
            EntityGantt
        }
        /// <summary>
        /// Reads the optional Expression child: first its Units attribute, then its text, which is
        /// assigned through the Expression setter and is therefore compiled.
        /// </summary>
        private bool ReadExpressionElement(System.Xml.XmlReader aa) { if (XmlHelper.ReadElement(aa, "Expression", ReadExpressionUnits, ReadExpressionContent)) { return true; } return false; }
        private void ReadExpressionUnits(System.Xml.XmlReader aa) { string ab = aa.GetAttribute("Units"); if (!string.IsNullOrEmpty(ab)) { SetUnitsText(ab); } }
        private bool ReadExpressionContent(System.Xml.XmlReader aa) { return XmlHelper.ReadContent(aa, SetExpressionFromXml); }
        private void SetExpressionFromXml(string aa) { Expression = aa; }
        /// <summary>
        /// A typed value produced by evaluation. GetValue converts it for display, DifferenceFrom
        /// compares it with a value of the same kind, and WriteToBinary stores it in the form
        /// CreateValue reads.
        /// </summary>
        public interface IExpressionValue { object GetValue(App.Expressions3.IUnitContext p0, Dorvetec.DorvetecEnums.UnitType p1); IExpressionValue DifferenceFrom(IExpressionValue p0); void WriteToBinary(System.IO.BinaryWriter p0); }
        private string GetNameValue() { return GetName(); }
        private void SetNameValue(string aa) { SetName(aa); }
        private string GetDescriptionValue() { return Description; }
        private void SetDescriptionValue(string aa) { Description = aa; }
        private string GetExpressionValue() { return Expression; }
        private void SetExpressionValue(string aa) { Expression = aa; }
        private string GetExpressionErrorValue() { return GetExpressionError(); }
        private string GetUnitsValue() { return GetUnitsText(); }
        private void SetUnitsValue(string aa) { SetUnitsText(aa); }
        /// <summary>
        /// Offers singular unit names for the current unit type, looked up through the owner's
        /// event hub.
        /// </summary>
        private string[] GetUnitsList() { return Csv.UnitConverter.GetUnitNames(GetUnitType(), GetOwner().GetEventHub(), Csv.UnitConverter.NameForm.Singular); }
        private bool IsUnitsEnabled() { return GetUnitType() != default(Dorvetec.DorvetecEnums.UnitType); }
        private GalteZa.ExpressionDataFormat GetDataFormatValue() { return DataFormat; }
        private void SetDataFormatValue(GalteZa.ExpressionDataFormat aa) { DataFormat = aa; }
        private Dorvetec.DorvetecEnums.UnitType GetUnitTypeValue() { return GetUnitType(); }
        private void SetUnitTypeValue(Dorvetec.DorvetecEnums.UnitType aa) { this.SetUnitType(aa); }
        private bool IsUnitTypeEnabled() { return IsNumericFormat(); }
        private GalteZa.LogExpressionEvaluationType GetEvaluationTypeValue() { return EvaluationType; }
        private void SetEvaluationTypeValue(GalteZa.LogExpressionEvaluationType aa) { EvaluationType = aa; }
        private ExpressionGanttDisplayType GetGanttDisplayTypeValue() { return GetGanttDisplayType(); }
        private void SetGanttDisplayTypeValue(ExpressionGanttDisplayType aa) { SetGanttDisplayType(aa); }
        private GalteZa.LogExpressionGanttColorType GetGanttColorTypeValue() { return GanttColorType; }
        private void SetGanttColorTypeValue(GalteZa.LogExpressionGanttColorType aa) { GanttColorType = aa; }
        /// <summary>
        /// The colour option is editable only for the Color format, and the item-text option on the
        /// next rows only for the String format.
        /// </summary>
        private bool IsGanttColorTypeEnabled() { return DataFormat == (GalteZa.ExpressionDataFormat.Color); }
        private GalteZa.LogExpressionItemTextType GetGanttItemTextTypeValue() { return GanttItemTextType; }
        private void SetGanttItemTextTypeValue(GalteZa.LogExpressionItemTextType aa) { GanttItemTextType = aa; }
        private bool IsGanttItemTextTypeEnabled() { return DataFormat == (GalteZa.ExpressionDataFormat.String); }
        private bool GetShowInTooltipsValue() { return GetShowInTooltips(); }
        private void SetShowInTooltipsValue(bool aa) { SetShowInTooltips(aa); }
        private bool GetShowInDropdownsValue() { return GetShowInDropdowns(); }
        private void SetShowInDropdownsValue(bool aa) { SetShowInDropdowns(aa); }
        private string GetTraitFilterValue() { return GetTraitFilter(); }
        private void SetTraitFilterValue(string aa) { SetTraitFilter(aa); }
        /// <summary>
        /// Adapts a parent and an associated run space into the evaluation context used when the
        /// caller passes none. The parent acts as the element run space, and there is no element
        /// instance or table row cache. Trace, warning and error calls without a time take the
        /// associated run space's current time and forward to that run space.
        /// </summary>
        private class ExpressionContext : AutoCompleteProviders.IRunSpaceContext, Engine.ITraceSink { private App.Facility.ObjectRunSpace parentRunSpace; private App.Facility.ObjectRunSpace associatedRunSpace; public ExpressionContext(App.Facility.ObjectRunSpace aa, App.Facility.ObjectRunSpace ab) { parentRunSpace = aa; associatedRunSpace = ab; } public App.Elements.ElementRunSpace ContextElementRunSpace { get { return parentRunSpace; } } public App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get { return associatedRunSpace; } } public App.Facility.ObjectRunSpace ParentObjectRunSpace { get { return parentRunSpace; } } public App.Elements.Element MyElementInstance { get { return null; } } public App.Definitions.RefSetCache GetTableRowReferences() { return null; } public bool TraceFlag { get { return associatedRunSpace.TraceFlag; } } public void traceMethod(App.Tokens.TokenRunSpace aa, App.Diagnostics.ExperimentPhase ab, string ac) { traceMethod(associatedRunSpace.GetTimeSource().GetCurrentTime(), aa, ab, ac); } public void traceMethod(double aa, App.Tokens.TokenRunSpace ab, App.Diagnostics.ExperimentPhase ac, string ad) { associatedRunSpace.traceMethod(aa, ab, ac, ad); } public void runtimeWarningHandler(App.Facility.ObjectRunSpace aa, App.Diagnostics.RuntimeWarning ab, App.Tokens.TokenRunSpace ac, string ad, string ae, string af) { runtimeWarningHandler(aa, ab, associatedRunSpace.GetTimeSource().GetCurrentTime(), ac, ad, ae, af); } public void runtimeWarningHandler(App.Facility.ObjectRunSpace aa, App.Diagnostics.RuntimeWarning ab, double ac, App.Tokens.TokenRunSpace ad, string ae, string af, string ag) { associatedRunSpace.runtimeWarningHandler(aa, ab, ac, ad, ae, af, ag); } public void runtimeErrorHandler(AutoCompleteProviders.IRunSpaceContext aa, App.Model.ObjectInstance ab, App.Model.PropertyInstance ac, string ad, App.Elements.ElementRunSpace foreignElementRunSpace) { runtimeErrorHandler(associatedRunSpace.GetTimeSource().GetCurrentTime(), aa, ab, ac, ad, foreignElementRunSpace); } public void runtimeErrorHandler(double aa, AutoCompleteProviders.IRunSpaceContext ab, App.Model.ObjectInstance ac, App.Model.PropertyInstance ad, string ae, App.Elements.ElementRunSpace foreignElementRunSpace) { associatedRunSpace.runtimeErrorHandler(aa, ab, ac, ad, ae, foreignElementRunSpace); } }
        /// <summary>
        /// Stores the value in base units and converts it on read to the units the context chooses,
        /// or to unit index 0 with no conversions when there is no context. DifferenceFrom
        /// subtracts and expects another DoubleValue.
        /// </summary>
        private class DoubleValue : IExpressionValue { private double value; public DoubleValue(double aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return Csv.UnitConverter.ConvertFromBase(ab, aa != null ? aa.GetUnitsFor(ab) : 0, aa != null ? aa.UnitConversions : (IUnitFilterSource)null, value); } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new DoubleValue(value - (aa as DoubleValue).value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value); } }
        /// <summary>
        /// Converts like DoubleValue and then truncates the result to int; the difference is a
        /// plain integer subtraction.
        /// </summary>
        private class IntegerValue : IExpressionValue { private int value; public IntegerValue(int aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return (int)Csv.UnitConverter.ConvertFromBase(ab, aa != null ? aa.GetUnitsFor(ab) : 0, aa != null ? aa.UnitConversions : (IUnitFilterSource)null, (double)value); } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new IntegerValue(value - (aa as IntegerValue).value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value); } }
        /// <summary>
        /// The difference is true when the two values differ and false when they are equal.
        /// </summary>
        private class BooleanValue : IExpressionValue { private bool value; public BooleanValue(bool aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return value; } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new BooleanValue(value != (aa as BooleanValue).value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value); } }
        /// <summary>
        /// The difference keeps this colour unchanged, since colours have no subtraction.
        /// </summary>
        private class ColorValue : IExpressionValue { private System.Drawing.Color value; public ColorValue(System.Drawing.Color aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return value; } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new ColorValue(value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value.ToArgb()); } }
        /// <summary>
        /// The difference of two DateTimeValues is a TimeSpanValue. The binary form is
        /// DateTime.ToBinary, which CreateValue reverses with FromBinary.
        /// </summary>
        private class DateTimeValue : IExpressionValue { private DateTime value; public DateTimeValue(DateTime aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return value; } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new TimeSpanValue(value - (aa as DateTimeValue).value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value.ToBinary()); } }
        /// <summary>
        /// Stored and written as ticks, which CreateValue reverses with TimeSpan.FromTicks.
        /// </summary>
        private class TimeSpanValue : IExpressionValue { private TimeSpan value; public TimeSpanValue(TimeSpan aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return value; } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new TimeSpanValue(value - (aa as TimeSpanValue).value); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value.Ticks); } }
        /// <summary>
        /// The difference is shown as "other / this" rather than computed. A null value is written
        /// as an empty string.
        /// </summary>
        private class StringValue : IExpressionValue { private string value; public StringValue(string aa) { value = aa; } public object GetValue(App.Expressions3.IUnitContext aa, UnitType ab) { return value; } public IExpressionValue DifferenceFrom(IExpressionValue aa) { return new StringValue(string.Format("{0} / {1}", (aa as StringValue).value, value)); } public void WriteToBinary(System.IO.BinaryWriter aa) { aa.Write(value ?? string.Empty); } }
        /// <summary>
        /// One Random instance shared by every log expression, used only by CreateRandomValue.
        /// </summary>
        private static readonly System.Random random = new System.Random();
    }
}
