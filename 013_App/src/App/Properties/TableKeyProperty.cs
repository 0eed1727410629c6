/*
 * Ties an integer state variable to one column of another table, so that its value works as an
 * index into that table's entries. The TableKey setter resolves the text key "Table.Column"
 * through Table2.ResolveTableReferenceChecked. It also moves the link registration from the old
 * table to the new one and tells the owning table. Refresh and the table-change hooks re-resolve
 * by assigning TableKey to itself. The grid offers candidate keys and error text, ConvertToDisplay
 * turns a stored index into the referenced column's text, and the key is saved as an XML
 * attribute.
 */
namespace App.Properties
{
using AgentStatistics;
    using AddInContexts;
    using App.Bindings;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using App.Support;
    using App.Tables;
    using Parsing;
    using PropertyGrid;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ValueProviders;

    internal class TableKeyProperty : StateVariable2, GalteZa.IForeignKeyTableStateColumn
    {
        /// <summary>
        /// The resolved target table. It is null while the key is empty or does not resolve.
        /// </summary>
        internal Table2 ParentTable
        {
            get
            {
                return this._parentTable;
            }
        }

        internal PropertyDefinition Column
        {
            get
            {
                return this._column;
            }
        }

        /// <summary>
        /// The getter rebuilds the key from the resolved table and column names, so a rename of
        /// either shows up here. For table Parts and column Id it returns "Parts.Id". When the key
        /// is unresolved, the stored raw text comes back unchanged.
        /// </summary>
        public string TableKey
        {
            get
            {
                if ((this._parentTable != null) && (this._column != null))
                {
                    return string.Format("{0}.{1}", this._parentTable.Name, this._column.Name);
                }
                return this._tableKey;
            }
            set
            {
                // The raw text is stored even if it fails to resolve, so GetTableKeyError can
                // report it and a later self-assignment can retry it.
                this._tableKey = value;
                Tuple<Table2, PropertyDefinition> tuple = Table2.ResolveTableReferenceChecked(this._tableKey, this.GetParentFacility(), this.GetParentState());
                // Link bookkeeping runs only when the resolved pair differs from the current one.
                // Assigning the same key again skips it and only repeats the notifications below.
                if ((tuple.Item1 != this._parentTable) || (tuple.Item2 != this._column))
                {
                    if (this._parentTable != null)
                    {
                        // The property is removed from the old table's links before the fields are
                        // overwritten, because afterwards that table is no longer reachable from
                        // here.
                        this._parentTable.RemoveLink(this);
                    }
                    this._parentTable = tuple.Item1;
                    this._column = tuple.Item2;
                    // The owning table is told only after both fields hold the new pair.
                    if (this.GetParentState() != null)
                    {
                        this.GetParentState().HandleColumnUpdate(this);
                    }
                    // A half-resolved pair, such as a table with no column, is never linked.
                    if ((this._parentTable != null) && (this._column != null))
                    {
                        this._parentTable.AddLink(this);
                    }
                }
                // Which of the two forwarding calls is made depends on whether the key currently
                // resolves. Both calls pass the same resource string.
                if (this.GetParentFacility() != null)
                {
                    if (this.GetTableKeyError() != null)
                    {
                        this.GetParentFacility().ForwardElementRenamed(this, ResourceStrings.anP());
                    }
                    else
                    {
                        this.GetParentFacility().ForwardElementRenamedNotify(this, ResourceStrings.anP());
                    }
                }
            }
        }

        /// <summary>
        /// Reports one less than the base class does.
        /// </summary>
        protected override int LastPropertyNumber
        {
            get
            {
                return (base.LastPropertyNumber - 1);
            }
        }

        /// <summary>
        /// Always passes true and NumericDataType.Integer to the base, so stored values are
        /// integers that serve as indexes.
        /// </summary>
        public TableKeyProperty(string name, bool flag) : base(name, true, flag, NumericDataType.Integer)
        {
        }

        /// <summary>
        /// Compares by name and requires Column to be set. Its only caller, GetColumnAt, checks
        /// that first.
        /// </summary>
        private bool MatchesColumn(PropertyInstance instance)
        {
            return (instance.Name == this.Column.Name);
        }

        private string GetTableKeyValue()
        {
            return this.TableKey;
        }

