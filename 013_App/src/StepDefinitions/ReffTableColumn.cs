/*
 * Keeps the values of a Table2's state columns in a temporary store table and defines two process
 * steps, one that adds table rows and one that works through stock additions. StepTableAccessor
 * builds a store table name from the table's name and a suffix, creates that store table lazily,
 * and sends reads, writes, row and column changes, renames and bulk fills to the ITempDbStore
 * returned by its provider, caching a row count along the way. Writes go straight to the store
 * unless BeginTransaction has set up a buffered writer, which the update lock's callback disposes.
 * Each step definition registers its editable properties, and each step instance binds them by
 * name and, when a token executes it, resolves them and leaves through its primary exit.
 * AddStockStep can also send a newly created token through its alternate exit.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using App.Tokens;
using Constraints;
using Engine;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Targets;
using ValueProviders;
using RunSpaceManager = App.Expressions3.RunSpaceManager;

namespace StepDefinitions
{
    /// <summary>
    /// Fronts one Table2's state columns with a store table named "Table_&lt;table
    /// name&gt;_States_&lt;suffix&gt;"; for a table named Orders and suffix 2 that is
    /// "Table_Orders_States_2".
    /// </summary>
    internal class StepTableAccessor
    {
        private readonly Table2 _column;
        private readonly Func<ITempDbStore> _getReffSqlDatabaseProvider;
        private string _tableName;
        private readonly string _stateSuffix;
        /// <summary>
        /// Despite its name, true means EnsureTable has created the store table, and RemoveTable
        /// sets it back to false. Several methods skip their store call or only record a name while
        /// it is false.
        /// </summary>
        private bool _nameNeedsSetting;

        /// <summary>
        /// Cached row count. It stays null until CreateTable reads the count from the store, and
        /// after that inserts, removals, clears, fills and writes update it locally instead of
        /// querying the store again.
        /// </summary>
        private int? _rowCount;

        /// <summary>
        /// Set to GetOrderedColumns in the constructor and handed to GetValueAt, so the store gets
        /// the column layout ordered by IntegerValue.
        /// </summary>
        private readonly Func<ColumnDefinition[]> _getTableColumns;

        /// <summary>
        /// Built with OnLockReleased as its callback, which disposes the buffered writer;
        /// BeginTransaction returns the object this lock hands out.
        /// </summary>
        private readonly UpdateLock _afterSave;
        /// <summary>
        /// When not null, SetValue buffers values here by column IntegerValue instead of writing
        /// each value to the store directly.
        /// </summary>
        private BufferedRowWriter _columnWriteState;

        Table2 GetTable() { return _column; }
        Func<ITempDbStore> GetStoreProvider() { return _getReffSqlDatabaseProvider; }
        /// <summary>
        /// The provider is invoked again on every store access rather than once.
        /// </summary>
        ITempDbStore GetStore() { return GetStoreProvider()(); }

        string GetTableName() { return _tableName; }
        void SetTableName(string tableName) { _tableName = tableName; }

        string GetStateSuffix() { return _stateSuffix; }

        Func<ColumnDefinition[]> GetTableColumnsProvider() { return _getTableColumns; }

        /// <summary>
        /// Only the name is computed here; the store table is created on the first EnsureTable
        /// call.
        /// </summary>
        public StepTableAccessor(Table2 table, string stateSuffix, Func<ITempDbStore> storeProvider)
        {
            _column = table;
            _stateSuffix = stateSuffix;
            _getReffSqlDatabaseProvider = storeProvider;
            SetTableName(GetTableNameFor(table.Name));

            _afterSave = new UpdateLock(OnLockReleased);
            _getTableColumns = GetOrderedColumns;
        }

        /// <summary>
        /// Creates the store table at most once until RemoveTable resets the flag. Most
        /// store-touching methods call this first, so they act on a table that exists.
        /// </summary>
        private void EnsureTable()
        {
            if (!_nameNeedsSetting)
            {
                CreateTable();
                _nameNeedsSetting = true;
            }
        }

        private string GetTableNameFor(string name)
        {
            return "Table_" + name + "_States_" + GetStateSuffix();
        }

        private void CreateTable()
        {
            // The table is created only if absent, with one column per state column (name and
            // TableType). The count is then read back, so a table already in the store keeps its
            // rows and its count.
            GetStore().TryCreateTable(GetTableName(), GetTable().GetScopeContext().GetStateColumns().Select(column => new ColumnDefinition(column.Name, column.TableType)).ToArray());
            _rowCount = GetStore().GetTableCount(GetTableName());
        }

        /// <summary>
        /// Creating the table loads the count when none is cached yet; the cached count is
        /// returned, or 0 if there is none.
        /// </summary>
        public int RowCount()
        {
            if (_rowCount == null)
            {
                EnsureTable();
            }

            return _rowCount.GetValueOrDefault();
        }

        public void ClearTable2()
        {
            EnsureTable();
            GetStore().ClearTable(GetTableName());
            _rowCount = 0;
        }

        /// <summary>
        /// Chooses between doing nothing, emptying single columns and emptying the whole table,
        /// based on clearAll and the owner table's keep-values settings.
        /// </summary>
        public void ClearRows(ElementCollection elements, bool clearAll = true)
        {
            Table2 table = elements.GetOwnerTable();

            // With clearAll, a top-level table whose keep-values option is anything other than the
            // enum default keeps all its stored rows.
            if (clearAll && table.IsTopLevel() && table.GetKeepValuesOption() != default)
                return;

            // For a nested table that keeps some state values, only columns whose keep option is 0
            // are emptied. The rows stay, so the cached row count is left unchanged.
            if (clearAll && !table.IsTopLevel() && elements.KeepsAnyStateValues())
            {
                foreach (StateVariable2 column in elements.GetStateColumns())
                {
                    if ((int)elements.GetKeepValuesOption(column) == 0)
                    {
                        EnsureTable();
                        GetStore().ClearAllColumnValues(GetTableName(), column.Name);
                    }
                }
            }
            else
            {
                // Reached when clearAll is false or no column keeps values; the whole table is
                // emptied and the count reset to 0.
                EnsureTable();
                GetStore().ClearTable(GetTableName());
                _rowCount = 0;
            }
        }

        /// <summary>
        /// The store converts the raw stored value to the column's TableType, so callers get values
        /// in the column's declared type.
        /// </summary>
        static object ConvertValue(ITempDbStore store, object value, StateVariable2 column)
        {
            Type type = column.TableType;

            return store.ConvertValueToType(value, type);
        }

        /// <summary>
        /// Pairs each state column with its converted value at rowIndex, or returns null when the
        /// store cannot read that row. Values are read in GetStateColumns order into a buffer and
        /// matched back by position on a second pass over the same columns, so both passes must
        /// give the same order.
        /// </summary>
        public IEnumerable<KeyValuePair<StateVariable2, object>> GetRowValues(int rowIndex)
        {
            string[] columnNames = GetTable().GetScopeContext().GetStateColumns().Select(column => column.Name).ToArray();
            object[] buffer = new object[columnNames.Length];

            EnsureTable();
            if (!GetStore().TryGetValuesAt(GetTableName(), rowIndex, columnNames, buffer))
            {
                return null;
            }
            int index = 0;
            List<KeyValuePair<StateVariable2, object>> list = new();
            foreach (StateVariable2 current in GetTable().GetScopeContext().GetStateColumns())
            {
                object convertedValue = ConvertValue(GetStore(), buffer[index], current);

                list.Add(new KeyValuePair<StateVariable2, object>(current, convertedValue));
                index++;
            }
            return list;
        }

        /// <summary>
        /// EnsureTable runs first so the removal always targets a created table. Afterwards the
        /// flag is cleared, so the next use creates the table again and reads its count from the
        /// store.
        /// </summary>
        public void RemoveTable()
        {
            EnsureTable();
            GetStore().TryRemoveTable(GetTableName());
            _nameNeedsSetting = false;
            _rowCount = 0;
        }

        public void Prepare()
        {
            EnsureTable();
        }

        /// <summary>
        /// While the store table is not yet created and the table's scope is open, the insert is
        /// skipped. Otherwise the table is created if needed and the row is inserted at the row's
        /// dvP position.
        /// </summary>
        public void InsertRow(TableRow row)
        {
            if (!_nameNeedsSetting && GetTable().IsScopeOpen())
                return;

            EnsureTable();
            GetStore().InsertRowAt(GetTableName(), row.dvP);
            // EnsureTable has already loaded the count, so this adds one to the cached value; 4
            // rows become 5.
            _rowCount = RowCount() + 1;
        }

        /// <summary>
        /// Does nothing when the count is 0, so the cached count never drops below zero. Otherwise
        /// the row at dvP is removed and the count goes down by one.
        /// </summary>
        public void RemoveRow(TableRow row)
        {
            if (RowCount() > 0)
            {
                EnsureTable();
                GetStore().RemoveRowAt(GetTableName(), row.dvP);
                _rowCount = RowCount() - 1;
            }
        }

        /// <summary>
        /// Same skip rule as InsertRow: no column is added while the table is not yet created and
        /// the scope is open.
        /// </summary>
        public void AddColumn(StateVariable2 column)
        {
            if (!_nameNeedsSetting && GetTable().IsScopeOpen())
                return;

            EnsureTable();
            GetStore().TryAddTableColumn(GetTableName(), column.Name, column.TableType);
        }

        /// <summary>
        /// When the store table was never created there is no column to remove, so the call returns
        /// without creating the table.
        /// </summary>
        public void RemoveColumn(StateVariable2 column)
        {
            if (!_nameNeedsSetting)
                return;

            EnsureTable();
            GetStore().RemoveTableColumn(GetTableName(), column.Name);
        }

        /// <summary>
        /// The store gets the full column list ordered by IntegerValue, not just the column that
        /// moved.
        /// </summary>
        public void NotifyColumnOrderChanged(StateVariable2 column)
        {
            EnsureTable();
            GetStore().NotifyTableColumnOrderChanged(GetTableName(), GetOrderedColumns());
        }

        /// <summary>
        /// Follows a change of the owning table's name; the suffix stays the same.
        /// </summary>
        public void RenameTable(Table2 table)
        {
            string newTableName = GetTableNameFor(table.Name);

            if (GetTableName() == newTableName)
                return;

            // Before creation only the remembered name changes, so the table is later created
            // directly under the new name.
            if (!_nameNeedsSetting)
            {
                SetTableName(newTableName);
                return;
            }

            EnsureTable();
            // The remembered name changes only if the store reports success; on failure the
            // accessor keeps using the old name.
            if (GetStore().TryRenameTable(GetTableName(), newTableName))
            {
                SetTableName(newTableName);
            }

            // A count of 0 is re-read from the store under the current name, which picks up rows
            // that table already held.
            if (RowCount() == 0)
            {
                _rowCount = GetStore().GetTableCount(GetTableName());
            }
        }

        /// <summary>
        /// Renames a store column from oldName to the column's current name. It is a no-op when the
        /// names match and is skipped under the same not-created-and-scope-open rule as AddColumn.
        /// </summary>
        public void RenameColumn(StateVariable2 column, string oldName)
        {
            if (column.Name == oldName)
                return;

            if (!_nameNeedsSetting && GetTable().IsScopeOpen())
                return;

            EnsureTable();
            GetStore().TryRenameTableColumn(GetTableName(), oldName, column.Name);
        }

        /// <summary>
        /// Bulk-writes one row per run space, starting at row 0, and returns whether any state
        /// value was seen.
        /// </summary>
        public bool FillRows(RunSpaceManager runSpaces, ElementCollection elements, ExperimentRunner runner)
        {
            bool hasValues = false;
            var columns = GetTable().GetScopeContext().GetStateColumns().OrderBy(column => column.IntegerValue).ToList();
            if (columns.Count == 0)
            {
                return false;
            }

            // After sorting, the column count must equal the last IntegerValue plus one. Indexes
            // 0,1,2 give 3 == 2+1 and go on; 0,2,3 give 3 != 4 and return false without touching
            // the store.
            if (columns.Count != columns.Last().IntegerValue + 1)
            {
                return false;
            }

            EnsureTable();

            // The callback fills the values for each row the store asks for. It returns false once
            // rowIndex reaches the run-space count, so no row is filled past the last run space.
            int lastRow = GetStore().AddOrUpdateRows(GetTableName(),
                                                     columns.Select(column => new ColumnDefinition(column.Name, column.TableType)).ToArray(),
                                                     0,
                                                     (rowIndex, values) =>
                                                     {
                                                         if (rowIndex >= runSpaces.GetCount())
                                                         {
                                                             return false;
                                                         }

                                                         ElementRunSpace element = runSpaces.GetRunSpace(rowIndex);
                                                         int index = 0;
                                                         // State values are placed by position in the
                                                         // element's StateRunSpaces. States beyond the value
                                                         // array's length are not written, nulls become
                                                         // DBNull.Value, and any state at all sets hasValues.
                                                         foreach (StateRunSpace state in element.StateRunSpaces)
                                                         {
                                                             object value = state.TableValue(runner);
                                                             if (index < values.Length)
                                                             {
                                                                 values[index] = value ?? DBNull.Value;
                                                             }

                                                             hasValues = true;
                                                             index++;
                                                         }

                                                         return true;
                                                     });
            // The count only grows: with 5 run spaces the last row is 4, so the count becomes at
            // least 5.
            _rowCount = Math.Max(RowCount(), lastRow + 1);
            return hasValues;
        }

        /// <summary>
        /// The same columns as CreateTable but ordered by IntegerValue, the order that GetValue,
        /// FillRows and the buffered writer use for positional access.
        /// </summary>
        private ColumnDefinition[] GetOrderedColumns()
        {
            return GetTable().GetScopeContext().GetStateColumns().OrderBy(column => column.IntegerValue).Select(column => new ColumnDefinition(column.Name, column.TableType)).ToArray();
        }

        /// <summary>
        /// Reads by the column's IntegerValue position; a null from the store is returned as null
        /// without conversion.
        /// </summary>
        public object GetValue(int rowIndex, StateVariable2 column)
        {
            EnsureTable();
            object obj = GetStore().GetValueAt(GetTableName(), rowIndex, column.IntegerValue, GetTableColumnsProvider());
            if (obj == null)
            {
                return null;
            }

            return ConvertValue(GetStore(), obj, column);
        }

        public IDisposable BeginTransaction()
        {
            // A new buffered writer over the ordered columns is created only when the lock's A()
            // returns false; otherwise any existing writer stays in place. The returned disposable
            // comes from the lock's b().
            if (!_afterSave.A())
            {
                _columnWriteState = new BufferedRowWriter(GetStore(), GetTableName(), GetTable().GetScopeContext().GetStateColumns().OrderBy(column => column.IntegerValue).Select(column => new ColumnDefinition(column.Name, column.TableType)).ToArray());
            }

            return (IDisposable)_afterSave.b();
        }

        /// <summary>
        /// Uses the buffered writer when a transaction set one up, addressing the column by
        /// IntegerValue; otherwise it writes straight to the store by column name. Either way the
        /// count grows to cover the row: writing row 7 while 3 rows are counted makes the count 8.
        /// </summary>
        public void SetValue(int rowIndex, StateVariable2 column, object value)
        {
            if (_columnWriteState != null)
            {
                _columnWriteState.SetValue(rowIndex, column.IntegerValue, value);
            }
            else
            {
                EnsureTable();
                GetStore().SetValueAt(GetTableName(), column.Name, rowIndex, value);
            }
            _rowCount = Math.Max(RowCount(), rowIndex + 1);
        }

        /// <summary>
        /// Setting the field to null after disposal makes later SetValue calls write directly
        /// again.
        /// </summary>
        private void DisposeWriter()
        {
            _columnWriteState?.Dispose();
            _columnWriteState = null;
        }

        private void OnLockReleased()
        {
            DisposeWriter();
        }

    }

    /// <summary>
    /// Declares the "AddRow" step and its five properties, added in the order ObjectType,
    /// ObjectOrElement, TableName, KeyColumnValue, AddRowCondition.
    /// </summary>
    internal class AddRowStepDefinition : TypedStep<AddRowStepDefinition>
    {
        public AddRowStepDefinition(ModelContext context) : base("AddRow", context)
        {
            n(ResourceStrings.aLI());
            EnumPropertyDefinition objectType = new EnumPropertyDefinition("ObjectType", typeof(SetTableObjectType));
            objectType.DisplayName = ResourceStrings.V();
            objectType.Description = ResourceStrings.u();
            objectType.CategoryName = ResourceStrings.cP();
            // The default is AssociatedObject; Execute handles every value other than Token the
            // same way, by resolving ObjectOrElement.
            objectType.DefaultString = (SetTableObjectType.AssociatedObject).ToString();
            ElementReferenceProperty objectOrElement = new ElementReferenceProperty("ObjectOrElement");
            objectOrElement.DisplayName = ResourceStrings.U();
            objectOrElement.Description = ResourceStrings.t();
            objectOrElement.CategoryName = ResourceStrings.cP();
            objectOrElement.DefaultString = string.Empty;
            objectOrElement.RequiredValue = false;
            ((PropertyDefinition)objectOrElement).HXa = (NumericPropertyDefinition)objectType;
            objectOrElement.d(3.0);
            TableProperty tableName = new TableProperty("TableName");
            tableName.DisplayName = ResourceStrings.W();
            tableName.Description = ResourceStrings.v();
            tableName.CategoryName = ResourceStrings.cs();
            tableName.DefaultString = string.Empty;
            tableName.RequiredValue = false;
            ExpressionPropertyDefinition keyColumnValue = new ExpressionPropertyDefinition("KeyColumnValue");
            keyColumnValue.DisplayName = ResourceStrings.T();
            keyColumnValue.Description = ResourceStrings.s();
            keyColumnValue.CategoryName = ResourceStrings.cs();
            keyColumnValue.DefaultString = string.Empty;
            keyColumnValue.RequiredValue = false;
            ExpressionPropertyDefinition addRowCondition = new ExpressionPropertyDefinition("AddRowCondition");
            addRowCondition.DisplayName = ResourceStrings.S();
            addRowCondition.Description = ResourceStrings.r();
            addRowCondition.CategoryName = ResourceStrings.cP();
            addRowCondition.DefaultString = string.Empty;
            addRowCondition.RequiredValue = false;

            Bw().Add((PropertyDefinition)objectType);
            Bw().Add((PropertyDefinition)objectOrElement);
            Bw().Add((PropertyDefinition)tableName);
            Bw().Add((PropertyDefinition)keyColumnValue);
            Bw().Add((PropertyDefinition)addRowCondition);
        }

        public override ObjectInstance CreateInstance(string name) { return new AddRowStep(name, HXo); }

    }

    internal class AddRowStep : DefinitionBase<AddRowStepDefinition>
    {
        private EnumPropertyItem _objectType;
        private ObjectReferenceProperty _objectOrElement;
        private CellReferenceEvaluator _tableName;
        private ExpressionProperty _keyColumnValue;
        private ExpressionProperty _addRowCondition;

        public AddRowStep(string name, ModelContext context) : base(name, context)
        {
        }

        /// <summary>
        /// Finds each property by the exact name used in AddRowStepDefinition. A renamed definition
        /// property or a type mismatch leaves the field null because of the as casts.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            _objectType = propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "ObjectType"; }, RuleOrigin.Cod) as EnumPropertyItem;
            _objectOrElement = propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "ObjectOrElement"; }, RuleOrigin.Cod) as ObjectReferenceProperty;
            _tableName = propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "TableName"; }, RuleOrigin.Cod) as CellReferenceEvaluator;
            _keyColumnValue = propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "KeyColumnValue"; }, RuleOrigin.Cod) as ExpressionProperty;
            _addRowCondition = propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "AddRowCondition"; }, RuleOrigin.Cod) as ExpressionProperty;
            base.BindToPropertyInstances();
        }

        public EnumPropertyItem ObjectTypeProperty() { return _objectType; }
        public ObjectReferenceProperty ObjectOrElementProperty() { return _objectOrElement; }
        public CellReferenceEvaluator TableNameProperty() { return _tableName; }
        public ExpressionProperty KeyColumnValueProperty() { return _keyColumnValue; }
        public ExpressionProperty AddRowConditionProperty() { return _addRowCondition; }

        /// <summary>
        /// When ExportSettings.A(...).Bn() is false, the KeyColumnValue grid item, found through
        /// IsKeyColumnValueItem, is made read-only; every other item is left as the base produced
        /// it.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            GridItemList lT = base.GetGridPropertyItemList(items, context);

            if (!ExportSettings.A(definition.HXo).Bn())
            {
                PropertyGridItem ls = lT.Find(new Predicate<PropertyGridItem>(this.IsKeyColumnValueItem));
                if (ls != null)
                {
                    ls.SetReadOnly(true);
                }
            }

            return lT;
        }

        /// <summary>
        /// Adds one row to the resolved table, either for the token itself or for a resolved
        /// element, after checks on the table and the key column. Every path ends through the
        /// primary exit with false.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            TableSource sameOrCopiedObject = ElementResolver.ResolveConnection(token, TableNameProperty(), (ObjectRunSpace)null);
            // Nothing is added when the resolved table source is not owned, or when A reports a
            // positive value for AddRowCondition and the condition evaluates to exactly 0.
            if (!sameOrCopiedObject.IsOwned() || (AddRowConditionProperty().A(token, token.ParentObjectRunSpace2) > 0.0 && (double)AddRowConditionProperty().F(token, token.ParentObjectRunSpace2) == 0.0))
            {
                PrimaryExit.A(token, false);
            }
            else
            {
                // The name used in messages comes from Table, else from DataTable, else stays
                // null.
                string text = null;
                if (sameOrCopiedObject.Table != null)
                {
                    text = sameOrCopiedObject.Table.Name;
                }
                else if (sameOrCopiedObject.DataTable != null)
                {
                    text = sameOrCopiedObject.DataTable.Name;
                }

                // A missing table, or one whose scope context is input, is reported as an error on
                // TableName.
                if (sameOrCopiedObject.Table == null || sameOrCopiedObject.Table.GetScopeContext().IsInput())
                {
                    ErrorReporter.Report(token, TableNameProperty(), string.Format(ResourceStrings.KV(), text));
                }

                StateVariable2 requiredEntityLink = sameOrCopiedObject.Table.GetScopeContext().GetKeyState();
                PropertyInstance.PropertyValue keyColumnValue = new PropertyInstance.PropertyValue(KeyColumnValueProperty().F(token, token.ParentObjectRunSpace2));
                // A table with a key state needs a resolved key value; an unresolved value or
                // AnyValue is reported as an error.
                if (requiredEntityLink != null)
                {
                    if ((keyColumnValue.fbH.IsUnresolved() || keyColumnValue.fbH == ExpressionValue.AnyValue))
                    {
                        ErrorReporter.Report(token, KeyColumnValueProperty(), string.Format(ResourceStrings.Kv(), text));
                    }
                }

                // Without a key state a supplied key value goes unused, so only a runtime warning
                // is raised and the row is still added.
                if (requiredEntityLink == null)
                {
                    if (!keyColumnValue.fbH.IsUnresolved() && (!(keyColumnValue.fbH == ExpressionValue.AnyValue)))
                    {
                        token.runtimeWarningHandler(token.ParentObjectRunSpace2,
                                                  new RuntimeWarning("Warning_AddRowStep_KeyColumnValueNotUsed"),
                                                  token,
                                                  ResourceStrings.aYJ(),
                                                  string.Format(ResourceStrings.aYi(), text, keyColumnValue.ToString()),
                                                  null);
                    }
                }

                // In the Token case the row is added for the token, and the index given to the
                // token's TableRows is one less than FindRowIndex's result for the table's run
                // space.
                if ((SetTableObjectType)ObjectTypeProperty().GetEnumValue(token, token.ParentObjectRunSpace2) == SetTableObjectType.Token)
                {
                    int rowNumber = sameOrCopiedObject.Table.AddRow(token, (ElementRunSpace)token, sameOrCopiedObject, (ExpressionValue)keyColumnValue);
                    int lastRowIndex = sameOrCopiedObject.Table.FindRowIndex(token, (ElementRunSpace)null, sameOrCopiedObject.RunSpace) - 1;
                    string error = token.TableRows.A(sameOrCopiedObject, sameOrCopiedObject.RunSpace, (FenceSpec)lastRowIndex, token);
                    // An error from recording the row is reported, but the step goes on to tracing
                    // and its exit.
                    if (error != null)
                    {
                        ErrorReporter.Report(token, error);
                    }

                    if (token.TraceFlag)
                    {
                        // Row numbers in trace messages count from one: the row added at index 0
                        // shows as row 1.
                        string message = string.Format(ResourceStrings.aQX(), rowNumber + 1, text);
                        string message2 = string.Format(ResourceStrings.aQY(), token.Name, rowNumber + 1, text);
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                        token.traceMethod(token, ExperimentPhase.Member0, message2);
                    }
                }
                else
                {
                    // Other object types resolve the element from ObjectType and ObjectOrElement;
                    // when none resolves, no row is added and no error is raised here.
                    ElementRunSpace element = ElementResolver.ResolveElementFromObject<ElementRunSpace>(token, ObjectTypeProperty(), ObjectOrElementProperty(), false, false);
                    if (element != null)
                    {
                        int rowNumber = sameOrCopiedObject.Table.AddRow(token, element, sameOrCopiedObject, (ExpressionValue)keyColumnValue);
                        // The index given to the element's TableRows is one less than the result
                        // of element.TableRows.a for this table and run space.
                        int inParentModel = element.TableRows.a(sameOrCopiedObject.Table, sameOrCopiedObject.RunSpace) - 1;
                        string error = element.TableRows
                                           .A(sameOrCopiedObject, sameOrCopiedObject.RunSpace,
                                               (FenceSpec)inParentModel, token);
                        if (error != null)
                        {
                            ErrorReporter.Report(token, error);
                        }

                        if (token.TraceFlag)
                        {
                            string message3 = string.Format(ResourceStrings.aQX(), rowNumber + 1, text);
                            string message4 = string.Format(ResourceStrings.aQx(), element.HierarchicalName, rowNumber + 1, text);
                            token.traceMethod(token, ExperimentPhase.Member0, message3);
                            token.traceMethod(token, ExperimentPhase.Member0, message4);
                        }
                    }
                }

                PrimaryExit.A(token, false);
            }
        }

        /// <summary>
        /// Compares a grid item's Cmf with the bound KeyColumnValue property's name, so it relies
        /// on BindToPropertyInstances having run.
        /// </summary>
        private bool IsKeyColumnValueItem(PropertyGridItem item)
        {
            return item.Cmf == _keyColumnValue.Name;
        }

    }

    [StepCategory("Regular")]
    internal class AddStockStepDefinition : TypedStep<AddStockStepDefinition>
    {
        /// <summary>
        /// Declares the "AddStock" step with a repeating StockAdditions group and a
        /// SaveStockQuantReference state property; the tuple given to base carries "Added" and two
        /// empty strings.
        /// </summary>
        public AddStockStepDefinition(ModelContext context) : base("AddStock", context, new ValueTuple<string, string, string>("Added", "", ""))
        {
            n(ResourceStrings.aLi());
            // The primary exit point is named "Original".
            ExitPointItem().Name = "Original";
            // Each repeat row holds seven child properties. The order of the Add calls below fixes
            // slot indexes 0 to 6, which AddStockStep.Execute reads, so reordering them changes
            // what Execute gets.
            RepeatingPropertyDefinition stockAdditions = new RepeatingPropertyDefinition("StockAdditions", this);
            stockAdditions.DisplayName = ResourceStrings.aB();
            stockAdditions.Description = ResourceStrings.aa();
            stockAdditions.CategoryName = ResourceStrings.cs();
            stockAdditions.RequiredValue = false;
            // The main group starts expanded; the logic group holding the skip condition starts
            // collapsed.
            PropertyGroup mainGroup = new PropertyGroup();
            mainGroup.Name = ResourceStrings.Dx();
            mainGroup.Description = ResourceStrings.Dx();
            mainGroup.InitiallyExpanded = true;
            stockAdditions.ChildDefinitions.A(mainGroup);
            PropertyGroup logicGroup = new PropertyGroup();
            logicGroup.Name = ResourceStrings.cP();
            logicGroup.Description = ResourceStrings.cP();
            logicGroup.InitiallyExpanded = false;
            stockAdditions.ChildDefinitions.A(logicGroup);
            EnumPropertyDefinition additionType = new EnumPropertyDefinition("StockAdditionType", typeof(StockAdditionType));
            additionType.DisplayName = ResourceStrings.aC();
            additionType.Description = ResourceStrings.ab();
            additionType.CategoryName = mainGroup.Name;
            additionType.DefaultString = (StockAdditionType.Specific).ToString();
            ElementReferenceProperty storageBinName = new ElementReferenceProperty("StorageBinName", typeof(StorageBinInstance));
            storageBinName.DisplayName = ResourceStrings.aF();
            storageBinName.Description = ResourceStrings.ae();
            storageBinName.CategoryName = mainGroup.Name;
            storageBinName.DefaultString = string.Empty;
            storageBinName.RequiredValue = false;
            ((PropertyDefinition)storageBinName).HXa = (NumericPropertyDefinition)additionType;
            storageBinName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            storageBinName.d(0.0);
            ElementReferenceProperty materialName = new ElementReferenceProperty("MaterialName", typeof(InventoryElement3));
            materialName.DisplayName = ResourceStrings.X();
            materialName.Description = ResourceStrings.w();
            materialName.CategoryName = mainGroup.Name;
            materialName.DefaultString = string.Empty;
            materialName.RequiredValue = false;
            ((PropertyDefinition)materialName).HXa = (NumericPropertyDefinition)additionType;
            materialName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            materialName.d(0.0);
            ExpressionPropertyDefinition quantity = new ExpressionPropertyDefinition("Quantity");
            quantity.DisplayName = ResourceStrings.Y();
            quantity.Description = ResourceStrings.x();
            quantity.CategoryName = mainGroup.Name;
            // Quantity defaults to the expression 1.0.
            quantity.DefaultString = "1.0";
            ((PropertyDefinition)quantity).HXa = (NumericPropertyDefinition)additionType;
            quantity.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)quantity).d(0.0);
            ExpressionPropertyDefinition selectionCondition = new ExpressionPropertyDefinition("StockQuantSelectionCondition");
            selectionCondition.DisplayName = ResourceStrings.aD();
            selectionCondition.Description = ResourceStrings.ac();
            selectionCondition.CategoryName = mainGroup.Name;
            selectionCondition.DefaultString = string.Empty;
            selectionCondition.RequiredValue = false;
            // Only the selection condition allows foreign states.
            selectionCondition.SupportForeignStates = true;
            ((PropertyDefinition)selectionCondition).HXa = (NumericPropertyDefinition)additionType;
            selectionCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)selectionCondition).d(0.0);
            ContextEntry reservationReference = new ContextEntry("StockReservationReference");
            reservationReference.DisplayName = ResourceStrings.aE();
            reservationReference.Description = ResourceStrings.ad();
            reservationReference.CategoryName = mainGroup.Name;
            reservationReference.DefaultString = string.Empty;
            reservationReference.RequiredValue = false;
            reservationReference.HXa = (NumericPropertyDefinition)additionType;
            reservationReference.SwitchNumericCondition = SwitchNumericConditions.Equal;
            reservationReference.d(1.0);
            ExpressionPropertyDefinition skipCondition = new ExpressionPropertyDefinition("SkipStockAdditionCondition");
            skipCondition.DisplayName = ResourceStrings.aA();
            skipCondition.Description = ResourceStrings.z();
            skipCondition.CategoryName = logicGroup.Name;
            skipCondition.DefaultString = string.Empty;
            skipCondition.RequiredValue = false;
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)additionType);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)storageBinName);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)materialName);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)quantity);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)selectionCondition);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)reservationReference);
            stockAdditions.ChildDefinitions.Add((PropertyDefinition)skipCondition);
            // An assignable state reference limited to object-or-element reference states;
            // ApplyStockAdditionState stores the stock quant into it.
            StateReferenceProperty saveReference = new StateReferenceProperty("SaveStockQuantReference");
            saveReference.DisplayName = ResourceStrings.Z();
            saveReference.Description = ResourceStrings.y();
            saveReference.CategoryName = ResourceStrings.cs();
            saveReference.DefaultString = string.Empty;
            saveReference.RequiredValue = false;
            saveReference.SetReferenceType(StateReferenceType.ObjectOrElementReferenceState);
            saveReference.SetIsAssignable(true);
            Bw().Add((PropertyDefinition)stockAdditions);
            Bw().Add((PropertyDefinition)saveReference);
        }

        public override ObjectInstance CreateInstance(string name) { return new AddStockStep(name, HXo); }
    }

    internal class AddStockStep : DefinitionBase<AddStockStepDefinition>
    {
        private RepeatGroup _stockAdditions;
        private App.Facility.StateReference _saveStockQuantReference;

        public AddStockStep(string name, ModelContext context) : base(name, context)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // Binds by the exact names from AddStockStepDefinition. The casts are direct, so a
            // property of another type throws InvalidCastException, while a missing one leaves the
            // field null.
            SetStockAdditions((RepeatGroup)(propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "StockAdditions"; }, RuleOrigin.Cod)));
            SetSaveStockQuantReference((App.Facility.StateReference)(propertyGroup.A((Predicate<PropertyInstance>)delegate (PropertyInstance property) { return property.Name == "SaveStockQuantReference"; }, RuleOrigin.Cod)));
            base.BindToPropertyInstances();
        }

        public RepeatGroup StockAdditions() { return _stockAdditions; }
        private void SetStockAdditions(RepeatGroup value) { _stockAdditions = value; }
        public App.Facility.StateReference SaveStockQuantReference() { return _saveStockQuantReference; }
        private void SetSaveStockQuantReference(App.Facility.StateReference value) { _saveStockQuantReference = value; }


        /// <summary>
        /// Works through each row of StockAdditions in order and always finishes through the
        /// primary exit with true.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            int count = StockAdditions().A(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);
            for (int i = 0; i < count; i++)
            {
                using TableCellCursor cursor = StockAdditions().A(i, token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg);

                // Slot 6 is the skip condition, and a positive value skips the row. The using
                // declaration above disposes the cursor at the end of every iteration, skipped or
                // not.
                ResolvedSlot<ExpressionProperty> skipCondition = cursor.GetSlot<ExpressionProperty>(6);
                if ((double)skipCondition.Evaluate(token, token.ParentObjectRunSpace2, i) > 0.0)
                {
                    continue;
                }

                ResolvedSlot<EnumPropertyItem> additionType = cursor.GetSlot<EnumPropertyItem>(0);
                // Specific rows reserve stock in a storage bin; any other addition type consumes
                // an existing reservation marker.
                if ((StockAdditionType)additionType.EvaluateEnum(token, token.ParentObjectRunSpace2, i) == StockAdditionType.Specific)
                {
                    StorageRunSpaceBase storageBin = ElementResolver.ResolveSpecificElementProperty<StorageRunSpaceBase, ObjectReferenceProperty>(token, cursor.GetSlot<ObjectReferenceProperty>(1), i, false, false);
                    InventoryElementRunSpace material = ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(token, cursor.GetSlot<ObjectReferenceProperty>(2), i, false, false);
                    ResolvedSlot<ExpressionProperty> quantitySlot = cursor.GetSlot<ExpressionProperty>(3);
                    double quantity = (double)quantitySlot.Evaluate(token, token.ParentObjectRunSpace2, i);
                    ResolvedSlot<ExpressionProperty> selectionCondition = cursor.GetSlot<ExpressionProperty>(4);
                    // The quantity and selection condition are evaluated before this check; an
                    // unresolved bin or material then skips the row without an error.
                    if (storageBin != null && material != null)
                    {
                        storageBin.ReserveStock(token, material, quantity, selectionCondition, i);
                    }
                }
                else
                {
                    ResolvedSlot<MarkerProperty> reservationSlot = cursor.GetSlot<MarkerProperty>(5);
                    Marker reservation = reservationSlot.ResolveItem(token, token.ParentObjectRunSpace2, i);
                    // A row whose reservation does not resolve does nothing.
                    if (reservation != null)
                    {
                        // Only reservation type 0 is consumed, through the object reached by
                        // c().aB(); any other type is reported as an error naming the reservation
                        // id.
                        if (reservation.GetReservationType() == 0)
                        {
                            reservation.c().aB()
                                           .ConsumeAllocation(token, reservation);
                        }
                        else
                        {
                            ErrorReporter.Report(token, reservationSlot.GetValue(), string.Format(ResourceStrings.Kw(), (object)reservation.GetId()));
                        }
                    }
                }
            }

            PrimaryExit.A(token, true);
        }

        /// <summary>
        /// Stores the quant in the SaveStockQuantReference state when that state resolves with Kind
        /// 0. If AlternateExit.bI() holds, it creates a new token from the process flow, passing
        /// the current token's parent link, parent, entity, active resource and table rows, and
        /// sends it through the alternate exit.
        /// </summary>
        internal void ApplyStockAdditionState(TokenRunSpace token, StockQuant2 quant)
        {
            App.Expressions3.StateReference state = ElementResolver.ResolveStateOfType(token, SaveStockQuantReference(), ElementResolver.StateValueDataType.ObjectOrElementReference);
            if (state.Kind == 0)
            {
                StateVariableAssigner.Assign(token, new ResolvedSlot<App.Facility.StateReference>(SaveStockQuantReference()), state, (ExpressionValue)(ElementRunSpace)quant);
            }

            if (AlternateExit.bI())
            {
                TokenRunSpace addedToken = token.GetProcessFlow()
                                             .A(token, (StepBase)this, token.ParentLink, token.Parent, token.GetEntity(),
                                                 token.ActiveResource, token.TableRows);
                AlternateExit.A(addedToken, true);
            }
        }
    }
}
