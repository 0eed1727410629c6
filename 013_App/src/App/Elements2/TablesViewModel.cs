/*
 * Backs the tables view of a model. It finds which table owns a selected object and selects it. It
 * adds, removes, reorders and toggles key fields and states, turns schemas into tables and a table
 * into a repeat group, and manages import and export bindings. It also copies tables through a
 * clipboard session and builds node and relation lists for a schema diagram. Most changes go
 * through the project context's UndoManager, either executed as one of the nested IUndoableAction
 * classes or recorded after the work is done, so undo and redo act on the same objects. Selection
 * (GetSelectedTable, SelectedProperty, SelectedState, SelectedTarget, SelectedObjects) comes from
 * the base class and is read when each operation runs, so the caller selects first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Bindings;
using App.Commands.Tables;
using App.Definitions;
using App.EditHelpers;
using App.Edits;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Tables;
using App.Tokens;
using App.ViewStates;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Parsing;
using StepDefinitions;
using Targets;
using ValueProviders;
using App.Support2;

namespace App.Elements2
{
    /// <summary>
    /// Table view over the facility's Table2 list. Lookup helpers such as GetTables,
    /// GetSelectedTable, SelectItem and the Selected* members are inherited, and this class adds
    /// the table-specific editing on top of them.
    /// </summary>
    internal class TablesViewModel : TableSelectionControllerBase
    {
        /// <summary>
        /// One diagram node per table. RefreshDiagram clears and refills it, and ShowSchemaViewer
        /// hands it to the editor together with RelationNodes.
        /// </summary>
        public readonly BindingList<Dorvetec.Subdermal.TableDiagrammer_Table> TableNodes = new BindingList<Dorvetec.Subdermal.TableDiagrammer_Table>();

        /// <summary>
        /// One-to-many edges between diagram tables, rebuilt from each table's foreign keys and
        /// links by RefreshDiagram.
        /// </summary>
        public readonly BindingList<Dorvetec.Subdermal.TableDiagrammer_Relation> RelationNodes = new BindingList<Dorvetec.Subdermal.TableDiagrammer_Relation>();

        /// <summary>
        /// Shorthand for the inherited host. It can be null when no editor is attached, so
        /// SelectObject and ShowSchemaViewer check it before use.
        /// </summary>
        private ITableViewHost TableEditor => TableViewHost;

        public TablesViewModel(ProjectController controller, ExperimentRunner model)
            : base(controller, model)
        {
        }

        /// <summary>
        /// Marks this view as the one showing literal tables.
        /// </summary>
        public override Table2.ValueSource TableViewType
        {
            get
            {
                return Table2.ValueSource.Literal;
            }
        }

        /// <summary>
        /// Passed to ImportTables by az as the reason for a re-import.
        /// </summary>
        protected override LogLevel2 ImportReasonContext
        {
            get
            {
                return LogLevel2.Member1;
            }
        }

        public override string EmptyNotification
        {
            get
            {
                return LocalizedStrings.EmptyTableViewNotification();
            }
        }

        /// <summary>
        /// Two different element names are used for saved view state: "StandardTables" here and
        /// "Tables" for XmlViewStateElementName. A change to either makes previously saved state
        /// unreadable under that name.
        /// </summary>
        public override string ViewStateXmlElementName
        {
            get
            {
                return "StandardTables";
            }
        }

        public override string Description
        {
            get
            {
                return LocalizedStrings.DataTableViewDescription();
            }
        }

        protected override string XmlViewStateElementName
        {
            get
            {
                return "Tables";
            }
        }

        /// <summary>
        /// Tests the item against five kinds in turn: object instance, property definition, table
        /// row (through its Instance), state variable and table target. The first table that claims
        /// it gives true. An item of another kind, or one that no table claims, is passed to the
        /// base class, so the base still decides for non-table objects.
        /// </summary>
        public override bool OwnsObject(object item)
        {
            ObjectInstance instance = item as ObjectInstance;
            if (instance != null)
            {
                foreach (Table2 current in GetTables())
                {
                    if (current.IsDefinitionOwner(instance))
                    {
                        return true;
                    }
                }
            }
            PropertyDefinition property = item as PropertyDefinition;
            if (property != null)
            {
                foreach (Table2 current2 in GetTables())
                {
                    if (current2.HasProperty(property))
                    {
                        return true;
                    }
                }
            }
            TableRow row = item as TableRow;
            if (row != null)
            {
                foreach (Table2 current3 in GetTables())
                {
                    if (current3.IsDefinitionOwner(row.Instance))
                    {
                        return true;
                    }
                }
            }
            StateVariable2 state = item as StateVariable2;
            if (state != null)
            {
                foreach (Table2 current4 in GetTables())
                {
                    if (current4.HasState(state))
                    {
                        return true;
                    }
                }
            }
            TableTarget target = item as TableTarget;
            if (target != null)
            {
                foreach (Table2 current5 in GetTables())
                {
                    if (current5.HasMemberElement(target))
                    {
                        return true;
                    }
                }
            }
            return base.OwnsObject(item);
        }

        /// <summary>
        /// Follows the same type checks as OwnsObject, but selects the owning table and then the
        /// member inside it. Unlike OwnsObject, states are tried before rows. Only the first
        /// matching table is used, and propertyName reaches only the base call.
        /// </summary>
        public override bool SelectObject(object item, string propertyName)
        {
            ObjectInstance instance = item as ObjectInstance;
            if (instance != null)
            {
                foreach (Table2 current in GetTables())
                {
                    if (current.IsDefinitionOwner(instance))
                    {
                        SelectItem(current);
                        return true;
                    }
                }
            }
            PropertyDefinition property = item as PropertyDefinition;
            if (property != null)
            {
                foreach (Table2 current2 in GetTables())
                {
                    if (current2.HasProperty(property))
                    {
                        SelectItem(current2);
                        SelectProperty(property);
                        return true;
                    }
                }
            }
            StateVariable2 state = item as StateVariable2;
            if (state != null)
            {
                foreach (Table2 current3 in GetTables())
                {
                    if (current3.HasState(state))
                    {
                        SelectItem(current3);
                        SelectDataItem(state);
                        return true;
                    }
                }
            }
            TableRow row = item as TableRow;
            if (row != null)
            {
                foreach (Table2 current4 in GetTables())
                {
                    if (current4.IsDefinitionOwner(row.Instance))
                    {
                        SelectItem(current4);
                        // Without a table editor the table is still selected and true is returned.
                        // Only the row highlight is skipped.
                        if (TableEditor != null)
                        {
                            TableEditor.SelectRow(current4, row);
                        }
                        return true;
                    }
                }
            }
            TableTarget target = item as TableTarget;
            if (target != null)
            {
                foreach (Table2 current5 in GetTables())
                {
                    if (current5.HasMemberElement(target))
                    {
                        SelectItem(current5);
                        SelectObject2(target);
                        return true;
                    }
                }
            }
            return base.SelectObject(item, propertyName);
        }

        /// <summary>
        /// The three add operations differ only in the facility method that the command's
        /// CreateTable calls: AddNewTable, CreateTable or CreateNamedTable(null). Running them
        /// through UndoManager.Execute makes the new table undoable.
        /// </summary>
        public void AddTable()
        {
            GetController().GetProjectContext().UndoManager.Execute(new NewTableCommand(GetController(), GetModel()));
        }

        public void AddChildTable()
        {
            GetController().GetProjectContext().UndoManager.Execute(new NewChildTableCommand(GetController(), GetModel()));
        }

        public void AddEmptyTable()
        {
            GetController().GetProjectContext().UndoManager.Execute(new NewEmptyTableCommand(GetController(), GetModel()));
        }

        /// <summary>
        /// Offers one option for the context's own properties (Parent) and one per repeating
        /// property, ordered by name and labelled "Context.Group" (RepeatGroup). For example, a
        /// context "Order" with groups "Notes" and "Lines" gives the options "Order", "Order.Lines"
        /// and "Order.Notes". The user ticks which ones to create, and each ticked option becomes a
        /// new table wired to the parent table.
        /// </summary>
        public void ImportSchema(PropertyGridContext context)
        {
            List<TableImportOption> list = new List<TableImportOption>();
            list.Add(new TableImportOption(context.Name, false, context.GetProperties(), TableRelationships.Parent));
            foreach (RepeatingPropertyDefinition current in from x in context.GetProperties().OfType<RepeatingPropertyDefinition>()
                                                            orderby x.Name
                                                            select x)
            {
                TableImportOption current2 = new TableImportOption(context.Name + "." + current.Name, false, current.ChildDefinitions, TableRelationships.RepeatGroup);
                list.Add(current2);
            }
            // Every option starts unticked (second constructor argument false). If the prompt
            // returns false, nothing is created.
            if (!GetController().GetHostWindow().PromptWithDataList(list, LocalizedStrings.AddDataTablesFromSchemaTitle(), String.Format(LocalizedStrings.AddDataTablesFromSchemaPrompt()), false, false))
            {
                return;
            }
            // Holds the Parent table once it is created. The Parent option is always first in the
            // list, so it is set before any repeat-group option is handled.
            Table2 anchorWhenParent = null;
            string name = string.Empty;
            // Filled by CreateTableFromSchema with the parent's key name, e.g. "OrderName", only
            // when the parent is created. Later repeat-group calls pass it back unchanged to build
            // their foreign key. It stays empty if the parent is not ticked, but then no parent
            // table exists either.
            string newTableName = string.Empty;
            foreach (TableImportOption current3 in list)
            {
                if (current3.Create)
                {
                    if (current3.TypeOfSchema.Equals(TableRelationships.RepeatGroup))
                    {
                        // Drops the context prefix up to the first dot, so "Order.Lines" becomes
                        // "Lines".
                        name = current3.Schema.Substring(current3.Schema.IndexOf(".") + 1);
                    }
                    else
                    {
                        name = current3.Schema;
                    }
                    bool first = current3.TypeOfSchema.Equals(TableRelationships.Parent);
                    // Returns null for an option whose schema is null or empty. No table is made
                    // for it, and the option is skipped.
                    Table2 table = CreateTableFromSchema(current3.Relations, first, anchorWhenParent, name, ref newTableName);

                    if (table != null)
                    {
                        if (first)
                        {
                            anchorWhenParent = table;
                        }
                        ElementReferenceProperty keyProperty;
                        // When column 0 of the new table is an ElementReferenceProperty marked as
                        // key, it gets an initial value for each non-repeating schema property.
                        // For example, table "TblOrder" with property "Qty" adds the mapping "Qty"
                        // to "TblOrder.Qty".
                        if ((keyProperty = (table.GetScopeContext().GetPropertyAt(0) as ElementReferenceProperty)) != null && table.GetScopeContext().IsKeyProperty(keyProperty))
                        {
                            foreach (PropertyDefinition property in current3.Relations)
                            {
                                if (!(property is RepeatingPropertyDefinition))
                                {
                                    keyProperty.GetInitialPropertyValues().Add(property.Name, table.Name + "." + property.Name);
                                }
                            }
                        }
                        else if (anchorWhenParent != null && current3.TypeOfSchema.Equals(TableRelationships.RepeatGroup))
                        {
                            ElementReferenceProperty parentKeyProperty;
                            if ((parentKeyProperty = (anchorWhenParent.GetScopeContext().GetPropertyAt(0) as ElementReferenceProperty)) != null && anchorWhenParent.GetScopeContext().IsKeyProperty(parentKeyProperty))
                            {
                                RepeatingPropertyDefinition repeatGroup = current3.Relations.RepeatingParent;
                                string text = current3.Schema.Substring(current3.Schema.IndexOf('.') + 1);
                                if (repeatGroup != null && repeatGroup.Name.Equals(text))
                                {
                                    string text2 = table.Name;
                                    parentKeyProperty.GetInitialPropertyValues().Add(repeatGroup.Name, text2);
                                    foreach (PropertyDefinition childProperty in repeatGroup.ChildDefinitions)
                                    {
                                        parentKeyProperty.GetInitialPropertyValues().Add(repeatGroup.Name + "[0]." + childProperty.Name, text2 + "." + childProperty.Name);
                                    }
                                }
                            }
                        }
                        // A definition copied from the schema may switch on a property that the
                        // new table does not have. Its switch name and values are cleared so it
                        // does not point at a missing column.
                        foreach (PropertyDefinition definition in table.GetScopeContext().GetDefinitions())
                        {
                            if (!string.IsNullOrWhiteSpace(definition.SwitchPropertyName) && table.GetScopeContext().GetDefinitions().FindProperty(definition.SwitchPropertyName, RuleOrigin.Any) == null)
                            {
                                definition.SwitchPropertyName = string.Empty;
                                definition.SwitchValues = string.Empty;
                            }
                        }
                        // Clears ParentPropertyName on every definition of the new table that has
                        // a ParentProperty, including the key and foreign key added during
                        // creation.
                        foreach (PropertyDefinition definition2 in table.GetScopeContext().GetDefinitions())
                        {
                            if (definition2.ParentProperty != null)
                            {
                                definition2.ParentPropertyName = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and fills one table from a schema and returns it, or null when the schema is
        /// null or empty. The table is added to the facility before the undo scope opens. The key
        /// column, any missing string lists, the copied definitions and the foreign key are then
        /// added inside one scope, which ends with a recorded NewTableCommand.
        /// </summary>
        private Table2 CreateTableFromSchema(PropertyDefinitionSet schema, bool isParent, Table2 parentTable, string baseName, ref string keyPropertyName)
        {
            if (schema == null || schema.Count == 0)
            {
                return null;
            }
            // For example baseName "Lines" gives "TblLines". GetUniqueName may change it when that
            // name is already taken.
            string text = "Tbl" + baseName;
            Table2 tableForInsert = GetModel().GetFacility().AddNamedTable(GetModel().GetFacility().GetUniqueName(text, false));
            // The schema is written to memory before any change is made, and the same bytes are
            // read back into the table below. This copies the definitions instead of sharing the
            // schema's objects.
            MemoryStream memoryStream = new MemoryStream();
            XmlWriteContext context = new XmlWriteContext();
            using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, XmlSettings.DocumentWriterSettings))
            {
                schema.WriteXml(xmlWriter, context, null, true);
            }
            using (GetController().GetProjectContext().UndoManager.CreateScope(null, null))
            {
                // Only a Parent table gets a key column, named baseName plus "Name" (e.g.
                // "OrderName"). Its type depends on the schema's owner. A FacilityModel gives an
                // object reference typed by baseName, a UserElementDefinition gives an element
                // reference pinned to that definition's id, and any other owner gives an element
                // reference to its ElementType.
                if (isParent)
                {
                    keyPropertyName = baseName + "Name";
                    PropertyDefinition keyProperty = null;
                    if (schema.Owner is FacilityModel)
                    {
                        keyProperty = new ObjectReferenceProperty(keyPropertyName);
                        tableForInsert.GetScopeContext().AddProperty(keyProperty);
                        ((ObjectReferenceProperty)keyProperty).ObjectTypeName = baseName;
                    }
                    else if (schema.Owner is UserElementDefinition)
                    {
                        keyProperty = new ElementReferenceProperty(keyPropertyName, typeof(UserElementDefinition));
                        ((ElementReferenceProperty)keyProperty).SetElementGuid((schema.Owner as UserElementDefinition).GetDefinitionId());
                        tableForInsert.GetScopeContext().AddProperty(keyProperty);
                    }
                    else
                    {
                        Type elementType = (schema.Owner as ElementDefinitionBase).ElementType;
                        keyProperty = new ElementReferenceProperty(keyPropertyName, elementType);
                        tableForInsert.GetScopeContext().AddProperty(keyProperty);
                    }
                    // Marking this column as key is what ImportSchema later checks through
                    // IsKeyProperty on column 0.
                    tableForInsert.GetScopeContext().SetKeyProperty(keyProperty);
                }
                // A list property needs its named list to exist in the facility. A missing list is
                // created as a string list, and AddListCommand is recorded in the same scope so
                // that undoing the import also removes the list.
                foreach (PropertyDefinition property in schema)
                {
                    ListPropertyDefinition listProperty;
                    if ((listProperty = (property as ListPropertyDefinition)) != null)
                    {
                        ListDefinition list = GetModel().GetFacility().GetLists().Find(listProperty.ListName);
                        if (list == null)
                        {
                            list = GetModel().GetFacility().CreateStringList(listProperty.ListName);
                            GetController().GetProjectContext().UndoManager.Record(new ListsView.AddListCommand(GetModel().GetFacility(), list), null, null);
                            ListDefinition sourceList;
                            // Items are copied only when the schema owner is a FacilityModel. A
                            // schema owned by an element definition leaves the new list empty.
                            if ((sourceList = (schema.Owner as FacilityModel)?.GetLists().Find(listProperty.ListName)) != null)
                            {
                                list.SetItems(sourceList.GetItems());
                            }
                        }
                    }
                }
                // The writer's stream was filled and closed, so a new stream over its bytes is
                // read from position zero.
                using (XmlReader xmlReader = XmlReader.Create(new MemoryStream(memoryStream.ToArray()), XmlSettings.ReaderSettings))
                {
                    xmlReader.MoveToContent();
                    LoadContext loadContext = new LoadContext(GetController().GetServices(), LoadContext.ExperimentFormat.Current);
                    tableForInsert.GetScopeContext().GetDefinitions().ReadXml(xmlReader, loadContext, tableForInsert.GetScopeContext(), false);
                }
                // A child table gets a foreign key named "Parent" plus the parent key, e.g.
                // "ParentOrderName", renamed if a copied column already uses that name. Its
                // TableKey "TblOrder.OrderName" is what RefreshDiagram splits at the dot. The key
                // is moved to index 0.
                if (parentTable != null)
                {
                    string tempName = "Parent" + keyPropertyName;
                    if (tableForInsert.GetScopeContext().FindPropertyByName(tempName) != null)
                    {
                        tempName = tableForInsert.GetScopeContext().GetUniqueName(tempName);
                    }
                    ForeignKeyProperty foreignKey = new ForeignKeyProperty(tempName);
                    tableForInsert.GetScopeContext().AddProperty(foreignKey);
                    foreignKey.TableKey = parentTable.Name + "." + keyPropertyName;
                    tableForInsert.GetScopeContext().MoveProperty(0, foreignKey);
                }
                // Recorded, not executed, because the table is already in the facility by this
                // point.
                GetController().GetProjectContext().UndoManager.Record(new NewTableCommand(GetController(), GetModel(), tableForInsert), null, null);
                return tableForInsert;
            }
        }

        /// <summary>
        /// For each reference entry other than the facility itself, ordered by name, yields every
        /// visible repeating property owned directly by that entry's property set, ordered by name,
        /// as ("Entry.Group", child definitions). The query is lazy and is evaluated only when
        /// enumerated.
        /// </summary>
        public IEnumerable<Tuple<string, PropertyDefinitionSet>> SaveTables()
        {
            return (from x in GetModel().GetFacility().GetDefinitionRegistry().AllReferences
                    where IsForeignReference(x)
                    orderby x.Name
                    select x).SelectMany(z => from x in z.Definition.GetProperties().OfType<RepeatingPropertyDefinition>()
                                              where x.Owner == z.Definition.GetProperties() && x.GetVisiblitySetting(z.Definition.GetProperties())
                                              orderby x.Name
                                              select Tuple.Create(z.Name + "." + x.Name, x.ChildDefinitions));
        }

        /// <summary>
        /// Removes the selected table through an undoable RemoveTableCommand. It does nothing when
        /// no table is selected or the table does not belong to SelectionContext.
        /// </summary>
        public void HasCategories()
        {
            Table2 table = GetSelectedTable();
            if (table == null || !table.IsOwnedBy(SelectionContext))
            {
                return;
            }
            GetController().GetProjectContext().UndoManager.Execute(new RemoveTableCommand(GetController(), GetModel(), table));
        }

        /// <summary>
        /// Turns the selected table into a repeat group on the facility. The table is renamed to a
        /// unique "&lt;name&gt;_Original", and a RepeatingPropertyDefinition with the old name in
        /// category "Data" receives a copy of its columns other than foreign keys. For example,
        /// "Orders" becomes table "Orders_Original" plus group "Orders". The table keeps its
        /// position in the list.
        /// </summary>
        public void GetCategories()
        {
            Table2 table = GetSelectedTable();
            if (table != null && table.IsOwnedBy(SelectionContext))
            {
                FacilityModel parent = table.Parent;
                RepeatingPropertyDefinition repeatGroup = null;
                string name;
                string text;
                // List-change events are turned off so the remove and reinsert below are not
                // broadcast one by one. The finally block restores the previous setting and, if
                // events were on, sends a single reset.
                using (parent.SuspendScope())
                {
                    bool raiseListChangedEvents = parent.GetTableList().RaiseListChangedEvents;
                    parent.GetTableList().RaiseListChangedEvents = false;
                    try
                    {
                        name = table.Name;
                        text = parent.GetUniqueName(name + "_Original", false);
                        int num = parent.GetTableList().IndexOf(table);
                        // The table is removed, renamed and inserted back at its old index num,
                        // and InitializeRun is given that index and the facility.
                        parent.GetTableList().Remove(table);
                        table.Name = text;
                        repeatGroup = new RepeatingPropertyDefinition(name, parent);
                        repeatGroup.CategoryName = "Data";
                        parent.GetProperties().Add(repeatGroup);
                        bool flag = false;
                        MemoryStream memoryStream = new MemoryStream();
                        if (table.GetScopeContext().GetDefinitions() != null)
                        {
                            XmlWriteContext context = new XmlWriteContext();
                            using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, XmlSettings.DocumentWriterSettings))
                            {
                                // The filter leaves out ForeignKeyProperty columns. flag holds
                                // WriteXml's result and decides whether anything is read back.
                                flag = table.GetScopeContext().GetDefinitions().WriteXml(xmlWriter, context, (PropertyDefinition property) => !(property is ForeignKeyProperty), false);
                            }
                        }
                        // The non-short-circuit & evaluates both sides. The group's children are
                        // read only when bytes were written and WriteXml returned true.
                        if (memoryStream.Length != 0L & flag)
                        {
                            using (XmlReader xmlReader = XmlReader.Create(new MemoryStream(memoryStream.ToArray()), XmlSettings.ReaderSettings))
                            {
                                xmlReader.MoveToContent();
                                LoadContext loadContext = new LoadContext(GetController().GetServices(), LoadContext.ExperimentFormat.Current);
                                repeatGroup.ChildDefinitions.ReadXml(xmlReader, loadContext, null, true);
                            }
                        }
                        parent.GetTableList().Insert(num, table);
                        table.InitializeRun(num, parent);
                    }
                    finally
                    {
                        parent.GetTableList().RaiseListChangedEvents = raiseListChangedEvents;
                        if (raiseListChangedEvents)
                        {
                            parent.GetTableList().ResetBindings();
                        }
                    }
                }
                // Recorded after the change is made. RenameTableCommand.Do repeats the same
                // remove, rename, add-group and reinsert steps for redo.
                GetController().GetProjectContext().UndoManager.Record(new RenameTableCommand(table, name, text, repeatGroup, parent), null, null);
            }
        }

        /// <summary>
        /// Toggles whether the selected property is a key of the selected table, or, when no
        /// property is selected, whether the selected state is a key state. A selected property
        /// takes precedence.
        /// </summary>
        public void ToggleSelectedVisibility()
        {
            Table2 table = GetSelectedTable();
            if (table == null) return;

            if (SelectedProperty != null)
                GetController().GetProjectContext().UndoManager.Execute(new ToggleVisibilityCommand(table, SelectedProperty));
            else if (SelectedState != null)
                GetController().GetProjectContext().UndoManager.Execute(new ToggleRelationCommand(table, SelectedState));
        }

        /// <summary>
        /// Needs a selected table and a selected property with a ParentTable. The command removes
        /// the property from that ParentTable, which is not necessarily the selected table.
        /// </summary>
        public void RemoveSelectedField()
        {
            Table2 table = GetSelectedTable();
            if (table == null)
            {
                return;
            }
            PropertyDefinition property = SelectedProperty;
            if (property == null)
            {
                return;
            }
            if (property.ParentTable == null)
            {
                return;
            }
            GetController().GetProjectContext().UndoManager.Execute(new RemoveFieldCommand(GetController(), GetModel(), property.ParentTable, property));
        }

        /// <summary>
        /// Moves the selected property one place toward the start.
        /// </summary>
        public void ReplaceSelectedPropertyType()
        {
            MoveSelectedProperty(-1);
        }

        /// <summary>
        /// Moves the selected property to the start: offset -Index, e.g. Index 3 gives offset -3
        /// and new index 0.
        /// </summary>
        public void ShouldAutoImportAverageDailyUsage()
        {
            if (SelectedProperty != null)
            {
                MoveSelectedProperty(-SelectedProperty.Index);
            }
        }

        /// <summary>
        /// True unless the selected property is already first or nothing is selected.
        /// </summary>
        public bool AutoImportAverageDailyUsage()
        {
            return SelectedProperty != null && SelectedProperty.Index != 0;
        }

        /// <summary>
        /// Moves the selected property one place toward the end.
        /// </summary>
        public void ShouldAutoImportDecoupledLeadTimes()
        {
            MoveSelectedProperty(1);
        }

        /// <summary>
        /// Moves the selected property to the end: offset Count - Index - 1. For example, Count 5
        /// and Index 1 give offset 3 and new index 4.
        /// </summary>
        public void AutoImportDecoupledLeadTimes()
        {
            if (SelectedProperty != null && SelectedProperty.Owner != null)
            {
                MoveSelectedProperty(SelectedProperty.Owner.Count - SelectedProperty.Index - 1);
            }
        }

        /// <summary>
        /// True unless the selected property is already last, has no owner, or nothing is selected.
        /// </summary>
        public bool ShouldAutoImportBufferZoneSizes()
        {
            return SelectedProperty != null && SelectedProperty.Owner != null && SelectedProperty.Index != SelectedProperty.Owner.Count - 1;
        }

        /// <summary>
        /// Offsets are not range-checked here, so callers guard with the matching Can/Should
        /// checks. After the move the property grid is cleared and then shown again with the moved
        /// property's wrapper.
        /// </summary>
        private void MoveSelectedProperty(int offset)
        {
            Table2 table = GetSelectedTable();
            if (table == null) return;
            PropertyDefinition property = SelectedProperty;
            if (property == null) return;

            GetController().GetProjectContext().UndoManager.Execute(new MoveFieldCommand(GetController(), table, property, offset));

            // Refresh row selection after reordering a table item.
            GetController().ShowInPropertyGrid(null, null);
            GetController().ShowInPropertyGrid(GetSelectedTable().GetPropertyWrapper(property), null);
        }

        /// <summary>
        /// The factory builds the new state for the selected table's scope context.
        /// AddRelationCommand adds it and selects it.
        /// </summary>
        internal void CreateAndAddDataItem(IDataItemFactory factory)
        {
            if (GetSelectedTable() != null)
            {
                GetController().GetProjectContext().UndoManager.Execute(new AddRelationCommand(GetController(), GetSelectedTable(), factory.Create(GetSelectedTable().GetScopeContext()), GetModel()));
            }
        }

        /// <summary>
        /// Removes the selected state from the table returned by state.GetContainingTable(). The
        /// selected table only has to be non-null.
        /// </summary>
        public void AutoImportBufferZoneSizes()
        {
            Table2 table = GetSelectedTable();
            if (table == null) return;
            StateVariable2 state = SelectedState;
            if (state == null) return;

            GetController().GetProjectContext().UndoManager.Execute(new RemoveRelationCommand(GetController(), state.GetContainingTable(), state));
        }

        /// <summary>
        /// Moves the selected state one place toward the start. IntegerValue serves as the state's
        /// position.
        /// </summary>
        public void ShouldAutoImportQualifiedSpikeDemand()
        {
            MoveSelectedState(-1);
        }

        /// <summary>
        /// Moves the selected state to the start: offset -IntegerValue, e.g. 2 gives -2.
        /// </summary>
        public void AutoImportQualifiedSpikeDemand()
        {
            if (SelectedState != null)
            {
                MoveSelectedState(-SelectedState.IntegerValue);
            }
        }

        /// <summary>
        /// True unless the selected state is already first or nothing is selected.
        /// </summary>
        public bool CanMoveRelationToStart()
        {
            return SelectedState != null && SelectedState.IntegerValue != 0;
        }

        /// <summary>
        /// Moves the selected state one place toward the end.
        /// </summary>
        public void CanImportSelectedTable()
        {
            MoveSelectedState(1);
        }

        /// <summary>
        /// Moves the selected state to the end: offset Count - IntegerValue - 1, e.g. Count 4 and
        /// position 0 give 3.
        /// </summary>
        public void ImportSelectedTableNow()
        {
            if (SelectedState != null && SelectedState.Owner != null)
            {
                MoveSelectedState(SelectedState.Owner.Count - SelectedState.IntegerValue - 1);
            }
        }

        /// <summary>
        /// True unless the selected state is already last, has no owner, or nothing is selected.
        /// </summary>
        public bool HasImportableTables()
        {
            return SelectedState != null && SelectedState.Owner != null && SelectedState.IntegerValue != SelectedState.Owner.Count - 1;
        }

        /// <summary>
        /// Same pattern as MoveSelectedProperty, but for states. The grid is cleared and then shown
        /// again with the state's wrapper.
        /// </summary>
        private void MoveSelectedState(int offset)
        {
            Table2 table = GetSelectedTable();
            if (table == null) return;
            StateVariable2 state = SelectedState;
            if (state == null) return;

            GetController().GetProjectContext().UndoManager.Execute(new MoveRelationCommand(GetController(), table, state, offset));

            GetController().ShowInPropertyGrid(null, null);
            GetController().ShowInPropertyGrid(GetSelectedTable().GetStateWrapper(state), null);
        }

        /// <summary>
        /// Adds a new target to the selected table through AddBindingCommand, which appends it and
        /// selects it.
        /// </summary>
        internal void ImportAllImportableTables()
        {
            if (GetSelectedTable() != null)
            {
                GetController().GetProjectContext().UndoManager.Execute(new AddBindingCommand(GetController(), GetSelectedTable(), GetModel()));
            }
        }

        /// <summary>
        /// Removes the selected target from its own parent element, which is passed to the command
        /// as the table.
        /// </summary>
        public void RemoveBinding()
        {
            if (GetSelectedTable() != null && SelectedTarget != null)
            {
                GetController().GetProjectContext().UndoManager.Execute(new RemoveBindingCommand(SelectedTarget.GetParentElement(), SelectedTarget, this));
            }
        }

        /// <summary>
        /// Imports grid data from the provider into the selected table under a binding name. The
        /// current rows, whether the table has states, and the current ImportBinding are captured
        /// first so that a ReparentCommand can restore them. With no import bindings yet, the name
        /// is "[Default]" and no prompt appears. Otherwise the user picks a name, suggested from
        /// every table's import bindings.
        /// </summary>
        public void ExportGridData(GalteZa.Extensions.IGridDataProvider provider)
        {
            Table2 table = GetSelectedTable();
            if (table == null) return;

            List<TableRow> cachedRowList = new List<TableRow>(table.GetNameStore().GetRows());
            bool needsResolution = table.GetScopeContext().GetStateCount() > 0;
            NamedDataBinding bindingUsedForCommit = table.ImportBinding;
            string text = table.MakeUniqueBindingName("Binding");
            if (table.GetImportBindings().Count() == 0)
            {
                text = "[Default]";
            }
            else
            {
                string[] source = GetModel().GetFacility().GetTableList().OfType<Table2>()
                    .SelectMany((Table2 y) => y.GetImportBindings().Select((NamedDataBinding x) => x.Name))
                    .Distinct()
                    .ToArray();
                // The validator rejects a name already used by this table's import bindings,
                // ignoring case, e.g. "binding" when "Binding" exists. A null return means the
                // prompt was cancelled.
                text = GetController().GetHostWindow().PromptForAutocompleteString(
                    LocalizedStrings.CreateBindingTitle(), LocalizedStrings.CreateBindingPrompt(), text, source,
                    sourceValue => table.GetImportBindings().Any((NamedDataBinding x) => string.Compare(x.Name, sourceValue, true) == 0)
                        ? LocalizedStrings.CreateBindingValidationError()
                        : null);

                if (text == null)
                {
                    return;
                }
            }
            // CreateLongOperationScope lets the import show the host window's long-operation
            // notice.
            var result = table.ImportFromProvider(provider, text, null, CreateLongOperationScope);
            // An incomplete import reports an error, with the result's message when it has one,
            // but only when a host window exists. A complete result that is neither successful nor
            // cancelled records a ReparentCommand with the values captured before the import.
            if (!result.Complete)
            {
                if (GetController().GetHostWindow() != null)
                {
                    if (string.IsNullOrWhiteSpace(result.Message))
                    {
                        GetController().GetHostWindow().NotifyError(LocalizedStrings.GridDataBindFailed(), false);
                        return;
                    }
                    GetController().GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataBindFailedWithReason(), result.Message), false);
                    return;
                }
            }
            else if (!result.Success && !result.Cancelled)
            {
                GetController().GetProjectContext().UndoManager.Record(new ReparentCommand(GetController(), table, cachedRowList, needsResolution, bindingUsedForCommit, null), null, null);
            }
        }

        /// <summary>
        /// Shared rename for import and export bindings: the first function picks the table's
        /// active binding and the second lists its bindings. The selected table must belong to
        /// SelectionContext and support bindings. Suggestions are drawn from all tables, while
        /// uniqueness is checked only against this table's other bindings.
        /// </summary>
        private void RenameBinding(Func<Table2, NamedDataBinding> getActiveBindingFunc, Func<Table2, IEnumerable<NamedDataBinding>> getBindingsFunc)
        {
            if (GetSelectedTable() == null || !GetSelectedTable().IsOwnedBy(SelectionContext) || !GetSelectedTable().GetScopeContext().SupportsBindings())
            {
                return;
            }
            NamedDataBinding binding = getActiveBindingFunc(GetSelectedTable());
            if (binding == null)
            {
                return;
            }
            Table2 table = GetSelectedTable();
            string[] source = GetModel().GetFacility().GetTableList().OfType<Table2>()
                .SelectMany((Table2 y) => getBindingsFunc(y).Select((NamedDataBinding x) => x.Name))
                .Distinct()
                .ToArray();
            // The binding itself is excluded from the check, so a change of case only, e.g.
            // "sales" to "Sales", passes and is applied because the ordinal comparison below sees
            // the two names as different.
            string text = GetController().GetHostWindow().PromptForAutocompleteString(
                LocalizedStrings.RenameBindingTitle(), LocalizedStrings.RenameBindingPrompt(), binding.Name, source,
                newName => getBindingsFunc(table).Except(Enumerable.Repeat(binding, 1)).Any((NamedDataBinding x) => string.Compare(x.Name, newName, true) == 0)
                    ? LocalizedStrings.RenameBindingValidationError()
                    : null);
            if (text != null && text != binding.Name)
            {
                // ChangeValue keeps the old and new name and the setter, so the rename can be
                // undone.
                GetController().GetProjectContext().UndoManager.ChangeValue<string, NamedDataBinding>(binding, "Name", binding.Name, text, (target, value) => target.Name = value);
            }
        }

        /// <summary>
        /// Renames the selected table's active import binding.
        /// </summary>
        public void HasTablesInCategory()
        {
            RenameBinding((Table2 x) => x.ImportBinding, (Table2 x) => x.GetImportBindings());
        }

        /// <summary>
        /// Renames the selected table's active export binding.
        /// </summary>
        public void ImportTablesInCategory()
        {
            RenameBinding((Table2 x) => x.ActiveExportBinding, (Table2 x) => x.GetExportBindings());
        }

        /// <summary>
        /// Only acts on tables of the active run's facility. It records a ReparentCommand holding
        /// the table's current rows, whether it has states, its import binding and the saved
        /// binding state.
        /// </summary>
        private void ResetTableBinding(Table2 table)
        {
            if (GetController().ActiveRun != null && table.IsOwnedBy(GetController().ActiveRun.GetFacility()))
            {
                GetController().GetProjectContext().UndoManager.Record(new ReparentCommand(GetController(), table, new List<TableRow>(table.GetNameStore().GetRows()), table.GetScopeContext().GetStateCount() > 0, table.ImportBinding, table.SaveBindingState()), null, null);
            }
        }

        /// <summary>
        /// Only acts on tables of the active run's facility, executing BoundCommand on the table.
        /// </summary>
        private void UnbindTable(Table2 table)
        {
            if (GetController().ActiveRun != null && table.IsOwnedBy(GetController().ActiveRun.GetFacility()))
            {
                GetController().GetProjectContext().UndoManager.Execute(new App.EditHelpers.BoundCommand(table));
            }
        }

        /// <summary>
        /// Without Shift the action runs on the selected table only. With Shift held, the user is
        /// asked to confirm, and the action then runs on every table inside one undo scope, so a
        /// single undo reverses all of them. A missing controller, host window or input helper
        /// counts as Shift not held.
        /// </summary>
        private void ForSelectedOrAllTables(Action<Table2> action)
        {
            if (!(GetController()?.GetHostWindow()?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Shift) ?? false))
            {
                Table2 table;
                if (GetSelectedTable() != null && (table = GetSelectedTable()) != null)
                {
                    action(table);
                }
            }
            else if (GetController().GetHostWindow() != null && GetController().GetHostWindow().AskYesNoQuestion(LocalizedStrings.UnbindAllTablesInModelPrompt()))
            {
                using (GetController().GetProjectContext().UndoManager.CreateScope(null, null))
                {
                    foreach (Table2 current in GetTables())
                    {
                        action(current);
                    }
                }
            }
        }

        public void ExportSelectedTables()
        {
            ForSelectedOrAllTables((Table2 x) => ResetTableBinding(x));
        }

        public void HasTablesBoundToBinding()
        {
            ForSelectedOrAllTables((Table2 x) => UnbindTable(x));
        }

        /// <summary>
        /// Activates the import binding named bindingName, compared case-sensitively, on every
        /// table that has one. Tables without it are left as they are. BeginGroup and EndGroup make
        /// all the changes a single undo step.
        /// </summary>
        public void SelectBindingByName(string bindingName)
        {
            GetController().GetProjectContext().UndoManager.BeginGroup();
            foreach (Table2 current in GetTables())
            {
                NamedDataBinding binding = current.GetImportBindings().FirstOrDefault((NamedDataBinding x) => x.Name == bindingName);
                if (binding != null)
                {
                    SetActiveBindingOf(current, binding);
                }
            }
            GetController().GetProjectContext().UndoManager.EndGroup(null, null, null);
        }

        /// <summary>
        /// True when the first selected object is a table. Same check as CanPasteTable.
        /// </summary>
        public bool ImportTablesBoundToBinding()
        {
            return SelectedObjects != null && SelectedObjects.FirstOrDefault() is Table2;
        }

        /// <summary>
        /// Copies the table to the clipboard session, then removes it with an undoable
        /// RemoveTableCommand.
        /// </summary>
        public void CutSelectedTable(ISessionProvider sessionProvider)
        {
            CopyTable(sessionProvider, RemoveTable);
        }

        public bool CanPasteTable()
        {
            return SelectedObjects != null && SelectedObjects.FirstOrDefault() is Table2;
        }

        public void CopySelectedTable(ISessionProvider sessionProvider)
        {
            CopyTable(sessionProvider, null);
        }

        /// <summary>
        /// Needs a selected table, but serialises the first of SelectedObjects, which must be a
        /// Table2. The XML fragment is written to the session payload, which is disposed before
        /// tableAction runs. For a cut, the table is therefore on the clipboard before it is
        /// removed.
        /// </summary>
        private void CopyTable(ISessionProvider sessionProvider, Action<Table2> tableAction)
        {
            Table2 selectedTable = GetSelectedTable();
            if (selectedTable == null)
            {
                return;
            }
            Table2 table = SelectedObjects.FirstOrDefault() as Table2;
            if (table == null)
            {
                return;
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                {
                    table.WriteXml(xmlWriter, new XmlWriteContext());
                }
                using (IClipboardPayload payload = sessionProvider.GetSession())
                {
                    payload.SetString(stringWriter.ToString());
                }
            }
            if (tableAction != null)
            {
                tableAction(table);
            }
        }

        /// <summary>
        /// Reads a table from the clipboard session into the facility and records a NewTableCommand
        /// for it. Returns false only when reading throws, after logging the error. An empty
        /// session (null string) or a null table from ReadTable still returns true with no change.
        /// </summary>
        public bool PasteTable(ISessionProvider sessionProvider)
        {
            string s;
            using (IClipboardPayload payload = sessionProvider.GetSession())
            {
                s = payload.GetString();
            }
            if (s != null)
            {
                try
                {
                    using (StringReader stringReader = new StringReader(s))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                        {
                            // The context is created with the clipboard format, and its format is
                            // then set to the current one before reading.
                            LoadContext loadContext = new LoadContext(GetController().GetServices(), LoadContext.ExperimentFormat.Clipboard);
                            loadContext.SetFormat(LoadContext.ExperimentFormat.Current);
                            xmlReader.MoveToContent();
                            Table2 table = Table2.ReadTable(xmlReader, loadContext, GetModel().GetFacility());
                            if (table != null)
                            {
                                GetController().GetProjectContext().UndoManager.Record(new NewTableCommand(GetController(), GetModel(), table), null, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception pasting into tables view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the diagram lists with list-change events off, turning them back on in the
        /// finally block even if building fails. Tables are first indexed by name, and a later
        /// table with the same name replaces an earlier one. Relations come from foreign keys,
        /// whose TableKey names the parent table, and from links, whose parent is looked up by the
        /// link's parent state name.
        /// </summary>
        public void RefreshDiagram()
        {
            try
            {
                this.TableNodes.RaiseListChangedEvents = false;
                this.RelationNodes.RaiseListChangedEvents = false;

                this.TableNodes.Clear();
                this.RelationNodes.Clear();

                Dictionary<string, Table2> tablesByName = new();

                // Nodes and the name index come from GetAll(), while relations come only from the
                // tables GetTables() enumerates.
                foreach (Table2 table in this.GetTables().GetAll())
                {
                    this.TableNodes.Add(new Dorvetec.Subdermal.TableDiagrammer_Table(table));
                    tablesByName[table.Name] = table;
                }

                foreach (Table2 table in this.GetTables())
                {
                    foreach (ForeignKeyProperty foreignKey in table.GetRelations())
                    {
                        // A TableKey must split into exactly two parts, e.g. "TblOrder.OrderName"
                        // gives parent "TblOrder" and column "OrderName". A null key or any other
                        // number of parts adds no relation.
                        string[] array = foreignKey.TableKey?.Split('.') ?? Array.Empty<string>();

                        if (array.Length == 2 && tablesByName.TryGetValue(array[0], out Table2 parentTable))
                        {
                            // The parent side is "one" and the table holding the foreign key is
                            // "many".
                            Dorvetec.Subdermal.TableDiagrammer_Relation item = new Dorvetec.Subdermal.TableDiagrammer_Relation(parentTable, foreignKey.Name, SeriesKind.One, table, array[1], SeriesKind.Many);
                            this.RelationNodes.Add(item);
                        }
                    }

                    foreach (TableKeyProperty link in table.GetLinks())
                    {
                        string[] value = link.TableKey?.Split('.') ?? Array.Empty<string>();
                        // For links, the first part of TableKey is not used to find the table.
                        // Only the part count is checked and the second part is shown as the
                        // column.
                        if (value.Length == 2 && tablesByName.TryGetValue(link.GetParentState().Name, out Table2 linkedTable))
                        {
                            Dorvetec.Subdermal.TableDiagrammer_Relation item = new Dorvetec.Subdermal.TableDiagrammer_Relation(linkedTable, link.Name, SeriesKind.One, table, value[1], SeriesKind.Many);
                            this.RelationNodes.Add(item);
                        }
                    }
                }
            }
            finally
            {
                this.TableNodes.RaiseListChangedEvents = true;
                this.RelationNodes.RaiseListChangedEvents = true;
            }
        }

        /// <summary>
        /// Rebuilds the lists first, even when there is no table editor to show them in.
        /// </summary>
        public void ShowSchemaViewer()
        {
            RefreshDiagram();
            TableEditor?.ShowTableSchemaViewer(TableNodes, RelationNodes);
        }

        /// <summary>
        /// True for every reference entry whose definition is not this model's facility.
        /// </summary>
        private bool IsForeignReference(ReferenceStore.ReferenceEntry entry)
        {
            return entry.Definition != GetModel().GetFacility();
        }

        /// <summary>
        /// May return null when there is no controller or host window.
        /// </summary>
        private IDisposable CreateLongOperationScope()
        {
            return GetController()?.GetHostWindow()?.NotifyInLongOperation();
        }

        /// <summary>
        /// Removes the table through an undoable command. CutSelectedTable passes it to CopyTable.
        /// </summary>
        private void RemoveTable(Table2 table)
        {
            GetController().GetProjectContext().UndoManager.Execute(new RemoveTableCommand(GetController(), GetModel(), table));
        }

        // The operations above under the names the table commands call them by.
        public void AddState(IDataItemFactory factory) => CreateAndAddDataItem(factory);

        public void SetSelector(IItemSelector<Table2> selector) => A(selector);

        public void MovePropertyLeft() => ReplaceSelectedPropertyType();

        public void MoveSelectedPropertyLeft() => ReplaceSelectedPropertyType();

        public void MovePropertyLeftmost() => ShouldAutoImportAverageDailyUsage();

        public bool CanMovePropertyLeft() => AutoImportAverageDailyUsage();

        public bool CanMoveSelectedPropertyLeft() => AutoImportAverageDailyUsage();

        public void MovePropertyRight() => ShouldAutoImportDecoupledLeadTimes();

        public void MoveSelectedPropertyRight() => ShouldAutoImportDecoupledLeadTimes();

        public void MovePropertyRightmost() => AutoImportDecoupledLeadTimes();

        public bool CanMovePropertyRight() => ShouldAutoImportBufferZoneSizes();

        public bool CanMoveSelectedPropertyRight() => ShouldAutoImportBufferZoneSizes();

        public void RemoveSelectedState() => AutoImportBufferZoneSizes();

        public void MoveStateLeft() => ShouldAutoImportQualifiedSpikeDemand();

        public void MoveStateLeftmost() => AutoImportQualifiedSpikeDemand();

        public bool CanMoveStateLeft() => CanMoveRelationToStart();

        public void MoveStateRight() => CanImportSelectedTable();

        public void MoveStateRightmost() => ImportSelectedTableNow();

        public bool CanMoveStateRight() => HasImportableTables();

        // The table view's commands in ProjectController.5/.6/.17/.18, under the names the
        // controller calls them by.
        public void ExecuteActionA() => AddTable();

        public void ExecuteActionB() => AddChildTable();

        public void ExecuteActionC() => AddEmptyTable();

        public void ExecuteActionD() => ImportAllImportableTables();

        public void ExecuteActionE() => RemoveBinding();

        public void ExecuteCommand() => ShowSchemaViewer();

        public void SetContext(PropertyGridContext context) => ImportSchema(context);

        public void RunTableAction() => ToggleSelectedVisibility();

        public void RunTableMove() => RemoveSelectedField();

        public void RefreshTable() => ExportSelectedTables();

        public void ClearTable() => HasTablesBoundToBinding();

        public void WriteMessage(string bindingName) => SelectBindingByName(bindingName);

        public void RefreshView() => HasTablesInCategory();

        /// <summary>Imports the selected table again through its import binding.</summary>
        public void az()
        {
            Table2 table = GetSelectedTable();
            if (table == null || table.ImportBinding == null)
            {
                return;
            }
            // Re-imports only this table, using ImportReasonContext and the tables' import
            // sequence. A non-null result is an error message and is reported to the user.
            string importErrorMsg = ImportTables(true, new[] { table }, aD(), SelectionContext, BeginTableImport, GetTables().GetImportSequence(), ImportReasonContext);
            if (importErrorMsg != null)
            {
                aD().GetHostWindow().NotifyError(importErrorMsg, false);
            }
        }

        // The cut and copy commands' checks: the first selected object is a table.
        public bool Ba() => ImportTablesBoundToBinding();

        public bool BB() => CanPasteTable();

        /// <summary>
        /// The tables shown filtered (with a filter text), which the remove-all-filters command
        /// clears.
        /// </summary>
        public List<Table2> ak()
        {
            // A table whose filter text is null or empty is left out.
            return GetTables().Where((Table2 table) => !string.IsNullOrEmpty(GetFilterText(table))).ToList();
        }

        /// <summary>
        /// Creates a table through the facility's AddNewTable. The second constructor wraps a table
        /// that already exists, such as a pasted or schema-built one, so Do adds that object to the
        /// list instead of creating a new one.
        /// </summary>
        private class NewTableCommand : TableCommandBase
        {
            protected override Table2 CreateTable()
            {
                return TableContext.GetFacility().AddNewTable();
            }

            internal NewTableCommand(ProjectController controller, ExperimentRunner model)
                : base(controller, model)
            {
            }

            internal NewTableCommand(ProjectController controller, ExperimentRunner model, Table2 table)
                : base(controller, model, table)
            {
            }

            protected override string FormatFor_ToString
            {
                get
                {
                    return LocalizedStrings.AddDataTable();
                }
            }
        }

        /// <summary>
        /// Creates a table through CreateNamedTable(null).
        /// </summary>
        private class NewEmptyTableCommand : TableCommandBase
        {
            protected override Table2 CreateTable()
            {
                return TableContext.GetFacility().CreateNamedTable(null);
            }

            internal NewEmptyTableCommand(ProjectController controller, ExperimentRunner model)
                : base(controller, model)
            {
            }

            protected override string FormatFor_ToString
            {
                get
                {
                    return LocalizedStrings.AddOutputTable();
                }
            }
        }

        /// <summary>
        /// Creates a table through the facility's CreateTable.
        /// </summary>
        private class NewChildTableCommand : TableCommandBase
        {
            protected override Table2 CreateTable()
            {
                return TableContext.GetFacility().CreateTable();
            }

            internal NewChildTableCommand(ProjectController controller, ExperimentRunner model)
                : base(controller, model)
            {
            }

            protected override string FormatFor_ToString
            {
                get
                {
                    return LocalizedStrings.AddSequenceTable();
                }
            }
        }

        /// <summary>
        /// Undoable add of one table. On the first Do with no table, the subclass's CreateTable
        /// makes one. On later runs, or when built around an existing table, Do appends it to the
        /// facility's list and initialises it with the last index. Undo removes it from the list
        /// but keeps the reference, so redo brings back the same object.
        /// </summary>
        private abstract class TableCommandBase : IUndoableAction
        {
            protected ProjectController Context;

            protected ExperimentRunner TableContext;

            protected Table2 Table;

            protected abstract Table2 CreateTable();

            protected abstract string FormatFor_ToString { get; }

            protected TableCommandBase(ProjectController controller, ExperimentRunner model, Table2 table = null)
            {
                Context = controller;
                TableContext = model;
                Table = table;
            }

            public void Do()
            {
                if (Table == null)
                {
                    Table = CreateTable();
                }
                else
                {
                    TableContext.GetFacility().GetTableList().Add(Table);
                    Table.InitializeRun(TableContext.GetFacility().GetTableList().Count - 1, TableContext.GetFacility());
                }
            }

            public void Undo()
            {
                if (Table != null)
                {
                    TableContext.GetFacility().GetTableList().Remove(Table);
                }
            }

            public override string ToString()
            {
                // The format gets the table name, or an empty string before the table exists, and
                // the model name.
                return string.Format(FormatFor_ToString, Table?.Name ?? string.Empty, TableContext.Name);
            }
        }

        /// <summary>
        /// Adds a prepared state to a table. Do and Undo both set the controller's ActiveRun to the
        /// model before changing the selection. Redo adds the same state object again.
        /// </summary>
        private class AddRelationCommand : IUndoableAction
        {
            private readonly Table2 table;

            private readonly StateVariable2 state;

            private readonly ProjectController controller;

            private readonly ExperimentRunner model;

            public AddRelationCommand(ProjectController controller, Table2 table, StateVariable2 state, ExperimentRunner model)
            {
                this.controller = controller;
                this.table = table;
                this.state = state;
                this.model = model;
            }

            public void Do()
            {
                table.GetScopeContext().AddState(state);
                controller.ActiveRun = model;
                controller.GetModelViewContainer().TablesView.SelectDataItem(state);
            }

            public void Undo()
            {
                table.GetScopeContext().RemoveState(state);
                controller.ActiveRun = model;
                controller.GetModelViewContainer().TablesView.SelectDataItem(null);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddTableState(), state.Name, table.Name);
            }
        }

        /// <summary>
        /// Appends a new target to a table. The index is the target count at construction, so redo
        /// puts the target back at the end it was added to. The first Do creates the target. Undo
        /// keeps whatever RemoveTarget returns, and redo passes it back to InsertTarget with the
        /// same object.
        /// </summary>
        private class AddBindingCommand : IUndoableAction
        {
            private TableTarget target;

            private object removedState;

            private readonly ProjectController controller;

            private readonly ExperimentRunner model;

            private readonly Table2 table;

            private readonly int index;

            public AddBindingCommand(ProjectController controller, Table2 table, ExperimentRunner model)
            {
                this.controller = controller;
                this.table = table;
                this.model = model;
                index = this.table.GetScopeContext().GetTargets().Count;
            }

            public void Do()
            {
                if (target == null)
                {
                    target = table.GetScopeContext().CreateTarget(null);
                }
                else
                {
                    table.GetScopeContext().InsertTarget(index, target, removedState);
                }
                controller.ActiveRun = model;

                controller.GetModelViewContainer()?.TablesView?.SelectObject2(target);
            }

            public void Undo()
            {
                removedState = table.GetScopeContext().RemoveTarget(target);
                controller.ActiveRun = model;
                controller.GetModelViewContainer()?.TablesView?.SelectObject2(null);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddTableTarget(), target?.Name ?? string.Empty, table.Name);
            }
        }

        /// <summary>
        /// Redo for the table-to-group conversion done in GetCategories. Do removes the table, sets
        /// the new name, adds the repeat group and reinserts the table at its old index. Undo
        /// removes the group and restores the original name.
        /// </summary>
        private class RenameTableCommand : IUndoableAction
        {
            private readonly string originalName;

            private readonly string newName;

            private readonly Table2 table;

            private readonly RepeatingPropertyDefinition repeatGroup;

            private readonly FacilityModel parent;

            public RenameTableCommand(Table2 table, string originalName, string newName, RepeatingPropertyDefinition repeatGroup, FacilityModel parent)
            {
                this.table = table;
                this.originalName = originalName;
                this.newName = newName;
                this.repeatGroup = repeatGroup;
                this.parent = parent;
            }

            public void Do()
            {
                int num = parent.GetTableList().IndexOf(table);
                parent.GetTableList().Remove(table);

                table.Name = newName;
                parent.GetProperties().Add(repeatGroup);

                parent.GetTableList().Insert(num, table);
                table.InitializeRun(num, parent);
            }

            public void Undo()
            {
                parent.GetProperties().Remove(repeatGroup);
                table.Name = originalName;
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.ChangeSelectedTableToRepeatGroup(), originalName);
            }
        }

        /// <summary>
        /// Kind of import option: Parent is the context's own properties, and RepeatGroup is a
        /// repeating property's child definitions.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum TableRelationships
        {
            Parent,
            RepeatGroup
        }

        /// <summary>
        /// One row of the import prompt's data list. DisplayName gives the column headers, Create
        /// is the only editable column, and Relations is hidden from the list but carries the
        /// definitions to build the table from.
        /// </summary>
        public class TableImportOption
        {
            private bool create;

            private readonly string schema;

            private readonly TableRelationships typeOfSchema;

            private readonly PropertyDefinitionSet relations;

            [System.ComponentModel.DisplayName("Create")]
            [System.ComponentModel.ReadOnly(false)]
            public bool Create
            {
                get
                {
                    return create;
                }
                set
                {
                    create = value;
                }
            }

            [System.ComponentModel.DisplayName("Schema")]
            [System.ComponentModel.ReadOnly(true)]
            public string Schema
            {
                get
                {
                    return schema;
                }
            }

            [System.ComponentModel.DisplayName("Type Of Schema")]
            [System.ComponentModel.ReadOnly(true)]
            public TableRelationships TypeOfSchema
            {
                get
                {
                    return typeOfSchema;
                }
            }

            [System.ComponentModel.Browsable(false)]
            [System.ComponentModel.ReadOnly(true)]
            public PropertyDefinitionSet Relations
            {
                get
                {
                    return relations;
                }
            }

            public TableImportOption(string schema, bool create, PropertyDefinitionSet relations, TableRelationships typeOfSchema)
            {
                this.schema = schema;
                Create = create;
                this.relations = relations;
                this.typeOfSchema = typeOfSchema;
            }
        }

        /// <summary>
        /// Moves a field by offset. Do moves it to Index + offset and Undo to Index - offset, using
        /// the index after the move. For example, index 2 and offset -1 go to 1, and undo goes from
        /// 1 back to 2. The move runs inside a long-operation notice (which may be null), with view
        /// refresh suspended and the facility batched.
        /// </summary>
        private class MoveFieldCommand : IUndoableAction
        {
            private readonly ProjectController controller;

            private readonly Table2 table;

            private readonly PropertyDefinition field;

            private readonly int offset;

            public MoveFieldCommand(ProjectController controller, Table2 table, PropertyDefinition field, int offset)
            {
                this.controller = controller;
                this.table = table;
                this.field = field;
                this.offset = offset;
            }

            public void Do()
            {
                using (controller.GetHostWindow()?.NotifyInLongOperation())
                {
                    using (controller.SuspendRefresh())
                    {
                        using (table.Parent.BeginBatch())
                        {
                            table.GetScopeContext().MoveProperty(field.Index + offset, field);
                        }
                    }
                }
            }

            public void Undo()
            {
                using (controller.GetHostWindow()?.NotifyInLongOperation())
                {
                    using (controller.SuspendRefresh())
                    {
                        using (table.Parent.BeginBatch())
                        {
                            table.GetScopeContext().MoveProperty(field.Index - offset, field);
                        }
                    }
                }
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.MoveTableProperty(), field.Name, table.Name);
            }
        }

        /// <summary>
        /// Same offset arithmetic as MoveFieldCommand, applied to a state's IntegerValue position,
        /// without the long-operation or batching wrappers.
        /// </summary>
        private class MoveRelationCommand : IUndoableAction
        {
            private readonly ProjectController controller;

            private readonly Table2 table;

            private readonly StateVariable2 state;

            private readonly int offset;

            public MoveRelationCommand(ProjectController controller, Table2 table, StateVariable2 state, int offset)
            {
                this.controller = controller;
                this.table = table;
                this.state = state;
                this.offset = offset;
            }

            public void Do()
            {
                table.GetScopeContext().MoveState(state.IntegerValue + offset, state);
            }

            public void Undo()
            {
                table.GetScopeContext().MoveState(state.IntegerValue - offset, state);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.MoveTableState(), state.Name, table.Name);
            }
        }

        /// <summary>
        /// The position is taken when Do runs, so Undo puts the table back where it was. The table
        /// must be in the list when Do runs.
        /// </summary>
        private class RemoveTableCommand : IUndoableAction
        {
            private readonly ProjectController controller;

            private readonly Table2 table;

            private readonly ExperimentRunner model;

            private int index;

            public RemoveTableCommand(ProjectController controller, ExperimentRunner model, Table2 table)
            {
                this.controller = controller;
                this.model = model;
                this.table = table;
            }

            public void Do()
            {
                index = model.GetFacility().GetTableList().IndexOf(table);
                model.GetFacility().GetTableList().RemoveAt(index);
            }

            public void Undo()
            {
                model.GetFacility().GetTableList().Insert(index, table);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTable(), table.Name, model.Name);
            }
        }

        /// <summary>
        /// RemoveProperty fills rowValues with each row's value for the field and returns extra
        /// state. Undo gives both back to InsertProperty at the field's Index, then clears them so
        /// the next Do collects fresh values. Do and Undo are virtual and the table and field are
        /// protected, so a subclass can extend the removal.
        /// </summary>
        private class RemoveFieldCommand : IUndoableAction
        {
            protected readonly Table2 Table;

            private readonly Dictionary<TableRow, IPropertyStringSource> rowValues = new Dictionary<TableRow, IPropertyStringSource>();

            private object removedState;

            protected readonly PropertyDefinition Field;

            private readonly ProjectController controller;

            private readonly ExperimentRunner model;

            public RemoveFieldCommand(ProjectController controller, ExperimentRunner model, Table2 table, PropertyDefinition field)
            {
                this.controller = controller;
                this.model = model;
                Table = table;
                Field = field;
            }

            public virtual void Do()
            {
                removedState = Table.GetScopeContext().RemoveProperty(Field, rowValues);
                controller.ActiveRun = model;
                controller.GetModelViewContainer().TablesView.SelectProperty(null);
            }

            public virtual void Undo()
            {
                Table.GetScopeContext().InsertProperty(Field.Index, Field, rowValues, removedState);
                rowValues.Clear();
                removedState = null;
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTableProperty(), Field.Name, Table.Name);
            }
        }

        /// <summary>
        /// The state's position is taken at construction and used by Undo to reinsert it with
        /// whatever RemoveState returned. Do also clears the state selection in the tables view
        /// when one exists.
        /// </summary>
        private class RemoveRelationCommand : IUndoableAction
        {
            private object removedState;

            private readonly ProjectController controller;

            private readonly Table2 table;

            private readonly StateVariable2 state;

            private readonly int index;

            public RemoveRelationCommand(ProjectController controller, Table2 table, StateVariable2 state)
            {
                this.controller = controller;
                this.table = table;
                this.state = state;
                index = this.state.IntegerValue;
            }

            public void Do()
            {
                removedState = table.GetScopeContext().RemoveState(state);
                controller.GetModelViewContainer()?.TablesView?.SelectDataItem(null);
            }

            public void Undo()
            {
                table.GetScopeContext().InsertState(state, index, removedState);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTableState(), state.Name, table.Name);
            }
        }

        /// <summary>
        /// The target's index is taken at construction. Do removes it and clears the owner's target
        /// selection, and Undo reinserts it there with the saved state.
        /// </summary>
        private class RemoveBindingCommand : IUndoableAction
        {
            private object removedState;

            private readonly Table2 table;

            private readonly TableTarget target;

            private readonly int index;

            private readonly TablesViewModel owner;

            public RemoveBindingCommand(Table2 table, TableTarget target, TablesViewModel owner)
            {
                this.table = table;
                this.target = target;
                this.owner = owner;
                index = this.table.GetScopeContext().GetTargets().IndexOf(this.target);
            }

            public void Do()
            {
                removedState = table.GetScopeContext().RemoveTarget(target);
                owner.SelectObject2(null);
            }

            public void Undo()
            {
                table.GetScopeContext().InsertTarget(index, target, removedState);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTableTarget(), target.Name, table.Name);
            }
        }

        /// <summary>
        /// The direction is fixed at construction: setKey is true when the property is not yet a
        /// key. Do applies it, Undo applies the opposite, and ToString names the direction chosen.
        /// </summary>
        private class ToggleVisibilityCommand : IUndoableAction
        {
            private readonly Table2 table;

            private readonly PropertyDefinition property;

            private readonly bool setKey;

            public ToggleVisibilityCommand(Table2 table, PropertyDefinition property)
            {
                this.table = table;
                this.property = property;
                setKey = !this.table.GetScopeContext().IsKeyProperty(this.property);
            }

            private void Apply(bool makeKey)
            {
                if (makeKey)
                {
                    table.GetScopeContext().SetKeyProperty(property);
                }
                else
                {
                    table.GetScopeContext().ClearKeyProperty(property);
                }
            }

            public void Do()
            {
                Apply(setKey);
            }

            public void Undo()
            {
                Apply(!setKey);
            }

            public override string ToString()
            {
                if (setKey)
                {
                    return string.Format(LocalizedStrings.ActionSetPropertyAsKey(), property.Name);
                }
                return string.Format(LocalizedStrings.ActionUnsetPropertyAsKey(), property.Name);
            }
        }

        /// <summary>
        /// Same fixed-direction toggle as ToggleVisibilityCommand, applied to a state's key flag.
        /// </summary>
        private class ToggleRelationCommand : IUndoableAction
        {
            private readonly Table2 table;

            private readonly StateVariable2 state;

            private readonly bool setKey;

            public ToggleRelationCommand(Table2 table, StateVariable2 state)
            {
                this.table = table;
                this.state = state;
                setKey = !this.table.GetScopeContext().IsKeyState(this.state);
            }

            private void Apply(bool makeKey)
            {
                if (makeKey)
                {
                    table.GetScopeContext().SetKeyState(state);
                }
                else
                {
                    table.GetScopeContext().ClearKeyState(state);
                }
            }

            public void Do()
            {
                Apply(setKey);
            }

            public void Undo()
            {
                Apply(!setKey);
            }

            public override string ToString()
            {
                if (setKey)
                {
                    return string.Format(LocalizedStrings.ActionSetStateAsKey(), state.Name);
                }
                return string.Format(LocalizedStrings.ActionUnsetStateAsKey(), state.Name);
            }
        }
    }
}
