namespace AgentPopulations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using AgentStatistics;
    using Displays;

    /// <summary>
    /// A container of drawing elements (a model's graphics, a symbol's parts): the elements in
    /// drawing order, the services of the model they belong to, change notification to whoever shows
    /// them, and reading and writing the elements as XML through the factory of each kind.
    /// </summary>
    internal abstract class ChangeKind
    {
        private ISelectionHandler selectionHandler;
        private readonly ModelContext context;
        private readonly List<IDisplayContainer> elements = new List<IDisplayContainer>();
        private readonly Dictionary<IDisplayContainer, string> names = new Dictionary<IDisplayContainer, string>();
        private readonly SelectionSet selection = new SelectionSet();

        protected ChangeKind(ISelectionHandler selectionHandler, ModelContext context)
        {
            this.selectionHandler = selectionHandler;
            this.context = context;
        }

        /// <summary>What changed on an element, as the container's listeners are told.</summary>
        public enum ObjectChangeKind
        {
            Updated,
            Modified,
            Display,
            Graphics,
            Appearance,
            EfD,
            Efd,
        }

        /// <summary>Why an element leaves the container: deleted, detached from the element it was attached to, or taken out (EFX) by an edit that can put it back.</summary>
        public enum RemoveKind
        {
            EFX,
            Deleted,
            Detached,
        }

        /// <summary>One element that changed, in a batch of changes passed to a view.</summary>
        public sealed class ObjectChange
        {
            public ObjectChange(IDisplayContainer changedObject)
            {
                Object = changedObject;
            }

            public IDisplayContainer Object { get; }
        }

        /// <summary>The changes of a container's elements; Changes is null when the listener must look at all of them.</summary>
        public sealed class ObjectsChangedEventArgs : EventArgs
        {
            public ObjectsChangedEventArgs(IEnumerable<ObjectChange> changes)
            {
                Changes = changes;
            }

            public IEnumerable<ObjectChange> Changes { get; }
        }

        /// <summary>What a removal took away, so that undoing it can put it back.</summary>
        public abstract class RemovalEntry
        {
        }

        /// <summary>A removed element with the name it had and the removals of the elements attached to it.</summary>
        public sealed class RemovedObjectEntry : RemovalEntry
        {
            private readonly IDisplayContainer removedObject;
            private readonly string name;
            private readonly IList<RemovalEntry> children;

            public RemovedObjectEntry(IDisplayContainer removedObject, string name, IList<RemovalEntry> children)
            {
                this.removedObject = removedObject;
                this.name = name;
                this.children = children;
            }

            public IDisplayContainer GetObject() => removedObject;

            public string GetName() => name;

            public IList<RemovalEntry> GetChildren() => children;
        }

        /// <summary>The state a removal leaves (B), given back to put the element back (A).</summary>
        public class RemovalState
        {
            internal RemovalState(int index, string name, string layer)
            {
                Index = index;
                Name = name;
                Layer = layer;
            }

            /// <summary>Where the element stood in the drawing order.</summary>
            internal int Index { get; }

            /// <summary>The name it went by, or null.</summary>
            internal string Name { get; }

            /// <summary>The layer it was on; null for the default layer.</summary>
            internal string Layer { get; }
        }

        /// <summary>A layer taken out of the container, kept to put it back.</summary>
        public class LayerRecord
        {
            internal LayerRecord(string name, int index, bool hidden, bool locked, bool active, List<KeyValuePair<IDisplayContainer, RemovalState>> removed)
            {
                Name = name;
                Index = index;
                Hidden = hidden;
                Locked = locked;
                Active = active;
                Removed = removed;
            }

            internal string Name { get; }

            /// <summary>Where the layer stood in the list of layers.</summary>
            internal int Index { get; }

            internal bool Hidden { get; }

            internal bool Locked { get; }

            /// <summary>Whether it was the active layer.</summary>
            internal bool Active { get; }

            /// <summary>Its elements, in the order they were taken out, each with the state that puts it back.</summary>
            internal List<KeyValuePair<IDisplayContainer, RemovalState>> Removed { get; }
        }

        /// <summary>An element about to be deleted; a listener that takes the deletion over marks it handled.</summary>
        public sealed class ElementDeletingEventArgs : EventArgs
        {
            private readonly IDisplayContainer element;
            private bool handled;

            public ElementDeletingEventArgs(IDisplayContainer element)
            {
                this.element = element;
            }

            public IDisplayContainer A() => element;

            public void A(bool handled)
            {
                this.handled = handled;
            }

            internal bool Handled => handled;
        }

        /// <summary>Tells a symbol's graph changed.</summary>
        public sealed class GraphChangedEventArgs : EventArgs
        {
        }

        /// <summary>Tells a group of elements changed.</summary>
        public sealed class GroupChangedEventArgs : EventArgs
        {
        }

        /// <summary>An item of merged options (see MergeableOptions).</summary>
        public sealed class Entry
        {
        }

        /// <summary>A changed item of merged flags (see Display.FlagSet).</summary>
        public sealed class gxo
        {
        }

        private EventHandler<ChangedEventArgs> changed;

        private EventHandler<ObjectsChangedEventArgs> objectsChanged;

        private EventHandler<IDisplayContainer> deleted;

        private EventHandler<GraphChangedEventArgs> graphChanged;

        private EventHandler<ElementDeletingEventArgs> deleting;

        /// <summary>Calls the handler before an element is deleted; a handler that takes the deletion over marks it handled, and the element stays.</summary>
        public void A(EventHandler<ElementDeletingEventArgs> handler)
        {
            deleting += handler;
        }

        /// <summary>Calls the handler after each change of the container or its elements (see NotifyChanged).</summary>
        public void A(EventHandler<GraphChangedEventArgs> handler)
        {
            graphChanged += handler;
        }

        public void a(EventHandler<GraphChangedEventArgs> handler)
        {
            graphChanged -= handler;
        }

        /// <summary>Calls the handler with each element taken out of the container.</summary>
        public void AddDeletedHandler(EventHandler<IDisplayContainer> handler)
        {
            deleted += handler;
        }

        public void RemoveDeletedHandler(EventHandler<IDisplayContainer> handler)
        {
            deleted -= handler;
        }

        /// <summary>Tells which element changed (null for the container itself) and, when the caller says, what changed.</summary>
        public sealed class ChangedEventArgs : EventArgs
        {
            public ChangedEventArgs(object element, object detail)
            {
                Element = element;
                Detail = detail;
            }

            public object Element { get; }

            public object Detail { get; }
        }

        /// <summary>Calls the handler after each change of the container or its elements.</summary>
        public void AddChangedHandler(EventHandler<ChangedEventArgs> handler)
        {
            changed += handler;
        }

        public void RemoveChangedHandler(EventHandler<ChangedEventArgs> handler)
        {
            changed -= handler;
        }

        /// <summary>Calls the handler with the changed element after each change the container is told of (Changes null for the container itself).</summary>
        public void AddObjectsChanged(EventHandler<ObjectsChangedEventArgs> handler)
        {
            objectsChanged += handler;
        }

        public void RemoveObjectsChanged(EventHandler<ObjectsChangedEventArgs> handler)
        {
            objectsChanged -= handler;
        }

        public ISelectionHandler SelectionHandler => selectionHandler;

        /// <summary>Runs an action on the thread that shows the containers (the program's main window sets it at start).</summary>
        public static Action<Action> UiInvoker { get; set; }

        /// <summary>The time the container's animated elements are drawn at: the clock's present time.</summary>
        public DateTime AnimationCurrentTime => DateTime.Now;

        public void SetSelectionHandler(ISelectionHandler handler)
        {
            selectionHandler = handler;
        }

        public void SetOptionsLink(ISelectionHandler handler) => SetSelectionHandler(handler);

        public void ResetTranslate(ISelectionHandler handler) => SetSelectionHandler(handler);

        /// <summary>The objects selected in the container's views.</summary>
        public SelectionSet GetSelection() => selection;

        private int selectionSuspendCount;
        private bool selectionChangedWhileSuspended;

        /// <summary>Whether an object may be selected in the container's views; a kind of container that holds objects it does not let be picked says no.</summary>
        public virtual bool CanSelect(IPositionedObject item) => item != null;

        /// <summary>Adds an object to the selection.</summary>
        public void AddToSelection(IPositionedObject item)
        {
            if (item == null || !selection.Add(item))
                return;
            (item as ISelectionObserver)?.NotifySelectionChanged(true);
            RaiseSelectionChanged();
        }

        /// <summary>Takes an object out of the selection.</summary>
        public void B(IPositionedObject item)
        {
            if (item == null || !selection.Remove(item))
                return;
            (item as ISelectionObserver)?.NotifySelectionChanged(false);
            RaiseSelectionChanged();
        }

        /// <summary>Empties the selection.</summary>
        public void ClearSelection()
        {
            if (selection.IsEmpty())
                return;
            IPositionedObject[] items = selection.GetItems().ToArray();
            selection.Clear();
            foreach (IPositionedObject item in items)
                (item as ISelectionObserver)?.NotifySelectionChanged(false);
            RaiseSelectionChanged();
        }

        /// <summary>Makes the object the whole selection, telling the selection handler once.</summary>
        public void SelectObject(IPositionedObject item)
        {
            using (s())
            {
                ClearSelection();
                AddToSelection(item);
            }
        }

        /// <summary>Holds the selection handler's notice back until ResumeSelection; nested calls pair up.</summary>
        public void SuspendSelection()
        {
            selectionSuspendCount++;
        }

        /// <summary>Ends a SuspendSelection; the last one tells the selection handler once when the selection changed meanwhile.</summary>
        public void ResumeSelection()
        {
            if (selectionSuspendCount == 0)
                return;
            selectionSuspendCount--;
            if (selectionSuspendCount == 0 && selectionChangedWhileSuspended)
                RaiseSelectionChanged();
        }

        /// <summary>Opens a selection batch: the changes made until it is disposed reach the selection handler as one.</summary>
        public IDisposable s()
        {
            return new SelectionBatch(this);
        }

        private sealed class SelectionBatch : IDisposable
        {
            private ChangeKind owner;

            public SelectionBatch(ChangeKind owner)
            {
                this.owner = owner;
                owner.SuspendSelection();
            }

            public void Dispose()
            {
                owner?.ResumeSelection();
                owner = null;
            }
        }

        /// <summary>Hands the selected objects (or, with none, the default one) and the model they belong to to the selection handler.</summary>
        private void RaiseSelectionChanged()
        {
            if (selectionSuspendCount > 0)
            {
                selectionChangedWhileSuspended = true;
                return;
            }
            selectionChangedWhileSuspended = false;
            if (selectionHandler == null)
                return;
            global::PropertyGrid.IGridObject[] objects = selection.GetItems().OfType<global::PropertyGrid.IGridObject>().ToArray();
            if (objects.Length == 0 && DefaultSelectedObject != null)
                objects = new[] { DefaultSelectedObject };
            selectionHandler.SelectObjects(objects, SelectionContext);
        }

        /// <summary>Whether the selected elements may be deleted, moved or resized; a kind of container that holds fixed elements says no.</summary>
        public virtual bool SelectedObjectsCanBeDeleted => true;

        public virtual bool SelectedObjectsCanBeMoved => true;

        public virtual bool SelectedObjectsCanBeResized => true;

        /// <summary>What the property grid shows while nothing is selected; none in the base.</summary>
        protected virtual global::PropertyGrid.IGridObject DefaultSelectedObject => null;

        /// <summary>The facility model the selected elements belong to; none in the base.</summary>
        public virtual global::App.Facility.FacilityModel SelectionContext => null;

        /// <summary>Whether an element may be copied, or cut, to the clipboard.</summary>
        public virtual bool CanCopy(IXmlPersistable element) => true;

        public virtual bool CanCut(IXmlPersistable element) => true;

        /// <summary>Whether an element is written when the selection it is in is copied; every one in the base.</summary>
        public virtual bool ShouldCopyWithSelectionSet(IXmlPersistable element, SelectionSet selection) => true;

        /// <summary>Every element shown in the container; a kind of container adds the ones it keeps elsewhere.</summary>
        internal virtual IEnumerable<IDisplayContainer> ExistingObjects => elements;

        /// <summary>Whether the container belongs to the given model, so that its elements are that model's own; a container of no model belongs to none.</summary>
        public virtual bool IsAssociatedWith(global::App.Model.PropertyGridContext context) => false;

        /// <summary>The role an element's display is made in: the default one in the base.</summary>
        internal virtual DisplayRole CreateReasonFor(IDisplayContainer element) => default(DisplayRole);

        /// <summary>The name an element goes by in the container, or null.</summary>
        public string GetObjectName(IDisplayContainer element)
        {
            names.TryGetValue(element, out string name);
            return name;
        }

        /// <summary>Names an element; null takes its name away.</summary>
        public void SetObjectName(IDisplayContainer element, string name)
        {
            if (name == null)
                names.Remove(element);
            else
                names[element] = name;
        }

        /// <summary>The services of the model the graphics belong to.</summary>
        public ModelContext C() => context;

        public ModelContext GetModelContext() => C();

        /// <summary>The elements, in drawing order.</summary>
        public IList<IDisplayContainer> l() => elements.AsReadOnly();

        public IList<IDisplayContainer> GetItems() => l();

        public IList<IDisplayContainer> GetComponents() => l();

        /// <summary>What shows the elements (a 3D scene, a symbol editor's view), set by whoever shows the container.</summary>
        public global::App.ModelHelper.IModelScene Host { get; set; }

        public global::App.ModelHelper.IModelScene Htr => Host;

        /// <summary>The 3D scene the elements are shown in (sky, map, materials); null while the host is not a scene.</summary>
        public global::App.ChartHosting.SceneDisplay Scene => Host as global::App.ChartHosting.SceneDisplay;

        /// <summary>
        /// The graphic shown for an element, or null while it has none. A container that builds
        /// graphics for what it shows (ObjectHost, the facility's and the dashboard's) keeps them
        /// by element and answers from there; others build none.
        /// </summary>
        public virtual IDisplayInstance G(IDisplayContainer element) => null;

        /// <summary>
        /// The graphic shown for each element, built in the scene the container is shown in. The
        /// containers that build graphics (ObjectHost, a placed object's run display) keep them here.
        /// </summary>
        protected readonly Dictionary<IDisplayContainer, IDisplayInstance> displays = new Dictionary<IDisplayContainer, IDisplayInstance>();

        /// <summary>The graphics shown, one per element.</summary>
        public IEnumerable<IDisplayInstance> y() => displays.Values.ToList();

        /// <summary>Builds the graphic in the host's scene of each element shown that has none yet.</summary>
        protected internal virtual void BindToExistingObjects()
        {
            if (Host == null)
                return;
            foreach (IDisplayContainer element in ExistingObjects.ToList())
            {
                if (displays.ContainsKey(element))
                    continue;
                IDisplayInstance display = element.CreateDisplayInstance(Host, this, CreateReasonFor(element), AldaLix.Vector3.ZERO);
                if (display != null)
                    displays[element] = display;
            }
        }

        /// <summary>The change of an element's look, as listeners are told it.</summary>
        public const ObjectChangeKind Appearance = ObjectChangeKind.Appearance;

        public const ObjectChangeKind EfD = ObjectChangeKind.EfD;

        /// <summary>Adds an element at the top of the drawing order and returns it; notify tells listeners.</summary>
        public T A<T>(T element, bool notify = true) where T : IDisplayContainer
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (!elements.Contains(element))
            {
                elements.Add(element);
                SetLayer(element, activeLayer);
                OnObjectAdded(element);
            }
            if (notify)
                NotifyChanged(element, null, true);
            return element;
        }

        public T AddObject<T>(T element, bool notify = true) where T : IDisplayContainer => A(element, notify);

        public bool Remove(IDisplayContainer element, bool notify)
        {
            if (!elements.Contains(element))
                return false;
            ElementDeletingEventArgs deletingArgs = new ElementDeletingEventArgs(element);
            deleting?.Invoke(this, deletingArgs);
            if (deletingArgs.Handled)
                return false;
            OnObjectRemoving(element, RemoveKind.Deleted);
            elements.Remove(element);
            B((IPositionedObject)element);
            SetLayer(element, null);
            deleted?.Invoke(this, element);
            if (notify)
                NotifyChanged(element, null, true);
            return true;
        }

        public bool RemoveObject(IDisplayContainer element, bool notify) => Remove(element, notify);

        /// <summary>Takes an element out; the state returned puts it back where it was, under its name (see A). Null when the element is not in the container.</summary>
        public RemovalState B(IDisplayContainer element, RemoveKind kind)
        {
            int index = elements.IndexOf(element);
            if (index < 0)
                return null;
            string name = GetObjectName(element);
            string layer = GetLayer(element);
            OnObjectRemoving(element, kind);
            elements.RemoveAt(index);
            B((IPositionedObject)element);
            SetObjectName(element, null);
            SetLayer(element, null);
            deleted?.Invoke(this, element);
            NotifyChanged(element, null, true);
            return new RemovalState(index, name, layer);
        }

        /// <summary>Puts an element in: back at its place and under its name when given the state B left, else on top.</summary>
        public void A(IDisplayContainer element, RemovalState state)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (elements.Contains(element))
                return;
            elements.Insert(state == null ? elements.Count : Math.Min(state.Index, elements.Count), element);
            if (state?.Name != null)
                SetObjectName(element, state.Name);
            SetLayer(element, state == null ? activeLayer : state.Layer);
            OnObjectAdded(element);
            NotifyChanged(element, null, true);
        }

        /// <summary>Takes an element out, keeping what puts it back: the element and its name.</summary>
        public RemovalEntry DetachObject(IDisplayContainer element, RemoveKind kind)
        {
            string name = GetObjectName(element);
            return B(element, kind) == null ? null : new RemovedObjectEntry(element, name, new List<RemovalEntry>());
        }

        private readonly List<string> layerNames = new List<string>();
        private readonly HashSet<string> hiddenLayers = new HashSet<string>();
        private readonly HashSet<string> lockedLayers = new HashSet<string>();
        private readonly Dictionary<IDisplayContainer, string> elementLayers = new Dictionary<IDisplayContainer, string>();
        private string activeLayer;

        /// <summary>The layer new elements go on; null for the default layer.</summary>
        public string x() => activeLayer;

        public string GetActiveLayerName() => x();

        public void SetActiveLayer(string layerName)
        {
            activeLayer = layerName;
        }

        /// <summary>Whether the active layer may be changed; a kind of container that has no layers of its own says no.</summary>
        public virtual bool CanChangeActiveLayer() => true;

        /// <summary>The names of the layers, in the order they were added; the default layer is not among them.</summary>
        public IList<string> X() => layerNames.AsReadOnly();

        public IList<string> GetLayerNames() => X();

        /// <summary>Adds a layer; a name already there is left as it is.</summary>
        public void A(string layerName)
        {
            if (layerName == null || layerNames.Contains(layerName))
                return;
            layerNames.Add(layerName);
            NotifyChanged(null, null, true);
        }

        /// <summary>Takes a layer out with its elements; the record puts both back (see A). Null when there is no such layer.</summary>
        public LayerRecord a(string layerName)
        {
            int index = layerNames.IndexOf(layerName);
            if (index < 0)
                return null;
            List<KeyValuePair<IDisplayContainer, RemovalState>> removed = new List<KeyValuePair<IDisplayContainer, RemovalState>>();
            foreach (IDisplayContainer element in GetElementsOnLayer(layerName).ToList())
                removed.Add(new KeyValuePair<IDisplayContainer, RemovalState>(element, B(element, RemoveKind.EFX)));
            LayerRecord record = new LayerRecord(layerName, index, hiddenLayers.Remove(layerName), lockedLayers.Remove(layerName), activeLayer == layerName, removed);
            layerNames.RemoveAt(index);
            if (record.Active)
                activeLayer = null;
            NotifyChanged(null, null, true);
            return record;
        }

        /// <summary>Puts a layer taken out back, with its elements where they were.</summary>
        public void A(LayerRecord record)
        {
            if (record == null || layerNames.Contains(record.Name))
                return;
            layerNames.Insert(Math.Min(record.Index, layerNames.Count), record.Name);
            if (record.Hidden)
                hiddenLayers.Add(record.Name);
            if (record.Locked)
                lockedLayers.Add(record.Name);
            if (record.Active)
                activeLayer = record.Name;
            // Last taken out, first put back, so that each goes back to the place it left.
            for (int i = record.Removed.Count - 1; i >= 0; i--)
                A(record.Removed[i].Key, record.Removed[i].Value);
            NotifyChanged(null, null, true);
        }

        /// <summary>Renames a layer, with what is on it and its flags.</summary>
        public void A(string oldName, string newName)
        {
            int index = layerNames.IndexOf(oldName);
            if (index < 0 || newName == null || layerNames.Contains(newName))
                return;
            layerNames[index] = newName;
            if (hiddenLayers.Remove(oldName))
                hiddenLayers.Add(newName);
            if (lockedLayers.Remove(oldName))
                lockedLayers.Add(newName);
            if (activeLayer == oldName)
                activeLayer = newName;
            foreach (IDisplayContainer element in GetElementsOnLayer(oldName).ToList())
                elementLayers[element] = newName;
            NotifyChanged(null, null, true);
        }

        /// <summary>Whether a layer (null: the default one) is shown; false when there is no such layer.</summary>
        public bool TryGetLayerVisible(string layerName, out bool visible)
        {
            visible = !hiddenLayers.Contains(layerName);
            return layerName == null || layerNames.Contains(layerName);
        }

        public void A(string layerName, out bool visible)
        {
            TryGetLayerVisible(layerName, out visible);
        }

        public void A(string layerName, bool visible)
        {
            if (visible ? !hiddenLayers.Remove(layerName) : !hiddenLayers.Add(layerName))
                return;
            NotifyChanged(null, null, true);
        }

        /// <summary>Whether a layer (null: the default one) is locked; false when there is no such layer.</summary>
        public bool TryGetLayerLocked(string layerName, out bool locked)
        {
            locked = lockedLayers.Contains(layerName);
            return layerName == null || layerNames.Contains(layerName);
        }

        public void a(string layerName, out bool locked)
        {
            TryGetLayerLocked(layerName, out locked);
        }

        public void a(string layerName, bool locked)
        {
            if (locked ? !lockedLayers.Add(layerName) : !lockedLayers.Remove(layerName))
                return;
            NotifyChanged(null, null, true);
        }

        /// <summary>Whether a layer of this name exists (the default layer has none).</summary>
        public bool HasLayer(string layerName) => layerNames.Contains(layerName);

        /// <summary>Whether an element's layer is shown.</summary>
        public bool IsOnVisibleLayer(IDisplayContainer element) => !hiddenLayers.Contains(GetLayer(element));

        /// <summary>Whether an element is on a locked layer, which locks its edits.</summary>
        public bool IsOnLockedLayer(IDisplayContainer element) => lockedLayers.Contains(GetLayer(element));

        /// <summary>The elements on a layer (null: the default one), in drawing order.</summary>
        public IEnumerable<IDisplayContainer> GetElementsOnLayer(string layerName)
        {
            return elements.Where(element => GetLayer(element) == layerName);
        }

        /// <summary>The layer an element is on; null for the default layer.</summary>
        public string GetLayer(IDisplayContainer element)
        {
            elementLayers.TryGetValue(element, out string layerName);
            return layerName;
        }

        /// <summary>Puts an element on a layer, as its saved Layer attribute reads back.</summary>
        public void A(IDisplayContainer element, string layerName) => SetLayer(element, layerName);

        /// <summary>Moves elements to a layer (null: the default one), adding the layer when it is new.</summary>
        public void A(Tuple<IDisplayContainer, string>[] items, string layerName)
        {
            A(layerName);
            foreach (Tuple<IDisplayContainer, string> item in items)
                SetLayer(item.Item1, layerName);
            NotifyChanged(null, null, true);
        }

        /// <summary>Puts each element back on the layer paired with it.</summary>
        public void A(Tuple<IDisplayContainer, string>[] items)
        {
            foreach (Tuple<IDisplayContainer, string> item in items)
                SetLayer(item.Item1, item.Item2);
            NotifyChanged(null, null, true);
        }

        private void SetLayer(IDisplayContainer element, string layerName)
        {
            if (layerName == null)
                elementLayers.Remove(element);
            else
                elementLayers[element] = layerName;
        }

        /// <summary>Called once an element is in the container.</summary>
        protected virtual void OnObjectAdded(IDisplayContainer element)
        {
        }

        /// <summary>Called while an element is still in the container, before it leaves.</summary>
        protected virtual void OnObjectRemoving(IDisplayContainer element, RemoveKind kind)
        {
        }

        public virtual void NotifyChanged(object changed, object detail, bool refresh = true)
        {
            IDisplayContainer element = changed as IDisplayContainer;
            // The changed element's graphic shows it as it now is (its place, look and text).
            if (refresh && element != null && displays.TryGetValue(element, out IDisplayInstance display))
                display.UpdateGraphics(DisplayGroupKind.Static, Host, this, AldaLix.Vector3.UNIT_SCALE, null, null, null);
            if (changeBatchCount > 0)
            {
                changedInBatch = true;
                return;
            }
            this.changed?.Invoke(this, new ChangedEventArgs(changed, detail));
            objectsChanged?.Invoke(this, new ObjectsChangedEventArgs(element == null ? null : new[] { new ObjectChange(element) }));
            graphChanged?.Invoke(this, new GraphChangedEventArgs());
        }

        private readonly HashSet<global::App.Drawing.ILinkNode> currentHandles = new HashSet<global::App.Drawing.ILinkNode>();

        /// <summary>Makes a handle one a view is working with (true) or no longer (false), and redraws the element it belongs to.</summary>
        public void A(global::App.Drawing.ILinkNode handle, bool current)
        {
            if (current ? !currentHandles.Add(handle) : !currentHandles.Remove(handle))
                return;
            NotifyChanged(handle.ReferencedNode, null, true);
        }

        /// <summary>Whether a handle may be dragged: it is one a view is working with and its element is not on a locked layer.</summary>
        public bool A(global::App.Drawing.ILinkNode handle)
        {
            return handle != null && currentHandles.Contains(handle) && (handle.ReferencedNode == null || !IsOnLockedLayer(handle.ReferencedNode));
        }

        private bool modifierFlag;

        /// <summary>The flag the modifier command flips on the container (see A(bool)).</summary>
        public bool ae() => modifierFlag;

        public void A(bool value)
        {
            modifierFlag = value;
        }

        /// <summary>Moves every element to the active layer.</summary>
        public void u()
        {
            A(elements.Select(element => Tuple.Create(element, GetLayer(element))).ToArray(), x());
        }

        private DrawingDefaults drawingDefaults;

        /// <summary>The defaults new drawing takes in the container's views (material, dimension, layer) and its auto setting.</summary>
        public DrawingDefaults GetDrawingDefaults() => drawingDefaults ?? (drawingDefaults = new DrawingDefaults(this));

        /// <summary>What new drawing in a container takes: the material, the dimension and the layer; the auto setting the command toggles.</summary>
        public sealed class DrawingDefaults
        {
            private readonly ChangeKind owner;
            private bool auto;

            internal DrawingDefaults(ChangeKind owner)
            {
                this.owner = owner;
            }

            public Displays.MaterialBase Material { get; private set; }

            public double? Dimension { get; private set; }

            /// <summary>Whether the auto setting may be changed.</summary>
            public bool CanChangeAuto() => true;

            public bool IsAuto() => auto;

            public void SetAuto(bool value)
            {
                auto = value;
            }

            public void SetMaterial(Displays.MaterialBase material)
            {
                Material = material;
            }

            public void SetDimension(double dimension)
            {
                Dimension = dimension;
            }

            /// <summary>Puts the material and the dimension back to none set.</summary>
            public void Clear()
            {
                Material = null;
                Dimension = null;
            }

            /// <summary>Moves the selected elements to a layer, which becomes the layer new elements go on.</summary>
            public void MoveSelectionToLayer(string layerName)
            {
                Tuple<IDisplayContainer, string>[] items = owner.GetSelection().GetItems().OfType<IDisplayContainer>().Select(element => Tuple.Create(element, owner.GetLayer(element))).ToArray();
                owner.A(items, layerName);
                owner.SetActiveLayer(layerName);
            }
        }

        private int changeBatchCount;
        private bool changedInBatch;

        /// <summary>Opens a batch of changes: listeners hear of them as one change of the container when the last batch is disposed.</summary>
        public IDisposable BeginChangeBatch()
        {
            changeBatchCount++;
            return new ChangeBatch(this);
        }

        /// <summary>Opens a selection batch (see s).</summary>
        public IDisposable aB() => s();

        private sealed class ChangeBatch : IDisposable
        {
            private ChangeKind owner;

            public ChangeBatch(ChangeKind owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                if (owner == null)
                    return;
                ChangeKind container = owner;
                owner = null;
                if (--container.changeBatchCount == 0 && container.changedInBatch)
                {
                    container.changedInBatch = false;
                    container.NotifyChanged(null, null, true);
                }
            }
        }

        private readonly DateTime createdAt = DateTime.Now;

        /// <summary>The time the animated elements are drawn at, in seconds since the container was made.</summary>
        public double GetAnimationSeconds() => (AnimationCurrentTime - createdAt).TotalSeconds;

        /// <summary>Builds an element's graphic again, then hands the element to the callback.</summary>
        public void RebuildObject(IDisplayContainer element, Action<IDisplayContainer> rebuilt)
        {
            if (displays.TryGetValue(element, out IDisplayInstance display))
            {
                display.DestroyGraphics(null);
                displays.Remove(element);
            }
            BindToExistingObjects();
            rebuilt?.Invoke(element);
        }

        /// <summary>Lets go of what the container refers to in its views: the selection and the handles worked with.</summary>
        public void ClearReferences()
        {
            currentHandles.Clear();
            ClearSelection();
        }

        /// <summary>Closes the container's views: the graphics built for them go and the container is no longer shown.</summary>
        public void CloseViews()
        {
            foreach (IDisplayInstance display in displays.Values.ToList())
                display.DestroyGraphics(null);
            displays.Clear();
            Host = null;
        }

        /// <summary>Hides the graphics of a set of elements (agent instances while a run plays) until disposed.</summary>
        public sealed class AgentOverlay : IDisposable
        {
            private readonly ChangeKind owner;
            private List<IDisplayContainer> hidden;

            public AgentOverlay(ChangeKind owner, List<IDisplayContainer> elements)
            {
                this.owner = owner;
                hidden = elements;
                SetVisible(false);
            }

            private void SetVisible(bool visible)
            {
                foreach (IDisplayContainer element in hidden)
                {
                    IDisplayInstance display = owner.G(element);
                    if (display == null)
                        continue;
                    foreach (global::App.ModelHelper.IDrawingElement drawing in display.TopLevelDisplays)
                        drawing.SetUserLayerVisible(visible);
                }
            }

            public void Dispose()
            {
                if (hidden == null)
                    return;
                SetVisible(true);
                hidden = null;
            }
        }

        /// <summary>True when there is anything to save (a kind of container adds its own content).</summary>
        public virtual bool HasXMLToWrite => elements.Count > 0;

        /// <summary>The empty element of the kind named by an XML element, or null for names this container does not know.</summary>
        protected virtual IXmlPersistable CreateReaderFromName(string name, XmlReader reader, ModelReader context)
        {
            return null;
        }

        /// <summary>Reads the element the reader is on as a new drawing element (a load, or a paste); null when its name is not known.</summary>
        internal IDisplayContainer CreateObjectFromXml(XmlReader reader, ModelReader context)
        {
            IXmlPersistable created = CreateReaderFromName(reader.Name, reader, context);
            created?.ReadFromXml(reader, context);
            return created as IDisplayContainer;
        }

        protected virtual void WriteBodyToXml(XmlWriter writer, ModelWriter context)
        {
        }

        /// <summary>Reads a child element that is not a drawing element; the base knows none.</summary>
        protected virtual bool ReadBodyFromXml(XmlReader reader, ModelReader context)
        {
            return false;
        }
    }
}
