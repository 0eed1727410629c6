/*
 * Adapts a repeat group's rows to the property grid's collection interface. Row edits go to the
 * group's Rows list and are wrapped in paired before/after notifications to the owning object.
 * Changes reported by the rows, the definition, the owner and the surrounding model are turned
 * into the grid's own events. The constructor derives a schema node, scenario, experiment and
 * runner from the owner once, and these decide which sources the Deleted event listens to. Each
 * public event attaches its source handlers in its add accessor and detaches them in remove.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using App.Experimentation;
using App.Facility;
using App.Memory;
using App.Properties;
using App.Tables;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using PropertyGrid;

namespace App.Model
{
    internal class RepeatGroupCollection : IObjectCollection, IEnumerable<IGridObject>, ICollectionEvents
    {
        /// <summary>
        /// The wrapped repeat group; every row read and edit goes through its Rows list.
        /// </summary>
        private readonly RepeatGroup itemizedRowCollection;
        private readonly FacilityModel schemaNode;
        private readonly ExperimentScenario scenario;
        private readonly Experiment2 experiment;
        private readonly ExperimentRunner runner;

        public RepeatGroupCollection(RepeatGroup itemizedRowCollection)
        {
            this.itemizedRowCollection = itemizedRowCollection;
            // Null-conditional chain: with no owner, schemaNode, scenario, experiment and runner
            // all end up null. These fields are fixed here and never refreshed.
            this.schemaNode = itemizedRowCollection.Owner?.Parent;
            // Set only when the owner is an ExperimentScenario; otherwise experiment and runner
            // are null too, and Deleted listens to schemaNode instead.
            this.scenario = itemizedRowCollection.Owner as ExperimentScenario;
            this.experiment = scenario?.definition as Experiment2;
            this.runner = experiment?.ModelDocument();
        }

        public IGridObject AddNew()
        {
            return itemizedRowCollection.Rows.AddNew();
        }

        /// <summary>
        /// Returns null without doing anything when the row isn't a TableRow. Otherwise the order
        /// is: owner told first, with the concurrency key; row removed; RowRemoved raised with that
        /// row; then the owner's post-remove result returned, or null when there is no owner.
        /// </summary>
        public object Remove(IGridObject row, object concurrencyKey)
        {
            TableRow rowData = row as TableRow;

            if (rowData != null)
            {
                ObjectInstance parent = itemizedRowCollection.Owner;
                parent?.NotifyRemovingFromRepeatGroup(itemizedRowCollection, rowData, concurrencyKey);
                itemizedRowCollection.Rows.Remove(rowData);
                // This is raised directly so subscribers get the actual row. The ListChanged path
                // in OnRowsDeleted can only pass null, so a subscriber may also get a second,
                // null-row call if Rows reports the deletion.
                rowRemoved?.Invoke(this, new RowRemovedArgs(row));
                return parent?.NotifyRemovedFromRepeatGroup(itemizedRowCollection);
            }

            return null;
        }

        /// <summary>
        /// Uses the same before/after owner notifications as Remove, but raises no event itself;
        /// RowInserted comes from the Rows ListChanged handler instead.
        /// </summary>
        public object Insert(int index, IGridObject row, object parentKey)
        {
            TableRow rowData = row as TableRow;

            if (rowData != null)
            {
                ObjectInstance parent = itemizedRowCollection.Owner;
                parent?.NotifyInsertingIntoRepeatGroup(itemizedRowCollection, parentKey);

                itemizedRowCollection.Rows.Insert(index, rowData);

                return parent?.NotifyInsertedIntoRepeatGroup(itemizedRowCollection);
            }

            return null;
        }

        /// <summary>
        /// The indexes go straight to SwapRows between the two owner notifications. RowsSwapped is
        /// raised last, after the owner has been told.
        /// </summary>
        public void Swap(int index1, int index2)
        {
            ObjectInstance parent = itemizedRowCollection.Owner;
            parent?.NotifySwappingInRepeatGroup(itemizedRowCollection, index1, index2);
            itemizedRowCollection.SwapRows(index1, index2);
            parent?.NotifySwappedInRepeatGroup(itemizedRowCollection);
            RowsSwapped?.Invoke(this, new RowsSwappedArgs(index1, index2));
        }

        public int Count
        {
            get { return itemizedRowCollection.Rows.Count; }
        }

        /// <summary>
        /// Returns a format string with a literal {0} placeholder left for the caller. For example,
        /// step "Pick", group name "Orders" and process "Main" give "Pick - Orders {0} (Main)".
        /// </summary>
        public string CollectionNameFormat
        {
            get
            {
                // Falls back to the definition's Name when the display name is null or empty.
                string name = itemizedRowCollection.GetDefinition().GetDisplayName(itemizedRowCollection.GetDefinition().DisplayNameKey);

                if (string.IsNullOrEmpty(name))
                {
                    name = itemizedRowCollection.GetDefinition().Name;
                }

                StepBase repeatGroup = itemizedRowCollection.Owner as StepBase;
                if (repeatGroup != null)
                {
                    // The doubled braces in the interpolated string produce the literal "{0}".
                    return $"{repeatGroup.InstanceName} - {name} {{0}} ({repeatGroup.Process.Name})";
                }
                else if (itemizedRowCollection.Owner != null && !string.IsNullOrWhiteSpace(itemizedRowCollection.Owner.InstanceName))
                {
                    return itemizedRowCollection.Owner.InstanceName + " - " + name + " {0}";
                }
                else
                {
                    return name + " {0}";
                }
            }
        }

        private event EventHandler collectionNameChanged;

        /// <summary>
        /// The name is built from both the definition and the owner, so subscribing listens for
        /// "Name" changes on each.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add
            {
                itemizedRowCollection.GetDefinition().PropertyChanged += new PropertyChangedEventHandler(this.OnDefinitionPropertyChanged);

                if (itemizedRowCollection.Owner != null)
                {
                    itemizedRowCollection.Owner.PropertyChanged += new PropertyChangedEventHandler(this.OnOwnerPropertyChanged);
                }

                this.collectionNameChanged += value;
            }
            remove
            {
                itemizedRowCollection.GetDefinition().PropertyChanged -= new PropertyChangedEventHandler(this.OnDefinitionPropertyChanged);

                if (itemizedRowCollection.Owner != null)
                {
                    itemizedRowCollection.Owner.PropertyChanged -= new PropertyChangedEventHandler(this.OnOwnerPropertyChanged);
                }

                this.collectionNameChanged -= value;
            }
        }

        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
                collectionNameChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
                collectionNameChanged?.Invoke(this, EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.IndexerName("Item")]
        public IGridObject this[int index]
        {
            get { return itemizedRowCollection.Rows[index]; }
        }

        /// <summary>
        /// Ends the group's pending edit using its current edit state.
        /// </summary>
        public void FinishEdits()
        {
            itemizedRowCollection.EndEdit(itemizedRowCollection.GetEditState());
        }

        public bool CanAdd
        {
            // Adding and removing are both blocked while the group reports IsAReference().
            get { return !itemizedRowCollection.IsAReference(); }
        }

        public bool CanRemove
        {
            get { return !itemizedRowCollection.IsAReference(); }
        }

        /// <summary>
        /// The wrapped group itself, so any two wrappers of the same group share one key.
        /// </summary>
        public object KeyObject { get { return itemizedRowCollection; } }

        private event EventHandler deleted;

        /// <summary>
        /// The sources are chosen by ownership. A scenario-owned group watches its experiment's
        /// list and the runner's completion callback. Any other group watches three schema-node
        /// hooks. Removal of the definition is watched in every case.
        /// </summary>
        public event EventHandler Deleted
        {
            add
            {
                if (experiment != null)
                {
                    experiment.ListChanged += new ListChangedEventHandler(this.OnExperimentListChanged);

                    if (runner != null)
                    {
                        runner.AddCompleted(new Action<Experiment2>(this.OnExperimentRemoved));
                    }
                }
                else if (schemaNode != null)
                {
                    schemaNode.AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(this.OnDataRecordDeleted));
                    schemaNode.AddConnectorRemoved(new EventHandler<FacilityModel.FunctionEventArgs>(this.OnFunctionDeleted));
                    schemaNode.AddConnectorRemoved(new EventHandler<FacilityModel.CommitArgs>(this.OnInstanceDeleted));
                }

                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).AddPropertyRemoved(new EventHandler(this.OnDefinitionRemoved));

                deleted += value;
            }
            remove
            {
                if (experiment != null)
                {
                    // A newly created delegate for the same method and target compares equal to
                    // the one added, so -= detaches it.
                    experiment.ListChanged -= new ListChangedEventHandler(this.OnExperimentListChanged);

                    if (runner != null)
                    {
                        runner.RemoveCompleted(new Action<Experiment2>(this.OnExperimentRemoved));
                    }
                }
                else if (schemaNode != null)
                {
                    schemaNode.RemoveChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(this.OnDataRecordDeleted));
                    schemaNode.RemoveConnectorRemoved(new EventHandler<FacilityModel.FunctionEventArgs>(this.OnFunctionDeleted));
                    schemaNode.RemoveConnectorRemoved(new EventHandler<FacilityModel.CommitArgs>(this.OnInstanceDeleted));
                }

                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).RemovePropertyRemovedHandler(new EventHandler(this.OnDefinitionRemoved));

                deleted -= value;
            }
        }

        /// <summary>
        /// Fires only for this wrapper's own experiment, compared by reference.
        /// </summary>
        private void OnExperimentRemoved(Experiment2 itemizationReference)
        {
            if (itemizationReference == experiment)
                deleted?.Invoke(this, EventArgs.Empty);
        }

        private void OnExperimentListChanged(object sender, ListChangedEventArgs e)
        {
            // Other deletions in the experiment's list are ignored; Deleted fires only once this
            // scenario is no longer among the experiment's scenarios.
            if (e.ListChangedType == ListChangedType.ItemDeleted && !experiment.GetScenarios().Contains(scenario))
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnFunctionDeleted(object sender, FacilityModel.FunctionEventArgs e)
        {
            // The cast throws InvalidCastException if the reported object is not an
            // ObjectInstance; the same holds in the two handlers below.
            this.OnOwnerDeleted((ObjectInstance)e.Object());
        }

        private void OnDataRecordDeleted(object sender, FacilityModel.DataRecordEventArgs e)
        {
            this.OnOwnerDeleted((ObjectInstance)((FacilityModel.ChangeArgs)e).Object());
        }

        private void OnInstanceDeleted(object sender, FacilityModel.CommitArgs e)
        {
            // Besides matching the owner itself, Deleted also fires when the deleted instance is
            // the process of a step owner.
            this.OnOwnerDeleted((ObjectInstance)e.Instance());
            var repeatGroup = itemizedRowCollection.Owner as StepBase;

            if (repeatGroup != null && repeatGroup.Process == e.Instance())
                deleted?.Invoke(this, EventArgs.Empty);
        }

        private void OnOwnerDeleted(ObjectInstance parent)
        {
            // Compares by reference against the owner as read at event time.
            if (parent == itemizedRowCollection.Owner)
                deleted?.Invoke(this, EventArgs.Empty);
        }

        private void OnDefinitionRemoved(object sender, EventArgs e)
        {
            deleted?.Invoke(this, EventArgs.Empty);
        }

        private event EventHandler<RowInsertedArgs> rowInserted;

        public event EventHandler<RowInsertedArgs> RowInserted
        {
            add
            {
                itemizedRowCollection.Rows.ListChanged += new ListChangedEventHandler(this.OnRowsAdded);
                this.rowInserted += value;
            }
            remove
            {
                itemizedRowCollection.Rows.ListChanged -= new ListChangedEventHandler(this.OnRowsAdded);
                this.rowInserted -= value;
            }
        }

        /// <summary>
        /// NewIndex is the added row's position, so a row added at 3 gives args (Rows[3], 3).
        /// </summary>
        private void OnRowsAdded(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
                rowInserted?.Invoke(this, new RowInsertedArgs(itemizedRowCollection.Rows[e.NewIndex], e.NewIndex));
        }

        private event EventHandler<RowRemovedArgs> rowRemoved;

        public event EventHandler<RowRemovedArgs> RowRemoved
        {
            add
            {
                itemizedRowCollection.Rows.ListChanged += new ListChangedEventHandler(this.OnRowsDeleted);
                this.rowRemoved += value;
            }
            remove
            {
                itemizedRowCollection.Rows.ListChanged -= new ListChangedEventHandler(this.OnRowsDeleted);
                this.rowRemoved -= value;
            }
        }

        private void OnRowsDeleted(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemDeleted)
                rowRemoved?.Invoke(this, new RowRemovedArgs(null));
        }

        /// <summary>
        /// A plain event, raised only by Swap.
        /// </summary>
        public event EventHandler<RowsSwappedArgs> RowsSwapped;

        private event EventHandler schemaChanged;

        public event EventHandler SchemaChanged
        {
            add
            {
                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).ChildDefinitions.ListChanged += new ListChangedEventHandler(this.OnChildDefinitionsListChanged);
                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).ChildDefinitions.AddSchemaChanged(new EventHandler(this.OnChildDefinitionsChanged));
                this.schemaChanged += value;
            }
            remove
            {
                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).ChildDefinitions.ListChanged -= new ListChangedEventHandler(this.OnChildDefinitionsListChanged);
                ((RepeatingPropertyDefinition)itemizedRowCollection.GetDefinition()).ChildDefinitions.RemoveSchemaChanged(new EventHandler(this.OnChildDefinitionsChanged));

                this.schemaChanged -= value;
            }
        }

        private void OnChildDefinitionsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only changes to existing child definitions raise SchemaChanged here; added or
            // deleted child definitions arrive only through the schema-changed hook, if that hook
            // reports them.
            if (e.ListChangedType == ListChangedType.ItemChanged)
                schemaChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnChildDefinitionsChanged(object sender, EventArgs e)
        {
            schemaChanged?.Invoke(this, EventArgs.Empty);
        }

        private event EventHandler rowsCleared;

        public event EventHandler RowsCleared
        {
            add
            {
                itemizedRowCollection.Rows.ListChanged += new ListChangedEventHandler(this.OnRowsReset);
                this.rowsCleared += value;
            }
            remove
            {
                itemizedRowCollection.Rows.ListChanged -= new ListChangedEventHandler(this.OnRowsReset);
                this.rowsCleared -= value;
            }
        }

        private void OnRowsReset(object sender, ListChangedEventArgs e)
        {
            // A reset counts as clearing only when Rows ends up empty; a reset that leaves rows
            // behind raises nothing.
            if (e.ListChangedType == ListChangedType.Reset && itemizedRowCollection.Rows.Count == 0)
                rowsCleared?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<IGridObject> GetEnumerator()
        {
            // Rows are yielded one by one as IGridObject, and the non-generic enumerator builds
            // the same cast enumerator.
            return new CastEnumerator<TableRow, IGridObject>(itemizedRowCollection.Rows);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new CastEnumerator<TableRow, IGridObject>(itemizedRowCollection.Rows);
        }
    }
}
