/*
 * Keeps a facility's 3D view in step with its model. Every model element and connector gets one
 * graphic wrapper: a ChartSettings for objects, an IPathSegment for network links, each held in a
 * dictionary keyed by the model object. Facility events wired up in WireUp create, move, rotate,
 * hide, restore and refresh those wrappers and pass each change on as an Updated notice. A parent
 * view's changes are reconciled against this view's graphics and forwarded too. During a run,
 * frame events place the agent population, create one DisplayController per agent when it is first
 * placed, and clear the displays of agents that were not placed before the frame ended. The view
 * also owns named views, watch lists, per-run-space indices and extra properties, lazily built
 * symbols, and the XML reading and writing of its graphics and animation settings.
 */
using ChangeKind = AgentPopulations.ChangeKind;
using System;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentPopulations;
using App.Adapters;
using App.Containers;
using App.Drawing;
using App.Facility;
using App.Gauges;
using App.Inventory;
using App.Memory;
using App.Model2;
using App.ModelHelper;
using App.Support;
using Displays;
using Engine;
using Presentation;
using PropertyGrid;
using App.Links;
using Sim = Dorvetec;
using ObjectChangeKind = AgentPopulations.ChangeKind.ObjectChangeKind;
using RemoveKind = AgentPopulations.ChangeKind.RemoveKind;

namespace App.Tokens
{
	/// <summary>
	/// Facility view window
	/// </summary>
	internal sealed class ObjectView : ObjectHost, IErrorTracker, IRunSpaceHost, GalteZa.Graphics.IModelGraphics
	{
		/// <summary>
		/// Initialize a new instance of a view window
		/// </summary>
		/// <param name="parent">Owning run</param>
		/// <param name="virtualSite">Associated selection handler</param>
		public ObjectView(ExperimentRunner parent, ISelectionHandler virtualSite)
			: this(parent == null ? null : parent.GetFacilityModel(), virtualSite)
		{
			// Runs after the other constructor has subscribed to the facility and created a
			// graphic for every existing element and connector.
			base.AttachRunner(parent);
		}

		/// <summary>
		/// Graphic wrapper of each non-link model object, keyed by the object itself. There is at
		/// most one per object: CreateObjectNode adds a wrapper only when the key is absent, and
		/// HideObject removes the key when the graphic is hidden.
		/// </summary>
		private Dictionary<AttachedObjectType, ChartSettings> objectNodes = new Dictionary<AttachedObjectType, ChartSettings>();

		/// <summary>
		/// Same role as objectNodes but for network links, kept apart so that link-only work
		/// (animation refresh, linked-segment updates, agent visits) reads just the links.
		/// </summary>
		private Dictionary<NetworkLink, IPathSegment> linkNodes = new Dictionary<NetworkLink, IPathSegment>();

		/// <summary>
		/// Objects whose move has started but not yet finished. Its count decides when refresh is
		/// suspended and resumed, so nested or overlapping moves suspend refresh only once.
		/// </summary>
		private Stack<AttachedObjectType> movingObjects = new Stack<AttachedObjectType>();

		#region Virtual Space Interface

		/// <summary>
		/// Create a queue in the view window
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="isFirstInSeries"></param>
		/// <returns></returns>
		public override QueueShape CreateQueue(List<AldaLix.Vector3> nodes, bool isFirstInSeries)
		{
			var queue = new QueueShape(nodes, (ObjectHost)this) { };
			return this.AddObject<QueueShape>(queue, isFirstInSeries);
		}

		public QueueShape CreateNamedQueue(List<AldaLix.Vector3> nodes, ChartSettings element, string Name)
		{
			var queue = new QueueShape(nodes, (ObjectHost)this, Name);
			// The shape is bound to the model object behind the wrapper before AddObject registers
			// it. This lets OnObjectAdded, when the shape is an IAttachable, find that wrapper and
			// add the shape to its attached list.
			queue.AttachedObject = element.GetObject();
			return this.AddObject<QueueShape>(queue);
		}

		public StatusLabel CreateLocatorObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			// The Create…Object methods below share one pattern: build the shape between the two
			// positions against this view, bind it to the model object behind element, then
			// register it through AddObject.
			return this.AddObject<StatusLabel>(new StatusLabel(fromPosition, toPosition, this)
			{
				attachedObject = element.GetObject()
			});
		}

