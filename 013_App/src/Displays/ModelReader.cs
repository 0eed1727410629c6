/*
 * Extends the load context with the shared materials, symbols and path decorators that drawn items
 * reference by Guid, and with the per-facility view, external and additional-info contexts. While
 * a file is read, PrepareItemsFromXml only stores each item's raw XML by its Id. FindMaterial,
 * FindPathDecorator and FindSymbol parse an item the first time it is asked for and keep it in the
 * matching list. References to drawn items are queued as ScopeEntry index paths in a stack of
 * scopes. A scope's entries resolve when its lease is disposed, or when AfterReadXml closes the
 * current scope. A reader made by Create starts from the items already in a live model instead of
 * a file.
 */
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CS1591
#pragma warning disable CA1305 // Specify IFormatProvider

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using AgentPopulations;
#pragma warning restore CS1591

namespace Displays
{
    /// <summary>
    /// Read handlers for materials, symbols and path decorators
    /// </summary>
    internal class ModelReader : AddInContexts.LoadContext
    {
        /// <summary>
        /// These lists hold items already parsed or, for a reader from Create, the model's own
        /// items; lookups search them before any stored XML.
        /// </summary>
        public readonly List<MaterialBase> Materials = new List<MaterialBase>();
        public readonly List<App.Adapters.SymbolDefinition> Symbols = new List<App.Adapters.SymbolDefinition>();
        public readonly List<PathDecorator> PathDecorators = new List<PathDecorator>();
        /// <summary>
        /// Scopes nest like the object loads that open them, and the top list collects the entries
        /// added by AddScopeItem.
        /// </summary>
        private Stack<List<ScopeEntry>> scopes = new Stack<List<ScopeEntry>>();
        /// <summary>
        /// Raw outer XML of items seen in the file but not yet parsed, keyed by their Id attribute.
        /// </summary>
        private Dictionary<Guid, string> materialXml = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> decoratorXml = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> symbolXml = new Dictionary<Guid, string>();

        /// <summary>True for a reader made over a live model (see <see cref="Create"/>) rather than over a file.</summary>
        public bool IsInMemory { get; private set; }

        /// <summary>Marks the reader as reading what was just written from the live model (a symbol's round trip).</summary>
        public void b(bool inMemory) => IsInMemory = inMemory;

        #region Constructors

        public ModelReader(AgentStatistics.ModelContext aa)
            : base(aa, AddInContexts.LoadContext.ExperimentFormat.Default)
        {
        }

        private ModelReader(App.Drawing.FreeSpaceSteeringModel ab)
            : base(ab.GetModelContext(), AddInContexts.LoadContext.ExperimentFormat.Default)
        {
            IsInMemory = true;
            // Each field gets a new list of the collection's items, so items the reader adds later
            // do not enter the model's collections.
            Materials = CopyItems(ab.MaterialSet);
            Symbols = CopyItems(ab.ExtensionStore);
            PathDecorators = CopyItems(ab.SharedStore);
        }

        public static ModelReader Create(App.Drawing.FreeSpaceSteeringModel ab)
        {
            return new ModelReader(ab);
        }

        #endregion

        /// <summary>
        /// Reads the document header from the document's root element: the file version it was
        /// saved with. A document without one keeps the version the reader starts with, the
        /// current one.
        /// </summary>
        public void ReadDocumentAttributes(XmlReader aa)
        {
            Parsing.XmlHelper.A(aa, "FileVersion", new Action<int>(A));
        }

        internal void AddMaterials(IEnumerable<MaterialBase> aa) => Materials.AddRange(aa);
        
        private List<T> CopyItems<T>(App.Model2.ICollectionTracker<T> aa)
        {
            List<T> ab = new List<T>();
            // Items are taken by index from 0 to Number - 1, keeping the collection's order.
            for (int ac = 0; ac < aa.Number; ++ac)
                ab.Add(aa.GetAt(ac));
            return ab;
        }
        
        private List<ScopeEntry> CurrentScope
        {
            get
            {
                // With no open scope, a root scope is created on first use; AfterReadXml's
                // EndScope later resolves it.
                if (scopes.Count == 0)
                {
                    scopes.Push(new List<ScopeEntry>());
                }
                return scopes.Peek();
            }
        }
        public void AddScopeItem(IList<int> aa, IList<IDisplayContainer> ab, Func<ChangeKind> getContext)
        {
            CurrentScope.Add(new ScopeEntry(aa, ab, getContext));
        }
        
