/*
 * Binds one table instance, made from an element definition and parented to a facility model, to
 * the property grid and to XML. AttachValueHandlers builds the grid items for one row in three
 * passes: the row's cells, then the engine's state variables, then its targets. Each item is filed
 * under a category, and CategoryRoot is put in front of that category. CollectCategories walks the
 * same three passes but only gathers category names. WriteXml writes each row inside a "Rows"
 * element. ReadXml reads the rows back, first from a referenced row file and then inline, while
 * row checks and bulk updates are held open.
 */
using AddInContexts;
using AddInRegistry;
using App.Facility;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Targets;
using ValueProviders;
using TimeSpanConverter = TransformScopes.TimeSpanConverter;

namespace App.Definitions
{
    internal class TableGridBinder
    {
        #region Constants.
        /// <summary>
        /// Name of the element that wraps every row; WriteXml writes it and ReadXml expects it.
        /// </summary>
        private const string cRows = "Rows";
        #endregion

        private readonly TableEditor table;
        private readonly RowCollection rows;

        #region Constructors.
        internal TableGridBinder(ElementCollection ElementDefinition, string Name, FacilityModel Model)
        {
            // The definition's CreateInstance result is cast with as, and every member below uses
            // table, so the definition must produce a TableEditor.
            table = ElementDefinition.GetTableDefinition().CreateInstance(Name) as TableEditor;
            table.Parent = Model;
            // The rows are the first property group of the new instance, read as a RepeatGroup;
            // the binder keeps this same collection for its whole life.
            rows = (table.propertyGroup[0] as RepeatGroup).fdk;
        }
        #endregion

        #region Methods.
        internal string InstanceName
        {
            get
            {
                return table.InstanceName;
            }
            set
            {
                table.InstanceName = value;
            }
        }

        internal string Description
        {
            get
            {
                return table.Description;
            }
            set
            {
                table.Description = value;
            }
        }

        /// <summary>
        /// Detaching sets the parent to null; SetBinding attaches the instance to another model
        /// without making it again.
        /// </summary>
        internal void ClearBinding()
        {
            table.Parent = null;
        }

        internal void SetBinding(FacilityModel NewModel)
        {
            table.Parent = NewModel;
        }

        internal void RefreshBindings()
        {
            // Asks the row collection to reset its bindings so that views bound to it read the
            // rows again.
            Rows.ResetBindings();
        }

        public IDisposable BeginUpdate()
        {
            // Row checks stay suspended until the returned scope is disposed; ApplyBindingChanges
            // and c return the same kind of scope.
            return table.SuspendRowChecks();
        }

        public IDisposable ApplyBindingChanges() => BeginUpdate();

        public IDisposable c() => BeginUpdate();

        public IDisposable BeginBatch()
        {
            // Joins the scope from Rows.e() with a row-check suspension, so that one dispose ends
            // both; C returns the same group.
            return new DisposableGroup([Rows.e(),
                BeginUpdate()]);
        }

        public IDisposable C() => BeginBatch();
        #endregion

        #region Accessors.
        public ObjectInstance Instance
        {
            get
            {
                return table;
            }
        }

        public RowCollection Rows
        {
            get
            {
                return rows;
            }
        }

        // The rows and the reading of the table's XML under the other names callers use.
        public RowCollection d() => Rows;

        public RowCollection GetRows() => Rows;

        public RowCollection GetBindingList() => Rows;

        public RowCollection GetItems() => Rows;

        // The instance the rows belong to, which a row added to the table takes as its owner.
        public ObjectInstance D() => Instance;

        /// <summary>
        /// Another name for ReadXml, with the same arguments and result.
        /// </summary>
        public bool ReadElement(XmlReader Reader, LoadContext XmlContext, Table2 ParentElement) => ReadXml(Reader, XmlContext, ParentElement);
        #endregion

