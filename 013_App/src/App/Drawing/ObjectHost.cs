using System;
using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using AgentModel;
using AgentPopulations;
using AldaLix;
using App.Adapters;
using App.Facility;
using App.Gauges;
using Displays;
using PropertyGrid;

namespace App.Drawing
{
	/// <summary>
	/// A graphics container that belongs to a facility model: the facility view's graphics and the
	/// dashboard's, drawn together with the graphics of the model's objects, which the container
	/// keeps beside its own elements.
	/// </summary>
	internal abstract class ObjectHost : GraphicsContainer, IDisposable
	{
		private readonly FacilityModel facility;

		/// <summary>The graphics of the model's objects and links, shown but not among the container's own elements.</summary>
		private readonly List<IDisplayContainer> registeredObjects = new List<IDisplayContainer>();

		private ExperimentRunner runner;

		private int bulkChangeDepth;

		private bool refreshPending;

		private int refreshSuspension;

		private readonly List<IDisplayContainer> pendingRefreshes = new List<IDisplayContainer>();

		private int updateDeferral;

		private readonly List<KeyValuePair<object, object>> pendingUpdates = new List<KeyValuePair<object, object>>();

		private int removalDeferral;

		private readonly List<IDisplayContainer> pendingRemovals = new List<IDisplayContainer>();

		protected ObjectHost(FacilityModel facility, ISelectionHandler selectionHandler)
			: base(selectionHandler, facility?.ModelContext)
		{
			this.facility = facility;
			// The facility tells the object graphics (and what a kind of host adds) of changes to
			// the objects they show.
			facility?.ForEachObject(new Action<Action<IParentObjectListener>>(ForEachChildObjectChangeListener));
		}

		/// <summary>The facility model whose graphics these are.</summary>
		public FacilityModel GetFacility()
		{
			return facility;
		}

		/// <summary>The facility model, under the short name callers reach it by (it hides the container's list of layers).</summary>
		public new FacilityModel X()
		{
			return GetFacility();
		}

		public FacilityModel GetFacilityModel()
		{
			return GetFacility();
		}

		public FacilityModel GetModel()
		{
			return GetFacility();
		}

		/// <summary>The graphics belong to their facility model alone (not to a model derived from it).</summary>
		public override bool IsAssociatedWith(App.Model.PropertyGridContext context)
		{
			return facility != null && ReferenceEquals(facility, context);
		}

		/// <summary>The run the graphics are shown for: the one attached, else the facility's own.</summary>
		public ExperimentRunner GetHostView()
		{
			return runner ?? facility?.Runtime;
		}

		/// <summary>
		/// Shows the graphics for the run: as a placed object's dashboard (RunSpaceDisplay) follows its
		/// runner, each new and each refreshed run updates them with its run space, a reset takes them back.
		/// </summary>
		public void AttachRunner(ExperimentRunner runner)
		{
			if (this.runner != null)
			{
				Unsubscribe();
			}
			this.runner = runner;
			if (runner != null)
			{
				Subscribe();
			}
		}

		private void Subscribe()
		{
			runner.AddReplacementRequested(new EventHandler(OnRunSpaceChanged));
			runner.AddRefreshed(OnRunSpaceChanged);
			runner.AddRunReset(OnRunSpaceReset);
		}

		private void Unsubscribe()
		{
			runner.RemoveReplacementRequested(new EventHandler(OnRunSpaceChanged));
			runner.RemoveRefreshed(OnRunSpaceChanged);
			runner.b(OnRunSpaceReset);
		}

		private void OnRunSpaceChanged(object sender, EventArgs e)
		{
			UpdateGraphics(DisplayGroupKind.Animated, ((ExperimentRunner)sender).ActiveModel?.GetRootRunSpace(), AnimationUpdateContext);
		}

		private void OnRunSpaceReset(object sender, EventArgs e)
		{
			UpdateGraphics(DisplayGroupKind.Static, null, null);
		}

		private void UpdateGraphics(DisplayGroupKind kind, ObjectRunSpace runSpace, PlacementContext placement)
		{
			foreach (IDisplayInstance display in y())
			{
				display.UpdateGraphics(kind, RenderTarget, this, Vector3.UNIT_SCALE, null, runSpace, placement);
			}
		}

		public void AttachRuntime(ExperimentRunner runtime)
		{
			AttachRunner(runtime);
		}

