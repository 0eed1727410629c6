/*
 * Builds the nodes of a watch tree (IValueNode) for a running element: count groups over a
 * RefSetCache, a list of function results, a process-flow token summary and an associated-object
 * node. Most nodes refresh lazily by comparing a stored counter with GetTimeSource().H(),
 * recomputing only when that number moved or when forceUpdate is true, and then storing the new
 * number. -1 marks a node as never computed, so its first computation does not set the changed
 * flag. Parent nodes pass UpdateValue down to their current children, and the Value getters also
 * refresh on read, so views that only poll still see current data.
 */
using App.Definitions;
using App.Elements;
using App.Elements2;
using App.Expressions3;
using App.Facility;
using App.Support;
using App.Support2;
using App.Tables;
using App.Tokens;
using App.ViewStates;
using Csv;
using Logs;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using StepDefinitions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace App.Commands.Tables
{
    /// <summary>
    /// Group node with one child per (table, owner run space) key in a count dictionary chosen by
    /// mode. Its own Value and DisplayValue come from Tooltip, which is null, so only the children
    /// show numbers.
    /// </summary>
    internal class ObjectCountNode : IValueNode       
    {
        private readonly ElementRunSpace @this;
        /// <summary>
        /// Set once in the constructor. It maps the element's RefSetCache to its reference, link or
        /// row count dictionary.
        /// </summary>
        private readonly Func<RefSetCache, Dictionary<Tuple<Table2, ObjectRunSpace>, Int32>> expressionPropertiesDictionaryPicker;
        private readonly FileSeekOrigin watchWindowObjectType;
        private readonly string name;

        public ObjectCountNode(ElementRunSpace @this, FileSeekOrigin watchWindowObjectType)
        {
            this.@this = @this;
            this.watchWindowObjectType = watchWindowObjectType;

            // Begin selects reference counts, Current selects link counts and End selects row
            // counts, each with a matching display name. Any other value throws, so a node exists
            // only in one of these three modes.
            switch (this.watchWindowObjectType)
            {
                case FileSeekOrigin.Begin:
                    expressionPropertiesDictionaryPicker = GetTableRefCounts;
                    name = LocalizedStrings.TableReferencesWatchNodeName();
                    break;
                case FileSeekOrigin.Current:
                    expressionPropertiesDictionaryPicker = GetTableLinkCounts;
                    name = LocalizedStrings.ExplicitSelectionsWatchNodeName();
                    break;
                case FileSeekOrigin.End:
                    expressionPropertiesDictionaryPicker = GetTableRowCounts;
                    name = LocalizedStrings.jt();
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The forced build runs in the constructor so the children exist at once. When the
            // element is non-null it also records the counter, so the next unforced call does
            // nothing until H() moves.
            UpdateValue(true);
        }

        public String Name => name;
        public String Tooltip => null;

        /// <summary>
        /// A BindingList, so bound views see the Clear and Add calls made during a rebuild.
        /// </summary>
        private readonly BindingList<IValueNode> items = new BindingList<IValueNode>();
        /// <summary>
        /// -1 means not built yet. Otherwise it holds the H() value of the element's time source at
        /// the last rebuild.
        /// </summary>
        private Int32 lastUpdateCount = -1;
        public IList<IValueNode> Children11 => items;

        String IValueNode.Value => Tooltip;
        IList<IValueNode> IValueNode.Items => Children11;
        String IValueNode.DisplayValue => Tooltip;
        IList<IValueNode> IValueNode.Children => Children11;

        private void buildItems(Boolean forceUpdate)
        {
            // With a null element nothing is built: items stays empty and lastUpdateCount stays
            // -1.
            if (this.@this != null)
                if (forceUpdate || lastUpdateCount != @this.GetTimeSource().H())
                {
                    var prevCount = items.Count;

                    // Each rebuild creates fresh ObjectCountItem instances instead of reconciling
                    // the old ones. UpdateValue reaches only the current set.
                    items.Clear();

                    if (expressionPropertiesDictionaryPicker != null)
                    {
                        var expressionPropertiesDictionary = expressionPropertiesDictionaryPicker(@this.TableRows);
                        if (expressionPropertiesDictionary != null)
                        {
                            foreach (var kvp in expressionPropertiesDictionary)
                            {
                                // The dictionary's count value is not used here. Each item looks
                                // up its own count again by the same key when it refreshes.
                                items.Add(new ObjectCountItem(kvp.Key.Item1, kvp.Key.Item2, @this, watchWindowObjectType));
                            }
                        }
                    }

                    // A change is signalled only when the number of children differs. For example,
                    // 3 children before and 4 after gives true, while the same count with
                    // different keys gives false. The first build, with lastUpdateCount at -1,
                    // gives false.
                    _hasChanged = lastUpdateCount != -1 && prevCount != this.items.Count;
                    lastUpdateCount = @this?.GetTimeSource().H() ?? -1;
                }
        }

        public ColumnKind Type => ColumnKind.Object;
        private Boolean _hasChanged;
        public Boolean ValueChanged => _hasChanged;

        /// <summary>
        /// Rebuilds first, which may replace the children, then passes the same flag to every
        /// current child. Newly created items get their first value here, because their constructor
        /// computes nothing.
        /// </summary>
        public void UpdateValue(Boolean forceUpdate)
        {
            buildItems(forceUpdate);
            foreach (var item in items)
            {
                item.UpdateValue(forceUpdate);
            }
        }

        /// <summary>
        /// A null cache yields null, which buildItems treats as having no children. The other two
        /// pickers behave the same way.
        /// </summary>
        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableRefCounts(RefSetCache refSet)
        {
            return refSet?.TableRefCounts();
        }

        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableLinkCounts(RefSetCache refSet)
        {
            return refSet?.TableLinkCounts();
        }

        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableRowCounts(RefSetCache refSet)
        {
            return refSet?.TableRowCounts();
        }
    }

    /// <summary>
    /// One row for a single table under an owner run space. Value is the count for the (table,
    /// owner) key as text, taken from the dictionary for the same mode as its parent. It is an
    /// empty string when the key is absent or the element is null.
    /// </summary>
    internal class ObjectCountItem:
        IValueNode,
        INotifyPropertyChanged
    {
        private readonly ObjectRunSpace tableOwnerRunSpace;
        private readonly FileSeekOrigin watchWindowObjectType;
        private readonly Table2 key;
        private readonly ElementRunSpace @this;
        /// <summary>
        /// Chosen by the same mode switch as ObjectCountNode, so parent and child read the same
        /// kind of count.
        /// </summary>
        private readonly Func<RefSetCache, Dictionary<Tuple<Table2, ObjectRunSpace>, Int32>> expressionPropertiesDictionaryPicker;

        public ObjectCountItem(Table2 key, ObjectRunSpace tableOwnerRunSpace, ElementRunSpace owner, FileSeekOrigin watchWindowObjectType)
        {
            this.key = key;
            this.tableOwnerRunSpace = tableOwnerRunSpace;
            this.@this = owner;
            this.watchWindowObjectType = watchWindowObjectType;
            switch (this.watchWindowObjectType)
            {
                case FileSeekOrigin.Begin:
                    expressionPropertiesDictionaryPicker = GetTableRefCounts;
                    break;
                case FileSeekOrigin.Current:
                    expressionPropertiesDictionaryPicker = GetTableLinkCounts;
                    break;
                case FileSeekOrigin.End:
                    expressionPropertiesDictionaryPicker = GetTableRowCounts;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gives the plain table name when there is no owner or the owner is the root. Otherwise it
        /// gives the owner's HierarchicalName, a dot and the table name, for example
        /// "Line1.Orders". The owner is cast to ElementRunSpace to call IsRoot.
        /// </summary>
        public String QualifiedName =>
            this.tableOwnerRunSpace == null || ((ElementRunSpace)this.tableOwnerRunSpace).IsRoot()
                ? key.Name
                : $"{tableOwnerRunSpace.HierarchicalName}.{key.Name}";

        String IValueNode.Name => QualifiedName;
        IList<IValueNode> IValueNode.Items => Children2;
        String IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Children => Children2;

        private Int32 lastUpdateCount = -1;

        private void updateValue(Boolean forceUpdate)
        {
            // Recomputes only when forced or when the element's H() has moved since the last
            // refresh.
            if (forceUpdate || lastUpdateCount != @this.GetTimeSource().H())
            {
                String result = String.Empty;

                try
                {
                    if (expressionPropertiesDictionaryPicker != null)
                    {
                        // The lookup builds a new Tuple from the stored key and owner. Tuple
                        // equality compares components with Equals, so it matches the dictionary
                        // key made from the same pair.
                        var resultdit = expressionPropertiesDictionaryPicker(@this?.TableRows);
                        if (@this != null && resultdit != null &&
                            resultdit.ContainsKey(new Tuple<Table2, ObjectRunSpace>(key, tableOwnerRunSpace)))
                        {
                            result = resultdit[new Tuple<Table2, ObjectRunSpace>(key, tableOwnerRunSpace)].ToString();
                        }
                    }
                }
                catch (DorvetecRuntimeException e)
                {
                    // Evaluation errors become the shown text instead of propagating. That text
                    // then takes part in change detection like any other value.
                    result = $"[Runtime Evaluation Error] Message: {e.Message}";
                }

                // Skipped on the first computation. Later it compares text, so "5" becoming "6"
                // sets true and unchanged text sets false.
                if (lastUpdateCount != -1)
                {
                    _hasChanged = result != _value;
                }

                _value = result;
                lastUpdateCount = @this?.GetTimeSource().H() ?? -1;
            }
        }

        private String _value;
        public String Value
        {
            get
            {
                // Reading Value refreshes when the counter has moved, so a view that polls gets
                // current counts without an explicit UpdateValue.
                updateValue(false);
                return _value;
            }
        }
        public IList<IValueNode> Children2 => null;
        public ColumnKind Type => ColumnKind.Object;
        private Boolean _hasChanged;
        public Boolean ValueChanged => _hasChanged;

        /// <summary>
        /// PropertyChanged for Value is raised even when nothing was recomputed. A handler that
        /// reads Value then calls updateValue(false), which does nothing unless H() moved in
        /// between.
        /// </summary>
        public void UpdateValue(Boolean forceUpdate)
        {
            updateValue(forceUpdate);
            OnPropertyChanged(nameof(this.Value));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Func<RefSetCache, Dictionary<Tuple<Table2, ObjectRunSpace>, Int32>> ReferenceCountsPicker => this.expressionPropertiesDictionaryPicker;
        
        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableRefCounts(RefSetCache refSet)
        {
            return refSet?.TableRefCounts();
        }

        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableLinkCounts(RefSetCache refSet)
        {
            return refSet?.TableLinkCounts();
        }

        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> GetTableRowCounts(RefSetCache refSet)
        {
            return refSet?.TableRowCounts();
        }
    }

    /// <summary>
    /// Lists one ItemDetailNode per function of the element's definition that has a return binding.
    /// The list is built on the first read of Tables and never rebuilt; later calls only refresh
    /// the existing nodes.
    /// </summary>
    internal class DataTableGroup : 
        IValueNode       
    {
        private readonly ElementRunSpace designTree;
        private readonly IUnitContext memberDefinitions;
        private List<IValueNode> items;

        public DataTableGroup(ElementRunSpace designTree, IUnitContext memberDefinitions)
        {
            this.designTree = designTree;
            this.memberDefinitions = memberDefinitions;
        }


        public String Name => LocalizedStrings.FunctionsWatchNodeName();
        public String Tooltip => null;

        String IValueNode.Value => Tooltip;
        IList<IValueNode> IValueNode.Items => Tables;
        String IValueNode.DisplayValue => Tooltip;
        IList<IValueNode> IValueNode.Children => Tables;

        public IList<IValueNode> Tables
        {
            get
            {
                if (items == null)
                {
                    items = new List<IValueNode>();
                    var obj = (ElementDefinitionBase) designTree.Definition.dVy;
                    foreach (var memberName in FunctionLookup.GetFunctionNames(obj, null, true, true, true, true, false, true))
                    {
                        var modelStateItem = FunctionLookup.GetFunctionInfo(obj, memberName);
                        var modelStateMember = modelStateItem.ReturnBinding;
                        // Functions without a ReturnBinding are skipped, so the list can be
                        // shorter than the set of names returned.
                        if (modelStateMember != null)
                        {
                            items.Add(new ItemDetailNode(memberName, modelStateMember, modelStateItem.Units, modelStateItem.HasUnits,
                                designTree,
                                memberDefinitions));
                        }
                    }
                }

                return items;
            }
        }

        public ColumnKind Type => ColumnKind.Model;
        public Boolean ValueChanged => false;

        public void UpdateValue(Boolean forceUpdate)
        {
            // Before Tables is first read, items is null and this does nothing.
            items?.ForEach(item => item.UpdateValue(forceUpdate));
        }
    }


    /// <summary>
    /// Shows the result of evaluating one function against the design tree, converted to display
    /// units when the function has a unit type. A stock-order or task result is expanded into
    /// PropertyNode children, and the node's own text becomes empty.
    /// </summary>
    internal class ItemDetailNode :
        IValueNode,
        INotifyPropertyChanged
    {
        private readonly String name;
        private readonly ExpressionGetter memberDefinition;
        private readonly ElementRunSpace designTree;
        private readonly UnitType unitType;
        private readonly Boolean isDynamicUnits;
        private readonly IUnitContext memberDefinitions;
        private readonly BindingList<IValueNode> items = new BindingList<IValueNode>();
        private String value;
        private Boolean hasChanged;
        /// <summary>
        /// Public fields that hold the order or task from the latest evaluation. Both are reset to
        /// null at the start of each refresh.
        /// </summary>
        public LotAllocation stockOrder;
        public Entity2 taskRecord;


        public ItemDetailNode(
            String name,
            ExpressionGetter memberDefinition,
            UnitType unitType,
            Boolean isDynamicUnits,
            ElementRunSpace designTree,
            IUnitContext memberDefinitions)
        {
            this.name = name;
            this.memberDefinition = memberDefinition;
            this.unitType = unitType;
            this.isDynamicUnits = isDynamicUnits;
            this.designTree = designTree;
            this.memberDefinitions = memberDefinitions;
        }

        public String Name => name;

        /// <summary>
        /// When the units are dynamic they are read from the design tree on every call, so a change
        /// to DynamicUnits shows on the next refresh.
        /// </summary>
        private UnitType theUnitType() => this.isDynamicUnits ? designTree.DynamicUnits : this.unitType;

        private Int32 lastUpdateCount = -1;
        private void updateValue(Boolean forceUpdate)
        {
            if (forceUpdate || lastUpdateCount != designTree.GetTimeSource().H())
            {
                var result = (String) null;
                this.stockOrder = null;
                this.taskRecord = null;
                try
                {
                    // Evaluates the function with a null argument. The result supplies both its
                    // reference type and its text.
                    var value = memberDefinition.Invoke(designTree, null);
                    if (value.ResultType == ExpressionResultType.StockReplenishmentOrderReference)
                    {
                        // stockOrder and taskRecord are cleared before each evaluation, so a node
                        // shows an order's or task's details only while the latest evaluation
                        // returns one.
                        stockOrder = value.GetStockOrder();
                    }
                    else if (value.ResultType == ExpressionResultType.TaskReference)
                    {
                        this.taskRecord = value.GetTask();
                    }

                    result = value.ToString();

                    // The raw value, cast to double, is treated as a base-unit amount and
                    // converted to the unit that memberDefinitions selects for this unit type. The
                    // label from UnitConverter.A is then appended after a space.
                    if (this.theUnitType() != UnitType.Unspecified)
                    {
                        var enumValue = memberDefinitions.GetUnitsFor(this.theUnitType());
                        result =
                            UnitConverter.ConvertFromBase(this.theUnitType(), enumValue,
                                (IUnitFilterSource) designTree.GetRunSpaceContext().GetUnitConversions(),
                                (double) value).ToString();
                        result += " " + UnitConverter.A(this.theUnitType(), enumValue);
                    }
                }
                catch (DorvetecRuntimeException)
                {
                    // Any unit conversion failure that throws DorvetecRuntimeException lands here as
                    // well, not only a failed evaluation.
                    result = "[Runtime Evaluation Error]";
                }

                // Compared before the order or task branch below blanks the text, so hasChanged is
                // based on the evaluated text, not on the stored empty string.
                if (lastUpdateCount != -1)
                {
                    this.hasChanged = result != this.value;
                }

                // The children are rebuilt on every refresh. They stay empty unless the latest
                // result referenced an order or a task.
                this.items.Clear();

                if (this.stockOrder != null)
                {
                    Add(this.stockOrder);
                    result = String.Empty; 
                }
                else if (this.taskRecord != null)
                {
                    Add(this.taskRecord);
                    result = String.Empty;
                }

                this.value = result;
                lastUpdateCount = designTree.GetTimeSource().H();
            }
        }

        /// <summary>
        /// Adds seven PropertyNode children that each read one field through a lambda. All of them
        /// are tied to the source inventory's time source, which is null when the order has no
        /// source. A missing product, source, target or site object gives empty text.
        /// </summary>
        private void Add(LotAllocation stockOrder)
        {
            if (stockOrder != null)
            {
                this.items.Add(new PropertyNode<LotAllocation>(stockOrder,
                    "Material", s => s.GetProduct()?.HierarchicalName.ToString() ?? String.Empty, stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(stockOrder,
                    "SourceInventory",
                    s => s.GetSource()?.HierarchicalName.ToString() ?? String.Empty,
                    stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(stockOrder,
                    "SourceSiteObject",
                    s => s.GetSource()?.aC().Hsx?.HierarchicalName.ToString() ?? String.Empty, stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(
                    stockOrder,
                    "DestinationInventory",
                    s => s.GetTarget()?.HierarchicalName.ToString() ?? String.Empty, stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(
                    stockOrder,
                    "DestinationSiteObject",
                    s => s.GetTarget()?.aC().Hsx?.HierarchicalName.ToString() ?? String.Empty,
                    stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(stockOrder,
                    "Quantity", s => s.GetQuantity().ToString() ?? String.Empty, stockOrder.GetSource()?.GetTimeSource()));
                this.items.Add(new PropertyNode<LotAllocation>(stockOrder,
                    "LotID", s => s.HTC.ToString() ?? String.Empty, stockOrder.GetSource()?.GetTimeSource()));
            }
        }

        /// <summary>
        /// seizedResources, startTime and currentTimeInProcess are computed once per refresh and
        /// captured by the lambdas. Those children therefore show values from this refresh, not
        /// from when they are read later.
        /// </summary>
        private void Add(Entity2 taskRecord)
        {
            if (taskRecord != null)
            {
                var seizedResources = taskRecord.A().GetOwnerObject().SeizeRecordsView;
                // The elapsed time is the time source's d() minus the task's J(). For example,
                // 10.5 - 8 becomes "2.5 Hours" below.
                var currentTimeInProcess = this.designTree.GetTimeSource().d() - taskRecord.J();
                var startTime = this.designTree.GetTimeSource().ToDateTime(taskRecord.J());
                this.items.Add(new PropertyNode<Entity2>(taskRecord,
                    "Name", s => s.c(), taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(taskRecord,
                    "ExecutionID", s => s.C().ToString(), taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(taskRecord,
                    "IDNumber",
                    s => s.B().ToString(), taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "SequenceNumber",
                    s => s.b().ToString(), taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "State",
                    s => s.a().ToString(), taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "TimeStarted",
                    s => startTime.ToString(),
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "TimeInProcess",
                    s => currentTimeInProcess.ToString()+ " Hours",
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "AssociatedObject",
                    s => s.A().B().Name,
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "PrimaryToken",
                    s => s.GetPrimaryToken().HierarchicalName,
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                // The view is captured here, but Count, FirstOrDefault and LastOrDefault run each
                // time a child evaluates its lambda.
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "SeizedResources.NumberItems",
                    s => seizedResources.Count().ToString(),
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "SeizedResources.FirstItem",
                    s => seizedResources?.FirstOrDefault()?.TargetResource().DisplayName??String.Empty,
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
                this.items.Add(new PropertyNode<Entity2>(
                    taskRecord,
                    "SeizedResources.LastItem",
                    s => seizedResources?.LastOrDefault()?.TargetResource().DisplayName??String.Empty,
                    taskRecord.A().GetTaskSequence().GetTimeSource()));
            }
        }

        /// <summary>
        /// Reading Value refreshes lazily, the same way as ObjectCountItem.
        /// </summary>
        public String Value
        {
            get
            {
                updateValue(false);
                return value;
            }
        }

        public IList<IValueNode> Details => this.items;
        IList<IValueNode> IValueNode.Items => Details;
        String IValueNode.DisplayValue => Value;
        IList<IValueNode> IValueNode.Children => Details;
        public ColumnKind Type => ColumnKind.Model;

        public Boolean ValueChanged => this.hasChanged;

        /// <summary>
        /// Always raises PropertyChanged for Value after the refresh. The handler's re-read finds
        /// the counter just stored and does not evaluate again.
        /// </summary>
        public void UpdateValue(Boolean forceUpdate)
        {
            updateValue(forceUpdate);
            OnPropertyChanged(nameof(Value));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(String name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Summarises the element's interface process flows. Its value is the sum of TokenCount, and
    /// its children are one ConnectorItem per non-null ProcessFlow, built once on the first read of
    /// Items.
    /// </summary>
    internal class CountSummaryNode :
        IValueNode,
        INotifyPropertyChanged
    {
        private readonly ObjectRunSpace runspace;
        private List<IValueNode> items;

        public CountSummaryNode(ObjectRunSpace runspace)
        {
            this.runspace = runspace;
        }

        public String Name => LocalizedStrings.jU();
        public String TotalCount
        {
            get
            {
                int total = 0;
                // Recomputed on every read with no caching, and null entries are skipped. For
                // example, counts of 3, null and 4 give a total of 7, formatted with the localized
                // pattern.
                foreach (ProcessFlow obj in runspace.InterfaceProcessRunSpaces)
                {
                    if (obj != null)
                    {
                        total += obj.TokenCount;
                    }
                }
                return String.Format(LocalizedStrings.WatchViewProcessesNodeValue(), total);
            }
        }

        String IValueNode.Value => TotalCount;
        String IValueNode.DisplayValue => TotalCount;
        IList<IValueNode> IValueNode.Children => Items;

        public IList<IValueNode> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<IValueNode>();
                    foreach (ProcessFlow obj in runspace.InterfaceProcessRunSpaces)
                    {
                        if (obj != null)
                        {
                            items.Add(new ConnectorItem(obj));
                        }
                    }
                }

                return items;
            }
        }

        public ColumnKind Type => ColumnKind.Group;
        public Boolean ValueChanged => false;

        public void UpdateValue(Boolean forceUpdate)
        {
            // Because the total is not cached, raising PropertyChanged makes bound views re-read a
            // fresh sum. Children are refreshed only after Items has been read at least once.
            items?.ForEach(item => item.UpdateValue(forceUpdate));
            OnPropertyChanged(nameof(IValueNode.Value));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(String name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Shows the token's parent link as a single ConnectorItem child, or no child when there is no
    /// parent link. Its own value is an empty string.
    /// </summary>
    internal class ResourceNode : 
        IValueNode
    {
        private readonly TokenRunSpace designTree;
        private readonly BindingList<IValueNode> items = new BindingList<IValueNode>();

        public ResourceNode(TokenRunSpace designTree)
        {
            this.designTree = designTree;
        }

        public String Name => LocalizedStrings.AssociatedObjectWatchNodeName();

        public String Tooltip => String.Empty;

        String IValueNode.Value => Tooltip;
        IList<IValueNode> IValueNode.Items => Children3;
        String IValueNode.DisplayValue => Tooltip;
        IList<IValueNode> IValueNode.Children => Children3;

        private Int32 lastUpdateCount = -1;
        private void buildItems(Boolean forceUpdate)
        {
            // Unlike the other nodes, this records the counter before rebuilding. It has no
            // changed flag to compute.
            if (forceUpdate || lastUpdateCount != designTree.GetTimeSource().H())
            {
                lastUpdateCount = designTree.GetTimeSource().H();
                items.Clear();

                if (designTree.ParentLink != null)
                {
                    items.Add(new ConnectorItem(designTree.ParentLink));
                }
            }
        }

        public IList<IValueNode> Children3
        {
            get
            {
                // Reading the children triggers an unforced rebuild, so the list follows
                // ParentLink whenever the counter has moved.
                buildItems(false);
                return items;
            }
        }

        public ColumnKind Type => ColumnKind.Object;
        public Boolean ValueChanged => false;

        public void UpdateValue(Boolean forceUpdate)
        {
            buildItems(forceUpdate);
            foreach (var item in items)
            {
                item.UpdateValue(forceUpdate);
            }
        }
    }
}
