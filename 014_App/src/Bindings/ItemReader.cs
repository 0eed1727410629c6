/*
 * Reads a model from XML and defers three item kinds: materials, path decorators and symbols.
 * PrepareItemsFromXml stores the raw outer XML of each such element under its Id. FindMaterial,
 * FindPathDecorator and FindSymbol build an object from that XML on first lookup and keep it in
 * the matching public list. References that cannot be followed yet are queued as PendingResolve
 * entries on a stack of load scopes, and each scope's entries run when the scope is popped, either
 * by disposing the object from ObjectLoadContext or at the end of AfterReadXml. Container extras
 * (chart, decorator record, external decorations) are read through ReadAdditionalInformationFor
 * overrides that let the base reader try first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Packaging;
using XmlHelper = Parsing.XmlHelper;
using ModelDefinitions;
using Charts;
using Bindings;
using ReplenishmentPolicies;
using Elements;
using Curves;
using Display;
using EntityBehaviors;
using Collections;
using App.Batching;
using DisplayObjectBase = AgentPopulations.ChangeKind;
using CacheStore = AgentStatistics.ModelContext;
using LinkedElement = App.Facility.AttachedObjectType;
using PathDecorator = Displays.PathDecorator;
using ElementContainer = App.Facility.FacilityModel;

namespace Bindings
{
    /// <summary>
    /// XML Source used to read a Model from XML
    /// </summary>
    internal class ItemReader : ItemReaderBase
    {
        /// <summary>
        /// Items already built; each Find method searches its list before falling back to the
        /// captured XML, and anything built lazily is appended so that later lookups find it here.
        /// </summary>
        public readonly List<FlowMaterial> Materials = new List<FlowMaterial>();
        public readonly List<Symbol> Symbols = new List<Symbol>();
        public readonly List<PathDecorator> PathDecorators = new List<PathDecorator>();
        /// <summary>
        /// Stack of load scopes, each holding the pending resolves registered while it was on top;
        /// PushLoadScope and PopLoadScope keep it paired, and CurrentPendingResolves adds a bottom
        /// scope on demand.
        /// </summary>
        private Stack<List<PendingResolve>> pendingResolves = new Stack<List<PendingResolve>>();
        /// <summary>
        /// Outer XML per Id, captured by PrepareItemsFromXml and turned into an object only when
        /// FindMaterial asks for that Id; entries stay after building, and the list check that runs
        /// first keeps them from being parsed again.
        /// </summary>
        private Dictionary<Guid, string> materialXml = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> pathDecoratorXml = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> symbolXml = new Dictionary<Guid, string>();

        public ItemReader(CacheStore cacheStore)
            : base(cacheStore, ItemReaderBase.emv.bor)
        {
        }

        /// <summary>
        /// Seeds the reader from an existing data source by copying its three observable lists into
        /// new lists, so items added later through this reader do not go into the source's lists.
        /// </summary>
        private ItemReader(ItemDataSource dataSource)
            : base(dataSource.at(), ItemReaderBase.emv.bor)
        {
            aQQ = true;
            Materials = CopyToList<FlowMaterial>((IObservableList<FlowMaterial>)dataSource.bv());
            Symbols = CopyToList<Symbol>((IObservableList<Symbol>)dataSource.bu());
            PathDecorators = CopyToList<PathDecorator>((IObservableList<PathDecorator>)dataSource.bV());
        }

        public static ItemReader FromDataSource(ItemDataSource dataSource)
        {
            return new ItemReader(dataSource);
        }

        internal void AddMaterials(IEnumerable<FlowMaterial> materials)
        {
            // Appends without checking UniqueID, and FindMaterial returns the first match in list
            // order.
            Materials.AddRange(materials);
        }

        /// <summary>
        /// Copies by index from 0 to Number - 1 through GetAt, and an empty source gives an empty
        /// list.
        /// </summary>
        private List<T> CopyToList<T>(IObservableList<T> source)
        {
            List<T> list = new List<T>();
            for (int i = 0; i < source.Number; i++)
            {
                list.Add(source.GetAt(i));
            }
            return list;
        }

        /// <summary>
        /// Returns the innermost scope's list, pushing one first when the stack is empty so that
        /// AddPendingResolve never meets an empty stack; such an implicit scope is resolved by the
        /// next PopLoadScope, for example from AfterReadXml.
        /// </summary>
        private List<PendingResolve> CurrentPendingResolves
        {
            get
            {
                if (pendingResolves.Count == 0)
                {
                    pendingResolves.Push(new List<PendingResolve>());
                }
                return pendingResolves.Peek();
            }
        }

        /// <summary>
        /// Nothing is looked up now: path is a sequence of child indices, resolved receives each
        /// object found along it, and getContext is called only when the entry is resolved.
        /// </summary>
        public void AddPendingResolve(IList<int> path, IList<IDisplayObject> resolved, Func<DisplayObjectBase> getContext)
        {
            CurrentPendingResolves.Add(new PendingResolve(path, resolved, getContext));
        }

        private void PushLoadScope()
        {
            pendingResolves.Push(new List<PendingResolve>());
        }

        /// <summary>
        /// Pops the innermost scope before running its entries in the order they were added, so any
        /// resolve registered while they run goes to the enclosing scope; with an empty stack it
        /// does nothing.
        /// </summary>
        private void PopLoadScope()
        {
            if (pendingResolves.Count > 0)
            {
                foreach (PendingResolve pending in pendingResolves.Pop())
                {
                    pending.Resolve();
                }
            }
        }

        /// <summary>
        /// Calls bk on each path decorator and bt on each symbol already present; AfterReadXml
        /// makes the paired calls bU and bL in reverse order.
        /// </summary>
        protected override void BeforeReadXml()
        {
            base.BeforeReadXml();
            PathDecorators.ForEach(decorator => decorator.bk());
            Symbols.ForEach(symbol => symbol.bt());
        }

        /// <summary>
        /// Resolution of the innermost pending scope runs after the paired calls and before the
        /// base finishes, once every item has been read.
        /// </summary>
        protected override void AfterReadXml()
        {
            Symbols.ForEach(symbol => symbol.bU());
            PathDecorators.ForEach(decorator => decorator.bL());
            PopLoadScope();
            base.AfterReadXml();
        }

        /// <summary>
        /// Returns null when the Id was neither built nor captured, or when building yields null;
        /// in that case the stored XML is parsed again on the next call.
        /// </summary>
        public FlowMaterial FindMaterial(Guid id)
        {
            FlowMaterial material = Materials.Find(item => item.UniqueID == id);
            if (material == null)
            {
                string xml = null;
                if (materialXml.TryGetValue(id, out xml))
                {
                    using (StringReader stringReader = new StringReader(xml))
                    using (XmlReader reader = XmlReader.Create(stringReader, XmlSettings.apU))
                    {
                        // MoveToContent skips any declaration or whitespace so that the builder
                        // starts on the captured root element.
                        reader.MoveToContent();
                        material = FlowMaterial.b(reader, this);
                        if (material != null)
                        {
                            Materials.Add(material);
                        }
                    }
                }
            }
            return material;
        }

        /// <summary>
        /// Same lazy lookup as FindMaterial, against PathDecorators and pathDecoratorXml.
        /// </summary>
        public PathDecorator FindPathDecorator(Guid id)
        {
            PathDecorator decorator = PathDecorators.Find(item => item.UniqueID == id);
            if (decorator == null)
            {
                string xml = null;
                if (pathDecoratorXml.TryGetValue(id, out xml))
                {
                    using (StringReader stringReader = new StringReader(xml))
                    using (XmlReader reader = XmlReader.Create(stringReader, XmlSettings.apU))
                    {
                        reader.MoveToContent();
                        decorator = PathDecorator.b(reader, this);
                        if (decorator != null)
                        {
                            PathDecorators.Add(decorator);
                        }
                    }
                }
            }
            return decorator;
        }

        /// <summary>
        /// Same lazy lookup as FindMaterial, against Symbols and symbolXml.
        /// </summary>
        public Symbol FindSymbol(Guid id)
        {
            Symbol symbol = Symbols.Find(item => item.UniqueID == id);
            if (symbol == null)
            {
                string xml = null;
                if (symbolXml.TryGetValue(id, out xml))
                {
                    using (StringReader stringReader = new StringReader(xml))
                    using (XmlReader reader = XmlReader.Create(stringReader, XmlSettings.apU))
                    {
                        reader.MoveToContent();
                        symbol = Symbol.a(reader, this);
                        if (symbol != null)
                        {
                            Symbols.Add(symbol);
                        }
                    }
                }
            }
            return symbol;
        }

        /// <summary>
        /// Handles the three collection elements the base reader left unconsumed. A child is taken
        /// when its name matches (any name FlowMaterial.o accepts for materials, exactly
        /// PathDecorator or Symbol for the others) and it has a non-empty Id, and its outer XML is
        /// stored under that Id, replacing an earlier child with the same Id. ReadOuterXml also
        /// moves the reader past the child. A child without an Id makes the lambda return false,
        /// and an Id that is not a valid Guid string makes the Guid constructor throw.
        /// </summary>
        protected override bool PrepareItemsFromXml(XmlReader reader)
        {
            if (base.PrepareItemsFromXml(reader))
            {
                return true;
            }
            if (XmlHelper.A(reader, "Materials", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(element =>
            {
                if (FlowMaterial.o(reader.Name))
                {
                    string id = reader.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        Guid guid = new Guid(id);
                        materialXml[guid] = reader.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            })))
            {
                return true;
            }
            if (XmlHelper.A(reader, "PathDecorators", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(element =>
            {
                if (reader.Name == "PathDecorator")
                {
                    string id = reader.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        Guid guid = new Guid(id);
                        pathDecoratorXml[guid] = reader.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            })))
            {
                return true;
            }
            if (XmlHelper.A(reader, "Symbols", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(element =>
            {
                if (reader.Name == "Symbol")
                {
                    string id = reader.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        Guid guid = new Guid(id);
                        symbolXml[guid] = reader.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            })))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the chart from cj, or creates a new DataBoundChart and passes it to container.A
        /// when cj gives null or an object of another type.
        /// </summary>
        private DataBoundChart GetOrCreateChart(ElementContainer container)
        {
            DataBoundChart chart = container.cj() as DataBoundChart;
            if (chart == null)
            {
                chart = new DataBoundChart(container, (IGridUpdateHandler)null);
                container.A((IContextBinder)chart);
            }
            return chart;
        }

        /// <summary>
        /// After the base reader declines, the chart of the linked element's container (eeV),
        /// created if missing, gets the element.
        /// </summary>
        public override bool ReadAdditionalInformationFor(XmlReader reader, LinkedElement element)
        {
            if (base.ReadAdditionalInformationFor(reader, element))
            {
                return true;
            }
            DataBoundChart chart = GetOrCreateChart(element.eeV);
            return chart != null && chart.A(reader, this, element);
        }

        /// <summary>
        /// Tries in order the base reader, the container's chart children and a DecoratorRecord
        /// element; if none takes the element, an error message built with its name is passed to a
        /// and false is returned.
        /// </summary>
        public override bool ReadAdditionalInformationFor(XmlReader reader, ElementContainer container)
        {
            if (base.ReadAdditionalInformationFor(reader, container))
            {
                return true;
            }
            DataBoundChart chart = GetOrCreateChart(container);
            if (chart != null && chart.ReadChildrenFromXml(reader, this))
            {
                return true;
            }
            if (XmlHelper.A(reader, DecoratorRecord.dTe, (XmlHelper.ElementReadAction)null,
                new XmlHelper.ElementHandler(element => DecoratorRecord.A(reader, this, container) != null)))
            {
                return true;
            }
            a(string.Format(ErrorMessages.Uj(), reader.Name), (string)null);
            return false;
        }

        /// <summary>
        /// A non-null result from ExternalDecorations.A counts as handled.
        /// </summary>
        public override bool ReadAdditionInformationForExternal(XmlReader reader, ElementContainer container)
        {
            if (base.ReadAdditionInformationForExternal(reader, container))
            {
                return true;
            }
            if (ExternalDecorations.A(reader, this, container) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// After the base setup, each missing extension (chart from cj, external decorations from
        /// cK, decorator record from ck) is created, handed to its own container setter (A, a, B)
        /// and given container.dim when that is set; existing ones are left as they are.
        /// </summary>
        public override void SetupDefinition(ElementContainer container)
        {
            base.SetupDefinition(container);
            if (container.cj() == null)
            {
                DataBoundChart chart = new DataBoundChart(container, (IGridUpdateHandler)null);
                container.A((IContextBinder)chart);
                if (container.dim != null)
                {
                    chart.A(container.dim);
                }
            }
            if (container.cK() == null)
            {
                ExternalDecorations decorations = new ExternalDecorations(container, null);
                container.a((IContextBinder)decorations);
                if (container.dim != null)
                {
                    decorations.A(container.dim);
                }
            }
            if (container.ck() == null)
            {
                DecoratorRecord record = new DecoratorRecord(container, null);
                container.B((IContextBinder)record);
                if (container.dim != null)
                {
                    record.A(container.dim);
                }
            }
        }

        /// <summary>
        /// Pending resolves added while the returned object is undisposed are resolved when it is
        /// disposed, for example at the end of a using block.
        /// </summary>
        public override IDisposable ObjectLoadContext()
        {
            return new LoadScope(this);
        }

        /// <summary>
        /// One deferred reference; it keeps the caller's path and resolved lists by reference, and
        /// Resolve appends to the latter.
        /// </summary>
        private readonly struct PendingResolve
        {
            private readonly IList<int> path;
            private readonly IList<IDisplayObject> resolved;
            private readonly Func<DisplayObjectBase> getContext;

            public PendingResolve(IList<int> path, IList<IDisplayObject> resolved, Func<DisplayObjectBase> getContext)
            {
                this.path = path;
                this.resolved = resolved;
                this.getContext = getContext;
            }

            public IList<int> Path
            {
                get { return path; }
            }

            public IList<IDisplayObject> Resolved
            {
                get { return resolved; }
            }

            public Func<DisplayObjectBase> GetContext
            {
                get { return getContext; }
            }

            /// <summary>
            /// Walks Path one index per step, starting from GetContext's result. A missing context,
            /// a negative index or one past the end of M() adds nothing for that step. Right after
            /// a DecoratorNode step, 100 switches the context to the node's container chart and 200
            /// to its ExternalDecorations without adding an item. Example: for path [2, 100, 0],
            /// where M()[2] is a DecoratorNode, Resolved gets that node and then the chart's
            /// M()[0].
            /// </summary>
            public void Resolve()
            {
                DisplayObjectBase context = GetContext?.Invoke();
                DecoratorNode previousNode = null;
                for (int i = 0; i < Path.Count; i++)
                {
                    int index = Path[i];
                    IDisplayObject item = null;
                    if (context != null && index >= 0)
                    {
                        bool lookUp = true;
                        if (previousNode != null)
                        {
                            // The node's Ch().Ctu is taken as the container that owns the chart
                            // and external decorations.
                            ElementContainer container = previousNode.Ch().Ctu as ElementContainer;
                            if (index == 100)
                            {
                                context = container.cj() as DataBoundChart;
                                lookUp = false;
                            }
                            else if (index == 200)
                            {
                                context = container.cK() as ExternalDecorations;
                                lookUp = false;
                            }
                        }
                        if (lookUp && index < context.M().Count)
                        {
                            item = context.M()[index];
                            Resolved.Add(item);
                            if (item is GroupItem)
                            {
                                // A group item moves the context to eGb.bK(), so the next index is
                                // looked up inside the group.
                                context = (item as GroupItem).eGb.bK();
                            }
                            else if (item is CurvedBase && i + 1 < Path.Count)
                            {
                                // The index after a curve is consumed here and skipped by the
                                // loop; when it is out of range for the decorator's bi() list, the
                                // context stays unchanged.
                                i++;
                                index = Path[i];
                                CurvedBase curved = item as CurvedBase;
                                if (curved.Decorator != null && index >= 0 && index < curved.Decorator.bi().Count)
                                {
                                    context = curved.Decorator.bi()[index].bu();
                                }
                            }
                        }
                    }
                    // Set after every step, including ones that found nothing, so the 100/200
                    // switch applies only directly after a DecoratorNode.
                    previousNode = item as DecoratorNode;
                }
            }
        }

        /// <summary>
        /// Ties one pending-resolve scope to the lifetime of the object returned by
        /// ObjectLoadContext, pushing on construction and popping on Dispose.
        /// </summary>
        private class LoadScope : IDisposable
        {
            private ItemReader reader;

            public LoadScope(ItemReader reader)
            {
                this.reader = reader;
                this.reader.PushLoadScope();
            }

            public void Dispose()
            {
                reader.PopLoadScope();
            }
        }
    }
}
