namespace AddInContexts
{
    using System.Linq;
    using System.Xml;
    using App.Facility;
    using Parsing;

    /// <summary>The rest of LoadContext: what a kind of load reads beside an object or a definition.</summary>
    internal partial class LoadContext
    {
        private IArchive archive;
        private global::Containers.IContainerStore container;
        private readonly System.Collections.Generic.List<FacilityModel> definitionsRead = new System.Collections.Generic.List<FacilityModel>();
        private global::ValueProviders.ReferenceStore definitionRegistry;

        /// <summary>Sets the registry of definitions the objects read refer to (FacilityView gives its model's for a paste).</summary>
        public void SetDefinitionRegistry(global::ValueProviders.ReferenceStore registry)
        {
            definitionRegistry = registry;
        }

        /// <summary>The names the model being read into gives other definitions (its definition registry); null when none is set.</summary>
        private global::AgentStatistics.IDefinitionLookup definitionLookup;

        /// <summary>Sets the names the read references resolve against besides the definitions read (a paste into a facility view gives its model's registry).</summary>
        public void SetDefinitionLookup(global::AgentStatistics.IDefinitionLookup lookup)
        {
            definitionLookup = lookup;
        }

        /// <summary>A context for opening a project file: the project, and with it the model's services, are given before the load.</summary>
        public LoadContext()
            : this(null, ExperimentFormat.Default)
        {
        }

        /// <summary>The project being read; its model's services serve the load.</summary>
        public global::App.Drawing.FreeSpaceSteeringModel Project
        {
            get => project as global::App.Drawing.FreeSpaceSteeringModel;
            set => project = value;
        }

        /// <summary>The container the project is read from; the entries beside the main XML are opened in its store.</summary>
        public global::Containers.IContainerStore Container
        {
            get => container;
            set
            {
                container = value;
                SetStreamStore(value?.StreamStore);
            }
        }

        /// <summary>Restores the views the project's file saved, once the project has been read.</summary>
        public global::App.ListViews.ViewStateRestorer Restorer { get; set; }

        /// <summary>
        /// Reads the project from the container into the project set on the context, the views'
        /// state of its models and experiments going to the restorer (when one is set); the
        /// project's warnings and whether it was read come back.
        /// </summary>
        public global::AddInRegistry.AddInDataSource.LoadResult Load()
        {
            global::App.ListViews.ViewStateRestorer restorer = Restorer;
            return project.ReadProject(
                container,
                restorer != null ? new global::AddInRegistry.AddInDataSource.ExtraReaderDelegate(restorer.LoadModelViewInfo) : null,
                restorer != null ? new global::AddInRegistry.AddInDataSource.CustomReaderHandler(restorer.LoadExperimentViewInfo) : null,
                default(GalteZa.Extensions.ModelAddInEnvironment));
        }

        /// <summary>Whether the first modifier key (Shift) was held when the load began.</summary>
        public bool FirstModifierHeld { get; set; }

        /// <summary>Whether the second modifier key (Control) was held when the load began.</summary>
        public bool SecondModifierHeld { get; set; }

        /// <summary>The archive of the document being read, where the entries beside the main XML are opened (results, data files).</summary>
        public IArchive GetArchive() => archive;

        public IArchive TheProjectReference => GetArchive();

        public IArchive GetResourceStore() => GetArchive();

        /// <summary>Ties the context to the archive of the container being read, before any content is read.</summary>
        public void SetStreamStore(IArchive archive)
        {
            this.archive = archive;
        }

        public void BeginLoadDocument(IArchive archive) => SetStreamStore(archive);

        /// <summary>Reads an element that a kind of load saves beside an object; false for elements it does not know.</summary>
        public virtual bool ReadAdditionalInformationFor(XmlReader reader, AttachedObjectType instance)
        {
            return false;
        }

        /// <summary>Reads an element that a kind of load saves beside a definition from another file.</summary>
        public virtual bool ReadAdditionInformationForExternal(XmlReader reader, FacilityModel definition)
        {
            return false;
        }

        /// <summary>Called when a definition read from the file has been made, before its body is read; references to it in the file resolve to it from then on.</summary>
        public virtual void SetupDefinition(FacilityModel definition)
        {
            definitionsRead.Add(definition);
        }

        /// <summary>Whether the scenarios of the experiments read are read too (the experiments skip them when not).</summary>
        public bool blg { get; set; } = true;

        /// <summary>
        /// The definition a saved reference names (a definition's id or its name): first among the
        /// definitions read in this load, then, unless <paramref name="readOnly"/> is set (the
        /// reference must be the copy read, as for a pasted model whose definition the project
        /// already holds), among the project's models and the libraries it loaded. Null when none
        /// matches; with <paramref name="reportMissing"/> set the miss is reported as a load error.
        /// </summary>
        public FacilityModel ResolveDefinition(string reference, LoadContext context, global::AddInRegistry.AddInDataSource project, bool readOnly, bool reportMissing)
        {
            if (string.IsNullOrEmpty(reference))
                return null;
            System.Guid id;
            bool byId = System.Guid.TryParse(reference, out id);
            System.Predicate<FacilityModel> matches = definition => definition != null && (byId ? definition.GetModelId() == id : global::Csv.NameComparer.AreEqual(definition.Name, reference));
            FacilityModel found = context.definitionsRead.Find(matches);
            if (found == null && !byId && !readOnly)
                found = context.definitionLookup?.GetDefinitionByName(reference);
            if (found == null && !readOnly && project != null)
            {
                found = project.Models.Select(model => model.GetFacilityModel()).FirstOrDefault(definition => matches(definition));
                if (found == null)
                {
                    // The libraries the project refers to are read in the background from the
                    // moment their references are read; a definition based on one of their models
                    // waits for them, so it reopens on its base.
                    project.GetModel().WaitForLoadTasks();
                    found = project.GetModel().ListOfAll<FacilityModel>(false, true).FirstOrDefault(definition => matches(definition));
                }
            }
            if (found == null && reportMissing)
                context.ReportError(reference, null);
            return found;
        }

        /// <summary>The id of the definition a saved reference names: the reference itself when it is an id, else the id of the definition of that name read in this load (empty when none).</summary>
        public System.Guid GetDefinitionId(string reference)
        {
            System.Guid id;
            if (System.Guid.TryParse(reference, out id))
                return id;
            FacilityModel definition = ResolveDefinition(reference, this, null, true, false);
            return definition != null ? definition.GetModelId() : System.Guid.Empty;
        }

        /// <summary>Reads an element that a kind of load saves beside a definition; false for elements it does not know.</summary>
        public virtual bool ReadAdditionalInformationFor(XmlReader reader, FacilityModel definition)
        {
            return false;
        }
    }
}