        #region Internal methods.
        public void AttachValueHandlers(GridItemList GridPropertyItemList, PropertyGridContext Schema, int RowNumber, string CategoryRoot, ValueMode AnalysisType, ref int UID)
        {
            // Property definitions, state variables and targets all come from the engine of this
            // instance's table definition.
            ElementCollection KnownValuesStore = (table.definition as TableDefinition).Engine;
            // The runtime of the owner table's model supplies the unit choices, the unit
            // conversions, the start time and the thresholds used below.
            ExperimentRunner Units = KnownValuesStore.GetOwnerTable().Parent.Runtime;

            KnownValuesStore.A((PropertyDefinition K) =>
            {
                if (KnownValuesStore.IsPropertyHidden(K))
                {
                    return;
                }

                // Ignore properties whose index is greater than the number of rows in the table.
                if (RowNumber >= Rows.Count)
                {
                    return;
                }

                TableRow Row = Rows[RowNumber];
                // K.dup is the definition's slot in a row; a row with fewer cells than that slot
                // gets no item.
                if (K.dup >= Row.Count)
                {
                    return;
                }

                PropertyInstance Cell = Row[K.dup];
                if (Cell == null)
                {
                    return;
                }

                // A blank category falls back to the instance name passed through CsvEscaping.A. A
                // CategoryRoot of "Run" with a category of "Inputs" gives "Run/Inputs".
                string CategoryName = K.GetCategoryCore(Schema?.Bw());
                if (string.IsNullOrWhiteSpace(CategoryName))
                {
                    CategoryName = CsvEscaping.A(InstanceName);
                }

                if (!string.IsNullOrWhiteSpace(CategoryRoot))
                {
                    CategoryName = string.Concat(CategoryRoot, "/", CategoryName);
                }

                PropertyGridItem CategoryProperty = GridPropertyItemList.AddCategory(CategoryName);

                // When the cell gives no grid item of its own, its alternate item list is built
                // and the item is found there by comparing names with the cell's name.
                PropertyGridItem TableProperty = Cell.GetGridItemProperties(null);
                if (TableProperty == null)
                {
                    GridItemList PropertyGridItemList = [];
                    Cell.AlternateGetGridItemProperties(Cell.BW().dvo, PropertyGridItemList);
                    TableProperty = PropertyGridItemList.Find(L => NameComparer.a(L.Cmf, Cell.Name));
                }

                TableProperty.A(CategoryProperty);

                // A property that cannot be edited shows as read-only. When TableProperty.F() is
                // an IGridItemListProvider, it is wrapped in a read-only PropertyItemWrapper and
                // handed back, so the child items it lists are read-only too.
                if (!KnownValuesStore.IsPropertyEditable(K))
                {
                    TableProperty.SetReadOnly(true);
                    if (TableProperty.F() is IGridItemListProvider)
                    {
                        PropertyItemWrapper GridItemHelper = new(TableProperty.F());
                        GridItemHelper.SetReadOnly(true);
                        TableProperty.A((IGridProperty)GridItemHelper);
                    }
                }

                GridPropertyItemList.Add(TableProperty);
            });

            KnownValuesStore.A((StateVariable2 K) =>
            {
                if (KnownValuesStore.IsPlanHidden(K))
                {
                    return;
                }

                // ValueMode has only two underlying values, so one of the two reads below always
                // runs; a null result shows as "[None]".
                object Value = null;
                switch (AnalysisType)
                {
                    case ValueMode.Plan:
                        Value = KnownValuesStore.GetOwnerTable().GetChildCollection().a(RowNumber, K);
                        break;

                    case ValueMode.Interactive:
                        Value = KnownValuesStore.GetOwnerTable().GetChildCollection().A(RowNumber, K);
                        break;
                }

                string ValueAsString;
                if (Value != null)
                {
                    if (K.DataType == NumericDataType.Integer || K.DataType == NumericDataType.Real)
                    {
                        // N formatting follows the current culture; in en-US a value of 1234.5
                        // shows as "1,234.50".
                        ValueAsString = string.Format("{0:N}", Value);
                    }
                    else
                    {
                        ValueAsString = Value.ToString();
                    }

                    if (K.DataType == NumericDataType.Integer || K.DataType == NumericDataType.Real)
                    {
                        // When the variable has a unit type, a double or int value is converted
                        // from the base unit to the units chosen in the runtime. The string is
                        // then formatted again with the unit label, replacing the plain N text
                        // above.
                        UnitType Unit = K.GetUnitTypeForParameter(-1);
                        if (Unit != default)
                        {
                            if (Value is double DoubleValue)
                            {
                                Value = UnitConverter.ConvertFromBase(Unit, Units.GetUnitsFor(Unit), Units.UnitConversions, DoubleValue);
                            }
                            else if (Value is int IntValue)
                            {
                                Value = UnitConverter.ConvertFromBase(Unit, Units.GetUnitsFor(Unit), Units.UnitConversions, IntValue);
                            }
                            ValueAsString = string.Format("{0:N} {1}", Value, UnitConverter.A(Unit, Units.GetUnitsFor(Unit)));
                        }
                    }
                }
                else
                {
                    ValueAsString = "[None]";
                }

                string CategoryName = K.CategoryName;
                if (string.IsNullOrWhiteSpace(CategoryName))
                {
                    CategoryName = "States";
                }
                if (!string.IsNullOrWhiteSpace(CategoryRoot))
                {
                    CategoryName = string.Concat(CategoryRoot, "/", CategoryName);
                }
                PropertyGridItem CategoryProperty = GridPropertyItemList.AddCategory(CategoryName);

                // The getter returns the string captured here, so the grid shows the value as it
                // was when the list was built until the list is built again.
                PropertyGridItem StateProperty = new(K.Name, CategoryProperty, ValueAsString, ValueAsString, PropertyGridFeel.none, K.Description, new GridPropertyBase<string>(() => ValueAsString, null, null, null, null, null, null, null, null)) { HtD = K.DisplayName };
                StateProperty.SetReadOnly(true);
                GridPropertyItemList.Add(StateProperty);
            });

            KnownValuesStore.A((TableTarget K) =>
            {
                // Target results are read for this row from the owner table's export tracker; the
                // mode chooses between the plan value and the interactive value.
                TargetResult Data = KnownValuesStore.GetOwnerTable().GetExportTracker().GetResult(RowNumber, K);
                string ExpectedValueString = null;

                double Value = double.NaN;
                switch (AnalysisType)
                {
                    case ValueMode.Plan:
                        Value = Data.PlanValue;
                        break;

                    case ValueMode.Interactive:
                        Value = Data.InteractiveValue;
                        break;
                }

                string ValueAsString;
                // A value of NaN shows the target's no-value label, and ExpectedValueString stays
                // null.
                if (double.IsNaN(Value))
                {
                    ValueAsString = K.NoValueLabel;
                }
                else
                {
                    switch (K.GetDataFormat())
                    {
                        case TargetExpressionDataFormat.Real:
                        case TargetExpressionDataFormat.Integer:
                            ValueAsString = Value.ToString("N");
                            // The expected value is the mean of the results; it is shown only when
                            // that mean is not NaN, and it gets the same unit suffix as the value.
                            if (!double.IsNaN(Data.Mean()))
                            {
                                ExpectedValueString = Data.Mean().ToString("N");
                            }
                            if (K.GetUnitType() != default)
                            {
                                string UnitsString = " " + UnitConverter.A(K.GetUnitType(), Units.GetUnitsFor(K.GetUnitType()));
                                ValueAsString = ValueAsString + UnitsString;
                                if (!string.IsNullOrWhiteSpace(ExpectedValueString))
                                {
                                    ExpectedValueString = ExpectedValueString + UnitsString;
                                }
                            }
                            break;

                        case TargetExpressionDataFormat.DateTime:
                            // In DateTime format the value counts as a span added to the run's
                            // start time; the mean is turned into a time the same way.
                            ValueAsString = (Units.GetSettings().StartTime + TimeSpanConverter.A(Value)).ToString();
                            if (!double.IsNaN(Data.Mean()))
                            {
                                ExpectedValueString = (Units.GetSettings().StartTime + TimeSpanConverter.A(Data.Mean())).ToString();
                            }
                            break;

                        default:
                            ValueAsString = Value.ToString();
                            ExpectedValueString = Data.Mean().ToString();
                            break;
                    }
                }

                string CategoryName = K.CategoryName;
                if (string.IsNullOrWhiteSpace(CategoryName))
                {
                    CategoryName = "Targets";
                }

                if (!string.IsNullOrWhiteSpace(CategoryRoot))
                {
                    CategoryName = CategoryRoot + "/" + CategoryName;
                }

                PropertyGridItem CategoryProperty = GridPropertyItemList.AddCategory(CategoryName);
                // The target itself becomes one grid item. The value, status, probability and
                // expected-value items below take it, not the category, as their second
                // constructor argument, but all of them go into the same flat list.
                PropertyGridItem DisplayProperty = PropertyGridItem.A(K.Name, K.DisplayName, CategoryProperty, K.Description, false);
                GridPropertyItemList.Add(DisplayProperty);

                GridItemList ChildProperties = GridPropertyItemList;

                PropertyGridItem ExpressionProperty = new(AnalysisType == ValueMode.Interactive ? "Interactive Value" : "Plan Value", DisplayProperty, ValueAsString, ValueAsString, PropertyGridFeel.none, null, new GridPropertyBase<string>(() => ValueAsString, null, null, null, null, null, null, null, null));
                ExpressionProperty.SetReadOnly(true);
                ChildProperties.Add(ExpressionProperty);

                // Unlike the other getters, the status getter is this local function, so each read
                // fetches the status again for the current mode; a mode outside the two cases
                // gives null.
                string GetStatus()
                {
                    switch (AnalysisType)
                    {
                        case ValueMode.Plan:
                            return Data.PlanStatus;

                        case ValueMode.Interactive:
                            return Data.CSS;

                        default:
                            return null;
                    }
                }

                string StatusString = GetStatus();
                PropertyGridItem StatusProperty = new("Status", DisplayProperty, StatusString, StatusString, PropertyGridFeel.none, null, new GridPropertyBase<string>(GetStatus, null, null, null, null, null, null, null, null));
                StatusProperty.SetReadOnly(true);
                ChildProperties.Add(StatusProperty);

                // The probability is computed for the confidence-interval type set in the runtime
                // settings. P formatting turns 0.873 into "87.30 %" in en-US, and the colour comes
                // from the target's own interval type.
                double HitPercent = Data.InBoundsConfidenceBound(Units.GetSettings().GetConfidenceIntervalType());
                string HitPercentString = string.Empty;
                Color HitPercentColor = Color.Empty;
                bool OutOfConfidence = false;
                if (!double.IsNaN(HitPercent))
                {
                    HitPercentString = HitPercent.ToString("P");
                    // The medium risk threshold over 100 is used as the threshold fraction; with 5, a
                    // probability below 0.05 (5%) is marked out of confidence and its second
                    // display string is null.
                    if (HitPercent < Units.GetMediumRiskThreshold() / 100D)
                    {
                        OutOfConfidence = true;
                    }
                    HitPercentColor = Data.GetBoundsColor(K.GetConfidenceIntervalType(), BoundsType.WithinBounds);
                }

                // When the probability is below the threshold, the second display string is null
                // while the first still holds the percentage.
                PropertyGridItem ProbabilityProperty = new("Probability", DisplayProperty, HitPercentString, OutOfConfidence ? null : HitPercentString, PropertyGridFeel.none, null, new GridPropertyBase<string>(() => HitPercentString, null, null, null, null, null, null, null, () => HitPercentColor));
                ProbabilityProperty.SetReadOnly(true);
                ChildProperties.Add(ProbabilityProperty);

                PropertyGridItem ExpectedValueProperty = new("Expected Value", DisplayProperty, ExpectedValueString, ExpectedValueString, PropertyGridFeel.none, null, new GridPropertyBase<string>(() => ExpectedValueString, null, null, null, null, null, null, null, null));
                ExpectedValueProperty.SetReadOnly(true);
                ChildProperties.Add(ExpectedValueProperty);
            });
        }

