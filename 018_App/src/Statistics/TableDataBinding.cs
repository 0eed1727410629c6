/*
 * Binds one table instance, created from a table definition, to a facility model and exposes its
 * rows for display and persistence. AddGridItems and CollectCategories pass three callbacks to the
 * definition's owner, one each for properties, enabled states and oQ targets. They turn what they
 * receive into property-grid items or category names for one row. WriteTableData and ReadTableData
 * move the rows to and from XML; reading happens while several suspension scopes are held.
 * RowReader places the elements of each Row, and GridItemWrapper flags the items that a list
 * provider produces.
 */
using AddInContexts;
using Dorvetec;
using Dorvetec.Packaging;
using System;
using System.Collections.Generic;
using System.Xml;
using App.Processing;
using GridData;
using Grids;
using Native.Interop;
using Notifications;
using Outflow;
using Rules;

namespace Statistics
{
    /// <summary>
    /// The instance and its rows are fixed at construction. Afterwards only the data source and the
    /// instance's name and description change.
    /// </summary>
    public class TableDataBinding
    {
        private readonly RQ instance;
        private readonly OO rows;
        /// <summary>
        /// Name of the wrapper element that WriteTableData writes and ReadTableData expects.
        /// </summary>
        private const string RowsElementName = "Rows";

        internal TableDataBinding(o.op tableDef, string instanceName, FacilityModel scenario)
        {
            // tableDef.k() has to create an RQ, because the as cast otherwise leaves instance null
            // and the next line throws.
            instance = tableDef.k().CreateInstance(instanceName) as RQ;
            instance.dXM = scenario;
            // Rows is captured once from the first Cov entry, so this field keeps pointing at that
            // same collection afterwards.
            rows = (instance.Cov[0] as ReferenceBase).czX;
        }

        #region Table Instance Properties

        /// <summary>
        /// The name of this table instance.
        /// </summary>
        internal string InstanceName
        {
            get { return instance.InstanceName; }
            set { instance.InstanceName = value; }
        }
        /// <summary>
        /// The description of this table instance.
        /// </summary>
        internal string Description
        {
            get { return instance.Description; }
            set { instance.Description = value; }
        }

        /// <summary>
        /// Detaches the instance from its facility model; SetDataSource attaches one again, as the
        /// constructor does.
        /// </summary>
        internal void ClearDataSource()
        {
            ((BaseElement)this.instance).dXM = null;
        }

        internal void SetDataSource( FacilityModel configuration )
        {
            instance.dXM = configuration;
        }

        internal void RefreshBindings()
        {
            this.Rows.ResetBindings();
        }

        public System.IDisposable SuspendUpdates()
        {
            // Callers dispose the returned object to end the scope, as ReadTableData does with
            // using.
            return instance.BV();
        }

        public System.IDisposable SuspendBindings()
        {
            // Row notifications are suspended before updates, and LA wraps both so the caller gets
            // back a single IDisposable.
            var disposables = new System.IDisposable[]
            {
                this.Rows.D(),
                this.SuspendUpdates()
            };
            return new LibraryServices.LA(disposables);
        }
        #endregion

        /// <summary>The table instance bound to this object.</summary>
        public BaseElement CurrentInstance
        {
            get { return instance; }
        }
        /// <summary>Provides access to the data rows of this table instance.</summary>
        public OO Rows
        {
            get { return rows; }
        }

        #region Grid Methods

