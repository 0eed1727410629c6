/*
 * Builds the property-grid entries for a table's general settings, its time-indexing settings and
 * its add-in binding settings, passes add-in change notices on to the grid, and turns the table's
 * columns into an XSD schema. It also finds the rows that link to or from a given row across
 * foreign-key relations. For this it keeps two lazily built caches: per-relation maps from a
 * referenced row to the linking rows, guarded by cacheLock, and per-row link lists, guarded by
 * cacheLock2. ClearRowCache and ResetRowBindings discard these caches, and the next lookup
 * rebuilds them. UseGlobalScan makes lookups scan the rows directly instead of using the caches.
 * The table is written to and read from a Table XML element, with its import and export bindings
 * in nested elements, and the ITable and binding-collection members expose the same bindings and
 * the import and export entry points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Dorvetec;
using Dorvetec.Engine.Tables;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using App.Definitions;
using App.Expressions3;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using StepDefinitions;
using Targets;
using ValueProviders;

namespace App.Tables
{
  internal partial class Table2 : IAutoCompleteSource, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
  {
    /// <summary>
    /// Gets all of the property items supported by the current object
    /// </summary>
    /// <param name="items">An enumeration to which all of the property items of the current objects should be added</param>
    public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext propertyDefContext)
    {
      // This first category is the parent of the name, description and category items below.
      // Renames in the grid are checked by CanRenameTo before SetTableName runs.
      PropertyGridItem lsVar = items.AddCategory(ResourceStrings.DE());
      items.Add(new PropertyGridItem(ResourceStrings.Ri(), lsVar, (object) this.Name, (object) null, PropertyGridFeel.none, ResourceStrings.RI(), new GridPropertyBase<string>(new Func<string>(this.GetTableName), new Action<string>(this.SetTableName), new PropertyValidator<string>(this.CanRenameTo), (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
      items.Add(new PropertyGridItem(ResourceStrings.Rh(), lsVar, (object) this.Description, (object) string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(new Func<string>(this.GetTableDescription), new Action<string>(this.SetTableDescription), (PropertyValidator<string>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
      // This is an editable list whose choices come from GetCategoryNames, so the user can type a
      // new category or pick one already in use.
      items.Add(new PropertyGridItem(ResourceStrings.Rg(), lsVar, (object) this.Category, (object) string.Empty, PropertyGridFeel.editlist, ResourceStrings.RG(), new GridPropertyBase<string>(new Func<string>(this.GetTableCategory), new Action<string>(this.SetTableCategory), new Func<string[]>(this.GetCategoryNames))));
      // This second category holds the time-indexing items for tables that are not top-level, and
      // the keep-values item for top-level tables.
      PropertyGridItem group = items.AddCategory(ResourceStrings.cP());
      group.A(false);
      // Time-indexing is offered only for tables that are not top-level. The keep-values option
      // below is offered only for top-level tables, so no table gets both.
      if (!this.IsTopLevel())
      {
        // lsVar2 is the parent item for the start-time type, start time, interval and process-name
        // items, so they are nested under the time-indexed switch.
        PropertyGridItem lsVar2 = new PropertyGridItem(ResourceStrings.ang(), group, (object) this.TimeIndexed, (object) false, PropertyGridFeel.list, ResourceStrings.anG(), new GridPropertyBase<bool>(new Func<bool>(this.GetTimeIndexed), new Action<bool>(this.SetTimeIndexed), (PropertyValidator<bool>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null));
        items.Add(lsVar2);
        items.Add(new PropertyGridItem(ResourceStrings.ank(), lsVar2, (object) this.GetTimeIndexedStartTimeType(), (object) TableStartTimeType.SameAsRun, PropertyGridFeel.list, ResourceStrings.anK(), new GridPropertyBase<TableStartTimeType>(new Func<TableStartTimeType>(this.GetTimeIndexedStartTimeType2), new Action<TableStartTimeType>(this.SetTimeIndexedStartTimeType2), (PropertyValidator<TableStartTimeType>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsTimeIndexedEnabled), new Func<bool>(this.IsTimeIndexedActive), (Func<IObjectCollection>) null, (Func<Color>) null)));
        // The default start time shown in the grid is the run's start time when a parent and
        // runtime exist, and DateTime.MinValue otherwise. HasCustomStartTime uses the same
        // fallback.
        DateTime timeIndexedStartTime = DateTime.MinValue;
        if (this.Parent != null && this.Parent.Runtime != null)
          timeIndexedStartTime = this.Parent.Runtime.GetSettings().StartTime;
        items.Add(new PropertyGridItem(ResourceStrings.anj(), lsVar2, (object) this.TimeIndexedStartTime, (object) timeIndexedStartTime, PropertyGridFeel.dateTime, ResourceStrings.anJ(), new GridPropertyBase<DateTime>(new Func<DateTime>(this.GetTimeIndexedStartTime), new Action<DateTime>(this.SetTimeIndexedStartTime), (PropertyValidator<DateTime>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsSpecificStartTime), new Func<bool>(this.IsSpecificStartTime2), (Func<IObjectCollection>) null, (Func<Color>) null)));
        // The interval size defaults to 1 and is the parent of the unit item. Its visibility and
        // enabled state come from IsIntervalSizeVisible and IsIntervalUnitVisible.
        PropertyGridItem lsVar3 = new PropertyGridItem(ResourceStrings.ani(), lsVar2, (object) this.TimeIndexedIntervalSize, (object) 1, PropertyGridFeel.edit, ResourceStrings.anI(), new GridPropertyBase<int>(new Func<int>(this.GetIntervalSize), new Action<int>(this.SetIntervalSize), (PropertyValidator<int>) null, (Func<string[]>) null, (Func<string>) null, new Func<bool>(this.IsIntervalSizeVisible), new Func<bool>(this.IsIntervalUnitVisible), (Func<IObjectCollection>) null, (Func<Color>) null));
        items.Add(lsVar3);
        // The unit is shown and edited by its display name from UnitConverter. The default shown
        // is the name for time subtype 0.
        items.Add(new PropertyGridItem(ResourceStrings.aXp(), lsVar3, (object) UnitConverter.A(UnitType.Time, this.TimeIndexedIntervalUnitSubType), (object) UnitConverter.A(UnitType.Time, 0), PropertyGridFeel.list, ResourceStrings.aXQ(), new GridPropertyBase<string>(new Func<string>(this.GetIntervalUnitName), new Action<string>(this.SetIntervalUnitName), new Func<string[]>(this.GetIntervalUnitNames))));
        items.Add(new PropertyGridItem(ResourceStrings.anh(), lsVar2, (object) this.TimeIndexedIntervalProcessName, (object) string.Empty, PropertyGridFeel.editlist, ResourceStrings.anH(), new GridPropertyBase<string>(new Func<string>(this.GetProcessName), new Action<string>(this.SetProcessName), (PropertyValidator<string>) null, new Func<string[]>(this.GetProcessNames), new Func<string>(this.GetProcessNameFilter), new Func<bool>(this.IsProcessNameVisible), new Func<bool>(this.IsKeepValuesVisible), (Func<IObjectCollection>) null, (Func<Color>) null)));
      }
      // The keep-values item also needs the ExportSettings check for the model host to pass, so a
      // top-level table may still show no item in this group.
      if (this.IsTopLevel() && ExportSettings.A(this.GetModelHost()).Be())
        items.Add(new PropertyGridItem(ResourceStrings.aNt(), group, (object) this.GetKeepValuesOption(), (object) KeepValuesBetweenRunsOption.Never, PropertyGridFeel.none, ResourceStrings.aNT(), new GridPropertyBase<KeepValuesBetweenRunsOption>(new Func<KeepValuesBetweenRunsOption>(this.GetKeepValuesOption2), new Action<KeepValuesBetweenRunsOption>(this.SetKeepValuesOption2), (PropertyValidator<KeepValuesBetweenRunsOption>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
      // The add-in settings for activeExportBinding are appended first, then those for
      // exportBinding. Each call adds nothing when that binding or its add-in is null.
      Table2.ApplyBindingProperties(this.activeExportBinding, items, this.Parent);
      Table2.ApplyBindingProperties(this.exportBinding, items, this.Parent);
      return items;
    }

    /// <summary>
    /// Adds a header item named after the binding's add-in, then that add-in's settings under it.
    /// With an active configuration, the per-configuration store is shown with the general store as
    /// a second source. Without one, only the general store is shown, resolved for the parent
    /// model's element.
    /// </summary>
    private static void ApplyBindingProperties(NamedDataBinding importBinding, GridItemList items, FacilityModel parentModel)
    {
      // A null binding or add-in adds nothing, not even the header, so tables without add-ins show
      // no empty section.
      if (importBinding?.AddIn == null)
        return;
      PropertyGridItem separator = PropertyGridItem.A(importBinding.AddIn.Name, importBinding.AddIn.Name, (PropertyGridItem) null, (string) null, true);
      items.Add(separator);
      // The collections below are built for this element, or for null when the table has no parent
      // model.
      AttachedObjectType modelIDAssociationManager = parentModel == null ? (AttachedObjectType) null : parentModel.ParentElement;
      if (importBinding.AddIn.GetActiveConfiguration() != null)
      {
        PropertyValueStore nx1 = importBinding.GetTableSettings().B();
        PropertyValueStore nx2 = importBinding.GetTableSettings().A(importBinding.AddIn.GetActiveConfiguration());
        // If the table settings have no store for the active configuration, only the header is
        // added.
        if (nx2 != null)
        {
          AddInPropertySet schema = importBinding.AddIn.Schema.a();
          PropertyGridItem parentItem = separator;
          GridItemList gridPropertyItemList = items;
          PropertyValueCollection2 nx3 = new PropertyValueCollection2(nx2, nx1, modelIDAssociationManager);
          // There is one extra settings collection, which pairs the add-in's values for the active
          // configuration with its user values, for the same element.
          INamedDorvetecCollection<IAddInPropertyValue>[] bindingSettingsCollections = new PropertyValueCollection2[1]
          {
            new PropertyValueCollection2(importBinding.AddIn.GetConfigurationPropertyValues(importBinding.AddIn.GetActiveConfiguration()), importBinding.AddIn.GetUserPropertyValues(), modelIDAssociationManager)
          };
          nx2.AddGridItems(schema, parentItem, gridPropertyItemList, (INamedDorvetecCollection<IAddInPropertyValue>) nx3, bindingSettingsCollections, nx1, importBinding?.GetDataSource()?.cD());
        }
      }
      else
      {
        // The null-conditional call means that when the general store is missing, the header stays
        // without items under it.
        importBinding.GetTableSettings().B()?.AddGridItems(importBinding.AddIn.Schema.a(), separator, items, importBinding.GetTableSettings().B().GetCollection((ObjectInstance) modelIDAssociationManager), new INamedDorvetecCollection<IAddInPropertyValue>[1]
        {
          importBinding.AddIn.GetUserPropertyValues().GetCollection((ObjectInstance) modelIDAssociationManager)
        }, (PropertyValueStore) null, importBinding?.GetDataSource()?.cD());
      }
    }

    /// <summary>
    /// Raises PropertyChanged for the table only when the notifying add-in backs one of the table's
    /// two bindings. The casts to object force a reference comparison.
    /// </summary>
    public void NotifyAddInTablePropertyChanged(ImporterBase addInOwner, string propertyName)
    {
      if ((object) this.activeExportBinding?.AddIn == (object) addInOwner || (object) this.exportBinding?.AddIn == (object) addInOwner)
        this.OnPropertyChanged(propertyName);
    }

    public void NotifyAddInTableColumnPropertyChanged(
      ImporterBase addInOwner,
      object column,
      string propertyName)
    {
      // Chooses the grid entry map by the runtime type of the column and raises the change on the
      // entry it finds. A column with no entry, or of any other type, is ignored, and no entry is
      // created for it.
      switch (column)
      {
        case PropertyDefinition propertyColumn:
          RecordEntry recordEntry;
          if (!this.columnBindings.TryGetValue(propertyColumn, out recordEntry))
            return;
          ((BindingPropertyGridBase<PropertyDefinition>) recordEntry).RaisePropertyChanged(propertyName);
          break;
        case StateVariable2 stateColumn:
          ColumnEntry columnEntry;
          if (!this.columnEntries.TryGetValue(stateColumn, out columnEntry))
            return;
          ((BindingPropertyGridBase<StateVariable2>) columnEntry).RaisePropertyChanged(propertyName);
          break;
        case ColumnSuffix suffix:
          ColumnSetEntry columnSetEntry;
          // Suffix columns are looked up by the item they belong to, not by the suffix object
          // itself.
          if (!this.columnSetEntries.TryGetValue(suffix.GetItem(), out columnSetEntry))
            return;
          columnSetEntry.RaisePropertyChanged(propertyName);
          break;
      }
    }

    /// <summary>
    /// Create a data table with Schema to be consumed by Dorvetec grid.
    /// </summary>
    public ColumnFactory GetXmlSchema()
    {
      // On success, FirstName holds the XSD text and SecondName the table name. On failure,
      // FirstName holds an error message and SecondName keeps its default.
      ColumnFactory schema = default (ColumnFactory);
      try
      {
        // Columns are added in this order: regular columns, then state columns. A repeated name
        // makes DataColumnCollection.Add throw, and the catch below turns that into the error
        // text.
        DataTable table = new DataTable();
        foreach (ITableColumn column in (IEnumerable<ITableColumn>) this.Columns)
          table.Columns.Add(((IPropertyDefinition) column).Name, this.MapColumnType(((object) column).GetType()));
        foreach (ITableStateColumn stateColumn in (IEnumerable<ITableStateColumn>) this.StateColumns)
          table.Columns.Add(((IStateDefinition) stateColumn).Name, this.MapColumnType(((object) stateColumn).GetType()));
        table.TableName = this.Name;
        DataSet dataSet = new DataSet();
        // For example, a table named Orders produces a data set named Orders_DataSet that holds
        // one table named Orders.
        dataSet.DataSetName = $"{this.Name}_DataSet";
        dataSet.Tables.Add(table);
        StringWriterUtf8 writer = new StringWriterUtf8();
        dataSet.WriteXmlSchema((TextWriter) writer);
        schema.FirstName = writer.ToString();
        schema.SecondName = this.Name;
      }
      catch (Exception ex)
      {
        // Any exception is turned into this message, so callers receive text rather than an
        // exception.
        schema.FirstName = $"Unable to create XSD for given XML. {ex.Message}";
      }
      return schema;
    }

    /// <summary>
    /// Find the proper matching type for the given dorvetec column
    /// </summary>
    private Type MapColumnType(Type columnType)
    {
      // The mapping is: double to decimal, int unchanged, DateTime and nullable DateTime to
      // DateTime, bool to byte, and every other type to string.
      if (columnType == typeof (double))
        return typeof (decimal);
      if (columnType == typeof (int))
        return columnType;
      if (columnType == typeof (DateTime) || columnType == typeof (DateTime?))
        return typeof (DateTime);
      return columnType == typeof (bool) ? typeof (byte) : typeof (string);
    }

    /// <summary>
    /// Adding and removing handlers are done without a lock. Each attempt builds a new delegate
    /// from the value just read and stores it only if the field still holds that value. If another
    /// thread changed the field in between, CompareExchange returns the newer delegate, which
    /// differs from comparand, so the loop rebuilds on top of it and no handler is lost.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        PropertyChangedEventHandler x = this.propertyChanged;
        PropertyChangedEventHandler comparand;
        do
        {
          comparand = x;
          PropertyChangedEventHandler value1 = (PropertyChangedEventHandler) Delegate.Combine((Delegate) comparand, (Delegate) value);
          x = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value1, comparand);
        }
        while (x != comparand);
      }
      remove
      {
        PropertyChangedEventHandler x = this.propertyChanged;
        PropertyChangedEventHandler comparand;
        do
        {
          comparand = x;
          PropertyChangedEventHandler value1 = (PropertyChangedEventHandler) Delegate.Remove((Delegate) comparand, (Delegate) value);
          x = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value1, comparand);
        }
        while (x != comparand);
      }
    }

    /// <summary>
    /// Does nothing when there are no subscribers, so no event args are allocated in that case.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
      if (this.propertyChanged == null)
        return;
      this.propertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns true at once when the given table is this table. Otherwise it starts with Found
    /// cleared and runs the checker's field and state-column callbacks over this table's scope
    /// context, returning whatever Found ends up as.
    /// </summary>
    internal bool ReferencesTable(Table2 table)
    {
      ParentLinkChecker checker = new ParentLinkChecker();
      checker.Owner = table;
      if (checker.Owner == this)
        return true;
      checker.Found = false;
      this.GetScopeContext().A(new Action<PropertyDefinition>(checker.MarkParentField));
      this.GetScopeContext().A(new Action<StateVariable2>(checker.MarkParentColumn));
      return checker.Found;
    }

    /// <summary>
    /// Adds every valid key this row points at, then recurses into the referenced row. A chain such
    /// as row 2 in A pointing to row 5 in B, and row 5 pointing to row 0 in C, therefore adds both
    /// keys.
    /// </summary>
    internal void AddColumnReferences(int rowIndex, ObjectRunSpace runSpace, List<SortKey> specialTableStateDependencies)
    {
      // The row must be in the range from 0 to the row count minus one. For example, with 3 rows,
      // indexes 0 to 2 are processed and anything else returns without adding keys.
      if (rowIndex < 0 || rowIndex >= this.CountRows(runSpace))
        return;
      // Input tables take their keys from the stored row values, and only when the scope context
      // reports foreign keys. Other tables take their keys from the state run spaces of that row
      // in this table's process.
      if (this.GetScopeContext().IsInput())
      {
        if (this.GetScopeContext().HasForeignKeys())
        {
          foreach (PropertyInstance ya in this.GetNameStore().Rows[rowIndex].BY())
          {
            if (ya is IGanttRowInfo rowInfo)
            {
              SortKey key = rowInfo.bI();
              if (key.IsValid())
              {
                specialTableStateDependencies.Add(key);
                key.Element.AddColumnReferences(key.Index, runSpace, specialTableStateDependencies);
              }
            }
          }
        }
      }
      else
      {
        // Only KeyStateElement states carry row keys. The other state run spaces of the row are
        // skipped.
        foreach (StateRunSpace yv in runSpace.ObjectProcesses[this.GetRunIndex()].A(rowIndex).StateRunSpaces)
        {
          if (yv is KeyStateElement keyState)
          {
            SortKey key = keyState.O();
            if (key.IsValid())
            {
              specialTableStateDependencies.Add(key);
              key.Element.AddColumnReferences(key.Index, runSpace, specialTableStateDependencies);
            }
          }
        }
      }
    }

    /// <summary>
    /// Collects the row-link pairs for one row in three steps: tables whose rows point at this row,
    /// through EnsureRowBindings; state links to parent tables, through AddColumnReferences; then a
    /// recursive walk into the rows that this row itself points at.
    /// </summary>
    internal void CollectRowReferences(int rowIndex, IRunSpaceContext dorvetec, ObjectRunSpace runSpace, List<TablePair> result)
    {
      if (rowIndex < 0 || rowIndex >= this.CountRows(runSpace))
        return;
      this.EnsureRowBindings(rowIndex, result);
      this.AddColumnReferences(rowIndex, runSpace, result);
      if (this.GetScopeContext().IsInput())
      {
        if (this.GetScopeContext().HasForeignKeys())
        {
          foreach (PropertyInstance ya in this.GetNameStore().Rows[rowIndex].BY())
          {
            if (ya is IGanttRowInfo rowInfo)
            {
              SortKey key = rowInfo.bI();
              if (key.IsValid())
                key.Element.CollectRowReferences(key.Index, dorvetec, runSpace, result);
            }
          }
        }
      }
      else if (runSpace != null)
      {
        // For output tables, the target row is the integer value of the key state, and the target
        // table is the ParentTable of its key property. A missing ParentTable is skipped.
        foreach (StateRunSpace yv in runSpace.ObjectProcesses[this.GetRunIndex()].A(rowIndex).StateRunSpaces)
        {
          if (yv is KeyStateElement keyState)
            (keyState.p().dYS as TableKeyProperty).ParentTable?.CollectRowReferences(keyState.GetIntegerValue(), dorvetec, runSpace, result);
        }
      }
    }

    /// <summary>
    /// For input tables only, builds and memoizes, per row, the pairs linking this row to rows of
    /// related tables, then appends them to the caller's list. Both the array and each slot use
    /// double-checked locking on cacheLock2, so concurrent callers build each part once.
    /// </summary>
    private void EnsureRowBindings(int rowIndex, List<TablePair> resultRemoveTables)
    {
      if (!this.GetScopeContext().IsInput())
        return;
      if (this.rowBindings == null)
      {
        lock (this.cacheLock2)
        {
          if (this.rowBindings == null)
            this.rowBindings = new List<TablePair>[this.GetNameStore().Rows.Count];
        }
      }
      if (this.rowBindings[rowIndex] == null)
      {
        lock (this.cacheLock2)
        {
          if (this.rowBindings[rowIndex] == null)
          {
            List<TablePair> ngList = new List<TablePair>();
            foreach (ForeignKeyProperty afb in this.GetRelations())
            {
              Table2 relatedTable = afb.HXb;
              // When the related table has no row pointing at rowIndex, an empty pair is recorded
              // instead, so the relation still appears in the result with no rows.
              if (relatedTable != null && !relatedTable.TryAddRowReferences(rowIndex, afb, ngList))
                ngList.Add(new TablePair(this, relatedTable, RowSet<int>.Empty));
            }
            this.rowBindings[rowIndex] = ngList;
          }
        }
      }
      // The cached pairs are appended to the caller's list, and the memoized list itself is left
      // unchanged.
      resultRemoveTables.AddRange((IEnumerable<TablePair>) this.rowBindings[rowIndex]);
    }

    /// <summary>
    /// For each link to a parent table, adds a pair with the parent's rows that the process selects
    /// for this key property and row. Nothing is added when the parent table is missing or there is
    /// no process data.
    /// </summary>
    private void AddColumnReferences(int rowIndex, ObjectRunSpace analysis, List<TablePair> specialTableStateDependencies)
    {
      foreach (TableKeyProperty keyProperty in this.GetLinks())
      {
        Table2 parentTable = keyProperty.GetParentState();
        if (parentTable != null && analysis?.ObjectProcesses != null)
        {
          int runIndex = parentTable.GetRunIndex();
          // ObjectProcesses is indexed by the parent table's run index, not by this table's.
          RowSet<int> rows = analysis.ObjectProcesses[runIndex].A(keyProperty, rowIndex);
          specialTableStateDependencies.Add(new TablePair(this, parentTable, rows));
        }
      }
    }

    /// <summary>
    /// Drops every per-relation row map. GetCacheForColumn rebuilds each map the next time it is
    /// requested.
    /// </summary>
    private void ClearRowCache()
    {
      lock (this.cacheLock)
        this.rowCacheByRelation.Clear();
    }

    /// <summary>
    /// Returns the rows of this table whose key for the given relation points at rowIndex, by
    /// picking the pair whose Second is this table. It returns RowSet&lt;int&gt;.Empty when nothing
    /// matches.
    /// </summary>
    internal RowSet<int> GetRowSet(int rowIndex, ForeignKeyProperty equationProvider)
    {
      List<TablePair> ngList = (List<TablePair>) null;
      // In scan mode a fresh list is built each call. Otherwise the cached map for the relation is
      // used, and a row with no entry leaves the list null.
      if (UseGlobalScan)
      {
        ngList = new List<TablePair>();
        this.TryAddRowReferences(rowIndex, equationProvider, ngList);
      }
      else if (!this.GetCacheForColumn(equationProvider).TryGetValue(rowIndex, out ngList))
        ngList = (List<TablePair>) null;
      if (ngList != null)
      {
        foreach (TablePair ng in ngList)
        {
          if (ng.Second == this)
            return ng.Rows;
        }
      }
      return RowSet<int>.Empty;
    }

    /// <summary>
    /// Checks once without the lock and again under cacheLock, so that each relation's map is built
    /// at most once even when callers race.
    /// </summary>
    private Dictionary<int, List<TablePair>> GetCacheForColumn(ForeignKeyProperty fk)
    {
      Dictionary<int, List<TablePair>> dictionary;
      if (!this.rowCacheByRelation.TryGetValue(fk, out dictionary))
      {
        lock (this.cacheLock)
        {
          if (!this.rowCacheByRelation.TryGetValue(fk, out dictionary))
          {
            dictionary = Table2.BuildRowCache(fk, this);
            this.rowCacheByRelation[fk] = dictionary;
          }
        }
      }
      return dictionary;
    }

    /// <summary>
    /// Maps each referenced row index to the rows of tableRef that point at it, reading each row's
    /// value for dysc.dup. For example, if rows 0, 1 and 2 point at 5, 5 and 7, the map is 5 to a
    /// pair with rows {0, 1} and 7 to a pair with rows {2}. Rows whose key is not valid are left
    /// out.
    /// </summary>
    private static Dictionary<int, List<TablePair>> BuildRowCache(ForeignKeyProperty dysc, Table2 tableRef)
    {
      RowCollection rows = tableRef.GetNameStore().Rows;
      Dictionary<int, List<TablePair>> dictionary = new Dictionary<int, List<TablePair>>();
      for (int position = 0; position < rows.Count; ++position)
      {
        IGanttRowInfo yv = rows[position][dysc.dup] as IGanttRowInfo;
        if (yv.bI().IsValid())
        {
          int cqv = yv.bI().Index;
          List<TablePair> ngList;
          if (dictionary.TryGetValue(cqv, out ngList))
          {
            // Every pair built here has Second equal to tableRef, so this test only passes on an
            // empty list. In effect, each referenced row gets a single pair.
            if (ngList.Count == 0 || ngList[ngList.Count - 1].Second != tableRef)
            {
              TablePair ng = new TablePair(dysc.ParentTable, tableRef, new RowSet<int>(new HashSet<int>()));
              ngList.Add(ng);
            }
            // The row is added to the set of the last pair for that key.
            ngList[ngList.Count - 1].Rows.GetItems().Add(position);
          }
          else
          {
            // The first time a referenced row is seen, it gets a new list holding one pair that
            // starts with this row.
            List<TablePair> resultSpecialTableStateRowLinks = new List<TablePair>();
            dictionary[cqv] = resultSpecialTableStateRowLinks;
            TablePair ng = new TablePair(dysc.ParentTable, tableRef, new RowSet<int>(new HashSet<int>()));
            resultSpecialTableStateRowLinks.Add(ng);
            ng.Rows.GetItems().Add(position);
          }
        }
      }
      return dictionary;
    }

    /// <summary>
    /// Appends the pairs for the rows of this table that point at rowIndex through the given
    /// relation, and returns whether any such rows exist. In scan mode it checks every row and
    /// builds one pair. In cache mode it appends the cached pairs for that key, or returns false
    /// when there are none.
    /// </summary>
    internal bool TryAddRowReferences(int rowIndex, ForeignKeyProperty equationProvider, List<TablePair> resultSpecialTableStateRowLinks)
    {
      if (UseGlobalScan)
      {
        bool flag = false;
        HashSet<int> intSet = (HashSet<int>) null;
        for (int index = 0; index < this.GetNameStore().Rows.Count; ++index)
        {
          if ((this.GetNameStore().Rows[index][equationProvider.dup] as IGanttRowInfo).bI().Index == rowIndex)
          {
            if (intSet == null)
              intSet = new HashSet<int>();
            intSet.Add(index);
            flag = true;
          }
        }
        // No pair is added when no row matched, so the caller can add its own empty pair when
        // false is returned.
        if (intSet != null)
          resultSpecialTableStateRowLinks.Add(new TablePair(equationProvider.ParentTable, this, new RowSet<int>(intSet)));
        return flag;
      }
      Dictionary<int, List<TablePair>> dictionary = this.GetCacheForColumn(equationProvider);
      List<TablePair> ngList;
      if (!dictionary.TryGetValue(rowIndex, out ngList))
        return false;
      resultSpecialTableStateRowLinks.AddRange((IEnumerable<TablePair>) ngList);
      return true;
    }

    /// <summary>
    /// Discards the whole per-row array under cacheLock2. EnsureRowBindings rebuilds it with the
    /// current row count when it is next needed.
    /// </summary>
    private void ResetRowBindings()
    {
      lock (this.cacheLock2)
        this.rowBindings = (List<TablePair>[]) null;
    }

    /// <summary>
    /// Returns the underlying name of this table. Is also the same as what is returned when casting to 
    /// string.
    /// </summary>
    /// <returns>The name of this table</returns>
    public override string ToString() => $"{this.Name}, {this.GetNameStore().Rows.Count} Rows";

    /// <summary>
    /// Writes one Table element holding the table settings, the scope context and the name store
    /// (each unless a serializationContext check says otherwise), a DataBindings element, and an
    /// ExportBindings element when it is needed.
    /// </summary>
    public void WriteXml(XmlWriter writer, XmlWriteContext serializationContext)
    {
      writer.WriteStartElement("Table");
      XmlHelper.a(writer, "Name", this.Name);
      if (!string.IsNullOrEmpty(this.Description))
        XmlHelper.a(writer, "Description", this.Description);
      XmlHelper.B(writer, "Category", this.Category);
      // OutputOnly is stored as the negation of the scope context's input flag.
      XmlHelper.A(writer, "OutputOnly", !this.GetScopeContext().IsInput());
      // KeepValuesBetweenRuns is passed only for top-level tables whose option has a nonzero
      // value.
      if (this.IsTopLevel() && (uint) this.GetKeepValuesOption() > 0U)
        XmlHelper.A<KeepValuesBetweenRunsOption>(writer, "KeepValuesBetweenRuns", this.GetKeepValuesOption());
      XmlHelper.A(writer, "TimeIndexed", this.TimeIndexed);
      // The start time is passed only when it is set and differs from the run's start time.
      if (this.TimeIndexedStartTime != DateTime.MinValue && this.HasCustomStartTime())
        XmlHelper.A(writer, "TimeIndexedStartTime", this.TimeIndexedStartTime);
      XmlHelper.A(writer, "TimeIndexedIntervalSize", this.TimeIndexedIntervalSize, 1);
      // Interval subtype 0 is not written. When written, it is stored by its unit name, not by its
      // number.
      if (this.TimeIndexedIntervalUnitSubType != 0)
        XmlHelper.B(writer, "TimeIndexedIntervalType", UnitConverter.A(UnitType.Time, this.TimeIndexedIntervalUnitSubType));
      XmlHelper.B(writer, "TimeIndexedIntervalProcessName", this.TimeIndexedIntervalProcessName);
      if (this.lastImportTime.HasValue)
        XmlHelper.a(writer, "LastImportTimeUTC", this.lastImportTime.Value);
      if (!serializationContext.d())
        this.GetScopeContext().A(writer, serializationContext);
      if (!serializationContext.h())
        this.GetNameStore().WriteXml(writer, serializationContext, this);
      // DataBindings is written even when there are no import bindings, and holds the import flags
      // and the names of the active and last-imported bindings.
      writer.WriteStartElement("DataBindings");
      XmlHelper.A<TableImportMode>(writer, "ImportMode", this.ImportMode);
      if ((uint) this.ImportType > 0U)
        XmlHelper.A<TableImportType>(writer, "ImportType", this.ImportType);
      // The element names do not follow the method names: ImportForExperimentScenarios comes from
      // IsImportEnabled, AllowManualImportForOperationalPlanning from IsLinked, and
      // ImportDataOnModelLoad from IsReadOnly2.
      XmlHelper.A(writer, "ImportForExperimentScenarios", this.IsImportEnabled());
      XmlHelper.A(writer, "AllowManualImportForOperationalPlanning", this.IsLinked());
      XmlHelper.A(writer, "ImportDataOnModelLoad", this.IsReadOnly2());
      XmlHelper.B(writer, "ActiveDataBinding", this.activeExportBinding?.Name);
      XmlHelper.B(writer, "LastImportedBinding", this.lastImportedBinding?.Name);
      foreach (NamedDataBinding nj in this.importBindings)
        nj.WriteXml(writer, serializationContext, "Importer");
      writer.WriteEndElement();
      // ExportBindings is written only when there is an export binding, an active export binding,
      // or one of the six export flags is true.
      if (this.exportBindings.Count > 0 || this.exportBinding != null || this.IsRequired() || this.IsHidden() || this.IsDirty() || this.IsLocked() || this.IsVisible() || this.IsCached())
      {
        writer.WriteStartElement("ExportBindings");
        // The flags map to these elements: IsRequired to ExportOnRunComplete, IsHidden to
        // ExportOnRiskAnalysisRunComplete, IsCached to ExportOnExperimentReplicationRunComplete,
        // IsDirty to ExportOnPublishPlan, IsLocked to ExportOnProjectSave, and IsVisible to
        // ExportPlanOnProjectSave.
        XmlHelper.A(writer, "ExportOnRunComplete", this.IsRequired());
        XmlHelper.A(writer, "ExportOnRiskAnalysisRunComplete", this.IsHidden());
        XmlHelper.A(writer, "ExportOnExperimentReplicationRunComplete", this.IsCached());
        XmlHelper.A(writer, "ExportOnPublishPlan", this.IsDirty());
        XmlHelper.A(writer, "ExportOnProjectSave", this.IsLocked());
        XmlHelper.A(writer, "ExportPlanOnProjectSave", this.IsVisible());
        XmlHelper.B(writer, "ActiveExportDataBinding", this.exportBinding?.Name);
        foreach (NamedDataBinding nj in this.exportBindings)
          nj.WriteXml(writer, serializationContext, "Exporter");
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Returns true when a start time is set and it differs from the run's start time. Without a
    /// parent runtime, only the DateTime.MinValue check applies.
    /// </summary>
    private bool HasCustomStartTime()
    {
      DateTime dateTime = DateTime.MinValue;
      if (this.Parent != null && this.Parent.Runtime != null)
        dateTime = this.Parent.Runtime.GetSettings().StartTime;
      return this.TimeIndexedStartTime != DateTime.MinValue && this.TimeIndexedStartTime != dateTime;
    }

    private UpdateLock GetScopeGate() => this.notifier;

    public bool IsScopeOpen() => this.GetScopeGate().A();

    public void ReadXml(XmlReader reader, LoadContext deserializationContext)
    {
      TableAttributeReader attributeReader = new TableAttributeReader();
      attributeReader.Table = this;
      attributeReader.Context = deserializationContext;
      attributeReader.Reader = reader;
      // The whole read runs inside the scope taken from the notifier, and the using block disposes
      // it even if reading throws. The table's attributes and child elements are passed to the
      // attribute reader's two callbacks.
      using (UpdateLock.UpdateScope scope = this.GetScopeGate().b())
        XmlHelper.A(attributeReader.Reader, "Table", new XmlHelper.ElementReadAction(attributeReader.ReadAttributes), new XmlHelper.ElementHandler(attributeReader.ReadChildElement));
    }

    private bool ReadDataBindings(XmlReader reader, LoadContext deserializationContext)
    {
      // Both binding names start as null before the DataBindings element is read through the
      // reader's settings and binding callbacks.
      ImportSettingsReader settingsReader = new ImportSettingsReader();
      settingsReader.Reader = reader;
      settingsReader.Owner = this;
      settingsReader.Context = deserializationContext;
      settingsReader.ActiveBindingName = (string) null;
      settingsReader.LastImportedName = (string) null;
      return XmlHelper.A(settingsReader.Reader, "DataBindings", new XmlHelper.ElementReadAction(settingsReader.ReadImportSettings), new XmlHelper.ElementHandler(settingsReader.ReadImportBinding));
    }

    private bool ReadExportBindings(XmlReader reader, LoadContext deserializationContext)
    {
      // The active export binding name starts as null before the ExportBindings element is read.
      ExportSettingsReader settingsReader = new ExportSettingsReader();
      settingsReader.Reader = reader;
      settingsReader.Owner = this;
      settingsReader.Context = deserializationContext;
      settingsReader.ActiveBindingName = (string) null;
      return XmlHelper.A(settingsReader.Reader, "ExportBindings", new XmlHelper.ElementReadAction(settingsReader.ReadExportSettings), new XmlHelper.ElementHandler(settingsReader.ReadExportBinding));
    }

    private bool ReadDataBinding(XmlReader reader, LoadContext deserializationContext)
    {
      ProviderSettingsReader settingsReader = new ProviderSettingsReader();
      settingsReader.Reader = reader;
      settingsReader.Owner = this;
      // Before the provider header is read, the provider starts with an empty id, no data and the
      // name [Default].
      settingsReader.ProviderId = Guid.Empty;
      settingsReader.ProviderData = null;
      settingsReader.ProviderName = "[Default]";
      // This read takes four callbacks, for the header, the settings and the element end, with no
      // element-start callback. RegisterProviderBinding is given as the element-end callback.
      return XmlHelper.A(settingsReader.Reader, "DataBinding", new XmlHelper.ElementReadAction(settingsReader.ReadProviderHeader), (XmlHelper.ElementStarter) null, new XmlHelper.ElementHandler(settingsReader.ReadProviderSettings), new XmlHelper.ElementEnder(settingsReader.RegisterProviderBinding));
    }

    /// <summary>
    /// Returns null unless the reader is positioned on a Table element. The new table is added to
    /// the parent under a unique name based on Table before its XML is read.
    /// </summary>
    public static Table2 ReadTable(XmlReader reader, LoadContext deserializationContext, FacilityModel parent)
    {
      Table2 table = (Table2) null;
      if (reader.Name == "Table")
      {
        table = parent.AddNamedTable(parent.GetUniqueName("Table"));
        table.ReadXml(reader, deserializationContext);
        // Export bindings without an add-in are removed after reading. The loop runs over a copy,
        // because removing from the list while enumerating it directly would fail.
        foreach (NamedDataBinding nj in table.exportBindings.ToArray())
        {
          if (nj.AddIn == null)
            table.RemoveExportBinding(nj);
        }
      }
      return table;
    }

    /// <summary>Gets the columns in 'this' table</summary>
    /// <value>The columns of 'this' table.</value>
    public ITableColumns Columns => (ITableColumns) this.columns;

    /// <summary>Gets the rows of data of 'this' table</summary>
    /// <value>The rows of data of 'this' table.</value>
    public IRows Rows => (IRows) this.nameStore.Rows;

    /// <summary>Gets the state columns in 'this' table</summary>
    /// <value>The state columns of 'this' table.</value>
    public ITableStateColumns StateColumns => (ITableStateColumns) new TableStateColumnCollection(this.columns);

    /// <summary>Gets the state rows of data of 'this' table</summary>
    /// <value>The state rows of data of 'this' table.</value>
    public ITableStateValueRows StateRows => (ITableStateValueRows) this.GetChildCollection().GetStateValueRows();

    /// <summary>
    /// Obanain targets to enable matching between rows and objects in order to link rows and values to objects based on matching design time properties
    /// </summary>
    /// <value>An object from which properties and methods can be used to perform the target operation on this table</value>
    public ITableTargets Targets => (ITableTargets) this.columns.bG();

    /// <summary>
    /// Returns the object that holds and provides methods to modify or get the existing import settings
    /// </summary>
    public ITableImportBindings ImportBindings => (ITableImportBindings) this;

    /// <summary>
    /// Returns the object that holds and provides methods to modify or get the existing export settings
    /// </summary>
    public IDataExportBindings ExportBindings => !ExportSettings.A(this.GetModelHost()).Bk() ? (IDataExportBindings) null : (IDataExportBindings) this;

    /// <summary>
    /// Imports this table with reason 5 inside a scope from the project saver. The scope is
    /// disposed after the import finishes or throws. A missing runtime passes null to the scope.
    /// </summary>
    IDataImportResult ITable.Import()
    {
      using (this.Parent.GetProjectSaver().A((IDravoTra) this.Parent.Runtime?.HWG, (IModel) this.Parent, new ITable[1]
      {
        (ITable) this
      }, (TableImportReason) 5, (ExportRunContext) null))
        return (IDataImportResult) this.ImportFromProvider((TableImportReason) 5, LogLevel2.Member0, (IAddInDataCache) null, (ExportRunContext) null);
    }

    /// <summary>
    /// Exports with reason 10 and no data cache. ExportForInteractive below differs only in using
    /// reason 9.
    /// </summary>
    IDataExportResult ITable.ExportForPlan() => (IDataExportResult) this.ExportToCache((TableExportReason) 10, (IAddInDataCache) null);

    IDataExportResult ITable.ExportForInteractive() => (IDataExportResult) this.ExportToCache((TableExportReason) 9, (IAddInDataCache) null);

    public bool IsTimeIndexed
    {
      get => this.TimeIndexed;
      set => this.TimeIndexed = value;
    }

    public TimeUnit TimeIndexedIntervalUnits
    {
      // Converts between TimeUnit and the stored integer subtype by casting, so both use the same
      // numbers.
      get => (TimeUnit) this.TimeIndexedIntervalUnitSubType;
      set => this.TimeIndexedIntervalUnitSubType = (int) value;
    }

    public string TimeIndexOnIntervalProcessName
    {
      get => this.TimeIndexedIntervalProcessName;
      set => this.TimeIndexedIntervalProcessName = value;
    }

    /// <summary>
    /// holds the current active import binding.
    /// </summary>
    ITableImportBinding ITableImportBindings.ActiveImportBinding
    {
      // The getter returns ImportBinding. The setter accepts null to clear the binding. Any other
      // value must match a member of importBindings, and the stored binding is that member. A
      // value with no match throws ArgumentOutOfRangeException.
      get => (ITableImportBinding) this.ImportBinding;
      set
      {
        ImportBindingMatcher matcher = new ImportBindingMatcher();
        matcher.Binding = value;
        NamedDataBinding binding = (NamedDataBinding) null;
        if (matcher.Binding != null)
        {
          binding = this.importBindings.FirstOrDefault<NamedDataBinding>(new Func<NamedDataBinding, bool>(matcher.MatchesBinding));
          if (binding == null)
            throw new ArgumentOutOfRangeException("value", "The supplied binding is not a member of the collection");
        }
        this.SetImportBinding(binding);
      }
    }

    int IDorvetecCollection<ITableImportBinding>.Count => this.importBindings.Count;

    ITableImportBinding IDorvetecCollection<ITableImportBinding>.this[int index] => (ITableImportBinding) this.importBindings[index];

    ITableImportBinding INamedDorvetecCollection<ITableImportBinding>.this[string name]
    {
      get
      {
        ImportNameMatcher matcher = new ImportNameMatcher();
        // A null name throws ArgumentNullException and an empty name throws ArgumentException. A
        // name that matches no binding returns null.
        matcher.Name13 = name ?? throw new ArgumentNullException(nameof (name));
        if (matcher.Name13.Length == 0)
          throw new ArgumentException(NameValidator.EmptyNameMessage, nameof (name));
        return (ITableImportBinding) this.importBindings.FirstOrDefault<NamedDataBinding>(new Func<NamedDataBinding, bool>(matcher.MatchesImportName));
      }
    }

    /// <summary>
    /// Enumerates importBindings directly, typed as import bindings.
    /// </summary>
    IEnumerator<ITableImportBinding> IEnumerable<ITableImportBinding>.GetEnumerator() => ((IEnumerable<ITableImportBinding>) this.importBindings).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) null;
  }
}
