/*
 * Defines one state of a model element: a name, an initial value whose meaning follows DataType,
 * optional units, and optional array dimensions. The initial value is a double for real, integer
 * and boolean states, with booleans stored as 1 or 0, and a separate nullable DateTime for
 * DateTime states. Dimensions are either explicit sizes or come from a bound table or repeating
 * list. Most setters go through NotifyPropertyChanged, which raises PropertyChanged and marks an
 * owning FacilityModel as modified; renames and dimension changes are also reported to the owner.
 * The property grid, the XML writer and reader, and the GalteZa interface members all work on
 * these same fields. Expression functions are found by reflection, cached per type in the
 * ModelContext, and ReadState uses StateRegistry to turn an XML element name into a new state
 * before reading it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Properties;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Timeline;
using ValueProviders;
using Csv;

namespace App.Model
{
    internal class StateVariable2 : IGridItemProvider, IGridObject, IOwnershipCheck, INotifyPropertyChanged, IItemDescriptor, GalteZa.IStateDefinition, IAutoCompleteSource, IParentObjectListener, ISearchable, GalteZa.IUnitizedStateDefinition, GalteZa.IRealTableStateColumn, GalteZa.IIntegerTableStateColumn, GalteZa.IBooleanTableStateColumn, GalteZa.IDateTimeTableStateColumn, GalteZa.IUnitizedTableStateColumn, GalteZa.ITableStateColumnPlanningSettings
    {
        /// <summary>
        /// Backing text for Name. The constructors assign it directly, so the first name is set
        /// without PropertyChanged or a rename notice to the owner.
        /// </summary>
        public string StateName;
        /// <summary>
        /// Holds the initial value for every data type except DateTime: reals as they are, integers
        /// as whole doubles and booleans as 1 or 0. initialDateTime is used instead for DateTime
        /// states.
        /// </summary>
        public double NumericValue;
        public int IntegerValue;
        /// <summary>
        /// The collection this state sits in; its Model is what GetOwner returns. A null Owner
        /// makes owner-dependent steps such as lookups, notifications and name checks skip
        /// themselves, except in GetDefaultContext and the unit conversion branch of
        /// GetConvertedValue, which dereference it.
        /// </summary>
        public StateCollection Owner;
        /// <summary>The collection holding this state (<see cref="Owner"/>), under its short name.</summary>
        public StateCollection dYG => Owner;
        /// <summary>
        /// Chooses how NumericValue is read, which grid editor and XML element name are used, and
        /// whether units and display format apply. The creators in StateRegistry set it before any
        /// attribute is read.
        /// </summary>
        public NumericDataType DataType;
        private string displayFormat;
        protected bool IsReadOnly;
        protected bool IsPrivate;
        private string description;
        /// <summary>
        /// Unit code within the current unit type. SetUnitCode only changes it for Real states,
        /// while SetUnitType overwrites it with the default code for the new type.
        /// </summary>
        private int unitCode;
        /// <summary>
        /// Read by IsStatisticState. The grid item and the XML reader write this field directly, so
        /// changes made there raise no PropertyChanged.
        /// </summary>
        private bool autoResetWhenStatisticsCleared;
        public const string EmptyText = "";
        /// <summary>
        /// The unit type as chosen. GetUnitType reports Time for DateTime states whatever is stored
        /// here.
        /// </summary>
        private UnitType unitType;
        /// <summary>
        /// Resolved property definition for unitTypePropertyName. It is null when no name is set or
        /// the name matched nothing, which is the case GetUnitTypeError reports.
        /// </summary>
        private PropertyDefinition unitTypeColumn;
        /// <summary>
        /// The unit type property name as given, kept even when it resolves to nothing so that the
        /// error message and the XML can still show it.
        /// </summary>
        private string unitTypePropertyName;
        /// <summary>
        /// Resolved binding target. SetBoundName looks for a table first and only then for a
        /// repeating list, so at most one of boundTable and boundList is set after it runs.
        /// </summary>
        private Table2 boundTable;
        private RepeatingPropertyDefinition boundList;
        /// <summary>
        /// The bound name as typed. Null means no binding, while a non-null name that matched
        /// nothing is the bound-name error.
        /// </summary>
        private string boundName;
        /// <summary>
        /// Upper limit for dimensions; SetDimensions clamps larger counts, so 15 becomes 10.
        /// </summary>
        internal const uint MaxDimensions = 10u;
        /// <summary>
        /// Number of array dimensions, 0 for a scalar. DimensionSizes has exactly this many
        /// entries, or is null at 0.
        /// </summary>
        private uint dimensions;
        private const uint DefaultDimensionSize = 2u;
        /// <summary>
        /// Smallest size SetDimensionSize stores; requested sizes of 0 or 1 become 2.
        /// </summary>
        private const uint MinimumDimensionSize = 2u;
        /// <summary>
        /// Per-dimension sizes in dimension order, null for a scalar. ResizeDimensionSizes keeps
        /// its length equal to dimensions.
        /// </summary>
        internal uint[] DimensionSizes;
        /// <summary>
        /// Initial value of DateTime states, which do not use NumericValue. Null means unset, and
        /// the XML writer then leaves InitialValue out.
        /// </summary>
        private DateTime? initialDateTime;
        private string categoryName = string.Empty;
        /// <summary>
        /// An empty or whitespace display name makes DisplayName fall back to the state name.
        /// </summary>
        private string displayName = string.Empty;

        /// <summary>
        /// Starts as a Real state whose value comes from DefaultInitialValue, so a subclass that
        /// overrides that property gets its own starting value here.
        /// </summary>
        public StateVariable2(string name, bool isReadOnly, bool isPrivate)
        {
            StateName = name;
            IsReadOnly = isReadOnly;
            IsPrivate = isPrivate;
            DataType = NumericDataType.Real;
            displayFormat = "";
            NumericValue = DefaultInitialValue;
            description = string.Empty;
        }

        /// <summary>
        /// Runs the three-argument constructor first, so NumericValue already holds the default
        /// before DataType changes.
        /// </summary>
        public StateVariable2(string name, bool isReadOnly, bool isPrivate, NumericDataType dataType)
            : this(name, isReadOnly, isPrivate)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Needs Owner and Owner.Model to be set. GetBuiltInFunctions falls back to this when no
        /// context is passed.
        /// </summary>
        public ModelContext GetDefaultContext()
        {
            return Owner.Model.Context;
        }

        /// <summary>
        /// Default value used at construction, as the reset value of the grid item, and as the
        /// default passed when writing InitialValue to XML.
        /// </summary>
        protected virtual double DefaultInitialValue
        {
            get { return 0d; }
        }

        /// <summary>
        /// Setting the value raises PropertyChanged for "Value" and marks an owning FacilityModel
        /// modified. Writes straight to NumericValue, as the grid items in GetGridItemProperties
        /// make, skip both.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public virtual double Value
        {
            get { return NumericValue; }
            set
            {
                NumericValue = value;
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Returns Value in display units when the state has a unit type. Conversions come from the
        /// facility runtime when the owner is a FacilityModel with a runtime; otherwise null is
        /// passed. A DateTime state always reaches the conversion branch, because GetUnitType
        /// reports Time for it.
        /// </summary>
        internal double GetConvertedValue()
        {
            if (GetUnitType() != UnitType.Unspecified)
            {
                UnitConversionsSet conversions = null;
                FacilityModel facility = Owner.Model as FacilityModel;
                if (facility != null && facility.Runtime != null)
                {
                    conversions = facility.Runtime.UnitConversions;
                }
                return Csv.UnitConverter.ConvertToDisplayUnits(GetUnitType(), GetUnitCode(), conversions, Value);
            }
            return Value;
        }

        public int GetUnitCode()
        {
            return unitCode;
        }

        /// <summary>
        /// Integer, Boolean and DateTime states ignore the call and keep their current code.
        /// </summary>
        public void SetUnitCode(int code)
        {
            if (IsRealNumeric())
            {
                unitCode = code;
            }
        }

        public string GetUnitsString()
        {
            return Csv.UnitConverter.GetUnitName(GetUnitType(), GetUnitCode());
        }

        /// <summary>
        /// Turns a unit name into a code under the current unit type and stores it through
        /// SetUnitCode, so it has no effect on non-Real states either.
        /// </summary>
        public void SetUnitsFromString(string units)
        {
            SetUnitCode(Csv.UnitConverter.GetUnitCode(GetUnitType(), units, false));
        }

        /// <summary>
        /// Unit names for the current unit type. A FacilityModel owner supplies its event hub as
        /// the filter; any other owner, or none, gets a null filter.
        /// </summary>
        public string[] GetUnitsChoices()
        {
            UnitFilter filter = null;
            FacilityModel facility = GetOwner() as FacilityModel;
            if (facility != null)
            {
                filter = facility.GetEventHub();
            }
            return Csv.UnitConverter.GetUnitNames(GetUnitType(), filter, Csv.UnitConverter.NameForm.Singular);
        }

        /// <summary>
        /// Default code for the stored unit type. Currency takes the facility's default currency
        /// code, and currency per time takes the rate code built from that currency. Every other
        /// case gives 0, including having no FacilityModel owner.
        /// </summary>
        private int GetDefaultUnitCode()
        {
            if (Owner != null)
            {
                FacilityModel facility = Owner.Model as FacilityModel;
                if (facility != null)
                {
                    if (unitType == UnitType.Currency)
                    {
                        return facility.GetEventHub().CurrencyFilter.DefaultCurrencyCode;
                    }
                    if (unitType == UnitType.CurrencyPerTimeUnit)
                    {
                        return Csv.UnitConverter.GetRateUnitCode(facility.GetEventHub().CurrencyFilter.DefaultCurrencyCode, 0);
                    }
                }
            }
            return 0;
        }

        [Obfuscation(Exclude = true)]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The old name is captured before the change, so the owner receives both the state and its
        /// previous name after the change event.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string Name
        {
            get { return StateName; }
            set
            {
                string oldName = StateName;
                StateName = value;
                NotifyPropertyChanged("Name");
                if (GetOwner() != null)
                {
                    GetOwner().NotifyStateDefinitionRenamed(this, oldName);
                }
            }
        }

        /// <summary>
        /// Plain field-backed value with no change notification. The GalteZa planning settings read
        /// and write it as the table category name.
        /// </summary>
        [Browsable(false)]
        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }

        /// <summary>
        /// Whitespace-only display names count as unset, so a state shows its StateName until a
        /// real display name is given. The setter stores the raw text without notifying.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    return displayName;
                }
                return StateName;
            }
            set { displayName = value; }
        }

        public bool GetIsReadOnly()
        {
            return IsReadOnly;
        }

        public void SetReadOnly(bool readOnly)
        {
            IsReadOnly = readOnly;
            NotifyPropertyChanged("ReadOnly");
        }

        public bool GetIsPrivate()
        {
            return IsPrivate;
        }

        /// <summary>Whether the state is private, as the object's state tree asks before listing it (private states are left out, as in the value lists).</summary>
        public bool bi() => GetIsPrivate();

        public void SetIsPrivate(bool isPrivate)
        {
            IsPrivate = isPrivate;
            NotifyPropertyChanged("Private");
        }

        public bool AutoResetWhenStatisticsCleared
        {
            get { return autoResetWhenStatisticsCleared; }
            set { autoResetWhenStatisticsCleared = value; }
        }

        public string GetDisplayFormat()
        {
            return displayFormat;
        }

        /// <summary>
        /// Stores the format and notifies. For a column of a table state, it also tells the parent
        /// table that the column changed; the null-conditional chain ends quietly when any link is
        /// absent.
        /// </summary>
        public void SetDisplayFormat(string format)
        {
            displayFormat = format;
            NotifyPropertyChanged("DisplayFormat");
            (Owner?.Model as TableStateDefinition)?.Table()?.GetParentTable()?.OnColumnUpdating(this);
        }

        /// <summary>
        /// DateTime states report Time here regardless of the stored unitType, so unit lists,
        /// conversion and XML follow Time for them.
        /// </summary>
        protected UnitType GetUnitType()
        {
            if (DataType == NumericDataType.DateTime)
            {
                return UnitType.Time;
            }
            return unitType;
        }

        /// <summary>
        /// Changing the type resets unitCode to the new type's default, directly rather than
        /// through SetUnitCode, so a code from the old type never lingers. For example, switching
        /// to Currency picks the facility's default currency. States that are table columns also
        /// tell their parent table that the column changed.
        /// </summary>
        public void SetUnitType(UnitType type)
        {
            unitType = type;
            unitCode = GetDefaultUnitCode();
            NotifyPropertyChanged("UnitType");
            if (Owner != null)
            {
                TableStateDefinition tableState = Owner.Model as TableStateDefinition;
                if (tableState != null && tableState.Table() != null && tableState.Table().GetParentTable() != null)
                {
                    tableState.Table().GetParentTable().OnColumnUpdating(this);
                }
            }
        }

        public PropertyDefinition GetUnitTypeColumn()
        {
            return unitTypeColumn;
        }

        /// <summary>
        /// After storing the column, a FacilityModel owner is told through
        /// ForwardElementRenamedNotify when the name now resolves. It is told through
        /// ForwardElementRenamed while GetUnitTypeError still reports an unmatched property.
        /// </summary>
        public void SetUnitTypeColumn(PropertyDefinition column)
        {
            unitTypeColumn = column;
            FacilityModel facility = GetOwner() as FacilityModel;
            if (facility != null)
            {
                if (GetUnitTypeError() == null)
                {
                    facility.ForwardElementRenamedNotify(this, ResourceStrings.UnitTypePropertyLabel());
                    return;
                }
                facility.ForwardElementRenamed(this, ResourceStrings.UnitTypePropertyLabel());
            }
        }

        /// <summary>
        /// Prefers the resolved column's current name, so a renamed property is followed. Only when
        /// nothing resolved does it fall back to the text that was given.
        /// </summary>
        public string GetUnitTypePropertyName()
        {
            if (unitTypeColumn != null)
            {
                return unitTypeColumn.Name;
            }
            return unitTypePropertyName;
        }

        /// <summary>
        /// Clears the old column before looking up the new name, so a name that matches nothing
        /// leaves the column null and GetUnitTypeError reports it. Without an owner model or its
        /// property definitions, neither the lookup nor any owner notice happens.
        /// </summary>
        public void SetUnitTypePropertyName(string propertyName)
        {
            unitTypePropertyName = propertyName;
            unitTypeColumn = null;
            if (Owner != null && Owner.Model != null && Owner.Model.GetPropertyDefinitions() != null)
            {
                SetUnitTypeColumn(Owner.Model.GetPropertyDefinitions().FindByName(unitTypePropertyName, RuleOrigin.All));
            }
        }

        //returns true if the unit type property of this state definition is set.
        internal bool HasUnitTypeProperty()
        {
            // A whitespace-only name counts as unset.
            return !string.IsNullOrWhiteSpace(GetUnitTypePropertyName());
        }

        /// <summary>
        /// Non-null only when a name is given but no column matched. The grid item shows it, and
        /// Refresh uses it to decide whether to re-resolve.
        /// </summary>
        public string GetUnitTypeError()
        {
            if (HasUnitTypeProperty() && GetUnitTypeColumn() == null)
            {
                return string.Format(ResourceStrings.UnitTypePropertyNotFound(), GetUnitTypePropertyName());
            }
            return null;
        }

        /// <summary>
        /// Per-row unit type. With no unit type property, the static type is returned. With one,
        /// the resolved column is read for the row through row.A, and its out value is used when
        /// that call returns true. In every other case, including an unresolved column, the result
        /// is Unspecified rather than the static type.
        /// </summary>
        public UnitType ResolveUnitType(TableRow row)
        {
            if (HasUnitTypeProperty())
            {
                if (unitTypeColumn != null)
                {
                    UnitType resolved = GetUnitType();
                    if (row.A((NumericPropertyDefinition)null, unitTypeColumn, out resolved))
                    {
                        return resolved;
                    }
                }
                return UnitType.Unspecified;
            }
            return GetUnitType();
        }

        /// <summary>
        /// Index -1 stands for the state's own value. This base class has no parameters, so every
        /// other index has no unit type; subclasses with Parameters can override.
        /// </summary>
        public virtual UnitType GetUnitTypeForParameter(int parameterIndex)
        {
            if (parameterIndex == -1)
            {
                return GetUnitType();
            }
            return UnitType.Unspecified;
        }

        /// <summary>
        /// Uses the per-row lookup only for the state's own value, and only when a unit type
        /// property exists and a row is given. Everything else takes the static answer.
        /// </summary>
        internal UnitType ResolveUnitTypeForParameter(int parameterIndex, TableRow row)
        {
            if (HasUnitTypeProperty() && parameterIndex == -1 && row != null)
            {
                return ResolveUnitType(row);
            }
            return GetUnitTypeForParameter(parameterIndex);
        }

        internal Table2 GetBoundTable()
        {
            return boundTable;
        }

        internal RepeatingPropertyDefinition GetBoundList()
        {
            return boundList;
        }

        /// <summary>
        /// Prefers the resolved table or list name so renames are followed. It then falls back to
        /// the raw text, which may be null (not bound) or a name that matched nothing.
        /// </summary>
        public string GetBoundName()
        {
            if (boundTable != null)
            {
                return boundTable.Name;
            }
            if (boundList != null)
            {
                return boundList.Name;
            }
            return boundName;
        }

        /// <summary>
        /// Rebinds from a name. The facility is the FacilityModel owner or, for a table-column
        /// state, the facility holding the parent table. A table with the name wins over a
        /// repeating list with the same name. A target with no column that ColumnCountsForArraySize
        /// accepts is dropped, and the name then counts as unresolved.
        /// </summary>
        public void SetBoundName(string name)
        {
            boundName = name;
            boundTable = null;
            boundList = null;
            FacilityModel facility = GetOwner() as FacilityModel;
            if (facility == null)
            {
                TableStateDefinition tableState = GetOwner() as TableStateDefinition;
                if (tableState != null)
                {
                    facility = tableState.Table().GetParentTable().Parent;
                }
            }
            if (facility != null)
            {
                boundTable = facility.GetTables().FindByName(boundName);
                if (boundTable == null)
                {
                    boundList = facility.GetPropertyDefinitions().FindByName(boundName, RuleOrigin.All) as RepeatingPropertyDefinition;
                }
            }
            // Under the default rule, a table without any NumericPropertyDefinition column is
            // rejected here.
            if (boundTable != null && !boundTable.GetScopeContext().Exists(column => ColumnCountsForArraySize(column)))
            {
                boundTable = null;
            }
            if (boundList != null && !boundList.ChildDefinitions.OfType<PropertyDefinition>().Any(column => ColumnCountsForArraySize(column)))
            {
                boundList = null;
            }
            // Binding sets two dimensions, rows by columns, and the owner hears
            // ForwardElementRenamedNotify. An unresolved non-null name gets ForwardElementRenamed
            // instead. A null name, as SetDimensionText passes, clears the binding without any
            // notice.
            if (boundTable != null || boundList != null)
            {
                SetDimensions(2u);
                if (facility != null)
                {
                    facility.ForwardElementRenamedNotify(this, ResourceStrings.BoundTableLabel());
                    return;
                }
            }
            else if (boundName != null && facility != null)
            {
                facility.ForwardElementRenamed(this, ResourceStrings.BoundTableLabel());
            }
        }

        /// <summary>
        /// A null name means unbound and is not an error; a non-null name that resolved to nothing
        /// is.
        /// </summary>
        private string GetBoundNameError()
        {
            if (boundName != null && GetBoundTable() == null && GetBoundList() == null)
            {
                return ResourceStrings.BoundTableNotFound();
            }
            return null;
        }

        public bool HasBoundNameError()
        {
            return GetBoundNameError() != null;
        }

        public uint GetDimensions()
        {
            return dimensions;
        }

        /// <summary>The dimension count (as <see cref="GetDimensions"/>), under its short name.</summary>
        public uint bo() => GetDimensions();

        /// <summary>
        /// Clamps the count, resizes the size array, then stores the count. Notifications go out
        /// only when the count actually changed: SetDimensions(2) on a matrix sends nothing,
        /// although ResizeDimensionSizes still rebuilds the array with the same sizes.
        /// </summary>
        public void SetDimensions(uint count)
        {
            uint previous = dimensions;
            uint newCount = Math.Min(count, MaxDimensions);
            ResizeDimensionSizes(newCount);
            dimensions = newCount;
            if (previous != dimensions)
            {
                NotifyPropertyChanged("StateDimensions");
                if (GetOwner() != null)
                {
                    GetOwner().NotifyStateDefinitionChangedDimensions(this);
                }
            }
        }

        /// <summary>
        /// Choices for the dimensions grid item, with Table between Matrix and 3. GetDimensionText
        /// and SetDimensionText use the same strings.
        /// </summary>
        private string[] GetDimensionChoices()
        {
            return new string[]
            {
                ResourceStrings.DimensionsScalar(), ResourceStrings.DimensionsVector(), ResourceStrings.DimensionsMatrix(), ResourceStrings.DimensionsTable(),
                ResourceStrings.Dimensions3(), ResourceStrings.Dimensions4(), ResourceStrings.Dimensions5(), ResourceStrings.Dimensions6(),
                ResourceStrings.Dimensions7(), ResourceStrings.Dimensions8(), ResourceStrings.Dimensions9(), ResourceStrings.Dimensions10()
            };
        }

        /// <summary>
        /// Any non-null bound name shows as Table, even while it resolves to nothing. Otherwise the
        /// label matches the count, and any count not listed shows as its plain number.
        /// </summary>
        private string GetDimensionText()
        {
            if (GetBoundName() != null)
            {
                return ResourceStrings.DimensionsTable();
            }
            if (GetDimensions() == 0u)
            {
                return ResourceStrings.DimensionsScalar();
            }
            if (GetDimensions() == 1u)
            {
                return ResourceStrings.DimensionsVector();
            }
            if (GetDimensions() == 2u)
            {
                return ResourceStrings.DimensionsMatrix();
            }
            if (GetDimensions() == 3u)
            {
                return ResourceStrings.Dimensions3();
            }
            if (GetDimensions() == 4u)
            {
                return ResourceStrings.Dimensions4();
            }
            if (GetDimensions() == 5u)
            {
                return ResourceStrings.Dimensions5();
            }
            if (GetDimensions() == 6u)
            {
                return ResourceStrings.Dimensions6();
            }
            if (GetDimensions() == 7u)
            {
                return ResourceStrings.Dimensions7();
            }
            if (GetDimensions() == 8u)
            {
                return ResourceStrings.Dimensions8();
            }
            if (GetDimensions() == 9u)
            {
                return ResourceStrings.Dimensions9();
            }
            if (GetDimensions() == MaxDimensions)
            {
                return ResourceStrings.Dimensions10();
            }
            return GetDimensions().ToString();
        }

        /// <summary>
        /// Clears the binding first, so picking a count unbinds the state. Choosing Table stores an
        /// empty bound name, which puts the state in bound mode before a table is picked. Other
        /// text is parsed as a number, so "15" gives 10 after clamping. Text that is neither leaves
        /// the state unbound with its previous count.
        /// </summary>
        private void SetDimensionText(string text)
        {
            SetBoundName(null);
            if (NameComparer.IsMatch(text, ResourceStrings.DimensionsTable()))
            {
                SetBoundName(string.Empty);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.DimensionsScalar()))
            {
                SetDimensions(0u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.DimensionsVector()))
            {
                SetDimensions(1u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.DimensionsMatrix()))
            {
                SetDimensions(2u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions3()))
            {
                SetDimensions(3u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions4()))
            {
                SetDimensions(4u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions5()))
            {
                SetDimensions(5u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions6()))
            {
                SetDimensions(6u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions7()))
            {
                SetDimensions(7u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions8()))
            {
                SetDimensions(8u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions9()))
            {
                SetDimensions(9u);
                return;
            }
            if (NameComparer.IsMatch(text, ResourceStrings.Dimensions10()))
            {
                SetDimensions(MaxDimensions);
                return;
            }
            uint count = 0u;
            if (uint.TryParse(text, out count))
            {
                SetDimensions(count);
            }
        }

        /// <summary>
        /// Builds a new array with every entry at DefaultDimensionSize, then copies the old sizes
        /// into the positions both arrays share. For example, sizes [5,3] grown to three dimensions
        /// become [5,3,2]; shrunk to one they become [5]; at zero they become null.
        /// </summary>
        private void ResizeDimensionSizes(uint count)
        {
            uint[] sizes = null;
            if (count > 0u)
            {
                sizes = new uint[count];
                for (int i = 0; i < count; i++)
                {
                    sizes[i] = DefaultDimensionSize;
                }
            }
            // The old sizes are copied for every dimension that both arrays share.
            if (DimensionSizes != null && sizes != null)
            {
                for (int i = 0; i < DimensionSizes.Length && i < sizes.Length; i++)
                {
                    sizes[i] = DimensionSizes[i];
                }
            }
            DimensionSizes = sizes;
        }

        /// <summary>
        /// Bound states owned by a FacilityModel compute their sizes. For a table, dimension 0 is
        /// the item count of its name store and dimension 1 the number of qualifying columns. For a
        /// list, dimension 0 is the row count of its repeat group in the given run space, which
        /// must then be non-null, and dimension 1 the number of qualifying child columns. Every
        /// other case reads DimensionSizes and throws ArgumentException for an index at or past its
        /// end.
        /// </summary>
        public uint GetDimensionSize(uint dimension, StateRunSpace runSpace)
        {
            if (GetBoundTable() != null && GetOwner() is FacilityModel)
            {
                if (dimension == 0u)
                {
                    return (uint)GetBoundTable().GetNameStore().GetItems().Count;
                }
                if (dimension == 1u)
                {
                    uint count = 0u;
                    // Counts with the same rule that SetBoundName used to accept the table.
                    GetBoundTable().GetScopeContext().ForEach(column =>
                    {
                        if (ColumnCountsForArraySize(column))
                        {
                            count++;
                        }
                    });
                    return count;
                }
            }
            if (GetBoundList() != null && GetOwner() is FacilityModel)
            {
                ElementRunSpace elementRunSpace = runSpace.GetRunSpace();
                if (dimension == 0u)
                {
                    return (uint)(elementRunSpace.Definition.propertyGroup[GetBoundList().GroupIndex] as RepeatGroup).GetRowCount(elementRunSpace, elementRunSpace as ObjectRunSpace, null);
                }
                if (dimension == 1u)
                {
                    return (uint)GetBoundList().ChildDefinitions.OfType<PropertyDefinition>().Where(column => ColumnCountsForArraySize(column)).Count();
                }
            }
            if (DimensionSizes == null || dimension >= DimensionSizes.Length)
            {
                throw new ArgumentException("Invalid dimension given");
            }
            return DimensionSizes[dimension];
        }

        /// <summary>The size of one dimension (as <see cref="GetDimensionSize"/>), under its short name.</summary>
        public uint A(uint dimension, StateRunSpace runSpace) => GetDimensionSize(dimension, runSpace);

        /// <summary>
        /// Ignored while bound, since bound sizes are computed. Otherwise the index must be in
        /// range, and sizes below MinimumDimensionSize are raised to it (1 becomes 2). The change
        /// is reported under the dimension's grid label, such as Rows.
        /// </summary>
        public void SetDimensionSize(uint dimension, uint size)
        {
            if (GetBoundTable() == null && GetBoundList() == null)
            {
                if (DimensionSizes == null || dimension >= DimensionSizes.Length)
                {
                    throw new ArgumentException("Invalid dimension given");
                }
                DimensionSizes[dimension] = Math.Max(size, MinimumDimensionSize);
                NotifyPropertyChanged(GetDimensionLabel(dimension));
            }
        }

        /// <summary>
        /// Decides which columns of a table or list count toward a bound size, and so whether it
        /// may be bound at all. By default only numeric columns count.
        /// </summary>
        internal virtual bool ColumnCountsForArraySize(PropertyDefinition column)
        {
            return column is NumericPropertyDefinition;
        }

        /// <summary>
        /// True when the collection's model is this exact context. The one exception is the first
        /// state of a TokenDefinition's collection, which is reported as not owned.
        /// </summary>
        public bool IsOwnedBy(PropertyGridContext context)
        {
            if (Owner != null && (object)Owner.Model == (object)context)
            {
                if (context is TokenDefinition && Owner.ItemAt(0) == this)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public virtual StateValueProperty CreateInstance(StateValueList context)
        {
            return new StateValueProperty(this, context);
        }

        #region Property grid

        /// <summary>
        /// Builds one grid item for the current value, typed by DataType. Its setters write
        /// NumericValue directly, skipping PropertyChanged and the model update. Booleans are
        /// stored as 1 or 0 and read as true for any non-zero value, DateTime states use
        /// initialDateTime, and an unknown data type throws InvalidOperationException.
        /// </summary>
        public virtual PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitionSet)
        {
            switch (DataType)
            {
                case NumericDataType.Real:
                    return new PropertyGridItem(StateName, ResourceStrings.GeneralCategory(), NumericValue, DefaultInitialValue, PropertyGridFeel.none, DisplayName, Description,
                        new GridPropertyBase<double>(() => NumericValue, value => NumericValue = value, null, null, null, null, null, null, null));
                case NumericDataType.Integer:
                    return new PropertyGridItem(StateName, ResourceStrings.GeneralCategory(), NumericValue, (int)DefaultInitialValue, PropertyGridFeel.none, DisplayName, Description,
                        new GridPropertyBase<int>(() => (int)NumericValue, value => NumericValue = value, null, null, null, null, null, null, null));
                case NumericDataType.Boolean:
                    return new PropertyGridItem(StateName, ResourceStrings.GeneralCategory(), NumericValue != 0d, false, PropertyGridFeel.none, DisplayName, Description,
                        new GridPropertyBase<bool>(() => NumericValue != 0d, value => NumericValue = value ? 1d : 0d, null, null, null, null, null, null, null));
                case NumericDataType.DateTime:
                    return new PropertyGridItem(StateName, ResourceStrings.GeneralCategory(), GetInitialDateTime(), null, PropertyGridFeel.dateTime, DisplayName, Description,
                        new GridPropertyBase<DateTime?>(() => GetInitialDateTime(), value => SetInitialDateTime(value), null, null, null, null, null, null, null));
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Does nothing in this class; subclasses can add items here.
        /// </summary>
        public virtual void AlternateGetGridItemProperties(PropertyDefinitionSet definitionSet, GridItemList items)
        {
        }

        public virtual string[] GetListValues()
        {
            return null;
        }

        /// <summary>
        /// Real, and any type not listed, uses the real-state name.
        /// </summary>
        public virtual string GetGridObjectClassName()
        {
            switch (DataType)
            {
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerStateName();
                case NumericDataType.Boolean:
                    return ResourceStrings.BooleanStateName();
                case NumericDataType.DateTime:
                    return ResourceStrings.DateTimeStateName();
                default:
                    return ResourceStrings.RealStateName();
            }
        }

        public virtual string GetGridObjectDescription()
        {
            switch (DataType)
            {
                case NumericDataType.Integer:
                    return ResourceStrings.IntegerStateDescription();
                case NumericDataType.Boolean:
                    return ResourceStrings.BooleanStateDescription();
                case NumericDataType.DateTime:
                    return ResourceStrings.DateTimeStateDescription();
                default:
                    return ResourceStrings.RealStateDescription();
            }
        }

        public virtual string GetGridObjectInstanceName()
        {
            return Name;
        }

        protected virtual bool SupportsDimensions
        {
            get { return true; }
        }

        /// <summary>
        /// Only Real and Integer states show units in this class. A DateTime state still converts
        /// as Time in GetConvertedValue.
        /// </summary>
        protected virtual bool SupportsUnitType
        {
            get { return DataType != NumericDataType.Boolean && !(DataType == NumericDataType.DateTime); }
        }

        /// <summary>
        /// Unit codes apply only to real states; the units grid item is read-only for all others.
        /// </summary>
        protected bool IsRealNumeric()
        {
            return DataType == NumericDataType.Real;
        }

        protected virtual bool SupportsDisplayFormat
        {
            get { return DataType == NumericDataType.Real; }
        }

        protected virtual int LastPropertyNumber
        {
            get { return -10; }
        }

        /// <summary>
        /// Builds the editing grid. Name, description and the public flag go under General.
        /// Dimensions, unit type, initial value, units, auto reset and display format go under
        /// Initial State, which starts expanded, and the unit type property goes under Advanced.
        /// Items keep the order they are added in until MoveSpecialPropertiesLast reorders them.
        /// </summary>
        public virtual GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext propertyBagDefinition)
        {
            PropertyGridItem generalCategory = items.GetCategory(ResourceStrings.GeneralCategory());
            PropertyGridItem initialCategory = items.GetCategory(ResourceStrings.InitialStateCategory());
            PropertyGridItem otherCategory = items.GetCategory(ResourceStrings.OtherCategory());
            PropertyGridItem advancedCategory = items.GetCategory(ResourceStrings.AdvancedCategory);
            generalCategory.SetExpanded(false);
            initialCategory.SetExpanded(true);
            otherCategory.SetExpanded(false);
            advancedCategory.SetExpanded(false);
            // The name item runs CanRenameTo as its validator before the Name setter is reached.
            items.Add(new PropertyGridItem(ResourceStrings.NameLabel(), generalCategory, Name, null, PropertyGridFeel.none, ResourceStrings.NameHelp(),
                new GridPropertyBase<string>(() => Name, value => Name = value, new PropertyValidator<string>(CanRenameTo), null, null, null, null, null, null)));
            items.Add(new PropertyGridItem(ResourceStrings.DescriptionLabel(), generalCategory, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.DescriptionHelp(),
                new GridPropertyBase<string>(() => Description, value => Description = value, null, null, null, null, null, null, null)));
            // Shown as Public, the inverse of the stored private flag, so each read and each write
            // flips the value.
            items.Add(new PropertyGridItem(ResourceStrings.PublicLabel(), generalCategory, !GetIsPrivate(), true, PropertyGridFeel.none, ResourceStrings.PublicHelp(),
                new GridPropertyBase<bool>(() => !GetIsPrivate(), value => SetIsPrivate(!value), () => new string[] { "True", "False" })));
            PropertyGridItem valueItem;
            if (SupportsDimensions)
            {
                // The dimensions item edits text through BoundNameProperty, which also supplies
                // the child items for either the sizes or the bound table.
                PropertyGridItem dimensionsItem = new PropertyGridItem(ResourceStrings.DimensionsLabel(), initialCategory, GetDimensionText(), ResourceStrings.DimensionsScalar(), PropertyGridFeel.editlist, ResourceStrings.DimensionsHelp(), new BoundNameProperty(this));
                dimensionsItem.SetExpanded(true);
                items.Add(dimensionsItem);
            }
            if (SupportsUnitType)
            {
                items.Add(new PropertyGridItem(ResourceStrings.UnitTypeLabel(), initialCategory, GetUnitType(), UnitType.Unspecified, PropertyGridFeel.none, ResourceStrings.UnitTypeHelp(),
                    new GridPropertyBase<UnitType>(() => GetUnitType(), value => SetUnitType(value), null, null, null, null, null, null, null)));
                // The unit type property item also receives GetUnitTypeError and a check that is
                // true while no unit type is chosen.
                items.Add(new PropertyGridItem(ResourceStrings.UnitTypePropertyLabel(), advancedCategory, GetUnitTypePropertyName(), string.Empty, PropertyGridFeel.none, ResourceStrings.UnitTypePropertyHelp(),
                    new GridPropertyBase<string>(() => GetUnitTypePropertyName(), value => SetUnitTypePropertyName(value), null, null, () => GetUnitTypeError(), () => GetUnitType() == UnitType.Unspecified, null, null, null)));
            }
            valueItem = null;
            // Each initial-value editor gets a check that is true only while the state has no
            // bound name. Integer reads truncate, so 2.7 shows as 2, and the boolean editor reads
            // true only for values above 0.
            switch (DataType)
            {
                case NumericDataType.Integer:
                    valueItem = new PropertyGridItem(ResourceStrings.InitialValueLabel(), initialCategory, (int)Value, 0, PropertyGridFeel.none, ResourceStrings.InitialValueHelp(),
                        new GridPropertyBase<int>(() => (int)Value, value => Value = value, null, null, null, () => GetBoundName() == null, null, null, null));
                    break;
                case NumericDataType.Boolean:
                    valueItem = new PropertyGridItem(ResourceStrings.InitialValueLabel(), initialCategory, Value > 0d, false, PropertyGridFeel.none, ResourceStrings.InitialValueHelp(),
                        new GridPropertyBase<bool>(() => Value > 0d, value => Value = value ? 1 : 0, null, null, null, () => GetBoundName() == null, null, null, null));
                    break;
                case NumericDataType.DateTime:
                    valueItem = new PropertyGridItem(ResourceStrings.InitialValueLabel(), initialCategory, GetInitialDateTime(), null, PropertyGridFeel.dateTime, ResourceStrings.InitialValueHelp(),
                        new GridPropertyBase<DateTime?>(() => GetInitialDateTime(), value => SetInitialDateTime(value), null, null, null, () => GetBoundName() == null, null, null, null));
                    break;
                default:
                    valueItem = new PropertyGridItem(ResourceStrings.InitialValueLabel(), initialCategory, Value, 0d, PropertyGridFeel.none, ResourceStrings.InitialValueHelp(),
                        new GridPropertyBase<double>(() => Value, value => Value = value, null, null, null, () => GetBoundName() == null, null, null, null));
                    break;
            }
            items.Add(valueItem);
            if (SupportsUnitType)
            {
                // Offers the unit names for the current unit type, with the default unit's name as
                // the default. The item is read-only unless the state is Real and is linked to the
                // initial value item.
                PropertyGridItem unitsItem = new PropertyGridItem("Units", initialCategory, GetUnitsString(), Csv.UnitConverter.GetUnitName(GetUnitType(), GetDefaultUnitCode()), PropertyGridFeel.list, "Units for the value",
                    new GridPropertyBase<string>(() => GetUnitsString(), value => SetUnitsFromString(value), null, () => GetUnitsChoices(), null, () => GetUnitType() != UnitType.Unspecified, null, null, null));
                unitsItem.SetReadOnly(!IsRealNumeric());
                unitsItem.SetLinkedItem(valueItem);
                items.Add(unitsItem);
            }
            // Writes the field rather than a setter, so toggling auto reset raises no
            // PropertyChanged and does not mark the model modified.
            items.Add(new PropertyGridItem(ResourceStrings.AutoResetLabel(), initialCategory, AutoResetWhenStatisticsCleared, false, PropertyGridFeel.none, ResourceStrings.AutoResetHelp(),
                new GridPropertyBase<bool>(() => AutoResetWhenStatisticsCleared, value => autoResetWhenStatisticsCleared = value, null, null, null, null, null, null, null)));
            if (SupportsDisplayFormat)
            {
                items.Add(new PropertyGridItem(ResourceStrings.DisplayFormatLabel(), initialCategory, GetDisplayFormat(), "", PropertyGridFeel.edit, ResourceStrings.DisplayFormatHelp(),
                    new GridPropertyBase<string>(() => GetDisplayFormat(), value => SetDisplayFormat(value), null, null, null, null, null, null, null)));
            }
            return items;
        }

        /// <summary>
        /// Moves the auto reset item and then the display format item to the end, so display format
        /// ends up last; items not in the list are left alone. Subclasses can call this after
        /// adding their own items.
        /// </summary>
        protected void MoveSpecialPropertiesLast(GridItemList items, PropertyGridContext propertyBagDefinition)
        {
            PropertyGridItem autoResetItem = items.Find(item => NameComparer.IsSameName(item.Name, ResourceStrings.AutoResetLabel()));
            if (autoResetItem != null)
            {
                items.Remove(autoResetItem);
                items.Add(autoResetItem);
            }
            PropertyGridItem displayFormatItem = items.Find(item => NameComparer.IsSameName(item.Name, ResourceStrings.DisplayFormatLabel()));
            if (displayFormatItem != null)
            {
                items.Remove(displayFormatItem);
                items.Add(displayFormatItem);
            }
        }

        #endregion

        public DateTime? GetInitialDateTime()
        {
            return initialDateTime;
        }

        /// <summary>
        /// Stores the date without PropertyChanged or a model update.
        /// </summary>
        public void SetInitialDateTime(DateTime? value)
        {
            initialDateTime = value;
        }

        /// <summary>
        /// Index 0 is labelled Rows and 1 Columns. Later indices use the numbered format with a
        /// one-based number, so index 2 shows as dimension 3.
        /// </summary>
        private static string GetDimensionLabel(uint index)
        {
            string label = string.Format(ResourceStrings.DimensionSizeFormat(), index + 1u);
            switch (index)
            {
                case 0:
                    label = ResourceStrings.RowsLabel();
                    break;
                case 1:
                    label = ResourceStrings.ColumnsLabel();
                    break;
            }
            return label;
        }

        /// <summary>
        /// The model element owning the collection, or null when the state is in no collection.
        /// </summary>
        internal ElementDefinitionBase GetOwner()
        {
            if (Owner != null)
            {
                return Owner.Model;
            }
            return null;
        }

        /// <summary>
        /// True for a state that is a column of a table definition.
        /// </summary>
        protected internal bool HasProjectContainerOwner()
        {
            return Owner != null && Owner.Model is TableStateDefinition;
        }

        /// <summary>
        /// The parent table of a table-column state. Null for any other state, or when the chain to
        /// the table ends early.
        /// </summary>
        public Table2 GetContainingTable()
        {
            TableStateDefinition tableState = Owner?.Model as TableStateDefinition;
            if (tableState != null)
            {
                return tableState.Table()?.GetParentTable();
            }
            return null;
        }

        public virtual bool AllowKeepTableValuesBetweenRuns
        {
            get { return true; }
        }

        /// <summary>
        /// Raises PropertyChanged if there are subscribers and then marks an owning FacilityModel
        /// modified; states with other owners only raise the event.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            FacilityModel facility = GetOwner() as FacilityModel;
            if (facility != null)
            {
                facility.Update(FacilityModel.ChangeKind.Modified);
            }
        }

        /// <summary>
        /// Column type for tables: nullable DateTime, so an unset initial date fits; then bool and
        /// int; and double for everything else.
        /// </summary>
        public virtual Type TableType
        {
            get
            {
                if (DataType == NumericDataType.DateTime)
                {
                    return typeof(DateTime?);
                }
                if (DataType == NumericDataType.Boolean)
                {
                    return typeof(bool);
                }
                if (DataType == NumericDataType.Integer)
                {
                    return typeof(int);
                }
                return typeof(double);
            }
        }

        /// <summary>
        /// Same as TableType unless a subclass overrides it.
        /// </summary>
        public virtual Type ExportTableType
        {
            get { return TableType; }
        }

        public virtual App.Expressions3.TextPair[] Parameters
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the index of the parameter which matches the specified name,
        /// or -1 when there is no parameter with that name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetParameterIndex(string name)
        {
            // With no Parameters the result is -1, which is also the index GetUnitTypeForParameter
            // treats as the state itself.
            if (Parameters != null)
            {
                int index = 0;
                foreach (string parameterName in Parameters.Select(parameter => parameter.Name))
                {
                    if (NameComparer.IsSameName(name, parameterName))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        internal virtual bool ParameterIsReadOnly(int parameterIndex)
        {
            return false;
        }

        /// <summary>
        /// Notifies this object that it has been inserted into a model, so that it can
        /// link itself to the new model.
        /// </summary>
        public virtual void NotifyStateInserted()
        {
        }

        /// <summary>
        /// Notifies this object that it has been removed from a model so that it can
        /// unlink itself from the model
        /// </summary>
        public virtual void NotifyStateRemoved()
        {
        }

        public virtual ListType? TableColumnListType
        {
            get { return null; }
        }

        /// <summary>
        /// Expression indices are one-based, so 1 becomes 0. An index of 0 becomes -1, which as a
        /// uint lies far past any size and fails the range checks.
        /// </summary>
        private int ToZeroBased(int index)
        {
            return index - 1;
        }

        /// <summary>The flat position of an index (as <see cref="GetFlatIndex"/>), under its short name.</summary>
        public int A(uint[] index, StateRunSpace runSpace) => GetFlatIndex(index, runSpace);

        /// <summary>
        /// Converts one-based indices into a flat row-major position, with the last dimension
        /// varying fastest. The index array's length must equal the dimension count, and a scalar
        /// with an empty array gets -1. With sizes [3,4] and indices [2,3], the last dimension
        /// contributes 2 at stride 1 and the first adds 1 at stride 4, giving 6.
        /// </summary>
        public int GetFlatIndex(uint[] index, StateRunSpace runSpace)
        {
            if (index.Length != GetDimensions())
            {
                throw new IndexOutOfRangeException("Bad index into state array");
            }
            if (GetDimensions() > 0u)
            {
                if (GetDimensions() == 1u)
                {
                    int i1 = ToZeroBased((int)index[0]);
                    // The uint cast makes negative positions fail the same size check as positions
                    // that are too large.
                    if ((uint)i1 >= GetDimensionSize(0u, runSpace))
                    {
                        throw new IndexOutOfRangeException("Bad index into state array");
                    }
                    return i1;
                }
                // Walks the dimensions from last to first, multiplying the stride by each size
                // after that size has been used.
                uint i = 0u, strideSize = 1u;
                for (int dim = (int)GetDimensions() - 1; dim >= 0; dim--)
                {
                    uint dimSize = GetDimensionSize((uint)dim, runSpace);
                    uint idim = (uint)ToZeroBased((int)index[dim]);
                    if (idim >= dimSize)
                    {
                        throw new IndexOutOfRangeException("Bad index into state array");
                    }
                    i += idim * strideSize;
                    strideSize *= dimSize;
                }
                return (int)i;
            }
            return -1;
        }

        /// <summary>
        /// Creates a string of the form "[i_0,i_1,… i_n-1]", where n is the number of dimensions
        /// and each index is converted to one-based (index+1).
        /// </summary>
        /// <param name="index"> The flat index into the state array </param>
        /// <param name="runSpace"></param>
        /// <returns> See description above </returns>
        public string FormatIndices(StateRunSpace.ArrayIndex index, StateRunSpace runSpace)
        {
            // Reverses GetFlatIndex: the first loop multiplies all sizes, and the second divides
            // that product back down to split off each index. With sizes [3,4] and flat 6, the
            // product is 12. Dimension 0 has stride 4, giving 1 with remainder 2, and dimension 1
            // has stride 1, giving 2, so the text is "[2,3]". A scalar gives "[]".
            string result = string.Empty;

            uint strideProduct = 1u, offset = (uint)index.Index;
            for (int i = (int)GetDimensions() - 1; i >= 0; i--)
            {
                uint ii = GetDimensionSize((uint)i, runSpace);
                strideProduct *= ii;
            }

            result += "[";
            for (int i = 0; i < GetDimensions(); i++)
            {
                uint ii = GetDimensionSize((uint)i, runSpace);
                strideProduct /= ii;
                uint stateVectorIndex = offset / strideProduct;
                offset %= strideProduct;

                result += (stateVectorIndex + 1u).ToString();
                if (i != GetDimensions() - 1u)
                {
                    result += ",";
                }
            }
            result += "]";

            return result;
        }

        #region Built-in functions

        /// <summary>
        /// Get the expression functions for this state variable.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyDictionary<string, FunctionInfo> GetBuiltInFunctions(ModelContext context = null)
        {
            // Functions are cached per runtime type, so each subclass gets its own set. Without a
            // context, the owner's model context is used, which needs an owner.
            return GetCachedFunctions(GetType(), context ?? GetDefaultContext());
        }

        /// <summary>
        /// Scans public static methods, including inherited ones, and turns each method carrying a
        /// StateFunctionAttributeBase into a FunctionInfo keyed case-insensitively by its name. A
        /// return type other than ExpressionValue or double throws ApplicationException. Two names
        /// that differ only by case, such as Foo and foo, throw InvalidOperationException.
        /// </summary>
        private static ReadOnlyDictionary<string, FunctionInfo> BuildBuiltInFunctions(Type type, ModelContext context)
        {
            Dictionary<string, FunctionInfo> functions = new Dictionary<string, FunctionInfo>(StringComparer.InvariantCultureIgnoreCase);
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                object[] attrs = method.GetCustomAttributes(false); //get the custom attributes

                if (attrs.Length == 0) //this function has no custom attributes then move on.
                {
                    continue;
                }

                FunctionInfo function = FunctionInfo.Empty;
                // When one method carries several matching attributes, later ones overwrite the
                // name, description and flags set by earlier ones.
                for (int i = 0; i < attrs.Length; ++i) //loop over custom attributes
                {
                    if (attrs[i] is StateFunctionAttributeBase)
                    {
                        StateFunctionAttributeBase attr = attrs[i] as StateFunctionAttributeBase;

                        function.FullName = attr.Name != null ? attr.Name : method.Name;
                        function.Method = method;

                        // Functions with declared arguments become a Constraint that takes the run
                        // space and the arguments; those without become a Handler that takes only
                        // the run space. A double result is wrapped in an ExpressionValue in both
                        // cases, and Delegate.CreateDelegate throws when the signature does not
                        // fit the delegate.
                        if (attr.Arguments != null)
                        {
                            function.Arguments = attr.Arguments;

                            if (method.ReturnType == typeof(ExpressionValue))
                            {
                                function.Constraint = (ContextEvaluator)Delegate.CreateDelegate(typeof(ContextEvaluator), method);
                            }
                            else if (method.ReturnType == typeof(double))
                            {
                                var evaluator = (ContextNumericEvaluator)Delegate.CreateDelegate(typeof(ContextNumericEvaluator), method);
                                function.Constraint = (runSpace, args) => new ExpressionValue(evaluator(runSpace, args));
                            }
                            else
                            {
                                throw new ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", method.DeclaringType.Name, function.FullName));
                            }
                        }
                        else
                        {
                            if (method.ReturnType == typeof(ExpressionValue))
                            {
                                function.Handler = (ContextGetter)Delegate.CreateDelegate(typeof(ContextGetter), method);
                            }
                            else if (method.ReturnType == typeof(double))
                            {
                                var getter = (ContextNumericGetter)Delegate.CreateDelegate(typeof(ContextNumericGetter), method);
                                function.Handler = runSpace => new ExpressionValue(getter(runSpace));
                            }
                            else
                            {
                                throw new ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", method.DeclaringType.Name, function.FullName));
                            }
                        }

                        // The localized description is tried first; a blank result falls back to
                        // the attribute's own text.
                        if (attr.LocalizedDescriptionResourceManager != null)
                        {
                            function.Description = attr.LocalizedDescriptionResourceManager.GetString(FunctionLookup.GetDescriptionKey(method.DeclaringType, function.FullName, context));
                        }

                        if (string.IsNullOrWhiteSpace(function.Description))
                        {
                            function.Description = attr.Description;
                        }

                        function.IsStatistic = attr.IsStatisticFunction;
                        function.Units = attr.UnitType;
                        // A function returning an element reference is marked special and pointed
                        // at the known definition whose type exactly equals the attribute's type.
                        if (attr.ElementReferenceReturnType != null)
                        {
                            function.IsSpecial = true;
                            FunctionSource source = new FunctionSource();
                            source.SetStateType(attr.ElementReferenceReturnType);
                            source.SetDefinition(ElementDefinitionBase.GetAllDefinitions(context).Find(definition => definition.GetType() == attr.ElementReferenceReturnType));
                            function.StateReference = source;
                        }
                    }
                }
                // Only functions with a non-empty name are added.
                if (!string.IsNullOrEmpty(function.FullName))
                {
                    if (functions.ContainsKey(function.FullName))
                    {
                        throw new InvalidOperationException(string.Format("Class '{0}': Found more than one built-in function named '{1}'.", method.DeclaringType.Name, function.FullName));
                    }
                    functions[function.FullName] = function;
                }
            }
            return new ReadOnlyDictionary<string, FunctionInfo>(functions);
        }

        private static ReadOnlyDictionary<string, FunctionInfo> GetCachedFunctions(Type type, ModelContext context)
        {
            // The per-context dictionary is fetched or created through GetOrAdd. The lock covers
            // both the lookup and the build, so within one dictionary each type is built at most
            // once, even with concurrent callers.
            Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>> functionsByType = context.GetOrAdd(ModelContext.ModelKeys.BuiltInFunctions, functionCacheFactory);
            lock (functionsByType)
            {
                ReadOnlyDictionary<string, FunctionInfo> functions;
                if (!functionsByType.TryGetValue(type, out functions))
                {
                    functions = BuildBuiltInFunctions(type, context);
                    functionsByType[type] = functions;
                }
                return functions;
            }
        }

        /// <summary>
        /// Public and static, so the reflection scan visits it; its ExpressionValue return type
        /// needs no wrapping.
        /// </summary>
        [StateFunction("InitialValue")]
        public static ExpressionValue InitialValue(StateRunSpace runSpace)
        {
            return runSpace.InitialValue;
        }

        #endregion

        /// <summary>
        /// DateTime states never count as statistics; any other state counts exactly when auto
        /// reset is on.
        /// </summary>
        public bool IsStatisticState()
        {
            return DataType != NumericDataType.DateTime && autoResetWhenStatisticsCleared;
        }

        //returns true if the state contains statistic variables or functions
        public virtual bool HasStatisticVariablesOrFunctions
        {
            // True when FunctionLookup reports at least one name for this state under the given
            // flags.
            get
            {
                return FunctionLookup.GetStateFunctionNames(this, null, true, false, true, true, true, true, null).Count > 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Grid object

        /// <summary>
        /// These members describe the state in object lists: the item is the state itself, the
        /// group is the states group, and the type is its class name.
        /// </summary>
        public object Item
        {
            get { return this; }
        }

        public string Group
        {
            get { return ResourceStrings.StatesGroup(); }
        }

        public int GroupImportance
        {
            get { return 0; }
        }

        public string ObjectType
        {
            get { return GetGridObjectClassName(); }
        }

        public string Category
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Icon index chosen by data type; Real and any other type use 0.
        /// </summary>
        public virtual int IconIndex
        {
            get
            {
                if (DataType == NumericDataType.DateTime)
                {
                    return 10;
                }
                if (DataType == NumericDataType.Integer)
                {
                    return 12;
                }
                if (DataType == NumericDataType.Boolean)
                {
                    return 13;
                }
                return 0;
            }
        }

        public Image Icon
        {
            get { return null; }
        }

        public int StateIconIndex
        {
            get { return 0; }
        }

        public string Summary
        {
            get { return null; }
        }

        /// <summary>
        /// Goes through the Name setter, so notifications and the owner's rename handling run, but
        /// CanRenameTo is not checked here.
        /// </summary>
        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Determines whether this element can be given a new name.
        /// </summary>
        /// <param name="name">Proposed new name.</param>
        /// <param name="reason">If element cannot be renamed, explains why.</param>
        /// <returns>True if element can be given the new name; False otherwise.</returns>
        public bool CanRenameTo(string name, ref string reason)
        {
            // Name syntax is checked first. A name equal to the current one under NameComparer is
            // then accepted without further checks, so a state never clashes with itself.
            if (!NameValidator.TryValidateName(name, ref reason))
            {
                return false;
            }

            if (!NameComparer.IsSameName(Name, name)) // not the same name
            {
                // A table-column state is checked against its table and any other state against
                // its owner. A FacilityModel owner also checks the name at facility level.
                TableStateDefinition tableState = Owner?.Model as TableStateDefinition;
                if (tableState != null)
                {
                    if (!tableState.Table().IsValidIdentifier(name, ref reason))
                    {
                        return false;
                    }
                }
                else if (GetOwner() != null && !GetOwner().IsValidIdentifier(name, ref reason))
                {
                    return false;
                }

                FacilityModel facility = null;
                if (Owner != null)
                {
                    facility = Owner.Model as FacilityModel;
                }
                if (facility != null && !facility.TryValidateName(name, ref reason))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Auto complete

        /// <summary>
        /// Drops everything from the first parenthesis, so "Foo(1)" is looked up as "Foo". The
        /// first built-in function with that name decides the result: a special function gets an
        /// ExpressionObjectProvider, each listed reference result type gets its shared provider,
        /// and any other result gives null without consulting parameters. Parameters are tried only
        /// when no function matches.
        /// </summary>
        public virtual IAutoCompleteSource GetAutoCompleteObject(string item, AutoCompleteOptions options, FacilityModel objectImplementing)
        {
            string simpleItemName = item.Contains("(") ? item.Substring(0, item.IndexOf("(")) : item;

            foreach (string functionName in FunctionLookup.GetStateFunctionNameCollection(this, null, true, true, true, true, true, true))
            {
                if (NameComparer.IsSameName(simpleItemName, functionName))
                {
                    FunctionInfo function = FunctionLookup.GetStateFunctionInfo(this, simpleItemName, null);
                    if (function.IsSpecial)
                    {
                        return new ExpressionObjectProvider(function);
                    }
                    if (function.ResultType == ExpressionResultType.Location)
                    {
                        return LocationProvider.GetInstance();
                    }
                    if (function.ResultType == ExpressionResultType.ScheduleReference)
                    {
                        return DateTimeFunctionsProvider.GetInstance();
                    }
                    if (function.ResultType == ExpressionResultType.TaskReference)
                    {
                        return TaskAutoCompleteProvider.GetInstance();
                    }
                    if (function.ResultType == ExpressionResultType.StockReplenishmentOrderReference)
                    {
                        return StockTransferProvider.GetInstance();
                    }
                    if (function.ResultType == ExpressionResultType.StockRequirementReference)
                    {
                        return StockRequirementProvider.GetInstance();
                    }
                    if (function.ResultType == ExpressionResultType.StorageStockReservationReference)
                    {
                        return StorageStockProvider.GetInstance();
                    }
                    return null;
                }
            }

            if (Parameters != null)
            {
                IAutoCompleteSource ownerObject = new StateParameterProvider(this).GetAutoCompleteObject(item, options, objectImplementing);
                if (ownerObject != null)
                {
                    return ownerObject;
                }
            }

            return null;
        }

        public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel objectImplementing)
        {
            // Each built-in function becomes a choice marked as built-in. Choices for special
            // functions and the listed reference result types are flagged as having members.
            foreach (string functionName in FunctionLookup.GetStateFunctionNameCollection(this, null, true, !options.HasFlag(AutoCompleteOptions.Member10), options.HasFlag(AutoCompleteOptions.Member9), true, true, true))
            {
                FunctionInfo function = FunctionLookup.GetStateFunctionInfo(this, functionName, null);
                AutoCompleteChoice choice = new AutoCompleteChoice(function.GetDisplayName(), function.GetChoiceType(), function.GetIconIndex(), function.Description, null);
                choice.SetIsBuiltIn(true);
                choice.SetHasMembers(function.IsSpecial || function.ResultType == ExpressionResultType.Location || function.ResultType == ExpressionResultType.ScheduleReference || function.ResultType == ExpressionResultType.TaskReference || function.ResultType == ExpressionResultType.StockRequirementReference || function.ResultType == ExpressionResultType.StorageStockReservationReference || function.ResultType == ExpressionResultType.InventoryStockReservationReference);
                choices.Add(choice);
            }

            // Parameters and the table helpers are left out when the options include Member10.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                //add the parameters of a distribution
                if (Parameters != null)
                {
                    new StateParameterProvider(this).GetAutoCompleteChoices(choices, options, objectImplementing);
                }
                // Table-column states also offer RandomValue, RandomRow when
                // SupportsRandomFunctions holds, and RowForKey only when this state is its table's
                // key column.
                if (HasProjectContainerOwner())
                {
                    if (SupportsRandomFunctions())
                    {
                        AutoCompleteChoice randomRow = new AutoCompleteChoice(PropertyNames.RandomRowName, AutoCompleteChoiceType.Function, 2, ResourceStrings.RandomRowHelp(), "RandomRow[( stream )]");
                        randomRow.SetIsBuiltIn(true);
                        choices.Add(randomRow);
                    }
                    AutoCompleteChoice randomValue = new AutoCompleteChoice(PropertyNames.RandomValueName, AutoCompleteChoiceType.Function, 2, ResourceStrings.RandomValueHelp(), "RandomValue[( stream )]");
                    randomValue.SetIsBuiltIn(true);
                    choices.Add(randomValue);
                    if (!GetContainingTable().GetScopeContext().HasNoKey() && (object)GetContainingTable().GetScopeContext().GetKeyColumn() == this)
                    {
                        AutoCompleteChoice rowForKey = new AutoCompleteChoice(PropertyNames.RowForKeyName + "( key )", AutoCompleteChoiceType.Function, 2, ResourceStrings.RowForKeyHelp(), null);
                        rowForKey.SetIsBuiltIn(true);
                        choices.Add(rowForKey);
                    }
                }
            }
        }

        /// <summary>
        /// Exact type check, so subclasses never qualify; among plain states, Boolean is excluded.
        /// </summary>
        public bool SupportsRandomFunctions()
        {
            return GetType() == typeof(StateVariable2) && (DataType == NumericDataType.Integer
                || DataType == NumericDataType.Real || DataType == NumericDataType.DateTime);
        }

        /// <summary>
        /// Statistic states are offered as statistic variables and all others as plain state
        /// variables.
        /// </summary>
        public AutoCompleteChoiceType GetAutoCompleteChoiceType()
        {
            if (IsStatisticState())
            {
                return AutoCompleteChoiceType.StatisticVariable;
            }
            return AutoCompleteChoiceType.StateVariable;
        }

        public ColorIndex GetAutoCompleteCategory()
        {
            if (IsStatisticState())
            {
                return ColorIndex.Member44;
            }
            return ColorIndex.Member1;
        }

        #endregion

        #region Parent object changes

        /// <summary>
        /// Indirect changes re-resolve both the binding and the unit type property; other kinds
        /// re-resolve only the ones currently in error. Passing the current name back in picks up a
        /// renamed target, since GetBoundName and GetUnitTypePropertyName return the resolved
        /// object's current name.
        /// </summary>
        public virtual void Refresh(ReferenceKind kind)
        {
            if (kind == ReferenceKind.Indirect || GetBoundNameError() != null)
            {
                SetBoundName(GetBoundName());
            }

            if (kind == ReferenceKind.Indirect || GetUnitTypeError() != null)
            {
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }
        }

        /// <summary>
        /// Any change to the unit type column re-resolves it by name. If the name no longer
        /// matches, the column becomes null and GetUnitTypeError reports it.
        /// </summary>
        public virtual void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind changeType)
        {
            if (unitTypeColumn == property)
            {
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }

            // Renaming the bound list, or a property in a group whose definition is the bound
            // list, rebinds by the current name. This also re-checks that a qualifying column
            // remains.
            if (GetBoundList() == property && changeType == ChangeKind.Renamed)
            {
                SetBoundName(GetBoundName());
            }

            if (GetBoundList() != null)
            {
                if ((object)GetBoundList() == (object)property.OwnerGroup?.Definition && changeType == ChangeKind.Renamed)
                {
                    SetBoundName(GetBoundName());
                }
            }
        }

        /// <summary>
        /// This and the following empty handlers ignore the change in this class; subclasses
        /// override the ones that affect them.
        /// </summary>
        public virtual void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectMemberElementChange(Element memberElement, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectListChange(ListDefinition list, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind changeType)
        {
        }

        /// <summary>
        /// A renamed bound table triggers a rebind under its new name.
        /// </summary>
        public virtual void UpdateForParentObjectTableChange(Table2 tableChanged, ChangeKind changeType)
        {
            if (GetBoundTable() == tableChanged && changeType == ChangeKind.Renamed)
            {
                SetBoundName(GetBoundName());
            }
        }

        public virtual void UpdateForParentObjectTableColumnChange(Table2 parent, PropertyDefinition child, ChangeKind changeType)
        {
            // Renaming any column of the bound table rebinds and so re-applies the column rule.
            if (GetBoundTable() == parent && changeType == ChangeKind.Renamed)
            {
                SetBoundName(GetBoundName());
            }
        }

        public virtual void UpdateForParentObjectTableKeyChange(Table2 parent, TableRow row, PropertyInstance key, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectWorkScheduleChange(WorkSchedule workSchedule, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 changeoverMatrix, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetwork, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentObjectInputParameterChange(InputParameter2 inputParameter, ChangeKind changeType)
        {
        }

        public virtual void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
        }

        public virtual void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        #endregion

        #region Xml

        /// <summary>
        /// Subclass hooks: WriteXml calls this after all base attributes, and calls WriteXmlBody
        /// just before closing the element.
        /// </summary>
        protected virtual void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context)
        {
        }

        protected virtual void WriteXmlBody(XmlWriter writer)
        {
        }

        /// <summary>
        /// Subclasses return false to leave InitialValue and its units out of the XML.
        /// </summary>
        protected virtual bool WriteOutValueInXml
        {
            get { return true; }
        }

        /// <summary>
        /// Writes one element named by GetXmlElementName with the base attributes, then the
        /// subclass attributes and body.
        /// </summary>
        public void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement(GetXmlElementName());
            XmlHelper.WriteAttribute(writer, "Name", Name);
            // Uses the field, not DisplayName, so the fallback to the state name is never saved as
            // a display name.
            XmlHelper.WriteAttributeIfNotNull(writer, "DisplayName", displayName);
            XmlHelper.WriteAttributeIfNotNull(writer, "CategoryName", CategoryName);
            XmlHelper.WriteAttributeIfNotNull(writer, "Description", Description);
            if (!string.IsNullOrWhiteSpace(GetUnitTypePropertyName()))
            {
                XmlHelper.WriteAttributeIfNotNull(writer, "UnitTypePropertyName", GetUnitTypePropertyName());
            }
            if (WriteOutValueInXml)
            {
                // DateTime states write InitialValue only when a date is set. Other states write
                // the double with DefaultInitialValue as the default, plus InitialValueUnits for
                // Real states that have a unit type.
                if (DataType == NumericDataType.DateTime)
                {
                    if (GetInitialDateTime().HasValue)
                        XmlHelper.WriteDateTimeAttribute(writer, "InitialValue", GetInitialDateTime().Value);
                }
                else
                {
                    XmlHelper.WriteDoubleAttribute(writer, "InitialValue", Value, DefaultInitialValue);
                    if (SupportsUnitType && IsRealNumeric() && GetUnitType() != UnitType.Unspecified)
                    {
                        XmlHelper.WriteAttribute(writer, "InitialValueUnits", GetUnitsString());
                    }
                }
            }
            XmlHelper.WriteBoolAttribute(writer, "AutoResetWhenStatisticsCleared", AutoResetWhenStatisticsCleared);
            if (SupportsDisplayFormat)
            {
                XmlHelper.WriteAttributeIfNotNull(writer, "DisplayFormat", GetDisplayFormat());
            }
            if (GetIsReadOnly())
            {
                XmlHelper.WriteAttribute(writer, "ReadOnly", "True");
            }

            if (GetIsPrivate())
            {
                XmlHelper.WriteAttribute(writer, "Private", "True");
            }

            // An empty or null bound name writes the sizes, so a 3 by 4 matrix gives
            // Dimensions="3,4" and a scalar writes nothing. Any other bound name writes BoundTable
            // instead.
            if (SupportsDimensions)
            {
                if (string.IsNullOrEmpty(GetBoundName()))
                {
                    if (GetDimensions() != 0u)
                    {
                        List<uint> sizes = new List<uint>();
                        for (uint i = 0u; i < GetDimensions(); i++)
                        {
                            sizes.Add(GetDimensionSize(i, null));
                        }
                        string s = string.Join(",", sizes.ConvertAll<string>(x => x.ToString()).ToArray());
                        XmlHelper.WriteAttribute(writer, "Dimensions", s);
                    }
                }
                else
                {
                    XmlHelper.WriteAttribute(writer, "BoundTable", GetBoundName());
                }
            }
            // In this class DateTime states write no UnitType, because SupportsUnitType is false
            // for them.
            if (SupportsUnitType && GetUnitType() != UnitType.Unspecified)
            {
                XmlHelper.WriteAttribute(writer, "UnitType", GetUnitType().ToString());
            }
            WriteXmlAttributes(writer, context);
            WriteXmlBody(writer);
            writer.WriteEndElement();
        }

        protected virtual void ReadXmlAttributes(XmlReader reader, LoadContext context)
        {
        }

        protected virtual bool ReadXmlBody(XmlReader reader)
        {
            return false;
        }

        /// <summary>
        /// Reads the attributes in a fixed order that later steps depend on. Where a branch tests
        /// for an attribute, an absent attribute leaves the current value alone.
        /// </summary>
        public void ReadXml(XmlReader reader, LoadContext context)
        {
            XmlHelper.ReadIfMatchingElement(
                reader,
                reader.Name,
                new XmlHelper.ElementReadAction(element =>
                {
                    string tempName = element.GetAttribute("Name");
                    // A different, non-empty name replaces the current one. When only new objects
                    // are created and there is an owner, it is first made unique among the owner's
                    // names. This is how the temporary name from ReadState gets replaced.
                    if (!string.IsNullOrEmpty(tempName) && !NameComparer.IsSameName(Name, tempName)) // Not empty and Not same name.
                    {
                        if (context.GetFormat() == LoadContext.ExperimentFormat.CreateOnlyNewObjects && GetOwner() != null)
                        {
                            Name = GetOwner().GetUniqueName(tempName, false);
                        }
                        else
                        {
                            Name = tempName;
                        }
                    }

                    XmlHelper.ReadStringAttribute(
                        element, "DisplayName", temp => displayName = temp);
                    XmlHelper.ReadStringAttribute(
                        element, "CategoryName", temp => CategoryName = temp);
                    XmlHelper.ReadStringAttribute(
                        element, "Description", temp => Description = temp);
                    XmlHelper.ReadStringAttribute(
                        element, "UnitTypePropertyName", temp => SetUnitTypePropertyName(temp));
                    // Both readers are offered the same InitialValue attribute, because the writer
                    // uses that one name for doubles and for dates.
                    XmlHelper.ReadDoubleAttribute(
                        element, "InitialValue", temp => Value = temp);
                    XmlHelper.ReadDateTimeAttribute(
                        element, "InitialValue", temp => SetInitialDateTime(temp));
                    XmlHelper.ReadBoolAttribute(
                        element, "AutoResetWhenStatisticsCleared", temp => autoResetWhenStatisticsCleared = temp);

                    if (SupportsDisplayFormat)
                    {
                        XmlHelper.ReadStringAttribute(
                            element, "DisplayFormat", temp => SetDisplayFormat(temp));
                    }

                    // Only a "True" value changes these flags; when the attribute is absent, the
                    // state keeps its current flags.
                    if (NameComparer.IsMatch(element.GetAttribute("ReadOnly"), "True"))
                    {
                        SetReadOnly(true);
                    }

                    if (NameComparer.IsMatch(element.GetAttribute("Private"), "True"))
                    {
                        SetIsPrivate(true);
                    }

                    if (SupportsDimensions)
                    {
                        // Sets the count from the number of entries and then each size. Unparsable
                        // entries keep DefaultDimensionSize and small sizes are raised to the
                        // minimum, so "3,x,1" gives three dimensions sized [3,2,2].
                        string dimensionsText = element.GetAttribute("Dimensions");

                        if (!string.IsNullOrEmpty(dimensionsText))
                        {
                            string[] sizes = dimensionsText.Split(',');
                            if (sizes.Length > 0)
                            {
                                SetDimensions((uint)sizes.Length);
                                for (int i = 0; i < sizes.Length; i++)
                                {
                                    uint sz = 0;
                                    if (uint.TryParse(sizes[i], out sz))
                                    {
                                        SetDimensionSize((uint)i, sz);
                                    }
                                }
                            }
                        }
                        // Read after the sizes, so a binding overrides them and sets two
                        // dimensions.
                        string tableName = element.GetAttribute("BoundTable");
                        if (!string.IsNullOrEmpty(tableName))
                        {
                            SetBoundName(tableName);
                        }
                    }
                    if (SupportsUnitType)
                    {
                        // Assigned to the field rather than through SetUnitType, so the unit code
                        // is not reset. It must come before InitialValueUnits, whose name is
                        // looked up under this unit type.
                        XmlHelper.ReadEnumAttribute<UnitType>(element, "UnitType", temp => unitType = temp);
                        string initialValueUnits = element.GetAttribute("InitialValueUnits");
                        if (!string.IsNullOrEmpty(initialValueUnits))
                        {
                            SetUnitsFromString(initialValueUnits);
                        }
                    }
                    ReadXmlAttributes(element, context);
                }),
                new XmlHelper.ElementHandler(element => ReadXmlBody(element)));
        }

        /// <summary>
        /// Get this object's xml name
        /// </summary>
        /// <returns></returns>
        public string GetXmlElementName()
        {
            // Plain states use a per-type element name for Integer, Boolean and DateTime. A Real
            // one falls through to the registry, whose first StateVariable2 entry is
            // DiscreteState. Subclasses are matched by exact type; unregistered queue subclasses
            // get QueueState and anything else gets null.
            if (GetType() == typeof(StateVariable2))
            {
                switch (DataType)
                {
                    // To preserve forward compatability we are preserving integer and boolean state types.
                    case NumericDataType.Integer:
                        return "IntegerState";
                    case NumericDataType.Boolean:
                        return "BooleanState";
                    case NumericDataType.DateTime:
                        return "DateTimeState";
                }
            }

            Type type = GetType();
            foreach (StateRegistration registration in StateRegistry)
            {
                if (registration.StateType == type)
                {
                    return registration.XmlName;
                }
            }

            if (type.IsSubclassOf(typeof(QueueDefinitionBase)))
            {
                return "QueueState";
            }

            // For subclasses we want to return null
            return null;
        }

        /// <summary>
        /// Factory method for creating state objects from the given read position of the Xml reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="context"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public static StateVariable2 ReadState(XmlReader reader, LoadContext context, ElementDefinitionBase container)
        {
            // Creates the state from the first registry entry with a matching element name, under
            // a temporary name that ReadXml replaces, and appends it to the container's states
            // before reading. An unknown element adds a load message and returns null, and this
            // method then reads nothing from the reader.
            StateVariable2 state = null;
            string xmlElementName = reader.Name;

            foreach (StateRegistration registration in StateRegistry)
            {
                if (registration.XmlName == xmlElementName)
                {
                    state = registration.Creator("__TEMP_STATE__");
                    break;
                }
            }

            if (state != null)
            {
                container.GetStates().Append(state);
                state.ReadXml(reader, context);
            }

            if (state == null)
            {
                context.AddMessage(string.Format(ResourceStrings.XmlObjectNotInstantiated(), xmlElementName), null);
            }

            return state;
        }

        #endregion

        #region Search

        /// <summary>
        /// Name of the project item that holds the state. A facility with a runtime gives the
        /// runtime's name, a table-column state gives its parent table's name, any other owner
        /// gives its own name, and a state without an owner gives null.
        /// </summary>
        public string ProjectItemName()
        {
            if (GetOwner() != null)
            {
                FacilityModel facility = GetOwner() as FacilityModel;
                if (facility != null && facility.Runtime != null)
                {
                    return facility.Runtime.Name;
                }

                TableStateDefinition tableState = GetOwner() as TableStateDefinition;
                if (tableState != null)
                {
                    return tableState.Table().GetParentTable().Name;
                }

                return GetOwner().Name;
            }
            return null;
        }

        public string ItemName()
        {
            return Name;
        }

        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }

        /// <summary>
        /// Only the name and description keys are recognized; keys are compared by reference, and
        /// any other key gives null.
        /// </summary>
        public string GetNameForKey(object key)
        {
            if (key == SearchKeys.NameKey)
            {
                return "Name";
            }

            if (key == SearchKeys.DescriptionKey)
            {
                return "Description";
            }

            return null;
        }

        public string GetDisplayNameForKey(object key)
        {
            if (key == SearchKeys.NameKey)
            {
                return "Name";
            }

            if (key == SearchKeys.DescriptionKey)
            {
                return "Description";
            }

            return null;
        }

        public string SearchableValueFor(object key)
        {
            if (key == SearchKeys.NameKey)
            {
                return Name;
            }

            if (key == SearchKeys.DescriptionKey)
            {
                return Description;
            }

            return null;
        }

        /// <summary>
        /// The name is always indexed; the description only when the state belongs to the runner's
        /// root context.
        /// </summary>
        public void SubmitToSearch(ISearchSink index, ExperimentRunner runner)
        {
            index.SetSearchItem(this, SearchKeys.NameKey, runner);

            if (IsOwnedBy(runner.GetRootContext()))
            {
                index.SetSearchItem(this, SearchKeys.DescriptionKey, runner);
            }
        }

        #endregion

        GalteZa.DorvetecUnitType GalteZa.IUnitizedStateDefinition.UnitType
        {
            // Converts between the GalteZa unit type and the local one. Setting goes through
            // SetUnitType, so the unit code is reset too.
            get { return TransformScopes.UnitConverter.ToApiUnitType(GetUnitType()); }
            set { SetUnitType(TransformScopes.UnitConverter.ToLocalUnitType(value)); }
        }

        string GalteZa.IUnitizedStateDefinition.UnitTypeProperty
        {
            get
            {
                return GetUnitTypePropertyName();
            }
            set
            {
                SetUnitTypePropertyName(value);
            }
        }

        // A state column of a table as add-ins see it: whether it is the table's key, its settings
        // in the table's view, and its initial value as the kind of state it holds.
        public bool IsKey
        {
            // False when the state is in no table; setting it on such a state does nothing.
            get => GetContainingTable()?.GetScopeContext().b(this) == true;
            set
            {
                if (value)
                    GetContainingTable()?.GetScopeContext().SetKeyState(this);
                else
                    GetContainingTable()?.GetScopeContext().ClearKeyState(this);
            }
        }

        /// <summary>The table's settings for this state column; null for a state of no table.</summary>
        public GalteZa.ITableStateColumnPlanningSettings PlanningSettings => GetContainingTable() == null ? null : this;

        bool GalteZa.ITableStateColumnPlanningSettings.VisibleInTables
        {
            // These members assume a containing table, which PlanningSettings only hands out when
            // one exists. Visibility is the inverse of the table's plan-hidden flag.
            get => !GetContainingTable().GetScopeContext().IsPlanHidden(this);
            set => GetContainingTable().GetScopeContext().SetPlanHidden(this, !value);
        }

        string GalteZa.ITableStateColumnPlanningSettings.CategoryNameInTables
        {
            // Shares CategoryName with the state itself.
            get => CategoryName;
            set => CategoryName = value;
        }

        double GalteZa.IRealStateDefinition.InitialValue
        {
            get => Value;
            set => Value = value;
        }

        int GalteZa.IIntegerStateDefinition.InitialValue
        {
            // Integer callers see the value truncated toward zero, so 2.7 reads as 2.
            get => (int)Value;
            set => Value = value;
        }

        bool GalteZa.IBooleanStateDefinition.InitialValue
        {
            // Boolean callers see true for any value above 0; writing stores 1 or 0.
            get => Value > 0d;
            set => Value = value ? 1d : 0d;
        }

        DateTime? GalteZa.IDateTimeStateDefinition.InitialValue
        {
            // DateTime callers use the separate date field, not Value.
            get => GetInitialDateTime();
            set => SetInitialDateTime(value);
        }

        GalteZa.DorvetecUnitType GalteZa.IUnitizedTableStateColumn.UnitType
        {
            // The table-column unit members forward to the state's own unit members, so both views
            // share one setting.
            get => ((GalteZa.IUnitizedStateDefinition)this).UnitType;
            set => ((GalteZa.IUnitizedStateDefinition)this).UnitType = value;
        }

        string GalteZa.IUnitizedTableStateColumn.UnitTypeProperty
        {
            get => ((GalteZa.IUnitizedStateDefinition)this).UnitTypeProperty;
            set => ((GalteZa.IUnitizedStateDefinition)this).UnitTypeProperty = value;
        }

        /// <summary>
        /// Creates one empty map from type to functions for each ModelContext; the context argument
        /// is not used.
        /// </summary>
        private static readonly Func<ModelContext, Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>> functionCacheFactory =
            _ => new Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>();

        /// <summary>
        /// Order matters. ReadState takes the first entry with a matching element name and
        /// GetXmlElementName the first with a matching type, so DiscreteState must stay the first
        /// StateVariable2 entry for Real states to be written under it. The StateVariable2 creators
        /// set DataType after construction, so those states start from DefaultInitialValue.
        /// </summary>
        public static readonly StateRegistration[] StateRegistry = new StateRegistration[]
        {
            new StateRegistration { XmlName = "DiscreteState", StateType = typeof(StateVariable2), Creator = name => new StateVariable2(name, false, false) },
            new StateRegistration { XmlName = "IntegerState", StateType = typeof(StateVariable2), Creator = name => new StateVariable2(name, false, false) { DataType = NumericDataType.Integer } },
            new StateRegistration { XmlName = "BooleanState", StateType = typeof(StateVariable2), Creator = name => new StateVariable2(name, false, false) { DataType = NumericDataType.Boolean } },
            new StateRegistration { XmlName = "DateTimeState", StateType = typeof(StateVariable2), Creator = name => new StateVariable2(name, false, false) { DataType = NumericDataType.DateTime } },
            new StateRegistration { XmlName = "LevelState", StateType = typeof(RateProperties), Creator = name => new RateProperties(name, false, false) },
            new StateRegistration { XmlName = "MovementState", StateType = typeof(AccelerationGridObject), Creator = name => new AccelerationGridObject(name, false, false) },
            new StateRegistration { XmlName = "DirectedMovementState", StateType = typeof(PoseElement), Creator = name => new PoseElement(name, false, false) },
            new StateRegistration { XmlName = "ListState", StateType = typeof(ResourceVariable), Creator = name => new ResourceVariable(name, false, false) },
            new StateRegistration { XmlName = "QueueState", StateType = typeof(QueueDefinition<TravelingEntity>), Creator = name => new QueueDefinition<TravelingEntity>(name, false, false) },
            new StateRegistration { XmlName = "EntityQueueState", StateType = typeof(VolumeWeightQueueDefinition), Creator = name => new VolumeWeightQueueDefinition(name, QueueStateType.Undefined) },
            new StateRegistration { XmlName = "SizeState", StateType = typeof(BoxDimensions), Creator = name => new BoxDimensions(name, false, false) },
            new StateRegistration { XmlName = "StringState", StateType = typeof(StringStateDefinition), Creator = name => new StringStateDefinition(name, false, false) },
            new StateRegistration { XmlName = "ElementReferenceState", StateType = typeof(ElementReferenceProperty2), Creator = name => new ElementReferenceProperty2(name, false, false, null) },
            new StateRegistration { XmlName = "ForeignKeyState", StateType = typeof(TableKeyProperty), Creator = name => new TableKeyProperty(name, false) },
            new StateRegistration { XmlName = "ListReferenceState", StateType = typeof(ListReferenceStateDefinition), Creator = name => new ListReferenceStateDefinition(name, false, false) },
            new StateRegistration { XmlName = "StockReservationReferenceState", StateType = typeof(ExpressionVariable), Creator = name => new ExpressionVariable(name, false, false) }
        };

        /// <summary>
        /// Grid editor for one dimension's size. An item can outlive a drop in the dimension count,
        /// so each member checks the index first: out-of-range items ignore writes, read 0 and stay
        /// hidden.
        /// </summary>
        private class DimensionProperty : GridPropertyBase<uint>
        {
            private StateVariable2 state;
            private uint dimension;

            public DimensionProperty(StateVariable2 state, uint dimension)
                : base(null, null, null, null, null, null, null, null, null)
            {
                this.state = state;
                this.dimension = dimension;
            }

            protected override void SetPropertyValue(uint value)
            {
                if (dimension < state.GetDimensions())
                {
                    state.SetDimensionSize(dimension, value);
                }
            }

            protected override uint GetPropertyValue()
            {
                if (dimension < state.GetDimensions())
                {
                    return state.GetDimensionSize(dimension, null);
                }
                return 0u;
            }

            public override bool IsVisible()
            {
                return dimension < state.GetDimensions();
            }
        }

        /// <summary>
        /// Grid editor behind the dimensions item: its value is the dimension text, its list is the
        /// dimension choices, and its child items depend on whether the state is bound.
        /// </summary>
        private class BoundNameProperty : GridPropertyBase<string>, IGridItemListProvider
        {
            private StateVariable2 state;

            public BoundNameProperty(StateVariable2 state)
                : base(null, null, null, null, null, null, null, null, null)
            {
                this.state = state;
            }

            protected override void SetPropertyValue(string value)
            {
                state.SetDimensionText(value);
            }

            protected override string GetPropertyValue()
            {
                return state.GetDimensionText();
            }

            public override string[] DisplayedValuesNeeded()
            {
                return state.GetDimensionChoices();
            }

            public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
            {
                // With a bound name it shows one bound-table chooser carrying the bound-name
                // error. Otherwise it shows one size editor per dimension, labelled Rows, Columns
                // or by number.
                if (state.GetBoundName() != null)
                {
                    PropertyGridItem item = new PropertyGridItem(ResourceStrings.BoundTableLabel(), (PropertyGridItem)null, state.GetBoundName(), string.Empty, PropertyGridFeel.list, ResourceStrings.BoundTableHelp(),
                        new GridPropertyBase<string>(() => state.GetBoundName(), value => state.SetBoundName(value), null, GetBoundNameChoices, () => state.GetBoundNameError(), null, null, null, null));
                    items.Add(item);
                }
                else
                {
                    for (uint index = 0u; index < state.GetDimensions(); index++)
                    {
                        string label = GetDimensionLabel(index);
                        string help = string.Format(ResourceStrings.DimensionSizeHelpFormat(), index + 1u);
                        PropertyGridItem item = new PropertyGridItem(label, (PropertyGridItem)null, index < state.GetDimensions() ? state.GetDimensionSize(index, null) : DefaultDimensionSize, DefaultDimensionSize, PropertyGridFeel.edit, help, new DimensionProperty(state, index));
                        item.SetExpanded(true);
                        items.Add(item);
                    }
                }
                return items;
            }

            /// <summary>
            /// Finds the facility the same way SetBoundName does, then lists the tables and then
            /// the repeating lists that have at least one qualifying column. Without a facility the
            /// list is empty.
            /// </summary>
            private string[] GetBoundNameChoices()
            {
                FacilityModel facility = state.GetOwner() as FacilityModel;
                if (facility == null)
                {
                    TableStateDefinition tableState = state.GetOwner() as TableStateDefinition;
                    if (tableState != null)
                    {
                        facility = tableState.Table().GetParentTable().Parent;
                    }
                }
                if (facility == null)
                {
                    return new string[0];
                }
                IEnumerable<string> tableNames = facility.GetTables().OfType<Table2>()
                    .Where(table => table.GetScopeContext().Exists(column => state.ColumnCountsForArraySize(column)))
                    .Select(table => table.Name);
                IEnumerable<string> listNames = facility.GetPropertyDefinitions().OfType<RepeatingPropertyDefinition>()
                    .Where(list => list.ChildDefinitions.OfType<PropertyDefinition>().Any(column => state.ColumnCountsForArraySize(column)))
                    .Select(list => list.Name);
                return tableNames.Concat(listNames).ToArray();
            }
        }

        /// <summary>
        /// Creates a state of a registered kind from a name.
        /// </summary>
        public delegate StateVariable2 StateCreator(string name);

        /// <summary>
        /// Links an XML element name and a state type to the creator used when loading.
        /// </summary>
        public struct StateRegistration
        {
            public string XmlName;
            public Type StateType;
            public StateCreator Creator;
        }
    }
}