		/// <summary>The animation context animated graphics are placed with; none in the base.</summary>
		protected virtual PlacementContext AnimationUpdateContext => null;

		/// <summary>Shows the graphic of a model object (or link) in the container.</summary>
		protected void RegisterObject(IDisplayContainer item)
		{
			if (!registeredObjects.Contains(item))
			{
				registeredObjects.Add(item);
			}
		}

		protected void UnregisterObject(IDisplayContainer item)
		{
			registeredObjects.Remove(item);
		}

		internal override IEnumerable<IDisplayContainer> ExistingObjects
		{
			get { return registeredObjects.Concat(base.ExistingObjects); }
		}

		/// <summary>Drops the graphics of the model's objects, with their names.</summary>
		protected virtual void ClearExistingObjects()
		{
			foreach (IDisplayContainer item in registeredObjects)
			{
				SetObjectName(item, null);
			}
			registeredObjects.Clear();
		}

		/// <summary>Calls the action for each shown graphic that listens to its object, then for what a kind of host adds.</summary>
		private void ForEachChildObjectChangeListener(Action<IParentObjectListener> act)
		{
			foreach (IParentObjectListener listener in ExistingObjects.OfType<IParentObjectListener>().ToList())
			{
				act(listener);
			}
			AdditionalForEachChildObjectChangeListener(act);
		}

		protected virtual void AdditionalForEachChildObjectChangeListener(Action<IParentObjectListener> act)
		{
		}

		/// <summary>Starts a change of many objects: the display is refreshed once, when the outermost change ends.</summary>
		protected void BeginBulkChange()
		{
			bulkChangeDepth++;
		}

		protected void EndBulkChange()
		{
			if (bulkChangeDepth > 0 && --bulkChangeDepth == 0 && refreshPending)
			{
				RefreshDisplay();
			}
		}

		/// <summary>Tells whoever shows the container that it changed as a whole.</summary>
		protected void RefreshDisplay()
		{
			if (bulkChangeDepth > 0)
			{
				refreshPending = true;
				return;
			}
			refreshPending = false;
			NotifyChanged(null, null, true);
		}

		/// <summary>Tells whoever shows the container that one element's look changed.</summary>
		public void RefreshDisplay(IDisplayContainer element)
		{
			NotifyChanged(element, null, true);
		}

		// The button tells the container under this name after it compiled its expression again.
		public void b(IDisplayContainer element) => RefreshDisplay(element);

		/// <summary>The scene the element graphics are built in: the one the container is shown in.</summary>
		public App.ModelHelper.IModelScene RenderTarget => Host;

		/// <summary>The graphic shown for an element, or null while it has none.</summary>
		public IDisplayInstance GetDisplay(IDisplayContainer element)
		{
			IDisplayInstance display;
			return element != null && displays.TryGetValue(element, out display) ? display : null;
		}

		public override IDisplayInstance G(IDisplayContainer element) => GetDisplay(element);

		/// <summary>
		/// The number of vertices a link graphic is drawn through: its link's points, begin and end
		/// included (the line takes all of them); zero for an element that is no link graphic.
		/// </summary>
		protected int GetVertexCount(IDisplayContainer element)
		{
			IPathSegment segment = element as IPathSegment;
			return segment != null ? segment.GetLink().AllPoints().Count() : 0;
		}

		/// <summary>The graphics shown, one per element.</summary>
		public IEnumerable<IDisplayInstance> GetGraphics()
		{
			return y();
		}

		/// <summary>Builds an element's graphic again (or takes it away once the element is no longer shown); while refresh is suspended it waits until refresh resumes.</summary>
		public void RefreshGraphics(IDisplayContainer element)
		{
			if (element == null)
			{
				return;
			}
			if (refreshSuspension > 0)
			{
				if (!pendingRefreshes.Contains(element))
				{
					pendingRefreshes.Add(element);
				}
				return;
			}
			DestroyGraphics(element);
			if (RenderTarget != null && ExistingObjects.Contains(element))
			{
				IDisplayInstance display = element.CreateDisplayInstance(RenderTarget, this, CreateReasonFor(element), Vector3.ZERO);
				if (display != null)
				{
					displays[element] = display;
				}
			}
		}

		/// <summary>Takes an element's graphic away; while removals are deferred it goes when the outermost deferral ends.</summary>
		public void RemoveGraphics(IDisplayContainer element)
		{
			if (element == null)
			{
				return;
			}
			if (removalDeferral > 0)
			{
				if (!pendingRemovals.Contains(element))
				{
					pendingRemovals.Add(element);
				}
				return;
			}
			pendingRefreshes.Remove(element);
			DestroyGraphics(element);
		}

