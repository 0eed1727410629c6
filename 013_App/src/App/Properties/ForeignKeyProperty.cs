using System;
using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Tables;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using ValueProviders;

namespace App.Properties
{
    /// <summary>
    /// Column whose values refer to key values in a column of another table, named as
    /// "Table.Column".
    /// </summary>
    [PropertyDefinitionName("ForeignKeyProperty")]
    internal class ForeignKeyProperty : PropertyDefinition, GalteZa.IForeignKeyTableColumn
    {
        /// <summary>
        /// Holds the text last assigned, even if it did not resolve. This lets a broken reference
        /// be shown and resolved again later.
        /// </summary>
        private string rememberedTableKey;
        private Table2 parentTable;
        private PropertyDefinition parentColumn;

        /// <summary>
        /// Constructs a ForeignKeyProperty instance with the specified name.
        /// </summary>
        /// <param name="propertyName">The unique name of the property.</param>
        public ForeignKeyProperty(string propertyName) : base(propertyName)
        {
            // List format lets the grid show a drop-down of values taken from the referenced
            // column.
            DataFormat = DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new IGanttRowInfo(this, row);
        }

        /// <summary>
        /// Returns the table that makes up the first half of
        /// this property's foreign key relationship.
        /// </summary>
        public Table2 ParentTable
        {
            get { return parentTable; }
        }

        /// <summary>
        /// Returns the column definition that makes up the second half of the
        /// property's foreign key relationship.
        /// </summary>
        public PropertyDefinition ParentColumn
        {
            get { return parentColumn; }
        }

        /// <summary>The key column the relation refers to: two relations on one key share it.</summary>
        public PropertyDefinition KeyColumn => ParentColumn;

        /// <summary>
        /// Gets or sets the current key associated with this property.
        /// </summary>
        public string TableKey
        {
            // While resolved, this is rebuilt from the current names, so renames are picked up
            // automatically. For example, table Parts with column Id gives "Parts.Id".
            get
            {
                // If the reference is healthy, return it
                if (parentTable != null && parentColumn != null)
                {
                    return string.Format("{0}.{1}", parentTable.Name, parentColumn.Name);
                }

                // Otherwise return the remembered original setting
                return rememberedTableKey;
            }
            set
            {
                rememberedTableKey = value;

                // Resolution runs on every set, even when the value has not changed. This is what
                // lets "TableKey = TableKey" re-resolve after a rename.
                Tuple<Table2, PropertyDefinition> resolved = Table2.ResolveTableReferenceChecked(rememberedTableKey, ParentModel, OwnerTable);

                // Only create a new reference if we don't already have a matching reference
                if (resolved.Item1 != parentTable || resolved.Item2 != parentColumn)
                {
                    // Hold on to the old table so we can notify it of the change
                    Table2 oldTable = parentTable;

                    parentTable = resolved.Item1;
                    parentColumn = resolved.Item2;

                    // The owner table's key tied to this column is cleared because the referenced
                    // column has changed.
                    if (OwnerTable != null)
                    {
                        OwnerTable.ClearKeyForColumn(this);
                    }

                    if (oldTable != null)
                    {
                        oldTable.RemoveRelation(this);
                    }

                    if (parentTable != null && parentColumn != null)
                    {
                        parentTable.AddRelation(this);
                    }
                }

                // Notify the system that the value changed
                if (ParentModel != null)
                {
                    // ForwardElementRenamed is used while the key is unresolved, and
                    // ForwardElementRenamedNotify once it is valid.
                    if (KeyError != null)
                    {
                        ParentModel.ForwardElementRenamed(this, ResourceStrings.TableKeyPropertyName);
                        return;
                    }
                    ParentModel.ForwardElementRenamedNotify(this, ResourceStrings.TableKeyPropertyName);
                }
            }
        }