		public StatusTableObject CreateRouteObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			return this.AddObject<StatusTableObject>(new StatusTableObject(fromPosition, toPosition, this)
			{
				AttachedInstance = element.GetObject()
			});
		}

		public StatusChart CreateTextObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			var ent = new StatusChart(fromPosition, toPosition, this);
			ent.SetAssociatedObjectInstance(element.GetObject());
			// Title and both axis labels start empty rather than with whatever the chart
			// constructor sets.
			ent.SetTitle(string.Empty);
			ent.SetXAxisLabel(string.Empty);
			ent.SetYAxisLabel(string.Empty);
			return this.AddObject<StatusChart>(ent);
		}

		public StatusChart2 CreateLabelObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element, string chainName)
		{
			var ent = new StatusChart2(fromPosition, toPosition, (GraphicsContainer)this, chainName);
			ent.SetAssociatedObject(element.GetObject());
			return this.AddObject<StatusChart2>(ent);
		}

		public StatusChartBar CreateCaptionObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element, string chainName)
		{
			var ent = new StatusChartBar(fromPosition, toPosition, (GraphicsContainer)this, chainName);
			ent.SetAssociatedObject(element.GetObject());
			return this.AddObject<StatusChartBar>(ent);
		}

		public CircleGauge CreateGateObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			return this.AddObject<CircleGauge>(new CircleGauge(fromPosition, toPosition, this) { AttachedTarget = element.GetObject() });
		}

		public LinearGauge2 CreateBoxObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			return this.AddObject<LinearGauge2>(new LinearGauge2(fromPosition, toPosition, this) { HostObject = element.GetObject() });
		}

		public FloorLabel CreateDoorObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			return this.AddObject<FloorLabel>(new FloorLabel(fromPosition, toPosition, this) { attachedObject = element.GetObject() });
		}

		public StackedBarObject CreateStripObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			var conveyorTransfer = new StackedBarObject(fromPosition, toPosition, this);
			conveyorTransfer.SetAttachedObject(element.GetObject());
			return this.AddObject<StackedBarObject>(conveyorTransfer);
		}

		public ButtonObject CreateGroupObject(AldaLix.Vector3 fromPosition, AldaLix.Vector3 toPosition, ChartSettings element)
		{
			ButtonObject ent = new ButtonObject(fromPosition, toPosition, this);
			ent.SetAttachedObject(element.GetObject());
			return this.AddObject<ButtonObject>(ent);
		}

		#endregion //Virtual Space Interface

		/// <summary>
		/// Root run space of the active run, or null when no run is active
		/// </summary>
		public global::App.Facility.ObjectRunSpace ObjectRunSpace { get { return this.GetHostView().IsRunActive() ? this.GetHostView().ActiveModel.GetRootRunSpace() : null; } }

		#region ExistingObjects

		/// <summary>
		/// Get the collection of all object symbols and links that are in the window
		/// </summary>
		internal override IEnumerable<IDisplayContainer> ExistingObjects
		{
			get
			{
				// Order is this view's object wrappers, then its link segments, then the parent
				// view's list (which takes in that view's own parent in the same way), then the
				// base host's objects. Nothing removes duplicates.
				IEnumerable<IDisplayContainer> existingObjects = ((IEnumerable<IDisplayContainer>)this.objectNodes.Values).Concat((IEnumerable<IDisplayContainer>)this.linkNodes.Values);
				if (this.GetParentView() != null)
					existingObjects = existingObjects.Concat(this.GetParentView().ExistingObjects);

				return existingObjects.Concat(base.ExistingObjects);
			}
		}

		#endregion ExistingObjects

		#region "Accessors"

		/// <summary>
		/// An object that says it is not owned by this view's facility belongs to an enclosing
		/// facility and is shown as Inherited. Everything else, including objects without
		/// IOwnershipCheck, gets the base host's role.
		/// </summary>
		internal override DisplayRole CreateReasonFor(IDisplayContainer @object)
		{
			IOwnershipCheck check = @object as IOwnershipCheck;
			if (check != null && !check.IsOwnedBy(base.GetFacility()))
				return DisplayRole.Inherited;
			else
				return base.CreateReasonFor(@object);
		}

		/// <summary>
		/// Get the graphic wrapper for the object
		/// </summary>
		/// <param name="node">The object</param>
		/// <returns></returns>
		public ChartSettings GetObjectNode(AttachedObjectType node)
		{
			// TryGetValue leaves n null on a miss, so hidden, foreign or never-created objects
			// yield null rather than an exception.
			ChartSettings n = null;
			this.objectNodes.TryGetValue(node, out n);
			return n;
		}

		/// <summary>
		/// Get the graphic wrapper for the link
		/// </summary>
		/// <param name="link">The link</param>
		/// <returns></returns>
		public IPathSegment GetLinkNode(NetworkLink link)
		{
			// Null for links that have no segment in this view.
			IPathSegment l = null;
			this.linkNodes.TryGetValue(link, out l);
			return l;
		}

		/// <summary>
		/// Query if an object has been added to the view window
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool ContainsObject(AttachedObjectType node)
		{
			// True only while the object has a graphic; HideObject removes the key, so a hidden
			// object reads false.
			return this.objectNodes.ContainsKey(node);
		}

		/// <summary>
		/// Show or hide an object
		/// </summary>
		/// <param name="node"></param>
		/// <param name="present"></param>
		public void SetObjectVisible(AttachedObjectType node, bool present)
		{
			// Showing an object that already has a graphic, or hiding one that has none, does
			// nothing: CreateObjectNode returns null for an existing wrapper and HideObject
			// returns null for an unknown one.
			if (present)
			{
				this.ShowObject(node);
			}
			else
			{
				this.HideObject(node);
			}
		}

		/// <summary>
		/// Clear the selection and select the graphic of <paramref name="node"/>
		/// </summary>
		/// <param name="node"></param>
		public void RefreshObject(AttachedObjectType node)
		{
			// Clearing first leaves the selection holding only this object's graphic; RedrawObject
			// alone would add to the current selection.
			this.ClearSelection();
			this.RedrawObject(node);
		}

		/// <summary>
		/// Add the graphic of <paramref name="node"/> to the selection
		/// </summary>
		/// <param name="node"></param>
		public void RedrawObject(AttachedObjectType node)
		{
			IPositionedObject selected = null;
			// Links and other objects sit in separate dictionaries, so the type test picks which
			// one to search. An object with no graphic leaves the selection unchanged.
			if (node is NetworkLink)
			{
				IPathSegment l = null;
				this.linkNodes.TryGetValue(node as NetworkLink, out l);
				selected = l;
			}
			else
			{
				ChartSettings n = null;
				this.objectNodes.TryGetValue(node, out n);
				selected = n;
			}

			if (selected != null)
			{
				((ChangeKind)this).AddToSelection(selected);
			}
		}

		#endregion "Accessors"

		#region Animation

		private bool animationEnabled;

		/// <summary>
		/// Gets a value indicating whether to perform animation
		/// </summary>
		public bool GetAnimationEnabled()
		{
			return this.animationEnabled;
		}

		/// <summary>
		/// Sets a value indicating whether to perform animation
		/// </summary>
		public void SetAnimationEnabled(bool value)
		{
			// Only link displays are touched: each link with a display redraws its Animated group
			// at unit scale, with no run space or placement context passed.
			this.animationEnabled = value;

			foreach (var amodel in this.linkNodes.Values)
			{
				var link = base.GetDisplay(amodel);
				if (link != null)
				{
					link.UpdateGraphics(DisplayGroupKind.Animated, this.RenderTarget, this,
						AldaLix.Vector3.UNIT_SCALE, null, null, null);
				}
			}
		}

		/// <summary>
		/// Stored only; within this class nothing but the getter reads it.
		/// </summary>
		private bool flagState;

		/// <summary>The view's on/off setting the controller's flag command shows checked (UpdateFlagState).</summary>
		public bool GetFlagState() => this.flagState;

		/// <summary>Sets the view's on/off setting (the controller's ToggleFlagState).</summary>
		public void SetFlagState(bool value) => this.flagState = value;

		/// <summary>
		/// Tells whoever shows the view that it changed as a whole, as after a link is drawn and
		/// given its bends.
		/// </summary>
		public void RefreshProperties()
		{
			base.RefreshDisplay();
		}

		/// <summary>
		/// True while the view shows a run: its host view has an active model.
		/// </summary>
		public bool IsLive()
		{
			// Checks only for a host view with an active model, unlike the ObjectRunSpace
			// property, which asks the host view whether a run is active.
			return this.GetHostView() != null && this.GetHostView().ActiveModel != null;
		}

		#endregion Animation

		#region Network View

		/// <summary>
		/// Created in OnRunInitialized when the run has an active model, and disposed on run reset
		/// or when the view is disposed. PlacePopulation does nothing while it is null.
		/// </summary>
		private PopulationTracker populationTracker;

		/// <summary>
		/// With None, showing a network refreshes only that network's links. Any other mode makes
		/// each show refresh the links of every shown network.
		/// </summary>
		private Sim.DorvetecEnums.ViewNetworksMode viewNetworksMode;

		/// <summary>
		/// Networks opened in this view, without duplicates, because AddView checks before adding.
		/// </summary>
		private readonly List<NetworkElementInstance> shownNetworks = new List<NetworkElementInstance>();

		/// <summary>
		/// Gets the networks shown
		/// </summary>
		public IList<NetworkElementInstance> GetViews()
		{
			return this.shownNetworks;
		}

		/// <summary>
		/// Show a network
		/// </summary>
		/// <param name="network">The network</param>
		public void AddView(NetworkElementInstance network)
		{
			// The refresh below runs even when the network was already shown, so calling AddView
			// again redraws its links.
			if (!this.shownNetworks.Contains(network))
			{
				this.shownNetworks.Add(network);
			}

			this.RefreshNetwork(network);
		}

		/// <summary>
		/// Close the referenced network
		/// </summary>
		/// <param name="network"></param>
		public void RemoveView(NetworkElementInstance network)
		{
			// The copy is taken before removal so the removed network's links are refreshed along
			// with the rest and can redraw without it.
			List<NetworkElementInstance> networkCopy = new List<NetworkElementInstance>(shownNetworks);
			shownNetworks.Remove(network);
			networkCopy.ForEach(this.RefreshNetworkLinks);
		}

		private void RefreshNetwork(NetworkElementInstance n)
		{
			// Under None only the given network's links get a notice. Otherwise every shown
			// network is refreshed, which includes n because AddView adds it first.
			if (this.viewNetworksMode == Sim.DorvetecEnums.ViewNetworksMode.None)
			{
				this.RefreshNetworkLinks(n);
				return;
			}

			this.RefreshNetworks();
		}

		private void RefreshNetworks()
		{
			this.shownNetworks.ForEach(this.RefreshNetworkLinks);
		}

		/// <summary>
		/// Asks the network for its links within this view's facility; links without a segment here
		/// are skipped by RefreshLink.
		/// </summary>
		private void RefreshNetworkLinks(NetworkElementInstance network)
		{
			foreach (var link in network.GetLinks(base.GetFacility()))
			{
				this.RefreshLink(link);
			}
		}

		private void RefreshLink(NetworkLink network)
		{
			IPathSegment l = null;
			// Sends an Updated notice for the link's segment with the flag set to true, the form
			// every change notice in this class uses.
			if (this.linkNodes.TryGetValue(network, out l))
			{
				((ChangeKind)this).NotifyChanged(l, ObjectChangeKind.Updated, true);
			}
		}

		/// <summary>
		/// Query if a network is visible
		/// </summary>
		/// <param name="network"></param>
		/// <returns></returns>
		public bool HasView(NetworkElementInstance network)
		{
			return this.shownNetworks.Contains(network);
		}

		/// <summary>
		/// Gets the network display mode
		/// </summary>
		public Sim.DorvetecEnums.ViewNetworksMode GetViewNetworksMode()
		{
			return this.viewNetworksMode;
		}

		/// <summary>
		/// Sets the network display mode
		/// </summary>
		public void SetViewNetworksMode(Sim.DorvetecEnums.ViewNetworksMode value)
		{
			this.viewNetworksMode = value;
			// After a mode change, the links of every shown network are refreshed at once.
			this.RefreshNetworks();
		}

		private void OnNetworkLinkAdded(object sender, FacilityModel.ElementPairEventArgs e)
		{
			// Adding or removing a network link here only refreshes the link's own segment, if it
			// has one. Creating or removing segments happens in OnObjectCreated, OnObjectDeleting
			// and HideLink.
			this.RefreshLink(e.Link());
		}

		private void OnNetworkLinkRemoved(object sender, FacilityModel.ElementPairEventArgs e)
		{
			this.RefreshLink(e.Link());
		}

		#endregion //Network View

		#region Views

		private NamedViewList namedViews;

		/// <summary>
		/// Get the collection of named views
		/// </summary>
		public IList<NamedView> GetViewList()
		{
			// Built on first request. The save code tests the field, not this getter, so saving
			// never creates an empty list.
			if (this.namedViews == null)
				this.namedViews = new NamedViewList(this);
			return this.namedViews;
		}

		/// <summary>
		/// Get the enumerated name for the next named view
		/// </summary>
		public string CreateNewViewName()
		{
			// The search starts at the current count. For example, with views named View0 and
			// View2 the count is 2, so View2 is tried first and found, then View3 is free and
			// returned. Gaps left by deleted views are stepped past by the loop.
			string name = "View";
			string name2 = null;
			int n = this.GetViewList().Count;
			while (this.FindView(name2 = name + n.ToString()) != null)
			{
				n++;
			}

			return name2;
		}

		private NamedView FindView(string viewName)
		{
			return this.GetViewList().FirstOrDefault(v => v.Name == viewName);
		}

		internal void OnViewMoved(NamedView view, int index)
		{
			// Moving, adding and deleting a view are all handled the same way: every watch list
			// window refreshes, whichever view changed.
			foreach (var ws in this.GetImageList())
			{
				ws.Refresh();
			}
		}

		internal void OnViewAdded(NamedView view)
		{
			foreach (var ws in this.GetImageList())
			{
				ws.Refresh();
			}
		}

		/// <summary>
		/// Synchronize <paramref name="view"/> over all watch list windows
		/// </summary>
		/// <param name="view"></param>
		internal void OnViewDeleted(NamedView view)
		{
			foreach (var w in this.GetImageList())
			{
				w.Refresh();
			}
		}

		#endregion //Views

		#region Watch Lists

		private ImageList2 watchLists;

		/// <summary>
		/// Gets the collection of watch list windows
		/// </summary>
		public ImageList2 GetImageList()
		{
			// Created on first request. HasAdditionalContentToWriteToXml and WriteBodyToXml call
			// this getter, so the list exists after any save.
			if (this.watchLists == null)
				this.watchLists = new ImageList2(this);

			return this.watchLists;
		}

		#endregion Watch Lists

		#region File Properties

		private CameraControlObject cameraControl;

		/// <summary>
		/// Get the camera settings
		/// </summary>
		public CameraControlObject GetStyleList()
		{
			// Camera settings are built once, on first request, and kept for the life of the view.
			if (this.cameraControl == null)
				this.cameraControl = new CameraControlObject(this);

			return this.cameraControl;
		}

		#endregion File Properties

		#region Custom Presentation Attributes

		/// <summary>
		/// Index per run space, filled by SetObjectIndex and by lookups that inherit a parent
		/// entity's index. Entries are dropped when the object's model changes, when an agent
		/// display is removed as unreferenced, and on run reset.
		/// </summary>
		private Dictionary<global::App.Facility.ObjectRunSpace, int> objectIndices = new Dictionary<global::App.Facility.ObjectRunSpace, int>();

		/// <summary>
		/// Set index for <paramref name="node"/>
		/// </summary>
		/// <param name="node"></param>
		/// <param name="context"></param>
		internal void SetObjectIndex(global::App.Facility.ObjectRunSpace node, int context)
		{
			this.GetObjectIndices()[node] = context;
		}

		/// <summary>
		/// Get index for node
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		internal int GetObjectIndex(global::App.Facility.ObjectRunSpace node)
		{
			// An explicit entry wins. For example, if a TravelingEntity has no entry but its
			// parent entity has the same definition and index 4, the lookup recurses to the
			// parent, stores 4 for the child and returns it.
			int val = 0;
			if (this.GetObjectIndices().TryGetValue(node, out val))
			{
				return val;
			}

			var intersection = node as TravelingEntity;
			if (intersection != null)
			{
				var parent = intersection.GetParentEntity();
				// Definitions are compared by reference, so only an entity nested in one of the
				// very same definition inherits its index.
				if (parent != null && (object)parent.Definition == (object)intersection.Definition)
				{
					int othercontext = this.GetObjectIndex((global::App.Facility.ObjectRunSpace)parent);

					if (othercontext != -1)
					{
						this.GetObjectIndices()[node] = othercontext;
						return othercontext;
					}
				}
			}

			// -1 means no index. Nothing is cached in that case, so a later SetObjectIndex on an
			// ancestor still reaches this entity on its next lookup.
			return -1;
		}

		private void OnModelChanged(object sender, FacilityModel.ModelChangedArgs e)
		{
			// A model change drops both kinds of per-run-space data kept for the object, its index
			// and its extra properties. Absent keys are skipped.
			if (this.GetObjectIndices().ContainsKey((global::App.Facility.ObjectRunSpace)e.Object()))
			{
				this.GetObjectIndices().Remove((global::App.Facility.ObjectRunSpace)e.Object());
			}
			if (this.extraProperties.ContainsKey((global::App.Facility.ObjectRunSpace)e.Object()))
			{
				this.extraProperties.Remove((global::App.Facility.ObjectRunSpace)e.Object());
			}
		}

		private Dictionary<global::App.Facility.ObjectRunSpace, int> GetObjectIndices()
		{
			if (this.objectIndices == null)
			{
				this.objectIndices = new Dictionary<global::App.Facility.ObjectRunSpace, int>();
			}

			return this.objectIndices;
		}

		#endregion //Custom Presentation Attributes

		#region Wire Up

		/// <summary>
		/// Key under which OnObjectDeleting records the removal entry of a deleted graphic and
		/// OnObjectCreated looks it up. Undoing a delete therefore gets back the same wrapper, with
		/// its names and attached symbols.
		/// </summary>
		private static readonly Guid SymbolRestoreKey = new Guid("{78729D96-6CB3-488F-B39A-B32ECC23DBA0}");

		/// <summary>
		/// Create a view window for a facility
		/// </summary>
		/// <param name="ExtView">The facility</param>
		/// <param name="VirtualSite">Associated selection handler</param>
		public ObjectView(FacilityModel ExtView, ISelectionHandler VirtualSite)
			: base(ExtView, VirtualSite)
		{
			// The parent-changed handler moves this view's subscription between parent views. The
			// suspension provider lets the facility's bulk operations defer this view's removals
			// and updates.
			base.GetFacility().AddChangedHandler(new EventHandler<FacilityModel.StateChangedArgs>(this.OnFacilityParentChanged));
			base.GetFacility().AddSuspensionProvider(new Action<List<IDisposable>>(this.CollectSuspensions));

			// A view of a nested facility listens to the parent view's object changes so its
			// inherited graphics stay in step.
			if (GetParentView() != null)
				((ChangeKind)GetParentView()).AddObjectsChanged(new EventHandler<ChangeKind.ObjectsChangedEventArgs>(this.OnParentObjectsChanged));

			// WireUp both subscribes to the facility and runner events and creates graphics for
			// the existing elements and connectors, so the redraw below already has content.
			this.WireUp();

			base.RefreshDisplay();

			// Set last: until this line runs, AnimationUpdateContext returns null. The context
			// sends placement callbacks to UpdateAgentDisplay.
			this.animationContext = new PlacementContext(new DisplayUpdateHandler(this.UpdateAgentDisplay));
		}

		private PlacementContext animationContext;

		/// <summary>
		/// Gets the animation context that is used to update animated symbols
		/// </summary>
		protected override PlacementContext AnimationUpdateContext
		{
			get { return this.animationContext; }
		}

		internal PlacementContext GetAnimationContext()
		{
			return this.animationContext;
		}

		private SkyEnvironment environment;

		/// <summary>
		/// The scene's sky and map setup; made on first use.
		/// </summary>
		internal SkyEnvironment GetEnvironment()
		{
			// Built on first use and shared: GetAnimator and GetSkyBoxSetting return this same
			// object.
			if (this.environment == null)
				this.environment = new SkyEnvironment(this);
			return this.environment;
		}

		/// <summary>
		/// What follows the run clock on each frame: the sky takes the clock's time of day.
		/// </summary>
		internal SkyEnvironment GetAnimator() => this.GetEnvironment();

		/// <summary>
		/// The static skybox of the scene (the environment's static material).
		/// </summary>
		internal SkyEnvironment GetSkyBoxSetting() => this.GetEnvironment();

		#endregion

		#region Unwire

		/// <summary>
		/// Passes changes on to the views that follow this one (this view's ObjectsChanged
		/// listeners), one notice per changed object; no changes (null) tells them everything may
		/// have changed. The three flags the callers pass are not read here.
		/// </summary>
		private void ApplyChanges(IEnumerable<ChangeKind.ObjectChange> changes, bool? selectionFlag, bool refreshAll, bool fromParent)
		{
			// Null changes means anything may have changed, and is forwarded as one notice with a
			// null object.
			if (changes == null)
			{
				this.NotifyChanged(null, null, true);
				return;
			}
			foreach (ChangeKind.ObjectChange change in changes)
			{
				this.NotifyChanged(change.Object, null, true);
			}
		}

		private void CollectSuspensions(List<IDisposable> suspensions)
		{
			// The facility holds both disposables; this view's removals and updates stay deferred
			// until the facility disposes them.
			suspensions.Add(this.DeferRemovals());
			suspensions.Add(this.DeferUpdates());
		}

		private void OnFacilityParentChanged(object sender, FacilityModel.StateChangedArgs e)
		{
			// Acts only when the facility really changed (compared by reference). The subscription
			// moves from the old parent view to the new one, then every follower is told that
			// anything may have changed, since the inherited objects come from a different view
			// now.
			if ((object)e.NewFacility != (object)e.OldFacility)
			{
				var oldParent = e.OldFacility.GetPrimaryContext() as ObjectView;
				if (oldParent != null)
					((ChangeKind)oldParent).RemoveObjectsChanged(new EventHandler<ChangeKind.ObjectsChangedEventArgs>(this.OnParentObjectsChanged));

				var newParent = e.NewFacility.GetPrimaryContext() as ObjectView;
				if (newParent != null)
					((ChangeKind)newParent).AddObjectsChanged(new EventHandler<ChangeKind.ObjectsChangedEventArgs>(this.OnParentObjectsChanged));

				this.ApplyChanges((IEnumerable<ChangeKind.ObjectChange>)null, true, true, false);
			}
		}

		#endregion Unwire

		#region Bookkeeping

		/// <summary>Owning run</summary>
		public ExperimentRunner GetHostView()
		{
			// No facility means no runner. Otherwise the runner is the facility's Runtime, which
			// may itself be null.
			if (base.GetFacility() == null)
				return null;
			else
				return base.GetFacility().Runtime;
		}

		public ObjectView GetParentView()
		{
			// The parent view is the primary context of the enclosing facility, when it is an
			// ObjectView. A top-level facility has none.
			return GetViewFor(base.GetFacility());
		}

		private ObjectView GetViewFor(FacilityModel facility)
		{
			if (facility.ParentFacility != null)
				return facility.ParentFacility.GetPrimaryContext() as ObjectView;
			return null;
		}

		private void OnParentObjectsChanged(object sender, ChangeKind.ObjectsChangedEventArgs e)
		{
			// First, each object the parent reported gets its graphics refreshed. A null change
			// list skips this step and relies on the reconciliation below.
			if (e.Changes != null)
			{
				foreach (IDisplayContainer changed in e.Changes.Select(change => change.Object))
				{
					this.RefreshGraphics(changed);
				}
			}

			IEnumerable<IDisplayContainer> shown = this.GetGraphics().Select(graphic => graphic.Source);
			// Reconciles this view's graphics against ExistingObjects in both directions. ToArray
			// fixes both sets before the loops add and remove graphics, because shown is evaluated
			// lazily from the graphics those loops change.
			var missing = this.ExistingObjects.Except(shown).ToArray();
			var extra = shown.Except(this.ExistingObjects).ToArray();
			foreach (var item in missing)
			{
				this.RefreshGraphics(item);
			}

			foreach (var item in extra)
			{
				this.RemoveGraphics(item);
			}

			// The parent's change list, possibly null, is then passed on to this view's own
			// followers.
			this.ApplyChanges(e.Changes, default(bool?), false, true);
		}

		#endregion // Bookkeeping

		#region Drawings and Graphics

		private void WireUp()
		{
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.CreateArgs>(this.OnObjectCreated));
			GetFacility().AddConnectorRemoved(new EventHandler<FacilityModel.ObjectSettingEventArgs>(this.OnObjectMoving));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectSettingEventArgs>(this.OnObjectMoved));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectValueEventArgs>(this.OnObjectRotated));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectFlagEventArgs>(this.OnObjectFlagChanged));
			GetFacility().AddObjectDeletedHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnObjectDeleted));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(this.OnObjectDeleting));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectPairEventArgs>(this.OnObjectCopied));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectOnlyEventArgs>(this.OnObjectRefreshed));

			GetFacility().AddObjectUpdatedHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnObjectUpdated));
			GetFacility().AddModifiedHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnLinkChanged));
			GetFacility().AddRefreshedHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnLinkUpdated));
			GetFacility().AddResetHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnNodeChanged));

			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.CommitArgs>(this.OnCommitting));
			GetFacility().AddConnectorRemoved(new EventHandler<FacilityModel.CommitArgs>(this.OnCommitted));

			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ElementPairEventArgs>(this.OnNetworkLinkAdded));
			GetFacility().AddConnectorRemoved(new EventHandler<FacilityModel.ElementPairEventArgs>(this.OnNetworkLinkRemoved));

			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectTextEventArgs>(this.OnObjectTextChanged));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ModelChangedArgs>(this.OnModelChanged));

			GetFacility().AddModifiedHandler(new EventHandler(this.OnBulkChangeStarting));
			GetFacility().AddRefreshedHandler(new EventHandler(this.OnBulkChangeEnded));

			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ElementEventArgs>(this.OnNodeOffsetRequested));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectResultEventArgs>(this.OnSizeRequested));
			GetFacility().AddChangedHandler(new EventHandler<FacilityModel.ObjectIndexEventArgs>(this.OnLookIndexChanged));

			// Runtime hooks need a runner. A facility with no Runtime at construction gives this
			// view no frame or run events.
			if (this.GetHostView() != null)
			{
				this.GetHostView().AddFrameStarting(new EventHandler(this.OnFrameStarting));
				this.GetHostView().AddFrameUpdating(new EventHandler(this.OnFrameUpdating));

				this.GetHostView().AddFrameFinished(new EventHandler(this.OnFrameFinished));
				this.GetHostView().AddCompleted(new Action<SimulationRun>(this.OnRunInitialized));
				this.GetHostView().AddRunEnding(new EventHandler(this.OnRunEnding));

				this.GetHostView().AddRunReset(new EventHandler(this.OnRunReset));

				this.GetHostView().AddReplacementRequested(new EventHandler<ExperimentRunner.ElementEventArgs>(this.OnReplacementRequested));
			}

			foreach (AttachedObjectType node in GetFacility().Elements2)
			{
				// The default instance of a volumetric entity element gets no graphic; every other
				// element does, and so does every connector below.
				if (!(node is VolumetricEntityElement) || node.InstanceName != ResourceStrings.GetDefaultInstanceName()) //Graphic only
					this.CreateObjectNode(node);
			}

			foreach (AttachedObjectType node in GetFacility().Connectors)
			{
				this.CreateObjectNode(node);
			}
		}

		private void OnBulkChangeStarting(object sender, EventArgs e)
		{
			base.BeginBulkChange();

			this.SuspendSelection();

			this.SuspendRefresh();
		}

		private void OnBulkChangeEnded(object sender, EventArgs e)
		{
			this.ResumeRefresh();
			this.ResumeSelection();

			base.EndBulkChange();
		}

		/// <summary>
		/// Starts a change of many objects made through the view (a paste, a drop from the
		/// library), as a bulk change of the facility starts one; aA() ends it.
		/// </summary>
		public void z()
		{
			this.OnBulkChangeStarting(this, EventArgs.Empty);
		}

		public void aA()
		{
			this.OnBulkChangeEnded(this, EventArgs.Empty);
		}

		private bool IsForeign(AttachedObjectType node)
		{
			return GetFacility().IsElementForeign((global::App.Elements.Element)node);
		}

		/// <summary>
		/// Add the graphic of an object to the view window
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private IDisplayContainer CreateObjectNode(AttachedObjectType node)
		{
			// Foreign objects never get a graphic here. The null return makes AddObjectNode a
			// no-op for them.
			if (this.IsForeign(node))
				return null;

			if (node is NetworkLink)
			{
				NetworkLink link = node as NetworkLink;
				// A link that already has a segment yields null, so showing it again registers
				// nothing twice.
				if (!linkNodes.ContainsKey(link))
				{
					var modelLink = new IPathSegment(link, this);
					this.linkNodes[link] = modelLink;
					return modelLink;
				}
			}
			else
			{
				if (!this.objectNodes.ContainsKey(node))
				{
					var modelNode = new ChartSettings(node, this);
					this.objectNodes[node] = modelNode;
					// Initialize runs after the wrapper is in objectNodes, so anything it reaches
					// can already find the wrapper through GetObjectNode. Then each attached
					// symbol is moved to the object's position with absolute alignment.
					modelNode.Initialize();

					modelNode.ForEachAttached(new Action<IDisplayContainer>(zn => zn.Offset(GeometryConverter.FromEqVector(node.Position), SymbolAlignment.Absolute)));
					return modelNode;
				}
			}

			return null;
		}

		/// <summary>Shift node symbols so their rotation origin falls at (0,0,0)</summary>
		private void OnNodeOffsetRequested(object sender, FacilityModel.ElementEventArgs e)
		{
			var blocker = e.Node;
			if (blocker != null && blocker.Container != null && blocker.ParentObject != null)
			{
				// The object's definition is read as a facility, and its secondary context as
				// external info. Objects without that info get no offset set.
				var physical = ((FacilityModel)(object)blocker.ParentObject.definition).GetSecondaryContext() as ExternalInfo;
				if (physical != null)
				{
					var location = AldaLix.Vector3.ZERO;
					var symbol = ((ObjectHost)physical).GetCurrentSymbol();
					if (symbol != null)
						location = symbol.GetCenter();

					// The offset is the negated symbol centre. For example, a centre at (2, 0, 1)
					// gives an offset of (-2, 0, -1). Without a current symbol the centre stays
					// zero, so the offset is zero.
					e.SetOffset(-GeometryConverter.ToDx(location));
				}
			}
		}

		/// <summary>
		/// Report the size of the symbol of the object's definition
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSizeRequested(object sender, FacilityModel.ObjectResultEventArgs e)
		{
			// The size comes from the definition's reference symbol as width, depth and height. If
			// the external info or the symbol is absent, no result is set and the event keeps
			// whatever it held.
			var roundabout = (e.Target.definition as FacilityModel).GetSecondaryContext() as ExternalInfo;
			if (roundabout != null)
			{
				var symbol = roundabout.GetReferenceSymbol();
				if (symbol != null)
				{
					e.SetResult(new ObjectSize(symbol.GetWidth(), symbol.GetDepth(), symbol.GetHeight()));
				}
			}
		}

		/// <summary>
		/// Respond to the current look of an object being changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLookIndexChanged(object sender, FacilityModel.ObjectIndexEventArgs e)
		{
			// Only objects with a graphic respond; the null-conditional call skips the rest.
			this.GetObjectNode(e.Object)?.SelectLook(e.Index);
		}

		private IEnumerable<IPathSegment> GetLinkedNodes(NetworkLink link)
		{
			// Linked elements without a segment in this view are dropped. The lookup is lazy and
			// runs when the result is enumerated.
			return link.AllLinkedElements().Select(linked => this.GetLinkNode(linked)).Where(segment => segment != null);
		}

		private void ShowObject(AttachedObjectType node)
		{
			// CreateObjectNode returns null for foreign objects and for objects already shown, and
			// AddObjectNode then does nothing.
			IDisplayContainer created = this.CreateObjectNode(node);
			this.AddObjectNode(created);
		}

		private void AddObjectNode(IDisplayContainer item)
		{
			if (item != null)
			{
				// The order is: register with the host, refresh graphics, notify if live, refresh
				// each attached symbol's graphics, then redraw the whole view.
				base.RegisterObject(item);
				this.RefreshGraphics(item);
				// During a run the new graphic also gets an Updated notice so followers draw it.
				if (this.IsLive())
				{
					((ChangeKind)this).NotifyChanged(item, ObjectChangeKind.Updated, true);
				}
				if (item is ChartSettings)
				{
					((ChartSettings)item).ForEachAttached(new Action<IDisplayContainer>(attached => this.RefreshGraphics(attached)));
				}
				base.RefreshDisplay();
			}
		}

		private void OnObjectCreated(object sender, FacilityModel.CreateArgs e)
		{
			// Records exist when this creation undoes a deletion recorded by OnObjectDeleting.
			// Otherwise the list is null and a fresh graphic is made at the end.
			List<object> records = e.Find(SymbolRestoreKey);
			if (records != null)
			{
				// A foreign object gets nothing restored. It also gets no fresh graphic, because
				// this return skips ShowObject.
				if (this.IsForeign(e.Object()))
				{
					return;
				}

				foreach (object record in records)
				{
					object item = record;
					// A record is either a bare graphic or a removal entry that wraps the graphic
					// together with its name and its children's entries.
					ChangeKind.RemovedObjectEntry removed = record as ChangeKind.RemovedObjectEntry;
					if (removed != null)
					{
						item = removed.GetObject();
					}

					if (item is ChartSettings)
					{
						ChartSettings node = item as ChartSettings;
						// Only the wrapper whose object is this very object is restored; records
						// for other objects are skipped.
						if ((object)node.GetObject() != (object)e.Object())
						{
							continue;
						}

						// The old wrapper goes back into objectNodes before Restore and
						// registration, so lookups made during them find it. Its attached symbols
						// are then re-added to the view one by one.
						this.objectNodes.Add(e.Object(), node);
						node.Restore();
						this.AddObjectNode(node);
						node.ForEachAttached(new Action<IDisplayContainer>(attached => this.AddObject<IDisplayContainer>(attached, false)));
						if (removed != null)
						{
							if (removed.GetChildren() != null)
							{
								// Names cleared by HideObject are put back, children first, then
								// the object's own graphic.
								foreach (ChangeKind.RemovedObjectEntry child in removed.GetChildren())
								{
									((ChangeKind)this).SetObjectName(child.GetObject(), child.GetName());
								}
							}
							((ChangeKind)this).SetObjectName(node, removed.GetName());
						}
						// Returning here stops the fresh graphic at the end from being created
						// next to the restored one.
						return;
					}

					if (item is IPathSegment)
					{
						IPathSegment segment = item as IPathSegment;
						// A link segment is restored only for its own link, with its name when the
						// record was a removal entry.
						if ((object)segment.GetLink() == (object)e.Object())
						{
							this.linkNodes.Add(e.Object() as NetworkLink, segment);
							this.AddObjectNode(segment);
							segment.Restore();
							if (removed != null)
							{
								((ChangeKind)this).SetObjectName(segment, removed.GetName());
							}
							return;
						}
					}
				}
			}

			// With no matching record, or with no records at all, a fresh graphic is created.
			this.ShowObject(e.Object());
		}

		private void OnObjectMoving(object sender, FacilityModel.ObjectSettingEventArgs e)
		{
			// For example, if A and then B start moving, pushing A (count 1) suspends refresh and
			// pushing B does not. B finishing pops B, leaving count 1, so refresh stays suspended.
			// A finishing pops A and resumes refresh.
			this.movingObjects.Push(e.Object());
			if (this.movingObjects.Count == 1)
			{
				this.SuspendRefresh();
			}
		}

		private void OnObjectMoved(object sender, FacilityModel.ObjectSettingEventArgs e)
		{
			// The stack pops only when the finished object is on top (compared by reference); a
			// finish out of order leaves the stack as it is.
			if (this.movingObjects.Count > 0 && (object)this.movingObjects.Peek() == (object)e.Object())
			{
				this.movingObjects.Pop();
			}

			DoubleVector3 offset = e.Offset();
			ChartSettings node;
			// A zero offset skips all graphic work. Otherwise the attached symbols shift by the
			// same offset, and updates are deferred until the block ends so followers see the
			// whole object move together.
			if (!offset.IsZero() && this.objectNodes.TryGetValue(e.Object(), out node))
			{
				using (this.DeferUpdates())
				{
					node.ForEachAttached(new Action<IDisplayContainer>(attached =>
					{
						attached.Offset(GeometryConverter.FromDxVector(e.Offset()), SymbolAlignment.Absolute);
						((ChangeKind)this).NotifyChanged(attached, ObjectChangeKind.Updated, true);
					}));
					((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
				}
			}

			// Refresh resumes only once every started move has finished.
			if (this.movingObjects.Count == 0)
			{
				this.ResumeRefresh();
			}
		}

		private void OnObjectRotated(object sender, FacilityModel.ObjectValueEventArgs e)
		{
			ChartSettings node;
			if (this.objectNodes.TryGetValue(e.Object(), out node))
			{
				using (this.DeferUpdates())
				{
					// The rotation is always applied, but the notice goes out only for a nonzero
					// angle.
					node.Rotate(e.Value());
					if (e.Value() != 0d)
					{
						((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
					}
				}
			}
		}

		private void OnObjectFlagChanged(object sender, FacilityModel.ObjectFlagEventArgs e)
		{
			// Only a true flag acts. An object graphic resets its symbol and is notified. A link
			// segment applies the event, then it and every segment linked to it are notified.
			if (e.Flag() && this.objectNodes.ContainsKey(e.Object()))
			{
				ChartSettings node = this.objectNodes[e.Object()];
				node.ResetSymbol();
				((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
				return;
			}

			if (e.Flag())
			{
				NetworkLink link = e.Object() as NetworkLink;
				IPathSegment segment;
				if (link != null && this.linkNodes.TryGetValue(link, out segment))
				{
					segment.Apply(e);
					((ChangeKind)this).NotifyChanged(segment, ObjectChangeKind.Updated, true);
					foreach (IPathSegment linked in this.GetLinkedNodes(link))
					{
						((ChangeKind)this).NotifyChanged(linked, ObjectChangeKind.Updated, true);
					}
				}
			}
		}

		private void OnObjectDeleted(object sender, FacilityModel.ChangeArgs e)
		{
			// Objects are checked before links. The graphic is refreshed, then removed through the
			// host's removal with the flag set to true.
			if (this.objectNodes.ContainsKey(e.Object()))
			{
				ChartSettings node = this.objectNodes[e.Object()];
				this.RefreshGraphics(node);
				((ChangeKind)this).RemoveObject(node, true);
				return;
			}

			if (e.Object() is NetworkLink && this.linkNodes.ContainsKey(e.Object() as NetworkLink))
			{
				IPathSegment segment = this.linkNodes[e.Object() as NetworkLink];
				this.RefreshGraphics(segment);
				((ChangeKind)this).RemoveObject(segment, true);
			}
		}

		private ChangeKind.RemovalEntry HideObject(AttachedObjectType node)
		{
			// Teardown order: the owner's removal hook, detaching the wrapper, unregistering it,
			// detaching its attached symbols, clearing its name, dropping the key, then the
			// removed hook. The returned entry carries what OnObjectCreated needs to undo all of
			// this.
			if (this.objectNodes.ContainsKey(node))
			{
				ChartSettings graphic = this.objectNodes[node];
				OnObjectRemoving(graphic, RemoveKind.Deleted);
				graphic.Detach();
				base.UnregisterObject(graphic);
				var children = new List<ChangeKind.RemovalEntry>();
				// Attached symbols are detached, not deleted. Their removal entries become the
				// entry's children so OnObjectCreated can restore their names.
				graphic.ForEachAttached(new Action<IDisplayContainer>(attached => children.Add(((ChangeKind)this).DetachObject(attached, RemoveKind.Detached))));
				// The name is read before it is cleared so the removal entry keeps it.
				string name = base.GetObjectName(graphic);
				((ChangeKind)this).SetObjectName(graphic, (string)null);
				this.objectNodes.Remove(node);
				OnObjectRemoved(graphic, RemoveKind.Deleted);
				return new ChangeKind.RemovedObjectEntry(graphic, name, children);
			}

			// Null when the object has no graphic. OnObjectDeleting only calls this after checking
			// the key.
			return null;
		}

		private ChangeKind.RemovalEntry HideLink(NetworkLink link)
		{
			// The lookup is lazy, so it runs in the loop below after this link has left linkNodes,
			// and its own segment is filtered out there.
			IEnumerable<IPathSegment> linked = this.GetLinkedNodes(link);
			// The indexer throws for an unknown link. The only caller checks ContainsKey first.
			IPathSegment segment = this.linkNodes[link];
			OnObjectRemoving(segment, RemoveKind.Deleted);
			base.UnregisterObject(segment);
			string name = base.GetObjectName(segment);
			((ChangeKind)this).SetObjectName(segment, (string)null);
			this.linkNodes.Remove(link);
			// With the link gone, agent displays that no remaining link still carries are cleared.
			this.RemoveUnreferencedDisplays();
			OnObjectRemoved(segment, RemoveKind.Deleted);
			foreach (IPathSegment other in linked)
			{
				((ChangeKind)this).NotifyChanged(other, ObjectChangeKind.Updated, true);
			}
			// A link's removal entry has no children, since link segments keep no attached list
			// here.
			return new ChangeKind.RemovedObjectEntry(segment, name, null);
		}

		private void OnObjectDeleting(object sender, FacilityModel.DataRecordEventArgs e)
		{
			// The deleted object, read through ChangeArgs: the event's own Object() is its record map.
			AttachedObjectType deleted = ((FacilityModel.ChangeArgs)e).Object();
			// Removals inside the block are deferred until it ends. The redraw at the end also
			// runs inside it.
			using (this.DeferRemovals())
			{
				if (this.objectNodes.ContainsKey(deleted))
				{
					// The entry is stored with the deletion under the restore key; if the deletion
					// is undone, OnObjectCreated reads it back.
					e.Record(SymbolRestoreKey, (object)this.HideObject(deleted));
				}
				else
				{
					NetworkLink link = deleted as NetworkLink;
					if (link != null && this.linkNodes.ContainsKey(link))
					{
						e.Record(SymbolRestoreKey, (object)this.HideLink(link));
						// ToArray runs the lazy lookup once. Every segment still linked is rebuilt
						// and notified after HideLink has already notified it.
						foreach (IPathSegment linked in this.GetLinkedNodes(link).ToArray())
						{
							linked.Refresh();
							((ChangeKind)this).NotifyChanged(linked, ObjectChangeKind.Updated, true);
						}
					}
				}
				base.RefreshDisplay();
			}
		}

		private void OnObjectCopied(object sender, FacilityModel.ObjectPairEventArgs e)
		{
			// Invalid pairs are ignored.
			if (!e.IsValid())
			{
				return;
			}

			using (this.DeferRemovals())
			{
				ChartSettings source = this.GetObjectNode(e.Source());
				ChartSettings target = this.GetObjectNode(e.Target());
				// Both objects need a graphic in this view; otherwise nothing is copied.
				if (source == null || target == null)
				{
					return;
				}

				target.Appearance = source.Appearance;
				target.SetText(source.GetText());
				target.SetLabel(source.GetLabel());
				// The look counts are matched first. For example, a source with 3 looks and a
				// target with 1 makes two AddLook calls; a target with 5 looks would lose two
				// through RemoveLook.
				while (source.LookCount() > target.LookCount())
				{
					target.AddLook();
				}
				while (source.LookCount() < target.LookCount())
				{
					target.RemoveLook();
				}
				// Each target look is selected before its symbol and surfaces are set. The
				// surfaces go into a new list, so the target never holds the source's list object.
				for (int i = 0; i < source.LookCount(); i++)
				{
					target.SelectLook(i);
					IStaticSymbol look = source.Looks()[i];
					target.SetLookSymbol(look.Symbol, (string)null, new List<SurfaceAddress>(look.GetSurfaces()));
				}
				// The target ends on the look that matches the source's current look.
				target.SelectLook(source.Looks().IndexOf(source.CurrentLook));
			}
		}

		private void OnObjectRefreshed(object sender, FacilityModel.ObjectOnlyEventArgs e)
		{
			ChartSettings node = this.GetObjectNode(e.Object());
			if (node != null)
			{
				node.RefreshSymbol();
				((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
			}
		}

		private void OnObjectUpdated(object sender, FacilityModel.ChangeArgs e)
		{
			ChartSettings node = this.GetObjectNode(e.Object());
			if (node != null)
			{
				((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
			}
		}

		private void OnObjectTextChanged(object sender, FacilityModel.ObjectTextEventArgs e)
		{
			if (this.objectNodes.ContainsKey(e.Object()))
			{
				this.objectNodes[e.Object()].OnTextChanged(e.OldText(), e.NewText());
				return;
			}

			if (e.Object() is NetworkLink && this.linkNodes.ContainsKey(e.Object() as NetworkLink))
			{
				this.linkNodes[e.Object() as NetworkLink].OnTextChanged(e.OldText(), e.NewText());
			}
		}

		private void OnCommitting(object sender, FacilityModel.CommitArgs e)
		{
			// Both the committing and the committed events redraw the whole view.
			base.RefreshDisplay();
		}

		private void OnCommitted(object sender, FacilityModel.CommitArgs e)
		{
			if (e.Instance() is NetworkElementInstance)
			{
				// A committed network instance is also closed in this view, and all its links are
				// refreshed.
				this.RemoveView((NetworkElementInstance)e.Instance());
			}
			base.RefreshDisplay();
		}

		private void OnLinkChanged(object sender, FacilityModel.ChangeArgs e)
		{
			// The cast assumes the modified object is a network link.
			NetworkLink link = (NetworkLink)e.Object();
			IPathSegment segment = null;
			if (this.linkNodes.TryGetValue(link, out segment))
			{
				// The segment is rebuilt first. During a run its animated display is then updated
				// with the root run space and the view's animation context.
				segment.Rebuild();
				if (this.GetHostView().IsRunActive())
				{
					IDisplayInstance display = base.GetDisplay(segment);
					if (display != null)
					{
						display.UpdateGraphics(DisplayGroupKind.Animated, this.RenderTarget, this, AldaLix.Vector3.UNIT_SCALE, null, this.GetHostView().ActiveModel.GetRootRunSpace(), this.AnimationUpdateContext);
					}
					LinkRuntime runtime = ((global::App.Elements.Element)link).GetRunSpace(this.GetHostView().ActiveModel.GetRootRunSpace()) as LinkRuntime;
					// If agents are on this link in a transfer right now, the population is placed
					// again so they follow the new shape.
					if (runtime != null && runtime.IsInTransfer())
					{
						this.PlacePopulation();
					}
				}
				((ChangeKind)this).NotifyChanged(segment, ObjectChangeKind.Updated, true);
				// Every segment linked to this one is rebuilt and notified, as in
				// OnObjectDeleting.
				foreach (IPathSegment linked in this.GetLinkedNodes(e.Object() as NetworkLink))
				{
					linked.Refresh();
					((ChangeKind)this).NotifyChanged(linked, ObjectChangeKind.Updated, true);
				}
				if (this.GetSelection().Contains(segment))
				{
					// For example, a selected link whose graphic shows 3 vertex handles but now
					// has 2 interior points is rebuilt so the handles match. A link with no
					// interior points counts as 0.
					if (base.GetVertexCount(segment) != (link.InteriorPoints?.Length ?? 0))
					{
						((ChangeKind)this).RebuildObject(segment, (Action<IDisplayContainer>)null);
					}
				}
			}
		}

		private void OnLinkUpdated(object sender, FacilityModel.ChangeArgs e)
		{
			NetworkLink link = e.Object() as NetworkLink;
			IPathSegment segment;
			if (link != null && this.linkNodes.TryGetValue(link, out segment))
			{
				((ChangeKind)this).NotifyChanged(segment, ObjectChangeKind.Updated, true);
			}
		}

		private void OnNodeChanged(object sender, FacilityModel.ChangeArgs e)
		{
			// Only facility nodes respond to resets; other objects are ignored.
			if (e.Object() is FacilityNode)
			{
				ChartSettings node = this.GetObjectNode(e.Object());
				if (node != null)
				{
					((ChangeKind)this).NotifyChanged(node, ObjectChangeKind.Updated, true);
				}
			}
		}

		/// <summary>
		/// Remove displays of agents that are no longer on any link
		/// </summary>
		private void RemoveUnreferencedDisplays()
		{
			if (this.GetHostView().IsRunActive())
			{
				// Works only during a run. The search starts from every active agent and strikes
				// off each agent visited on some link. Agents left over lose their display, their
				// active mark and their cached index.
				List<Agent2> unreferenced = new List<Agent2>(activeAgents);
				foreach (var link in this.linkNodes.Keys)
				{
					// Visits use the root run space and a zero offset; the handler only removes
					// the visited entity from the list.
					link.VisitAgents((global::App.Facility.ObjectRunSpace)this.GetHostView().ActiveModel.GetRootRunSpace(),
						new NetworkLink.LinkVisitHandler((entity, location, offset, points) => unreferenced.Remove((Agent2)entity)),
						DoubleVector3.Zero, (Func<Agent2, bool>)null);
				}
				foreach (var item in unreferenced)
				{
					DisplayController path;
					if (this.agentDisplays.TryGetValue(item, out path))
					{
						this.agentDisplays.Remove(item);
						this.activeAgents.Remove(item);
						this.GetObjectIndices().Remove((global::App.Facility.ObjectRunSpace)item);
						path.ClearGraphics();
					}
				}
			}
		}

		/// <summary>Gets the display controller of the given agent</summary>
		internal DisplayController GetSymbolHandle(Agent2 node)
		{
			DisplayController path = null;
			if (this.agentDisplays.TryGetValue(node, out path))
			{
				return path;
			}

			return null;
		}

		private readonly Dictionary<Agent2, DisplayController> agentDisplays = new Dictionary<Agent2, DisplayController>();

		/// <summary>
		/// Find the drawing element that displays the agent
		/// </summary>
		public IDrawingElement FindDisplayForAgent(Agent2 node)
		{
			// The search runs in three stages: this agent's own display, then any agent display
			// that contains it, then every graphic and child display that can show agents.
			DisplayController path = null;
			if (this.agentDisplays.TryGetValue(node, out path))
			{
				return path.GetTopGroup();
			}

			// If there's no direct match, look in the agent displays.
			foreach (var display in this.agentDisplays.Values)
			{
				var symbl = display.FindDisplayForAgent(node);
				if (symbl != null)
					return symbl;
			}

			// Flatten walks the view's graphics and their child displays; only those that are
			// IDisplayAgentSource are asked.
			var graphics = ((System.Collections.IEnumerable)global::Csv.SequenceHelper.Flatten<IDisplayInstance>(this.GetGraphics(), graphic => graphic.ChildDisplays)).OfType<IDisplayAgentSource>();
			foreach (var movable in graphics)
			{
				var symbol = movable.DisplayForAgent(node);
				if (symbol != null)
					return symbol;
			}

			return null;
		}

		/// <summary>
		/// Mark <paramref name="node"/> to be excluded from display in animation
		/// </summary>
		/// <param name="node"></param>
		internal void ReleaseSymbol(Agent2 node)
		{
			// Dropping the agent from both sets means it is neither shown nor cleared at frame
			// end. Its entry in agentDisplays stays, so MarkSymbolDirty can bring it back.
			this.activeAgents.Remove(node);
			if (staleAgents != null)
				staleAgents.Remove(node);
		}

		/// <summary>
		/// Mark <paramref name="node"/> as displayed again
		/// </summary>
		internal void MarkSymbolDirty(Agent2 node)
		{
			// Only agents that still have a display can be marked again. New agents join
			// activeAgents when UpdateAgentDisplay creates their display.
			if (this.agentDisplays.ContainsKey(node))
			{
				this.activeAgents.Add(node);
			}
		}

		#endregion

		internal object GetExtraProperty(global::App.Facility.ObjectRunSpace node, IAnimatable tag)
		{
			Dictionary<IAnimatable, object> unified = null;
			object ret;
			// Returns null for a null or unknown node and for a null or unknown tag.
			if (node != null && this.extraProperties.TryGetValue(node, out unified) && tag != null && unified.TryGetValue(tag, out ret))
			{
				return ret;
			}

			return null;
		}

		internal void SetExtraProperty(global::App.Facility.ObjectRunSpace node, IAnimatable tag, object value)
		{
			Dictionary<IAnimatable, object> unified = null;

			// Each run space's map is created on first set; setting the same tag again overwrites
			// it.
			if (!this.extraProperties.TryGetValue(node, out unified))
			{
				unified = new Dictionary<IAnimatable, object>();
				this.extraProperties[node] = unified;
			}

			unified[tag] = value;
		}

		public override bool CanCopy(IXmlPersistable BS2)
		{
			// Copying and cutting object graphics follow the facility's export rules for the
			// object; other items fall back to the base host.
			if (BS2 is ChartSettings)
				return base.GetFacility().IsExportableObject((BS2 as ChartSettings).GetObject());
			else
				return base.CanCopy(BS2);
		}

		public override bool CanCut(IXmlPersistable BS2)
		{
			if (BS2 is ChartSettings)
				return base.GetFacility().CanExportObject((BS2 as ChartSettings).GetObject());
			else
				return base.CanCut(BS2);
		}

		public override bool ShouldCopyWithSelectionSet(IXmlPersistable BS2, AgentPopulations.SelectionSet BT2)
		{
			if (!base.ShouldCopyWithSelectionSet(BS2, BT2))
				return false;
			IAttachable node;
			node = BS2 as IAttachable;

			// An attached symbol is not copied on its own when the graphic of the object it
			// belongs to is in the selection.
			if (node != null)     // If it's an attached symbol ...
				return !(BT2.Exists(new Predicate<IPositionedObject>(om => {
					// ... and its object is in the selection
					ChartSettings objectNode = om as ChartSettings;
					return (objectNode != null && (object)objectNode.GetObject() == (object)node.AttachedObject);
				})));

			ChartSettings sym = BS2 as ChartSettings;

			if (sym != null && sym.GetObject() is FacilityNode)
			{
				var root = sym.GetObject() as FacilityNode;

				// A facility node is not copied on its own when the graphic of the object
				// containing it is in the selection.
				if (root.ParentObject != null && BT2.Exists(new Predicate<IPositionedObject>(m =>
					{
						var p = m as ChartSettings;
						return p != null && (object)p.GetObject() == (object)root.ParentObject;   // ... don't copy this node if the object containing it is already being copied
					})))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Get the export settings
		/// </summary>
		/// <returns>The export settings</returns>
		internal ExportSettings GetModelReference()
		{
			return ExportSettings.For(base.GetFacility().Library);
		}

		protected override IXmlPersistable CreateReaderFromName(string name, System.Xml.XmlReader reader, ModelReader A0)
		{
			// The instance is read against this facility. An import of an object with an
			// unresolved definition is removed, unless the export settings keep such objects, and
			// reading then falls to the base host. Otherwise the object's existing graphic is
			// returned.
			var n = AttachedObjectType.ReadInstance(reader, (LoadContext)A0, base.GetFacility());

			if (n != null)
			{
				if (A0.IsImporting() && !this.GetModelReference().KeepUnresolvedObjects() && !(n.definition as FacilityModel).IsFullyResolved())
				{
					base.GetFacility().RemoveObjectInstance(n).DoneWithObjects();
				}
				else if (n is NetworkLink)
				{
					IPathSegment m = null;

					if (this.linkNodes.TryGetValue(n as NetworkLink, out m))
					{
						return m;
					}
				}
				else
				{
					ChartSettings m = null;

					if (this.objectNodes.TryGetValue(n, out m))
					{
						return m;
					}
				}
			}

			return base.CreateReaderFromName(name, reader, A0);
		}

		#region VirtualSpace Implementation

		protected override void AdditionalForEachChildObjectChangeListener(Action<IParentObjectListener> act)
		{
			// Object wrappers are offered as listeners before the base host's; null wrappers are
			// skipped.
			if (this.objectNodes != null)
			{
				foreach (var kvp in this.objectNodes)
				{
					IParentObjectListener gn = kvp.Value;

					if (gn != null)
					{
						act(gn);
					}
				}
			}

			base.AdditionalForEachChildObjectChangeListener(act);
		}

		internal void WriteObjectXml(System.Xml.XmlWriter xmlWriter, ModelWriter aZ, AttachedObjectType node)
		{
			// A link without a segment writes nothing. An object without a wrapper writes an empty
			// placeholder, which ReadObjectXml meets as the hidden case.
			if (node is NetworkLink)
			{
				IPathSegment l = null;

				if (linkNodes.TryGetValue(node as NetworkLink, out l))
				{
					l.WriteXml(xmlWriter, aZ);
				}
			}
			else
			{
				ChartSettings n = null;
				if (this.objectNodes.TryGetValue(node, out n))
				{
					n.WriteXml(xmlWriter, aZ);
				}
				else
				{
					ChartSettings.WriteEmpty(xmlWriter, aZ);
				}
			}
		}

		internal bool ReadObjectXml(System.Xml.XmlReader reader, ModelReader A0, AttachedObjectType node)
		{
			if (node is NetworkLink)
			{
				IPathSegment m = null;

				if (this.linkNodes.TryGetValue(node as NetworkLink, out m))
				{
					return m.ReadXml(reader, A0);
				}
			}
			else
			{
				ChartSettings n = null;

				// Objects with a wrapper read into it; links without a segment return false.
				if (this.objectNodes.TryGetValue(node, out n))
				{
					return n.ReadXml(reader, A0);
				}
				else
				{
					// No graphic because the object was hidden at save time.
					if (!this.ContainsObject(node))
					{
						// Recursion happens at most once: after SetObjectVisible the wrapper
						// exists, so the retry takes the first branch. If showing fails, as for a
						// foreign object, the result is false.
						this.SetObjectVisible(node, true);
						// Should have a graphic this time
						if (this.ContainsObject(node))
							return this.ReadObjectXml(reader, A0, node);
					}
				}
			}

			return false;
		}

		#endregion //VirtualSpace Implementation

		#region Auxiliary Persistence

		private const string NamedViewsElement = "NamedViews";

		private const string AnimationSetupElement = "AnimationSetup";

		/// <summary>
		/// Indicates whether the window has content beyond the inherited content to write to XML.
		/// </summary>
		protected override bool HasAdditionalContentToWriteToXml
		{
			get
			{
				// This must agree with WriteBodyToXml. There is extra content when the base has
				// some, named views exist, watch lists exist, any animation setting differs from
				// its default, or the idle frame minimum is nonzero.
				if (!base.HasAdditionalContentToWriteToXml)
				{
					if (this.namedViews == null || this.namedViews.Count <= 0)
					{
						// For example, with no views, no watch lists, default smoothing and
						// optimization, agent instances off and a zero minimum, the result is
						// false.
						if (this.GetImageList().Count <= 0 && this.smoothAnimation == DefaultSmoothAnimation && GetLargeWorldOptimization() == DefaultLargeWorldOptimization && !GetShowAgentInstances())
						{
							return MinimumNumberOfFramesToDisplayIdleAnimation != 0;
						}
					}
					return true;
				}
				else
					return true;
			}
		}

		/// <summary>
		/// Write the window's elements
		/// </summary>
		/// <param name="XW2">The XmlWriter.</param>
		/// <param name="Y2">The save context.</param>
		protected override void WriteBodyToXml(System.Xml.XmlWriter XW2, ModelWriter Y2)
		{
			base.WriteBodyToXml(XW2, Y2);

			// The field is tested, not GetViewList, so an empty list is never created just to
			// save.
			if (this.namedViews != null)
			{
				if (this.namedViews.Count > 0)
				{
					XW2.WriteStartElement(NamedViewsElement);
					foreach (NamedView vi in this.namedViews)
					{
						vi.WriteXml(XW2, Y2);
					}
					XW2.WriteEndElement();
				}
			}

			this.GetImageList().WriteXml(XW2, Y2);

			// AnimationSetup is written only when something differs, and within it each value only
			// when it differs. ShowAgentInstancesWhileRunning is written only when true. Changing
			// the public static defaults changes which values get written.
			if (this.smoothAnimation != DefaultSmoothAnimation || GetLargeWorldOptimization() != DefaultLargeWorldOptimization || GetShowAgentInstances() || MinimumNumberOfFramesToDisplayIdleAnimation != 0)
			{
				XW2.WriteStartElement(AnimationSetupElement);
				if (this.smoothAnimation != DefaultSmoothAnimation)
					global::Parsing.XmlHelper.WriteBool(XW2, "SmoothAnimation", this.smoothAnimation);
				if (GetLargeWorldOptimization() != DefaultLargeWorldOptimization)
					global::Parsing.XmlHelper.WriteBool(XW2, "LargeWorldSpaceOptimization", GetLargeWorldOptimization());
				if (GetShowAgentInstances())
					global::Parsing.XmlHelper.WriteBool(XW2, "ShowAgentInstancesWhileRunning", GetShowAgentInstances());
				if (MinimumNumberOfFramesToDisplayIdleAnimation != 0)
					global::Parsing.XmlHelper.WriteInt(XW2, "MinimumNumberOfFramesToDisplayIdleAnimation", MinimumNumberOfFramesToDisplayIdleAnimation, 0);
				XW2.WriteEndElement();
			}
		}

		/// <summary>
		/// Read default attributes for window
		/// </summary>
		/// <param name="XR2">The XmlReader.</param>
		/// <param name="Z0">The load context.</param>
		protected override void ReadAttributesFromXml(System.Xml.XmlReader XR2, ModelReader Z0)
		{
			base.ReadAttributesFromXml(XR2, Z0);

			// Files with a version below 67 load with smoothing off, and below 90 with agent
			// instances shown. An AnimationSetup element sets these values again when it is read.
			if (Z0.GetFileVersion() < 67)
			{
				this.smoothAnimation = false;
			}

			if (Z0.GetFileVersion() < 90)
			{
				this.SetShowAgentInstances(true);
			}
		}

		/// <summary>
		/// Read element for persisted data
		/// </summary>
		/// <param name="XR2">The XmlReader.</param>
		/// <param name="Z0">The load context.</param>
		/// <returns>True if element recognized; false otherwise.</returns>
		protected override bool ReadBodyFromXml(System.Xml.XmlReader XR2, ModelReader Z0)
		{
			// Readers are tried in turn: base, NamedViews, watch lists, AnimationSetup. The first
			// that recognizes the element makes the result true.
			if (base.ReadBodyFromXml(XR2, Z0))
				return true;
			else if (global::Parsing.XmlHelper.ReadElement(XR2, NamedViewsElement, (global::Parsing.XmlHelper.ElementReadAction)null, new global::Parsing.XmlHelper.ElementHandler((XR1) =>
			{
				// A view that fails to read is not added, and the handler reports false.
				NamedView v = NamedView.Read(XR2, Z0, this);
				if (v != null)
				{
					this.GetViewList().Add(v);
					return true;
				}
				return false;
			})))
			{
				return true;
			}
			else if (this.GetImageList().ReadXml(XR2, Z0))
				return true;
			else if (global::Parsing.XmlHelper.ReadElement(XR2, AnimationSetupElement, new global::Parsing.XmlHelper.ElementReadAction((XR1) =>
			{
				// Each AnimationSetup value is applied through the same setter the property pages
				// use.
				global::Parsing.XmlHelper.ReadBool(XR1, "SmoothAnimation", new Action<bool>((A) =>
				{
					this.smoothAnimation = A;
				}));

				global::Parsing.XmlHelper.ReadBool(XR1, "LargeWorldSpaceOptimization", new Action<bool>((A) =>
				{
					this.SetLargeWorldOptimization(A);
				}));

				global::Parsing.XmlHelper.ReadBool(XR1, "ShowAgentInstancesWhileRunning", new Action<bool>((A) =>
				{
					this.SetShowAgentInstances(A);
				}));

				global::Parsing.XmlHelper.ReadInt(XR1, "MinimumNumberOfFramesToDisplayIdleAnimation", new Action<int>((A) =>
				{
					this.SetMinimumIdleFrames(A);
				}));

			}), (global::Parsing.XmlHelper.ElementHandler)null))
			{
				return true;
			}

			return false;
		}

		private bool IsDisplayable(Agent2 node)
		{
			TravelingEntity entity = node as TravelingEntity;
			if (entity != null)
			{
				// A traveling entity on a link is not drawn when its owner has zero size and the
				// link is absent or has a zero minimum or nominal size. Off a link, it is not
				// drawn when its owner has zero size and it is hidden. Every other agent is drawn.
				if (entity.IsOnLink() && entity.GetRunSpaceOwner().GetSize() == 0d && (entity.GetLink() == null || ((global::App.Facility.ObjectRunSpace)entity.GetLink()).GetMinimumSize() == 0d || ((global::App.Facility.ObjectRunSpace)entity.GetLink()).GetNominalSize() == 0d))
				{
					return false;
				}

				if (!entity.IsOnLink() && entity.GetRunSpaceOwner().GetSize() == 0d && entity.IsHidden())
				{
					return false;
				}
			}

			return true;
		}

		#endregion Auxiliary Persistence

		#region Node and Intersection Nodes

		private void UpdateAgentDisplay(Agent2 node, Location2 offset, AldaLix.Vector3 o, AldaLix.Quaternion q, Location2[] pts, IDisplayTransform group)
		{
			if (!this.IsDisplayable(node))
				return;

			DisplayController path = null;
			// A display is created on the agent's first placement and the agent becomes active.
			// Later placements strike it off the stale set so it survives the frame.
			if (!agentDisplays.TryGetValue(node, out path))
			{
				// GetObjectNodeFor lets the controller find object graphics both in this facility
				// and in other facilities' views.
				path = new DisplayController(node.Definition as AttachedObjectType, this.RenderTarget, this, node, group, pts, new Func<AttachedObjectType, ChartSettings>(this.GetObjectNodeFor), true);
				this.agentDisplays[node] = path;
				activeAgents.Add(node);
			}
			else if (this.staleAgents != null)
			{
				this.staleAgents.Remove(node);
			}

			TravelingEntity entity = node as TravelingEntity;
			if (entity != null && entity.IsOnLink() && entity.GetLink() != null)
			{
				// On a link, the points passed in are replaced by the link's full point list
				// shifted by the origin o.
				pts = (entity.GetLink().Definition as NetworkLink).AllPoints().Select(p => p + GeometryConverter.ToDx(o)).ToArray();
			}

			path.Reconfigure(this.RenderTarget, (ChangeKind)this, AldaLix.Vector3.UNIT_SCALE, pts, group, (global::App.Facility.ObjectRunSpace)node, GetAnimationContext());
			if (path.GetTopGroup() != null)
			{
				// The top group is moved to offset plus o and turned by q.
				path.GetTopGroup().MoveTo(GeometryConverter.FromEqVector(offset) + o);
				path.GetTopGroup().SetDirection(q);
			}
		}

		/// <summary>
		/// Agents whose displays are shown; each frame's stale set starts as a copy of this set.
		/// </summary>
		private readonly HashSet<Agent2> activeAgents = new HashSet<Agent2>();

		/// <summary>The agents the view shows.</summary>
		internal IEnumerable<Agent2> GetActiveAgents() => activeAgents;

		/// <summary>
		/// Null between frames. Within a frame it holds the active agents not placed yet.
		/// </summary>
		HashSet<Agent2> staleAgents;

		void OnRunInitialized(SimulationRun Vs)
		{
			if (this.GetHostView() != null && this.GetHostView().ActiveModel != null)
			{
				// A tracker is made only when a run has an active model.
				populationTracker = new PopulationTracker(this.GetHostView().ActiveModel.GetRootRunSpace(), this);
			}

			RectangleGraphic.ResetRandom();

			// The agent overlay is built only when the show-agent-instances setting is off.
			if (!GetShowAgentInstances())
			{
				ShowAgentInstances();
			}
		}

		private void OnFrameStarting(object sender, EventArgs e)
		{
			if (RenderTarget == null)
				return;

			// Every active agent starts the frame as stale; UpdateAgentDisplay strikes off each
			// one that gets placed.
			staleAgents = new HashSet<Agent2>(activeAgents);
		}

		private void OnFrameUpdating(object sender, EventArgs e)
		{
			if (RenderTarget == null)
				return;

			// Agents are placed first, then the sky follows the run clock.
			this.PlacePopulation();

			if (this.GetHostView().ActiveModel != null)
			{
				this.GetAnimator().Advance(this.GetHostView().ActiveModel.GetRunClock());
			}
		}

		void PlacePopulation()
		{
			if (populationTracker != null)
			{
				// Each placement gets a fresh context routed to UpdateAgentDisplay, with a zero
				// origin and no parent transform.
				populationTracker.PlaceMembers(new PlacementContext(new DisplayUpdateHandler(this.UpdateAgentDisplay)), AldaLix.Vector3.ZERO, (IDisplayTransform)null);
			}
		}

		private void OnFrameFinished(object sender, EventArgs e)
		{
			if (RenderTarget == null)
				return;

			// Agents still stale at frame end lose their display and active mark. If the frame
			// started without a render target, the set is null and nothing is cleared.
			if (staleAgents != null)
			{
				foreach (var node in staleAgents)
				{
					DisplayController path;
					if (this.agentDisplays.TryGetValue(node, out path))
					{
						if (path != null)
						{
							this.agentDisplays.Remove(node);
							this.activeAgents.Remove(node);
							path.ClearGraphics();
						}
					}
				}

				staleAgents = null;
			}
		}

		/// <summary>
		/// Clears the graphics and forgets the displays but leaves activeAgents as it is;
		/// OnRunReset clears that set too.
		/// </summary>
		private void ClearAgentDisplays()
		{
			foreach (var path in this.agentDisplays)
			{
				path.Value.ClearGraphics();
			}

			this.agentDisplays.Clear();
		}

		protected override void ClearExistingObjects()
		{
			base.ClearExistingObjects();

			this.ClearAgentDisplays();
		}

		private void OnRunEnding(object sender, EventArgs e)
		{
			this.ClearAgentDisplays();
		}

		private void OnRunReset(object sender, EventArgs e)
		{
			// A reset forgets all per-run state: agent displays, active agents, indices, tracker,
			// sky time, extra properties and the agent overlay.
			this.agentDisplays.Clear();
			this.activeAgents.Clear();
			GetObjectIndices().Clear();
			this.DisposePopulationTracker();
			this.GetAnimator().Reset();
			extraProperties.Clear();
			this.HideAgentInstances();
		}

		private readonly Dictionary<global::App.Facility.ObjectRunSpace, Dictionary<IAnimatable, object>> extraProperties = new Dictionary<global::App.Facility.ObjectRunSpace, Dictionary<IAnimatable, object>>();

		private void DisposePopulationTracker()
		{
			if (this.populationTracker != null)
			{
				this.populationTracker.Dispose();
				this.populationTracker = null;
			}
		}

		private void OnReplacementRequested(object sender, ExperimentRunner.ElementEventArgs e)
		{
			// Links are tested first because a NetworkLink also passes the AttachedObjectType
			// test. The flag is set even when the target graphic turns out null.
			if (e.Source() is NetworkLink)
			{
				e.SetFlag(true);
				e.Target = ((IGridObject)this.GetLinkNode(e.Source() as NetworkLink));
				return;
			}
			else if (e.Source() is AttachedObjectType)
			{
				e.SetFlag(true);
				e.Target = ((IGridObject)this.GetObjectNode(e.Source() as AttachedObjectType));
				return;
			}
		}

		protected override int SortValueFor(object _)
		{
			// Sort order: link segments 0, facility node graphics 1, attached symbols 2, other
			// object graphics 3, everything else the base value.
			if (_ is IPathSegment) return 0;
			else if (_ is ChartSettings)
			{
				if ((_ as ChartSettings).GetObject() is FacilityNode)
				{
					return 1;
				}
				else
				{
					return 3;
				}
			}
			else if (_ is IAttachable && (_ as IAttachable).IsAttached)
			{
				return 2;
			}
			return base.SortValueFor(_);
		}

		#endregion

		#region Persistence

		protected override void OnObjectAdded(IDisplayContainer item)
		{
			// An attachable symbol with an owner object joins that object's attached list, so
			// moves, hides and copies of the object reach it.
			IAttachable symbol = item as IAttachable;
			if (symbol != null
					&& symbol.AttachedObject != null)
			{
				ChartSettings node = this.GetObjectNode(symbol.AttachedObject);
				if (node != null)
				{
					node.AddAttached(item);
				}
			}

			base.OnObjectAdded(item);
		}

		protected override void OnObjectRemoving(IDisplayContainer item, RemoveKind type)
		{
			IAttachable symbol = item as IAttachable;
			// Only Deleted removals unlink a symbol from its owner. Detached removals, which
			// HideObject uses for attached symbols, leave the attached list intact for restoring.
			if (symbol != null
				&& type == RemoveKind.Deleted
					&& symbol.AttachedObject != null)
			{
				ChartSettings node = this.GetObjectNode(symbol.AttachedObject);
				if (node != null)
				{
					node.RemoveAttached(item);
				}
			}

			base.OnObjectRemoving(item, type);
		}

		#endregion Persistence

		#region File-scope Convenience

		/// <summary>
		/// Get graphic wrapper for <paramref name="node"/>
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public ChartSettings GetObjectNodeFor(AttachedObjectType node)
		{
			// Objects are compared by reference. Objects of this facility are looked up here;
			// objects of other facilities are looked up in their own facility's view.
			if ((object)node.Parent == (object)base.GetFacility())
				return this.GetObjectNode(node);
			else
				return FindObjectNode(node);
		}

		/// <summary>
		/// Get the graphic of an object from the view window of its own facility
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static ChartSettings FindObjectNode(AttachedObjectType node)
		{
			// Null when the object has no parent, or its parent's primary context is not an
			// ObjectView.
			var ezWindow = FromObject(node);
			return ezWindow == null ? null : ezWindow.GetObjectNode(node);
		}

		/// <summary>
		/// Get the view window of the facility that holds an object
		/// </summary>
		/// <param name="node">The object</param>
		/// <returns>The view window, or null if not found</returns>
		public static ObjectView FromObject(AttachedObjectType node)
		{
			ObjectView window = null;
			if (node != null && node.Parent != null)
				window = node.Parent.GetPrimaryContext() as ObjectView;
			return window;
		}

		#endregion File-scope Convenience

		#region Network Path Graphics

		/// <summary>
		/// Public static defaults. They are also the values saving compares against.
		/// </summary>
		public static bool DefaultSmoothAnimation = true;

		public static bool DefaultLargeWorldOptimization = false;

		private bool smoothAnimation = DefaultSmoothAnimation;

		private bool largeWorldOptimization = DefaultLargeWorldOptimization;

		/// <summary>
		/// Gets a value indicating whether animation is smoothed
		/// </summary>
		public bool GetSmoothAnimation()
		{
			return this.smoothAnimation;
		}

		/// <summary>
		/// Sets a value indicating whether animation is smoothed
		/// </summary>
		public void SetSmoothAnimation(bool smooth)
		{
			this.smoothAnimation = smooth;
		}

		/// <summary>
		/// Gets a value indicating whether large world space optimization is enabled
		/// </summary>
		public bool GetLargeWorldOptimization()
		{
			return this.largeWorldOptimization;
		}

		/// <summary>
		/// Sets a value indicating whether large world space optimization is enabled
		/// </summary>
		public void SetLargeWorldOptimization(bool b)
		{
			this.largeWorldOptimization = b;
		}

		#endregion //Network Path Graphics

		#region Real-world Symbol

		SymbolDefinition externalSymbol = null;

		SymbolDefinition agentSymbol = null;

		SymbolDefinition staticSymbol = null;

		MaterialBase flowMaterial = null;

		/// <summary>
		/// Get the symbol for the <paramref name="node"/>
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		internal SymbolDefinition GetSymbolFor(global::App.Facility.ObjectRunSpace node)
		{
			// All agents share one flow symbol and every other run space shares one bounds symbol.
			// Each is built once from the facility's library and disposed with the view.
			if (node is Agent2)
				return this.GetAgentSymbol();
			else
				return this.GetStaticSymbol();
		}

		private SymbolDefinition GetAgentSymbol()
		{
			if (this.agentSymbol == null)
			{
				agentSymbol = new SymbolDefinition(base.GetFacility().Library);
				SymbolDefinition.DrawFlowGraphics((GraphicsContainer)agentSymbol.GetGraph());
			}

			return this.agentSymbol;
		}

		private SymbolDefinition GetStaticSymbol()
		{
			if (staticSymbol == null)
			{
				staticSymbol = new SymbolDefinition(base.GetFacility().Library);
				SymbolDefinition.DrawBoundsGraphics((GraphicsContainer)staticSymbol.GetGraph());
			}
			return this.staticSymbol;
		}

		/// <summary>
		/// Get the material for the run space
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		internal MaterialBase GetSymbolSetFor(global::App.Facility.ObjectRunSpace node)
		{
			// Only agents get a material; everything else gets null.
			if (node is Agent2)
				return this.GetFlowMaterial();
			else
				return null;
		}

		private MaterialBase GetFlowMaterial()
		{
			if (this.flowMaterial == null)
			{
				this.flowMaterial = SymbolDefinition.CreateFlowMaterial();
			}
			return this.flowMaterial;
		}

		protected override bool IncludeInSymbol(IDisplayContainer item, ObjectHost.SymbolKind kind)
		{
			// For the external view kind, only items that opt in through IExternalViewOption are
			// included; other kinds follow the base host.
			if (kind == ObjectHost.SymbolKind.ExternalView)
			{
				IExternalViewOption option = item as IExternalViewOption;
				return option != null && option.UseInExternalView;
			}

			return base.IncludeInSymbol(item, kind);
		}

		protected override void BuildAdditionalThingsIntoSymbol(ref SymbolDefinition symbol, ObjectHost.SymbolKind kind)
		{
			// The parent view's content is built into the symbol before the base host adds its
			// own.
			if (base.GetFacility().ParentFacility != null)
			{
				ObjectView parent = base.GetFacility().ParentFacility.GetPrimaryContext() as ObjectView;
				if (parent != null)
				{
					parent.BuildSymbol(ref symbol, kind);
				}
			}

			base.BuildAdditionalThingsIntoSymbol(ref symbol, kind);
		}

		/// <summary>
		/// Get the symbol built from this window
		/// </summary>
		public SymbolDefinition GetSymbol()
		{
			// The standard symbol is cached until InvalidateSymbol clears it.
			if (this.externalSymbol == null)
			{
				this.BuildSymbol(ref this.externalSymbol, ObjectHost.SymbolKind.Standard);
			}
			return this.externalSymbol;
		}

		protected override void InvalidateSymbol()
		{
			this.externalSymbol = null;
			base.InvalidateSymbol();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposal order: tracker, agent overlay, then the two shared symbols.
				this.DisposePopulationTracker();

				this.HideAgentInstances();

				if (staticSymbol != null)
				{
					this.staticSymbol.Dispose();
					this.staticSymbol = null;
				}

				if (agentSymbol != null)
				{
					agentSymbol.Dispose();
					agentSymbol = null;
				}
			}

			base.Dispose(disposing);
		}

		#region Look-up link elements

		/// <summary>
		/// Get collection of link elements in the project
		/// </summary>
		public List<ListItem> GetPlacementItems()
		{
			List<ListItem> pms = new List<ListItem>();

			IEnumerable<LinkElement> prms = null;
			// Without a model the list is empty. Otherwise each link element in the project
			// becomes an item with its name, the element itself, and its runtime's icon when it
			// has a runtime.
			if (this.GetHostView().Model != null)
				prms = ((FreeSpaceSteeringModel)(object)this.GetHostView().Model).GetProject().ListOfAll<LinkElement>(false, false);
			if (prms != null)
			{
				foreach (var prm in prms)
				{
					pms.Add(new ListItem(prm.Name, (object)prm, prm.Runtime != null ? prm.Runtime.Icon : null));
				}
			}

			return pms;
		}
		#endregion Look-up link elements

		#endregion Real-world Symbol

		#region Runtime Coordination View

		bool showAgentInstances;

		/// <summary>
		/// Gets a value indicating whether or not to show agent instances while running
		/// </summary>
		public bool GetShowAgentInstances()
		{
			return this.showAgentInstances;
		}

		/// <summary>
		/// Sets a value indicating whether or not to show agent instances while running
		/// </summary>
		public void SetShowAgentInstances(bool value)
		{
			this.showAgentInstances = value;
		}

		/// <summary>
		/// Gets the number of animation frames below which a default idle animation cycle shows only its first frame
		/// </summary>
		public int MinimumNumberOfFramesToDisplayIdleAnimation { get; private set; }

		public void SetMinimumIdleFrames(int value)
		{
			this.MinimumNumberOfFramesToDisplayIdleAnimation = value;
		}

		void ShowAgentInstances()
		{
			// Any earlier overlay is disposed first, so at most one exists at a time.
			HideAgentInstances();
			// Takes each agent-instance object's graphic plus its attached symbols; a null
			// attached list adds nothing.
			IEnumerable<IDisplayContainer> nodes = objectNodes.Values.Where(m => m.GetObject() is AgentInstance).SelectMany(k => ((IEnumerable<IDisplayContainer>)Enumerable.Repeat<ChartSettings>(k, 1)).Concat(k.AttachedObjects ?? Enumerable.Empty<IDisplayContainer>()));
			agentOverlay = new ChangeKind.AgentOverlay(this, nodes.ToList());
		}

		void HideAgentInstances()
		{
			if (agentOverlay != null)
			{
				agentOverlay.Dispose();
				agentOverlay = null;
			}
		}

		IDisposable agentOverlay = null;

		#endregion //Runtime Coordination View

		#region IModelGraphics Members

		public GalteZa.Graphics.IIntelligentObjectSymbolGraphics GetSymbolGraphicsFor(GalteZa.IIntelligentObject intelligentObject)
		{
			// The object may be a model object itself or an adapter around an element; either way
			// its graphic comes from this view.
			var node = intelligentObject as AttachedObjectType;
			if (node != null)
				return this.GetObjectNode(node);

			var agent = intelligentObject as ElementObjectAdapter;
			if (agent != null && agent.GetElement() != null)
				return this.GetObjectNode((AttachedObjectType)agent.GetElement());

			return null;
		}

		#endregion //IModelGraphics Members

		#region Hot Keys

		/// <summary>
		/// Get the label of the named view or watch window bound to the hot key <paramref name="varName"/>
		/// </summary>
		/// <param name="varName">The hot key</param>
		/// <returns>null, or the formatted label</returns>
		public string GetHotKeyLabel(string varName)
		{
			// Named views take precedence over watch lists that use the same hot key.
			NamedView ret = this.GetViewList().FirstOrDefault(_ => _.HotKey == varName);
			if (ret != null)
			{
				return string.Format(BitmapFactory.GetViewHotKeyFormat(), varName, ret.Name);
			}

			App.Expressions.CameraSequence spr = this.GetImageList().FirstOrDefault(_ => _.HotKey == varName);
			if (spr != null)
			{
				return string.Format(BitmapFactory.GetWatchHotKeyFormat(), varName, spr.Name);
			}

			return null;
		}

		#endregion

		#region Deletion

		/// <summary>
		/// Indicates whether the selected objects can be deleted
		/// </summary>
		public override bool SelectedObjectsCanBeDeleted
		{
			get
			{
				// Any selected graphic whose object has a dynamic agent blocks deletion; otherwise
				// the base host decides.
				if (this.GetSelection().Exists(new Predicate<IPositionedObject>(om => (om as ChartSettings)?.GetObject()?.GetDynamicAgent() != null)))
					return false;
				return base.SelectedObjectsCanBeDeleted;
			}
		}
		#endregion Deletion
	}
}
