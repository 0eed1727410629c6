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

        /// <summary>
        /// A model was validated: its counts go into the counts of the project's models with an
        /// element made from it, so those are validated again, sharing the pass's counts.
        /// </summary>
        public void RevalidateModelsUsing(global::App.Facility.FacilityModel validated, global::App.Bindings.ModelValidator.ValidationContext context)
        {
            foreach (ExperimentRunner runner in models.ToArray())
            {
                global::App.Facility.FacilityModel model = runner.GetFacilityModel();
                if (model == null || model == validated)
                {
                    continue;
                }
                foreach (global::App.Facility.AttachedObjectType element in model.Elements2)
                {
                    if (element.definition == validated)
                    {
                        model.ApplyEdit(context);
                        break;
                    }
                }
            }
        }

        public List<ExperimentRunner> Children => models;

        /// <summary>The project's model of the name (names compare as the model compares names); null when it has none.</summary>
        public ExperimentRunner FindModel(string name) => models.Find(model => global::Csv.NameComparer.AreEqual(model.Name, name));

        /// <summary>Moves one of the project's models to the index and tells those listening for moved models.</summary>
        public void MoveModel(ExperimentRunner model, int index)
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

        /// <summary>
        /// Takes in a library added to the project's libraries: once the library has been read the
        /// project counts as changed (it refers to the library when saved) and, unless the user is
        /// not to be told, those listening for changes of the project are told.
        /// </summary>
        public async System.Threading.Tasks.Task TakeInLibrary(ILibrary2 library, bool suppressUserUpdateNotification)
        {
            await library.LoadTask;
            MarkModified();
            if (!suppressUserUpdateNotification)
                Refresh();
        }

        private Func<object, ReferenceList, System.Threading.Tasks.Task> referenceUpdatesFound;
        private Func<Tuple<Action<string, double>, IDisposable>> progressHandleFactory;

        /// <summary>
        /// Listens for updates found of the library objects the project refers to: the listener is
        /// given the project and the list, offers the updates and applies those accepted.
        /// </summary>
        public void A(Func<object, ReferenceList, System.Threading.Tasks.Task> handler) => referenceUpdatesFound += handler;

        /// <summary>
        /// Applies the accepted updates of the libraries the project refers to: each listed
        /// library is announced as changed to those listening on the project's libraries, then the
        /// project counts as changed and its listeners are told.
        /// </summary>
        public void ApplyReferenceUpdates(IEnumerable<ReferenceItem> items, global::Parsing.ExportChoice choice)
        {
            foreach (ReferenceItem item in items)
            {
                if (item.GetModel() != null)
                    GetModel().NotifyLibraryChanged(item.GetModel());
            }
            MarkModified();
            Refresh();
        }

        /// <summary>
        /// Sets what a long change of the project reports its progress through: it gives a
        /// reporter of a text and a fraction, and the scope that ends the report when disposed.
        /// </summary>
        public void A(Func<Tuple<Action<string, double>, IDisposable>> factory) => progressHandleFactory = factory;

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

        /// <summary>A copy of the model's run, not yet in the project: a new runner on the same definition.</summary>
        public ExperimentRunner c(ExperimentRunner model) => new ExperimentRunner(this, ay(), null, model.GetFacilityModel());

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

        public RemovedModel RemoveModelUndoably(ExperimentRunner model)
        {
            ModelRemoval removal = RemoveModel(model);
            return removal == null ? null : new RemovedModel { Model = removal.Model, Index = removal.Index };
        }

        /// <summary>Undoes a removal RemoveModelUndoably recorded; nothing for no record.</summary>
        public ExperimentRunner UndoModelRemoval(RemovedModel removal)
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

        /// <summary>The name a new model class of the project is given (made unique among the project's models): the name the command that adds a fixed class passes.</summary>
        public const string DXJ = "Model";

        /// <summary>The name the entity class a new model starts with is given (made unique among the project's models).</summary>
        private const string DefaultEntityName = "ModelEntity";

        /// <summary>
        /// Adds a new model class of the kind to the project, under the name (or the kind's
        /// default name), made unique among the project's models: its definition (a root class),
        /// the model that runs it, set up as the project sets up new models; the handler is told
        /// of it once it is in the project.
        /// </summary>
        public ExperimentRunner CreateModel(global::Dorvetec.ObjectClass objectClass, string name, Action<ExperimentRunner> created)
        {
            string baseName = !string.IsNullOrEmpty(name) ? name : objectClass == global::Dorvetec.ObjectClass.Entity ? DefaultEntityName : DXJ;
            return AddNewModel(objectClass, baseName, null, created);
        }

        /// <summary>
        /// Adds a subclass of a model class to the project: a class of the same kind derived from
        /// it, under the name (or the base's name) made unique among the project's models, set up
        /// as the project sets up new models (a kind of project copies the base's graphics); the
        /// handler is told of it once it is in the project.
        /// </summary>
        public ExperimentRunner CreateSubclass(global::App.Facility.FacilityModel baseDefinition, string name, Action<ExperimentRunner> created, SubclassMode mode)
        {
            return AddNewModel(baseDefinition.MyObjectClass, !string.IsNullOrEmpty(name) ? name : baseDefinition.Name, baseDefinition, created);
        }

        /// <summary>
        /// Adds a model class made from a placed object: a subclass of the object's definition
        /// under the name (made unique among the project's models), set up as the project sets up
        /// new models; the caller puts the object of the new class in the placed one's stead.
        /// </summary>
        public ExperimentRunner CreateSubclassFromInstance(global::App.Facility.AttachedObjectType instance, string name)
        {
            return CreateSubclass((global::App.Facility.FacilityModel)instance.Definition, name, null, SubclassMode.Default);
        }

        private ExperimentRunner AddNewModel(global::Dorvetec.ObjectClass objectClass, string baseName, global::App.Facility.FacilityModel baseDefinition, Action<ExperimentRunner> created)
        {
            string uniqueName = NameValidator.MakeUniqueName(baseName, candidate => FindModel(candidate) != null);
            global::App.Facility.FacilityModel definition;
            switch (objectClass)
            {
                case global::Dorvetec.ObjectClass.Entity:
                    definition = new global::App.Containers.EntityDefinition(uniqueName, null, baseDefinition, ay());
                    break;
                case global::Dorvetec.ObjectClass.Transporter:
                    definition = new global::App.Transporters.TransporterDefinition(uniqueName, null, baseDefinition, ay());
                    break;
                case global::Dorvetec.ObjectClass.Link:
                    definition = new global::App.Links.LinkElement(uniqueName, null, baseDefinition as global::App.Links.LinkElement, ay());
                    break;
                case global::Dorvetec.ObjectClass.Agent:
                    definition = new global::AgentModel.AgentDefinition(uniqueName, null, baseDefinition, ay());
                    break;
                case global::Dorvetec.ObjectClass.Node:
                    definition = new global::App.Containers.NodeObject(uniqueName, null, baseDefinition, ay());
                    break;
                default:
                    definition = new global::AgentModel.FixedDefinition(uniqueName, null, baseDefinition, ay());
                    break;
            }
            var runner = new ExperimentRunner(this, ay(), null, definition);
            definition.Runtime = runner;
            runner.InitializeModelInstance();
            BootstrapModel(runner, ModelSetupOptions.None);
            AddModel(runner);
            MarkModified();
            created?.Invoke(runner);
            return runner;
        }

        /// <summary>
        /// Adds a new fixed model class under the name and, while the project has no entity class,
        /// the entity class it starts with, set up as the project sets up its default entity
        /// (createPair tells whether it was added). The entity (or null) comes first, the model
        /// second.
        /// </summary>
        public ExperimentRunner[] CreateModelWithEntity(Action<ExperimentRunner> created, out bool createPair, string name)
        {
            ExperimentRunner entity = null;
            createPair = !models.Exists(model => model.GetFacilityModel() is global::App.Containers.EntityDefinition);
            if (createPair)
            {
                entity = CreateModel(global::Dorvetec.ObjectClass.Entity, null, null);
                SetupDefaultEntityDefinition((global::App.Containers.EntityDefinition)entity.GetFacilityModel());
            }
            ExperimentRunner model = CreateModel(global::Dorvetec.ObjectClass.Fixed, name, created);
            return new[] { entity, model };
        }

        /// <summary>Gives a new project its first model (and the entity class it starts with); the handler is told of the model.</summary>
        public void CreateFirstModel(Action<ExperimentRunner> created)
        {
            bool createPair;
            CreateModelWithEntity(created, out createPair, null);
        }

        /// <summary>Sets up a model newly added to the project; a kind of project adds what its models carry.</summary>
        protected virtual void BootstrapModel(ExperimentRunner runner, ModelSetupOptions options)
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

            public ReferenceKind GetKind() => kind;

            public ExportChoice GetChoice() => choice;
        }

        /// <summary>What removing a model from the project took away, so that the removal can be undone.</summary>
        public sealed class ModelRemoval
        {
            internal ExperimentRunner Model;
            internal int Index;
        }

        public sealed partial class RemovedModel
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

        /// <summary>The root element of a project file.</summary>
        private const string ProjectElementName = "Project";

        private Guid projectId = Guid.NewGuid();
        private System.Drawing.Image icon;
        private ProcessStateHolder savedState;
        private Version savedVersion;
        private bool unreadContent;

        /// <summary>The id of the project, kept in its file; a library of the same project is refused as a duplicate.</summary>
        public Guid aZ() => projectId;

        /// <summary>The project's icon (null while it has none).</summary>
        public System.Drawing.Image Bc() => icon;

        /// <summary>The licence state the project's file was last saved under; the current state for a project never saved.</summary>
        public global::Engine.ProcessState BK() => savedState != null ? savedState.State : BE().f();

        /// <summary>The version of the program that saved the project's file; the running program's for a project never saved.</summary>
        public Version GetFileVersion() => savedVersion ?? typeof(AddInDataSource).Assembly.GetName().Version;

        /// <summary>Whether the file was saved by a program of an older major version.</summary>
        public bool WasSavedWithOlderVersion() => savedVersion != null && savedVersion.Major < typeof(AddInDataSource).Assembly.GetName().Version.Major;

        /// <summary>Whether the file was saved by a newer program than this one.</summary>
        public bool HasNewerContent() => savedVersion != null && savedVersion > typeof(AddInDataSource).Assembly.GetName().Version;

        /// <summary>Whether the file held content this program did not read (it is passed over, and lost when the project is saved again).</summary>
        public bool HasStainedContent() => unreadContent;

        /// <summary>Whether the file was saved by a program of the same major version as this one.</summary>
        public bool IsSameMajorVersion() => savedVersion == null || savedVersion.Major == typeof(AddInDataSource).Assembly.GetName().Version.Major;

        /// <summary>The status text shown for the project as a passive notification when it is opened or switched to (none while null or blank).</summary>
        public string HWm { get; set; }

        /// <summary>The name of the model the project's window is showing, appended to the window's title after the file name (none while null).</summary>
        public string HWM { get; set; }

        /// <summary>The name a report's title shows after the model's name: the project's.</summary>
        public string BQ() => Name;

        /// <summary>Whether the project takes changes: pasting into it, editing its models' tables. A licence gate: only a licence that lets the project be saved lets it be changed.</summary>
        public bool BH() => Bp();

        /// <summary>Whether the updates of the library items the project refers to may be picked one by one; a licensed feature, so the gate refuses and every update is offered at once.</summary>
        public bool Bg() => BE().IsLicenseValid();

        /// <summary>Whether a model from a library may be copied into the project under this name: no model of the project has it yet.</summary>
        public bool IsModelNameFree(string name) => FindModel(name) == null;

        /// <summary>Asks of a library model whether the project may take it.</summary>
        public delegate bool LibraryModelCheck(global::App.Facility.FacilityModel view);

        /// <summary>Adds a subclass of the library model of the drag-and-drop id (the value the library menus and panel give) when the check passes (null otherwise).</summary>
        public ExperimentRunner A(string id, LibraryModelCheck check) => FromLibrary(id, check, false);

        /// <summary>Adds a copy of the library model of the drag-and-drop id under its own name when the check passes (null otherwise).</summary>
        public ExperimentRunner a(string id, LibraryModelCheck check) => FromLibrary(id, check, true);

        /// <summary>Adds a copy of the library model of the drag-and-drop id to be modified when the check passes (null otherwise).</summary>
        public ExperimentRunner B(string id, LibraryModelCheck check) => FromLibrary(id, check, true);

        private ExperimentRunner FromLibrary(string id, LibraryModelCheck check, bool ownName)
        {
            global::App.Facility.FacilityModel definition = GetModel().ObjectDefinitionFor(id);
            return definition != null && check(definition) ? CreateSubclass(definition, ownName ? definition.Name : null, null, SubclassMode.Default) : null;
        }

        /// <summary>Checks every model of the project as a run does, failing on the first one with validation errors (a load asked to validate).</summary>
        public void Validate()
        {
            foreach (ExperimentRunner model in models)
                model.ValidateRun();
        }

        private bool showDocumentation;
        private bool suppressLoadWarnings;
        private string loadMessage;

        /// <summary>Whether the project's documentation is shown when the project is opened; kept in the project's file.</summary>
        public bool ShouldShowDocumentation() => showDocumentation;

        /// <summary>The document option the project's command shows: whether its documentation is shown on open.</summary>
        public bool bg() => ShouldShowDocumentation();

        /// <summary>Whether the warnings about a file saved by another version are left out when the project is opened (none are unless the project asks).</summary>
        public bool SuppressLoadWarnings() => suppressLoadWarnings;

        /// <summary>The message shown once the project is opened (none while null or blank).</summary>
        public string GetLoadMessage() => loadMessage;

        /// <summary>The licence state a project file records, boxed so that "none read" stands apart from every state.</summary>
        private sealed class ProcessStateHolder
        {
            public global::Engine.ProcessState State;
        }

        /// <summary>How a project file is saved: as usual, or so that it opens for everyone (the user's answer when saving under a restricted licence state).</summary>
        public enum iea
        {
            None,
            Shareable,
        }

        /// <summary>The outcome of saving a project: the warnings the save gave (null for none).</summary>
        public sealed class ProjectSaveResult
        {
            public ProjectSaveResult(IEnumerable<string> warnings)
            {
                FPO = warnings;
            }

            public IEnumerable<string> FPO { get; }
        }

        /// <summary>
        /// Saves the project into a container the factory opens on the stream: the main stream holds
        /// the project element (the file version, the program version, the project's id and licence
        /// state), the libraries it refers to, the definitions of its models (a base before the models
        /// derived from it, an object's class before the model holding it), each model with its
        /// experiments (the handlers add the views' state of each), then the project's own lists and
        /// the items the content referred to. Refused without a licence that lets the project be saved.
        /// </summary>
        public ProjectSaveResult A(System.IO.Stream stream, global::Containers.IContainerFactory factory, ModelWriteHandler writeModel, XmlWriteContext writeExperiment, iea saveMode, Func<global::Parsing.XmlWriteContext.XmlWriteModes, global::Parsing.XmlWriteContext> createContext, bool notify, bool signed, Func<IDisposable> beginScope, global::Parsing.XmlWriteContext.XmlWriteModes mode)
        {
            if (!Bp())
                throw new global::App.Diagnostics.WarningException();
            return WriteProject(stream, factory, writeModel, writeExperiment, saveMode, createContext, signed, beginScope, mode);
        }

        /// <summary>The save of the project once its licence gate has let it through.</summary>
        internal ProjectSaveResult WriteProject(System.IO.Stream stream, global::Containers.IContainerFactory factory, ModelWriteHandler writeModel, XmlWriteContext writeExperiment, iea saveMode, Func<global::Parsing.XmlWriteContext.XmlWriteModes, global::Parsing.XmlWriteContext> createContext, bool signed, Func<IDisposable> beginScope, global::Parsing.XmlWriteContext.XmlWriteModes mode)
        {
            var warnings = new List<string>();
            using (beginScope?.Invoke())
            using (global::Containers.IContainerStore container = factory.OpenContainerForWrite(stream, signed ? global::Containers.ContainerSigningMode.Signed : global::Containers.ContainerSigningMode.Unsigned))
            using (System.IO.Stream mainStream = container.OpenMainStream())
            using (var streamWriter = new System.IO.StreamWriter(mainStream))
            using (XmlWriter writer = XmlWriter.Create(streamWriter, XmlSettings.DocumentWriterSettings))
            {
                global::Parsing.XmlWriteContext context = createContext?.Invoke(mode) ?? CreateWritingContext(mode);
                context.SetStreamStore(container.StreamStore);
                global::Engine.ProcessState state = saveMode == iea.Shareable ? global::Engine.ProcessState.Cancelled : BE().f();
                writer.WriteStartDocument();
                writer.WriteStartElement(ProjectElementName);
                context.WriteHeader(writer);
                XmlHelper.WriteAttribute(writer, "Version", typeof(AddInDataSource).Assembly.GetName().Version.ToString());
                XmlHelper.WriteAttribute(writer, "Id", projectId.ToString());
                XmlHelper.WriteAttribute(writer, "State", state.ToString());
                if (showDocumentation)
                    XmlHelper.WriteAttribute(writer, "ShowDocumentation", "True");
                GetModel().WriteXml(writer, context);
                var written = new HashSet<global::App.Facility.FacilityModel>();
                foreach (ExperimentRunner model in models)
                    WriteDefinition(writer, context, model.GetFacilityModel(), written);
                foreach (ExperimentRunner model in models)
                    model.WriteXml(writer, context, writeModel, writeExperiment);
                WriteBodyToXml(writer, context);
                context.EndDocument(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                if (mode == global::Parsing.XmlWriteContext.XmlWriteModes.DQn)
                {
                    savedState = new ProcessStateHolder { State = state };
                    savedVersion = typeof(AddInDataSource).Assembly.GetName().Version;
                    unreadContent = false;
                    modified = false;
                }
            }
            return new ProjectSaveResult(warnings.Count > 0 ? warnings : null);
        }

        /// <summary>
        /// Writes a model's definition as FacilityModel.ReadDefinition reads it back: the
        /// "&lt;Class&gt;Definition" element with its name and, for a base in the project, the
        /// base's name (written first), the header attributes the model's header reader reads, then
        /// the sections the model's own collections write.
        /// </summary>
        private void WriteDefinition(XmlWriter writer, global::Parsing.XmlWriteContext context, global::App.Facility.FacilityModel definition, HashSet<global::App.Facility.FacilityModel> written)
        {
            if (definition == null || !written.Add(definition))
                return;
            global::App.Facility.FacilityModel baseDefinition = definition.ParentFacility;
            bool baseInProject = baseDefinition != null && models.Exists(model => model.GetFacilityModel() == baseDefinition);
            if (baseInProject)
                WriteDefinition(writer, context, baseDefinition, written);
            // So are the project's classes its objects are made from, so the objects reopen on them.
            foreach (global::App.Facility.AttachedObjectType instance in definition.Elements2 ?? new List<global::App.Facility.AttachedObjectType>())
                if (models.Exists(model => model.GetFacilityModel() == instance.Definition))
                    WriteDefinition(writer, context, instance.Definition, written);
            // A base from a library the project refers to (not a built-in one) is named too, so
            // the subclass reopens on it once the library is read.
            bool baseInLibrary = !baseInProject && baseDefinition != null && System.Linq.Enumerable.Contains(GetModel().ListOfAll<global::App.Facility.FacilityModel>(true, true), baseDefinition);
            writer.WriteStartElement(definition.MyObjectClass.ToString() + global::App.Facility.FacilityModel.Definition);
            XmlHelper.WriteAttribute(writer, "Name", definition.Name);
            if (baseInProject || baseInLibrary)
                XmlHelper.WriteAttribute(writer, "BaseClass", baseDefinition.Name);
            if (!string.IsNullOrEmpty(definition.Author))
                XmlHelper.WriteAttribute(writer, "Author", definition.Author);
            string description = ((global::App.Model.PropertyGridContext)definition).Description;
            if (!string.IsNullOrEmpty(description))
                XmlHelper.WriteAttribute(writer, "Description", description);
            XmlHelper.WriteAttribute(writer, "Version", definition.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (definition.ResourceLogic)
                XmlHelper.WriteAttribute(writer, "ResourceLogic", "True");
            if (definition.EnableAutomaticBoundTableLogExporting)
                XmlHelper.WriteAttribute(writer, "AutomaticallyExportBoundTableLog", "True");
            definition.Bw().WriteXml(writer, context, property => property.IsOwnedBy(definition), false);
            definition.GetStates().WriteXml(writer, context);
            var ownEvents = new List<global::App.FunctionBases.EventDefinition>();
            foreach (global::App.FunctionBases.EventDefinition eventDefinition in definition.GetEvents())
                if (ReferenceEquals(eventDefinition.doG, definition.GetEvents()))
                    ownEvents.Add(eventDefinition);
            if (ownEvents.Count > 0)
            {
                writer.WriteStartElement("Events");
                foreach (global::App.FunctionBases.EventDefinition eventDefinition in ownEvents)
                    eventDefinition.WriteXml(writer);
                writer.WriteEndElement();
            }
            List<global::App.Elements.Element> ownElements = definition.Elements3 == null ? new List<global::App.Elements.Element>() : new List<global::App.Elements.Element>(definition.Elements3).FindAll(element => ReferenceEquals(element.Parent, definition));
            if (ownElements.Count > 0)
            {
                writer.WriteStartElement("Elements");
                foreach (global::App.Elements.Element element in ownElements)
                    element.WriteElementXml(writer, context);
                writer.WriteEndElement();
            }
            if (definition.Experiments2 != null && definition.Experiments2.Count > 0)
            {
                writer.WriteStartElement("Processes");
                XmlHelper.WriteAttribute(writer, "Order", string.Join(",", definition.Experiments2.ConvertAll(process => process.Name)));
                foreach (global::App.Facility.ProcessElement process in definition.Experiments2.FindAll(process => ReferenceEquals(process.Parent, definition)))
                    process.WriteXml3(writer, context);
                writer.WriteEndElement();
            }
            List<global::App.Facility.AttachedObjectType> ownObjects = definition.Elements2 == null ? new List<global::App.Facility.AttachedObjectType>() : definition.Elements2.FindAll(instance => ReferenceEquals(instance.Parent, definition));
            if (ownObjects.Count > 0)
            {
                writer.WriteStartElement(global::App.Facility.FacilityModel.Objects);
                foreach (global::App.Facility.AttachedObjectType instance in ownObjects)
                    instance.WriteElementXml(writer, context);
                writer.WriteEndElement();
            }
            WriteExternal(writer, context, definition);
            // The importers and exporters come before the tables, whose bindings name them and
            // are read with the ones already read (Table2's ReadImportBinding).
            definition.GetImportDataConnectors().WriteXml(writer, context);
            definition.GetGridExporters().WriteExporters(writer, context);
            definition.GetTables().WriteXml(writer, context);
            definition.GetChangeoverMatrices().WriteXml(writer);
            definition.GetUserFunctionTables().WriteXml(writer);
            definition.GetInputParameters().WriteXml(writer, context);
            definition.GetFileConnections().WriteXml(writer, context);
            definition.GetImportScripts().WriteToXml(writer, context);
            definition.GetExportScripts().WriteToXml(writer, context);
            foreach (global::App.Elements.ExportableLogBase log in definition.EnumerateElements())
                log?.WriteXml(writer, context);
            definition.WriteChangeDescriptions(writer);
            definition.WriteTaskLogExpressionsElement(writer);
            definition.WriteSaveHistories(writer, context);
            context.WriteAdditionalInformationFor(writer, definition);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the definition's External section as its reader reads it: the transfer points
        /// (the external nodes the definition itself adds, each as it writes itself) and what the
        /// kind of save keeps for the external view; nothing when there is neither.
        /// </summary>
        private static void WriteExternal(XmlWriter writer, global::Parsing.XmlWriteContext context, global::App.Facility.FacilityModel definition)
        {
            List<global::App.Elements.ExternalNode> ownNodes = definition.Nodes == null ? new List<global::App.Elements.ExternalNode>() : definition.Nodes.FindAll(node => node.Parent == null || ReferenceEquals(node.Parent, definition));
            bool additional = context.HasAdditionalInformationForExternal(writer, definition);
            if (ownNodes.Count == 0 && !additional)
                return;
            writer.WriteStartElement(global::App.Facility.FacilityModel.External);
            if (ownNodes.Count > 0)
            {
                writer.WriteStartElement("TransferPoints");
                foreach (global::App.Elements.ExternalNode node in ownNodes)
                    node.WriteXml4(writer, context);
                writer.WriteEndElement();
            }
            if (additional)
                context.WriteAdditionalInformationForExternal(writer, definition);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a project from a container, the mirror of the save: a first pass reads the items
        /// section (what the content refers to by id), a second the project element: its header,
        /// the libraries it refers to, the definitions, the models with their experiments (the
        /// handlers take the views' state of each), and the project's own lists. The models'
        /// references are then resolved and the project finishes reading. The load's messages are
        /// its warnings; it fails when the file holds no project element.
        /// </summary>
        internal LoadResult ReadProject(global::Containers.IContainerStore container, ExtraReaderDelegate readModel, CustomReaderHandler readExperiment, GalteZa.Extensions.ModelAddInEnvironment environment)
        {
            LoadContext context = CreateReadingContext();
            context.SetProject(this);
            context.SetStreamStore(container.StreamStore);
            bool read;
            using (System.IO.Stream mainStream = container.OpenMainStream())
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(mainStream), XmlSettings.ReaderSettings))
                {
                    reader.MoveToContent();
                    context.ReadItems(reader);
                }
                mainStream.Position = 0;
                using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(mainStream), XmlSettings.ReaderSettings))
                {
                    reader.MoveToContent();
                    read = XmlHelper.ReadElement(reader, ProjectElementName, element => ReadProjectAttributes(element, context), element => ReadProjectElement(element, context, readModel, readExperiment));
                }
            }
            if (read)
            {
                foreach (ExperimentRunner model in models.ToArray())
                    model.ResolveReferences(environment, context);
                FinishedReading(context, environment);
                modified = false;
            }
            var warnings = new List<string>();
            foreach (LoadContext.LoadMessage message in context.Messages)
                warnings.Add(message.Text);
            List<string> libraryWarnings = dependencyWarnings;
            dependencyWarnings = null;
            return new LoadResult(read, warnings.Count > 0 ? warnings : null, libraryWarnings);
        }

        private int referencesLoaded;
        private List<string> dependencyWarnings;

        /// <summary>
        /// Loads the libraries whose references were just read, each from the path it was saved
        /// with (relative to the project's file where it is not rooted), before the definitions
        /// that may be based on their models are read. A library that cannot be found or read
        /// becomes a dependency warning of the load; one already loaded is not loaded twice.
        /// </summary>
        private void LoadReferencedLibraries()
        {
            var references = new List<global::Constraints.ILibraryReference>();
            GetModel().ForEachExternalLibraryRef(references.Add);
            for (; referencesLoaded < references.Count; referencesLoaded++)
            {
                global::Constraints.ILibraryReference reference = references[referencesLoaded];
                string path = reference.PathHint;
                if (!string.IsNullOrEmpty(path) && !System.IO.Path.IsPathRooted(path) && !string.IsNullOrEmpty(FilePath))
                    path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FilePath), path);
                bool alreadyLoaded = false;
                GetModel().ForEachExternalLibrary(library => alreadyLoaded |= (library as LibraryBase)?.ProjectID == reference.LibraryId);
                if (alreadyLoaded)
                    continue;
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path) || GetModel().LoadFromFile(path, null) == null)
                    (dependencyWarnings ??= new List<string>()).Add(string.Format("{0} ({1})", global::App.Resources.ImageResources.FailedToLoadLibraryMessage(), reference.Name ?? path));
            }
        }

        /// <summary>Reads the project from its file (a library project read by path); the container's kind follows the file's extension.</summary>
        public virtual ProjectReadResult ReadFromXml(string path)
        {
            global::Containers.IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path);
            if (factory == null)
                throw new ArgumentException("Unknown file type", path);
            using (System.IO.Stream stream = System.IO.File.OpenRead(path))
            {
                return A(stream, factory, (ProjectReadOptions)null, (CustomReaderHandler)null, false, false, false, default(GalteZa.Extensions.ModelAddInEnvironment));
            }
        }

        /// <summary>Reads the project from a container the factory opens on the stream, the experiments' extra elements going to the handler (when given); the three flags the readers of a file by path pass are off.</summary>
        public ProjectReadResult A(System.IO.Stream stream, global::Containers.IContainerFactory factory, ProjectReadOptions options, CustomReaderHandler readExperiment, bool firstFlag, bool secondFlag, bool thirdFlag, GalteZa.Extensions.ModelAddInEnvironment environment)
        {
            using (global::Containers.IContainerStore container = factory.OpenContainerForRead(stream))
            {
                return new ProjectReadResult(ReadProject(container, null, readExperiment, environment));
            }
        }

        /// <summary>What a project file tells of itself without being read (a template offered for a new project): its name, the file's name without its extension; the project element holds no description or picture.</summary>
        public static ProjectFileInfo ReadProjectFileInfo(global::Containers.IContainerStore container, string fileName)
        {
            return new ProjectFileInfo(l(fileName), null, null);
        }

        /// <summary>
        /// The list of reusable pieces a project file holds, read as the save writes them: one per
        /// definition element under the project element, keyed by the definition's name and
        /// version.
        /// </summary>
        public static List<SimBitInfo> ReadSimBitInfos(global::Containers.IContainerStore container)
        {
            var list = new List<SimBitInfo>();
            foreach (string[] definition in ReadDefinitionHeaders(container))
                list.Add(new SimBitInfo(definition[0], definition[2]));
            return list;
        }

        /// <summary>
        /// The catalog entries of a project file: one per definition the save wrote, with its name,
        /// the project's name and file, its description, its name and version as the keys it is
        /// matched with the file's list by, no keywords (the save keeps none) and its author as the
        /// contributor. With <paramref name="withDescriptions"/> off the descriptions are left out.
        /// </summary>
        public static IEnumerable<SimBitEntry> ReadSimBitEntries(global::Containers.IContainerStore container, string projectName, string fileName, bool withDescriptions)
        {
            foreach (string[] definition in ReadDefinitionHeaders(container))
            {
                string[] contributors = string.IsNullOrEmpty(definition[3]) ? new string[0] : new[] { definition[3] };
                yield return new SimBitEntry(definition[0], projectName, fileName, withDescriptions ? definition[1] : null, definition[0], definition[2], new string[0], contributors);
            }
        }

        /// <summary>The header attributes (name, description, version, author) of each definition element directly under the project element of the container's main stream.</summary>
        private static List<string[]> ReadDefinitionHeaders(global::Containers.IContainerStore container)
        {
            var headers = new List<string[]>();
            using (System.IO.Stream mainStream = container.OpenMainStream())
            using (XmlReader reader = XmlReader.Create(new System.IO.StreamReader(mainStream), XmlSettings.ReaderSettings))
            {
                reader.MoveToContent();
                if (reader.Name != ProjectElementName || reader.IsEmptyElement)
                    return headers;
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.Name.EndsWith(global::App.Facility.FacilityModel.Definition, StringComparison.Ordinal))
                    {
                        string name = reader.GetAttribute("Name");
                        if (!string.IsNullOrEmpty(name))
                            headers.Add(new[] { name, reader.GetAttribute("Description"), reader.GetAttribute("Version"), reader.GetAttribute("Author") });
                    }
                }
            }
            return headers;
        }

        private void ReadProjectAttributes(XmlReader reader, LoadContext context)
        {
            XmlHelper.A(reader, "FileVersion", new Action<int>(context.A));
            string version = reader.GetAttribute("Version");
            Version parsedVersion;
            if (!string.IsNullOrEmpty(version) && Version.TryParse(version, out parsedVersion))
                savedVersion = parsedVersion;
            string id = reader.GetAttribute("Id");
            Guid parsedId;
            if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out parsedId))
                projectId = parsedId;
            string state = reader.GetAttribute("State");
            global::Engine.ProcessState parsedState;
            if (!string.IsNullOrEmpty(state) && Enum.TryParse(state, out parsedState))
                savedState = new ProcessStateHolder { State = parsedState };
            showDocumentation = string.Equals(reader.GetAttribute("ShowDocumentation"), "True", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Reads one child of the project element; an element none of the readers knows marks the project as holding content this program did not read.</summary>
        private bool ReadProjectElement(XmlReader reader, LoadContext context, ExtraReaderDelegate readModel, CustomReaderHandler readExperiment)
        {
            if (GetModel().ReadXml(reader, context))
            {
                LoadReferencedLibraries();
                return true;
            }
            if (reader.Name.EndsWith(global::App.Facility.FacilityModel.Definition, StringComparison.Ordinal)
                && global::App.Facility.FacilityModel.ReadDefinition(reader, context, this, global::App.Facility.FacilityModel.ReadContext.Visible) != null)
                return true;
            if (ExperimentRunner.ReadModel(reader, context, this, null, ExperimentRunner.Priority.First, readModel, readExperiment, ay()) != null)
                return true;
            if (ReadBodyFromXml(reader, context))
                return true;
            if (context.c(reader))
                return true;
            unreadContent = true;
            return false;
        }
    }
}
