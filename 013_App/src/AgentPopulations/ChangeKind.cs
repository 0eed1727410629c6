namespace AgentPopulations
{
    using System;
    using System.Collections.Generic;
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
        private readonly ISelectionHandler selectionHandler;
        private readonly ModelContext context;
        private readonly List<IDisplayContainer> elements = new List<IDisplayContainer>();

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
        public class khe
        {
        }

        /// <summary>A layer taken out of the container, kept to put it back.</summary>
        public class LayerRecord
        {
        }

        /// <summary>An element about to be deleted; a listener that takes the deletion over marks it handled.</summary>
        public sealed class khc : EventArgs
        {
            private readonly IDisplayContainer element;
            private bool handled;

            public khc(IDisplayContainer element)
            {
                this.element = element;
            }

            public IDisplayContainer A() => element;

            public void A(bool handled)
            {
                this.handled = handled;
            }
        }

        /// <summary>Tells a symbol's graph changed.</summary>
        public sealed class kgz : EventArgs
        {
        }

        /// <summary>Tells a group of elements changed.</summary>
        public sealed class gxd : EventArgs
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

        public ISelectionHandler SelectionHandler => selectionHandler;

        /// <summary>The services of the model the graphics belong to.</summary>
        public ModelContext C() => context;

        public ModelContext GetModelContext() => C();

        /// <summary>The elements, in drawing order.</summary>
        public IList<IDisplayContainer> l() => elements.AsReadOnly();

        public IList<IDisplayContainer> GetItems() => l();

        /// <summary>What shows the elements (a 3D scene, a symbol editor's view), set by whoever shows the container.</summary>
        public global::App.ModelHelper.IModelScene Host { get; set; }

        /// <summary>The 3D scene the elements are shown in (sky, map, materials); null while the host is not a scene.</summary>
        public global::App.ChartHosting.SceneDisplay Scene => Host as global::App.ChartHosting.SceneDisplay;

        /// <summary>The change of an element's look, as listeners are told it.</summary>
        public const ObjectChangeKind Appearance = ObjectChangeKind.Appearance;

        /// <summary>Adds an element at the top of the drawing order and returns it; notify tells listeners.</summary>
        public T A<T>(T element, bool notify) where T : IDisplayContainer
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (!elements.Contains(element))
                elements.Add(element);
            if (notify)
                NotifyChanged(element, null, true);
            return element;
        }

        public bool Remove(IDisplayContainer element, bool notify)
        {
            if (!elements.Remove(element))
                return false;
            if (notify)
                NotifyChanged(element, null, true);
            return true;
        }

        public virtual void NotifyChanged(object changed, object detail, bool refresh = true)
        {
            this.changed?.Invoke(this, new ChangedEventArgs(changed, detail));
        }

        /// <summary>True when there is anything to save (a kind of container adds its own content).</summary>
        public virtual bool HasXMLToWrite => elements.Count > 0;

        /// <summary>The empty element of the kind named by an XML element, or null for names this container does not know.</summary>
        protected virtual IXmlPersistable CreateReaderFromName(string name, XmlReader reader, ModelReader context)
        {
            return null;
        }

        /// <summary>Reads the element the reader is on as a new drawing element; null when its name is not known.</summary>
        protected IXmlPersistable CreateObjectFromXml(XmlReader reader, ModelReader context)
        {
            IXmlPersistable created = CreateReaderFromName(reader.Name, reader, context);
            created?.ReadFromXml(reader, context);
            return created;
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