        public void AddGridItems(GridItemCollection items, PropertyDefinition parent, int rowIndex, string categoryPrefix,
            ValueMode mode, ref int index)
        {
            // The owner comes from the TableProperty that defines this instance. The model record
            // supplies the unit settings, the start time and the probability threshold used below.
            o.op source = (instance.Cou as TableProperty).Owner;
            ModelRecord modelRecord = source.X().Parent.DRw;

            // Property callback. Nothing is added when source.m excludes the property, when
            // rowIndex is past the last row, when the row has no cell at property.COl, or when the
            // cell is null.
            source.A(new Action<BaseProperty>(property =>
            {
                if (source.m(property))
                    return;
                if (rowIndex >= this.Rows.Count)
                    return;
                OS row = this.Rows[rowIndex];
                if (property.COl >= row.Count)
                    return;
                Attachment value = row[property.COl];
                if (value == null)
                    return;

                // An empty category falls back to a name derived from InstanceName, and then the
                // prefix is joined with a slash: prefix "Results" and category "Costs" give
                // "Results/Costs".
                string category = property.GetCategoryCore(parent != null ? parent.ay() : null);
                if (string.IsNullOrWhiteSpace(category))
                    category = Publishing.ly.A(this.InstanceName);
                if (!string.IsNullOrWhiteSpace(categoryPrefix))
                    category = categoryPrefix + "/" + category;

                GridItem categoryItem = items.A(category);
                // If the cell returns no item directly, its alternate list is built and searched
                // for the entry whose BRy matches the cell's Name; if nothing matches, item stays
                // null.
                GridItem item = value.GetGridItemProperties(null);
                if (item == null)
                {
                    GridItemCollection alternateItems = new GridItemCollection();
                    value.AlternateGetGridItemProperties(value.aY().CPk, alternateItems);
                    item = alternateItems.Find(candidate => StringUtil.a(candidate.BRy, value.Name));
                }
                item.A(categoryItem);
                // Properties for which source.N is false get a(true). List-providing items are
                // also wrapped, so the items they list later get the same flag.
                if (!source.N(property))
                {
                    item.a(true);
                    if (item.F() is IGridPropertyItemListProvider)
                    {
                        GridItemWrapper wrapper = new GridItemWrapper(item.F());
                        wrapper.IsMarked = true;
                        item.A((IGridPropertyItem)wrapper);
                    }
                }
                items.Add(item);
            }));

            // State callback. States excluded by source.e are skipped, and the value is read for
            // this row from the plan or interactive source according to mode.
            source.A(new Action<o.EnabledPropertyDefinition>(state =>
            {
                if (source.e(state))
                    return;

                object value = null;
                // Any mode other than Plan or Interactive leaves value null, which is shown as
                // "[None]".
                switch (mode)
                {
                    case ValueMode.Plan:
                        value = source.X().Bv().a(rowIndex, state);
                        break;
                    case ValueMode.Interactive:
                        value = source.X().Bv().A(rowIndex, state);
                        break;
                }

                string displayText;
                if (value != null)
                {
                    Dorvetec.DorvetecEnums.NumericDataType dataType = state.Crc;
                    // Integer and Real values use the N format, so 1234.5 shows as 1,234.50 under
                    // an en-US culture; other types use ToString.
                    if (dataType == Dorvetec.DorvetecEnums.NumericDataType.Integer || dataType == Dorvetec.DorvetecEnums.NumericDataType.Real)
                        displayText = string.Format("{0:N}", value);
                    else
                        displayText = value.ToString();

                    if (state.Crc == Dorvetec.DorvetecEnums.NumericDataType.Integer || state.Crc == Dorvetec.DorvetecEnums.NumericDataType.Real)
                    {
                        Dorvetec.DorvetecEnums.UnitType unitType = state.GetUnitTypeForParameter(-1);
                        // When a unit type is set, the value is converted to the model's units,
                        // with an int widened to double first. The text is then rebuilt with the
                        // unit label, replacing the earlier text.
                        if (unitType != Dorvetec.DorvetecEnums.UnitType.Unspecified)
                        {
                            if (value is double)
                                value = kY.a(unitType, modelRecord.GetUnitsFor(unitType), modelRecord.UnitConversions, (double)value);
                            else if (value is int)
                                value = kY.a(unitType, modelRecord.GetUnitsFor(unitType), modelRecord.UnitConversions, (double)(int)value);
                            displayText = string.Format("{0:N} {1}", value, kY.A(unitType, modelRecord.GetUnitsFor(unitType)));
                        }
                    }
                }
                else
                {
                    displayText = "[None]";
                }

                // States without a category go under "States", and the prefix is applied the same
                // way as for properties.
                string category = state.dXs;
                if (string.IsNullOrWhiteSpace(category))
                    category = "States";
                if (!string.IsNullOrWhiteSpace(categoryPrefix))
                    category = categoryPrefix + "/" + category;

                GridItem categoryItem = items.A(category);
                // The getter returns the captured text, so the item shows the value as it was when
                // the grid was built.
                GridItem item = new GridItem(state.Name, categoryItem, displayText, displayText, Dorvetec.PropertyGridFeel.none, state.Description,
                    new PropertyDescriptorBase<string>(() => displayText, null, null, null, null, null, null, null, null));
                item.dVs = state.DisplayName;
                item.a(true);
                items.Add(item);
            }));

            // Target callback. For each target it adds a header item with four read-only children:
            // value, status, probability and expected value.
            source.A(new Action<o.oQ>(target =>
            {
                ModelAddIns.Kd result = source.X().BW().A(rowIndex, target);
                string expectedText = null;

                // For any other mode, value stays NaN. It is then shown as the target's
                // NoValueLabel, and expectedText stays null.
                double value = double.NaN;
                switch (mode)
                {
                    case ValueMode.Plan:
                        value = result.BXI;
                        break;
                    case ValueMode.Interactive:
                        value = result.BXk;
                        break;
                }

                string valueText;
                if (double.IsNaN(value))
                {
                    valueText = target.NoValueLabel;
                }
                else
                {
                    switch (target.BJ())
                    {
                        // For Number and Currency, the expected text is set only when result.B()
                        // is not NaN, and any unit label is appended to both texts.
                        case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number:
                        case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Currency:
                            valueText = value.ToString("N");
                            if (!double.IsNaN(result.B()))
                                expectedText = result.B().ToString("N");
                            if (target.Bj() != Dorvetec.DorvetecEnums.UnitType.Unspecified)
                            {
                                string units = " " + kY.A(target.Bj(), modelRecord.GetUnitsFor(target.Bj()));
                                valueText = valueText + units;
                                if (!string.IsNullOrWhiteSpace(expectedText))
                                    expectedText = expectedText + units;
                            }
                            break;
                        case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                            // The number is converted by Publishing.lT.A and added to the model's
                            // StartTime before it is turned into text.
                            valueText = (modelRecord.aO().StartTime + Publishing.lT.A(value)).ToString();
                            if (!double.IsNaN(result.B()))
                                expectedText = (modelRecord.aO().StartTime + Publishing.lT.A(result.B())).ToString();
                            break;
                        default:
                            // Other formats always set the expected text, even when result.B() is
                            // NaN.
                            valueText = value.ToString();
                            expectedText = result.B().ToString();
                            break;
                    }
                }

                string category = target.CategoryName;
                if (string.IsNullOrWhiteSpace(category))
                    category = "Targets";
                if (!string.IsNullOrWhiteSpace(categoryPrefix))
                    category = categoryPrefix + "/" + category;

                GridItem categoryItem = items.A(category);
                GridItem targetItem = GridItem.A(target.Name, target.DisplayName, categoryItem, target.Description, false);
                items.Add(targetItem);

                GridItem valueItem = new GridItem(mode == ValueMode.Interactive ? "Interactive Value" : "Plan Value", targetItem, valueText, valueText,
                    Dorvetec.PropertyGridFeel.none, null,
                    new PropertyDescriptorBase<string>(() => valueText, null, null, null, null, null, null, null, null));
                valueItem.a(true);
                items.Add(valueItem);

                // getStatus is called once for the initial text and is also handed to the
                // descriptor as its getter, so the descriptor reads the status from result instead
                // of from a captured string.
                Func<string> getStatus = () =>
                {
                    switch (mode)
                    {
                        case ValueMode.Plan:
                            return result.BXi;
                        case ValueMode.Interactive:
                            return result.BXL;
                        default:
                            return null;
                    }
                };
                string status = getStatus();
                GridItem statusItem = new GridItem("Status", targetItem, status, status, Dorvetec.PropertyGridFeel.none, null,
                    new PropertyDescriptorBase<string>(getStatus, null, null, null, null, null, null, null, null));
                statusItem.a(true);
                items.Add(statusItem);

                // modelRecord.Bs() is treated as a percent. With 80 the threshold is 0.8, so a
                // probability of 0.75 counts as below it and the item's second text becomes null.
                // A NaN probability leaves the text empty, the color Empty and the flag false.
                double probability = result.B(modelRecord.aO().e());
                string probabilityText = string.Empty;
                System.Drawing.Color probabilityColor = System.Drawing.Color.Empty;
                bool belowThreshold = false;
                if (!double.IsNaN(probability))
                {
                    probabilityText = probability.ToString("P");
                    if (probability < modelRecord.Bs() / 100d)
                        belowThreshold = true;
                    probabilityColor = result.A(target.BI(), Dorvetec.Containers.BoundsType.WithinBounds);
                }
                GridItem probabilityItem = new GridItem("Probability", targetItem, probabilityText, belowThreshold ? null : probabilityText,
                    Dorvetec.PropertyGridFeel.none, null,
                    new PropertyDescriptorBase<string>(() => probabilityText, null, null, null, null, null, null, null, () => probabilityColor));
                probabilityItem.a(true);
                items.Add(probabilityItem);

                // expectedText can be null here, for example when the value or the expected number
                // is NaN.
                GridItem expectedItem = new GridItem("Expected Value", targetItem, expectedText, expectedText, Dorvetec.PropertyGridFeel.none, null,
                    new PropertyDescriptorBase<string>(() => expectedText, null, null, null, null, null, null, null, null));
                expectedItem.a(true);
                items.Add(expectedItem);
            }));
        }