        private void BeginScope()
        {
            scopes.Push(new List<ScopeEntry>());
        }
        
        private void EndScope()
        {
            // An empty stack is left alone, so an extra EndScope does nothing. Entries resolve in
            // the order they were added.
            if (scopes.Count > 0)
            {
                List<ScopeEntry> ab = scopes.Pop();
                foreach (ScopeEntry ac in ab)
                    ac.Resolve();
            }
        }
        
        protected override void BeforeReadXml()
        {
            base.BeforeReadXml();
            // Decorators are detached and symbols are told they are removed before the read
            // changes the lists.
            PathDecorators.ForEach(ac => ac.Detach());
            Symbols.ForEach(ac => ac.OnRemoved());
        }
        
        protected override void AfterReadXml()
        {
            // These undo BeforeReadXml in reverse order: symbols are added back first, then
            // decorators are reattached.
            Symbols.ForEach(ac => ac.OnAdded());
            PathDecorators.ForEach(ac => ac.Attach());

            // Scope entries resolve only after symbols and decorators are back, and before the
            // base class finishes the read.
            EndScope();
            base.AfterReadXml();
        }
        
        public MaterialBase FindMaterial(Guid az)
        {
            // The parsed list is searched first, then the stored XML; a Guid found in neither
            // gives null.
            MaterialBase aa = Materials.Find(ab => ab.UniqueID == az);
            if (aa == null)
            {
                if (materialXml.TryGetValue(az, out string ab))
                {
                    using (StringReader ac = new StringReader(ab))
                    {
                        using (XmlReader ad = XmlReader.Create(ac, Parsing.XmlSettings.ReaderSettings))
                        {
                            ad.MoveToContent();
                            // A parsed material is added to the list, so a second lookup finds it
                            // there without parsing again. If parsing gives null, nothing is added
                            // and null is returned.
                            if ((aa = MaterialBase.ReadMaterial(ad, this)) != null)
                                Materials.Add(aa);
                        }
                    }
                }
            }
            return aa;
        }

        public PathDecorator FindPathDecorator(Guid ab)
        {
            // Same lookup as FindMaterial, for decorators parsed by PathDecorator.FromXml.
            PathDecorator aa = PathDecorators.Find(ac => ac.UniqueID == ab);
            if (aa == null)
            {
                if (decoratorXml.TryGetValue(ab, out string ac))
                {
                    using (StringReader ad = new StringReader(ac))
                    {
                        using (XmlReader ae = XmlReader.Create(ad, Parsing.XmlSettings.ReaderSettings))
                        {
                            ae.MoveToContent();
                            if ((aa = PathDecorator.FromXml(ae, this)) != null)
                                PathDecorators.Add(aa);
                        }
                    }
                }
            }
            return aa;
        }

        public App.Adapters.SymbolDefinition FindSymbol(Guid ab)
        {
            // Same lookup as FindMaterial, for symbols parsed by SymbolDefinition.ReadSymbol.
            App.Adapters.SymbolDefinition aa = Symbols.Find(ac => ac.UniqueID == ab);
            if (aa == null)
            {
                if (symbolXml.TryGetValue(ab, out string ac))
                {
                    using (StringReader ad = new StringReader(ac))
                    {
                        using (XmlReader ae = XmlReader.Create(ad, Parsing.XmlSettings.ReaderSettings))
                        {
                            ae.MoveToContent();
                            if ((aa = App.Adapters.SymbolDefinition.ReadSymbol(ae, this)) != null)
                                Symbols.Add(aa);
                        }
                    }
                }
            }
            return aa;
        }