        /// <summary>
        /// Builds the grid's choice list. For each table of the owning facility that does not
        /// reference the owning table, every column handed to the callback of A for which J returns
        /// true becomes "Table.Column". Returns an empty array when there is no facility.
        /// </summary>
        private string[] CollectTableKeyChoices()
        {
            List<string> names = new List<string>();

            FacilityModel facility = this.GetParentFacility();
            if (facility != null)
            {
                foreach (Table2 table in facility.GetTables())
                {
                    if (!table.ReferencesTable(this.GetParentState()))
                    {
                        table.GetScopeContext().A(delegate (PropertyDefinition column) {
                            if (table.GetScopeContext().J(column))
                            {
                                names.Add(string.Format("{0}.{1}", table.Name, column.Name));
                            }
                        });
                    }
                }
            }
            return names.ToArray();
        }

        private string[] GetTableKeyChoices()
        {
            return this.CollectTableKeyChoices();
        }

        private string GetTableKeyErrorText()
        {
            return this.GetTableKeyError();
        }

        /// <summary>
        /// The facility is the Parent of the owning table, or null when this property is not
        /// attached to one.
        /// </summary>
        private FacilityModel GetParentFacility()
        {
            if (this.GetParentState() != null)
            {
                return this.GetParentState().Parent;
            }
            return null;
        }

        /// <summary>
        /// Despite its name, this returns the table that owns this property. It is reached through
        /// Owner.dYw when that is a TableStateDefinition with a table; otherwise the result is
        /// null.
        /// </summary>
        public Table2 GetParentState()
        {
            if (((base.Owner != null) && (base.Owner.dYw is TableStateDefinition)) && (((TableStateDefinition) base.Owner.dYw).Table() != null))
            {
                return ((TableStateDefinition) base.Owner.dYw).Table().GetOwnerTable();
            }
            return null;
        }

