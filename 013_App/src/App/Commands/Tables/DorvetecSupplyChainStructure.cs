/*
 * Builds a tree of IValueNode objects that presents a referenced item, its reservation data and
 * related requirement data as named rows with text values and child lists. ObjectNode wraps a
 * ReferenceItem. It shows the referenced object's label and holds one ItemNode for that object,
 * rebuilding the child when the label or the referenced instance changes. Container nodes create
 * their PropertyNode rows lazily on first access to their child list. Each PropertyNode runs a
 * delegate against its source and caches the text until the counter read from its CalendarCore
 * moves. UpdateValue calls cascade down through children that already exist, and GroupNode gathers
 * any list of nodes under a title chosen from its ColumnKind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AgentStatistics;
using App.Collections;
using App.Support2;
using App.ViewStates;
using Logs;

namespace App.Commands.Tables
{
    /// <summary>
    /// Value node for a ReferenceItem. Its text is the label of the object returned by
    /// Requirement.I(), or "[None]" when that is null. The text is cached against the counter from
    /// Requirement.Q().r().H(), and the node holds at most one ItemNode child for the current
    /// object. PropertyChanged is raised for "Value" after every UpdateValue, whether or not the
    /// text changed.
    /// </summary>
    class ObjectNode : IValueNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Read again on every evaluation rather than cached, so the label and child always follow
        /// what the reference points at now.
        /// </summary>
        readonly ReferenceItem Requirement;
        /// <summary>
        /// Object the current child list was built for; the SubItems getter compares it by
        /// reference with Requirement.I() to decide whether to rebuild.
        /// </summary>
        Marker ContainedUnit;
        /// <summary>
        /// Written only by DetermineValue, and only after a first evaluation, so it stays false
        /// until a later recompute finds a label different from the cached one.
        /// </summary>
        bool valueChanged = false;
        string lastValue = null;
        /// <summary>
        /// -1 marks that no evaluation has run yet; otherwise it holds the counter value seen at
        /// the last recompute.
        /// </summary>
        int lastRunCounter = -1;
        /// <summary>
        /// A BindingList, so bound views receive list-change notifications when the child is
        /// cleared or added; this class only ever leaves zero or one entry in it.
        /// </summary>
        readonly BindingList<IValueNode> _subItems;

        /// <summary>
        /// Captures the current object and builds its child at once, so SubItems has an entry
        /// before any value is read. lastRunCounter stays -1, so the first Value read always
        /// evaluates.
        /// </summary>
        public ObjectNode( ReferenceItem _Requirement )
        {
            Requirement = _Requirement;
            ContainedUnit = _Requirement.I();
            lastRunCounter = -1;
            _subItems = new BindingList<IValueNode>();
            RebuildSubItems(ContainedUnit);
        }

        /// <summary>
        /// Re-reads Requirement.I() on each access, so it can differ from ContainedUnit if the
        /// reference has moved since the children were built.
        /// </summary>
        public Marker Item
        {
            get
            {
                return Requirement.I();
            }
        }

        public string Name
        {
            get
            {
                return Requirement.Name;
            }
        }

        public ColumnKind Type
        {
            get
            {
                return ColumnKind.StockReservationReferenceState;
            }
        }

        /// <summary>
        /// Falls back to the fixed text "[None]" when the reference points at nothing, so the row
        /// never shows an empty label for a missing object.
        /// </summary>
        public string GetItemLabel()
        {
            var contents = Requirement.I();
            if (contents != null)
                return contents.GetLabel();
            else
                return "[None]";
        }

        public bool ValueChanged
        {
            get { return valueChanged; }
        }

        /// <summary>
        /// Reading triggers a lazy recompute, so a plain read can also clear and rebuild the child
        /// list when the label has changed.
        /// </summary>
        public string Value
        {
            get
            {
                DetermineValue(false);
                return lastValue;
            }
        }

        /// <summary>
        /// Recomputes this node, then passes the same force flag to each child in _subItems. It
        /// uses the field directly, bypassing the SubItems getter, so no reference check or rebuild
        /// happens here. The notification goes out even when nothing changed.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            DetermineValue(forceUpdate);

            if (_subItems != null)
            {
                foreach (IValueNode item in _subItems)
                {
                    item.UpdateValue(forceUpdate);
                }
            }
            RaisePropertyChanged("Value");
        }

        /// <summary>
        /// Recomputes only when forced or when the counter has moved. Example: the first read at
        /// counter 5 computes label "A", leaves valueChanged false because lastRunCounter was -1,
        /// and stores 5. Another read at 5 returns "A" without work. At counter 6 with label "B",
        /// valueChanged becomes true and the child is rebuilt from Item.
        /// </summary>
        void DetermineValue(bool forceUpdate)
        {
            if (forceUpdate || lastRunCounter != Requirement.Q().r().H())
            {
                string currValue = this.GetItemLabel();
                // The first evaluation has nothing to compare against, so it never flags a change.
                if (lastRunCounter != -1)
                    valueChanged = (currValue != lastValue);
                // Reads the flag just computed, so the child is rebuilt only when the label text
                // differs, not on every recompute.
                if (ValueChanged)
                {
                    _subItems.Clear();
                    RebuildSubItems(Item);
                }
                lastValue = currValue;
                // Stores the counter read after evaluation; the next call compares against it to
                // skip work while the counter is unchanged.
                lastRunCounter = Requirement.Q().r().H();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #region IValueNode Members 
       
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Items and Children both expose the same list, so callers using either member see
        /// identical children.
        /// </summary>
        string IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Items => SubItems;
        IList<IValueNode> IValueNode.Children => SubItems;

        /// <summary>
        /// Rebuilds the single child when Requirement.I() now returns a different instance than the
        /// one last built for. The test is by reference, so a distinct but equal object also causes
        /// a rebuild, and a null result empties the list.
        /// </summary>
        public IList<IValueNode> SubItems
        {
            get 
            {
                var currUnit = Item;
                if (!ReferenceEquals(ContainedUnit, currUnit))
                {
                    ContainedUnit = currUnit;
                    RebuildSubItems(ContainedUnit);
                }
                return _subItems;
            }
        }        

        /// <summary>
        /// Clears first, so a null Marker leaves the list empty and the node shows no children.
        /// </summary>
        void RebuildSubItems(Marker units)
        {
            _subItems.Clear();
            if (units != null)
            {
                _subItems.Add(new ItemNode(units));
            }
        }

        #endregion
    }

    /// <summary>
    /// Container for a Marker that has no value of its own and exposes five PropertyNode rows
    /// describing it. ValueChanged is always false and Value is always null.
    /// </summary>
    class ItemNode : IValueNode 
    {
        readonly Marker Unit;
        /// <summary>
        /// Null until Children4 is first read; UpdateValue does nothing before then.
        /// </summary>
        List<IValueNode> _SubItems;

        public ItemNode( Marker _Unit)
        {
            Unit = _Unit;
        }

        public string Value
        {
            get { return null; }
        }

        public ColumnKind Type
        {
            get
            {
                return ColumnKind.Function;
            }
        }

        public bool ValueChanged
        {
            get { return false; }
        }

        /// <summary>
        /// Localized label, so the row title follows the UI language rather than being fixed text.
        /// </summary>
        public string Name
        {
            get
            {
                return LocalizedStrings.FunctionsWatchNodeName();
            }
        }

        #region IValueNode Members

        string IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Items => Children4;
        IList<IValueNode> IValueNode.Children => Children4;

        /// <summary>
        /// Builds the five rows once, on first access, and returns the same list afterwards. Each
        /// row gets the CalendarCore from Unit.c().r(), taken when the row is created, and a
        /// delegate that runs against Unit each time that row recomputes. The StockQuant row shows
        /// the Name of t.c().
        /// </summary>
        public IList<IValueNode> Children4
        {
            get {
                if (_SubItems == null)
                {
                    _SubItems = new System.Collections.Generic.List<IValueNode>();
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "IDNumber", (t) => t.GetId().ToString(), Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "Type", (t) => t.GetReservationType().ToString(), Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "Quantity", (t) => t.b().ToString(), Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "StockQuant", (t) => t.c().Name, Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "StockRequirement", (t) => t.GetRequirement().B(), Unit.c().r()));
                }
                return _SubItems; 
            }
        }

        /// <summary>
        /// Reaches only rows that already exist; if the child list was never opened, no property is
        /// evaluated.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            if (_SubItems != null)
                _SubItems.ForEach(p => p.UpdateValue(forceUpdate)); 
        }

        #endregion
    }

    /// <summary>
    /// Leaf node that shows one string produced by a delegate applied to Source, under a fixed
    /// name. The text is cached and recomputed only when forced or when the CalendarCore counter
    /// differs from the one stored. SubItems is null, so the node has no children.
    /// </summary>
    class PropertyNode<T0> : IValueNode, INotifyPropertyChanged
    {
        public readonly T0 Source;
        readonly string propName;
        readonly Func<T0, string> propFunc;
        string lastValue = null;
        bool valueChanged = false;
        /// <summary>
        /// -1 means no evaluation has run yet, so the first read always evaluates and never reports
        /// a change.
        /// </summary>
        int lastRunCounter = -1;
        /// <summary>
        /// May be null; DetermineValue describes how a missing calendar affects caching.
        /// </summary>
        private readonly CalendarCore _calendar;

        public PropertyNode(T0 _Unit, string _propName, Func<T0, string> _propFunc, CalendarCore calendarRunSpace)
        {
            propName = _propName;
            propFunc = _propFunc;
            _calendar = calendarRunSpace;
            Source = _Unit;
            lastRunCounter = -1;
        }
      
        public string PropertyName
        {
            get { return propName; }
        }

        string IValueNode.Name => PropertyName;

        string IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Items => SubItems;
        IList<IValueNode> IValueNode.Children => SubItems;

        /// <summary>
        /// Returns null rather than an empty list; anything walking Items or Children must treat
        /// null as no children.
        /// </summary>
        public IList<IValueNode> SubItems
        {
            get { return null; }
        }

        public ColumnKind Type
        {
            get { return ColumnKind.Function; }
        }

        public string Value
        {
            get
            {
                DetermineValue(false);
                return lastValue;
            }
        }
        
        public bool ValueChanged
        {
            get { return valueChanged; }
        }

        /// <summary>
        /// When _calendar is null, _calendar?.H() is a null int?, and an int compared with null is
        /// always unequal, so the delegate runs on every read. After such a run, lastRunCounter is
        /// stored as 0.
        /// </summary>
        void DetermineValue(bool forceUpdate)
        {
            if (forceUpdate || lastRunCounter != _calendar?.H())
            {
                string currValue;
                try
                {
                    // Only GalteZa.DorvetecRuntimeException is turned into the error text. Any
                    // other exception from the delegate, or from calling ToString on a null
                    // result, leaves this method with the cached value unchanged.
                    currValue = propFunc(Source).ToString();
                }
                catch (GalteZa.DorvetecRuntimeException)
                {                    
                    currValue = "[Runtime Evaluation Error]";
                }
                // Same rule as in ObjectNode: a change is flagged only from the second evaluation
                // on.
                if (lastRunCounter != -1)
                    valueChanged = (currValue != lastValue);

                lastValue = currValue;
                lastRunCounter = _calendar?.H() ?? 0;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for "Value" even when the text was not recomputed or did not
        /// change.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            DetermineValue(forceUpdate);
            OnPropertyChanged("Value");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

    /// <summary>
    /// Container for a Marker, shown by its own ToString text. Its rows mirror ItemNode's, except
    /// that it inserts a nested StockRequirementNode for Unit.GetRequirement() and shows the
    /// StockQuant with ToString instead of Name.
    /// </summary>
    class StockReservationNode : IValueNode 
    {
        readonly Marker Unit;
        List<IValueNode> _SubItems;

        public StockReservationNode( Marker _Unit)
        {
            Unit = _Unit;
        }

        public ColumnKind Type
        {
            get
            {
                return ColumnKind.StockReservationUnit;
            }
        }

        public bool ValueChanged
        {
            get { return false; }
        }

        public string Name
        {
            get
            {
                return "StockReservation";
            }
        }

        /// <summary>
        /// Evaluated on every read of Value or DisplayValue; nothing is cached.
        /// </summary>
        public string ItemText
        {
            get { return Unit.ToString(); }
        }

        #region IValueNode Members

        string IValueNode.Value => ItemText;
        string IValueNode.DisplayValue => ItemText;
        IList<IValueNode> IValueNode.Items => Children5;
        IList<IValueNode> IValueNode.Children => Children5;

        /// <summary>
        /// Built once, on first access. The requirement node is created from the GetRequirement()
        /// result at that moment and stored in the list, so a later call that would return another
        /// requirement does not replace it.
        /// </summary>
        public IList<IValueNode> Children5
        {
            get {
                if (_SubItems == null)
                {
                    _SubItems = new System.Collections.Generic.List<IValueNode>();
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "IDNumber", (t) => t.GetId().ToString(), Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "Type", (t) => t.GetReservationType().ToString(), Unit.c().r()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "Quantity", (t) => t.b().ToString(), Unit.c().r()));
                    _SubItems.Add(new StockRequirementNode(Unit.GetRequirement()));
                    _SubItems.Add(new PropertyNode<Marker>(Unit, "StockQuant", (t) => t.c().ToString(), Unit.c().r()));
                }
                return _SubItems; 
            }
        }

        /// <summary>
        /// Also cascades into the nested StockRequirementNode, which in turn updates its own rows
        /// only if they have been opened.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            if (_SubItems != null)
                _SubItems.ForEach(p => p.UpdateValue(forceUpdate)); 
        }

        #endregion
    }

    /// <summary>
    /// Container for a StockRequirement, shown by its ToString text. Its five property rows take
    /// their CalendarCore from the requirement's material via GetMaterial().r().
    /// </summary>
    class StockRequirementNode : IValueNode
    {
        readonly StockRequirement Unit;
        List<IValueNode> _SubItems;

        public StockRequirementNode(StockRequirement _Unit)
        {
            Unit = _Unit;
        }

        public ColumnKind Type
        {
            get
            {
                return ColumnKind.StockRequirement;
            }
        }

        public bool ValueChanged
        {
            get { return false; }
        }

        public string Name
        {
            get
            {
                return "StockRequirement";
            }
        }

        public string ItemText
        {
            get { return Unit.ToString(); }
        }

        #region IValueNode Members

        string IValueNode.Value => ItemText;
        string IValueNode.DisplayValue => ItemText;
        IList<IValueNode> IValueNode.Items => Children12;
        IList<IValueNode> IValueNode.Children => Children12;

        /// <summary>
        /// Calls Unit.GetMaterial() at creation time for each row's calendar. The Entity row chains
        /// GetEntityRequirements().GetEntity() inside its delegate, so a failure there becomes
        /// error text only if it is a DorvetecRuntimeException.
        /// </summary>
        public IList<IValueNode> Children12
        {
            get
            {
                if (_SubItems == null)
                {
                    _SubItems = new System.Collections.Generic.List<IValueNode>();
                    _SubItems.Add(new PropertyNode<StockRequirement>(Unit, "IDNumber", (t) => t.GetId().ToString(), Unit.GetMaterial().r()));
                    _SubItems.Add(new PropertyNode<StockRequirement>(Unit, "Material", (t) => t.GetMaterial().ToString(), Unit.GetMaterial().r()));
                    _SubItems.Add(new PropertyNode<StockRequirement>(Unit, "Quantity", (t) => t.GetQuantity().ToString(), Unit.GetMaterial().r()));
                    _SubItems.Add(new PropertyNode<StockRequirement>(Unit, "UnreservedQuantity", (t) => t.GetUnreservedQuantity().ToString(), Unit.GetMaterial().r()));
                    _SubItems.Add(new PropertyNode<StockRequirement>(Unit, "Entity", (t) => t.GetEntityRequirements().GetEntity().ToString(), Unit.GetMaterial().r()));
                }
                return _SubItems;
            }
        }

        /// <summary>
        /// Does nothing until Children12 has been read, because _SubItems is still null.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            if (_SubItems != null)
                _SubItems.ForEach(p => p.UpdateValue(forceUpdate));
        }

        #endregion
    }

    /// <summary>
    /// Container for a StockReservation, shown by its ToString text, with nine property rows. Every
    /// row takes its CalendarCore from GetTarget().GetTimeSource() on the reservation.
    /// </summary>
    class ReservationNode : IValueNode
    {
        readonly StockReservation StockReservation;
        List<IValueNode> _SubItems;

        public ReservationNode(StockReservation _StockReservation)
        {
            StockReservation = _StockReservation;
        }

        public ColumnKind Type
        {
            get
            {
                return ColumnKind.StockReservation;
            }
        }

        public bool ValueChanged
        {
            get { return false; }
        }

        public string Name
        {
            get
            {
                return "StockReservation";
            }
        }

        public string ItemText
        {
            get { return StockReservation.ToString(); }
        }

        #region IValueNode Members

        string IValueNode.Value => ItemText;
        string IValueNode.DisplayValue => ItemText;
        IList<IValueNode> IValueNode.Items => Children6;
        IList<IValueNode> IValueNode.Children => Children6;

        /// <summary>
        /// Built once, on first access. Product, Details, BillOfMaterialsGroup and BillOfMaterials
        /// are shown as an empty string when null. The other delegates call methods on the
        /// reservation directly, so a failure in them follows PropertyNode's exception rule.
        /// </summary>
        public IList<IValueNode> Children6
        {
            get
            {
                if (_SubItems == null)
                {
                    _SubItems = new System.Collections.Generic.List<IValueNode>();
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "IDNumber", (t) => t.GetId().ToString(), StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "Owner", (t) => t.GetTarget().ToString(), StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "Material", (t) => t.Product?.ToString() ?? string.Empty, StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "SiteObject", (t) => t.Details?.ToString() ?? string.Empty, StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "BillOfMaterialsGroup", (t) => t.BillOfMaterialsGroup?.ToString() ?? string.Empty, StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "BillOfMaterials", (t) => t.BillOfMaterials?.ToString() ?? string.Empty, StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "ComponentID", (t) => t.GetReference().ToString(), StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "LotID", (t) => t.GetNote().ToString(), StockReservation.GetTarget().GetTimeSource()));
                    _SubItems.Add(new PropertyNode<StockReservation>(StockReservation, "Quantity", (t) => t.GetQuantity().ToString(), StockReservation.GetTarget().GetTimeSource()));
                }
                return _SubItems;
            }
        }

        /// <summary>
        /// Updates only rows already created by Children6.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            if (_SubItems != null)
                _SubItems.ForEach(p => p.UpdateValue(forceUpdate));
        }

        #endregion
    }

    /// <summary>
    /// Node that gathers a given list of children under a title, with no value of its own. It
    /// stores the list reference it is given, and ValueChanged is always false.
    /// </summary>
    class GroupNode : IValueNode
    {
        ColumnKind kind;
        IList<IValueNode> subItems;
        string name;

        /// <summary>
        /// A null _groupName lets DisplayName pick a title from _kind instead.
        /// </summary>
        public GroupNode(ColumnKind _kind, IList<IValueNode> _subItems, string _groupName = null)
        {
            kind = _kind;
            subItems = _subItems;
            name = _groupName;
        }

        /// <summary>
        /// Takes the kind from the first item, so _items must be non-empty. Enumerable.First throws
        /// InvalidOperationException on an empty list and ArgumentNullException on a null one,
        /// before the other constructor runs.
        /// </summary>
        public GroupNode(IList<IValueNode> _items, string _name = null)
            : this(_items.First().Type, _items, _name)
        {
        }

        public ColumnKind Type
        {
            get { return kind; }
        }

        string IValueNode.Name => DisplayName;

        /// <summary>
        /// An explicit name always wins. Otherwise the kind picks a localized title; for example,
        /// ColumnKind.Queue gives WatchGroupQueueTitle(). Any kind not listed goes to default and
        /// ends with WatchGroupUnknownTitle().
        /// </summary>
        public string DisplayName
        {
            get
            {
                string title = name;
                if (title == null)
                {
                    switch (kind)
                    {
                        case ColumnKind.DiscreteState:
                            title = LocalizedStrings.WatchGroupDiscreteStateTitle();
                            break;
                        case ColumnKind.LinearState:
                            title = LocalizedStrings.WatchGroupLinearStateTitle();
                            break;
                        case ColumnKind.ContinuousState:
                            title = LocalizedStrings.WatchGroupContinuousStateTitle();
                            break;
                        case ColumnKind.DirectedContinuousState:
                            title = LocalizedStrings.WatchGroupDirectedContinuousStateTitle();
                            break;
                        case ColumnKind.QueueState:
                            title = LocalizedStrings.WatchGroupQueueStateTitle();
                            break;
                        case ColumnKind.SizeState:
                            title = LocalizedStrings.WatchGroupSizeStateTitle();
                            break;
                        case ColumnKind.ListState:
                            title = LocalizedStrings.WatchGroupListStateTitle();
                            break;
                        case ColumnKind.BooleanState:
                            title = LocalizedStrings.WatchGroupBooleanStateTitle();
                            break;
                        case ColumnKind.IntegerState:
                            title = LocalizedStrings.WatchGroupIntegerStateTitle();
                            break;
                        case ColumnKind.DateTimeState:
                            title = LocalizedStrings.WatchGroupDateTimeStateTitle();
                            break;
                        case ColumnKind.StringState:
                            title = LocalizedStrings.WatchGroupStringStateTitle();
                            break;
                        case ColumnKind.ElementReferenceState:
                            title = LocalizedStrings.WatchGroupElementReferenceStateTitle();
                            break;
                        case ColumnKind.ObjectReferenceState:
                            title = LocalizedStrings.WatchGroupObjectReferenceStateTitle();
                            break;
                        case ColumnKind.ListReferenceState:
                            title = LocalizedStrings.WatchGroupListReferenceStateTitle();
                            break;
                        case ColumnKind.StockReservationReferenceState:
                            title = LocalizedStrings.WatchGroupStockReservationReferenceStateTitle();
                            break;
                        case ColumnKind.Function:
                            title = LocalizedStrings.WatchGroupFunctionTitle();
                            break;
                        case ColumnKind.ExpressionFunction:
                            title = LocalizedStrings.WatchGroupExpressionFunctionTitle();
                            break;
                        case ColumnKind.Process:
                            title = LocalizedStrings.WatchGroupProcessTitle();
                            break;
                        case ColumnKind.Token:
                            title = LocalizedStrings.WatchGroupTokenTitle();
                            break;
                        case ColumnKind.Element:
                            title = LocalizedStrings.WatchGroupElementTitle();
                            break;
                        case ColumnKind.Object:
                            title = LocalizedStrings.WatchGroupObjectTitle();
                            break;
                        case ColumnKind.Activity:
                            title = LocalizedStrings.WatchGroupActivityTitle();
                            break;
                        case ColumnKind.BatchLogic:
                            title = LocalizedStrings.WatchGroupBatchLogicTitle();
                            break;
                        case ColumnKind.Failure:
                            title = LocalizedStrings.WatchGroupFailureTitle();
                            break;
                        case ColumnKind.Material:
                            title = LocalizedStrings.WatchGroupMaterialTitle();
                            break;
                        case ColumnKind.Monitor:
                            title = LocalizedStrings.WatchGroupMonitorTitle();
                            break;
                        case ColumnKind.Network:
                            title = LocalizedStrings.WatchGroupNetworkTitle();
                            break;
                        case ColumnKind.Operation:
                            title = LocalizedStrings.WatchGroupOperationTitle();
                            break;
                        case ColumnKind.OutputStatistic:
                            title = LocalizedStrings.WatchGroupOutputStatisticTitle();
                            break;
                        case ColumnKind.Queue:
                            title = LocalizedStrings.WatchGroupQueueTitle();
                            break;
                        case ColumnKind.RoutingGroup:
                            title = LocalizedStrings.WatchGroupRoutingGroupTitle();
                            break;
                        case ColumnKind.StateStatistic:
                            title = LocalizedStrings.WatchGroupStateStatisticTitle();
                            break;
                        case ColumnKind.Station:
                            title = LocalizedStrings.WatchGroupStationTitle();
                            break;
                        case ColumnKind.TallyStatistic:
                            title = LocalizedStrings.WatchGroupTallyStatisticTitle();
                            break;
                        case ColumnKind.Timer:
                            title = LocalizedStrings.WatchGroupTimerTitle();
                            break;
                        case ColumnKind.Storage:
                            title = LocalizedStrings.WatchGroupStorageTitle();
                            break;
                        case ColumnKind.CostCenter:
                            title = LocalizedStrings.WatchGroupCostCenterTitle();
                            break;
                        case ColumnKind.Container:
                            title = LocalizedStrings.WatchGroupContainerTitle();
                            break;
                        case ColumnKind.Regulator:
                            title = LocalizedStrings.WatchGroupRegulatorTitle();
                            break;
                        case ColumnKind.TaskSequence:
                            title = LocalizedStrings.WatchGroupTaskSequenceTitle();
                            break;
                        case ColumnKind.ChangeoverLogic:
                            title = LocalizedStrings.WatchGroupChangeoverLogicTitle();
                            break;
                        case ColumnKind.Inventory:
                            title = LocalizedStrings.WatchGroupInventoryTitle();
                            break;
                        case ColumnKind.ConstraintLogic:
                            title = LocalizedStrings.WatchGroupConstraintLogicTitle();
                            break;
                        case ColumnKind.PeriodicStatistic:
                            title = LocalizedStrings.WatchGroupPeriodicStatisticTitle();
                            break;
                        case ColumnKind.NeuralNetwork:
                            title = LocalizedStrings.WatchGroupNeuralNetworkTitle();
                            break;
                        case ColumnKind.PathPlanner:
                            title = LocalizedStrings.WatchGroupPathPlannerTitle();
                            break;
                        case ColumnKind.Counter:
                            title = LocalizedStrings.WatchGroupCounterTitle();
                            break;
                        case ColumnKind.StorageBin:
                            title = LocalizedStrings.WatchGroupStorageBinTitle();
                            break;
                        case ColumnKind.StorageArea:
                            title = LocalizedStrings.WatchGroupStorageAreaTitle();
                            break;
                        case ColumnKind.BillOfMaterials:
                            title = LocalizedStrings.WatchGroupBillOfMaterialsTitle();
                            break;
                        case ColumnKind.BillOfMaterialsGroups:
                            title = LocalizedStrings.WatchGroupBillOfMaterialsGroupsTitle();
                            break;
                        case ColumnKind.StockQuant:
                            title = LocalizedStrings.WatchGroupStockQuantTitle();
                            break;
                        // Kinds without a case, and a localized lookup that returns null, both end
                        // in the unknown title below.
                        default:
                            title = null;
                            break;
                    }
                }
                return title ?? LocalizedStrings.WatchGroupUnknownTitle();
            }
        }

        public string Value
        {
            get { return null; }
        }

        /// <summary>
        /// Forwards the flag to every child in the list, including nested groups, and skips a null
        /// list.
        /// </summary>
        public void UpdateValue(bool forceUpdate)
        {
            if (SubItems != null)
            {
                foreach (IValueNode item in SubItems)
                {
                    item.UpdateValue(forceUpdate);
                }
            }
        }

        public bool ValueChanged
        {
            get { return false; }
        }

        string IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Items => SubItems;
        IList<IValueNode> IValueNode.Children => SubItems;

        /// <summary>
        /// Returns the stored list as is, so later changes to the caller's list show up in this
        /// group.
        /// </summary>
        public IList<IValueNode> SubItems
        {
            get { return subItems; }
        }
    }
}
