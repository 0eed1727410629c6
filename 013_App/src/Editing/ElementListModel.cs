/*
 * Keeps the list of watched rows: element and connector rows are added or removed on request, plus
 * a lazily made root row for the current run. Rows live in a TrackedItemList that counts
 * ConnectorItem rows; while at least one exists, OnModelChanged stays subscribed to the facility
 * model and removes the row of each reported agent. Reports from other threads are queued and
 * posted to the constructing thread's SynchronizationContext. Facility-model removal events and
 * run resets also remove rows, and SelectPath raises PathChanged with a root-to-process path for
 * the view to select.
 */
using AgentModel;
using App.Commands.Tables;
using App.Elements;
using App.Elements2;
using App.Facility;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Editing;

internal partial class ElementListModel
{
	public class PathEventArgs : EventArgs
	{
		private List<IValueNode> path;

		public List<IValueNode> GetPath()
		{
			return path;
		}

		public PathEventArgs(List<IValueNode> path)
		{
			this.path = path;
		}
	}

	/// <summary>
	/// Turns ConnectorItem inserts and removals into SuspendUpdates and ResumeUpdates calls, so the
	/// subscription count follows the number of connector rows inserted and removed.
	/// </summary>
	private class TrackedItemList : BindingList<IValueNode>
	{
		private readonly ElementListModel owner;

		public TrackedItemList(ElementListModel owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, IValueNode item)
		{
			base.InsertItem(index, item);
			if (item is ConnectorItem)
			{
				owner.SuspendUpdates();
			}
		}

		protected override void RemoveItem(int index)
		{
			// Read before base.RemoveItem, because afterwards the index no longer refers to this
			// row.
			IValueNode item = base[index];
			base.RemoveItem(index);
			if (item is ConnectorItem)
			{
				owner.ResumeUpdates();
			}
		}
	}

	/// <summary>
	/// Captures the process for SelectPath's lookup; a row matches when its Name equals the process
	/// name.
	/// </summary>
	private sealed class NameFilter
	{
		public ProcessElement target;

		internal bool MatchesName(IValueNode node)
		{
			return node.Name == target.Name;
		}
	}

	private sealed class ElementFilter
	{
		public Element element;

		internal bool MatchesElement(ElementItem item)
		{
			// Reference identity, so a different Element object with equal data does not match.
			return (object)item.GetElement() == element;
		}
	}

	private sealed class ElementKeyFilter
	{
		public Element element;

		internal bool MatchesElementKey(ElementItem item)
		{
			return (object)item.GetElement() == element;
		}
	}

	private sealed class ConnectorFilter
	{
		public Agent2 connector;

		internal bool MatchesConnector(ConnectorItem item)
		{
			// Compares item.e() with the connector by reference.
			return (object)item.e() == connector;
		}
	}

	private sealed class ConnectorKeyFilter
	{
		public Agent2 connector;

		internal bool MatchesConnectorKey(ConnectorItem item)
		{
			return (object)item.e() == connector;
		}
	}

	/// <summary>
	/// Context captured in the constructor; when it is null, every model-change report is handled
	/// inline.
	/// </summary>
	private readonly SynchronizationContext syncContext;

	private readonly ExperimentRunner runner;

	private readonly ProjectController controller;

	private readonly BindingList<IValueNode> items;

	/// <summary>
	/// The root row, made on first use.
	/// </summary>
	private ModelRootItem rootItem;

	/// <summary>
	/// Agents reported from another thread, waiting for removal on the captured context. Access is
	/// guarded by locking this list, which also covers postPending.
	/// </summary>
	private readonly List<Agent2> pendingConnectors = new List<Agent2>();

	/// <summary>
	/// ConnectorItem rows inserted minus removed; OnModelChanged stays subscribed while this is
	/// above zero.
	/// </summary>
	private int suspendCount;

	/// <summary>
	/// True while a post to the context is outstanding, so a burst of reports posts only once.
	/// </summary>
	private bool postPending;

	public event EventHandler<PathEventArgs> PathChanged;

	public event Action Refreshed;