		private void DestroyGraphics(IDisplayContainer element)
		{
			IDisplayInstance display;
			if (displays.TryGetValue(element, out display))
			{
				displays.Remove(element);
				display.DestroyGraphics(null);
			}
		}

		/// <summary>Holds back graphic rebuilds until the matching ResumeRefresh; each element waiting is rebuilt once then.</summary>
		protected void SuspendRefresh()
		{
			refreshSuspension++;
		}

		protected void ResumeRefresh()
		{
			if (refreshSuspension == 0 || --refreshSuspension > 0)
			{
				return;
			}
			List<IDisplayContainer> waiting = pendingRefreshes.ToList();
			pendingRefreshes.Clear();
			foreach (IDisplayContainer element in waiting)
			{
				RefreshGraphics(element);
			}
		}

		/// <summary>Holds back change notices until the scope is disposed; each changed element is told of once then.</summary>
		protected IDisposable DeferUpdates()
		{
			updateDeferral++;
			return new Deferral(EndDeferUpdates);
		}

		/// <summary>The same deferral, under the name undoable edits reach it by.</summary>
		public IDisposable SuspendUpdates()
		{
			return DeferUpdates();
		}

		private void EndDeferUpdates()
		{
			if (--updateDeferral > 0)
			{
				return;
			}
			List<KeyValuePair<object, object>> waiting = pendingUpdates.ToList();
			pendingUpdates.Clear();
			foreach (KeyValuePair<object, object> update in waiting)
			{
				base.NotifyChanged(update.Key, update.Value, true);
			}
		}

		public override void NotifyChanged(object changed, object detail, bool refresh = true)
		{
			if (updateDeferral > 0)
			{
				if (!pendingUpdates.Any(update => ReferenceEquals(update.Key, changed)))
				{
					pendingUpdates.Add(new KeyValuePair<object, object>(changed, detail));
				}
				return;
			}
			base.NotifyChanged(changed, detail, refresh);
		}

		/// <summary>Holds back taking away the graphics of removed elements until the scope is disposed.</summary>
		protected IDisposable DeferRemovals()
		{
			removalDeferral++;
			return new Deferral(EndDeferRemovals);
		}

		private void EndDeferRemovals()
		{
			if (--removalDeferral > 0)
			{
				return;
			}
			List<IDisplayContainer> waiting = pendingRemovals.ToList();
			pendingRemovals.Clear();
			foreach (IDisplayContainer element in waiting)
			{
				RemoveGraphics(element);
			}
		}

		/// <summary>An element that enters the container comes with its graphic.</summary>
		protected override void OnObjectAdded(IDisplayContainer element)
		{
			base.OnObjectAdded(element);
			RefreshGraphics(element);
		}

		/// <summary>An element that leaves the container leaves with its graphic.</summary>
		protected override void OnObjectRemoving(IDisplayContainer element, AgentPopulations.ChangeKind.RemoveKind kind)
		{
			RemoveGraphics(element);
			base.OnObjectRemoving(element, kind);
		}

		/// <summary>An element has left the container (after OnObjectRemoving, once it is out): the symbol built from the graphics is stale and listeners are told.</summary>
		protected virtual void OnObjectRemoved(IDisplayContainer element, AgentPopulations.ChangeKind.RemoveKind kind)
		{
			InvalidateSymbol();
			NotifyChanged(element, null, true);
		}

		/// <summary>The order a graphic is sorted in among the others; a kind of host ranks its own kinds of graphics, the rest come last.</summary>
		protected virtual int SortValueFor(object item)
		{
			return 3;
		}

		/// <summary>What a symbol is built from the graphics for: the symbol of the model's objects, or the look of the model's objects placed in another model.</summary>
		public enum SymbolKind
		{
			Standard,
			ExternalView,
		}

		private SymbolDefinition currentSymbol;

		/// <summary>Whether a graphic goes into a symbol of that kind; the base takes every graphic.</summary>
		protected virtual bool IncludeInSymbol(IDisplayContainer item, SymbolKind kind)
		{
			return true;
		}

		/// <summary>Adds what a kind of host contributes to the symbol beside its own graphics; none in the base.</summary>
		protected virtual void BuildAdditionalThingsIntoSymbol(ref SymbolDefinition symbol, SymbolKind kind)
		{
		}

