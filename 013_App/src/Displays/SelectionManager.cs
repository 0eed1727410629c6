/*
 * Tracks which processes and steps are selected in a process list and keeps one ConnectorGrid
 * entry for each displayed process. It also moves processes and steps to and from the clipboard as
 * XML. The constructor subscribes to the model's add, remove and replace notifications, and those
 * handlers keep `entries` in step while raising this class's own added, removed and replaced
 * events. SelectItem is the central path: it updates the two selection sets, hands a snapshot of
 * the selected objects to the selection handler, raises entry-selected and refreshes every entry
 * when anything changed. Pasting a step works in two phases: the clipboard readers store pending
 * state, and ApplyPendingStep or ReadPendingSteps later consumes it.
 */
using AddInContexts;
using AgentPopulations;
using App.Facility;
using App.Memory;
using App.Model2;
using App.Tables;
using App.Tokens;
using Parsing;
using Presentation;
using PropertyGrid;
using Dorvetec.Containers;
using StepDefinitions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ValueProviders;
using ChangeEventArgs = Presentation.ChangeEventArgs;

namespace Displays
{
	/// <summary>
	/// The IErrorTracker members at the end of the class have empty bodies, so binding this object
	/// as an error tracker records nothing.
	/// </summary>
	internal class SelectionManager : IErrorTracker
	{
		/// <summary>
		/// Returned by ReadPendingSteps when the process accepts the pasted XML. It holds every
		/// step created, the first and last of the run, and the exit type recorded for the last
		/// one.
		/// </summary>
		public class StepPasteResult
		{
			public IEnumerable<StepBase> StepSequence;

			public StepBase FirstStep;

			public StepBase LastStep;

			public StepExitType LastExitType;
		}

		/// <summary>
		/// List item for an interface process. Enabled is fixed at construction; GetProcessItems
		/// passes false when the runtime is active and the matching experiment is bound.
		/// </summary>
		private class InterfaceProcessItem : IProcessInfo
		{
			public readonly INamedIndex InterfaceProcess;

			private bool enabled;

			public bool Enabled => enabled;

			private void SetEnabled(bool value)
			{
				enabled = value;
			}

			public bool IsInterfaceProcess => true;

			public string Name => InterfaceProcess.Name;

			public InterfaceProcessItem(INamedIndex interfaceProcess, bool enabled)
			{
				InterfaceProcess = interfaceProcess;
				SetEnabled(enabled);
			}
		}

		/// <summary>
		/// List item for a standalone process element. It is always enabled and shows the element's
		/// InstanceName.
		/// </summary>
		private class DorvetecProcessItem : IProcessInfo
		{
			public readonly ProcessElement Process;

			public bool Enabled => true;

			public bool IsInterfaceProcess => false;

			public string Name => Process.InstanceName;

			public DorvetecProcessItem(ProcessElement process)
			{
				Process = process;
			}
		}

		/// <summary>
		/// Holds one shared instance plus static fields that cache delegates to its methods.
		/// Callers fill each field on first use with `??`, so later calls reuse the same delegate
		/// instead of allocating a new one.
		/// </summary>
		[Serializable]
		private sealed class SharedDelegates
		{
			public static readonly SharedDelegates Instance = new SharedDelegates();

			public static Action<ConnectorGrid> RefreshAction;

			public static Predicate<ProcessElement> StandalonePredicate;

			public static Comparison<IProcessInfo> ItemComparison;

			internal void RefreshEntry(ConnectorGrid entry)
			{
				entry.NotifyChanged();
			}

			/// <summary>
			/// Used to filter Experiments2 in GetProcessItems. It is true only when the process has
			/// no interface index (-1) and its category is not the deprecated category.
			/// </summary>
			internal bool IsStandalone(ProcessElement process)
			{
				if (process.interfaceProcessIndex == -1)
				{
					return process.ProcessCategory != ProcessElement.DeprecatedProcessesCategory;
				}
				return false;
			}

			/// <summary>
			/// Puts interface processes before all others and orders items of the same kind by
			/// string.CompareTo on Name. For example, interface "Zeta" sorts before process
			/// "Alpha", and process "Alpha" sorts before process "Beta".
			/// </summary>
			internal int CompareItems(IProcessInfo first, IProcessInfo second)
			{
				if (first.IsInterfaceProcess && !second.IsInterfaceProcess)
				{
					return -1;
				}
				if (!first.IsInterfaceProcess && second.IsInterfaceProcess)
				{
					return 1;
				}
				return first.Name.CompareTo(second.Name);
			}
		}

		/// <summary>
		/// Carries the owner and the growing item list into the ForEach callbacks of
		/// GetProcessItems.
		/// </summary>
		private sealed class ProcessListBuilder
		{
			public SelectionManager Owner;

			public List<IProcessInfo> Items;

			internal void AddInterfaceProcess(INamedIndex item)
			{
				// When the runtime is not active, the && short-circuits and Experiments2 is not
				// indexed, so every interface item is enabled.
				bool bound = Owner.Model.IsRuntimeActive() && Owner.Model.Experiments2[item.Index].IsInterfaceProcessBound();
				Items.Add(new InterfaceProcessItem(item, !bound));
			}

			internal void AddProcess(ProcessElement item)
			{
				Items.Add(new DorvetecProcessItem(item));
			}
		}

		/// <summary>
		/// Captures a target process so List.Find can locate the entry that owns it.
		/// </summary>
		private sealed class ProcessMatcher
		{
			public ProcessElement Target;

			internal bool MatchesTarget(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Target);
			}
		}

		private sealed class ProcessReplaceContext
		{
			public FacilityModel.PairChangedArgs Change;