	/// <summary>
	/// Reads SynchronizationContext.Current, so cross-thread reports are marshalled back only if
	/// this is constructed on the thread that owns the bound rows.
	/// </summary>
	public ElementListModel(ProjectController controller, ExperimentRunner runner)
	{
		this.runner = runner;
		this.controller = controller;
		syncContext = SynchronizationContext.Current;
		runner.AddRunReset(new EventHandler(OnReset));
		runner.GetFacilityModel().AddConnectorRemoved(new EventHandler<FacilityModel.CommitArgs>(OnCommitted));
		runner.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(OnRecordRemoved));
		runner.AddCompleted(new Action(RaiseRefreshed));
		items = new TrackedItemList(this);
	}

	public ExperimentRunner GetModel()
	{
		return runner;
	}

	public ProjectController GetSession()
	{
		return controller;
	}

	public BindingList<IValueNode> Items => items;

	/// <summary>
	/// The watch list's rows (Items), under the name the watch view reads them by.
	/// </summary>
	public BindingList<IValueNode> Hub => items;

	public bool IsDisabled()
	{
		return runner.GetAutoRun();
	}

	/// <summary>
	/// Null while the runner is in auto-run; otherwise made on first read and reused after that.
	/// </summary>
	public IValueNode RootItem
	{
		get
		{
			if (runner.GetAutoRun())
			{
				return null;
			}
			return rootItem ?? (rootItem = new ModelRootItem(runner));
		}
	}

	public bool IsModelRoot(IValueNode item)
	{
		return item is ModelRootItem;
	}

	public bool IsChildItem(IValueNode item)
	{
		// The root row is excluded first; after that, only element and connector rows count as
		// children.
		return !(item is ModelRootItem) && (item is ElementItem || item is ConnectorItem);
	}

	public void SelectProcess(ProcessElement process) => SelectPath(process);

	/// <summary>
	/// PathChanged is raised only when all three steps are found: the root row, its first
	/// CountSummaryNode child, and the first entry under it whose Name equals the process name. A
	/// missing summary node, for example, raises nothing. Reading RootItem.Children may build the
	/// root's rows.
	/// </summary>
	public void SelectPath(ProcessElement process)
	{
		NameFilter nameFilter = new NameFilter();
		nameFilter.target = process;

		if (RootItem != null)
		{
			List<IValueNode> list = new List<IValueNode>();
			list.Add(RootItem);
			CountSummaryNode summaryNode = RootItem?.Children?.OfType<CountSummaryNode>()?.FirstOrDefault();
			if (summaryNode != null)
			{
				list.Add((IValueNode)summaryNode);
				IValueNode match = summaryNode?.Items?.FirstOrDefault(nameFilter.MatchesName);
				if (match != null)
				{
					list.Add(match);
					PathChanged?.Invoke(this, new PathEventArgs(list));
				}
			}
		}
	}

	private void RaiseRefreshed()
	{
		Refreshed?.Invoke();
	}

	/// <summary>
	/// Linear scan that returns the first row of type T accepted by match, or null.
	/// </summary>
	private T FindItem<T>(Predicate<T> match) where T : class, IValueNode
	{
		for (int i = 0; i < ((Collection<IValueNode>)items).Count; i++)
		{
			T val = ((Collection<IValueNode>)items)[i] as T;
			if (val != null && match(val))
			{
				return val;
			}
		}

		return default(T);
	}

	/// <summary>
	/// Removes only the first match; the break stops the loop before it reads a shifted index.
	/// </summary>
	private void RemoveFirstItem<T>(Predicate<T> match) where T : class, IValueNode
	{
		for (int i = 0; i < ((Collection<IValueNode>)items).Count; i++)
		{
			T val = ((Collection<IValueNode>)items)[i] as T;
			if (val != null && match(val))
			{
				((Collection<IValueNode>)items).RemoveAt(i);
				break;
			}
		}
	}

	private void AddTracked(Element element)
	{
		// No rows are added in auto-run, and an element already listed is not added twice.
		if (!runner.GetAutoRun() && !ContainsElement(element))
		{
			items.Add((IValueNode)new ElementItem(element, this));
		}
	}

	private void RemoveTracked(Element element)
	{
		ElementFilter elementFilter = new ElementFilter();
		elementFilter.element = element;
		RemoveFirstItem<ElementItem>(elementFilter.MatchesElement);
	}

	public bool ContainsElement(Element element)
	{
		ElementKeyFilter elementKeyFilter = new ElementKeyFilter();
		elementKeyFilter.element = element;
		return FindItem<ElementItem>(elementKeyFilter.MatchesElementKey) != null;
	}

	public void SetElement(Element element, bool add)
	{
		if (add)
		{
			AddTracked(element);
		}
		else
		{
			RemoveTracked(element);
		}
	}

	private void OnCommitted(object sender, FacilityModel.CommitArgs args)
	{
		RemoveTracked(args.Instance());
	}

	private void OnRecordRemoved(object sender, FacilityModel.DataRecordEventArgs args)
	{
		// Assumes the changed record's Object() is an Element; the cast throws otherwise.
		RemoveTracked((Element)((FacilityModel.ChangeArgs)(object)args).Object());
	}

	private void AddTracked(Agent2 connector)
	{
		if (!runner.GetAutoRun() && !ContainsConnector(connector))
		{
			items.Add((IValueNode)new ConnectorItem(connector));
		}
	}

	private void RemoveTracked(Agent2 connector)
	{
		ConnectorFilter connectorFilter = new ConnectorFilter();
		connectorFilter.connector = connector;
		RemoveFirstItem<ConnectorItem>(connectorFilter.MatchesConnector);
	}

	public bool ContainsConnector(Agent2 connector)
	{
		ConnectorKeyFilter connectorKeyFilter = new ConnectorKeyFilter();
		connectorKeyFilter.connector = connector;
		return FindItem<ConnectorItem>(connectorKeyFilter.MatchesConnectorKey) != null;
	}

	public void SetConnector(Agent2 connector, bool add)
	{
		if (add)
		{
			AddTracked(connector);
		}
		else
		{
			RemoveTracked(connector);
		}
	}

	/// <summary>
	/// The first call subscribes OnModelChanged; later calls only raise the count.
	/// </summary>
	protected void SuspendUpdates()
	{
		if (suspendCount == 0)
		{
			runner.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.ModelChangedArgs>(OnModelChanged));
		}
		suspendCount++;
	}

	protected void ResumeUpdates()
	{
		suspendCount--;
		if (suspendCount == 0)
		{
			// Removing with a new delegate works because delegates with the same target and method
			// compare equal.
			runner.GetFacilityModel().RemoveChangedHandler(new EventHandler<FacilityModel.ModelChangedArgs>(OnModelChanged));
		}
	}

	private void ClearConnectors()
	{
		// Walks from the end so each removal does not shift the rows still to visit. Each removal
		// goes through TrackedItemList.RemoveItem and lowers suspendCount.
		for (int num = ((Collection<IValueNode>)items).Count - 1; num >= 0; num--)
		{
			if (((Collection<IValueNode>)items)[num] is ConnectorItem)
			{
				((Collection<IValueNode>)items).RemoveAt(num);
			}
		}
	}

	private void OnModelChanged(object sender, FacilityModel.ModelChangedArgs args)
	{
		// On the captured thread, or with no context, the row is removed at once; otherwise the
		// agent is queued, with at most one post outstanding.
		if (syncContext == null || syncContext == SynchronizationContext.Current)
		{
			RemoveTracked(args.Agent());
			return;
		}
		lock (pendingConnectors)
		{
			pendingConnectors.Add(args.Agent());
			if (!postPending)
			{
				postPending = true;
				syncContext.Post(OnPosted, null);
			}
		}
	}

	/// <summary>
	/// Takes and clears the queue under the lock, then removes rows outside it. Because postPending
	/// is reset inside the lock, reports that arrive during removal start a new post.
	/// </summary>
	private void FlushPendingConnectors()
	{
		Agent2[] snapshot;
		lock (pendingConnectors)
		{
			postPending = false;
			snapshot = pendingConnectors.ToArray();
			pendingConnectors.Clear();
		}
		foreach (Agent2 item in snapshot)
		{
			RemoveTracked(item);
		}
	}

	private void OnReset(object sender, EventArgs args)
	{
		// A reset drops all connector rows and leaves element rows in place.
		ClearConnectors();
	}

	private void OnPosted(object state)
	{
		FlushPendingConnectors();
	}
}