        /// <summary>
        /// Non-null only when text was given but does not resolve. An empty key is not an error.
        /// </summary>
        private string KeyError
        {
            get
            {
                if (!string.IsNullOrEmpty(rememberedTableKey))
                {
                    if (parentTable == null || parentColumn == null)
                    {
                        return ResourceStrings.InvalidTableKeyError;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Lists every key candidate in tables that do not reference the owner table. This leaves
        /// out targets that would form a cycle.
        /// </summary>
        private string[] PossibleValues
        {
            get
            {
                List<string> options = new List<string>();

                FacilityModel model = ParentModel;
                if (model != null)
                {
                    foreach (Table2 table in model.GetTables())
                    {
                        if (!table.ReferencesTable(OwnerTable))
                        {
                            table.GetScopeContext().ForEachColumn(column =>
                            {
                                if (table.GetScopeContext().IsKeyCandidate(column))
                                {
                                    options.Add(string.Format("{0}.{1}", table.Name, column.Name));
                                }
                            });
                        }
                    }
                }

                return options.ToArray();
            }
        }

        public override GridItemList GetGridPropertyItemList(GridItemList properties, PropertyGridContext context)
        {
            AddBaseGridItems(properties, context);
            PropertyGridItem otherCategory = properties.GetCategory(ResourceStrings.OtherCategoryName);
            properties.Add(new PropertyGridItem(ResourceStrings.TableKeyPropertyName, otherCategory,
                                            TableKey, string.Empty,
                                            PropertyGridFeel.editlist,
                                            ResourceStrings.TableKeyPropertyDescription,
                                            new GridPropertyBase<string>(
                                                () => TableKey,
                                                value => TableKey = value,
                                                null,
                                                () => PossibleValues,
                                                () => KeyError,
                                                null,
                                                null,
                                                null,
                                                null)));
            return properties;
        }

        /// <summary>
        /// Gets the class name to be displayed if the grid property item is expanded.
        /// </summary>
        /// <returns>The class name.</returns>
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ForeignKeyClassName;
        }

        /// <summary>
        /// Gets the class description to be shown in a tooltip if the grid object is expanded.
        /// </summary>
        /// <returns>The class description.</returns>
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ForeignKeyClassDescription;
        }

        /// <summary>
        /// A new provider is built on every read, so it always uses the current table and column.
        /// </summary>
        internal override IValueSource ValueProvider
        {
            get { return new TableKeyValueProvider(parentTable, parentColumn); }
        }

        public override void NotifyPropertyInserted()
        {
            parentTable?.AddRelation(this);
            base.NotifyPropertyInserted();
        }

        public override void NotifyPropertyRemoved()
        {
            parentTable?.RemoveRelation(this);
            base.NotifyPropertyRemoved();
        }

        /// <summary>
        /// Re-resolves on indirect changes, and also whenever the key is broken, so it can recover
        /// once the target appears.
        /// </summary>
        public override void Refresh(ReferenceKind option)
        {
            if (option == ReferenceKind.Indirect || KeyError != null)
            {
                TableKey = TableKey;
            }

            base.Refresh(option);
        }

        public override void UpdateForParentObjectTableChange(Table2 table, ChangeKind changeType)
        {
            // Reassigning the key rebuilds the stored text with the new table name.
            if (parentTable == table && changeType == ChangeKind.TableRenamed)
            {
                TableKey = TableKey;
            }

            base.UpdateForParentObjectTableChange(table, changeType);
        }

        public override void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind changeType)
        {
            if (parentTable == table && parentColumn == column)
            {
                if (changeType == ChangeKind.TableRenamed || changeType == ChangeKind.ColumnRenamed)
                {
                    TableKey = TableKey;
                }
            }

            base.UpdateForParentObjectTableColumnChange(table, column, changeType);
        }

        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet options)
        {
            base.WriteXmlAttributes(writer, context, options);

            // Goes through the getter, so a resolved key is written with the current names. An
            // unresolved key is written with its remembered text.
            if (!string.IsNullOrEmpty(TableKey))
            {
                XmlHelper.WriteAttribute(writer, "TableKey", TableKey);
            }
        }

        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context, PropertyDefinitionSet options)
        {
            base.ReadXmlAttributes(reader, context, options);
            var propName = reader.GetAttribute("TableKey");
            // A missing or empty attribute leaves the key unset rather than clearing it.
            if (!string.IsNullOrEmpty(propName))
            {
                TableKey = propName;
            }
        }

        public override ElementDefinitionBase ElementReferenceValueType
        {
            get
            {
                // If we have a column reference, then this property has the same
                // element reference value type as the underlying column
                if (parentColumn != null)
                {
                    return parentColumn.ElementReferenceValueType;
                }

                // Otherwise, return the value returned by default logic
                return base.ElementReferenceValueType;
            }
        }
    }
}
