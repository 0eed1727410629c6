/*
 * Builds the expandable rows of a watch tree for a run space. TreeItemBase supplies a row's title,
 * value, column kind and lazily built child rows, and SubModelItem expands a reference state into
 * the object it refers to. Subclasses supply the element and the current run space. Reading
 * Children10, through the IValueNode Items or Children members, compares that run space by
 * reference with the last one seen and rebuilds the child list only when it differs. BuildChildren
 * picks a layout by run space type and wraps states, functions, sub-objects, nodes and expression
 * results in node types, and UpdateValue walks the built children so values refresh without
 * rebuilding rows.
 */
using AgentModel;
using AgentStatistics;
using App.Collections;
using App.Containers;
using App.Elements;
using App.Elements2;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.Support;
using App.ViewStates;
using Constraints;
using Editing;
using Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using App.Support2;

namespace App.Commands.Tables;

internal abstract class TreeItemBase : IValueNode, INotifyPropertyChanged
{
	/// <summary>
	/// Holds the LINQ delegates that BuildChildren uses. Each delegate is stored in a static field
	/// on first use and reused afterwards, so grouping run spaces does not create new delegates on
	/// every rebuild; all of them point at methods of the single Instance.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly DelegateCache Instance = new DelegateCache();

		public static Func<ElementRunSpace, bool> runSpaceFilter;

		public static Func<ElementRunSpace, IValueNode> runSpaceSelector;

		public static Func<ObjectRunSpace, bool> subItemFilter;

		public static Func<ObjectRunSpace, IValueNode> subItemSelector;

		public static Func<ObjectRunSpace, string> subItemKeySelector;

		public static Func<TransferNode, bool> valueFilter;

		public static Func<TransferNode, IValueNode> valueSelector;

		public static Func<TransferNode, string> valueKeySelector;

		public static Func<IValueNode, ColumnKind> typeKeySelector;

		public static Func<IGrouping<ColumnKind, IValueNode>, IValueNode> typeGroupSelector;

		public static Func<IGrouping<string, ObjectRunSpace>, IValueNode> subItemGroupSelector;

		public static Func<IGrouping<string, TransferNode>, IValueNode> valueGroupSelector;

		internal bool IsRunSpaceVisible(ElementRunSpace runSpace)
		{
			return runSpace.Definition.IsPublic();
		}

		internal IValueNode WrapRunSpace(ElementRunSpace runSpace)
		{
			return new ConnectorItem(runSpace);
		}

		internal ColumnKind GetItemType(IValueNode item)
		{
			return item.Type;
		}

		internal IValueNode CreateSubItemGroup(IGrouping<ColumnKind, IValueNode> group)
		{
			// Groups keyed UserDefined get the localized unknown-group title; every other kind
			// gets a null title.
			return new GroupNode(Enumerable.ToList(group), group.Key == ColumnKind.UserDefined ? LocalizedStrings.WatchGroupUnknownTitle() : null);
		}

		internal bool IsSubItemVisible(ObjectRunSpace runSpace)
		{
			return runSpace.Definition.IsPublic();
		}

		internal string GetSubItemKey(ObjectRunSpace runSpace)
		{
			return runSpace.Definition.ParentName;
		}

		internal IValueNode CreateSubItemGroup(IGrouping<string, ObjectRunSpace> group)
		{
			// The group key, the definition's ParentName, becomes the group title, and each
			// visible child run space in it is wrapped as a ConnectorItem.
			return new GroupNode(Enumerable.ToList(Enumerable.Select(group, subItemSelector ?? (subItemSelector = Instance.WrapSubItem))), group.Key);
		}

		internal IValueNode WrapSubItem(ObjectRunSpace runSpace)
		{
			return new ConnectorItem(runSpace);
		}

		internal bool IsValueVisible(TransferNode node)
		{
			return node.Definition.IsPublic();
		}

		internal string GetValueKey(TransferNode node)
		{
			return node.Definition.ParentName;
		}

		internal IValueNode CreateSubItemGroup(IGrouping<string, TransferNode> group)
		{
			// Same shape as the ObjectRunSpace overload, for transfer nodes: the key becomes the
			// title and each node is wrapped as a ConnectorItem.
			return new GroupNode(Enumerable.ToList(Enumerable.Select(group, valueSelector ?? (valueSelector = Instance.WrapValue))), group.Key);
		}