/// <summary>
/// A watch-list row for one element of the model that the list tracks: its title is the element's
/// name, its value and children come from the element's run space in the run under way.
/// </summary>
internal class ElementItem : TreeItemBase
{
	private readonly Element element;

	private readonly ElementListModel owner;

	public ElementItem(Element element, ElementListModel owner)
		: base(owner.GetModel())
	{
		this.element = element;
		this.owner = owner;
	}

	public override string Title => element.Name;

	/// <summary>
	/// The element this row shows.
	/// </summary>
	public Element GetElement()
	{
		return element;
	}

	protected override Element GetInstance()
	{
		return element;
	}

	/// <summary>
	/// The element's run space under the run's root; null while no run is under way.
	/// </summary>
	protected override ElementRunSpace GetRunSpace()
	{
		var run = owner.GetModel().ActiveModel;
		// Looked up from the run's root on every call, so Children10 compares whatever run space
		// the current run yields now.
		return run == null ? null : element.GetRunSpace(run.GetRootRunSpace());
	}
}

/// <summary>
/// The root row of the watch list: the model's root run space in the run under way, its title
/// the root's name; its children are the root's states and objects.
/// </summary>
internal class ModelRootItem : TreeItemBase
{
	private readonly ExperimentRunner runner;

	public ModelRootItem(ExperimentRunner runner)
		: base(runner)
	{
		this.runner = runner;
	}

	public override string Title => GetRunSpace()?.Name;

	protected override Element GetInstance()
	{
		// The root run space's Definition serves as the element, so Type and the function lookups
		// follow the root's definition.
		return GetRunSpace()?.Definition;
	}

	/// <summary>
	/// The run's root run space; null while no run is under way.
	/// </summary>
	protected override ElementRunSpace GetRunSpace()
	{
		return runner.ActiveModel?.GetRootRunSpace();
	}
}