        protected override bool PrepareItemsFromXml(XmlReader aa)
        {
            // The base context gets first claim on each element, and only the elements it declines
            // are checked here.
            if (base.PrepareItemsFromXml(aa))
                return true;

            if (Parsing.XmlHelper.ReadElement(aa, "Materials", null, bc =>
            {
                // Only a child whose name is a known material type and that has a non-empty Id is
                // stored. new Guid throws FormatException for an Id that is not a Guid, and a
                // repeated Id keeps the later XML.
                if (MaterialBase.IsKnownMaterialType(aa.Name))
                {
                    string ab = aa.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(ab))
                    {
                        Guid ac = new Guid(ab);
                        // ReadOuterXml consumes the whole element and leaves the reader after it.
                        // The text is parsed only if the material is asked for.
                        materialXml[ac] = aa.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            }))
                return true;

            if (Parsing.XmlHelper.ReadElement(aa, "PathDecorators", null, bc =>
            {
                // Same storing rule for PathDecorator children of PathDecorators.
                if (aa.Name == "PathDecorator")
                {
                    string ab = aa.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(ab))
                    {
                        Guid ac = new Guid(ab);
                        decoratorXml[ac] = aa.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            }))
                return true;

            if (Parsing.XmlHelper.ReadElement(aa, "Symbols", null, bc =>
            {
                // Same storing rule for Symbol children of Symbols.
                if (aa.Name == "Symbol")
                {
                    string ab = aa.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(ab))
                    {
                        Guid ac = new Guid(ab);
                        symbolXml[ac] = aa.ReadOuterXml();
                        return true;
                    }
                }
                return false;
            }))
                return true;

            return false;
        }

        private App.Tokens.ObjectView GetOrCreateObjectView(App.Facility.FacilityModel aa)
        {
            // Any primary context that is not an ObjectView, null included, is replaced by a new
            // one.
            if (!(aa.GetPrimaryContext() is App.Tokens.ObjectView ab))
            {
                aa.SetPrimaryContext(ab = new App.Tokens.ObjectView(aa, null));
            }

            return ab;
        }

        public override bool ReadAdditionalInformationFor(XmlReader aa, App.Facility.AttachedObjectType ab)
        {
            if (base.ReadAdditionalInformationFor(aa, ab))
                return true;

            App.Tokens.ObjectView bc = GetOrCreateObjectView(ab.Facility);
            // The facility's view reads the attached object's XML.
            return bc != null && bc.ReadObjectXml(aa, this, ab);
        }

        public override bool ReadAdditionalInformationFor(XmlReader aa, App.Facility.FacilityModel ab)
        {
            if (base.ReadAdditionalInformationFor(aa, ab))
                return true;

            // A facility's content is tried in order: the base context, the view's own XML, then
            // an AdditionalInfo element. Anything else adds an unexpected-element warning and
            // returns false.
            App.Tokens.ObjectView bc = GetOrCreateObjectView(ab);
            if (bc != null && ((GraphicsContainer)bc).ReadXml(aa, this))
                return true;

            if (Parsing.XmlHelper.ReadElement(aa, App.Tokens.AdditionalInfo.ElementName, null, bc =>
            {
                return App.Tokens.AdditionalInfo.FromXml(aa, this, ab) != null;
            }))
                return true;

            AddWarning(string.Format(AddInContexts.ResourceStrings.UnexpectedElement(), aa.Name), null);
            return false;
        }

        public override bool ReadAdditionInformationForExternal(XmlReader aa, App.Facility.FacilityModel ab)
        {
            if (base.ReadAdditionInformationForExternal(aa, ab))
                return true;

            // True when ExternalInfo.FromXml builds an object from the element.
            if (App.Tokens.ExternalInfo.FromXml(aa, this, ab) != null)
                return true;

            return false;
        }

        public override void SetupDefinition(App.Facility.FacilityModel ab)
        {
            // After the base setup, each of the three contexts is created only when missing, so
            // existing ones keep their content. A new context is attached to the model's runtime
            // when the model has one.
            base.SetupDefinition(ab);

            if (ab.GetPrimaryContext() == null)
            {
                var bc = new App.Tokens.ObjectView(ab, null);

                ab.SetPrimaryContext(bc);
                if (ab.Runtime != null)
                    ((App.Drawing.ObjectHost)bc).AttachRuntime(ab.Runtime);
            }

            if (ab.GetSecondaryContext() == null)
            {
                var bc = new App.Tokens.ExternalInfo(ab, null);

                ab.SetSecondaryContext(bc);
                if (ab.Runtime != null)
                    ((App.Drawing.ObjectHost)bc).AttachRuntime(ab.Runtime);
            }

            if (ab.GetTertiaryContext() == null)
            {
                var bc = new App.Tokens.AdditionalInfo(ab, null);

                ab.SetTertiaryContext(bc);
                if (ab.Runtime != null)
                    bc.AttachRuntime(ab.Runtime);
            }
        }

        public override IDisposable ObjectLoadContext()
        {
            // Opens a nested scope now, and disposing the lease resolves the entries added inside
            // it. Because scopes are a stack, leases have to be disposed in reverse order of
            // opening.
            return new ScopeLease(this);
        }

        /// <summary>Whether what is read comes into the model from outside it: a paste, a fragment or a merge.</summary>
        public bool IsImporting()
        {
            AddInContexts.LoadContext.ExperimentFormat format = d();
            // A paste counts as importing whatever the format.
            return IsPastedContent() || format == AddInContexts.LoadContext.ExperimentFormat.Fragment || format == AddInContexts.LoadContext.ExperimentFormat.Merge;
        }

        /// <summary>
        /// Brackets a read of items outside ReadItems, as a paste does: BeforeReadXml now and
        /// AfterReadXml on Dispose.
        /// </summary>
        public IDisposable BeginItemRead()
        {
            BeforeReadXml();
            return new ReadLease(this);
        }

        private class ReadLease : IDisposable
        {
            private ModelReader owner;

            public ReadLease(ModelReader aa)
            {
                owner = aa;
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    // owner is cleared after the first Dispose, so AfterReadXml runs once even if
                    // Dispose is called again.
                    owner.AfterReadXml();
                    owner = null;
                }
            }
        }

