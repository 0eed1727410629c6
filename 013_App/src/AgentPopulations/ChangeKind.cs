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

        /// <summary>The elements, in drawing order.</summary>
        public IList<IDisplayContainer> l() => elements.AsReadOnly();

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