        public void AddItemToBrowseList(GridItemList GridPropertyItemList, PropertyGridContext Schema, int RowNumber, string CategoryRoot, ValueMode AnalysisType, ref int UID) => AttachValueHandlers(GridPropertyItemList, Schema, RowNumber, CategoryRoot, AnalysisType, ref UID);

        /// <summary>
        /// Uses the same hidden checks as AttachValueHandlers but adds only categories that are not
        /// blank, as given; no fallback names and no CategoryRoot prefix are applied. Whether
        /// duplicates are kept depends on the collection passed in.
        /// </summary>
        public void CollectCategories(PropertyGridContext Schema, ICollection<string> Categories)
        {
            ElementCollection KnownValuesStore = (table.definition as TableDefinition).Engine;

            KnownValuesStore.A((PropertyDefinition K) =>
            {
                if (KnownValuesStore.IsPropertyHidden(K))
                {
                    return;
                }

                string CategoryName = K.GetCategoryCore(Schema?.Bw());
                if (!string.IsNullOrWhiteSpace(CategoryName))
                {
                    Categories.Add(CategoryName);
                }
            });

            KnownValuesStore.A((StateVariable2 K) =>
            {
                if (KnownValuesStore.IsPlanHidden(K))
                {
                    return;
                }

                string CategoryName = K.CategoryName;
                if (!string.IsNullOrWhiteSpace(CategoryName))
                {
                    Categories.Add(CategoryName);
                }
            });

            KnownValuesStore.A((TableTarget K) =>
            {
                string CategoryName = K.CategoryName;
                if (!string.IsNullOrWhiteSpace(CategoryName))
                {
                    Categories.Add(CategoryName);
                }
            });
        }