        /// <summary>
        /// Uses the same owner callbacks and exclusions as AddGridItems, but ignores rows, prefixes
        /// and fallback names. Only non-blank categories are added, and the collection itself
        /// decides what to do with duplicates.
        /// </summary>
        public void CollectCategories(PropertyDefinition parent, ICollection<string> categories)
        {
            o.op source = (instance.Cou as TableProperty).Owner;

            source.A(new Action<BaseProperty>(property =>
            {
                if (source.m(property))
                    return;
                string category = property.GetCategoryCore(parent != null ? parent.ay() : null);
                if (!string.IsNullOrWhiteSpace(category))
                    categories.Add(category);
            }));
            source.A(new Action<o.EnabledPropertyDefinition>(state =>
            {
                if (source.e(state))
                    return;
                string category = state.dXs;
                if (!string.IsNullOrWhiteSpace(category))
                    categories.Add(category);
            }));
            source.A(new Action<o.oQ>(target =>
            {
                string category = target.CategoryName;
                if (!string.IsNullOrWhiteSpace(category))
                    categories.Add(category);
            }));
        }
        #endregion

        #region Serialization Methods

        /// <summary> Writes the table data. </summary>
        /// <param name="w">The XML writer.</param>
        /// <param name="context">The serialization context.</param>
        public void WriteTableData(System.Xml.XmlWriter w, bm context,
            RO definition)
        {
            // Writes the Rows element and hands bL.A a path built from the definition's parent and
            // name, together with WriteRows as the callback. A parent named Plant and a table
            // named Shifts give Models\Plant\TableData\Shifts.xml.
            w.WriteStartElement(RowsElementName);
            bL.A(w, context,
                "Models\\" + definition.Parent.Name +
                "\\TableData\\" + definition.Name + ".xml",
                (writer, ctx) => { WriteRows(writer, ctx, definition); });
            w.WriteEndElement();
        }
        private void WriteRows(System.Xml.XmlWriter w, bm context,
            RO definition)
        {
            // Each row becomes a Row element. Its target results follow the row's own data only
            // when the license check on definition.BY() passes, and RowReader reads a
            // TargetResults element through the same BW() object.
            foreach (OS row in this.Rows)
            {
                {
                    w.WriteStartElement("Row");
                    row.b(w, context);
                    if (Licensing.BC.A(definition.BY()).q())
                    {
                        definition.BW().A(w, definition, row.CPL);
                    }
                    w.WriteEndElement();
                }
            }
        }
        #endregion