		internal IValueNode WrapValue(TransferNode node)
		{
			return new ConnectorItem(node);
		}
	}

	/// <summary>
	/// Built child rows, kept as the same BindingList instance across rebuilds, so a bound view
	/// sees Clear and Add notifications instead of a new list.
	/// </summary>
	private readonly BindingList<IValueNode> children = new BindingList<IValueNode>();

	private readonly IUnitContext unitContext;

	/// <summary>
	/// Run space the children were last built for; Children10 compares it by reference to decide
	/// whether to rebuild.
	/// </summary>
	private ElementRunSpace lastRunSpace;

	public event PropertyChangedEventHandler PropertyChanged;

	public abstract string Title { get; }

	string IValueNode.Name => Title;

	/// <summary>
	/// Null when the subclass reports no current run space; otherwise the run space's own ToString
	/// text.
	/// </summary>
	public virtual string Value => GetRunSpace()?.ToString();

	/// <summary>
	/// When true, UpdateValue skips the Value change notification, so the base row never raises it
	/// unless a subclass returns false.
	/// </summary>
	protected virtual bool HasEmptyValue => true;

	/// <summary>
	/// Checked in order: no element gives UserDefined, an AttachedObjectType gives Object, and
	/// otherwise the icon index is mapped. For example, a Timer icon gives ColumnKind.Timer, and an
	/// icon the mapper returns null for falls back to UserDefined.
	/// </summary>
	public virtual ColumnKind Type
	{
		get
		{
			Element instance = GetInstance();
			if (instance == null)
			{
				return ColumnKind.UserDefined;
			}

			if (instance is AttachedObjectType)
			{
				return ColumnKind.Object;
			}

			if (ElementIconMapper.MapIconIndex((Dorvetec.ElementIconIndex)instance.IconIndex) is ColumnKind value)
			{
				return value;
			}

			return ColumnKind.UserDefined;
		}
	}

	public virtual bool ValueChanged => false;

	public TreeItemBase(IUnitContext unitContext)
	{
		this.unitContext = unitContext;
	}

	protected abstract Element GetInstance();

	protected abstract ElementRunSpace GetRunSpace();

	protected void ClearChildren()
	{
		children.Clear();
	}

	/// <summary>
	/// A null run space leaves the list empty. A static agent-population parent gets either its
	/// members or its function values and returns before the general layout. Any other run space
	/// gets, in this order, state rows, a data table group, a root node, an item group, a count
	/// summary, grouped elements, grouped sub-objects and nodes, expression results, then the
	/// subclass hook.
	/// </summary>
	protected void BuildChildren(ElementRunSpace runSpace)
	{
		if (runSpace == null)
		{
			children.Clear();
			return;
		}

		children.Clear();
		Agent2 agent = runSpace as Agent2;
		// A population parent whose GetHierarchicalDisplayName is not empty lists one
		// ConnectorItem per Agent2 the enumerator yields, and nothing else.
		if (agent != null && agent.IsAgentPopulationStaticParent && !agent.GetHierarchicalDisplayName().IsEmpty())
		{
			using (ReadOnlyList<Agent2>.ItemEnumerator enumerator = agent.GetHierarchicalDisplayName().Cjv.A())
			{
				while (enumerator.MoveNext())
				{
					Agent2 member = enumerator.Hyi;
					children.Add((IValueNode)new ConnectorItem(member));
				}
			}
			return;
		}

		// A population parent with an empty GetHierarchicalDisplayName instead gets one
		// ItemDetailNode per definition function name that has a ReturnBinding. Names without one
		// are skipped, and a null list or missing element adds nothing.
		if (agent != null && agent.IsAgentPopulationStaticParent)
		{
			Element instance = GetInstance();
			if (instance != null)
			{
				ElementDefinitionBase definition = (ElementDefinitionBase)(object)instance.definition;
				List<string> list = FunctionLookup.GetFunctionNames(definition, null, false, true, true, true, false, true);
				if (list != null)
				{
					foreach (string item in list)
					{
						FunctionInfo info = FunctionLookup.GetFunctionInfo(definition, item);
						ExpressionGetter getter = info.ReturnBinding;
						if (getter != null)
						{
							children.Add((IValueNode)new ItemDetailNode(item, getter, info.Units, info.HasUnits, runSpace, unitContext));
						}
					}
				}
			}
		}
		else
		{
			foreach (StateRunSpace state in runSpace.StateRunSpaces)
			{
				// States whose dYS.bi() is true get no row.
				if (state.GetElementState().dYS.bi())
				{
					continue;
				}

				// Each remaining state gets exactly one row, chosen by its runtime type in this
				// order; anything not matched falls through to a plain ValueNode.
				Entity2 entity = state as Entity2;
				if (entity != null)
				{
					children.Add((IValueNode)new ResultCollectionNode(entity, unitContext));
					continue;
				}

				DelayState delayState = state as DelayState;
				if (delayState != null)
				{
					children.Add((IValueNode)new SubModelItem(delayState, unitContext));
					continue;
				}

				ReferenceItem reference = state as ReferenceItem;
				if (reference != null)
				{
					children.Add((IValueNode)new ObjectNode(reference));
					continue;
				}

				children.Add((IValueNode)new ValueNode(state, unitContext));
			}

			Element instance2 = GetInstance();
			if (instance2 != null)
			{
				// Same lookup as above but with the first flag true; any name returned adds a
				// single DataTableGroup rather than a row per function.
				List<string> list2 = FunctionLookup.GetFunctionNames((ElementDefinitionBase)(object)instance2.definition, null, true, true, true, true, false, true);
				if (list2 != null && list2.Count > 0)
				{
					children.Add((IValueNode)new DataTableGroup(runSpace, unitContext));
				}
			}

			if (instance2 != null && instance2.definition is FacilityModel facility)
			{
				ChildQuery childQuery = facility.GetChildQueries();
				if (childQuery != null && childQuery.Count > 0)
				{
					// The cast assumes the run space of a facility-model element is an
					// ObjectRunSpace; any other type throws InvalidCastException here.
					children.Add((IValueNode)new RootNode((ObjectRunSpace)(object)runSpace, unitContext));
				}
			}

			if (runSpace?.GetTableRowReferences() != null)
			{
				children.Add((IValueNode)new ItemGroupNode(runSpace));
			}

			ObjectRunSpace objectRunSpace = runSpace as ObjectRunSpace;
			if (objectRunSpace != null && objectRunSpace.InterfaceProcessRunSpaces != null)
			{
				children.Add((IValueNode)new CountSummaryNode(objectRunSpace));
			}

			if (objectRunSpace != null && objectRunSpace.ElementRunSpaces != null)
			{
				// Visible element run spaces are wrapped as ConnectorItem, grouped by Type, and
				// each type becomes a GroupNode. For example, two Timer rows and one Station row
				// become two groups. All groups go under one UserDefined GroupNode, which is added
				// only if some run space was visible.
				List<IValueNode> list3 = Enumerable.ToList(Enumerable.Select(Enumerable.GroupBy(Enumerable.Select(Enumerable.Where((IEnumerable<ElementRunSpace>)objectRunSpace.ElementRunSpaces, DelegateCache.runSpaceFilter ?? (DelegateCache.runSpaceFilter = DelegateCache.Instance.IsRunSpaceVisible)), DelegateCache.runSpaceSelector ?? (DelegateCache.runSpaceSelector = DelegateCache.Instance.WrapRunSpace)), DelegateCache.typeKeySelector ?? (DelegateCache.typeKeySelector = DelegateCache.Instance.GetItemType)), DelegateCache.typeGroupSelector ?? (DelegateCache.typeGroupSelector = DelegateCache.Instance.CreateSubItemGroup)));
				if (list3.Count > 0)
				{
					children.Add((IValueNode)new GroupNode(ColumnKind.UserDefined, list3, null));
				}
			}

			if (objectRunSpace != null)
			{
				List<IValueNode> list4 = new List<IValueNode>();
				if (objectRunSpace.ChildRunSpaces != null)
				{
					ObjectRunSpace[] childRunSpaces = objectRunSpace.ChildRunSpaces;
					// Visible child objects are grouped by their definition's ParentName, giving
					// one GroupNode per parent name.
					List<IValueNode> obj2 = ((childRunSpaces != null) ? Enumerable.ToList(Enumerable.Select(Enumerable.GroupBy(Enumerable.Where((IEnumerable<ObjectRunSpace>)childRunSpaces, DelegateCache.subItemFilter ?? (DelegateCache.subItemFilter = DelegateCache.Instance.IsSubItemVisible)), DelegateCache.subItemKeySelector ?? (DelegateCache.subItemKeySelector = DelegateCache.Instance.GetSubItemKey)), DelegateCache.subItemGroupSelector ?? (DelegateCache.subItemGroupSelector = DelegateCache.Instance.CreateSubItemGroup))) : null);
					list4 = obj2;
				}

				List<IValueNode> list5 = new List<IValueNode>();
				if (objectRunSpace.NodeRunSpaces != null)
				{
					TransferNode[] nodeRunSpaces = objectRunSpace.NodeRunSpaces;
					List<IValueNode> obj3 = ((nodeRunSpaces != null) ? Enumerable.ToList(Enumerable.Select(Enumerable.GroupBy(Enumerable.Where((IEnumerable<TransferNode>)nodeRunSpaces, DelegateCache.valueFilter ?? (DelegateCache.valueFilter = DelegateCache.Instance.IsValueVisible)), DelegateCache.valueKeySelector ?? (DelegateCache.valueKeySelector = DelegateCache.Instance.GetValueKey)), DelegateCache.valueGroupSelector ?? (DelegateCache.valueGroupSelector = DelegateCache.Instance.CreateSubItemGroup))) : null);
					list5 = obj3;
				}

				// Node groups are appended after the child-object groups so both share one Object
				// GroupNode. For example, two child groups and one node group give a single Object
				// row with three group entries.
				if (list5?.Count > 0)
				{
					list4?.AddRange((IEnumerable<IValueNode>)list5);
				}

				if (list4?.Count > 0)
				{
					children.Add((IValueNode)new GroupNode(ColumnKind.Object, list4, null));
				}
			}

			if (runSpace != null)
			{
				// Only expression providers whose IsValid accepts this run space add a row.
				foreach (IExpressionItem item3 in ((ElementDefinitionBase)(object)runSpace.Definition.definition).GetExpressionResultProviders())
				{
					if (item3.IsValid(runSpace))
					{
						children.Add((IValueNode)new ExpressionViewModel(runSpace, item3));
					}
				}
			}

			// Called last, so rows a subclass adds always follow the built-in ones.
			AddAdditionalSubItems(children, runSpace);
		}
	}

	string IValueNode.DisplayValue => Value;
	IList<IValueNode> IValueNode.Items => Children10;
	IList<IValueNode> IValueNode.Children => Children10;

	/// <summary>
	/// The first read builds the rows, and so does any read after GetRunSpace returns a different
	/// object. While the same run space comes back, the cached rows are returned unchanged. If the
	/// first read gets null, nothing is built and the list stays empty.
	/// </summary>
	public IList<IValueNode> Children10
	{
		get
		{
			ElementRunSpace runSpace = GetRunSpace();
			if ((object)lastRunSpace != runSpace)
			{
				lastRunSpace = runSpace;
				BuildChildren(runSpace);
			}

			return children;
		}
	}

	protected virtual void AddAdditionalSubItems(BindingList<IValueNode> items, ElementRunSpace runSpace)
	{
	}

	/// <summary>
	/// Only rows already built are refreshed; reading Children10 is what builds them, and this loop
	/// does not call it.
	/// </summary>
	public virtual void UpdateValue(bool force)
	{
		if (children != null)
		{
			foreach (IValueNode item in (Collection<IValueNode>)children)
			{
				item.UpdateValue(force);
			}
		}

		if (!HasEmptyValue)
		{
			RaisePropertyChanged("Value");
		}
	}

	protected void RaisePropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