			/// <summary>
			/// Matches against the old process so the entry that still shows the replaced process
			/// is found.
			/// </summary>
			internal bool MatchesChangedProcess(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Change.OldProcess());
			}
		}

		/// <summary>
		/// Exact string equality, so a null Category matches only processes whose category is null.
		/// </summary>
		private sealed class CategoryFilter
		{
			public string Category;

			internal bool IsInCategory(ProcessElement process)
			{
				return process.ProcessCategory == Category;
			}
		}

		/// <summary>
		/// Captures a process for the List.Find call in FindEntry.
		/// </summary>
		private sealed class ProcessEntryFinder
		{
			public ProcessElement Process;

			internal bool MatchesProcess(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Process);
			}
		}

		/// <summary>
		/// Carries the target step, reader and load context into the XmlHelper.ReadElements
		/// callback.
		/// </summary>
		private sealed class StepReadContext
		{
			public StepBase Step;

			public XmlReader Reader;

			public LoadContext ReadContext;

			/// <summary>
			/// The callback's own reader argument is ignored; content is read from the Reader field
			/// set by ApplyPendingStep.
			/// </summary>
			internal bool ReadStepInto(XmlReader xmlReader)
			{
				return Step.ReadContent(Reader, ReadContext);
			}
		}

		/// <summary>
		/// State for the XmlHelper.ReadElements callback in PasteProcesses. Processes stays null
		/// until the first process is read, so a payload with no readable process yields null
		/// rather than an empty list.
		/// </summary>
		private sealed class ProcessListReader
		{
			public SelectionManager Owner;

			public List<ProcessElement> Processes;

			public XmlReader Reader;

			public LoadContext Context;

			internal bool ReadProcess(XmlReader xmlReader)
			{
				// Each child is created in Copy paste mode; returning false for a null result lets
				// the reader know nothing was consumed.
				ProcessElement process = ProcessElement.CreateFromXml(Reader, Context, Owner.Model, ProcessElement.PasteMode.Copy);
				if (process != null)
				{
					if (Processes == null)
					{
						Processes = new List<ProcessElement>();
					}
					Processes.Add(process);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Per-call state for SelectItem. Additive may be switched off during a toggle, and Changed
		/// tells SelectItem whether to refresh every entry at the end. The two filter fields cache
		/// delegates so each call builds them at most once.
		/// </summary>
		private sealed class SelectionUpdateContext
		{
			public SelectionManager Owner;

			public bool Additive;

			public bool Changed;

			public Func<ProcessElement, bool> ProcessFilter;

			public Func<StepBase, bool> StepFilter;

			/// <summary>
			/// Used while the selection is being replaced. A null process is skipped, so it leaves
			/// the process set empty.
			/// </summary>
			internal void AddProcessToSelection(ProcessElement process)
			{
				if (process != null)
				{
					Owner.selectedProcesses.Add(process);
				}
			}

			internal void AddStepToSelection(StepBase step)
			{
				if (step != null)
				{
					Owner.selectedSteps.Add(step);
				}
			}

			/// <summary>
			/// In replace mode, each selected object goes to the selection handler wrapped in a
			/// GridObjectWrapper only when the call is additive.
			/// </summary>
			internal IGridObject WrapSelectable(IGridObject item)
			{
				if (!Additive)
				{
					return item;
				}
				GridObjectWrapper wrapper = new GridObjectWrapper(item);
				return wrapper;
			}

			/// <summary>
			/// Toggling a process clears selected steps first, so steps and processes are never
			/// selected together. Adding marks the selection as wrapped when additive. Removing in
			/// additive mode switches Additive off for the rest of the call and recomputes
			/// wrapSelection as whether any remaining process's entry is busy. Changed is set
			/// either way.
			/// </summary>
			internal void ToggleProcess(ProcessElement process)
			{
				if (process != null)
				{
					Owner.selectedSteps.Clear();
					if (!Owner.IsProcessSelected(process))
					{
						Owner.selectedProcesses.Add(process);
						if (Additive)
						{
							Owner.wrapSelection = true;
						}
					}
					else
					{
						Owner.selectedProcesses.Remove(process);
						if (Additive)
						{
							Additive = false;
							// With Additive now false, WrapForProcessSelection wraps only if the
							// remaining selection is still a wrapped multi-selection.
							Owner.wrapSelection = Enumerable.Any(Owner.selectedProcesses, ProcessFilter ?? (ProcessFilter = IsEntrySelected));
						}
					}
					Changed = true;
				}
			}

			/// <summary>
			/// A process counts here when the entry showing it reports busy.
			/// </summary>
			internal bool IsEntrySelected(ProcessElement process)
			{
				return Owner.FindEntry(process).IsBusy();
			}

			/// <summary>
			/// Mirror of ToggleProcess for steps: it clears processes, then adds or removes the
			/// step and updates wrapSelection the same way.
			/// </summary>
			internal void ToggleStep(StepBase step)
			{
				if (step != null)
				{
					Owner.selectedProcesses.Clear();
					if (!Owner.IsStepSelected(step))
					{
						Owner.selectedSteps.Add(step);
						if (Additive)
						{
							Owner.wrapSelection = true;
						}
					}
					else
					{
						Owner.selectedSteps.Remove(step);
						if (Additive)
						{
							Additive = false;
							Owner.wrapSelection = Enumerable.Any(Owner.selectedSteps, StepFilter ?? (StepFilter = IsStepEntrySelected));
						}
					}
					Changed = true;
				}
			}

			/// <summary>
			/// A step counts when the entry of the process that owns it reports busy.
			/// </summary>
			internal bool IsStepEntrySelected(StepBase step)
			{
				return Owner.FindEntry(step.Process).IsBusy();
			}

			/// <summary>
			/// Used after a toggle: objects are wrapped when the call is still additive or when
			/// more than one item is selected with wrapSelection on.
			/// </summary>
			internal IGridObject WrapForProcessSelection(IGridObject item)
			{
				if (!Additive && !Owner.IsWrappedMultiSelection())
				{
					return item;
				}
				GridObjectWrapper wrapper = new GridObjectWrapper(item);
				return wrapper;
			}

			/// <summary>
			/// Same rule as WrapForProcessSelection, applied after a range extension.
			/// </summary>
			internal IGridObject WrapForStepSelection(IGridObject item)
			{
				if (!Additive && !Owner.IsWrappedMultiSelection())
				{
					return item;
				}
				GridObjectWrapper wrapper = new GridObjectWrapper(item);
				return wrapper;
			}

			/// <summary>
			/// Only called when exactly one process is selected; finds that process's entry.
			/// </summary>
			internal bool MatchesOwnerProcess(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Owner.GetSingleSelectedProcess());
			}

			/// <summary>
			/// Only called when exactly one step is selected; finds the entry of the step's
			/// process.
			/// </summary>
			internal bool MatchesOwnerStep(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Owner.GetSingleSelectedStep().Process);
			}
		}

		private sealed class StepFilterContext
		{
			/// <summary>
			/// Set once per selected step while FindEntryForSelection checks that all steps share
			/// one entry.
			/// </summary>
			public StepBase Step;

			internal bool MatchesStep(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Step.Process);
			}
		}

		private sealed class ProcessEntryMatcher
		{
			/// <summary>
			/// Captures the removed process in OnProcessRemoved.
			/// </summary>
			public ProcessElement Process;

			internal bool MatchesProcessEntry(ConnectorGrid entry)
			{
				return entry.OwnsContainer(Process);
			}
		}

		public readonly FacilityModel Model;

		/// <summary>
		/// Registered entries, searched in list order by List.Find, so the first entry that owns a
		/// process wins. Duplicates are kept out by AddEntry.
		/// </summary>
		private List<ConnectorGrid> entries = new List<ConnectorGrid>();

		private ISelectionHandler selectionHandler;

		private EventHandler<ItemEventArgs> processAdded;

		private EventHandler<ItemEventArgs> processRemoved;

		private EventHandler<PairEventArgs> processReplaced;

		private EventHandler<ChangeEventArgs> entrySelected;

		/// <summary>
		/// Multicast provider of the full ordered process list. When several sources are combined,
		/// invoking the delegate returns only the last source's result.
		/// </summary>
		private Func<IEnumerable<ProcessElement>> processSource;

		/// <summary>
		/// Pending paste state: the step definition to create and, when it came from the clipboard,
		/// the raw XML to replay into the new step.
		/// </summary>
		private Step2 pendingStep;

		private string pendingStepXml;

		/// <summary>
		/// Values that ApplyPendingStep writes over the replayed XML; null or empty means keep
		/// whatever the XML gave.
		/// </summary>
		private string pendingName;

		private string pendingExclusionExpression;

		private string pendingDescription;

		/// <summary>
		/// Color.Empty means no colour override.
		/// </summary>
		private Color pendingColor = Color.Empty;

		private StepTraceLevel pendingTraceLevel;

		/// <summary>
		/// Current process selection. The SelectItem paths and the toggles keep it and
		/// selectedSteps from both holding items after a call.
		/// </summary>
		private readonly HashSet<ProcessElement> selectedProcesses = new HashSet<ProcessElement>();

		/// <summary>
		/// Exit type given to the latest SelectItem call; a change alone counts as a selection
		/// change.
		/// </summary>
		private StepExitType exitType;

		/// <summary>
		/// Whether a multi-selection should reach the selection handler wrapped;
		/// IsWrappedMultiSelection ignores it when one item or none is selected.
		/// </summary>
		private bool wrapSelection;

		/// <summary>
		/// Process argument of the previous SelectItem call. It is the anchor for extendRange and
		/// may be null.
		/// </summary>
		private ProcessElement lastProcess;

		private readonly HashSet<StepBase> selectedSteps = new HashSet<StepBase>();

		/// <summary>
		/// Handlers are registered before the initial entries are built. Processes bound to an
		/// interface process get no entry.
		/// </summary>
		public SelectionManager(FacilityModel model, ISelectionHandler selectionHandler)
		{
			this.selectionHandler = selectionHandler;
			Model = model;
			Model.AddChangedHandler(OnProcessAdded);
			Model.AddConnectorRemoved(OnProcessRemoved);
			Model.AddChangedHandler(OnProcessReplaced);
			foreach (ProcessElement item in Model.Experiments2)
			{
				if (!item.IsInterfaceProcessBound())
				{
					CreateEntry(item);
				}
			}
		}

		/// <summary>
		/// Returns null when no registered entry owns the process.
		/// </summary>
		public ConnectorGrid FindEntry(ProcessElement process)
		{
			ProcessEntryFinder finder = new ProcessEntryFinder();
			finder.Process = process;
			return entries.Find(finder.MatchesProcess);
		}

		/// <summary>
		/// Ignores an entry that is already registered, so each appears once.
		/// </summary>
		public void AddEntry(ConnectorGrid entry)
		{
			if (!entries.Contains(entry))
			{
				entries.Add(entry);
			}
		}

		/// <summary>
		/// Non-process instances are ignored. The new process gets an entry and becomes the only
		/// selection, additive when its entry is busy.
		/// </summary>
		private void OnProcessAdded(object sender, FacilityModel.CommitArgs e)
		{
			ProcessElement process = e.Instance() as ProcessElement;
			if (process != null)
			{
				ConnectorGrid entry = CreateEntry(process);
				SelectItem(process, null, StepExitType.None, entry.IsBusy(), false, false, false);
			}
		}

		/// <summary>
		/// Announces the new entry through processAdded; this method does not put it into `entries`
		/// itself.
		/// </summary>
		private ConnectorGrid CreateEntry(ProcessElement process)
		{
			ConnectorGrid entry = new ConnectorGrid(process, this);
			RaiseProcessAdded(entry);
			return entry;
		}

		/// <summary>
		/// Raises processAdded again for every registered entry, in list order.
		/// </summary>
		public void AnnounceEntries()
		{
			foreach (ConnectorGrid item in entries)
			{
				RaiseProcessAdded(item);
			}
		}

		/// <summary>
		/// Same as AnnounceEntries.
		/// </summary>
		public void RefreshProcesses()
		{
			AnnounceEntries();
		}

		/// <summary>
		/// Removes the entry for a deleted process. The entry leaves the list before SelectItem
		/// runs, so the refresh that follows skips it.
		/// </summary>
		private void OnProcessRemoved(object sender, FacilityModel.CommitArgs e)
		{
			ProcessEntryMatcher matcher = new ProcessEntryMatcher();
			matcher.Process = e.Instance() as ProcessElement;
			if (matcher.Process == null)
			{
				return;
			}
			ConnectorGrid entry = entries.Find(matcher.MatchesProcessEntry);
			if (entry != null)
			{
				entries.Remove(entry);
				// Clearing goes through SelectItem with a null process and step, which empties
				// both sets and refreshes the remaining entries.
				if (GetSingleSelectedProcess() != null && entry.OwnsContainer(GetSingleSelectedProcess()))
				{
					SelectItem(null, null, StepExitType.None, false, false, false, false);
				}
				RaiseProcessRemoved(entry);
			}
		}

		/// <summary>
		/// Swaps the entry of a replaced process. The comparison is by reference because both
		/// values are typed as object, so replacing a process with itself does nothing.
		/// </summary>
		private void OnProcessReplaced(object sender, FacilityModel.PairChangedArgs e)
		{
			ProcessReplaceContext context = new ProcessReplaceContext();
			context.Change = e;
			object oldProcess = context.Change.OldProcess();
			object newProcess = context.Change.NewProcess();
			if (oldProcess == newProcess)
			{
				return;
			}
			ConnectorGrid oldEntry = null;
			// Only the first entry owning the old process is removed.
			int index = entries.FindIndex(context.MatchesChangedProcess);
			if (index != -1)
			{
				oldEntry = entries[index];
				entries.RemoveAt(index);
			}
			ConnectorGrid newEntry = null;
			// A replacement bound to an interface process gets no entry, so subscribers may
			// receive null for the new entry as well as for the old one.
			if (!context.Change.NewProcess().IsInterfaceProcessBound())
			{
				newEntry = new ConnectorGrid(context.Change.NewProcess(), this);
			}
			RaiseProcessReplaced(oldEntry, newEntry);
			// If the old process was the single selection, the new one takes its place without
			// raising selection events or refreshing entries.
			if (GetSingleSelectedProcess() == context.Change.OldProcess())
			{
				selectedProcesses.Remove(context.Change.OldProcess());
				selectedProcesses.Add(context.Change.NewProcess());
				selectedSteps.Clear();
			}
		}

		/// <summary>
		/// Lock-free subscribe: combine the current list with the handler, then publish it with
		/// CompareExchange. If another thread changed the field in between, the returned value
		/// differs from the snapshot and the loop retries with the fresh list.
		/// </summary>
		public void AddProcessAdded(EventHandler<ItemEventArgs> handler)
		{
			EventHandler<ItemEventArgs> eventHandler = processAdded;
			EventHandler<ItemEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ItemEventArgs> eventHandler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processAdded, eventHandler3, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Lock-free unsubscribe using the same retry loop, with Delegate.Remove in place of
		/// Combine.
		/// </summary>
		public void RemoveProcessAdded(EventHandler<ItemEventArgs> handler)
		{
			EventHandler<ItemEventArgs> eventHandler = processAdded;
			EventHandler<ItemEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ItemEventArgs> value = (EventHandler<ItemEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processAdded, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// With no subscribers the field is null and nothing is raised.
		/// </summary>
		private void RaiseProcessAdded(ConnectorGrid entry)
		{
			this.processAdded?.Invoke(this, new ItemEventArgs(entry));
		}

		public void AddProcessRemoved(EventHandler<ItemEventArgs> handler)
		{
			EventHandler<ItemEventArgs> eventHandler = processRemoved;
			EventHandler<ItemEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ItemEventArgs> eventHandler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processRemoved, eventHandler3, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		public void RemoveProcessRemoved(EventHandler<ItemEventArgs> handler)
		{
			EventHandler<ItemEventArgs> eventHandler = processRemoved;
			EventHandler<ItemEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ItemEventArgs> value = (EventHandler<ItemEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processRemoved, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		private void RaiseProcessRemoved(ConnectorGrid entry)
		{
			this.processRemoved?.Invoke(this, new ItemEventArgs(entry));
		}

		/// <summary>
		/// This overload is chosen by a PairEventArgs handler and subscribes to processReplaced.
		/// </summary>
		public void AddProcessAdded(EventHandler<PairEventArgs> handler)
		{
			EventHandler<PairEventArgs> eventHandler = processReplaced;
			EventHandler<PairEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<PairEventArgs> eventHandler3 = (EventHandler<PairEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processReplaced, eventHandler3, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Unsubscribes a PairEventArgs handler from processReplaced.
		/// </summary>
		public void RemoveProcessAdded(EventHandler<PairEventArgs> handler)
		{
			EventHandler<PairEventArgs> eventHandler = processReplaced;
			EventHandler<PairEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<PairEventArgs> value = (EventHandler<PairEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref processReplaced, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		private void RaiseProcessReplaced(ConnectorGrid oldEntry, ConnectorGrid newEntry)
		{
			this.processReplaced?.Invoke(this, new PairEventArgs(oldEntry, newEntry));
		}

		/// <summary>
		/// This overload is chosen by a ChangeEventArgs handler and subscribes to entrySelected.
		/// </summary>
		public void AddProcessAdded(EventHandler<ChangeEventArgs> handler)
		{
			EventHandler<ChangeEventArgs> eventHandler = entrySelected;
			EventHandler<ChangeEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ChangeEventArgs> eventHandler3 = (EventHandler<ChangeEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref entrySelected, eventHandler3, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Unsubscribes a ChangeEventArgs handler from entrySelected.
		/// </summary>
		public void RemoveProcessAdded(EventHandler<ChangeEventArgs> handler)
		{
			EventHandler<ChangeEventArgs> eventHandler = entrySelected;
			EventHandler<ChangeEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ChangeEventArgs> value = (EventHandler<ChangeEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref entrySelected, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Step is null when a whole process was selected.
		/// </summary>
		private void RaiseEntrySelected(ConnectorGrid entry, StepBase step)
		{
			this.entrySelected?.Invoke(this, new ChangeEventArgs(entry, step));
		}

		/// <summary>
		/// Adds a process source with the same lock-free compare-and-retry loop used for the
		/// events.
		/// </summary>
		public void AddProcessSource(Func<IEnumerable<ProcessElement>> source)
		{
			Func<IEnumerable<ProcessElement>> func = processSource;
			Func<IEnumerable<ProcessElement>> func2;
			do
			{
				func2 = func;
				Func<IEnumerable<ProcessElement>> value = (Func<IEnumerable<ProcessElement>>)Delegate.Combine(func2, source);
				func = Interlocked.CompareExchange(ref processSource, value, func2);
			}
			while ((object)func != func2);
		}

		public void RemoveProcessSource(Func<IEnumerable<ProcessElement>> source)
		{
			Func<IEnumerable<ProcessElement>> func = processSource;
			Func<IEnumerable<ProcessElement>> func2;
			do
			{
				func2 = func;
				Func<IEnumerable<ProcessElement>> value = (Func<IEnumerable<ProcessElement>>)Delegate.Remove(func2, source);
				func = Interlocked.CompareExchange(ref processSource, value, func2);
			}
			while ((object)func != func2);
		}

		/// <summary>
		/// With no source registered the list is empty, so extendRange then falls back to selecting
		/// the clicked process alone.
		/// </summary>
		private IEnumerable<ProcessElement> GetAllProcesses()
		{
			if (this.processSource != null)
			{
				return processSource();
			}
			return Enumerable.Empty<ProcessElement>();
		}

		/// <summary>
		/// The sources are queried now, but the category filter runs only when the result is
		/// enumerated.
		/// </summary>
		public IEnumerable<ProcessElement> GetProcessesInCategory(string category)
		{
			CategoryFilter filter = new CategoryFilter();
			filter.Category = category;
			return Enumerable.Where(GetAllProcesses(), filter.IsInCategory);
		}

		public ProcessElement GetDefaultProcess()
		{
			return Model.AddProcess();
		}

		public Step2 GetPendingStep()
		{
			return pendingStep;
		}

		public Color GetStepColor()
		{
			return pendingColor;
		}

		public Step2 SelectedDefinition => GetPendingStep();

		public Color SelectedColor => GetStepColor();

		/// <summary>
		/// Exactly one step must be selected, and begin and end step instances are never copied on
		/// their own.
		/// </summary>
		private bool IsSingleStepCopyable()
		{
			if (GetSingleSelectedStep() != null)
			{
				if (!(GetSingleSelectedStep() is BeginStepInstance))
				{
					return !(GetSingleSelectedStep() is EndStepInstance);
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// A multi-step copy needs one entry holding the selection that can report its exit; the
		/// values it reports are discarded here.
		/// </summary>
		private bool IsStepRangeCopyable()
		{
			if (Enumerable.Any(GetSelectedSteps()))
			{
				if (FindEntryForSelection() != null && FindEntryForSelection().TryGetSelectionExit(true, out StepBase _, out StepBase _, out StepExitType _, out StepBase _, out StepBase _))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copying is possible for a single copyable step, a copyable step range, or at least one
		/// selected process.
		/// </summary>
		public bool CanCopySelection()
		{
			if (!IsSingleStepCopyable() && !IsStepRangeCopyable())
			{
				return Enumerable.Any(GetSelectedProcesses());
			}
			return true;
		}

		/// <summary>
		/// A single process, or the process of a single step, decides alone: it is editable unless
		/// its hierarchy in the model is read-only. Otherwise every selected process must be
		/// editable, or several editable steps must sit in one entry that reports an exit with the
		/// flag false.
		/// </summary>
		public bool CanEditSelection()
		{
			ProcessElement process = GetSingleSelectedProcess();
			if (process == null && GetSingleSelectedStep() != null)
			{
				process = GetSingleSelectedStep().Process;
			}
			if (process != null)
			{
				return !process.IsInHierarchyOf(Model).IsReadOnly;
			}
			if (Enumerable.Any(GetSelectedProcesses()) && Enumerable.All(GetSelectedProcesses(), IsProcessEditable))
			{
				return true;
			}
			if (HasMultipleSelectedSteps() && Enumerable.All(GetSelectedSteps(), IsStepEditable))
			{
				if (FindEntryForSelection() != null && FindEntryForSelection().TryGetSelectionExit(false, out StepBase _, out StepBase _, out StepExitType _, out StepBase _, out StepBase _))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The order matters: a single step beats a step range, and a single process is written
		/// alone before the list form is tried.
		/// </summary>
		public bool TryCopyToClipboard(ISessionProvider provider)
		{
			if (IsSingleStepCopyable())
			{
				return CopyStep(provider);
			}
			if (IsStepRangeCopyable())
			{
				return CopySteps(provider);
			}
			if (GetSingleSelectedProcess() != null)
			{
				return CopyProcess(provider);
			}
			if (Enumerable.Any(GetSelectedProcesses()))
			{
				return CopyProcesses(provider);
			}
			return false;
		}

		/// <summary>
		/// Reads the clipboard text once to find the root element name, and each branch then reads
		/// the clipboard again. Process and Processes return the pasted objects, while Step and
		/// Steps only store pending state and return null. Any exception is traced and also gives
		/// null.
		/// </summary>
		public object PasteFromClipboard(ISessionProvider provider)
		{
			string text;
			using (IClipboardPayload payload = provider.GetSession())
			{
				text = payload.GetString();
			}
			if (text != null)
			{
				try
				{
					using StringReader input = new StringReader(text);
					using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
					xmlReader.MoveToContent();
					if (xmlReader.Name == "Process")
					{
						return PasteProcess(provider);
					}
					// After a Step root the Steps test below is false, because the reader's
					// current name does not change.
					if (xmlReader.Name == "Step")
					{
						ReadStepFromClipboard(provider);
					}
					else if (xmlReader.Name == "Processes")
					{
						return PasteProcesses(provider);
					}
					if (xmlReader.Name == "Steps")
					{
						ReadStepsFromClipboard(provider);
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError("Exception pasting into process list. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
			return null;
		}

		/// <summary>
		/// Clears every override so that a later ApplyPendingStep applies only the definition.
		/// </summary>
		public void SetPendingStep(Step2 step)
		{
			pendingStep = step;
			pendingStepXml = null;
			pendingName = null;
			pendingExclusionExpression = null;
			pendingDescription = null;
			pendingTraceLevel = StepTraceLevel.Default;
			pendingColor = Color.Empty;
		}

		/// <summary>
		/// Same as SetPendingStep.
		/// </summary>
		public void InsertStep(Step2 step) => SetPendingStep(step);

		/// <summary>
		/// Stores a copied step for later insertion. Nothing changes unless the Type attribute
		/// resolves to a definition in the project. Missing attributes come back as null, which
		/// ApplyPendingStep treats as keep.
		/// </summary>
		private void ReadStepFromClipboard(ISessionProvider provider)
		{
			if (provider == null)
			{
				return;
			}
			string text;
			using (IClipboardPayload payload = provider.GetSession())
			{
				text = payload.GetString();
			}
			if (text == null)
			{
				return;
			}
			using StringReader stringReader = new StringReader(text);
			try
			{
				using XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
				xmlReader.MoveToContent();
				if (xmlReader.Name == "Step")
				{
					Step2 step = Step2.FindStepDefinition(xmlReader.GetAttribute("Type"), Model.Project, Model);
					if (step != null)
					{
						pendingStep = step;
						pendingStepXml = text;
						pendingName = xmlReader.GetAttribute("Name");
						pendingExclusionExpression = xmlReader.GetAttribute("ExclusionExpression");
						pendingDescription = xmlReader.GetAttribute("Description");
						// Trace level and colour reach the pending fields through the setter
						// methods passed in here.
						XmlHelper.ReadAttribute<StepTraceLevel>(xmlReader, "TraceLevel", SetPendingTraceLevel);
						XmlHelper.ReadAttribute(xmlReader, "Color", new Action<Color>(SetPendingColor));
					}
				}
			}
			catch (Exception)
			{
				pendingStep = null;
				pendingStepXml = null;
				pendingName = null;
				pendingExclusionExpression = null;
				pendingDescription = null;
				pendingColor = Color.Empty;
			}
		}

		/// <summary>
		/// Stores a copied step range as a MultipleDefinition. AllowMultiple is true only when the
		/// root has a non-empty LastStepID, which CopySteps writes only when the range has a last
		/// step. For example, &lt;Steps FirstStepID="2"&gt; gives false.
		/// </summary>
		private void ReadStepsFromClipboard(ISessionProvider provider)
		{
			if (provider == null)
			{
				return;
			}
			string text;
			using (IClipboardPayload payload = provider.GetSession())
			{
				text = payload.GetString();
			}
			if (text == null)
			{
				return;
			}
			using StringReader input = new StringReader(text);
			try
			{
				using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
				xmlReader.MoveToContent();
				if (xmlReader.Name == "Steps")
				{
					bool hasLastStep = true;
					if (string.IsNullOrEmpty(xmlReader.GetAttribute("LastStepID")))
					{
						hasLastStep = false;
					}
					pendingStep = new MultipleDefinition(Model.Project)
					{
						AllowMultiple = hasLastStep
					};
					pendingStepXml = text;
				}
			}
			catch (Exception)
			{
				pendingStep = null;
				pendingStepXml = null;
				pendingName = null;
				pendingExclusionExpression = null;
				pendingDescription = null;
				pendingColor = Color.Empty;
			}
		}

		/// <summary>
		/// Replays the stored XML into the new step first and then applies the overrides, so an
		/// explicit name, exclusion expression, description, trace level or colour wins over the
		/// XML. Empty names, blank descriptions, a zero trace level and Color.Empty are not
		/// applied.
		/// </summary>
		internal void ApplyPendingStep(StepBase step)
		{
			StepReadContext context = new StepReadContext();
			context.Step = step;
			if (pendingStepXml != null)
			{
				using StringReader stringReader = new StringReader(pendingStepXml);
				using XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
				context.Reader = xmlReader;
				context.ReadContext = new LoadContext(Model.Project, LoadContext.ExperimentFormat.Default);
				context.Reader.MoveToContent();
				XmlHelper.ReadElements(context.Reader, "Step", null, context.ReadStepInto);
			}
			if (!string.IsNullOrEmpty(pendingName))
			{
				step.InstanceName = pendingName;
			}
			if (!string.IsNullOrEmpty(pendingExclusionExpression))
			{
				step.ExclusionExpression = pendingExclusionExpression;
			}
			if (!string.IsNullOrWhiteSpace(pendingDescription))
			{
				step.Description = pendingDescription;
			}
			if (pendingTraceLevel != 0)
			{
				step.TraceLevel = pendingTraceLevel;
			}
			if (pendingColor != Color.Empty)
			{
				step.Color = pendingColor;
			}
		}

		/// <summary>
		/// Parses the stored range XML into the process with PasteSteps. It returns null when there
		/// is no XML, when PasteSteps reports failure, or when any exception is thrown. The pending
		/// connections and the connected flag live only for this call.
		/// </summary>
		internal StepPasteResult ReadPendingSteps(ProcessElement process)
		{
			if (pendingStepXml != null)
			{
				using (StringReader input = new StringReader(pendingStepXml))
				{
					try
					{
						using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
						LoadContext context = new LoadContext(Model.Project, LoadContext.ExperimentFormat.Default);
						List<ProcessElement.PendingConnection> pendingConnections = new List<ProcessElement.PendingConnection>();
						bool connected = false;
						xmlReader.MoveToContent();
						if (process.PasteSteps(xmlReader, context, pendingConnections, ref connected, out IEnumerable<StepBase> steps, out StepBase firstStep, out StepBase lastStep, out StepExitType lastExitType))
						{
							return new StepPasteResult
							{
								StepSequence = steps,
								FirstStep = firstStep,
								LastStep = lastStep,
								LastExitType = lastExitType
							};
						}
					}
					catch (Exception)
					{
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A pending definition, XML or name each count as a pending step.
		/// </summary>
		public bool HasPendingStep()
		{
			if (pendingStep == null && pendingStepXml == null)
			{
				return pendingName != null;
			}
			return true;
		}

		/// <summary>
		/// The pending trace level is left as it is; SetPendingStep resets it.
		/// </summary>
		public void ClearPendingStep()
		{
			pendingStep = null;
			pendingStepXml = null;
			pendingName = null;
			pendingExclusionExpression = null;
			pendingDescription = null;
			pendingColor = Color.Empty;
		}

		/// <summary>
		/// The writer is disposed before ToString so all output is flushed to the string. The whole
		/// step set is passed so the step can be written in relation to the rest of the selection.
		/// </summary>
		private bool CopyStep(ISessionProvider provider)
		{
			if (GetSingleSelectedStep() != null)
			{
				using (StringWriter stringWriter = new StringWriter())
				{
					using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
					{
						GetSingleSelectedStep().WriteToXml(xmlWriter, new XmlWriteContext(), StepBase.WriteContext.Embedded, selectedSteps);
					}
					using IClipboardPayload payload = provider.GetSession();
					payload.SetString(stringWriter.ToString());
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes a Steps root whose IDs are positions in the entry's process step list. For
		/// example, a run from position 2 to 4 gives FirstStepID="2" LastStepID="4".
		/// LastStepExitType is written only for a non-zero exit type. Every selected step then
		/// follows in set order.
		/// </summary>
		private bool CopySteps(ISessionProvider provider)
		{
			ConnectorGrid entry = FindEntryForSelection();
			if (entry != null)
			{
				if (entry.TryGetSelectionExit(true, out StepBase firstStep, out StepBase lastStep, out StepExitType lastExitType, out StepBase _, out StepBase _))
				{
					using StringWriter stringWriter = new StringWriter();
					XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
					xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
					xmlWriterSettings.Indent = true;
					using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
					{
						XmlWriteContext writeContext = new XmlWriteContext();
						xmlWriter.WriteStartElement("Steps");
						xmlWriter.WriteAttributeString("FirstStepID", entry.Container().Steps().IndexOf(firstStep)
							.ToString());
						if (lastStep != null)
						{
							xmlWriter.WriteAttributeString("LastStepID", entry.Container().Steps()
								.IndexOf(lastStep)
								.ToString());
							if (lastExitType != 0)
							{
								xmlWriter.WriteAttributeString("LastStepExitType", lastExitType.ToString());
							}
						}
						foreach (StepBase item in selectedSteps)
						{
							item.WriteToXml(xmlWriter, writeContext, StepBase.WriteContext.Standalone, selectedSteps);
						}
						xmlWriter.WriteEndElement();
					}
					using IClipboardPayload payload = provider.GetSession();
					payload.SetString(stringWriter.ToString());
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Besides the XML, the entry showing the process may add an image to the same clipboard
		/// payload.
		/// </summary>
		private bool CopyProcess(ISessionProvider provider)
		{
			if (GetSingleSelectedProcess() != null)
			{
				using StringWriter stringWriter = new StringWriter();
				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
				xmlWriterSettings.Indent = true;
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
				{
					GetSingleSelectedProcess().WriteXml3(xmlWriter, new XmlWriteContext());
				}
				using IClipboardPayload payload = provider.GetSession();
				payload.SetString(stringWriter.ToString());
				ConnectorGrid entry = entries.Find(OwnsSelectedProcess);
				if (entry != null)
				{
					Image image = entry.RequestImage();
					if (image != null)
					{
						payload.SetImage(image);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Every selected process is written under one Processes root, each with a fresh write
		/// context; no image is added.
		/// </summary>
		private bool CopyProcesses(ISessionProvider provider)
		{
			if (Enumerable.Any(GetSelectedProcesses()))
			{
				using StringWriter stringWriter = new StringWriter();
				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
				xmlWriterSettings.Indent = true;
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
				{
					xmlWriter.WriteStartElement("Processes");
					foreach (ProcessElement item in GetSelectedProcesses())
					{
						item.WriteXml3(xmlWriter, new XmlWriteContext());
					}
					xmlWriter.WriteEndElement();
				}
				using IClipboardPayload payload = provider.GetSession();
				payload.SetString(stringWriter.ToString());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pastes use the Clipboard load format on top of the default one, and the result is marked
		/// as pasted. Exceptions reach the caller, which traces them.
		/// </summary>
		private ProcessElement PasteProcess(ISessionProvider provider)
		{
			if (provider != null)
			{
				string text;
				using (IClipboardPayload payload = provider.GetSession())
				{
					text = payload.GetString();
				}
				if (text != null)
				{
					using StringReader stringReader = new StringReader(text);
					using XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
					LoadContext context = new LoadContext(Model.Project, LoadContext.ExperimentFormat.Default);
					context.AddFormat(LoadContext.ExperimentFormat.Clipboard);
					xmlReader.MoveToContent();
					ProcessElement process = ProcessElement.CreateFromXml(xmlReader, context, Model, ProcessElement.PasteMode.Copy);
					process.SetPasted(true);
					return process;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads every child of the Processes root through ProcessListReader.ReadProcess. The
		/// reader is disposed in the finally block even when reading throws. Returns null with no
		/// provider, no text or no readable process.
		/// </summary>
		private List<ProcessElement> PasteProcesses(ISessionProvider provider)
		{
			ProcessListReader reader = new ProcessListReader();
			reader.Owner = this;
			reader.Processes = null;
			if (provider != null)
			{
				string text;
				using (IClipboardPayload payload = provider.GetSession())
				{
					text = payload.GetString();
				}
				if (text != null)
				{
					using StringReader input = new StringReader(text);
					reader.Reader = XmlReader.Create(input, XmlSettings.ReaderSettings);
					try
					{
						reader.Context = new LoadContext(Model.Project, LoadContext.ExperimentFormat.Default);
						reader.Context.AddFormat(LoadContext.ExperimentFormat.Clipboard);
						reader.Reader.MoveToContent();
						XmlHelper.ReadElements(reader.Reader, "Processes", null, reader.ReadProcess);
					}
					finally
					{
						if (reader.Reader != null)
						{
							((IDisposable)reader.Reader).Dispose();
						}
					}
				}
			}
			return reader.Processes;
		}

		/// <summary>
		/// Null for an empty selection and for several processes.
		/// </summary>
		public ProcessElement GetSingleSelectedProcess()
		{
			if (selectedProcesses.Count == 1)
			{
				return Enumerable.First(selectedProcesses);
			}
			return null;
		}

		public StepBase GetSelectedStep()
		{
			return GetSingleSelectedStep();
		}

		public IEnumerable<ProcessElement> GetSelectedProcesses()
		{
			return selectedProcesses;
		}

		public bool IsProcessSelected(ProcessElement process)
		{
			return selectedProcesses.Contains(process);
		}

		/// <summary>
		/// Null for no step or several steps.
		/// </summary>
		public StepBase GetSingleSelectedStep()
		{
			if (selectedSteps.Count == 1)
			{
				return Enumerable.First(selectedSteps);
			}
			return null;
		}

		public IEnumerable<StepBase> GetSelectedSteps()
		{
			return selectedSteps;
		}

		public IEnumerable<StepBase> SelectedSteps()
		{
			return GetSelectedSteps();
		}

		public bool HasMultipleSelectedSteps()
		{
			return selectedSteps.Count > 1;
		}

		public bool IsStepSelected(StepBase step)
		{
			return selectedSteps.Contains(step);
		}

		public StepExitType GetExitType()
		{
			return exitType;
		}

		public StepExitType ExitType => GetExitType();

		public void ResetExitType()
		{
			exitType = StepExitType.None;
		}

		/// <summary>
		/// A single step is preferred over a single process; both null gives null.
		/// </summary>
		public IGridObject GetSelectedObject()
		{
			return GetSingleSelectedStep() ?? ((IGridObject)GetSingleSelectedProcess());
		}

		/// <summary>
		/// Returns the live selection set rather than a copy; SelectItem takes a snapshot with
		/// ToArray before handing it on.
		/// </summary>
		public IEnumerable<IGridObject> GetSelectedObjects()
		{
			if (selectedSteps.Count > 0)
			{
				return selectedSteps;
			}
			if (selectedProcesses.Count > 0)
			{
				return selectedProcesses;
			}
			return Enumerable.Empty<IGridObject>();
		}

		/// <summary>
		/// With one item or none in each set there is nothing to wrap, whatever wrapSelection says.
		/// </summary>
		private bool IsWrappedMultiSelection()
		{
			if (selectedSteps.Count <= 1 && selectedProcesses.Count <= 1)
			{
				return false;
			}
			return wrapSelection;
		}

		/// <summary>
		/// Raises no events and refreshes no entries.
		/// </summary>
		public void ClearSelection()
		{
			selectedSteps.Clear();
			selectedProcesses.Clear();
			wrapSelection = false;
		}

		public void U()
		{
			// Calls ClearSelection.
			ClearSelection();
		}

		/// <summary>
		/// An end step instance, matched by exact type, is treated as no step, so selecting it
		/// selects its process. The step action always runs, with null when there is no step, and
		/// the process action gets the process only when no step remains.
		/// </summary>
		private static void DispatchSelection(ProcessElement process, StepBase step, Action<ProcessElement> processAction, Action<StepBase> stepAction)
		{
			if (step != null && step.GetType() == typeof(EndStepInstance))
			{
				step = null;
			}
			stepAction(step);
			if (step == null)
			{
				processAction(process);
			}
			else
			{
				processAction(null);
			}
		}

		/// <summary>
		/// Three modes: replace the selection (neither toggle nor extendRange), toggle one item, or
		/// extend a process range from the previous anchor. Afterwards a single selected process
		/// or, when asked, a single step raises entry-selected, and all entries are refreshed if
		/// anything changed.
		/// </summary>
		public void SelectItem(ProcessElement process, StepBase step, StepExitType exitType, bool additive, bool raiseStepSelected = false, bool toggle = false, bool extendRange = false)
		{
			SelectionUpdateContext context = new SelectionUpdateContext();
			context.Owner = this;
			context.Additive = additive;
			context.Changed = false;
			if (exitType != this.exitType)
			{
				this.exitType = exitType;
				context.Changed = true;
			}
			// Replace runs only when the target differs from the current single selection.
			// Reselecting the lone selected step, or the lone process with a null step, changes
			// nothing. With two processes selected, clicking one replaces the selection because
			// there is no single process to match.
			if (!toggle && !extendRange && (GetSingleSelectedStep() != step || (step == null && GetSingleSelectedProcess() != process)))
			{
				selectedSteps.Clear();
				selectedProcesses.Clear();
				// An additive replace marks the new selection as wrapped.
				wrapSelection = context.Additive;
				DispatchSelection(process, step, context.AddProcessToSelection, context.AddStepToSelection);
				context.Changed = true;
				if (selectionHandler != null)
				{
					selectionHandler.SelectObjects(Enumerable.ToArray(Enumerable.Select(GetSelectedObjects(), context.WrapSelectable)), Model);
				}
			}
			else if (toggle && !extendRange)
			{
				DispatchSelection(process, step, context.ToggleProcess, context.ToggleStep);
				if (selectionHandler != null)
				{
					selectionHandler.SelectObjects(Enumerable.ToArray(Enumerable.Select(GetSelectedObjects(), context.WrapForProcessSelection)), Model);
				}
			}
			else if (extendRange)
			{
				// Range mode selects processes only, so steps are dropped first. The range is
				// built from the ordered source list, from the previous anchor to this process.
				selectedSteps.Clear();
				IEnumerable<ProcessElement> allProcesses = GetAllProcesses();
				IEnumerable<ProcessElement> range = GetProcessRange(allProcesses, process);
				if (!toggle)
				{
					selectedProcesses.Clear();
				}
				foreach (ProcessElement item in range)
				{
					selectedProcesses.Add(item);
				}
				// When the anchor or target is missing from the source, the range is empty and the
				// clicked process is selected alone.
				if (selectedProcesses.Count == 0)
				{
					selectedProcesses.Add(process);
				}
				context.Changed = true;
				if (selectionHandler != null)
				{
					selectionHandler.SelectObjects(Enumerable.ToArray(Enumerable.Select(GetSelectedObjects(), context.WrapForStepSelection)), Model);
				}
			}
			// Both conditions of the step branch are always evaluated, and only a single step
			// raises the event.
			if (GetSingleSelectedProcess() != null)
			{
				ConnectorGrid processEntry = entries.Find(context.MatchesOwnerProcess);
				if (processEntry != null)
				{
					RaiseEntrySelected(processEntry, null);
				}
			}
			else if ((GetSingleSelectedStep() != null) & raiseStepSelected)
			{
				ConnectorGrid stepEntry = entries.Find(context.MatchesOwnerStep);
				if (stepEntry != null)
				{
					RaiseEntrySelected(stepEntry, GetSingleSelectedStep());
				}
			}
			if (context.Changed)
			{
				entries.ForEach(SharedDelegates.RefreshAction ?? (SharedDelegates.RefreshAction = SharedDelegates.Instance.RefreshEntry));
			}
			// The anchor is updated even when process is null; a following range selection then
			// finds no range and selects just its target.
			lastProcess = process;
		}

		public void A(ProcessElement process, StepBase step, StepExitType exitType, bool additive, bool raiseStepSelected = false, bool toggle = false, bool extendRange = false)
		{
			// Passes every argument unchanged to SelectItem.
			SelectItem(process, step, exitType, additive, raiseStepSelected, toggle, extendRange);
		}

		public void SelectElement(ProcessElement process, StepBase step, StepExitType exitType, bool additive, bool raiseStepSelected = false, bool toggle = false, bool extendRange = false)
		{
			// Passes every argument unchanged to SelectItem.
			SelectItem(process, step, exitType, additive, raiseStepSelected, toggle, extendRange);
		}

		/// <summary>
		/// Walks the processes in order and starts at whichever of the anchor and the target comes
		/// first, then stops after the other, both included. For order A, B, C, D with anchor D and
		/// target B, the result is B, C, D. If anchor and target are the same, only that process is
		/// returned. If the end never appears, the list runs to the end of the sequence.
		/// </summary>
		private IEnumerable<ProcessElement> GetProcessRange(IEnumerable<ProcessElement> processes, ProcessElement lastStepProcess)
		{
			List<ProcessElement> list = new List<ProcessElement>();
			ProcessElement endProcess = null;
			foreach (ProcessElement item in processes)
			{
				if (endProcess == null)
				{
					if (item == lastProcess)
					{
						endProcess = lastStepProcess;
					}
					else if (item == lastStepProcess)
					{
						endProcess = lastProcess;
					}
				}
				if (endProcess != null)
				{
					list.Add(item);
					if (item == endProcess)
					{
						break;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// A single process or a single step maps directly to its entry. Otherwise every selected
		/// step must resolve to the same entry, or the result is null; with no selected steps the
		/// loop adds nothing and the result is also null.
		/// </summary>
		public ConnectorGrid FindEntryForSelection()
		{
			if (GetSingleSelectedProcess() != null)
			{
				return entries.Find(ContainsSelectedProcess);
			}
			if (GetSingleSelectedStep() != null)
			{
				return entries.Find(OwnsSelectedStepProcess);
			}
			if (GetSelectedSteps() != null)
			{
				ConnectorGrid result = null;
				using IEnumerator<StepBase> enumerator = GetSelectedSteps().GetEnumerator();
				while (enumerator.MoveNext())
				{
					StepFilterContext filter = new StepFilterContext();
					filter.Step = enumerator.Current;
					ConnectorGrid entry = entries.Find(filter.MatchesStep);
					if (result == null)
					{
						result = entry;
					}
					else if (result != entry)
					{
						return null;
					}
				}
				return result;
			}
			return null;
		}

		public ConnectorGrid GetGrid()
		{
			// Same as FindEntryForSelection.
			return FindEntryForSelection();
		}

		/// <summary>
		/// The process whose entry holds the whole selection, or null.
		/// </summary>
		public ProcessElement GetProcess()
		{
			return FindEntryForSelection()?.Container();
		}

		/// <summary>
		/// The position of the single selected step in its process's steps; -1 when no single step
		/// is selected or it is not among them.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				StepBase step = GetSingleSelectedStep();
				ProcessElement process = GetProcess();
				if (step == null || process == null)
				{
					return -1;
				}
				return process.Steps().IndexOf(step);
			}
		}

		/// <summary>
		/// Interface processes come first, each enabled unless bound while the runtime runs.
		/// Standalone, non-deprecated experiments follow, then the whole list is sorted with
		/// interface items ahead and names in order.
		/// </summary>
		public IList<IProcessInfo> GetProcessItems()
		{
			ProcessListBuilder builder = new ProcessListBuilder();
			builder.Owner = this;
			builder.Items = new List<IProcessInfo>();
			List<INamedIndex> list = new List<INamedIndex>();
			Model.GetInterfaceProcessInformation(list);
			list.ForEach(builder.AddInterfaceProcess);
			Model.Experiments2.FindAll(SharedDelegates.StandalonePredicate ?? (SharedDelegates.StandalonePredicate = SharedDelegates.Instance.IsStandalone)).ForEach(builder.AddProcess);
			builder.Items.Sort(SharedDelegates.ItemComparison ?? (SharedDelegates.ItemComparison = SharedDelegates.Instance.CompareItems));
			return builder.Items;
		}

		public IList<IProcessInfo> GetMenuItems()
		{
			// Same list as GetProcessItems.
			return GetProcessItems();
		}

		/// <summary>
		/// Resolves the chosen item to a process, asking the model for interface items and letting
		/// it create one when create is true. The process is selected only if an entry shows it.
		/// The return value is the process only when the model reports it as new, and null
		/// otherwise.
		/// </summary>
		public ProcessElement SelectProcessItem(IProcessInfo item, bool create)
		{
			ProcessMatcher matcher = new ProcessMatcher();
			ProcessElement result = null;
			matcher.Target = null;
			switch (item)
			{
			case DorvetecProcessItem processItem:
				matcher.Target = processItem.Process;
				break;
			case InterfaceProcessItem interfaceItem:
			{
				FacilityModel.ResolvedInterfaceProcess resolved = Model.ResolveInterfaceProcessItem(interfaceItem.InterfaceProcess, create);
				matcher.Target = resolved.Process;
				if (resolved.IsNew)
				{
					result = matcher.Target;
				}
				break;
			}
			}
			ConnectorGrid entry = entries.Find(matcher.MatchesTarget);
			if (entry != null)
			{
				SelectItem(matcher.Target, null, StepExitType.None, entry.IsBusy(), false, false, false);
			}
			return result;
		}

		public IDisposable LoadTransaction()
		{
			// A using statement accepts null, so callers can still wrap work in this call.
			return null;
		}

		public void UpdateErrors()
		{
		}

		public void NotifyOtherContextBound(IErrorTracker bindingContext)
		{
		}

		/// <summary>
		/// Editable unless the process's hierarchy in the model is read-only.
		/// </summary>
		private bool IsProcessEditable(ProcessElement process)
		{
			return !process.IsInHierarchyOf(Model).IsReadOnly;
		}

		/// <summary>
		/// A step is editable when the process that owns it is.
		/// </summary>
		private bool IsStepEditable(StepBase step)
		{
			return !step.Process.IsInHierarchyOf(Model).IsReadOnly;
		}

		private void SetPendingTraceLevel(StepTraceLevel traceLevel)
		{
			pendingTraceLevel = traceLevel;
		}

		private void SetPendingColor(Color color)
		{
			pendingColor = color;
		}

		/// <summary>
		/// Predicate for the entry of the single selected process, used when copying its image.
		/// </summary>
		private bool OwnsSelectedProcess(ConnectorGrid entry)
		{
			return entry.OwnsContainer(GetSingleSelectedProcess());
		}

		/// <summary>
		/// Predicate used by FindEntryForSelection for a single selected process.
		/// </summary>
		private bool ContainsSelectedProcess(ConnectorGrid entry)
		{
			return entry.OwnsContainer(GetSingleSelectedProcess());
		}

		/// <summary>
		/// Only valid while exactly one step is selected, because it reads that step's process.
		/// </summary>
		private bool OwnsSelectedStepProcess(ConnectorGrid entry)
		{
			return entry.OwnsContainer(GetSingleSelectedStep().Process);
		}
	}
}