        /// <summary>
        /// One queued reference: a path of indices walked from the container the provider returns,
        /// and the list that receives each item found along the way.
        /// </summary>
        private readonly struct ScopeEntry
        {
            private readonly IList<int> indices;
            private readonly IList<IDisplayContainer> items;
            private readonly Func<ChangeKind> contextProvider;

            public ScopeEntry(IList<int> aa, IList<IDisplayContainer> ab, Func<ChangeKind> getContext)
            {
                indices = aa;
                items = ab;
                contextProvider = getContext;
            }

            public IList<int> Indices() => indices;

            public IList<IDisplayContainer> Items() => items;
            public Func<ChangeKind> ContextProvider => contextProvider;

            public void Resolve()
            {
                // The provider is called at resolve time, not when the entry is queued.
                ChangeKind? ac = ContextProvider?.Invoke();
                AgentModel.ChartSettings? ad = null;

                for (int ae = 0; ae < Indices().Count; ++ae)
                {
                    int af = Indices()[ae];
                    IDisplayContainer? ag = null;
                    // With a null container every step is skipped. A negative index adds nothing
                    // and keeps the container for the next step.
                    if (ac != null && af >= 0)
                    {
                        bool ah = true;
                        if (ad != null)
                        {
                            var ai = ad.ObjectInstance.definition as App.Facility.FacilityModel;
                            // Directly after a ChartSettings item, index 100 moves to the chart
                            // definition's primary view and 200 to its secondary context; these
                            // steps add no item.
                            if (af == 100)
                            {
                                ac = ai.GetPrimaryContext() as App.Tokens.ObjectView;
                                ah = false;
                            }
                            else if (af == 200)
                            {
                                ac = ai.GetSecondaryContext() as App.Tokens.ExternalInfo;
                                ah = false;
                            }
                        }

                        // An index past the container's item count adds nothing. Otherwise the
                        // item is added and may choose the next container.
                        if (ah && af < ac.GetItems().Count)
                        {
                            ag = ac.GetItems()[af];
                            Items().Add(ag);

                            // A static symbol's graph becomes the container for the next index.
                            if (ag is App.Drawing.IStaticSymbol)
                                ac = ((App.Drawing.IStaticSymbol)ag).Symbol.GetGraph();
                            else if (ag is App.Drawing.CurveBase && ae + 1 < Indices().Count) // Look for a symbol or material in a decorator
                            {
                                // For a curve, the next index is consumed as a repeat-part index
                                // of its decorator, and that part's graph becomes the container.
                                // An out-of-range part keeps the current container. For example,
                                // indices [3, 1, 0] with a curve at 3 add the curve, then add item
                                // 0 of repeat part 1's graph.
                                ++ae;
                                af = Indices()[ae];
                                var ag2 = ag as App.Drawing.CurveBase;
                                if (ag2.Decorator != null && af >= 0 && af < ag2.Decorator.GetRepeatParts().Count)
                                {
                                    ac = ag2.Decorator.GetRepeatParts()[af].GetGraph();
                                }
                            }
                        }
                    }
                    // ad keeps only this step's item, so 100 and 200 apply right after a
                    // ChartSettings item. For example, [2, 100, 0] with a chart at 2 adds the
                    // chart, then item 0 of its definition's primary view.
                    ad = ag as AgentModel.ChartSettings;
                }
            }
        }

        private class ScopeLease : IDisposable
        {
            private ModelReader owner;

            public ScopeLease(ModelReader aa)
            {
                owner = aa;
                owner.BeginScope();
            }

            public void Dispose()
            {
                // Disposing pops whatever scope is on top of the stack.
                owner.EndScope();
            }
        }
    }
}