/// <summary>
/// Watch-tree row for an object reference state: it shows the state's value as its other states
/// do, and a scalar reference expands into the object it refers to (one row for that object, as
/// the tree shows objects), rebuilt when the state refers to another object. An array of
/// references expands into its entries as other array states do.
/// </summary>
internal class SubModelItem : ValueNode
{
	private readonly DelayState reference;
	private ElementRunSpace shownElement;
	/// <summary>
	/// Rows for shownElement; null until the first read, then rebuilt whenever the reference target
	/// changes.
	/// </summary>
	private List<IValueNode> referencedItems;

	public SubModelItem(DelayState reference, IUnitContext runner)
		: base(reference, runner)
	{
		this.reference = reference;
	}

	public override IList<IValueNode> SubItems2
	{
		get
		{
			// When dYS.bo() is above zero, expansion is left to ValueNode.
			if (reference.GetElementState().dYS.bo() > 0U)
			{
				return base.SubItems2;
			}
			ElementRunSpace current = reference.GetReference();
			// Rebuilt on first read and whenever GetReference returns a different object by
			// reference; a null target yields an empty list rather than null.
			if (referencedItems == null || !ReferenceEquals(current, shownElement))
			{
				shownElement = current;
				referencedItems = new List<IValueNode>();
				if (current != null)
				{
					referencedItems.Add(new ConnectorItem(current));
				}
			}
			return referencedItems;
		}
	}
}