        #region Deserialization Methods

        /// <summary>
        /// Reads the table data.
        /// </summary>
        /// <param name="r">The XML reader.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool ReadTableData(System.Xml.XmlReader r, LoadContext context,
            RO definition)
        {
            // The scopes open from outer to inner and close in reverse order. If any link in the
            // null-conditional chain is null, using receives null and disposes nothing.
            using (CurrentInstance?.dXM?.DRw?.bh()?.b())
            {
                using (this.Rows.D())
                {
                    using (this.SuspendUpdates())
                    {
                        // definition.Bv().F() is passed as the first callback. The second reads
                        // rows under definition.Parent.DR(), first through bL.A with ReadRows and,
                        // if that returns false, straight from the current reader.
                        return bL.A(r, RowsElementName, null,
                        (reader) => definition.Bv().F(),
                        (reader) =>
                        {
                            using (definition.Parent.DR())
                            {
                                if (bL.A(reader, context, (innerReader, innerContext) => this.ReadRows(innerReader, innerContext, definition), false))
                                    return true;
                                return this.ReadRows(reader, context, definition);
                            }
                        },
                        null);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Row elements within the Rows element.
        /// </summary>
        /// <param name="r">The XML reader.</param>
        /// <returns>True if successful, false if not.</returns>
        private bool ReadRows(System.Xml.XmlReader r, LoadContext context,
            RO definition)
        {
            // RowReader is a readonly struct passed by in, so the InitialCount taken here stays
            // fixed for the whole read.
            RowReader rowReader = new RowReader(context, definition, this.Rows);
            return bL.A(r, "Row", in rowReader);
        }
        #endregion

        /// <summary>
        /// Forwards every IGridPropertyItem member to the wrapped item and adds behavior only when
        /// building the list. AddGridItems creates it only for items that are list providers, so
        /// listProvider is not null there.
        /// </summary>
        private class GridItemWrapper : IGridPropertyItemListProvider, IGridPropertyItem
        {
            private IGridPropertyItem item;
            private IGridPropertyItemListProvider listProvider;
            private bool isMarked;

            public GridItemWrapper(IGridPropertyItem item)
            {
                this.item = item;
                listProvider = item as IGridPropertyItemListProvider;
            }

            public bool IsMarked
            {
                get { return isMarked; }
                set { isMarked = value; }
            }

            public GridItemCollection GetGridPropertyItemList(GridItemCollection items, PropertyDefinition definition)
            {
                // Only the entries the provider appends are flagged: with 3 items before and 2
                // added, indices 3 and 4 get a(IsMarked).
                int start = items.Count;
                listProvider.GetGridPropertyItemList(items, definition);
                for (int i = start; i < items.Count; i++)
                {
                    items[i].a(this.IsMarked);
                }
                return items;
            }

            public void SetProperty(object value)
            {
                item.SetProperty(value);
            }

            public object GetProperty()
            {
                return item.GetProperty();
            }

            public bool ValidateProperty(object value, ref string errorText)
            {
                return item.ValidateProperty(value, ref errorText);
            }

            public bool HasValidator()
            {
                return item.HasValidator();
            }

            public System.Type PropertyType
            {
                // PropertyType reports the wrapped item's ValueType.
                get { return item.ValueType; }
            }

            public bool IsVisible()
            {
                return item.IsVisible();
            }

            public bool IsEnabled()
            {
                return item.IsEnabled();
            }

            public void SetEnabled(bool enabled)
            {
                item.SetEnabled(enabled);
            }

            public System.Drawing.Color GetColor()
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
                get { return item.ErrorText; }
            }

            public IGridObjectCollection GetChildren()
            {
                return item.GetChildren();
            }
        }

        /// <summary>
        /// Handles the body elements inside each Row element; the attribute, begin, empty and end
        /// hooks do nothing.
        /// </summary>
        private readonly struct RowReader : bL.c
        {
            public RowReader(LoadContext context, RO definition, OO rows)
            {
                Context = context;
                Definition = definition;
                Rows = rows;
                InitialCount = Rows.Count;
            }

            private LoadContext Context { get; }
            private RO Definition { get; }
            private OO Rows { get; }
            private int InitialCount { get; }

            public void ReadAttributesAction(System.Xml.XmlReader r)
            {
            }

            public System.IDisposable ReadBeginBodyAction(System.Xml.XmlReader r)
            {
                return null;
            }

            public bool ReadBodyAction(System.Xml.XmlReader r)
            {
                // When Definition.Parent.dj() is true, the element is read inside the scope from
                // Definition.Bv().e(); otherwise using receives null.
                using (Definition.Parent.dj() ? Definition.Bv().e() : null)
                {
                    OS row;
                    if (r.Name == "Properties")
                    {
                        using (Rows.f())
                        {
                            // If no row has been added since the reader was created, Rows.C()
                            // supplies the row; otherwise the last row gets the element.
                            // Properties are read inside the Rows.f() scope.
                            if (Rows.Count == InitialCount)
                                row = Rows.C();
                            else
                                row = Rows[Rows.Count - 1];
                            return row.C(r, Context);
                        }
                    }
                    else if (r.Name == "TargetResults")
                    {
                        if (Rows.Count == InitialCount)
                            row = Rows.C();
                        else
                            row = Rows[Rows.Count - 1];

                        return Definition.BW().A(r, Context, Definition, row.CPL);
                    }
                    else if (r.Name == ModelAddIns.Kb.BXa)
                    {
                        if (Rows.Count == InitialCount)
                            row = Rows.C();
                        else
                            row = Rows[Rows.Count - 1];

                        return Definition.Bv().A(r, Context, Definition, row.CPL);
                    }

                    // An element with any other name returns false.
                    return false;
                }
            }

            public void ReadEmptyBodyAction(System.Xml.XmlReader r)
            {
            }

            public void ReadEndBodyAction(System.Xml.XmlReader r)
            {
            }
        }

        /// <summary>
        /// Selects which result set the grid items show. Other values leave state values null and
        /// target values NaN in AddGridItems.
        /// </summary>
        public enum ValueMode
        {
            Plan = 0,
            Interactive = 1,
        }
    }
}
