namespace AddInRegistry
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using AddInContexts;
    using App.Diagnostics;
    using App.Experimentation;
    using App.FunctionBases;
    using App.ResourceLocations;
    using Constraints;
    using Parsing;

    /// <summary>
    /// The half of the project that names the models and experiments it reads and writes, and the
    /// libraries it refers to.
    /// </summary>
    internal partial class AddInDataSource : GalteZa.IDravoTra
    {
        private readonly List<ExperimentRunner> models = new List<ExperimentRunner>();
        private ProjectModels modelsView;
        private readonly UpdateLock updateLock = new UpdateLock(null);
        private Action<ExperimentRunner> runnerAdded;
        private Action<ExperimentRunner> runnerRemoved;
        private Action<ExperimentRunner, string> runnerRenamed;
        private EventHandler<ItemEventArgs> itemsChanged;
        private Action<ExperimentRunner, int> runnerMoved;
        private readonly ProjectSearch search = new ProjectSearch();
        private LibraryManager libraries;

        /// <summary>The project's models, in the order they were added.</summary>
        public List<ExperimentRunner> Models => models;

        public List<ExperimentRunner> Runners => models;

        public List<ExperimentRunner> DXe => models;

        public List<ExperimentRunner> Runs => models;

        public List<ExperimentRunner> Children => models;

        /// <summary>The project's model of the name (names compare as the model compares names); null when it has none.</summary>
        public ExperimentRunner FindModel(string name) => models.Find(model => global::Csv.NameComparer.AreEqual(model.Name, name));

        /// <summary>Moves one of the project's models to the index and tells those listening for moved models.</summary>
        public void B(ExperimentRunner model, int index)
        {
            int current = models.IndexOf(model);
            if (current < 0)
                return;
            models.RemoveAt(current);
            models.Insert(index, model);
            runnerMoved?.Invoke(model, index);
        }

        /// <summary>Whether the project is kept under source control (add-ins read and set it).</summary>
        public bool SupportSourceControl { get; set; }

        /// <summary>The project's models as add-ins see them: the model each of its runners runs.</summary>
        GalteZa.IModels GalteZa.IDravoTra.Models => modelsView ??= new ProjectModels(this);

        GalteZa.ILibraries GalteZa.IDravoTra.Libraries => GetModel();

        /// <summary>The models of the project's runners, by position and by the runner's name.</summary>
        private sealed class ProjectModels : GalteZa.IModels
        {
            private readonly AddInDataSource project;

            public ProjectModels(AddInDataSource project)
            {
                this.project = project;
            }

            public int Count => project.models.Count;

            public GalteZa.IModel this[int index] => project.models[index].GetFacility();

            public GalteZa.IModel this[string name] => project.FindModel(name)?.GetFacility();

            public IEnumerator<GalteZa.IModel> GetEnumerator()
            {
                foreach (ExperimentRunner model in project.models)
                    yield return model.GetFacility();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>The project's libraries: its own (the built-in one) and those it refers to.</summary>
        public LibraryManager GetModel() => libraries ??= new LibraryManager(this);

        public LibraryManager bd() => GetModel();

        public LibraryManager GetExternalLibraries() => GetModel();

        partial void DisposeLibraries()
        {
            libraries?.Dispose();
            libraries = null;
        }

        /// <summary>The index of the project's searchable values, with the search the user typed.</summary>
        public ProjectSearch GetSearch() => search;

        public ProjectSearch GetSearchIndex() => search;

        public ProjectSearch bc() => search;

        public int GetCount() => models.Count;

        public int Bh() => GetCount();

        public ExperimentRunner GetAt(int index) => models[index];

        public ExperimentRunner c(int index) => GetAt(index);

        /// <summary>Holds the project's update lock for the life of the returned scope (a stretch of reading or adding models).</summary>
        public UpdateLock.UpdateScope BeginUpdate() => updateLock.BeginUpdate();

        /// <summary>Adds a model to the project and tells those listening for added models and for changes of the list.</summary>
        public void AddModel(ExperimentRunner model)
        {
            models.Add(model);
            runnerAdded?.Invoke(model);
            itemsChanged?.Invoke(this, new ItemEventArgs(model, models.Count - 1));
        }

        /// <summary>
        /// Takes a model out of the project, telling those listening for removed models first (while
        /// it still has its index); null when the project does not hold it. What it returns puts the
        /// model back where it was.
        /// </summary>
        public ModelRemoval RemoveModel(ExperimentRunner model)
        {
            int index = models.IndexOf(model);
            if (index < 0)
                return null;
            runnerRemoved?.Invoke(model);
            models.RemoveAt(index);
            return new ModelRemoval { Model = model, Index = index };
        }

        /// <summary>Puts a removed model back at the index it had (or last, when the list is shorter now) and tells those listening for added models.</summary>
        public ExperimentRunner RestoreModel(ModelRemoval removal)
        {
            int index = Math.Min(removal.Index, models.Count);
            models.Insert(index, removal.Model);
            runnerAdded?.Invoke(removal.Model);
            itemsChanged?.Invoke(this, new ItemEventArgs(removal.Model, index));
            return removal.Model;
        }

        public ids E(ExperimentRunner model)
        {
            ModelRemoval removal = RemoveModel(model);
            return removal == null ? null : new ids { Model = removal.Model, Index = removal.Index };
        }

        /// <summary>Undoes a removal E recorded; nothing for no record.</summary>
        public ExperimentRunner A(ids removal)
        {
            return removal == null ? null : RestoreModel(new ModelRemoval { Model = removal.Model, Index = removal.Index });
        }

        public void AddRunnerAdded(Action<ExperimentRunner> handler) => runnerAdded += handler;

        public void RemoveRunnerAdded(Action<ExperimentRunner> handler) => runnerAdded -= handler;

        public void AddRunnerRemoved(Action<ExperimentRunner> handler) => runnerRemoved += handler;

        public void RemoveRunnerRemoved(Action<ExperimentRunner> handler) => runnerRemoved -= handler;

        /// <summary>A handler of a removed model given as a change of the list: it is told the model and the index it had.</summary>
        public void AddRunnerRemoved(EventHandler<ItemEventArgs> handler) => runnerRemoved += runner => handler(this, new ItemEventArgs(runner, models.IndexOf(runner)));

        public void AddRunnerRenamed(Action<ExperimentRunner, string> handler) => runnerRenamed += handler;

        public void RemoveRunnerRenamed(Action<ExperimentRunner, string> handler) => runnerRenamed -= handler;

        public void AddItemsChanged(EventHandler<ItemEventArgs> handler) => itemsChanged += handler;

        public void RemoveItemsChanged(EventHandler<ItemEventArgs> handler) => itemsChanged -= handler;

        /// <summary>Listens for a model added (with its index), a model removed, a model renamed (with its old name).</summary>
        public void A(EventHandler<ItemEventArgs> handler) => AddItemsChanged(handler);

        public void A(Action<ExperimentRunner> handler) => AddRunnerRemoved(handler);

        public void A(Action<ExperimentRunner, string> handler) => AddRunnerRenamed(handler);

        /// <summary>Listens for a model moved to another index (with its new index).</summary>
        public void A(Action<ExperimentRunner, int> handler) => runnerMoved += handler;

        public void a(EventHandler<ItemEventArgs> handler) => RemoveItemsChanged(handler);

        public void a(Action<ExperimentRunner> handler) => RemoveRunnerRemoved(handler);

        public void a(Action<ExperimentRunner, int> handler) => runnerMoved -= handler;

        /// <summary>Writes a model's own extra content inside its element.</summary>
        public delegate void ModelWriteHandler(ExperimentRunner model, XmlWriter writer, global::Parsing.XmlWriteContext context);

        /// <summary>Writes an experiment's own extra content inside its element.</summary>
        public delegate void XmlWriteContext(Experiment2 experiment, XmlWriter writer, global::Parsing.XmlWriteContext context);

        /// <summary>Reads a child element of a model that the model does not know; false when the handler does not know it either.</summary>
        public delegate bool ExtraReaderDelegate(ExperimentRunner model, XmlReader reader, LoadContext context);

        /// <summary>Reads a child element of an experiment that the experiment does not know; false when the handler does not know it either.</summary>
        public delegate bool CustomReaderHandler(Experiment2 experiment, XmlReader reader, LoadContext context);

        /// <summary>Sets up a model newly added to the project; a kind of project adds what its models carry.</summary>
        protected virtual void BootstrapModel(ExperimentRunner runner, idq options)
        {
        }

        /// <summary>Sets up the entity definition a new model starts with; a kind of project adds its own properties to it, the base adds none.</summary>
        protected virtual void SetupDefaultEntityDefinition(global::App.Containers.EntityDefinition entity)
        {
        }

        /// <summary>A library the project refers to, with the model it is loaded as (null while it is not).</summary>
        public class ReferenceItem
        {
            private readonly ILibrary2 model;

            public ReferenceItem(ILibrary2 model)
            {
                this.model = model;
            }

            public ILibrary2 GetModel() => model;
        }

        /// <summary>What a list of referenced libraries is passed on for.</summary>
        public enum ReferenceKind
        {
            Fpc,
        }

        /// <summary>The libraries a project refers to, why they are listed, and the choice offered for them.</summary>
        public class ReferenceList
        {
            private readonly IList<ReferenceItem> items;
            private readonly ReferenceKind kind;
            private readonly ExportChoice choice;

            public ReferenceList(IList<ReferenceItem> items, ReferenceKind kind, ExportChoice choice)
            {
                this.items = items;
                this.kind = kind;
                this.choice = choice;
            }

            public IList<ReferenceItem> A() => items;

            public IEnumerable<ReferenceItem> GetItems() => items;

            public ReferenceKind a() => kind;

            public ExportChoice B() => choice;
        }

        /// <summary>What removing a model from the project took away, so that the removal can be undone.</summary>
        public sealed class ModelRemoval
        {
            internal ExperimentRunner Model;
            internal int Index;
        }

        public sealed partial class ids
        {
            internal ExperimentRunner Model;
            internal int Index;
        }

        /// <summary>
        /// The project's searchable values: each item hands in its values by key (with the model it
        /// belongs to) as they change, and takes them out when it goes. The results are the values
        /// that hold the search text, ignoring case; an empty text finds nothing.
        /// </summary>
        public sealed class ProjectSearch : ISearchSink
        {
            private readonly Dictionary<ISearchable, Dictionary<object, ExperimentRunner>> items = new Dictionary<ISearchable, Dictionary<object, ExperimentRunner>>();
            private readonly BindingList<ISearchItem> results = new BindingList<ISearchItem>();
            private string text;

            public void SetSearchItem(ISearchable searchable, object key, ExperimentRunner runner)
            {
                if (!items.TryGetValue(searchable, out Dictionary<object, ExperimentRunner> keys))
                {
                    keys = new Dictionary<object, ExperimentRunner>();
                    items.Add(searchable, keys);
                }
                keys[key] = runner;
                SearchResult found = Find(searchable, key);
                bool matches = Matches(searchable.SearchableValueFor(key));
                if (found != null && !matches)
                    results.Remove(found);
                else if (found != null)
                    found.Refresh();
                else if (matches)
                    results.Add(new SearchResult(searchable, key));
            }

            /// <summary>Takes all the values of an item out of the index and the results.</summary>
            public void RemoveSearchItem(ISearchable searchable)
            {
                items.Remove(searchable);
                for (int index = results.Count - 1; index >= 0; index--)
                {
                    if (ReferenceEquals(results[index].GetSearchableObject(), searchable))
                        results.RemoveAt(index);
                }
            }

            public string GetText() => text;

            /// <summary>Sets the search text and finds the values that hold it.</summary>
            public void SetText(string value)
            {
                text = value;
                results.RaiseListChangedEvents = false;
                results.Clear();
                foreach (KeyValuePair<ISearchable, Dictionary<object, ExperimentRunner>> item in items)
                {
                    foreach (object key in item.Value.Keys)
                    {
                        if (Matches(item.Key.SearchableValueFor(key)))
                            results.Add(new SearchResult(item.Key, key));
                    }
                }
                results.RaiseListChangedEvents = true;
                results.ResetBindings();
            }

            public BindingList<ISearchItem> GetResults() => results;

            private bool Matches(string value)
            {
                return !string.IsNullOrEmpty(text) && value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            private SearchResult Find(ISearchable searchable, object key)
            {
                foreach (ISearchItem result in results)
                {
                    if (result is SearchResult found && ReferenceEquals(found.GetSearchableObject(), searchable) && Equals(found.Key, key))
                        return found;
                }
                return null;
            }

            /// <summary>One value found: the item, the key it is kept under, and what the item says of both.</summary>
            private sealed class SearchResult : ISearchItem
            {
                private readonly ISearchable searchable;

                public SearchResult(ISearchable searchable, object key)
                {
                    this.searchable = searchable;
                    Key = key;
                }

                public event PropertyChangedEventHandler PropertyChanged;

                public object Key { get; }

                public string Value => searchable.SearchableValueFor(Key);

                public string Property => searchable.GetDisplayNameForKey(Key);

                public string ItemName => searchable.ItemName();

                public string ItemType => searchable.ItemTypeName();

                public string ProjectItem => searchable.ProjectItemName();

                public ISearchable GetSearchableObject() => searchable;

                public string GetKeyName() => searchable.GetNameForKey(Key);

                /// <summary>Tells the views that the item's value (and its name) may have changed.</summary>
                public void Refresh()
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemName)));
                }
            }
        }

        /// <summary>How a model is derived from another.</summary>
        public enum SubclassMode
        {
            Default,
        }
    }
}