        /// <summary>
        /// A null or empty key is not an error. Only non-empty text with a null table or column
        /// yields the error string.
        /// </summary>
        private string GetTableKeyError()
        {
            if (string.IsNullOrEmpty(this._tableKey) == false)
            {
                if ((this._parentTable == null) || (this._column == null))
                {
                    return ResourceStrings.Sg();
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one editable-list item under its own category, wired to GetTableKeyValue,
        /// SetTableKey, GetTableKeyChoices and GetTableKeyErrorText, so edits go through the
        /// TableKey setter.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList itemList, PropertyGridContext context)
        {
            base.GetGridPropertyItemList(itemList, context);
            PropertyGridItem category1 = itemList.AddCategory(ResourceStrings.df());
            itemList.Add(new PropertyGridItem(ResourceStrings.anP(), category1, this.TableKey, string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.anp(), new GridPropertyBase<string>(new Func<string>(this.GetTableKeyValue), new Action<string>(this.SetTableKey), null, new Func<string[]>(this.GetTableKeyChoices), new Func<string>(this.GetTableKeyErrorText), null, null, null, null)));
            return itemList;
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.Qh();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.QH();
        }

        /// <summary>
        /// Turns a stored value into display text. A double is truncated, so 2.7 gives index 2; an
        /// int or IndexedName gives its index; any other type keeps -1. With no resolved key, index
        /// 4 shows as "5". With a resolved key and an index inside the entry list, the column's
        /// text in that entry is shown, or "(Unknown)" on ArgumentException. Every other case
        /// returns value.ToString(), so -1 shows as "-1", and null is returned as is.
        /// </summary>
        public object ConvertToDisplay(object value)
        {
            if (value != null)
            {
                int index = -1;
                if (value is double)
                {
                    double num3 = (double) value;
                    index = (int) num3;
                }
                else if (value is int)
                {
                    int num2 = (int) value;
                    index = num2;
                }
                else if (value is IndexedName)
                {
                    IndexedName indexedName = (IndexedName) value;
                    index = indexedName.GetIndex();
                }
                if ((this.ParentTable == null) || (this.Column == null))
                {
                    if (index >= 0)
                    {
                        int num = index + 1;
                        return num.ToString();
                    }
                }
                // Both bounds are checked before the list returned by d() is indexed.
                if ((this.ParentTable != null) && (this.Column != null) && (index >= 0) && (index < this.ParentTable.GetNameStore().d().Count))
                {
                    try
                    {
                        return (string) this.ParentTable.GetNameStore().d()[index].GetStringValue(this.Column.Name);
                    }
                    catch (ArgumentException)
                    {
                        return "(Unknown)";
                    }
                }
                return value.ToString();
            }
            return value;
        }

        /// <summary>
        /// Returns null for an unresolved key, for an index outside the entry list, or on
        /// ArgumentException. Otherwise it returns the result of the entry's A call with
        /// MatchesColumn and RuleOrigin.Cod.
        /// </summary>
        public PropertyInstance GetColumnAt(int index)
        {
            if (((this.ParentTable == null) || (index < 0)) || (this.Column == null))
            {
                return null;
            }
            if ((index >= this.ParentTable.GetNameStore().d().Count) || (index < 0))
            {
                return null;
            }
            try
            {
                return this.ParentTable.GetNameStore().d()[index].A(new Predicate<PropertyInstance>(this.MatchesColumn), RuleOrigin.Cod);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Re-registers with the resolved table when the state is inserted again, since the fields
        /// survive removal. An unresolved key registers nothing.
        /// </summary>
        public override void NotifyStateInserted()
        {
            this._parentTable?.AddLink(this);
            base.NotifyStateInserted();
        }

        /// <summary>
        /// Takes this property out of the referenced table's links before the base removal runs.
        /// </summary>
        public override void NotifyStateRemoved()
        {
            this._parentTable?.RemoveLink(this);
            base.NotifyStateRemoved();
        }

        /// <summary>
        /// Assigning TableKey to itself reruns resolution. This happens on an indirect refresh, or
        /// whenever the key currently fails, so a table or column added later can make it resolve.
        /// The base refresh runs afterwards.
        /// </summary>
        public override void Refresh(ReferenceKind kind)
        {
            if ((kind == ReferenceKind.Indirect) || (this.GetTableKeyError() != null))
            {
                this.TableKey = this.TableKey;
            }
            base.Refresh(kind);
        }

        /// <summary>
        /// Re-resolves only for a Cmi change to the table this key points at. The getter supplies
        /// the current names.
        /// </summary>
        public override void UpdateForParentObjectTableChange(Table2 table, ChangeKind change)
        {
            if ((this._parentTable == table) && (change == ChangeKind.Cmi))
            {
                this.TableKey = this.TableKey;
            }
            base.UpdateForParentObjectTableChange(table, change);
        }

        /// <summary>
        /// Re-resolves when the referenced column of the referenced table changes with Cmi or CmE.
        /// </summary>
        public override void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind change)
        {
            if (((this._parentTable == table) && (this._column == column)) && ((change == ChangeKind.Cmi) || (change == ChangeKind.CmE)))
            {
                this.TableKey = this.TableKey;
            }
            base.UpdateForParentObjectTableColumnChange(table, column, change);
        }

        /// <summary>
        /// A missing or empty attribute leaves the key untouched. Otherwise the setter resolves it
        /// at once and keeps the raw text even if it does not resolve.
        /// </summary>
        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context)
        {
            base.ReadXmlAttributes(reader, context);
            string attribute = reader.GetAttribute("TableKey");
            if (string.IsNullOrEmpty(attribute) == false)
            {
                this.TableKey = attribute;
            }
        }

        /// <summary>
        /// Writes the getter's value, so a resolved key is saved under the current table and column
        /// names.
        /// </summary>
        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context)
        {
            base.WriteXmlAttributes(writer, context);
            if (string.IsNullOrEmpty(this.TableKey) == false)
            {
                XmlHelper.a(writer, "TableKey", this.TableKey);
            }
        }

        private void SetTableKey(string value)
        {
            this.TableKey = value;
        }

        /// <summary>
        /// Values are held as int in tables. ConvertToDisplay also accepts the IndexedName used for
        /// export.
        /// </summary>
        public override System.Type TableType
        {
            get
            {
                return typeof(int);
            }
        }

        public override System.Type ExportTableType
        {
            get
            {
                return typeof(IndexedName);
            }
        }

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            return new global::App.Properties.StateRunSpaceFactory(this, context);
        }

        /// <summary>
        /// -1 means no entry: ConvertToDisplay shows it as "-1", and GetColumnAt returns null for
        /// it.
        /// </summary>
        protected override double DefaultInitialValue
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// This property supports neither dimensions nor a unit type.
        /// </summary>
        protected override bool SupportsDimensions
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsUnitType
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Raw key text as last assigned. The two fields below hold what it resolved to.
        /// </summary>
        private string _tableKey;
        private Table2 _parentTable;
        private PropertyDefinition _column;
    }
}
