/*
 * Collects the class's notification events. Each event keeps its subscribers in a private delegate
 * field through explicit add and remove accessors, and each has a raise method that invokes that
 * field only when it is non-null. RaiseObjectCreated and RaiseObjectDeleted also keep the active
 * runtime model's search index in step with the step being created or deleted. Those two,
 * NotifyPositionChanged, NotifyNodeMoved and NotifyItemDeleted first notify this model's
 * subscribers and then pass a small context object's method to ForEachObject. The remaining
 * methods subscribe or unsubscribe a handler, many of them overloaded by delegate type under short
 * names, or pass the handler on to ForEachObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AgentModel;
using App.Definitions;
using App.Elements;
using App.Model;
using App.Properties;
using App.Tables;
using GalteZa;
using GalteZa.Extensions;
using Targets;

namespace App.Facility;

internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
{
    /// <summary>
    /// The accessors combine handlers into modelChangedHandler. Removing a handler that was never
    /// added leaves the field unchanged, and removing the last one sets it back to null, which the
    /// raise method treats as having no subscribers.
    /// </summary>
    public event EventHandler<ModelChangedArgs> ModelChanged
    {
        add { modelChangedHandler += value; }
        remove { modelChangedHandler -= value; }
    }

    /// <summary>
    /// The ?. skips evaluating the arguments when the field is null, so a ModelChangedArgs is only
    /// built when a subscriber exists. Handlers run in subscription order with this model as
    /// sender.
    /// </summary>
    internal void OnModelChanged(Agent2 agent)
    {
        modelChangedHandler?.Invoke(this, new ModelChangedArgs(agent));
    }

    public event EventHandler<PairChangedArgs> PairChanged
    {
        add { pairChangedHandler += value; }
        remove { pairChangedHandler -= value; }
    }

    /// <summary>
    /// PairChangedArgs receives first and second in the order given, so subscribers can tell which
    /// element is which.
    /// </summary>
    internal void RaisePairChanged(ProcessElement first, ProcessElement second)
    {
        pairChangedHandler?.Invoke(this, new PairChangedArgs(first, second));
    }

    public event EventHandler<FunctionEventArgs> ObjectCreated
    {
        add { objectCreatedHandler += value; }
        remove { objectCreatedHandler -= value; }
    }

    /// <summary>
    /// The steps run in a fixed order: flag check, search submission, ObjectCreated subscribers,
    /// then Relink through ForEachObject. Handlers therefore see the step before any relinking
    /// happens.
    /// </summary>
    internal void RaiseObjectCreated(StepBase step)
    {
        CreatedContext context = new CreatedContext();
        context.Target = step;
        // When GetFlag(Context) is true, the step is not submitted to search, not announced and
        // not relinked, and the context built above is discarded.
        if (GetFlag(Context))
        {
            return;
        }
        // The active model hands the step's name and property values to the search, as it hands
        // in a placed object when it registers its name.
        if (Runtime != null && Runtime.IsActiveModel(this) && Runtime.Model != null)
        {
            step.SubmitToSearch(Runtime.Model.GetSearchIndex(), Runtime);
        }
        // If a handler throws, later handlers and the Relink pass below do not run, although the
        // step has already been submitted to search.
        objectCreatedHandler?.Invoke(this, new FunctionEventArgs(context.Target));
        // Relink is bound to the context holding the step and is handed to ForEachObject as an
        // Action<FacilityModel>.
        ForEachObject(new Action<FacilityModel>(context.Relink));
    }

    public event EventHandler<FunctionEventArgs> ObjectDeleted
    {
        add { objectDeletedHandler += value; }
        remove { objectDeletedHandler -= value; }
    }

    /// <summary>
    /// Deletion has no GetFlag check, so the search removal (for the active model) and the
    /// ObjectDeleted event happen on every call.
    /// </summary>
    internal void RaiseObjectDeleted(StepBase step)
    {
        DeletedContext context = new DeletedContext();
        context.Target = step;
        if (Runtime != null && Runtime.IsActiveModel(this) && Runtime.Model != null)
        {
            // Removes the same step object that creation submitted, under the same three-part
            // condition as creation; Runtime.Model is dereferenced only after the null checks.
            Runtime.Model.GetSearchIndex().RemoveSearchItem(step);
        }
        objectDeletedHandler?.Invoke(this, new FunctionEventArgs(context.Target));
        // As with creation, Relink runs only after every ObjectDeleted handler has returned.
        ForEachObject(new Action<FacilityModel>(context.Relink));
    }

    /// <summary>
    /// Table events are plain Actions with no sender argument, so a handler that needs the model
    /// must capture it.
    /// </summary>
    public event Action<Table2> ItemAdded
    {
        add { itemAddedHandler += value; }
        remove { itemAddedHandler -= value; }
    }

    private void RaiseItemAdded(Table2 table)
    {
        itemAddedHandler?.Invoke(table);
    }

    public event Action<Table2> ItemUpdated
    {
        add { itemUpdatedHandler += value; }
        remove { itemUpdatedHandler -= value; }
    }

    private void RaiseItemUpdated(Table2 table)
    {
        itemUpdatedHandler?.Invoke(table);
    }

    public event Action<Table2, string> ItemNamed
    {
        add { itemNamedHandler += value; }
        remove { itemNamedHandler -= value; }
    }

    /// <summary>
    /// Unlike the ItemAdded and ItemUpdated raisers, this one is internal, so code outside this
    /// class can announce a rename.
    /// </summary>
    internal void RaiseItemNamed(Table2 table, string name)
    {
        itemNamedHandler?.Invoke(table, name);
    }

    public event Action<PropertyDefinition, Table2, int> ObjectMoved
    {
        add { objectMovedHandler += value; }
        remove { objectMovedHandler -= value; }
    }

    private void RaiseObjectMoved(PropertyDefinition property, Table2 table, int index)
    {
        objectMovedHandler?.Invoke(property, table, index);
    }

    public event Action<PropertyDefinition, Table2> ObjectConnected
    {
        add { objectConnectedHandler += value; }
        remove { objectConnectedHandler -= value; }
    }

    private void RaiseObjectConnected(PropertyDefinition property, Table2 table)
    {
        objectConnectedHandler?.Invoke(property, table);
    }

    public event Action<PropertyDefinition, Table2, string> ObjectRenamed
    {
        add { objectRenamedHandler += value; }
        remove { objectRenamedHandler -= value; }
    }

    private void RaiseObjectRenamed(PropertyDefinition property, Table2 table, string name)
    {
        objectRenamedHandler?.Invoke(property, table, name);
    }

    public event Action<Table2, string, string> PropertyChanged
    {
        add { propertyChangedHandler += value; }
        remove { propertyChangedHandler -= value; }
    }

    private void RaisePropertyChanged(Table2 table, string oldValue, string newValue)
    {
        propertyChangedHandler?.Invoke(table, oldValue, newValue);
    }

    public event Action<Table2, int, int> PositionChanged
    {
        add { positionChangedHandler += value; }
        remove { positionChangedHandler -= value; }
    }

    private void RaisePositionChanged(Table2 table, int oldIndex, int newIndex)
    {
        positionChangedHandler?.Invoke(table, oldIndex, newIndex);
    }

    internal void NotifyPositionChanged(Table2 table, int oldIndex, int newIndex)
    {
        // The context holds oldIndex in Index13 and newIndex in Count. PositionChanged subscribers
        // receive those same two values before Insert9 goes through ForEachObject. For example,
        // oldIndex 2 and newIndex 5 reach handlers as (table, 2, 5).
        IndexedItemInserter context = new IndexedItemInserter();
        context.Item = table;
        context.Index13 = oldIndex;
        context.Count = newIndex;
        RaisePositionChanged(context.Item, context.Index13, context.Count);
        ForEachObject(new Action<FacilityModel>(context.Insert9));
    }

    public event Action<NamedDataBinding, Table2, string> ValueChanged
    {
        add { valueChangedHandler += value; }
        remove { valueChangedHandler -= value; }
    }

    private void RaiseValueChanged(NamedDataBinding binding, Table2 table, string value)
    {
        valueChangedHandler?.Invoke(binding, table, value);
    }

    public event Action<DataImporter, int, int> DataImporterMoved
    {
        add { nodeMovedHandler += value; }
        remove { nodeMovedHandler -= value; }
    }

    private void RaiseNodeMoved(DataImporter importer, int oldIndex, int newIndex)
    {
        nodeMovedHandler?.Invoke(importer, oldIndex, newIndex);
    }

    internal void NotifyNodeMoved(DataImporter importer, int oldIndex, int newIndex)
    {
        // Same pattern for importers: Items, Index14 and Count carry the importer and the two
        // indexes to DataImporterMoved subscribers first, then Insert10 goes through
        // ForEachObject.
        NodePositionContext context = new NodePositionContext();
        context.Items = importer;
        context.Index14 = oldIndex;
        context.Count = newIndex;
        RaiseNodeMoved(context.Items, context.Index14, context.Count);
        ForEachObject(new Action<FacilityModel>(context.Insert10));
    }

    public event Action<Table2> ItemDeleted
    {
        add { itemDeletedHandler += value; }
        remove { itemDeletedHandler -= value; }
    }

    private void RaiseItemDeleted(Table2 table)
    {
        itemDeletedHandler?.Invoke(table);
    }

    internal void NotifyItemDeleted(Table2 table)
    {
        // ItemDeleted subscribers are notified before InvokeExport is passed to ForEachObject with
        // the table in its context.
        ExportActionHolder context = new ExportActionHolder();
        context.Target = table;
        RaiseItemDeleted(context.Target);
        ForEachObject(new Action<FacilityModel>(context.InvokeExport));
    }

    public event Action<TableTarget> StateChanged
    {
        add { stateChangedHandler += value; }
        remove { stateChangedHandler -= value; }
    }

    internal void RaiseStateChanged(TableTarget target)
    {
        stateChangedHandler?.Invoke(target);
    }

    public event Action<TableTarget> StateReset
    {
        add { stateResetHandler += value; }
        remove { stateResetHandler -= value; }
    }

    internal void RaiseStateReset(TableTarget target)
    {
        stateResetHandler?.Invoke(target);
    }

    /// <summary>A table raises StateChanged when it attaches a target and StateReset when it detaches one.</summary>
    public void AddItemAdded(Action<TableTarget> handler) => StateChanged += handler;

    /// <summary>A table's binding count changed (NotifyPositionChanged), with the old and new counts.</summary>
    public void AddTablePositionChangedHandler(Action<Table2, int, int> handler) => PositionChanged += handler;

    /// <summary>A table was renamed (RenameLinkItem), with its old name.</summary>
    public void AddTableNameChangedHandler(Action<Table2, string> handler) => ItemNamed += handler;

    /// <summary>A table's binding was renamed (OnTableBindingChanged), with its old name.</summary>
    public void AddBindingNameChangedHandler(Action<NamedDataBinding, Table2, string> handler) => ValueChanged += handler;

    /// <summary>
    /// Despite its name, this overload subscribes to StateReset; the Action&lt;Table2&gt; overload
    /// further down goes to ItemUpdated.
    /// </summary>
    public void AddItemUpdated(Action<TableTarget> handler) => StateReset += handler;

    /// <summary>
    /// The subscriptions an experiment makes under short names. A table is inserted (ItemAdded),
    /// taken out of the table list (ItemUpdated, raised by DuplicateTable) or switched in or out of
    /// import (ItemDeleted, raised by NotifyItemDeleted); an importer is added, removed, renamed or
    /// moved; a configuration's importer changes; a property definition is inserted, removed or moved.
    /// </summary>
    public void A(Action<Table2> handler) => ItemAdded += handler;
    /// <summary>
    /// Routes through AddItemAdded, so the handler lands on StateChanged, not ItemAdded. These
    /// short-named overloads differ only in delegate type, so callers choose one by the delegate or
    /// lambda parameter types they pass.
    /// </summary>
    public void A(Action<TableTarget> handler) => AddItemAdded(handler);
    public void AddElementNotifiedHandler(Action<AttachedObjectType> handler) => ElementNotified += handler;
    public void B(Action<Table2> handler) => ItemUpdated += handler;
    public void AddItemDeletedHandler(Action<Table2> handler) => ItemDeleted += handler;
    /// <summary>
    /// Each of these three short overloads forwards to the named adder for the matching delegate
    /// type, reaching ItemNamed, PositionChanged or ValueChanged.
    /// </summary>
    public void A(Action<Table2, string> handler) => AddTableNameChangedHandler(handler);
    public void A(Action<Table2, int, int> handler) => AddTablePositionChangedHandler(handler);
    public void A(Action<NamedDataBinding, Table2, string> handler) => AddBindingNameChangedHandler(handler);
    /// <summary>
    /// DataImporterAdded, DataImporterRemoved, NodeNamed and DataImporterMoved are subscribed
    /// directly, with no wrapper in between.
    /// </summary>
    public void AddDataImporterAddedHandler(Action<DataImporter> handler) => DataImporterAdded += handler;
    public void AddDataImporterRemovedHandler(Action<DataImporter> handler) => DataImporterRemoved += handler;
    public void AddDataImporterNamedHandler(Action<DataImporter, string> handler) => NodeNamed += handler;
    public void AddDataImporterMovedHandler(Action<DataImporter, int, int> handler) => DataImporterMoved += handler;
    /// <summary>
    /// The handler is not added to any event here; it goes to the ForEachObject overload for this
    /// delegate type, which decides whether and when it runs.
    /// </summary>
    public void A(Action<App.Support.Configuration2, global::ValueProviders.ImporterBase, string> handler) => ForEachObject(handler);
    public void A(Action<PropertyDefinition, int, Dictionary<TableRow, App.Expressions2.IPropertyStringSource>> handler) => ForEachObject(handler);
    /// <summary>
    /// Takes the same delegate type as the A overload above it but routes to AddItemUpdated instead
    /// of ForEachObject.
    /// </summary>
    public void B(Action<PropertyDefinition, int, Dictionary<TableRow, App.Expressions2.IPropertyStringSource>> handler) => AddItemUpdated(handler);
    public void A(Action<PropertyDefinitionSet, int, int> handler) => ForEachObject(handler);

    /// <summary>
    /// A listener attaches to and detaches from a table being inserted or taken out, renamed, a
    /// column added, removed or its value changed, and a log expression set, by the handler's type.
    /// </summary>
    public void AttachListenerSource(Action<Table2> handler) => ItemAdded += handler;
    /// <summary>
    /// Detaching works only with an equal delegate (same target and method), so passing a fresh
    /// lambda leaves the earlier subscription in place.
    /// </summary>
    public void DetachListenerSource(Action<Table2> handler) => ItemAdded -= handler;
    /// <summary>
    /// Unlike the TableTarget overload of AddItemUpdated, this one targets ItemUpdated itself.
    /// </summary>
    public void AddItemUpdated(Action<Table2> handler) => ItemUpdated += handler;
    public void RemoveItemUpdated(Action<Table2> handler) => ItemUpdated -= handler;
    public void AttachListenerSource(Action<Table2, string> handler) => ItemNamed += handler;
    public void DetachListenerSource(Action<Table2, string> handler) => ItemNamed -= handler;
    public void AttachListenerSource(Action<PropertyDefinition, Table2, int> handler) => ObjectMoved += handler;
    public void DetachListenerSource(Action<PropertyDefinition, Table2, int> handler) => ObjectMoved -= handler;
    public void AttachListenerSource(Action<PropertyDefinition, Table2> handler) => ObjectConnected += handler;
    public void DetachListenerSource(Action<PropertyDefinition, Table2> handler) => ObjectConnected -= handler;
    public void AttachListenerSource(Action<PropertyDefinition, Table2, string> handler) => ObjectRenamed += handler;
    public void DetachListenerSource(Action<PropertyDefinition, Table2, string> handler) => ObjectRenamed -= handler;
    /// <summary>
    /// Log-expression listeners are keyed by a string and a TaskLogExpression and are attached to
    /// ElementAdded.
    /// </summary>
    public void AttachListenerSource(Action<string, TaskLogExpression> handler) => ElementAdded += handler;
    public void DetachListenerSource(Action<string, TaskLogExpression> handler) => ElementAdded -= handler;

    /// <summary>
    /// The model-changed and pair-changed events, and a function's creation (ObjectCreated) and
    /// deletion (ObjectDeleted), reached through the adders its other events have.
    /// </summary>
    public void AddChangedHandler(EventHandler<ModelChangedArgs> handler) => ModelChanged += handler;
    /// <summary>
    /// Each Remove call here undoes the matching Add call with the same delegate type.
    /// </summary>
    public void RemoveChangedHandler(EventHandler<ModelChangedArgs> handler) => ModelChanged -= handler;
    public void AddChangedHandler(EventHandler<PairChangedArgs> handler) => PairChanged += handler;
    public void RemoveChangedHandler(EventHandler<PairChangedArgs> handler) => PairChanged -= handler;
    public void AddChangedHandler(EventHandler<FunctionEventArgs> handler) => ObjectCreated += handler;
    public void RemoveChangedHandler(EventHandler<FunctionEventArgs> handler) => ObjectCreated -= handler;
    /// <summary>
    /// The connector-named pair subscribes to and unsubscribes from ObjectDeleted.
    /// </summary>
    public void AddConnectorRemoved(EventHandler<FunctionEventArgs> handler) => ObjectDeleted += handler;
    public void RemoveConnectorRemoved(EventHandler<FunctionEventArgs> handler) => ObjectDeleted -= handler;

    /// <summary>
    /// DataImporterAdded is backed by nodeAddedHandler, the same field that RaiseNodeAdded invokes.
    /// </summary>
    public event Action<DataImporter> DataImporterAdded
    {
        add { nodeAddedHandler += value; }
        remove { nodeAddedHandler -= value; }
    }

    internal void RaiseNodeAdded(DataImporter importer)
    {
        nodeAddedHandler?.Invoke(importer);
    }

    public event Action<DataImporter, string> NodeNamed
    {
        add { nodeNamedHandler += value; }
        remove { nodeNamedHandler -= value; }
    }

    /// <summary>
    /// Subscribers receive the importer along with the name passed in here.
    /// </summary>
    internal void RaiseNodeNamed(DataImporter importer, string name)
    {
        nodeNamedHandler?.Invoke(importer, name);
    }

    /// <summary>
    /// DataImporterRemoved stores its handlers in nodeRemovedHandler, following the same add and
    /// remove pattern as the other importer events.
    /// </summary>
    public event Action<DataImporter> DataImporterRemoved
    {
        add { nodeRemovedHandler += value; }
        remove { nodeRemovedHandler -= value; }
    }
}