        public void WriteXml(XmlWriter Writer, XmlWriteContext ToXmlContext, Table2 ModelElement)
        {
            Writer.WriteStartElement(cRows);
            // The row writer is handed to XmlHelper.A together with a relative path; a model named
            // "Plant" and a table named "Buffer" give Models\Plant\TableData\Buffer.xml.
            XmlHelper.A(Writer, ToXmlContext, $"Models\\{ModelElement.Parent.Name}\\TableData\\{ModelElement.Name}.xml", (XmlWriter Writer2, XmlWriteContext ToXmlContext2) => WriteRowElements(Writer2, ToXmlContext2, ModelElement));
            Writer.WriteEndElement();
        }

        private void WriteRowElements(XmlWriter Writer, XmlWriteContext ToXmlContext, Table2 ModelElement)
        {
            foreach (TableRow Row in Rows)
            {
                Writer.WriteStartElement("Row");
                // Each row writes its own content inside a "Row" element. When the export setting
                // of the model host allows it, the row's target results follow in the same
                // element.
                Row.C(Writer, ToXmlContext);

                if (ExportSettings.A(ModelElement.GetModelHost()).q())
                {
                    ModelElement.GetExportTracker().WriteRowResults(Writer, ModelElement, Row.dvP);
                }
                Writer.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader Reader, LoadContext XmlContext, Table2 ParentElement)
        {
            // The three scopes open in this order and are disposed in reverse. The validation
            // scope can be null when any link in the chain is missing, and a using block accepts
            // null.
            using (Instance?.Parent?.Runtime?.GetValidationErrors()?.b())
            using (Rows.e())
            using (BeginUpdate())
            {
                return XmlHelper.A(Reader, cRows, null,
                    new XmlHelper.ElementStarter(R => ParentElement.GetChildCollection().F()),
                    new XmlHelper.ElementHandler(R =>
                    {
                        // Every row element is read inside one bulk update on the parent model.
                        using (ParentElement.Parent.BeginBulkUpdate())
                        {
                            // Row data may sit in a separate file referenced from this element
                            // (its rows one after another); that is tried first, and only if it
                            // reports nothing read are the rows read inline.
                            if (XmlHelper.A(R, XmlContext, (XmlReader R2, LoadContext X2) => ReadRowFile(R2, X2, ParentElement), false))
                            {
                                return true;
                            }
                            return ReadRowElements(R, XmlContext, ParentElement);
                        }
                    }),
                    null);
            }
        }

        private bool ReadRowElements(XmlReader Reader, LoadContext XmlContext, Table2 ParentElement)
        {
            // A new RowReader is made for each call, so its InitialCount is the row count at the
            // start of that call.
            RowReader RowState = new(XmlContext, ParentElement, Rows);
            return XmlHelper.A(Reader, "Row", in RowState);
        }

        /// <summary>
        /// Reads blocks of rows one after another while the reader sits on an element and the
        /// previous block was read. It returns false when no block is read, and ReadXml then reads
        /// the rows inline.
        /// </summary>
        private bool ReadRowFile(XmlReader Reader, LoadContext XmlContext, Table2 ParentElement)
        {
            bool read = false;
            while (Reader.MoveToContent() == XmlNodeType.Element && ReadRowElements(Reader, XmlContext, ParentElement))
            {
                read = true;
            }
            return read;
        }
        #endregion

        #region Known value wrapper class classes.
        /// <summary>
        /// Stands in for a grid property that can list child items. Every call is passed to the
        /// wrapped item, except the read-only flag, which the wrapper keeps for itself.
        /// </summary>
        private class PropertyItemWrapper : IGridItemListProvider, IGridProperty
        {
            private IGridProperty item;
            private IGridItemListProvider itemListProvider;
            private bool readOnly;

            public PropertyItemWrapper(IGridProperty Item)
            {
                item = Item;
                itemListProvider = Item as IGridItemListProvider;
            }

            public bool GetReadOnly()
            {
                return readOnly;
            }

            public void SetReadOnly(bool value)
            {
                readOnly = value;
            }

            public GridItemList GetGridPropertyItemList(GridItemList PropertyGridItemList, PropertyGridContext Schema)
            {
                // Only the items the inner provider appends take the read-only flag. With 3 items
                // before the call and 2 added, indexes 3 and 4 are changed.
                var TempCount = PropertyGridItemList.Count;
                itemListProvider.GetGridPropertyItemList(PropertyGridItemList, Schema);
                for (int Index = TempCount; Index < PropertyGridItemList.Count; Index++)
                {
                    PropertyGridItemList[Index].SetReadOnly(GetReadOnly());
                }
                return PropertyGridItemList;
            }

            public void SetProperty(object Value)
            {
                item.SetProperty(Value);
            }

            public object GetProperty()
            {
                return item.GetProperty();
            }

            public bool ValidateProperty(object Value, ref string ErrorString)
            {
                return item.ValidateProperty(Value, ref ErrorString);
            }

            public bool HasValidator()
            {
                return item.HasValidator();
            }

            /// <summary>
            /// ValueType and PropertyType both return the wrapped item's ValueType.
            /// </summary>
            public System.Type ValueType => PropertyType;

            public System.Type PropertyType
            {
                get
                {
                    return item.ValueType;
                }
            }

            public bool IsVisible()
            {
                return item.IsVisible();
            }

            public bool IsEnabled()
            {
                return item.IsEnabled();
            }

            public void SetEnabled(bool value)
            {
                item.SetEnabled(value);
            }

            public Color GetColor()
            {
                return item.GetColor();
            }

            public int ImageIndex()
            {
                return item.ImageIndex();
            }

            public string[] DisplayedValuesNeeded()
            {
                return item.DisplayedValuesNeeded();
            }

            public string ErrorText
            {
                get
                {
                    return item.ErrorText;
                }
            }

            public IObjectCollection GetChildren()
            {
                return item.GetChildren();
            }
        }

        /// <summary>
        /// Reads the children of one "Row" element and sends each known child to a row: the row
        /// from Rows.d() while the count still equals InitialCount, and otherwise the last row.
        /// </summary>
        private readonly struct RowReader(LoadContext XmlContext, Table2 ParentElement, RowCollection Rows) : XmlHelper.IElementReadSteps
        {
            private LoadContext Context { get; } = XmlContext;
            private Table2 Table { get; } = ParentElement;
            private RowCollection Rows { get; } = Rows;
            private int InitialCount { get; } = Rows.Count;

            public void ReadAttributesAction(XmlReader Reader)
            {
                // No attributes.
            }

            public IDisposable ReadBeginBodyAction(XmlReader Reader)
            {
                return null;
            }

            public bool ReadBodyAction(XmlReader Reader)
            {
                // Values are held by the child collection only when Table.Parent.EQ() is true;
                // otherwise the using statement gets null.
                using (Table.Parent.EQ() ? Table.GetChildCollection().HoldValues() : null)
                {
                    TableRow Row;
                    if (Reader.Name == "Properties")
                    {
                        // Properties are read inside the Rows.H() scope; target results and
                        // child-collection data are read without it.
                        using (Rows.H())
                        {
                            Row = Rows.Count == InitialCount ? Rows.d() : Rows[Rows.Count - 1];
                            return Row.ReadXml(Reader, Context);
                        }
                    }
                    if (Reader.Name == "TargetResults")
                    {
                        Row = Rows.Count == InitialCount ? Rows.d() : Rows[Rows.Count - 1];
                        return Table.GetExportTracker().ReadRowResults(Reader, Context, Table, Row.dvP);
                    }
                    if (Reader.Name == ChildCollection.CSh)
                    {
                        Row = Rows.Count == InitialCount ? Rows.d() : Rows[Rows.Count - 1];
                        return Table.GetChildCollection().A(Reader, Context, Table, Row.dvP);
                    }
                    // Any other element name is reported as not read.
                    return false;
                }
            }

            public void ReadEmptyBodyAction(XmlReader Reader)
            {
            }

            public void ReadEndBodyAction(XmlReader Reader)
            {
            }
        }
        #endregion

        #region Enums.
        /// <summary>
        /// The aliases share the two underlying values, so a switch on Plan and Interactive covers
        /// every member.
        /// </summary>
        public enum ValueMode
        {
            Plan = 0,
            Interactive = 1,
            // The same modes under the names callers use.
            BrowseMode = Plan,
            EditMode = Interactive,
            Editable = Interactive,
            ReadOnly = Plan,
            // A traveler's rows: only the run's values (the current value, as Plan reads it), or
            // the rows' values as a grid that edits them shows them.
            DynamicOnly = Plan,
            Both = Interactive,
        }
        #endregion
    }
}