		/// <summary>Puts the graphics that go into a symbol of that kind into the symbol (made when null), then what a kind of host adds.</summary>
		public void BuildSymbol(ref SymbolDefinition symbol, SymbolKind kind)
		{
			if (symbol == null)
			{
				symbol = new SymbolDefinition(GetModelContext());
				symbol.SetPolicy(this);
			}
			foreach (IDisplayContainer item in ExistingObjects.ToList())
			{
				if (IncludeInSymbol(item, kind))
				{
					symbol.GetGraph().A(item, false);
				}
			}
			BuildAdditionalThingsIntoSymbol(ref symbol, kind);
		}

		/// <summary>The symbol built from the graphics, built once and kept until the graphics change.</summary>
		public SymbolDefinition GetCurrentSymbol()
		{
			if (currentSymbol == null)
			{
				BuildSymbol(ref currentSymbol, SymbolKind.Standard);
			}
			return currentSymbol;
		}

		/// <summary>Drops the symbol built from the graphics, so that the next request builds it again.</summary>
		protected virtual void InvalidateSymbol()
		{
			if (currentSymbol != null)
			{
				currentSymbol.Dispose();
				currentSymbol = null;
			}
		}

		/// <summary>The graphics keep no errors of their own to report.</summary>
		public virtual void UpdateErrors()
		{
		}

		/// <summary>While a model loads, graphic rebuilds and change notices are held and made once, when the returned scope is disposed.</summary>
		public IDisposable LoadTransaction()
		{
			SuspendRefresh();
			IDisposable updates = DeferUpdates();
			return new Deferral(() =>
			{
				updates.Dispose();
				ResumeRefresh();
			});
		}

		/// <summary>Another graphics context of the facility was bound: a symbol built with its graphics is stale.</summary>
		public virtual void NotifyOtherContextBound(PropertyGrid.IErrorTracker other)
		{
			InvalidateSymbol();
		}

		/// <summary>Ends a deferral once, when disposed.</summary>
		private sealed class Deferral : IDisposable
		{
			private Action end;

			public Deferral(Action end)
			{
				this.end = end;
			}

			public void Dispose()
			{
				Action ending = end;
				end = null;
				ending?.Invoke();
			}
		}

		public StatusLabel CreateStatusLabel(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StatusLabel(minCorner, maxCorner, this), notify);
		}

		public StatusLabel CreateStatusShape(Vector3 minCorner, Vector3 maxCorner)
		{
			return CreateStatusLabel(minCorner, maxCorner);
		}

		public StatusTableObject CreateStatusTable(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StatusTableObject(minCorner, maxCorner, this), notify);
		}

		public StatusChart CreateStatusChartObject(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StatusChart(minCorner, maxCorner, this), notify);
		}

		public StatusChart b(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return CreateStatusChartObject(minCorner, maxCorner, notify);
		}

		public StatusChartBar CreateStatusChart(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StatusChartBar(minCorner, maxCorner, this), notify);
		}

		public StatusChartBar c(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return CreateStatusChart(minCorner, maxCorner, notify);
		}

		public StatusChart2 C(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StatusChart2(minCorner, maxCorner, this), notify);
		}

		public StackedBarObject CreateStackedBar(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new StackedBarObject(minCorner, maxCorner, this), notify);
		}

		public StackedBarObject E(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return CreateStackedBar(minCorner, maxCorner, notify);
		}

		public CircleGauge D(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new CircleGauge(minCorner, maxCorner, this), notify);
		}

		public LinearGauge2 d(Vector3 minCorner, Vector3 maxCorner, bool notify = true)
		{
			return A(new LinearGauge2(minCorner, maxCorner, this), notify);
		}

		public ButtonObject e(Vector3 location, Vector3 size, bool notify = true)
		{
			return A(new ButtonObject(location, size, this), notify);
		}

		/// <summary>
		/// Adds the queue drawn along the given nodes, as the other Create methods add their
		/// objects.
		/// </summary>
		public virtual QueueShape CreateQueue(List<Vector3> nodes, bool notify)
		{
			return A(new QueueShape(nodes, this), notify);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				AttachRunner(null);
				facility?.DetachListenerSource(new Action<Action<IParentObjectListener>>(ForEachChildObjectChangeListener));
			}
		}
	}
}
