/*
 * Models one table target: a value expression checked against optional lower and upper bound
 * expressions, with a data format, one unit type shared by all three, and status labels. It is
 * edited through a property grid and saved to and loaded from a Target XML element. At run time
 * ComputeTableResult evaluates the compiled expressions for one table row and picks a status label
 * and bounds kind. GetValueForFormat turns stored base values into the shown double, int, DateTime
 * or bool. The second part defines read-only grid columns that read each row's result from a
 * TargetResultCache, including comparison columns that set a nested run's result beside the parent
 * run's for the same row index. Edits to name, format, unit or labels call back into the parent
 * table so it can rebuild its columns, and reference changes are passed to listeners wrapped
 * around each compiled expression.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace Targets
{
    /// <summary>
    /// One object carries the state behind the grid display, the parent-change listening, the
    /// ITarget and ITableTarget views and the ownership check.
    /// </summary>
    internal class TableTarget : PropertyGrid.IGridObject, PropertyGrid.IParentObjectListener, GalteZa.ITarget, GalteZa.ITableTarget, PropertyGrid.IOwnershipCheck
    {
        /// <summary>
        /// The constructor dereferences this table and its Parent, so both must be non-null when a
        /// target is built.
        /// </summary>
        private readonly App.Tables.Table2 parentTable;
        /// <summary>
        /// Null for a target made by the private constructor until the Name key is read from XML.
        /// </summary>
        private string name;
        /// <summary>
        /// The three expressions share this target's unit type through the getter delegates passed
        /// to them, but each keeps its own unit code; GetValueForFormat and GetUnitsSuffix use only
        /// the value expression's code.
        /// </summary>
        public readonly AutoCompleteProviders.UnitProperty valueExpression;
        public readonly AutoCompleteProviders.UnitProperty lowerBoundExpression;
        public readonly AutoCompleteProviders.UnitProperty upperBoundExpression;

        /// <summary>
        /// Boolean targets use the true and false labels and never evaluate bounds; all other
        /// formats use the four bounds labels.
        /// </summary>
        private Dorvetec.DorvetecEnums.TargetExpressionDataFormat dataFormat;
        /// <summary>
        /// One unit type for the value and both bounds; SetDataFormat resets it to Unspecified for
        /// every format other than Real and Integer.
        /// </summary>
        private Dorvetec.DorvetecEnums.UnitType unitType;
        /// <summary>
        /// The label fields start null. Each plain property returns the raw field, which the grid
        /// and XML use, while the matching OrDefault method substitutes a ResourceStrings text when
        /// the field is null or whitespace.
        /// </summary>
        private string withinBoundsLabel;
        private string belowLowerBoundLabel;
        private string aboveUpperBoundLabel;
        private string noValueLabel;
        private string trueLabel;
        private string falseLabel;
        /// <summary>
        /// When null or whitespace, GetDisplayOrName and GetShortDisplayName fall back to Name.
        /// </summary>
        private string displayName;
        private string description;

        private const string EmptyText = "";

        #region Local Constants

        private const string XmlElementName = "Target";

        #endregion

        internal TableTarget(string targetName, App.Tables.Table2 table)
        {
            // categoryName and displayFormat start as empty strings, matching the values handed
            // beside them to their grid items, while the name, labels and description start null.
            categoryName = string.Empty;
            displayFormat = "";
            name = targetName;
            parentTable = table;
            // Each expression is owned by this target, reads the unit type through its own getter
            // and calls its own unit-changed handler. The model context comes through the table's
            // Parent, so that link must already be set here.
            valueExpression = new AutoCompleteProviders.UnitProperty(parentTable.Parent, false, false, this, new Func<Dorvetec.DorvetecEnums.UnitType>(this.GetValueUnitType), new Action<int>(this.OnValueUnitChanged), this.GetModelContext(), "Expression", null);
            this.upperBoundExpression = new AutoCompleteProviders.UnitProperty(this.parentTable.Parent, false, false, this, new Func<Dorvetec.DorvetecEnums.UnitType>(this.GetUpperBoundUnitType), new Action<int>(this.OnUpperBoundUnitChanged), this.GetModelContext(), "Expression", null);
            this.lowerBoundExpression = new AutoCompleteProviders.UnitProperty(this.parentTable.Parent, false, false, this, new Func<Dorvetec.DorvetecEnums.UnitType>(this.GetLowerBoundUnitType), new Action<int>(this.OnLowerBoundUnitChanged), this.GetModelContext(), "Expression", null);
        }

        [Browsable(false)]
        private string categoryName;
        private string displayFormat;
        /// <summary>
        /// Used by CreateFromXml: the name stays null until ReadXml supplies it.
        /// </summary>
        private TableTarget(App.Tables.Table2 table) : this((string)null, table)
        {
        }

        /// <summary>
        /// FullPathName, AddPropertyDescriptors and the ITarget name setter reach the table's
        /// display name, runtime and scope through this.
        /// </summary>
        public App.Tables.Table2 GetParentElement()
        {
            return this.parentTable;
        }

        /// <summary>
        /// Dereferences the table's Parent with no null test, so it throws for a table without a
        /// parent; the constructor calls it three times.
        /// </summary>
        private global::AgentStatistics.ModelContext GetModelContext()
        {
            return this.parentTable.Parent.HXo;
        }

        /// <summary>
        /// A table without a parent yields DateTime.MinValue, and ConvertToDateTime then adds its
        /// offset to that.
        /// </summary>
        internal DateTime GetStartTime()
        {
            if (this.parentTable.Parent != null)
            {
                return this.parentTable.Parent.Runtime.GetSettings().StartTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// NaN is passed to the converter as 0.0, and any exception from it leaves the offset at
        /// zero. The addition to the start time is outside the try, so a sum beyond DateTime's
        /// range still throws.
        /// </summary>
        public DateTime ConvertToDateTime(double value)
        {
            TimeSpan offset = TimeSpan.Zero;
            try
            {
                offset = global::TransformScopes.TimeSpanConverter.A(double.IsNaN(value) ? 0.0 : value);
            }
            catch
            {
                offset = TimeSpan.Zero;
            }
            return this.GetStartTime() + offset;
        }

        /// <summary>
        /// Reads the format once, so only one branch runs. Real converts the base value with the
        /// value expression's unit code. Integer does the same and then truncates toward zero:
        /// converted 7.9 gives 7 and -2.5 gives -2. DateTime adds the raw, unconverted value to the
        /// run start. Boolean tests against zero. Any other format gives null.
        /// </summary>
        internal object GetValueForFormat(double value)
        {
            Dorvetec.DorvetecEnums.TargetExpressionDataFormat evalFormat = this.GetDataFormat();
            if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real)
            {
                // The statistics provider is null when the table has no runtime; it is cast and
                // passed on as is.
                return global::Csv.UnitConverter.ConvertFromBase(this.GetUnitType(), this.valueExpression.GetUnitCode(), (Csv.IUnitFilterSource)this.GetStatisticsProvider(), value);
            }
            if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer)
            {
                // A NaN has no int form, so int.MinValue is returned instead; GetShownNumber
                // screens out NaN first and so never receives this value.
                if (double.IsNaN(value))
                {
                    return int.MinValue;
                }
                return (int)global::Csv.UnitConverter.ConvertFromBase(this.GetUnitType(), this.valueExpression.GetUnitCode(), (Csv.IUnitFilterSource)this.GetStatisticsProvider(), value);
            }
            else
            {
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime)
                {
                    return this.ConvertToDateTime(value);
                }
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean)
                {
                    // NaN == 0.0 is false, so a NaN shows as true here, whereas ComputeTableResult
                    // gives NaN the false label; -0.0 equals 0.0 and shows as false.
                    return !(value == 0.0);
                }
                return null;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            // No validation runs here. The grid item carries ValidateName as its validator and the
            // ITarget setter checks first. The table is told through Refresh2 after the field
            // changes, including when ReadName sets it during loading.
            set
            {
                this.name = value;
                this.parentTable.Refresh2(this);
            }
        }

        public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType GetConfidenceIntervalType()
        {
            // If the table, its Parent or the runtime is missing, the chain yields null;
            // GetSettings is called only when a runtime exists.
            Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType? result = this.parentTable?.Parent?.Runtime?.GetSettings().GetConfidenceIntervalType();
            // The fallback enum value 5 applies whenever the whole null-propagated chain gave
            // null.
            return result.GetValueOrDefault((Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType)5);
        }

        public AutoCompleteProviders.UnitConversionsSet GetStatisticsProvider()
        {
            // Null when any link from the table to the runtime is missing; callers such as
            // GetValueForFormat pass it on without a test.
            return this.parentTable?.Parent?.Runtime?.GetSettings().J();
        }

        [Obfuscation(Exclude = true)]
        public double UpperBoundStaticValue
        {
            get
            {
                // Reads the bound's number from the UnitProperty directly, without the per-row
                // evaluation that ComputeTableResult does.
                return this.upperBoundExpression.GetNumericValue();
            }
        }

        [Obfuscation(Exclude = true)]
        public double LowerBoundStaticValue
        {
            get
            {
                return this.lowerBoundExpression.GetNumericValue();
            }
        }

        public Dorvetec.DorvetecEnums.TargetExpressionDataFormat GetDataFormat()
        {
            return this.dataFormat;
        }

        /// <summary>
        /// The format is stored first so that the refreshes below see it. Boolean and DateTime have
        /// no units, so the unit type is cleared through SetUnitType, which calls Refresh2 and
        /// resets the expressions' units, and the method returns without RefreshDescriptors. Real
        /// and Integer keep their unit and only ask the table to rebuild its columns, whose types
        /// follow the format.
        /// </summary>
        public void SetDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat format)
        {
            this.dataFormat = format;
            if (this.dataFormat != Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real && this.dataFormat != Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer)
            {
                this.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Unspecified);
                return;
            }
            this.parentTable.RefreshDescriptors(this);
        }

        public Dorvetec.DorvetecEnums.UnitType GetUnitType()
        {
            return this.unitType;
        }

        /// <summary>
        /// The field must be set before ResetDefaultUnit runs, because each expression reads the
        /// unit type back through the getter delegates given in the constructor. All three
        /// expressions are reset even when the type is unchanged.
        /// </summary>
        public void SetUnitType(Dorvetec.DorvetecEnums.UnitType type)
        {
            this.unitType = type;
            this.parentTable.Refresh2(this);
            this.valueExpression.ResetDefaultUnit();
            this.upperBoundExpression.ResetDefaultUnit();
            this.lowerBoundExpression.ResetDefaultUnit();
        }

        /// <summary>
        /// For a target named Cost whose unit type and value unit code give the text u,
        /// TargetNameWithUnits reads "Cost (u)"; with Unspecified it reads just "Cost".
        /// </summary>
        public string GetUnitsSuffix()
        {
            if (this.GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Unspecified)
            {
                return string.Format(" ({0})", global::Csv.UnitConverter.A(this.GetUnitType(), this.valueExpression.GetUnitCode()));
            }
            return string.Empty;
        }

        [Obfuscation(Exclude = true)]
        public string TargetNameWithUnits
        {
            get
            {
                return this.GetDisplayOrName() + this.GetUnitsSuffix();
            }
        }

        public string WithinBoundsLabel
        {
            get
            {
                return this.withinBoundsLabel;
            }
            // Unlike the other labels, this one feeds the names of the probability and flag
            // columns through GetProbabilitySuffix. So the table rebuilds its columns and then
            // gets NotifyRowRemoved for this target.
            set
            {
                this.withinBoundsLabel = value;
                this.parentTable.RefreshDescriptors(this);
                this.parentTable.NotifyRowRemoved(this);
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only labels all give the default text; ComputeTableResult
        /// starts every status from this value.
        /// </summary>
        public string GetWithinBoundsLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.withinBoundsLabel))
            {
                return global::AddInContexts.ResourceStrings.aPf();
            }
            return this.withinBoundsLabel;
        }

        public string BelowLowerBoundLabel
        {
            get
            {
                return this.belowLowerBoundLabel;
            }
            set
            {
                // This setter and the other label setters only store the value; the new text
                // appears the next time ComputeTableResult picks a status.
                this.belowLowerBoundLabel = value;
            }
        }

        /// <summary>
        /// ComputeTableResult uses this when the value is below a compiled lower bound.
        /// </summary>
        internal string GetBelowLowerBoundLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.belowLowerBoundLabel))
            {
                return global::AddInContexts.ResourceStrings.aPc();
            }
            return this.belowLowerBoundLabel;
        }

        public string AboveUpperBoundLabel
        {
            get
            {
                return this.aboveUpperBoundLabel;
            }
            set
            {
                this.aboveUpperBoundLabel = value;
            }
        }

        /// <summary>
        /// ComputeTableResult uses this when the value exceeds a compiled upper bound.
        /// </summary>
        internal string GetAboveUpperBoundLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.aboveUpperBoundLabel))
            {
                return global::AddInContexts.ResourceStrings.aPC();
            }
            return this.aboveUpperBoundLabel;
        }

        public string NoValueLabel
        {
            get
            {
                return this.noValueLabel;
            }
            set
            {
                this.noValueLabel = value;
            }
        }

        /// <summary>
        /// ComputeTableResult uses this for a NaN value of any non-Boolean target.
        /// </summary>
        internal string GetNoValueLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.noValueLabel))
            {
                return global::AddInContexts.ResourceStrings.aPe();
            }
            return this.noValueLabel;
        }

        public string TrueLabel
        {
            get
            {
                return this.trueLabel;
            }
            set
            {
                this.trueLabel = value;
            }
        }

        /// <summary>
        /// ComputeTableResult uses this for a Boolean target whose value is nonzero and not NaN.
        /// </summary>
        internal string GetTrueLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.trueLabel))
            {
                return global::AddInContexts.ResourceStrings.aPF();
            }
            return this.trueLabel;
        }

        public string FalseLabel
        {
            get
            {
                return this.falseLabel;
            }
            set
            {
                this.falseLabel = value;
            }
        }

        /// <summary>
        /// ComputeTableResult uses this for a Boolean target whose value is zero or NaN.
        /// </summary>
        internal string GetFalseLabelOrDefault()
        {
            if (string.IsNullOrWhiteSpace(this.falseLabel))
            {
                return global::AddInContexts.ResourceStrings.aPE();
            }
            return this.falseLabel;
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                // Columns are rebuilt because the display name is shown by DisplayNameDescriptor
                // and feeds FullPathName and TargetNameWithUnits.
                this.displayName = value;
                this.parentTable.RefreshDescriptors(this);
            }
        }

        /// <summary>
        /// Same rule as GetDisplayOrName: a null or whitespace display name falls back to Name.
        /// </summary>
        public string GetShortDisplayName()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayName))
            {
                return this.DisplayName;
            }
            return this.Name;
        }

        public string GetDisplayOrName()
        {
            if (!string.IsNullOrWhiteSpace(this.DisplayName))
            {
                return this.DisplayName;
            }
            return this.Name;
        }

        [Obfuscation(Exclude = true)]
        public string FullPathName
        {
            get
            {
                const string separator = ".";
                // Joins the table's display name and the target's shown name with a dot, so table
                // "Orders" and display name "Late" give "Orders.Late". string.Join treats a null
                // table name as empty, giving ".Late". ToString and ITarget.FullPathName return
                // this text.
                return string.Join(separator, new string[] { this.GetParentElement().DisplayName, this.GetDisplayOrName() });
            }
        }

        public string CategoryName
        {
            get
            {
                return categoryName;
            }
            set
            {
                // The setters of CategoryName, Description and DisplayFormat only store the value
                // and call no table refresh.
                categoryName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public string DisplayFormat
        {
            get
            {
                return this.displayFormat;
            }
            set
            {
                this.displayFormat = value;
            }
        }

        public string GetGridObjectClassName()
        {
            return global::AddInContexts.ResourceStrings.aPD();
        }

        public string GetGridObjectDescription()
        {
            return global::AddInContexts.ResourceStrings.aPd();
        }

        public string GetGridObjectInstanceName()
        {
            // Uses Name even when a display name is set.
            return this.Name;
        }

        /// <summary>
        /// Builds the property sheet in four sections, and adds a fifth for the category only when
        /// the export-settings test below passes. Visibility rules are passed as delegates, so they
        /// are evaluated when the grid calls them, not when the list is built. Bounds and their
        /// labels hide for Boolean, the true and false labels show only for Boolean, and the
        /// display format shows only for Real.
        /// </summary>
        public PropertyGrid.GridItemList GetGridPropertyItemList(PropertyGrid.GridItemList items, App.Model.PropertyGridContext context)
        {
            var valueGroup = items.AddCategory(global::AddInContexts.ResourceStrings.df());
            var labelGroup = items.AddCategory(global::AddInContexts.ResourceStrings.dG());
            var appearanceGroup = items.AddCategory(global::AddInContexts.ResourceStrings.cS());
            var generalGroup = items.AddCategory(global::AddInContexts.ResourceStrings.DE());
            valueGroup.A(true);
            labelGroup.A(false);
            appearanceGroup.A(false);
            generalGroup.A(true);
            this.valueExpression.AddPropertyItems(items, valueGroup, global::AddInContexts.ResourceStrings.aOB(), global::AddInContexts.ResourceStrings.aOa(), global::AddInContexts.ResourceStrings.aOH(), global::AddInContexts.ResourceStrings.aOg(), null);
            // Data format and unit type go through SetDataFormat and SetUnitType, so choosing
            // Boolean or DateTime here clears the unit type immediately.
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.anZ(), valueGroup, this.GetDataFormat(), Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.any(), new ValueProviders.GridPropertyBase<Dorvetec.DorvetecEnums.TargetExpressionDataFormat>(new System.Func<Dorvetec.DorvetecEnums.TargetExpressionDataFormat>(this.GetDataFormatForGrid), new System.Action<Dorvetec.DorvetecEnums.TargetExpressionDataFormat>(this.SetDataFormatFromGrid), null, null, null, null, null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOI(), valueGroup, this.GetUnitType(), Dorvetec.DorvetecEnums.UnitType.Unspecified, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.aOh(), new ValueProviders.GridPropertyBase<Dorvetec.DorvetecEnums.UnitType>(this.GetUnitTypeForGrid, this.SetUnitTypeFromGrid, null, null, null, null, null, null, null)));
            // The lower bound is listed before the upper bound, as in the XML; both take delegates
            // that hide them for Boolean targets.
            this.lowerBoundExpression.AddPropertyItems(items, valueGroup, global::AddInContexts.ResourceStrings.aOD(), global::AddInContexts.ResourceStrings.aOc(), global::AddInContexts.ResourceStrings.aOH(), global::AddInContexts.ResourceStrings.aOg(), new Func<bool>(this.IsLowerBoundVisible));
            this.upperBoundExpression.AddPropertyItems(items, valueGroup, global::AddInContexts.ResourceStrings.aOJ(), global::AddInContexts.ResourceStrings.aOi(), global::AddInContexts.ResourceStrings.aOH(), global::AddInContexts.ResourceStrings.aOg(), new Func<bool>(this.IsUpperBoundVisible));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOK(), labelGroup, this.WithinBoundsLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.aOj(), new ValueProviders.GridPropertyBase<string>(GetWithinBoundsLabelForGrid, this.SetWithinBoundsLabelFromGrid, null, null, null, new Func<bool>(this.IsWithinBoundsLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.anY(), labelGroup, this.BelowLowerBoundLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.anx(), new ValueProviders.GridPropertyBase<string>(GetBelowLowerBoundLabelForGrid, this.SetBelowLowerBoundLabelFromGrid, null, null, null, new Func<bool>(this.IsBelowLowerBoundLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.anX(), labelGroup, this.AboveUpperBoundLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.anw(), new ValueProviders.GridPropertyBase<string>(GetAboveUpperBoundLabelForGrid, this.SetAboveUpperBoundLabelFromGrid, null, null, null, new Func<bool>(this.IsAboveUpperBoundLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOF(), labelGroup, this.NoValueLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.aOe(), new ValueProviders.GridPropertyBase<string>(GetNoValueLabelForGrid, this.SetNoValueLabelFromGrid, null, null, null, new Func<bool>(this.IsNoValueLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOG(), labelGroup, this.TrueLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.aOf(), new ValueProviders.GridPropertyBase<string>(GetTrueLabelForGrid, this.SetTrueLabelFromGrid, null, null, null, new Func<bool>(this.IsTrueLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOC(), labelGroup, this.FalseLabel, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.aOb(), new ValueProviders.GridPropertyBase<string>(GetFalseLabelForGrid, this.SetFalseLabelFromGrid, null, null, null, new Func<bool>(this.IsFalseLabelVisible), null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.iA(), appearanceGroup, this.DisplayName, (object)null, Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.aOA(), new ValueProviders.GridPropertyBase<string>(this.GetDisplayNameForGrid, this.SetDisplayNameFromGrid, null, null, null, null, null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.anU(), appearanceGroup, this.DisplayFormat, "", Dorvetec.PropertyGridFeel.edit, global::AddInContexts.ResourceStrings.ant(), new ValueProviders.GridPropertyBase<string>(this.GetDisplayFormatForGrid, this.SetDisplayFormatFromGrid, null, null, null, new Func<bool>(this.IsDisplayFormatVisible), null, null, null)));
            // Name is the only item with a validator; ValidateName returns the error text through
            // its ref parameter.
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aOE(), generalGroup, this.Name, (object)null, Dorvetec.PropertyGridFeel.none, global::AddInContexts.ResourceStrings.aOd(), new ValueProviders.GridPropertyBase<string>(this.GetNameForGrid, this.SetNameFromGrid, this.ValidateName, null, null, null, null, null, null)));
            items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.Rh(), generalGroup, this.Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, global::AddInContexts.ResourceStrings.anz(), new ValueProviders.GridPropertyBase<string>(this.GetDescriptionForGrid, this.SetDescriptionFromGrid, null, null, null, null, null, null, null)));
            // The category section and its single item exist only when this test on the model
            // context's export settings is true.
            if (global::Engine.ExportSettings.A(this.GetModelContext()).P())
            {
                PropertyGrid.PropertyGridItem categoryGroup = items.AddCategory(global::AddInContexts.ResourceStrings.Dj());
                categoryGroup.A(false);
                items.Add(new PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.anf(), categoryGroup, this.CategoryName, string.Empty, Dorvetec.PropertyGridFeel.none, global::AddInContexts.ResourceStrings.anF(), new ValueProviders.GridPropertyBase<string>(this.GetCategoryNameForGrid, this.SetCategoryNameFromGrid, null, null, null, null, null, null, null)));
            }
            return items;
        }

        /// <summary>
        /// Writes one Target element. Only the labels for the current kind are written: TrueStatus
        /// and FalseStatus for Boolean, the four bounds labels otherwise. Labels of the other kind
        /// are therefore not saved. The three expressions come last, each with the current unit
        /// type, in the order Expression, LowerBound, UpperBound.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Target");
            global::Parsing.XmlHelper.B(writer, "Name", this.Name);
            global::Parsing.XmlHelper.A(writer, "DataFormat", this.GetDataFormat());
            global::Parsing.XmlHelper.A(writer, "UnitType", this.GetUnitType());
            if (this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean)
            {
                global::Parsing.XmlHelper.B(writer, "TrueStatus", this.TrueLabel);
                global::Parsing.XmlHelper.B(writer, "FalseStatus", this.FalseLabel);
            }
            else
            {
                global::Parsing.XmlHelper.B(writer, "WithinBoundsStatus", this.WithinBoundsLabel);
                global::Parsing.XmlHelper.B(writer, "BelowBoundsStatus", this.BelowLowerBoundLabel);
                global::Parsing.XmlHelper.B(writer, "AboveBoundsStatus", this.AboveUpperBoundLabel);
                global::Parsing.XmlHelper.B(writer, "NoValueStatus", this.NoValueLabel);
            }
            global::Parsing.XmlHelper.B(writer, "DisplayName", this.DisplayName);
            global::Parsing.XmlHelper.B(writer, "DisplayFormat", this.DisplayFormat);
            global::Parsing.XmlHelper.B(writer, "CategoryName", this.CategoryName);
            global::Parsing.XmlHelper.B(writer, "Description", this.Description);
            this.valueExpression.WriteXml(writer, "Expression", this.GetUnitType());
            this.lowerBoundExpression.WriteXml(writer, "LowerBound", this.GetUnitType());
            this.upperBoundExpression.WriteXml(writer, "UpperBound", this.GetUnitType());
            writer.WriteEndElement();
        }

        public bool ReadXml(System.Xml.XmlReader reader, global::AddInContexts.LoadContext loadContext)
        {
            // Hands ReadAttributes and ReadChildElement to the XML helper and returns whatever it
            // reports.
            return global::Parsing.XmlHelper.A(reader, "Target", this.ReadAttributes, this.ReadChildElement);
        }

        /// <summary>
        /// Returns null only when the reader is not on a Target element; otherwise the new target
        /// is returned whatever ReadXml reports.
        /// </summary>
        public static TableTarget CreateFromXml(System.Xml.XmlReader reader, global::AddInContexts.LoadContext loadContext, App.Tables.Table2 table)
        {
            if (!(reader.Name == "Target"))
            {
                return null;
            }
            TableTarget target = new TableTarget(table);
            target.ReadXml(reader, loadContext);
            return target;
        }

        /// <summary>
        /// The generic name rules come first. The table's scope is consulted only when there is a
        /// parent table and NameComparer.a gives false for the current and new names. The error
        /// text comes back through the ref parameter.
        /// </summary>
        public bool ValidateName(string newName, ref string error)
        {
            if (!global::Parsing.NameValidator.TryValidateName(newName, ref error))
            {
                return false;
            }
            if (!global::Csv.NameComparer.a(this.Name, newName) && this.parentTable != null && !this.parentTable.GetScopeContext().IsValidIdentifier(newName, ref error))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assigning ExpressionSource its own value runs the expression's setter again with the
        /// same text. Indirect changes do this for all three expressions; direct changes do it only
        /// for expressions that currently hold an error message.
        /// </summary>
        public void Refresh(PropertyGrid.ReferenceKind kind = PropertyGrid.ReferenceKind.Direct)
        {
            if (kind == PropertyGrid.ReferenceKind.Indirect || this.valueExpression.ExpressionErrorMessage != null)
            {
                this.valueExpression.ExpressionSource = this.valueExpression.ExpressionSource;
            }
            if (kind == PropertyGrid.ReferenceKind.Indirect || this.upperBoundExpression.ExpressionErrorMessage != null)
            {
                this.upperBoundExpression.ExpressionSource = this.upperBoundExpression.ExpressionSource;
            }
            if (kind == PropertyGrid.ReferenceKind.Indirect || this.lowerBoundExpression.ExpressionErrorMessage != null)
            {
                this.lowerBoundExpression.ExpressionSource = this.lowerBoundExpression.ExpressionSource;
            }
        }

        /// <summary>
        /// Builds a fresh listener around each compiled expression on every call and hands it to
        /// action. Expressions without a compiled form are skipped, so a target with none ignores
        /// every parent change. Each listener calls back the matching ReferenceChanged handler,
        /// which re-sets that expression's source.
        /// </summary>
        private void ForEachListener(System.Action<PropertyGrid.IParentObjectListener> action)
        {
            if (this.valueExpression.CompiledExpression != null)
            {
                action.Invoke(global::Engine.ReferenceListenerFactory.Create(this.valueExpression.CompiledExpression, new Action<PropertyGrid.ChangeKind>(this.OnValueReferenceChanged), null));
            }
            if (this.upperBoundExpression.CompiledExpression != null)
            {
                action.Invoke(global::Engine.ReferenceListenerFactory.Create(this.upperBoundExpression.CompiledExpression, new Action<PropertyGrid.ChangeKind>(this.OnUpperBoundReferenceChanged), null));
            }
            if (this.lowerBoundExpression.CompiledExpression != null)
            {
                action.Invoke(global::Engine.ReferenceListenerFactory.Create(this.lowerBoundExpression.CompiledExpression, new Action<PropertyGrid.ChangeKind>(this.OnLowerBoundReferenceChanged), null));
            }
        }

        /// <summary>
        /// Every UpdateForParent method and CollectReferencedObjects passes its arguments unchanged
        /// to the per-expression listeners, in the order value, upper bound, lower bound.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(App.Model.PropertyDefinition property, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectPropertyChange(property, change));
        }

        public void UpdateForParentObjectStateChange(App.Model.StateVariable2 state, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectStateChange(state, change));
        }

        public void UpdateForParentObjectEventChange(App.FunctionBases.EventDefinition eventDefinition, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectEventChange(eventDefinition, change));
        }

        public void UpdateForParentObjectMemberElementChange(App.Elements.Element element, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectMemberElementChange(element, change));
        }

        public void UpdateForParentObjectListChange(App.Properties.ListDefinition list, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectListChange(list, change));
        }

        public void UpdateForParentObjectListTupleChange(App.Properties.ListDefinition list, App.Model.TableRow tuple, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectListTupleChange(list, tuple, change));
        }

        public void UpdateForParentObjectTableChange(App.Tables.Table2 table, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectTableChange(table, change));
        }

        public void UpdateForParentObjectTableColumnChange(App.Tables.Table2 table, App.Model.PropertyDefinition column, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectTableColumnChange(table, column, change));
        }

        public void UpdateForParentObjectTableKeyChange(App.Tables.Table2 table, App.Model.TableRow key, App.Model.PropertyInstance keyInfo, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectTableKeyChange(table, key, keyInfo, change));
        }

        public void UpdateForParentObjectWorkScheduleChange(App.Experimentation.WorkSchedule schedule, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectWorkScheduleChange(schedule, change));
        }

        public void UpdateForParentObjectDayPatternChange(AutoCompleteProviders.DayPattern2 dayPattern, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectDayPatternChange(dayPattern, change));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ValueProviders.ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, change));
        }

        public void UpdateForParentObjectLookupTableChange(AutoCompleteProviders.UserFunctionTable lookupTable, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectLookupTableChange(lookupTable, change));
        }

        public void UpdateForParentObjectRateTableChange(AutoCompleteProviders.RateTable rateTable, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectRateTableChange(rateTable, change));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(App.FunctionBases.NeuralNetworkModel model, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(model, change));
        }

        public void UpdateForParentObjectTokenDefinitionChange(App.Tokens.TokenDefinition token, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(token, change));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(App.Facility.FacilityModel library, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(library, change));
        }

        public void UpdateForParentObjectTransferPointChange(App.Elements.ExternalNode node, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectTransferPointChange(node, change));
        }

        public void UpdateForParentObjectExpressionFunctionChange(ValueProviders.ExpressionFunctionItem function, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(function, change));
        }

        public void UpdateForParentObjectInputParameterChange(ValueProviders.InputParameter2 parameter, PropertyGrid.ChangeKind change)
        {
            this.ForEachListener(listener => listener.UpdateForParentObjectInputParameterChange(parameter, change));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            this.ForEachListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
        }

        public void CollectReferencedObjects(PropertyGrid.IReferenceCollector collector)
        {
            this.ForEachListener(listener => listener.CollectReferencedObjects(collector));
        }

        /// <summary>
        /// Evaluates the target for one table row. Nothing is computed when the value expression
        /// has no compiled form. Any exception, from setting up the context, from evaluation or
        /// from building the result, is traced and replaced by the same CSO result as that case.
        /// </summary>
        internal App.Definitions.ResultItem ComputeTableResult(App.Tables.Table2 table, int rowIndex, App.Facility.ObjectRunSpace runSpace)
        {
            try
            {
                if (this.valueExpression.CompiledExpression != null)
                {
                    // The pooled context, obtained with this run space, table and row index, is
                    // disposed when the block ends, on return or on exception.
                    using (var context = ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetRunSpaceContextPool().A(runSpace, (App.Elements.ElementRunSpace)null, runSpace, table, runSpace, rowIndex))
                    {
                        var reporter = new AutoCompleteProviders.ThrowingErrorSink();
                        // Starting state: within-bounds status and kind, with both bounds NaN
                        // until evaluated; each branch below overrides only what applies to it.
                        string status = this.GetWithinBoundsLabelOrDefault();
                        // Each expression is evaluated with the target's shared unit type, its own
                        // unit code, and the run space context's unit conversions and randomness
                        // setting.
                        Engine.ExpressionValue value = this.valueExpression.CompiledExpression.GetExpressionValue(context, runSpace, null, this.GetUnitType(), this.valueExpression.GetUnitCode(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetUnitConversions(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetRandomnessDisabled(), reporter);
                        Dorvetec.Containers.BoundsType bounds = Dorvetec.Containers.BoundsType.WithinBounds;
                        double upperBound = double.NaN;
                        double lowerBound = double.NaN;
                        // Boolean targets never evaluate bounds and keep WithinBounds: a zero or
                        // NaN value gives the false label and anything else the true label.
                        if (this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean)
                        {
                            status = this.GetFalseLabelOrDefault();
                            if (value != (Engine.ExpressionValue)0d && !double.IsNaN((double)value))
                            {
                                status = this.GetTrueLabelOrDefault();
                            }
                        }
                        else if (double.IsNaN((double)value))
                        {
                            // A NaN value of any other format gets the no-value label and the
                            // NoValue kind, and no bound is evaluated.
                            status = this.GetNoValueLabelOrDefault();
                            bounds = Dorvetec.Containers.BoundsType.NoValue;
                        }
                        else
                        {
                            // The upper bound is checked before the lower, so when both fire the
                            // lower wins. With upper 5, lower 10 and value 7, 7 > 5 first sets
                            // AboveBounds, then 7 < 10 overwrites it with BelowBounds. A bound
                            // without a compiled expression is skipped and reported as NaN.
                            if (this.upperBoundExpression.CompiledExpression != null)
                            {
                                // The evaluated bound goes into the result even when the value
                                // lies inside it.
                                upperBound = (double)this.upperBoundExpression.CompiledExpression.GetExpressionValue(context, runSpace, null, this.GetUnitType(), this.upperBoundExpression.GetUnitCode(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetUnitConversions(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetRandomnessDisabled(), reporter);
                                if (value > (Engine.ExpressionValue)upperBound)
                                {
                                    status = this.GetAboveUpperBoundLabelOrDefault();
                                    bounds = Dorvetec.Containers.BoundsType.AboveBounds;
                                }
                            }
                            if (this.lowerBoundExpression.CompiledExpression != null)
                            {
                                lowerBound = (double)this.lowerBoundExpression.CompiledExpression.GetExpressionValue(context, runSpace, null, this.GetUnitType(), this.lowerBoundExpression.GetUnitCode(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetUnitConversions(), ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetRandomnessDisabled(), reporter);
                                if (value < (Engine.ExpressionValue)lowerBound)
                                {
                                    status = this.GetBelowLowerBoundLabelOrDefault();
                                    bounds = Dorvetec.Containers.BoundsType.BelowBounds;
                                }
                            }
                        }
                        // Value, status, kind and both bounds travel together; bounds that were
                        // not evaluated stay NaN.
                        return new App.Definitions.ResultItem((double)value, status, bounds, upperBound, lowerBound);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception computing results for table target. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
            // Reached both after a caught exception and when there is no compiled value
            // expression.
            return App.Definitions.ResultItem.CSO;
        }

        /// <summary>
        /// Adds columns in a fixed order: interactive value and status, plan value and status,
        /// expected value, then within-bounds probability. The probability flag is added only when
        /// the table has a parent whose runtime is not nested.
        /// </summary>
        internal void AddPropertyDescriptors(App.Definitions.TargetResultCache cache, Action<PropertyDescriptor> add)
        {
            add(new App.Tables.ValueDescriptor(this, cache));
            add(new App.Tables.UpperBoundDescriptor(this, cache));
            add(new App.Tables.LowerBoundDescriptor(this, cache));
            add(new App.Tables.DataFormatDescriptor(this, cache));
            add(new App.Tables.TargetTotalDescriptor(this, cache));
            add(new TargetCountDescriptor(this, cache));
            if (this.GetParentElement().Parent != null && !this.GetParentElement().Parent.Runtime.IsNested())
            {
                add(new TargetFlagDescriptor(this, cache));
            }
        }

        public override string ToString()
        {
            return this.FullPathName;
        }

        #region GalteZa.ITarget Members

        string GalteZa.ITarget.Name
        {
            get { return this.Name; }
            // Rejects null with ArgumentNullException and blank text with the empty-name message,
            // then throws with the scope's error text for an invalid identifier. Unlike
            // ValidateName, it has no step that involves the current name. A name that passes goes
            // through the Name property, so Refresh2 follows.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException(global::Parsing.NameValidator.EmptyNameMessage);
                }
                string error = null;
                if (!this.GetParentElement().GetScopeContext().bG().IsValidIdentifier(value, ref error))
                {
                    throw new ArgumentException(error);
                }
                this.Name = value;
            }
        }

        string GalteZa.ITarget.FullPathName
        {
            get { return this.FullPathName; }
        }

        GalteZa.TargetType GalteZa.ITarget.TargetType
        {
            // Formats other than the four listed map to Real.
            get
            {
                Dorvetec.DorvetecEnums.TargetExpressionDataFormat evalFormat = this.GetDataFormat();
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real)
                {
                    return GalteZa.TargetType.Real;
                }
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer)
                {
                    return GalteZa.TargetType.Integer;
                }
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean)
                {
                    return GalteZa.TargetType.Boolean;
                }
                if (evalFormat == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime)
                {
                    return GalteZa.TargetType.DateTime;
                }
                return GalteZa.TargetType.Real;
            }
            // A TargetType other than the four listed leaves the format unchanged. Each known one
            // goes through SetDataFormat, so Boolean and DateTime clear the unit type.
            set
            {
                GalteZa.TargetType targetType = value;
                if (targetType == GalteZa.TargetType.Real)
                {
                    this.SetDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real);
                    return;
                }
                if (targetType == GalteZa.TargetType.Integer)
                {
                    this.SetDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer);
                    return;
                }
                if (targetType == GalteZa.TargetType.Boolean)
                {
                    this.SetDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
                    return;
                }
                if (targetType != GalteZa.TargetType.DateTime)
                {
                    return;
                }
                this.SetDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime);
            }
        }

        GalteZa.DorvetecUnitType GalteZa.ITarget.UnitType
        {
            // The getter and setter convert between the two unit enums; the setter goes through
            // SetUnitType, with its refresh and unit resets.
            get { return global::TransformScopes.UnitConverter.A(this.GetUnitType()); }
            set { this.SetUnitType(global::TransformScopes.UnitConverter.A(value)); }
        }

        string GalteZa.ITarget.ValueExpression
        {
            get { return this.valueExpression.ExpressionSource; }
            // Sets the text on the UnitProperty directly; nothing here asks the table to refresh.
            set { this.valueExpression.ExpressionSource = value; }
        }

        string GalteZa.ITarget.LowerBoundExpression
        {
            get { return this.lowerBoundExpression.ExpressionSource; }
            set { this.lowerBoundExpression.ExpressionSource = value; }
        }

        string GalteZa.ITarget.UpperBoundExpression
        {
            get { return this.upperBoundExpression.ExpressionSource; }
            set { this.upperBoundExpression.ExpressionSource = value; }
        }

        int GalteZa.ITarget.MediumRiskThreshold
        {
            // Both thresholds come from the runtime of the table's Parent, which must be non-null.
            get { return this.parentTable.Parent.Runtime.GetMediumRiskThreshold(); }
        }

        int GalteZa.ITarget.HighRiskThreshold
        {
            get { return this.parentTable.Parent.Runtime.GetHighRiskThreshold(); }
        }

        #endregion

        #region GalteZa.ITableTarget Members

        public bool IsOwnedBy(App.Model.PropertyGridContext context)
        {
            // Compares the grid context with the table scope's table definition using ==.
            return context == this.parentTable.GetScopeContext().GetTableDefinition();
        }

        #endregion

        /// <summary>
        /// All three unit-type getters return the one shared unit type; they are separate delegates
        /// for the three UnitProperty instances.
        /// </summary>
        private Dorvetec.DorvetecEnums.UnitType GetValueUnitType()
        {
            return this.GetUnitType();
        }
        /// <summary>
        /// The unit code is ignored. Any unit change on the value or a bound rebuilds the columns,
        /// since the shown values and GetUnitsSuffix depend on the value's unit code.
        /// </summary>
        private void OnValueUnitChanged(int unitCode)
        {
            this.parentTable.RefreshDescriptors(this);
        }
        private Dorvetec.DorvetecEnums.UnitType GetUpperBoundUnitType()
        {
            return this.GetUnitType();
        }
        private void OnUpperBoundUnitChanged(int unitCode)
        {
            this.parentTable.RefreshDescriptors(this);
        }
        private Dorvetec.DorvetecEnums.UnitType GetLowerBoundUnitType()
        {
            return this.GetUnitType();
        }
        private void OnLowerBoundUnitChanged(int unitCode)
        {
            this.parentTable.RefreshDescriptors(this);
        }
        /// <summary>
        /// The ForGrid and FromGrid pairs are the getter and setter delegates given to the grid
        /// items. Each goes through the public property or Set method, so grid edits run the same
        /// refreshes as code changes.
        /// </summary>
        private Dorvetec.DorvetecEnums.TargetExpressionDataFormat GetDataFormatForGrid()
        {
            return this.GetDataFormat();
        }
        private void SetDataFormatFromGrid(Dorvetec.DorvetecEnums.TargetExpressionDataFormat format)
        {
            this.SetDataFormat(format);
        }
        private Dorvetec.DorvetecEnums.UnitType GetUnitTypeForGrid()
        {
            return this.GetUnitType();
        }
        private void SetUnitTypeFromGrid(Dorvetec.DorvetecEnums.UnitType type)
        {
            this.SetUnitType(type);
        }
        /// <summary>
        /// Hides the bound only for Boolean targets, matching ComputeTableResult, which never
        /// evaluates bounds for them.
        /// </summary>
        private bool IsLowerBoundVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private bool IsUpperBoundVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private string GetWithinBoundsLabelForGrid()
        {
            return this.WithinBoundsLabel;
        }
        private void SetWithinBoundsLabelFromGrid(string value)
        {
            this.WithinBoundsLabel = value;
        }
        private bool IsWithinBoundsLabelVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private string GetBelowLowerBoundLabelForGrid()
        {
            return this.BelowLowerBoundLabel;
        }
        private void SetBelowLowerBoundLabelFromGrid(string value)
        {
            this.BelowLowerBoundLabel = value;
        }
        private bool IsBelowLowerBoundLabelVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private string GetAboveUpperBoundLabelForGrid()
        {
            return this.AboveUpperBoundLabel;
        }
        private void SetAboveUpperBoundLabelFromGrid(string value)
        {
            this.AboveUpperBoundLabel = value;
        }
        private bool IsAboveUpperBoundLabelVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private string GetNoValueLabelForGrid()
        {
            return this.NoValueLabel;
        }
        private void SetNoValueLabelFromGrid(string value)
        {
            this.NoValueLabel = value;
        }
        private bool IsNoValueLabelVisible()
        {
            return !(this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean);
        }
        private string GetTrueLabelForGrid()
        {
            return this.TrueLabel;
        }
        private void SetTrueLabelFromGrid(string value)
        {
            this.TrueLabel = value;
        }
        private bool IsTrueLabelVisible()
        {
            // The true and false labels follow the reverse rule to the bounds labels: they show
            // only for Boolean.
            return this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean;
        }
        private string GetFalseLabelForGrid()
        {
            return this.FalseLabel;
        }
        private void SetFalseLabelFromGrid(string value)
        {
            this.FalseLabel = value;
        }
        private bool IsFalseLabelVisible()
        {
            return this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean;
        }
        private string GetDisplayNameForGrid()
        {
            return this.DisplayName;
        }
        private void SetDisplayNameFromGrid(string value)
        {
            this.DisplayName = value;
        }
        private string GetDisplayFormatForGrid()
        {
            return this.DisplayFormat;
        }
        private void SetDisplayFormatFromGrid(string value)
        {
            this.DisplayFormat = value;
        }
        private bool IsDisplayFormatVisible()
        {
            // Only Real shows the display format; Integer, Boolean and DateTime hide it.
            return this.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real;
        }
        private string GetNameForGrid()
        {
            return this.Name;
        }
        private void SetNameFromGrid(string value)
        {
            this.Name = value;
        }
        private string GetDescriptionForGrid()
        {
            return this.Description;
        }
        private void SetDescriptionFromGrid(string value)
        {
            this.Description = value;
        }
        private string GetCategoryNameForGrid()
        {
            return this.CategoryName;
        }
        private void SetCategoryNameFromGrid(string value)
        {
            this.CategoryName = value;
        }
        /// <summary>
        /// Pairs each saved key with a Read handler. The keys cover both label kinds, though
        /// WriteXml saves only the kind for the current format. Each handler goes through the
        /// public property or Set method, so loading DataFormat or UnitType runs the same refresh
        /// and unit resets as an edit.
        /// </summary>
        private void ReadAttributes(System.Xml.XmlReader reader)
        {
            global::Parsing.XmlHelper.A(reader, "Name", new Action<string>(this.ReadName));
            global::Parsing.XmlHelper.A(reader, "DataFormat", new Action<Dorvetec.DorvetecEnums.TargetExpressionDataFormat>(this.ReadDataFormat));
            global::Parsing.XmlHelper.A(reader, "UnitType", new Action<Dorvetec.DorvetecEnums.UnitType>(this.ReadUnitType));
            global::Parsing.XmlHelper.A(reader, "WithinBoundsStatus", new Action<string>(this.ReadWithinBoundsLabel));
            global::Parsing.XmlHelper.A(reader, "BelowBoundsStatus", new Action<string>(this.ReadBelowLowerBoundLabel));
            global::Parsing.XmlHelper.A(reader, "AboveBoundsStatus", new Action<string>(this.ReadAboveUpperBoundLabel));
            global::Parsing.XmlHelper.A(reader, "NoValueStatus", new Action<string>(this.ReadNoValueLabel));
            global::Parsing.XmlHelper.A(reader, "TrueStatus", new Action<string>(this.ReadTrueLabel));
            global::Parsing.XmlHelper.A(reader, "FalseStatus", new Action<string>(this.ReadFalseLabel));
            global::Parsing.XmlHelper.A(reader, "DisplayName", new Action<string>(this.ReadDisplayName));
            global::Parsing.XmlHelper.A(reader, "DisplayFormat", new Action<string>(this.ReadDisplayFormat));
            global::Parsing.XmlHelper.A(reader, "CategoryName", new Action<string>(ReadCategoryName));
            global::Parsing.XmlHelper.A(reader, "Description", new Action<string>(ReadDescription));
        }
        private void ReadName(string value)
        {
            // Loading the name calls the Name setter and so Refresh2 on the table.
            this.Name = value;
        }
        private void ReadDataFormat(Dorvetec.DorvetecEnums.TargetExpressionDataFormat format)
        {
            this.SetDataFormat(format);
        }
        private void ReadUnitType(Dorvetec.DorvetecEnums.UnitType type)
        {
            this.SetUnitType(type);
        }
        private void ReadWithinBoundsLabel(string value)
        {
            this.WithinBoundsLabel = value;
        }
        private void ReadBelowLowerBoundLabel(string value)
        {
            this.BelowLowerBoundLabel = value;
        }
        private void ReadAboveUpperBoundLabel(string value)
        {
            this.AboveUpperBoundLabel = value;
        }
        private void ReadNoValueLabel(string value)
        {
            this.NoValueLabel = value;
        }
        private void ReadTrueLabel(string value)
        {
            this.TrueLabel = value;
        }
        private void ReadFalseLabel(string value)
        {
            this.FalseLabel = value;
        }
        private void ReadDisplayName(string value)
        {
            this.DisplayName = value;
        }
        private void ReadDisplayFormat(string value)
        {
            this.DisplayFormat = value;
        }
        private void ReadCategoryName(string value)
        {
            this.CategoryName = value;
        }
        private void ReadDescription(string value)
        {
            this.Description = value;
        }
        /// <summary>
        /// Offers the element to the value, lower bound and upper bound expressions in turn, with
        /// the current unit type. Returns true as soon as one takes it and false when none does.
        /// </summary>
        private bool ReadChildElement(System.Xml.XmlReader reader)
        {
            if (this.valueExpression.ReadXml(reader, "Expression", this.GetUnitType()))
            {
                return true;
            }
            if (this.lowerBoundExpression.ReadXml(reader, "LowerBound", this.GetUnitType()))
            {
                return true;
            }
            if (this.upperBoundExpression.ReadXml(reader, "UpperBound", this.GetUnitType()))
            {
                return true;
            }
            return false;
        }
        private void OnValueReferenceChanged(PropertyGrid.ChangeKind change)
        {
            // The change kind is unused; re-setting the source to its own text is the same step
            // Refresh takes.
            this.valueExpression.ExpressionSource = this.valueExpression.ExpressionSource;
        }
        private void OnUpperBoundReferenceChanged(PropertyGrid.ChangeKind change)
        {
            this.upperBoundExpression.ExpressionSource = this.upperBoundExpression.ExpressionSource;
        }
        private void OnLowerBoundReferenceChanged(PropertyGrid.ChangeKind change)
        {
            this.lowerBoundExpression.ExpressionSource = this.lowerBoundExpression.ExpressionSource;
        }
    }
}

namespace App.Tables
{
    /// <summary>
    /// A read-only grid column for one target of a table: each row shows one part of the target's
    /// result for that row, read from the table's target result cache. The column is named after
    /// the target and the part's suffix, as the table's export names the same columns.
    /// </summary>
    internal abstract class TargetColumnDescriptor : System.ComponentModel.PropertyDescriptor
    {
        /// <summary>
        /// The target whose result each row shows; GetValueAt hands it to the cache together with
        /// the row index.
        /// </summary>
        private readonly global::Targets.TableTarget target;
        /// <summary>
        /// This field is private, so ComparisonColumnDescriptor keeps its own reference to the same
        /// cache.
        /// </summary>
        private readonly App.Definitions.TargetResultCache cache;

        /// <summary>
        /// The column name is fixed here as the target's name plus the suffix, so target Cost with
        /// suffix S gives CostS. Renaming the target later does not rename an existing descriptor.
        /// </summary>
        protected TargetColumnDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, string suffix)
            : base(target.Name + suffix, null)
        {
            this.target = target;
            this.cache = cache;
        }

        public global::Targets.TableTarget GetTarget() => this.target;

        /// <summary>The part of a row's result the column shows.</summary>
        protected internal abstract object GetValueFrom(App.Definitions.TargetResult result);

        /// <summary>The column's value for a row of the table, by the row's index.</summary>
        public virtual object GetValueAt(int row) => this.GetValueFrom(this.cache.GetResult(row, this.target));

        /// <summary>
        /// Anything that is not a TableRow, including null, gives null; for a TableRow the value is
        /// read by its Row index.
        /// </summary>
        public override object GetValue(object component)
        {
            App.Model.TableRow row = component as App.Model.TableRow;
            return row == null ? null : this.GetValueAt(row.Row);
        }

        /// <summary>
        /// The CLR type GetValueForFormat gives for the target's data format.
        /// </summary>
        protected Type GetFormatType()
        {
            // Mirrors the branches of GetValueForFormat, so a column's type matches what it
            // returns. Integer stays int because NaN becomes int.MinValue, and unknown formats
            // give object, where GetValueForFormat returns null.
            switch (this.target.GetDataFormat())
            {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Real:
                    return typeof(double);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    return typeof(int);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean:
                    return typeof(bool);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                    return typeof(DateTime);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Every column is read-only: SetValue and ResetValue do nothing and no value is
        /// serialized.
        /// </summary>
        public override Type ComponentType => typeof(App.Model.TableRow);
        public override bool IsReadOnly => true;
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value) { }
        public override bool ShouldSerializeValue(object component) => false;
    }

    /// <summary>The interactive run's value of the target (the primary views' value column).</summary>
    internal class ValueDescriptor : TargetColumnDescriptor
    {
        public ValueDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetValueSuffix()) { }

        /// <summary>
        /// Passes through GetValueForFormat, so unit conversion, integer truncation and the Boolean
        /// and DateTime forms apply.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => this.GetTarget().GetValueForFormat(result.InteractiveValue);

        /// <summary>
        /// The type follows the current format; SetDataFormat asks the table to refresh its columns
        /// when the format changes.
        /// </summary>
        public override Type PropertyType => this.GetFormatType();
    }

    /// <summary>The interactive run's status of the target (the primary views' status column).</summary>
    internal class UpperBoundDescriptor : TargetColumnDescriptor
    {
        public UpperBoundDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetStatusSuffix()) { }

        /// <summary>
        /// Returned exactly as the cache holds it.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => result.InteractiveStatus;

        public override Type PropertyType => typeof(string);
    }

    /// <summary>The plan's value of the target (the plan views' value column).</summary>
    internal class LowerBoundDescriptor : TargetColumnDescriptor
    {
        public LowerBoundDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetValueSuffix()) { }

        /// <summary>
        /// The same conversion as the interactive value, applied to the plan value.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => this.GetTarget().GetValueForFormat(result.PlanValue);

        public override Type PropertyType => this.GetFormatType();
    }

    /// <summary>The plan's status of the target (the plan views' status column).</summary>
    internal class DataFormatDescriptor : TargetColumnDescriptor
    {
        public DataFormatDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetStatusSuffix()) { }

        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => result.PlanStatus;

        public override Type PropertyType => typeof(string);
    }

    /// <summary>The expected value of the target over the replications (the mean of its observations).</summary>
    internal class TargetTotalDescriptor : TargetColumnDescriptor
    {
        public TargetTotalDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetExpectedSuffix()) { }

        /// <summary>
        /// The mean goes through the same conversion, so for an Integer target a mean of 2.6 shows
        /// as 2.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => this.GetTarget().GetValueForFormat(result.Mean());

        public override Type PropertyType => this.GetFormatType();
    }

    /// <summary>
    /// The target's display name beside one of its columns (named after that column), so a view
    /// of the rows can caption the column's values; the target refreshes its columns when its
    /// display name changes.
    /// </summary>
    internal class DisplayNameDescriptor : TargetColumnDescriptor
    {
        /// <summary>
        /// The suffix is whatever follows the target's name in columnName, so columnName must start
        /// with that name. For target Cost and column CostX the suffix is X and the new column is
        /// named CostXDisplayName. A columnName shorter than the target's name makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public DisplayNameDescriptor(string columnName, global::Targets.TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, columnName.Substring(target.Name.Length) + "DisplayName") { }

        /// <summary>
        /// Ignores the row's result, so every row gives the same text: the display name, or else
        /// the name.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => this.GetTarget().GetDisplayOrName();

        public override Type PropertyType => typeof(string);
    }

    /// <summary>
    /// A column of a nested run's table that sets the target's result for a row beside the same
    /// target's result for the same row in the parent run's table.
    /// </summary>
    internal abstract class ComparisonColumnDescriptor : TargetColumnDescriptor
    {
        /// <summary>
        /// The same cache the base holds; kept here because the base field is private and
        /// GetValueAt is overridden.
        /// </summary>
        private readonly App.Definitions.TargetResultCache cache;
        private readonly global::Targets.TableTarget parentTarget;
        private readonly App.Definitions.TargetResultCache parentCache;

        protected ComparisonColumnDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache, string suffix)
            : base(target, cache, suffix)
        {
            this.cache = cache;
            this.parentTarget = parentTarget;
            this.parentCache = parentCache;
        }

        public global::Targets.TableTarget GetParentTarget() => this.parentTarget;

        /// <summary>The part of the comparison of a row's result with the parent's the column shows.</summary>
        protected internal abstract object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult);

        /// <summary>
        /// The one-argument path pairs the row's result with TargetResult.Empty instead of a parent
        /// result.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => this.GetValueFrom(result, App.Definitions.TargetResult.Empty);

        /// <summary>
        /// Looks up the same row index in both caches, so the nested and parent tables' rows must
        /// line up by index.
        /// </summary>
        public override object GetValueAt(int row) => this.GetValueFrom(this.cache.GetResult(row, this.GetTarget()), this.parentCache.GetResult(row, this.parentTarget));

        /// <summary>A plan value as the target shows it (in its display unit), NaN when it is not a number.</summary>
        protected static double GetShownNumber(global::Targets.TableTarget target, double value)
        {
            // NaN is screened out before GetValueForFormat, so the Integer value int.MinValue
            // never reaches a subtraction. Only double and int results count as numbers: Boolean,
            // DateTime and unknown formats give NaN. An Integer target's 3.7 shows as 3.0.
            object shown = double.IsNaN(value) ? null : target.GetValueForFormat(value);
            return shown is double || shown is int ? Convert.ToDouble(shown) : double.NaN;
        }
    }

    /// <summary>The parent run's plan value of the target.</summary>
    internal class ComparisonDescriptor : ComparisonColumnDescriptor
    {
        public ComparisonDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetValueSuffix() + "Parent") { }

        /// <summary>
        /// Uses the parent target's format and unit code, not this target's.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => this.GetParentTarget().GetValueForFormat(parentResult.PlanValue);

        public override Type PropertyType => this.GetFormatType();
    }

    /// <summary>The plan value less the parent run's, in the target's display unit.</summary>
    internal class ComparisonUnitsDescriptor : ComparisonColumnDescriptor
    {
        public ComparisonUnitsDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetValueSuffix() + "Difference") { }

        /// <summary>
        /// Each side is converted with its own target's unit code before subtracting: shown 12.5
        /// less a parent 10 gives 2.5. For Integer targets, 3.7 and 2.2 give 3 − 2 = 1. NaN on
        /// either side makes the result NaN.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => GetShownNumber(this.GetTarget(), result.PlanValue) - GetShownNumber(this.GetParentTarget(), parentResult.PlanValue);

        public override Type PropertyType => typeof(double);
    }

    /// <summary>The plan value's change from the parent run's, in percent of the parent's.</summary>
    internal class ComparisonPercentDescriptor : ComparisonColumnDescriptor
    {
        public ComparisonPercentDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetValueSuffix() + "PercentDifference") { }

        /// <summary>
        /// Uses the raw stored plan values, not the shown ones. Dividing by the absolute parent
        /// value makes the sign follow the direction of change: 120 against 100 gives 20, and −40
        /// against −50 also gives 20. A zero parent gives NaN, as does NaN on either side.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => parentResult.PlanValue == 0.0 ? double.NaN : (result.PlanValue - parentResult.PlanValue) / Math.Abs(parentResult.PlanValue) * 100.0;

        public override Type PropertyType => typeof(double);
    }

    /// <summary>The parent run's expected value of the target (the mean of its observations).</summary>
    internal class ComparisonSharedDescriptor : ComparisonColumnDescriptor
    {
        public ComparisonSharedDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetExpectedSuffix() + "Parent") { }

        /// <summary>
        /// The parent's mean, converted with the parent target's format and unit code.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => this.GetParentTarget().GetValueForFormat(parentResult.Mean());

        public override Type PropertyType => this.GetFormatType();
    }

    /// <summary>
    /// The parent run's probability of the target staying within its bounds, at the parent
    /// target's confidence interval.
    /// </summary>
    internal class TargetCompareDescriptor : ComparisonColumnDescriptor
    {
        public TargetCompareDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetProbabilitySuffix(target.WithinBoundsLabel != null, target.GetWithinBoundsLabelOrDefault()) + "Parent") { }

        /// <summary>
        /// Uses the parent target's confidence interval type, which falls back to the enum value 5
        /// when the parent has no runtime.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => parentResult.InBoundsConfidenceBound(this.GetParentTarget().GetConfidenceIntervalType());

        public override Type PropertyType => typeof(double);
    }

    /// <summary>The flag (threshold colour) of the parent run's within-bounds probability.</summary>
    internal class TargetCompareFlagDescriptor : ComparisonColumnDescriptor
    {
        public TargetCompareFlagDescriptor(global::Targets.TableTarget target, App.Definitions.TargetResultCache cache, global::Targets.TableTarget parentTarget, App.Definitions.TargetResultCache parentCache)
            : base(target, cache, parentTarget, parentCache, App.Support.BoundsProbabilitySuffixes.GetProbabilitySuffix(target.WithinBoundsLabel != null, target.GetWithinBoundsLabelOrDefault()) + "ParentFlag") { }

        /// <summary>
        /// The parent result gives the colour of its WithinBounds probability at the parent
        /// target's interval type.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result, App.Definitions.TargetResult parentResult) => parentResult.GetBoundsColor(this.GetParentTarget().GetConfidenceIntervalType(), global::Dorvetec.Containers.BoundsType.WithinBounds);

        public override Type PropertyType => typeof(System.Drawing.Color);
    }
}

namespace Targets
{
    /// <summary>
    /// The probability of the target staying within its bounds, at the target's confidence
    /// interval; the column is named after the within-bounds label, as the export names it, and
    /// the target refreshes its columns when that label changes.
    /// </summary>
    internal class TargetCountDescriptor : App.Tables.TargetColumnDescriptor
    {
        public TargetCountDescriptor(TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetProbabilitySuffix(target.WithinBoundsLabel != null, target.GetWithinBoundsLabelOrDefault())) { }

        /// <summary>
        /// Uses this target's own confidence interval type, with the enum value 5 as fallback when
        /// there is no runtime.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => result.InBoundsConfidenceBound(this.GetTarget().GetConfidenceIntervalType());

        public override Type PropertyType => typeof(double);
    }

    /// <summary>
    /// The flag of the target's within-bounds probability: the colour the runner's thresholds
    /// give that probability (the colour the target's property grid shows it in), empty when it
    /// is above both thresholds or there are no observations. The column is named after the
    /// probability column it flags.
    /// </summary>
    internal class TargetFlagDescriptor : App.Tables.TargetColumnDescriptor
    {
        public TargetFlagDescriptor(TableTarget target, App.Definitions.TargetResultCache cache)
            : base(target, cache, App.Support.BoundsProbabilitySuffixes.GetProbabilitySuffix(target.WithinBoundsLabel != null, target.GetWithinBoundsLabelOrDefault()) + "Flag") { }

        /// <summary>
        /// The result gives the colour of its WithinBounds probability at this target's interval
        /// type.
        /// </summary>
        protected internal override object GetValueFrom(App.Definitions.TargetResult result) => result.GetBoundsColor(this.GetTarget().GetConfidenceIntervalType(), global::Dorvetec.Containers.BoundsType.WithinBounds);

        public override Type PropertyType => typeof(System.Drawing.Color);
    }
}
