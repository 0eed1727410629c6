/*
 * Lets a table be searched, described and edited in the property grid, exported cell by cell, and
 * driven on a timer while a model runs. Export uses one flat column layout throughout: property
 * columns first, then state columns, then a group per TableTarget from GetScopeContext().bG().
 * GetColumns builds that list, and FormatCellValue and GetCellNativeValue map a column index back
 * into it through GetCellValueAt. Grid wrappers and per-column row lookups are cached in instance
 * dictionaries keyed by definition or by column index dup. PropagateToRunSpace schedules the first
 * time-indexed event, and OnTimeIndexedInterval then reschedules that same event each time it
 * fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Definitions;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Properties;
using App.Storage;
using App.Support;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using Targets;
using ValueProviders;
using Helpers;
using Properties;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Tables
{
    /// <summary>
    /// Represents a table add-in.
    /// </summary>
    internal partial class Table2 : IAutoCompleteSource, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
    {
        /// <summary>
        /// Stores the binding in exportBinding as given, with no membership check; the gated
        /// interface setter below does its own check and then calls SetActiveExportBinding instead.
        /// </summary>
        private void AssignActiveExportBinding(NamedDataBinding value)
        {
            exportBinding = value;
        }

        private void AssignActiveImportBinding(NamedDataBinding value)
        {
            activeExportBinding = value;
        }

        private string GetTableName() { return this.Name; }
        private void SetTableName(string value) { this.Name = value; }
        private string GetTableDescription() { return this.Description; }
        private void SetTableDescription(string value) { this.Description = value; }

        private string GetTableCategory() { return this.Category; }
        /// <summary>
        /// The category is trimmed on the way in, so "  Parts  " is stored as "Parts"; a null value
        /// stays null because of the null-conditional call.
        /// </summary>
        private void SetTableCategory(string value) { this.Category = value?.Trim(); }

        /// <summary>
        /// Collects the distinct non-blank categories of every table under the same Parent; the
        /// dictionary serves only as a set, so its values are never read. With the default
        /// comparer, "Parts", "Parts" and "parts" give two names, and blank or whitespace-only
        /// categories are skipped.
        /// </summary>
        private string[] GetCategoryNames()
        {
            var columnCollection = new Dictionary<string, string>();

            foreach (Table2 table in this.Parent.GetTables())
            {
                if (string.IsNullOrWhiteSpace(table.Category) == false)
                    columnCollection[table.Category] = string.Empty;
            }

            return new List<string>(columnCollection.Keys).ToArray();
        }

        private bool GetTimeIndexed()
        {
            return this.TimeIndexed;
        }

        private void SetTimeIndexed(bool value)
        {
            this.TimeIndexed = value;
        }

        /// <summary>
        /// Pass-through pair over GetTimeIndexedStartTimeType and SetTimeIndexedStartTimeType with
        /// no logic of their own.
        /// </summary>
        private Dorvetec.Engine.Tables.TableStartTimeType GetTimeIndexedStartTimeType2()
        {
            return this.GetTimeIndexedStartTimeType();
        }

        private void SetTimeIndexedStartTimeType2(Dorvetec.Engine.Tables.TableStartTimeType value)
        {
            this.SetTimeIndexedStartTimeType(value);
        }

        /// <summary>
        /// Both checks read the TimeIndexed flag and nothing else, so they cannot differ.
        /// </summary>
        private bool IsTimeIndexedEnabled() { return this.TimeIndexed; }
        private bool IsTimeIndexedActive() { return this.TimeIndexed; }

        private System.DateTime GetTimeIndexedStartTime() { return this.TimeIndexedStartTime; }
        private void SetTimeIndexedStartTime(System.DateTime value) { this.TimeIndexedStartTime = value; }

        /// <summary>
        /// Requires both conditions, so a stored Specific start type counts as false whenever
        /// TimeIndexed is off.
        /// </summary>
        private bool IsSpecificStartTime()
        {
            return this.TimeIndexed && this.GetTimeIndexedStartTimeType() == Dorvetec.Engine.Tables.TableStartTimeType.Specific;
        }

        /// <summary>
        /// Every explicit IDataExportBinding member below is gated by
        /// ExportSettings.A(GetModelHost()).Bk(); when that is false they return null or -1 instead
        /// of reading exportBindings.
        /// </summary>
        GalteZa.IDataExportBinding IDataExportBindings.ActiveExportBinding
        {
            get { return ExportSettings.A(GetModelHost()).Bk() ? ActiveExportBinding : null; }
            // When the gate is false the assignment is ignored without error. A null value clears
            // the active binding. Any other value must match an element of exportBindings under
            // ==, or ArgumentOutOfRangeException is thrown before anything changes.
            set { if (!ExportSettings.A(GetModelHost()).Bk()) { return; } NamedDataBinding projBinding = null; if (value != null) { projBinding = exportBindings.FirstOrDefault(x => x == value); if (projBinding == null) { throw new System.ArgumentOutOfRangeException("value", "The supplied binding is not a member of the collection"); } } SetActiveExportBinding(projBinding); }
        }

        /// <summary>
        /// When the gate is false this reports -1 rather than 0, so callers that loop up to Count
        /// must handle a negative value.
        /// </summary>
        int GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.Count { get { return ExportSettings.A(GetModelHost()).Bk() ? exportBindings.Count : -1; } }

        GalteZa.IDataExportBinding GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.this[int index] { get { return ExportSettings.A(GetModelHost()).Bk() ? exportBindings[index] : null; } }

        /// <summary>
        /// The null and empty-name checks run only while the gate is true; with the gate false even
        /// a null name returns null without throwing. Otherwise the first binding whose name
        /// matches under NameComparer.A is returned, or null.
        /// </summary>
        GalteZa.IDataExportBinding GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>.this[string name] { get { if (ExportSettings.A(GetModelHost()).Bk()) { if (name == null) { throw new System.ArgumentNullException("name"); } else if (name.Length == 0) { throw new System.ArgumentException(NameValidator.EmptyNameMessage, "name"); } return exportBindings.FirstOrDefault(x => NameComparer.A(name, x.Name)); } else { return null; } } }

        /// <summary>
        /// When the gate is false this returns a null enumerator rather than an empty one, so
        /// callers must check for null before iterating.
        /// </summary>
        System.Collections.Generic.IEnumerator<GalteZa.IDataExportBinding> System.Collections.Generic.IEnumerable<GalteZa.IDataExportBinding>.GetEnumerator() { return ExportSettings.A(GetModelHost()).Bk() ? ((System.Collections.Generic.IEnumerable<GalteZa.IDataExportBinding>)exportBindings).GetEnumerator() : null; }

        /// <summary>
        /// These note strings are read once from resources when the class is first initialised and
        /// are shared by all instances.
        /// </summary>
        private static readonly string AutoImportDisabledNote = ResourceStrings.bR();

        private static readonly string NeverImportedNote = ResourceStrings.bq();

        private static readonly string JustImportedNote = ResourceStrings.bQ();

        private static readonly string ImportedAgoFormat = ResourceStrings.bp();

        public static bool UseGlobalScan = false;

        /// <summary>
        /// The search-key methods below compare keys with object ==, which is reference identity
        /// rather than string content.
        /// </summary>
        private static readonly object internalProcessNameKey = "OnInternalProcessName";

        /// <summary>
        ///  Gets the name of the Model or Experiment Project Item owning this object.
        /// </summary>
        public string ProjectItemName()
        {
            // Read from model.Runtime, so a model with a null Runtime throws here.
            return model.Runtime.Name;
        }

        /// <summary>
        ///  Returns the simple Name (not the DisplayName) of the Item for IItemDescriptor.
        /// </summary>
        public string ItemName()
        {
            return Name;
        }

        /// <summary>
        ///  Returns the simple type of the Item for IItemDescriptor.
        /// </summary>
        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }

        /// <summary>
        ///  See IItemDescriptor
        /// </summary>
        public string GetNameForKey(object key)
        {
            // Maps the three search keys this table supports to property names and returns null
            // for any other key. The internal process key uses a resource string instead of a
            // literal.
            if (key == SearchKeys.DPu)
            {
                return "Name";
            }

            if (key == SearchKeys.DPV)
            {
                return "Description";
            }

            if (key == internalProcessNameKey)
            {
                return ResourceStrings.anh();
            }

            return null;
        }

        /// <summary>
        ///  See IItemDescriptor
        /// </summary>
        public string GetDisplayNameForKey(object key)
        {
            // Gives the same results as GetNameForKey for each key, so Name and Description appear
            // under their literal names in both places.
            if (key == SearchKeys.DPu)
            {
                return "Name";
            }

            if (key == SearchKeys.DPV)
            {
                return "Description";
            }

            if (key == internalProcessNameKey)
            {
                return ResourceStrings.anh();
            }

            return null;
        }

        /// <summary>
        ///  See IItemDescriptor
        /// </summary>
        public string SearchableValueFor(object key)
        {
            // Returns the live value behind each key. The internal process key yields
            // TimeIndexedIntervalProcessName, which is what makes the interval process name
            // searchable.
            if (key == SearchKeys.DPu)
            {
                return Name;
            }
            else if (key == SearchKeys.DPV)
            {
                return Description;
            }
            else if (key == internalProcessNameKey)
            {
                return TimeIndexedIntervalProcessName;
            }

            return null;
        }

        /// <summary>
        ///  See IItemDescriptor
        /// </summary>
        public void SubmitToSearch(ISearchSink key, ExperimentRunner item)
        {
            // The sink parameter is named key. Name and the internal process key are submitted
            // every time, while Description is submitted only when this table belongs to the
            // runner's facility model.
            key.SetSearchItem(this, SearchKeys.DPu, item);
            if (IsOwnedBy(item.GetFacilityModel()))
            {
                key.SetSearchItem(this, SearchKeys.DPV, item);
            }

            key.SetSearchItem(this, internalProcessNameKey, item);
        }

        /// <summary>
        ///  See IItemDescriptor
        /// </summary>
        public bool IsOwnedBy(PropertyGridContext key)
        {
            // The cast to object forces a reference comparison, so only the exact same model
            // instance counts, whatever operators the types define.
            return (object)model == key;
        }

        /// <summary>
        ///  Returns true if the object is of the supplied type
        ///  This is preferred to ItemTypeName for code reasons.
        ///  See IItemDescriptor
        ///  <seealso cref="ItemTypeName">ItemTypeName property</seealso>
        ///  <seealso cref="IItemDescriptor.ItemTypeName">IItemDescriptor.ItemTypeName</seealso>
        /// </summary>
        public bool IsDefinitionOwner(ObjectInstance type)
        {
            // Reference comparison against the name store's Instance, with the same object cast as
            // IsOwnedBy uses.
            return (object)GetNameStore().Instance == type;
        }

        /// <summary>
        ///  Returns true if the object has the supplied property
        ///  See IItemDescriptor
        /// </summary>
        public bool HasProperty(PropertyDefinition prop)
        {
            // Membership in the scope context's property column list.
            return GetScopeContext().GetPropertyColumns().Contains(prop);
        }

        /// <summary>
        ///  Returns true if the object has the supplied state
        ///  See IItemDescriptor
        /// </summary>
        public bool HasState(StateVariable2 state)
        {
            // Membership in the state list of the scope context's state definition.
            return GetScopeContext().GetStateDefinition().GetStates().Contains(state);
        }

        /// <summary>
        ///  Returns true if the object has the supplied member collection
        ///  See IItemDescriptor
        /// </summary>
        public bool HasMemberElement(TableTarget target)
        {
            // Answered by the scope context's bG() collection for the given target.
            return GetScopeContext().bG().B(target);
        }

        private void ShowParentMessage(string message)
        {
            // Sends the message to the parent's log, passing ScriptLanguage.Python as the second
            // argument.
            Parent.WriteLog(message, ScriptLanguage.Python);
        }

        /// <summary>
        /// Builds the grid rows for one binding's add-in: a header item first, then its settings
        /// rows under that header. With an active configuration it uses that configuration's cached
        /// values plus two fallback collections. Without one it uses the cache's general settings
        /// scoped to the facility's parent element.
        /// </summary>
        private static void AddBindingChain(NamedDataBinding binding, GridItemList items, Func<NamedDataBinding, ColumnImporterSettingsCache> getSettingsCache, FacilityModel facility, string suffix = null)
        {
            if (binding?.AddIn != null)
            {
                // The key is the add-in name plus suffix, and the display text puts " - " between
                // them. For add-in "Csv" with suffix "Export" the key is "CsvExport" and the
                // display is "Csv - Export"; with no suffix both are "Csv". An empty suffix still
                // takes the display branch and gives "Csv - ".
                PropertyGridItem bindingItem = PropertyGridItem.A(string.Concat(binding.AddIn.Name, suffix ?? string.Empty), suffix != null ? string.Concat(binding.AddIn.Name, " - ", suffix) : binding.AddIn.Name, null, null, true);
                items.Add(bindingItem);

                // The header is added before this check, so a null cache, or missing configuration
                // values below, leaves a header with no settings rows under it.
                ColumnImporterSettingsCache settingsCache = getSettingsCache.Invoke(binding);
                if (settingsCache == null)
                {
                    return;
                }

                // A null facility gives a null parent element, and that null is passed on to every
                // value collection built below.
                AttachedObjectType parentElement = facility != null ? facility.ParentElement : null;
                if (binding.AddIn.GetActiveConfiguration() != null)
                {
                    PropertyValueStore settings = settingsCache.Settings;
                    PropertyValueStore configurationValues = settingsCache.GetSettingsFor(binding.AddIn.GetActiveConfiguration());
                    if (configurationValues == null)
                    {
                        return;
                    }

                    // The first fallback holds the add-in's values for the active configuration
                    // together with its user values. The second holds the binding's table settings
                    // for that configuration together with GetTableSettings().B().
                    GalteZa.INamedDorvetecCollection<IAddInPropertyValue>[] fallbackValues = new PropertyValueCollection2[]
                    {
                        new PropertyValueCollection2(binding.AddIn.GetConfigurationPropertyValues(binding.AddIn.GetActiveConfiguration()), binding.AddIn.GetUserPropertyValues(), parentElement),
                        new PropertyValueCollection2(binding.GetTableSettings().A(binding.AddIn.GetActiveConfiguration()), binding.GetTableSettings().B(), parentElement)
                    };
                    // binding is already known to be non-null here. The null-conditional chain
                    // only turns a missing data source into a null final argument.
                    configurationValues.AddGridItems(binding.AddIn.Schema.B(), bindingItem, items, new PropertyValueCollection2(configurationValues, settings, parentElement), fallbackValues, settings, binding?.GetDataSource()?.cD());
                    return;
                }

                // Without an active configuration the primary values are the cache settings scoped
                // to the parent element. The fallbacks are the add-in's user values and the table
                // settings' B(), each scoped the same way, and the settings-store argument is
                // null, unlike the configured path.
                settingsCache.Settings.AddGridItems(
                    binding.AddIn.Schema.B(),
                    bindingItem,
                    items,
                    settingsCache.Settings.GetCollection((ObjectInstance)parentElement),
                    new GalteZa.INamedDorvetecCollection<IAddInPropertyValue>[]
                    {
                        binding.AddIn.GetUserPropertyValues().GetCollection((ObjectInstance)parentElement),
                        binding.GetTableSettings().B().GetCollection((ObjectInstance)parentElement)
                    },
                    null,
                    binding?.GetDataSource()?.cD());
            }
        }

        /// <summary>
        ///  Gets an <see cref="IGridObject" /> instance that represents a merged view of
        ///  <see cref="PropertyDefinition.CategoryName"/>, <see cref="PropertyDefinition.Name"/>, and <see cref="PropertyDefinition.DisplayName"/> so that they can be edited from the grid.
        /// </summary>
        /// <param name="propDef">A <see cref="PropertyDefinition" /> object.</param>
        /// <returns> An <see cref="IGridObject" /> for the given <see cref="PropertyDefinition" />. </returns>
        public IGridObject GetPropertyWrapper(PropertyDefinition propDef)
        {
            // Returns null for a null definition. Otherwise it creates one RecordEntry per
            // definition the first time and caches it in columnBindings, so later calls hand back
            // that same wrapper object.
            if (propDef == null)
            {
                return null;
            }

            if (!columnBindings.TryGetValue(propDef, out var processPropDescHolder))
            {
                processPropDescHolder = new Table2.RecordEntry(this, propDef);
                columnBindings[propDef] = processPropDescHolder;
            }

            return processPropDescHolder;
        }

        /// <summary>
        /// Gets an <see cref="IGridObject" /> instance that represents a merged view of
        /// <see cref="StateVariable2.Name"/> and <see cref="StateVariable2.DisplayName"/>.
        /// </summary>
        /// <param name="stateDef">A <see cref="StateVariable2" /> object.</param>
        /// <returns> An <see cref="IGridObject" /> for the given <see cref="StateVariable2" />. </returns>
        public IGridObject GetStateWrapper(StateVariable2 stateDef)
        {
            // Same lazy, cache-once pattern as GetPropertyWrapper, here using ColumnEntry stored
            // in columnEntries per state definition.
            if (stateDef == null)
            {
                return null;
            }

            if (!columnEntries.TryGetValue(stateDef, out var processPropDescHolder))
            {
                processPropDescHolder = new Table2.ColumnEntry(this, stateDef);
                columnEntries[stateDef] = processPropDescHolder;
            }

            return processPropDescHolder;
        }

        /// <summary>
        /// Gets an <see cref="IGridObject" /> instance that represents a merged view of
        /// <see cref="TableTarget.Name"/>, and <see cref="TableTarget.DisplayName"/> for the member collection grids.
        /// </summary>
        /// <param name="target">A <see cref="TableTarget" /> object.</param>
        /// <returns> An <see cref="IGridObject" /> for the given <see cref="TableTarget" />. </returns>
        public IGridObject GetColumnWrapper(TableTarget target)
        {
            // Same lazy pattern again, here using ColumnSetEntry stored in columnSetEntries per
            // target.
            if (target == null)
            {
                return null;
            }

            if (!columnSetEntries.TryGetValue(target, out var processPropDescHolder))
            {
                processPropDescHolder = new Table2.ColumnSetEntry(this, target);
                columnSetEntries[target] = processPropDescHolder;
            }

            return processPropDescHolder;
        }

        /// <summary>
        ///  Returns the IBindingList associated with the supplied element.
        /// </summary>
        public IBindingList CreateBindingList(ValueSource key)
        {
            // Unlike the wrappers above, this is not cached: each call builds a new
            // DescriptorBindingList.
            return new Table2.DescriptorBindingList(this, key);
        }

        /// <summary>
        /// Both moves run before the test, so neither is skipped by short-circuiting. Rows are
        /// renumbered only when a part that moved has columns to show: the export tracker moved and
        /// bG() holds a target, or the child collection moved and bF() is positive.
        /// </summary>
        internal void HandleRowsMoved(int fromIndex, int toIndex, int count)
        {
            bool exportMoved = GetExportTracker().A(fromIndex, toIndex, count);
            bool childMoved = GetChildCollection().MoveRowValues(fromIndex, toIndex, count);
            if ((exportMoved && GetScopeContext().bG().Count > 0) || (childMoved && GetScopeContext().bF() > 0))
            {
                GetNameStore().Rows.Renumber();
            }
        }

        /// <summary>
        /// Delegates to the name store's RefreshBindings; the table itself holds no state here.
        /// </summary>
        internal void ResetRunSpace()
        {
            GetNameStore().RefreshBindings();
        }

        internal void NotifyBindingsReset()
        {
            GetNameStore().Rows.ResetBindings();
        }

        /// <summary>
        /// Clears only the export tracker's rows; the table's own rows in the name store are
        /// untouched.
        /// </summary>
        internal void ClearIndexes()
        {
            GetExportTracker().ClearRows();
        }

        /// <summary>
        /// Pass-through to GetCellColor.
        /// </summary>
        public System.Drawing.Color A(int tableRow, ObjectRunSpace owner) => GetCellColor(tableRow, owner);

        public System.Drawing.Color GetCellColor(int tableRow, ObjectRunSpace owner)
        {
            // this is only called for UI drawing, so use the column's formatting, if any
            PropertyDefinition pdup = null;

            // The delegate keeps the last property it is called with that matches the Hub category
            // and the name key, so with several matches the last one wins.
            GetScopeContext().A(
           delegate (PropertyDefinition prop)
           {
               if (prop.CategoryName == Hub.CategoryName && prop.Name == SearchKeys.DPu)
               {
                   pdup = prop;
               }
           });

            if (pdup != null)
            {
                // tableRow is not range-checked here, so callers must pass a valid row index. The
                // cell is read at the matched column's dup index.
                var value = GetNameStore().Rows[tableRow][pdup.dup];
                // Only cell values that implement IRideLogItemColorSource supply a colour. Any
                // other value, or no matching column, falls through to Color.Empty.
                if (value is IRideLogItemColorSource)
                {
                    IRideLogItemColorSource v = (IRideLogItemColorSource)value;
                    return v.A(null, owner);
                }
            }

            return System.Drawing.Color.Empty;
        }

        internal void NotifyParentBindingChange(NamedDataBinding binding, string message)
        {
            // Forwards to the parent together with this table, so the parent can tell which table
            // raised the change.
            Parent.OnTableBindingChanged(binding, this, message);
        }

        /// <summary>
        /// With a row index in range and a key property, returns that row's key cell text (HXJ).
        /// Otherwise, for example row -1, row 7 of a 5-row table, or a table with no key property,
        /// it formats a resource string with the row number.
        /// </summary>
        public string GetCellText(int tableRow)
        {
            if (tableRow >= 0 && tableRow < GetNameStore().Rows.Count)
            {
                PropertyDefinition nameProp = GetScopeContext().GetKeyProperty();
                if (nameProp != null)
                {
                    return GetNameStore().Rows[tableRow][nameProp.dup].HXJ;
                }
            }

            return string.Format(ResourceStrings.ans(), tableRow);
        }

        /// <summary>
        /// Goes through every row and compares whether HXi is non-null before and after
        /// value.I(null). Only rows where that changes are passed to row.A, and one reset notice is
        /// sent at the end if any row changed. The key property is removed from the scope context
        /// in every case. With three rows, two of them holding keys, that means two row.A calls and
        /// one NotifyBindingsReset.
        /// </summary>
        internal void ClearKeyForColumn(ForeignKeyProperty column)
        {
            bool changed = false;
            foreach (TableRow row in GetNameStore().Rows)
            {
                PropertyInstance value = row[column.dup];
                bool hadKey = value.HXi != null;
                value.I(null);
                bool hasKey = value.HXi != null;
                if (hadKey != hasKey)
                {
                    row.A(value, hasKey, null, PropertyInstance.joy.a(), false);
                    changed = true;
                }
            }

            if (changed)
            {
                NotifyBindingsReset();
            }

            GetScopeContext().ClearKeyProperty(column);
        }

        internal void HandleColumnUpdate(TableKeyProperty column)
        {
        }

        /// <summary>
        /// Works in two phases. First, for each property column accepted by GetScopeContext().k, it
        /// resolves every row's reference cell to a run space and passes this table, the run space
        /// and the row's dvP as FenceSpec to that target's TableRows.A. Second, when TimeIndexed is
        /// set, it schedules the first interval event on the run clock.
        /// </summary>
        internal void PropagateToRunSpace(ObjectRunSpace processSpaceWhereFound)
        {
            using (List<PropertyDefinition>.Enumerator iterator = GetScopeContext().GetPropertyColumns().a())
            {
                while (iterator.MoveNext())
                {
                    var prop = iterator.Current;

                    if (GetScopeContext().k(prop))
                    {
                        foreach (TableRow row in GetNameStore().Rows)
                        {
                            PropertyInstance v = row[prop.dup];
                            // Two kinds of reference cell are handled:
                            // App.Elements.ObjectReferenceProperty, evaluated directly, and
                            // ObjectNameProperty, resolved by name. Any other cell type is
                            // skipped.
                            App.Elements.ObjectReferenceProperty ev = v as App.Elements.ObjectReferenceProperty;

                            if (ev != null)
                            {
                                ElementRunSpace entityNode = ev.Evaluate(null, processSpaceWhereFound);

                                // A reference that evaluates to nothing is skipped rather than
                                // treated as an error.
                                if (entityNode != null)
                                {
                                    entityNode.TableRows.A(this, processSpaceWhereFound, (FenceSpec)row.dvP, null);
                                }
                            }
                            else
                            {
                                ObjectNameProperty spv = v as ObjectNameProperty;

                                if (spv != null)
                                {
                                    ObjectRunSpace ob = spv.GetReferenceRunSpaceProperty(null, processSpaceWhereFound, row.dvP, null);

                                    if (ob != null)
                                    {
                                        ob.TableRows.A(this, processSpaceWhereFound, (FenceSpec)row.dvP, null);
                                    }

                                    // When ob is null the as-cast also gives null, so the
                                    // population branch is reached only for an Agent2 whose
                                    // IsAgentPopulationStaticParent is true.
                                    Agent2 kob = ob as Agent2;

                                    if (kob != null && kob.IsAgentPopulationStaticParent)
                                    {
                                        // For such a parent, the same row is also passed to each
                                        // agent enumerated from GetHierarchicalDisplayName().Cjv,
                                        // through that agent's own TableRows.
                                        using (ReadOnlyList<Agent2>.ItemEnumerator agentIterator = kob.GetHierarchicalDisplayName().Cjv.A())
                                        {
                                            while (agentIterator.MoveNext())
                                            {
                                                agentIterator.Hyi.TableRows.A(this, processSpaceWhereFound, (FenceSpec)row.dvP, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (TimeIndexed)
            {
                // Precondition: when TimeIndexed is set, processSpaceWhereFound must be an
                // ElementRunSpace, or this cast throws InvalidCastException.
                SimulationRun run = ((ElementRunSpace)processSpaceWhereFound).GetRunSpaceContext();
                // Hours from the clock's e() time to the table's start time; a negative result
                // means the start time lies earlier.
                double firstInterval = (TimeIndexedStartTime - run.GetRunClock().e()).TotalHours;
                ScheduledItem ev;
                // An early start is moved forward by whole intervals until it is no longer
                // negative. With a start 2 hours early and a 0.75-hour interval the offset goes
                // -2, -1.25, -0.5, 0.25, so the first event falls 0.25 hours in. A zero or
                // negative interval would never reach zero, so that case throws instead of
                // looping.
                if (firstInterval < 0d)
                {
                    double intervalLength = UnitConverter.A(UnitType.Time, TimeIndexedIntervalUnitSubType, (IUnitFilterSource)run.GetUnitConversions(), TimeIndexedIntervalSize);
                    if (intervalLength > 0d)
                    {
                        while (firstInterval < 0d)
                        {
                            firstInterval += intervalLength;
                        }
                    }
                    else
                    {
                        throw new DorvetecRuntimeException(string.Format("The Start Time of table '{0}' is before the start time of the simulation.", Name));
                    }
                }

                // The event is given its handler, a TableContext carrying this table and the run,
                // and its due time before it is handed to the clock's b(); OnTimeIndexedInterval
                // reads that context back.
                ev = run.GetModelRecord().A();
                ev.IsActive(false);
                ev.Handler(new BreakpointHandler(this.OnTimeIndexedInterval));
                ev.State(new Table2.TableContext() { table = this, tracer = run });
                ev.DueTime(firstInterval);
                run.GetRunClock().b(ev);
            }
        }

        /// <summary>
        /// Called when a time indexed interval has occurred.
        /// </summary>
        /// <param name="ev">The ev.</param>
        private void OnTimeIndexedInterval(ScheduledItem ev)
        {
            // Reads the table and run from the event's state rather than from this. If TimeIndexed
            // has been turned off since scheduling, the event is not rescheduled and the chain of
            // intervals ends.
            Table2.TableContext k = ev.State() as Table2.TableContext;
            if (k.table.TimeIndexed)
            {
                // The process is found and executed in the run's root run space, not in the space
                // the table was propagated into; if no process is found, rescheduling still
                // happens.
                ProcessFlow taskNode = k.table.FindProcess((ObjectRunSpace)k.tracer.GetRootRunSpace());

                if (taskNode != null)
                {
                    taskNode.ExecuteProcess((ObjectRunSpace)k.tracer.GetRootRunSpace(), null, null, null, null, default(ConstraintFilter), false, false);
                }

                // The next due time is the clock's d() plus the interval converted at this moment,
                // so a changed interval size or unit takes effect from the next tick. The same
                // event object is reused.
                ev.DueTime(k.tracer.GetRunClock().d() + UnitConverter.A(UnitType.Time, k.table.TimeIndexedIntervalUnitSubType, (IUnitFilterSource)k.tracer.GetUnitConversions(), k.table.TimeIndexedIntervalSize));
                k.tracer.GetRunClock().b(ev);
            }
        }

        /// <summary>
        /// Uses App.Properties.ObjectReferenceProperty column definitions, unlike the App.Elements
        /// cell type in PropagateToRunSpace. Every row of every such column whose
        /// ObjectNameProperty target name equals processName under NameComparer.a is reported with
        /// its row index, so one name can produce several reports.
        /// </summary>
        internal void NotifyTableNameMatch(string processName, RefSetCache deleted)
        {
            foreach (var prop in GetScopeContext().GetPropertyDefinitions().OfType<App.Properties.ObjectReferenceProperty>())
            {
                for (int r = 0; r < GetNameStore().Rows.Count; r++)
                {
                    ObjectNameProperty objarray = GetNameStore().Rows[r][prop.dup] as ObjectNameProperty;
                    if (objarray != null)
                    {
                        if (objarray.bL() != null)
                        {
                            if (NameComparer.a(objarray.bL().Name, processName))
                            {
                                deleted.FormatFence(this, null, (FenceSpec)r, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Considers only columns accepted by IsBindingExportable and looks rows up through the
        /// cached key index rather than scanning. It reports the first match, with the owner run
        /// space, and then stops.
        /// </summary>
        internal void NotifyFirstTableMatch(string processName, RefSetCache deleted, ObjectRunSpace tableOwnerRunSpace)
        {
            foreach (var v in GetScopeContext().GetPropertyDefinitions().OfType<App.Properties.ObjectReferenceProperty>().Where(IsBindingExportable))
            {
                var row = FindRowByKey(v, processName);
                if (row != null)
                {
                    deleted.FormatFence(this, tableOwnerRunSpace, (FenceSpec)row.dvP, null);
                    return;
                }
            }
        }

        /// <summary>
        /// A null column clears every cached lookup; otherwise only that column's entry, keyed by
        /// dup, is removed, and a column with nothing cached is ignored.
        /// </summary>
        private void RemoveCachedRows(PropertyDefinition pAlter)
        {
            if (pAlter == null)
            {
                rowCache.Clear();
            }
            else
            {
                rowCache.TryRemove(pAlter.dup, out var dummy);
            }
        }

        /// <summary>
        /// The lookup for a column is built on first use by CachedCallbacks.Instance.BuildLookup
        /// from the name store and kept until RemoveCachedRows drops it. prop must not be null,
        /// because its dup is read first.
        /// </summary>
        public Dictionary<string, TableRow> GetRowCache(PropertyDefinition prop)
        {
            return rowCache.GetOrAdd(prop.dup, CachedCallbacks.Instance.BuildLookup, GetNameStore());
        }

        public TableRow FindRowByKey(PropertyDefinition prop, string key)
        {
            // This guard is needed because Dictionary.TryGetValue throws ArgumentNullException for
            // a null key. Key matching follows whatever comparer the cached dictionary was built
            // with.
            if (key == null)
            {
                return null;
            }

            if (GetRowCache(prop).TryGetValue(key, out var result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Pass-through to FindRowByKey.
        /// </summary>
        public TableRow B(PropertyDefinition prop, string key) => FindRowByKey(prop, key);

        /// <summary>
        /// Picks this table's entry in the run space's ObjectProcesses by GetRunIndex() and asks it
        /// through A for the state and time.
        /// </summary>
        public int GetStateIndex(ObjectRunSpace processSpaceWhereFound, StateVariable2 state, ExpressionValue seconds)
        {
            return processSpaceWhereFound.ObjectProcesses[GetRunIndex()].A(state, seconds);
        }

        /// <summary>
        /// Parses a "Table.Column" reference against the facility's tables and always returns a
        /// tuple, even if both parts are null. "Orders.Quantity" finds table Orders and then looks
        /// up column Quantity with G. A null string, "Orders" or "A.B.C" yields the qu error. An
        /// unknown table yields the qV error formatted with its name. A null facility returns two
        /// nulls with no error.
        /// </summary>
        internal static Tuple<Table2, PropertyDefinition> ResolveTableReference(string table_prop, FacilityModel processTable, Table2 s, out string errorMessage, out string error_prop)
        {
            errorMessage = null;
            error_prop = null;

            Table2 t = null;
            PropertyDefinition pd = null;

            if (table_prop != null)
            {
                string[] pieces = table_prop.Split('.');
                if (pieces.Length == 2)
                {
                    FacilityModel pt = processTable;
                    if (pt != null)
                    {
                        t = pt.GetTables().FindTable(pieces[0]);
                        if (t != null)
                        {
                            // A table that ReferencesTable(s) is dropped without an error message,
                            // so callers see a null table with errorMessage still null.
                            if (s != null && t.ReferencesTable(s))
                            {
                                t = null;  // exclude itself
                            }
                        }
                        else
                        {
                            errorMessage = string.Format(ResourceStrings.qV(), pieces[0]);
                        }

                        if (t != null)
                        {
                            // error_prop is set as soon as the table is known. If G finds no
                            // column, the property comes back null while errorMessage stays null.
                            error_prop = pieces[1];
                            pd = t.GetScopeContext().G(pieces[1]);
                        }
                    }

                }
                else
                {
                    errorMessage = ResourceStrings.qu();
                }
            }
            else
            {
                errorMessage = ResourceStrings.qu();
            }

            return Tuple.Create<Table2, PropertyDefinition>(t, pd);
        }

        internal static Tuple<Table2, PropertyDefinition> ResolveTableReferenceChecked(string table_prop, FacilityModel processTable, Table2 s)
        {
            string dummy1, dummy2;
            // The error details are discarded; callers only see which parts of the tuple are null.
            var result = ResolveTableReference(table_prop, processTable, s, out dummy1, out dummy2);

            // cached Name or Index prop ref might be stale
            if (result.Item1 != null && result.Item2 != null && !result.Item1.GetScopeContext().J(result.Item2))
            {
                return Tuple.Create<Table2, PropertyDefinition>(result.Item1, null);
            }

            return result;
        }

        #region IExportableDataTable implementation

        /// <summary>
        /// The array has one slot per property column, bF() state slots and four slots per bG()
        /// target, filled in that order. GetCellValueAt relies on the same order to map indices
        /// back. With 3 properties, 2 states and 2 targets the array holds 3 + 2 + 8 = 13 slots. If
        /// a target's enumeration yields fewer than four objects, the trailing slots stay null.
        /// </summary>
        public object[] GetColumns()
        {
            object[] columns = new object[GetScopeContext().GetPropertyColumns().Count + GetScopeContext().bF() + (GetScopeContext().bG().Count * 4)];

            int icol = 0;
            using (List<PropertyDefinition>.Enumerator pe = GetScopeContext().GetPropertyColumns().a())
            {
                while (pe.MoveNext())
                {
                    var ecolumns = pe.Current;
                    columns[icol++] = ecolumns;
                }
            }
            foreach (StateVariable2 state in GetScopeContext().GetStateColumns())
            {
                columns[icol++] = state;
            }
            foreach (TableTarget member in GetScopeContext().bG())
            {
                foreach (object obj in EnumerateColumnValues(member))
                {
                    columns[icol++] = obj;
                }
            }
            return columns;
        }

        /// <summary>
        /// Picks a name by column type. Definitions give their own Name, and the four target-column
        /// kinds each build theirs through b(). Any other object gives null.
        /// </summary>
        public string GetColumnName(object column)
        {
            PropertyDefinition propDef = column as PropertyDefinition;
            if (propDef != null)
            {
                return propDef.Name;
            }
            StateVariable2 stateDef = column as StateVariable2;
            if (stateDef != null)
            {
                return stateDef.Name;
            }
            Table2.ValueSuffix memberCount = column as Table2.ValueSuffix;
            if (memberCount != null)
            {
                return memberCount.b();
            }
            Table2.TextSuffix totalMemberStateTime = column as Table2.TextSuffix;
            if (totalMemberStateTime != null)
            {
                return totalMemberStateTime.b();
            }
            Table2.CountSuffix averageMemberStateTime = column as Table2.CountSuffix;
            if (averageMemberStateTime != null)
            {
                return averageMemberStateTime.b();
            }
            Table2.DescriptorNotification averageMemberWorth = column as Table2.DescriptorNotification;
            if (averageMemberWorth != null)
            {
                return averageMemberWorth.b();
            }
            return null;
        }

        /// <summary>
        /// Names are compared with ==, which is exact and case-sensitive, unlike the NameComparer
        /// used elsewhere. Properties are searched first, then states, then each target with each
        /// suffix, so the first hit in that order wins. Target columns come back as new wrapper
        /// objects, not the instances in GetColumns.
        /// </summary>
        public object GetColumnByName(string name)
        {
            using (List<PropertyDefinition>.Enumerator pe = GetScopeContext().GetPropertyColumns().a())
            {
                while (pe.MoveNext())
                {
                    PropertyDefinition property = pe.Current;
                    if (property.Name == name)
                    {
                        return property;
                    }
                }
            }
            foreach (StateVariable2 state in GetScopeContext().GetStateColumns())
            {
                if (state.Name == name)
                {
                    return state;
                }
            }
            foreach (TableTarget target in GetScopeContext().bG())
            {
                if (target.Name + Table2.ValueSuffix.GetItem() == name)
                {
                    return new Table2.ValueSuffix(target);
                }
                if (target.Name + Table2.TextSuffix.GetItem() == name)
                {
                    return new Table2.TextSuffix(target);
                }
                if (target.Name + Table2.CountSuffix.GetItem() == name)
                {
                    return new Table2.CountSuffix(target);
                }
                if (target.Name + Table2.DescriptorNotification.BuildSuffix(target) == name)
                {
                    return new Table2.DescriptorNotification(target);
                }
            }
            return null;
        }

        /// <summary>
        /// The plain interface form passes no callbacks, so state and target values come from the
        /// table's own collections.
        /// </summary>
        public string GetString(int columnIndex, object column, int row, TableExportReason exportType)
        {
            return FormatCellValue(columnIndex, column, row, exportType, null, null);
        }

        /// <summary>
        /// column is either an int or a TableRow; any other object gives null. Property columns
        /// need a TableRow and read it by columnIndex, so an int gives null there and the row
        /// argument is ignored. For state and target columns the TableRow is ignored and row is
        /// used instead.
        /// </summary>
        public string FormatCellValue(int columnIndex, object column, int row, TableExportReason exportType, Func<int, StateVariable2, object> getStateCountCallback, Func<int, TableTarget, bool, TargetResult> getTableLightWeightImplCallback)
        {
            TableRow rowTupleOverride = null;
            if (!(column is int ic))
            {
                rowTupleOverride = column as TableRow;
                if (rowTupleOverride == null)
                {
                    return null;
                }
            }
            if (columnIndex < GetScopeContext().GetPropertyColumns().Count)
            {
                if (rowTupleOverride == null)
                {
                    return null;
                }

                PropertyInstance v = rowTupleOverride[columnIndex];
                // Property cells return their text form HXJ; only the state and target values
                // below go through ToString.
                return v.HXJ;
            }

            object o = GetCellValueAt(columnIndex, exportType, row, getStateCountCallback, getTableLightWeightImplCallback);
            return o?.ToString();
        }

        public object GetNativeObject(int columnIndex, object column, int row, TableExportReason exportType)
        {
            // Pass-through with no callbacks, like GetString.
            return GetCellNativeValue(columnIndex, column, row, exportType, null, null);
        }

        /// <summary>
        /// Uses the same int-or-TableRow rule as FormatCellValue, but returns native objects
        /// instead of text.
        /// </summary>
        public object GetCellNativeValue(int columnIndex, object column, int row, TableExportReason exportType, Func<int, StateVariable2, object> getStateCountCallback, Func<int, TableTarget, bool, TargetResult> getTableLightWeightImplCallback)
        {
            TableRow rowTupleOverride = null;
            if (!(column is int ic))
            {
                rowTupleOverride = column as TableRow;
                if (rowTupleOverride == null)
                {
                    return null;
                }
            }
            if (columnIndex < GetScopeContext().GetPropertyColumns().Count)
            {
                // we are pulling from the table rows now (not the container rows)
                if (rowTupleOverride == null)
                {
                    return null;
                }
                PropertyInstance v = rowTupleOverride[columnIndex];
                IGanttRowInfo vElement = v as IGanttRowInfo;
                // For a cell that implements IGanttRowInfo with a non-null bh(), the value comes
                // from bh() indexed by the foreign key's ParentColumn.dup. This needs v.Bv() to be
                // a ForeignKeyProperty, or the as-cast yields null and the access throws.
                if (vElement != null && vElement.bh() != null)
                {
                    return vElement.bh()[(v.Bv() as ForeignKeyProperty).ParentColumn.dup].GetNativeObject();
                }
                // ExternalNodeProperty cells are returned as their text rather than their native
                // object.
                if (v is ExternalNodeProperty)
                {
                    return v.HXJ;
                }
                return v.GetNativeObject();
            }
            return GetCellValueAt(columnIndex, exportType, row, getStateCountCallback, getTableLightWeightImplCallback);
        }

        /// <summary>
        /// Indices past the property columns first fall into the bF() state slots. After those,
        /// each target takes a group of 4 columns for export reasons and 2 otherwise, with c
        /// picking the target and t the value kind. With 3 properties and 2 states, column 10 gives
        /// index 5: target 1, kind 1 with stride 4, or target 2, kind 1 with stride 2.
        /// </summary>
        private object GetCellValueAt(int columnIndex, TableExportReason exportType, int row, Func<int, StateVariable2, object> getStateCountCallback, Func<int, TableTarget, bool, TargetResult> getTableLightWeightImplCallback)
        {
            if (columnIndex < GetScopeContext().GetPropertyColumns().Count + GetScopeContext().bF())
            {
                int worthyIndex = columnIndex - GetScopeContext().GetPropertyColumns().Count;
                return GetStateCellValue(row, GridDataExporter.IsExportReason(exportType), GetScopeContext().GetStateAt(worthyIndex), getStateCountCallback);
            }
            int increment = GridDataExporter.IsExportReason(exportType) ? 4 : 2;
            int index = columnIndex - (GetScopeContext().GetPropertyColumns().Count + GetScopeContext().bF());
            int c = index / increment;
            int t = index % increment;

            TableTarget member = GetScopeContext().bG().A(c);
            return GetColumnValueByKind(row, GridDataExporter.IsExportReason(exportType), member, t, getTableLightWeightImplCallback);
        }

        /// <summary>
        /// A supplied callback overrides the table's own source in both branches. Without one,
        /// export reasons read GetChildCollection().a and other reasons read
        /// GetChildCollection().A. For a TableKeyProperty state the raw result is treated as an
        /// index into that key's column and replaced by the native value found there; a missing
        /// entry gives null.
        /// </summary>
        private object GetStateCellValue(int row, bool showWhenEnteringState, StateVariable2 processState, Func<int, StateVariable2, object> getStateCountCallback)
        {
            object o = null;
            if (showWhenEnteringState)
            {
                if (getStateCountCallback != null)
                {
                    o = getStateCountCallback.Invoke(row, processState);
                }
                else
                {
                    o = GetChildCollection().a(row, processState);
                }
            }
            else
            {
                if (getStateCountCallback != null)
                {
                    o = getStateCountCallback.Invoke(row, processState);
                }
                else
                {
                    o = GetChildCollection().A(row, processState);
                }
            }
            TableKeyProperty sp = processState as TableKeyProperty;
            if (sp != null)
            {
                if (o != null)
                {
                    int sindex = Convert.ToInt32(o);
                    PropertyInstance value = sp.GetColumnAt(sindex);
                    return value?.GetNativeObject();
                }
            }
            return o;
        }

        /// <summary>
        /// The row's result comes from the callback when one is given, otherwise from the export
        /// tracker. Kind 0 is the formatted plan or interactive value, kind 1 the plan status or
        /// CSS, kind 2 the formatted mean and kind 3 the confidence bound for the target's interval
        /// type. With a stride of 2 only kinds 0 and 1 can occur; any other kind returns 0.0.
        /// </summary>
        private object GetColumnValueByKind(int row, bool showWhenInState, TableTarget collT, int colMember, Func<int, TableTarget, bool, TargetResult> getTableLightWeightImplCallback)
        {
            TargetResult li = getTableLightWeightImplCallback != null ? getTableLightWeightImplCallback.Invoke(row, collT, showWhenInState) : GetExportTracker().GetResult(row, collT);
            switch (colMember)
            {
                case 0: return collT.GetValueForFormat(showWhenInState ? li.PlanValue : li.InteractiveValue);
                case 1: return showWhenInState ? li.PlanStatus : li.CSS;
                case 2: return collT.GetValueForFormat(li.Mean());
                case 3: return li.InBoundsConfidenceBound(collT.GetConfidenceIntervalType());
            }
            return 0.0;
        }

        #endregion

        #region IParentObjectListener implementation

        /// <summary>
        /// Assigns TimeIndexedIntervalProcessName to itself; when that member is a property, this
        /// runs its setter again with the unchanged name while the table is time-indexed.
        /// </summary>
        public void Refresh(ReferenceKind context)
        {
            if (TimeIndexed)
            {
                TimeIndexedIntervalProcessName = TimeIndexedIntervalProcessName;
            }
        }

        /// <summary>
        /// This listener member and the other empty ones below take no action for a table. Only
        /// Refresh and member-element changes re-apply the interval process name, and
        /// CollectReferencedObjects reports nothing.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition deletedProperty, ChangeKind context)
        {
        }

        public void UpdateForParentObjectStateChange(StateVariable2 deletedState, ChangeKind context)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition deletedEvent, ChangeKind context)
        {
        }

        /// <summary>
        /// A member element change triggers the same self-assignment as Refresh, but only while
        /// TimeIndexed is set.
        /// </summary>
        public void UpdateForParentObjectMemberElementChange(Element deletedMember, ChangeKind context)
        {
            if (TimeIndexed)
            {
                TimeIndexedIntervalProcessName = TimeIndexedIntervalProcessName;
            }
        }

        public void UpdateForParentObjectListChange(ListDefinition deletedList, ChangeKind context)
        {
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow deletedTuple, ChangeKind context)
        {
        }

        public void UpdateForParentObjectTableChange(Table2 deletedTable, ChangeKind context)
        {
        }

        public void UpdateForParentObjectTableColumnChange(Table2 deletedTable, PropertyDefinition deletedColumn, ChangeKind context)
        {
        }

        public void UpdateForParentObjectTableKeyChange(Table2 deletedTable, TableRow deletedKeyTuple, PropertyInstance oldTupleKeyColumnValue, ChangeKind context)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule deletedWorkSchedule, ChangeKind context)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 deletedDayPattern, ChangeKind context)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 deletedMatrix, ChangeKind context)
        {
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable deletedTable, ChangeKind context)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable deletedTable, ChangeKind context)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel deletedModel, ChangeKind context)
        {
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition deletedTokenDefinition, ChangeKind context)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode point, ChangeKind context)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem deletedFunction, ChangeKind context)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 deletedParameter, ChangeKind context)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel deletedDef, ChangeKind context)
        {
        }

        public void CollectReferencedObjects(IReferenceCollector context)
        {
        }

        #endregion

        #region ITableBindings implementation

        /// <summary>
        /// Returns the exportBindings field itself, with no ExportSettings gate, unlike the
        /// explicit IDataExportBinding members above.
        /// </summary>
        IEnumerable<NamedDataBinding> ITableBindings.ExportBindings
        {
            get
            {
                return exportBindings;
            }
        }

        /// <summary>
        /// A property column returns its dup index. A state column matched under NameComparer.a
        /// returns its IntegerValue offset past the property columns, so with 4 property columns a
        /// state with IntegerValue 1 gives 5. No match returns -1. error is set to null and not
        /// changed afterwards.
        /// </summary>
        public int GetColumnIndex(string v, out string error)
        {
            error = null;

            var prop = GetScopeContext().G(v);
            if (prop != null)
            {
                return prop.dup;
            }

            foreach (StateVariable2 state in GetScopeContext().GetStateColumns())
            {
                if (NameComparer.a(state.Name, v))
                {
                    return state.IntegerValue + GetScopeContext().GetPropertyColumns().Count;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns whatever factory ImportFromStreamFactory last stored in jxdFactory; cD is a
        /// pass-through to it.
        /// </summary>
        public Func<Table2.ColumnFactory> GetRowFactory()
        {
            return jxdFactory;
        }

        public Func<Table2.ColumnFactory> cD() => GetRowFactory();

        private void ImportFromStreamFactory(Func<Table2.ColumnFactory> value)
        {
            jxdFactory = value;
        }

        public System.Collections.Generic.IEnumerable<object> GetRows(GalteZa.Extensions.TableExportReason exportType)
        {
            return this.GetRowsFiltered(exportType, null);
        }

        /// <summary>
        /// The filtered rows are used only when the scope context is not an input and filteredRows
        /// is non-null; otherwise every row of the name store is returned as an object.
        /// </summary>
        public System.Collections.Generic.IEnumerable<object> GetRowsFiltered(GalteZa.Extensions.TableExportReason exportType, System.Collections.Generic.List<System.Collections.Generic.List<object>> filteredRows)
        {
            if (GetScopeContext().IsInput() == false && filteredRows != null)
            {
                return EnumerateGridRows(filteredRows);
            }

            return ((System.Collections.IEnumerable)GetNameStore().Rows).OfType<object>();
        }

        #endregion

        /// <summary>
        /// Builds the export description of one property column, turning its default string into a
        /// typed default value. A colour that parses to Color.Empty gives null. A DateTime column
        /// that is not required and has a blank or trimmed "NaN" default gives null, and any other
        /// DateTime default is converted without a catch, so an unparsable date throws out of this
        /// method. Other types convert inside a catch, so "12" for an int column gives 12 and "abc"
        /// gives null.
        /// </summary>
        private GridDataExporter.ColumnInfo BuildColumnDescriptor(PropertyDefinition prop)
        {
            object defaultValue = null;
            Type nativeType;
            ForeignKeyProperty foreignKey;

            if (prop is ColorProperty)
            {
                System.Drawing.Color color = ColorConverter.A(prop.DefaultString);
                if (color != System.Drawing.Color.Empty)
                {
                    defaultValue = color;
                }
            }
            else
            {
                DateTimePropertyDefinition dateProp = prop as DateTimePropertyDefinition;
                if (dateProp != null)
                {
                    if (!dateProp.RequiredValue && (string.IsNullOrWhiteSpace(prop.DefaultString) || NameComparer.A(prop.DefaultString.Trim(), "NaN")))
                    {
                        defaultValue = null;
                    }
                    else
                    {
                        defaultValue = Convert.ChangeType(prop.DefaultString, typeof(DateTime));
                    }
                }
                else
                {
                    try
                    {
                        defaultValue = Convert.ChangeType(prop.DefaultString, prop.NativeObjectType);
                    }
                    catch
                    {
                        defaultValue = null;
                    }
                }
            }

            nativeType = prop.NativeObjectType;
            foreignKey = prop as ForeignKeyProperty;
            // A foreign key with a ParentColumn reports that parent column's native type instead
            // of its own, so key columns export with the type of the column they point to.
            if (foreignKey != null && foreignKey.ParentColumn != null)
            {
                nativeType = foreignKey.ParentColumn.NativeObjectType;
            }

            return new GridDataExporter.ColumnInfo(prop.Name, prop.DisplayName, nativeType, GridDataExportColumnType.FromAddInObject, GetScopeContext().J(prop), defaultValue, prop.DefaultString);
        }
    }
    /// <summary>
    /// The category of the hub columns: a table column in it whose name is the name search key
    /// gives its row's colour (Table2.GetCellColor).
    /// </summary>
    internal static class Hub
    {
        public const string CategoryName = "Hub";
    }
}
