/*
 * Two list wrappers keep collections of model objects, one of named material items and one of path
 * decorators, and report changes through Inserted and Removed events. Remove returns an
 * ItemLocation that captures the list, the item and its old position, and Restore puts the item
 * back at that position. Both lists write their items as references inside one wrapper element and
 * read them back through Add. The decorator list also raises Changed on its own edits and whenever
 * an added decorator's extrusion or repeat-part lists change.
 */
using AgentStatistics;
using App.Model2;
using Displays;
using Parsing;
namespace Presentation
{

    /// <summary>
    /// The element name given to the constructor is used both when writing and when reading, so one
    /// name must be used for the same list in both directions.
    /// </summary>
    internal sealed class NamedItemList : ICollectionTracker<MaterialBase>, System.IDisposable
    {
        private string elementName;
        private System.Collections.Generic.List<MaterialBase> items = new System.Collections.Generic.List<MaterialBase>();
        public NamedItemList(string elementName)
        {
            this.elementName = elementName;
        }
        /// <summary>
        /// Items are matched by UniqueID, not by reference, so a second object with an existing ID
        /// is rejected and false is returned. An accepted item is appended, and Inserted is raised
        /// with index -1 instead of its real position.
        /// </summary>
        public bool Add(MaterialBase item)
        {
            if (this.Find(item) == null)
            {
                items.Add(item);
                this.OnInserted(-1, item);
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool A(MaterialBase item) => Add(item);
        public MaterialBase Find(MaterialBase other)
        {
            return items.Find(x => x.UniqueID == other.UniqueID);
        }
        // The project reuses the item of the same identity under this name before it adds a clone.
        public MaterialBase FindEquivalent(MaterialBase other) => Find(other);
        public System.Collections.Generic.IEnumerable<MaterialBase> Items
        {
            get
            {
                return items;
            }
        }
        public MaterialBase FindById(System.Guid id)
        {
            return items.Find(x => x.UniqueID == id);
        }
        public event System.EventHandler<IndexValueEventArgs<MaterialBase>> Inserted;
        private void OnInserted(int index, MaterialBase item)
        {
            if (Inserted != null)
            {
                Inserted(this, new IndexValueEventArgs<MaterialBase>(index, item));
            }
        }
        public event System.EventHandler<ValueEventArgs<MaterialBase>> Removed;
        private void OnRemoved(MaterialBase item)
        {
            if (Removed != null)
            {
                Removed(this, new ValueEventArgs<MaterialBase>(item));
            }
        }
        public int Number
        {
            get
            {
                return items.Count;
            }
        }
        public MaterialBase GetAt(int index)
        {
            return items[index];
        }
        /// <summary>
        /// Reordering is not supported, so Moved has empty accessors and keeps no subscribers.
        /// </summary>
        public void Move(MaterialBase item, int index)
        {
            throw new System.NotSupportedException();
        }
        public event System.EventHandler<IndexedValueEventArgs<MaterialBase>> Moved
        {
            add { }
            remove { }
        }
        /// <summary>
        /// The index is taken before removal so that Restore can reinsert at the same place. An
        /// item not in the list throws InvalidOperationException. IndexOf and Remove compare by
        /// equality, unlike Find, which matches UniqueID.
        /// </summary>
        public ItemLocation<MaterialBase> Remove(MaterialBase item)
        {
            int index = items.IndexOf(item);
            if (!(items.Remove(item)))
            {
                throw new System.InvalidOperationException();
            }
            this.OnRemoved(item);
            return new ItemLocation<MaterialBase>(this, item, index);
        }
        /// <summary>
        /// Only a location created by this list is accepted. The item must not already be present.
        /// The saved index must still lie between 0 and the current count, or List.Insert throws.
        /// Restored items raise Inserted with their real index.
        /// </summary>
        public void Restore(ItemLocation<MaterialBase> location)
        {
            if (((object)location.GetSource() != (object)this))
            {
                throw new System.ArgumentException();
            }
            if (items.Contains(location.GetItem()))
            {
                throw new System.InvalidOperationException();
            }
            items.Insert(location.GetIndex(), location.GetItem());
            this.OnInserted(location.GetIndex(), location.GetItem());
        }
        /// <summary>
        /// Each item is disposed but stays in the list.
        /// </summary>
        public void Dispose()
        {
            items.ForEach(x => x.Dispose());
        }
        /// <summary>
        /// An empty list writes no wrapper element at all.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter writer, ModelWriter context)
        {
            if (((items != null)
                        && (items.Count > 0)))
            {
                writer.WriteStartElement(elementName);
                items.ForEach(x => x.WriteReference(writer, context));
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Items read inside the element go through the callback into Add, so a reference whose
        /// UniqueID is already present is dropped rather than duplicated.
        /// </summary>
        internal bool ReadXml(System.Xml.XmlReader reader, ModelReader context)
        {
            return XmlHelper.A(reader, elementName, null, x => MaterialBase.ReadReference(reader, context, item => this.Add(item)));
        }
        // The project writes and reads its lists under these names.
        internal void A(System.Xml.XmlWriter writer, ModelWriter context) => WriteXml(writer, context);
        internal bool A(System.Xml.XmlReader reader, ModelReader context) => ReadXml(reader, context);
    }
    internal sealed class PathDecoratorList : ICollectionTracker<PathDecorator>, System.IDisposable
    {
        private readonly ModelContext context;
        private System.Collections.Generic.List<PathDecorator> decorators = new System.Collections.Generic.List<PathDecorator>();
        public PathDecoratorList(ModelContext context)
        {
            this.context = context;
            // One handler instance is kept so that every decorator's inner lists are subscribed
            // with the same delegate.
            listChangedHandler = new System.ComponentModel.ListChangedEventHandler(this.OnListChanged);
        }
        private System.ComponentModel.ListChangedEventHandler listChangedHandler;
        public event System.EventHandler Changed;
        private void OnChanged()
        {
            if ((this.Changed != null))
            {
                Changed(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// The search starts at count + 1 and moves upward past taken names. For example, with
        /// PathDecorator1 and PathDecorator3 present, it tries 3, finds it taken, and picks
        /// PathDecorator4. Gaps below the start, such as 2 here, are not reused.
        /// </summary>
        public PathDecorator AddDecorator()
        {
            int index = (decorators.Count + 1);
            PathDecorator decorator = new PathDecorator(context);
            while ((decorators.Find(item => item.Name == ("PathDecorator" + index.ToString())) != null))
            {
                index = (index + 1);
            }
            decorator.Name = ("PathDecorator" + index.ToString());
            this.Add(decorator);
            return decorator;
        }
        /// <summary>
        /// Unlike the material list, this Add does no duplicate check. It subscribes to both inner
        /// lists, so later edits inside a decorator also raise Changed. Changed is raised before
        /// Inserted, and Inserted carries index -1.
        /// </summary>
        public void Add(PathDecorator decorator)
        {
            decorators.Add(decorator);
            decorator.GetExtrusions().ListChanged += listChangedHandler;
            decorator.GetRepeatParts().ListChanged += listChangedHandler;
            this.OnChanged();
            if ((Inserted != null))
            {
                Inserted(this, new IndexValueEventArgs<PathDecorator>(-1, decorator));
            }
        }
        private void OnListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            this.OnChanged();
        }
        public PathDecorator Find(PathDecorator other)
        {
            return decorators.Find(x => x.UniqueID == other.UniqueID);
        }
        public PathDecorator FindEquivalent(PathDecorator other) => Find(other);
        public System.Collections.Generic.IEnumerable<PathDecorator> Decorators
        {
            get
            {
                return decorators;
            }
        }
        public event System.EventHandler<IndexValueEventArgs<PathDecorator>> Inserted;
        public event System.EventHandler<ValueEventArgs<PathDecorator>> Removed;
        public int Number
        {
            get
            {
                return decorators.Count;
            }
        }
        public PathDecorator GetAt(int index)
        {
            return decorators[index];
        }
        public void Move(PathDecorator decorator, int index)
        {
            throw new System.NotSupportedException();
        }
        public event System.EventHandler<IndexedValueEventArgs<PathDecorator>> Moved
        {
            add { }
            remove { }
        }
        /// <summary>
        /// Changed is raised before Removed. A decorator that is not in the list throws
        /// InvalidOperationException before any event is raised.
        /// </summary>
        public ItemLocation<PathDecorator> Remove(PathDecorator decorator)
        {
            int index = decorators.IndexOf(decorator);
            if (!(decorators.Remove(decorator)))
            {
                throw new System.InvalidOperationException();
            }
            this.OnChanged();
            if ((Removed != null))
            {
                Removed(this, new ValueEventArgs<PathDecorator>(decorator));
            }
            return new ItemLocation<PathDecorator>(this, decorator, index);
        }
        /// <summary>
        /// This follows the same rules as the material Restore: the location must come from this
        /// list, and the decorator must not already be present.
        /// </summary>
        public void Restore(ItemLocation<PathDecorator> location)
        {
            if (((object)location.GetSource() != (object)this))
            {
                throw new System.ArgumentException();
            }
            if (decorators.Contains(location.GetItem()))
            {
                throw new System.InvalidOperationException();
            }
            decorators.Insert(location.GetIndex(), location.GetItem());
            this.OnChanged();
            if ((Inserted != null))
            {
                Inserted(this, new IndexValueEventArgs<PathDecorator>(location.GetIndex(), location.GetItem()));
            }
        }
        public void Dispose()
        {
            decorators.ForEach(x => x.Dispose());
        }
        /// <summary>
        /// This fixed element name is shared by WriteXml and ReadXml, so a list written here reads
        /// back here.
        /// </summary>
        private const string ElementName = "PathDecorators";
        internal void WriteXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
        {
            if (((decorators != null)
                        && (decorators.Count > 0)))
            {
                writer.WriteStartElement(ElementName);
                decorators.ForEach(x => x.WriteReference(writer, modelWriter));
                writer.WriteEndElement();
            }
        }
        internal bool ReadXml(System.Xml.XmlReader reader, ModelReader modelReader)
        {
            return XmlHelper.A(reader, ElementName, null, x => PathDecorator.ReadReference(reader, modelReader, item => this.Add(item)));
        }
        internal void A(System.Xml.XmlWriter writer, ModelWriter modelWriter) => WriteXml(writer, modelWriter);
        internal bool A(System.Xml.XmlReader reader, ModelReader modelReader) => ReadXml(reader, modelReader);
    }
}
