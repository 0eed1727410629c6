/*
 * Manages the model-helper add-ins attached to one facility model. It enables and disables their
 * instances, caches each add-in's schema and property values by id, and saves them to XML and
 * loads them back. Loading records each add-in as a placeholder, and StartAddIns later turns
 * enabled placeholders into live instances through TryEnable. The class also holds the events that
 * add-ins subscribe to through their contexts and raises them for model notifications, enabling
 * checks and table imports. Import scopes raise the "importing" events when they are constructed
 * and the "imported" events when they are disposed.
 */
using AddInContexts;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

#nullable disable
namespace App.ModelHelper;

internal class ModelHelperAddInManager
{
    /// <summary>
    /// The model whose context supplies the helper collection and the licensing check, and which
    /// seeds each property value store.
    /// </summary>
    private readonly FacilityModel facilityModel;
    /// <summary>
    /// One entry per add-in id, either a live instance or a placeholder read from XML. WriteXml
    /// uses these entries for the name and the enabled flag.
    /// </summary>
    private readonly Dictionary<Guid, AddInInstance> instances = new Dictionary<Guid, AddInInstance>();
    /// <summary>
    /// Schemas are cached per id, so each helper's DefineSchema runs at most once for each id that
    /// resolves.
    /// </summary>
    private readonly Dictionary<Guid, ModelHelperAddIn> schemas = new Dictionary<Guid, ModelHelperAddIn>();
    /// <summary>
    /// Property values are cached per id. They can exist without an entry in instances, and
    /// WriteXml still saves them in that case.
    /// </summary>
    private readonly Dictionary<Guid, PropertyValueStore> propertyValues = new Dictionary<Guid, PropertyValueStore>();
    private event EventHandler<AddInCreatingEventArgs> instanceCreating;
    private event Action<IDravoTra, IModel, string> modelNotified;
    private event Action<IDravoTra, IModel> modelOpened;
    private event Action<ImportCancelArgs> importCancelled;
    private event Action<IDravoTra, IModel, ImportCancelArgs> beforeEnable;
    private event Action<IDravoTra, IModel> modelClosed;
    private event Action<IDravoTra, IModel, ITable[], TableImportReason, ImportCancelArgs> tablesImporting;
    private event Action<IDravoTra, IModel, ITable[], TableImportReason> tablesImported;
    private event Action<IDravoTra, IModel, ITable, TableImportReason, ImportCancelArgs> tableImporting;
    private event Action<IDravoTra, IModel, ITable, TableImportReason> tableImported;
    private const string AddInsElementName = "UserDefinedModelHelperAddIns";
    private const string AddInElementName = "UserDefinedModelHelperAddIn";
    private const GalteZa.Extensions.ModelAddInEnvironment InteractiveEnvironment = (GalteZa.Extensions.ModelAddInEnvironment) 1;
    private const GalteZa.Extensions.ModelAddInEnvironment ServerEnvironment = (GalteZa.Extensions.ModelAddInEnvironment) 2;
    /// <summary>
    /// TableImportScope pushes its reason here in its constructor and pops it in Dispose.
    /// </summary>
    private readonly Stack<TableImportReason> importReasons = new Stack<TableImportReason>();
    private GalteZa.Extensions.ModelAddInEnvironment environment;

    public ModelHelperAddInManager(FacilityModel model) => facilityModel = model;

    internal FacilityModel GetContext() => facilityModel;

    public void AddInstanceCreatingHandler(EventHandler<AddInCreatingEventArgs> handler) => instanceCreating += handler;

    public void RemoveInstanceCreatingHandler(EventHandler<AddInCreatingEventArgs> handler) => instanceCreating -= handler;

    /// <summary>
    /// Handlers may add disposables to args.Scopes(). These are combined into one DisposableGroup,
    /// which is stored with the instance and disposed first when it is torn down. The method
    /// returns null when no handler added any scope.
    /// </summary>
    private IDisposable RaiseInstanceCreating(Guid id)
    {
        AddInCreatingEventArgs args = new AddInCreatingEventArgs();
        args.SetModelId(id);
        instanceCreating?.Invoke((object) this, args);
        return args.Scopes().Count <= 0 ? (IDisposable) null : (IDisposable) new DisposableGroup(args.Scopes().ToArray());
    }

    internal bool IsLicensed() => ExportSettings.A(facilityModel.HXo).Bh();

    public void EnableForModel(Guid id) => this.TryEnable(id, InteractiveEnvironment);

    /// <summary>
    /// The checks run in a fixed order, and the first failing one decides the result. If the
    /// licensing check that IsLicensed also performs fails, the result is Failed. A live instance
    /// gives AlreadyEnabled. A missing helper gives NoHelper, a mismatched environment gives
    /// EnvironmentMismatch, and a missing schema or store gives NoDataCache. Only after all of
    /// these does it create the context and the instance.
    /// </summary>
    private AddInLoadResult TryEnable(Guid id, GalteZa.Extensions.ModelAddInEnvironment environment)
    {
        if (!ExportSettings.A(facilityModel.HXo).Bh())
            return AddInLoadResult.Failed;
        if (instances.ContainsKey(id) && instances[id].Instance() != null)
            return AddInLoadResult.AlreadyEnabled;
        IModelHelperAddIn modelHelperFor = this.GetModelHelpers()?.GetModelHelperFor(id);
        if (modelHelperFor == null)
            return AddInLoadResult.NoHelper;
        // AddInEnvironment is treated as a bit set. For example, a helper declaring only
        // InteractiveEnvironment (1) checked against ServerEnvironment (2) gives 1 & 2 = 0, so the
        // result is EnvironmentMismatch.
        if ((modelHelperFor.AddInEnvironment & environment) == 0)
            return AddInLoadResult.EnvironmentMismatch;
        PropertyValueStore nx = this.GetPropertyValues(id);
        if (nx == null)
            return AddInLoadResult.NoDataCache;
        ModelHelperContext instance = new ModelHelperContext(this, modelHelperFor, nx, environment);
        IDisposable disposable = (IDisposable) null;
        try
        {
            // An exception thrown by the add-in's own construction is logged with Trace. The
            // context is then disposed and the method reports Failed, so the exception never
            // reaches the caller.
            disposable = modelHelperFor.CreateInstance((IModelHelperContext) instance);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("Problem instantiating add-in instance. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            disposable = (IDisposable) null;
            instance.Dispose();
        }
        if (disposable == null)
            return AddInLoadResult.Failed;
        IDisposable disposable1 = this.RaiseInstanceCreating(id);
        // The entry replaces any placeholder with a live entry that holds the instance, its
        // context and the creating scope, and its enabled flag is set to true.
        instances[modelHelperFor.UniqueID] = new AddInInstance(modelHelperFor.Name, disposable, instance, disposable1, true);
        return AddInLoadResult.Enabled;
    }

    /// <summary>
    /// Unknown ids are ignored. The entry is disposed before it is removed, so a later
    /// IsAddInEnabled call returns false.
    /// </summary>
    public void DisableAddIn(Guid id)
    {
        AddInInstance addIn;
        if (!instances.TryGetValue(id, out addIn))
            return;
        this.DisposeInstance(addIn);
        instances.Remove(id);
    }

    /// <summary>
    /// Disposal runs in a fixed order: the creating scope, then the instance, then the context. The
    /// null-conditional calls let placeholders, whose members are all null, pass through. An
    /// exception from the instance's Dispose is logged and does not stop the context from being
    /// disposed.
    /// </summary>
    private void DisposeInstance(AddInInstance addIn)
    {
        addIn.InstanceScope()?.Dispose();
        try
        {
            addIn.Instance()?.Dispose();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("Problem disposing add-in instance. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
        }
        addIn.Context()?.Dispose();
    }

    public bool IsAddInEnabled(Guid id) => instances.ContainsKey(id) && instances[id].Instance() != null;

    /// <summary>
    /// A null result is not cached, so a helper that appears later can still be found on a later
    /// call.
    /// </summary>
    private ModelHelperAddIn GetSchema(Guid id)
    {
        ModelHelperAddIn schema;
        if (schemas.TryGetValue(id, out schema))
            return schema;
        IModelHelperAddIn modelHelperFor = this.GetModelHelpers()?.GetModelHelperFor(id);
        if (modelHelperFor == null)
            return (ModelHelperAddIn) null;
        schema = new ModelHelperAddIn();
        modelHelperFor.DefineSchema((IModelHelperAddInSchema) schema);
        schemas[id] = schema;
        return schema;
    }

    /// <summary>
    /// The store is built from the schema's properties and the model's runtime objects, then
    /// cached. It returns null when no schema can be found, which TryEnable reports as NoDataCache.
    /// </summary>
    private PropertyValueStore GetPropertyValues(Guid id)
    {
        PropertyValueStore nx;
        if (propertyValues.TryGetValue(id, out nx))
            return nx;
        ModelHelperAddIn schema = this.GetSchema(id);
        if (schema == null)
            return (PropertyValueStore) null;
        nx = new PropertyValueStore(schema?.GetProperties(), this.facilityModel?.Runtime?.HWG?.bb(), this.facilityModel, this.facilityModel?.Runtime?.HWG, true);
        propertyValues[id] = nx;
        return nx;
    }

    /// <summary>
    /// Only live instances that have a schema contribute. The shared parent category is added once,
    /// just before the first such instance. Each instance then gets a subcategory named
    /// "parent/instance name", filled from its context's current property values. If no instance
    /// qualifies, no category is added at all.
    /// </summary>
    public void ApplyAddInProperties(GridItemList items)
    {
        var dictionaries = instances.Where(pair => pair.Value.Instance() != null).Select(pair => new { Source = pair, Schema = this.GetSchema(pair.Key) }).Where(entry => entry.Schema != null).ToArray();
        PropertyGridItem group = (PropertyGridItem) null;
        foreach (var selectedProperties in dictionaries)
        {
            if (group == null)
                group = items.AddCategory(ResourceStrings.cO());
            PropertyGridItem target = items.AddCategory(ResourceStrings.cO() + "/" + selectedProperties.Source.Value.InstanceName());
            selectedProperties.Source.Value.Context().Context().AddGridItems(selectedProperties.Schema.GetProperties(), target, items, selectedProperties.Source.Value.Context().ReadPropertyValues(), (INamedDorvetecCollection<IAddInPropertyValue>[]) null, (PropertyValueStore) null, (Func<Table2.ColumnFactory>) null);
        }
    }

    public void AfterBuildGridPropertyItemsCallback(GridItemList items) => ApplyAddInProperties(items);

    public void RaiseModelNotified(IDravoTra project, IModel model, string message) => modelNotified?.Invoke(project, model, message);

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, string> handler) => modelNotified += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, string> handler) => modelNotified -= handler;

    public void RaiseModelOpened(IDravoTra project, IModel model) => modelOpened?.Invoke(project, model);

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel> handler) => modelOpened += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel> handler) => modelOpened -= handler;

    public void AddBeforeEnableHandler(Action<ImportCancelArgs> handler) => importCancelled += handler;

    public void RemoveBeforeEnableHandler(Action<ImportCancelArgs> handler) => importCancelled -= handler;

    /// <summary>
    /// Handlers may set the cancellation flag and an environment on the args. On cancellation,
    /// InteractiveEnvironment raises importCancelled and returns false, while ServerEnvironment
    /// throws DorvetecModelHelperCancellationException. Any other environment value, including the
    /// default when no handler sets one, simply returns false.
    /// </summary>
    public bool CanEnableModel(IDravoTra project, IModel model)
    {
        ImportCancelArgs args = new ImportCancelArgs();
        args.SetCancelled(false);
        args.SetErrorMessage((string) null);
        args.SetErrorTitle((string) null);
        args.SetErrorDetails(ResourceStrings.vJ());
        beforeEnable?.Invoke(project, model, args);
        if (args.IsCancelled())
        {
            switch (args.Environment())
            {
                case InteractiveEnvironment:
                    importCancelled?.Invoke(args);
                    break;
                case ServerEnvironment:
                    throw new DorvetecModelHelperCancellationException(args.ErrorTitle(), args.ErrorDetails(), args.ErrorMessage());
            }
            return false;
        }
        return true;
    }

    public bool AutosavingStartingCallback(IDravoTra project, IModel model) => CanEnableModel(project, model);

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, ImportCancelArgs> value) => beforeEnable += value;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, ImportCancelArgs> value) => beforeEnable -= value;

    public void RaiseModelClosed(IDravoTra project, IModel model) => modelClosed?.Invoke(project, model);

    /// <summary>Tells the add-ins that a plan run of the model has ended (the event their contexts raise as ModelPlanRunEnded).</summary>
    public void B(IDravoTra project, IModel model) => RaiseModelClosed(project, model);

    public void AddModelClosedHandler(Action<IDravoTra, IModel> value) => modelClosed += value;

    public void RemoveModelClosedHandler(Action<IDravoTra, IModel> value) => modelClosed -= value;

    /// <summary>
    /// Forwards to BeginTablesImport with the same arguments.
    /// </summary>
    public TableImportScope A(IDravoTra project, IModel model, ITable[] tables, TableImportReason reason, ExportRunContext pyRunSpace = null) => BeginTablesImport(project, model, tables, reason, pyRunSpace);

    /// <summary>
    /// The scope's constructor raises tablesImporting and may cancel. If it is not cancelled, the
    /// model's import scripts run for all tables, since the table name passed is null. A non-empty
    /// result string marks the scope completed with that message, so disposing it will not raise
    /// tablesImported. The model must be a FacilityModel, or the cast throws InvalidCastException.
    /// </summary>
    public TableImportScope BeginTablesImport(IDravoTra project, IModel model, ITable[] tables, TableImportReason reason, ExportRunContext pyRunSpace = null)
    {
        TableImportScope scope = new TableImportScope(this, project, model, tables, reason);
        if (!scope.IsCompleted())
        {
            string str = ((FacilityModel) model).GetImportScripts().ImportTables(null, (FacilityModel) model, reason, null, null, (Action<string>) null, pyRunSpace);
            if (!string.IsNullOrEmpty(str))
                scope.CompleteWithError(str);
        }
        return scope;
    }

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, ITable[], TableImportReason, ImportCancelArgs> handler) => tablesImporting += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, ITable[], TableImportReason, ImportCancelArgs> handler) => tablesImporting -= handler;

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, ITable[], TableImportReason> handler) => tablesImported += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, ITable[], TableImportReason> handler) => tablesImported -= handler;

    /// <summary>
    /// Works like BeginTablesImport for a single table, but runs the scripts of the table's parent
    /// model for that table's name only. The table must be a Table2.
    /// </summary>
    public ElementImportScope BeginTableImport(IDravoTra project, IModel model, ITable table, TableImportReason reason, ExportRunContext pyRunSpace = null)
    {
        ElementImportScope scope = new ElementImportScope(this, project, model, table, reason);
        if (!scope.IsCompleted())
        {
            string str = ((Table2) table).Parent.GetImportScripts().ImportTables(table.Name, ((Table2) table).Parent, reason, null, null, (Action<string>) null, pyRunSpace);
            if (!string.IsNullOrEmpty(str))
                scope.CompleteWithError(str);
        }
        return scope;
    }

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, ITable, TableImportReason, ImportCancelArgs> handler) => tableImporting += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, ITable, TableImportReason, ImportCancelArgs> handler) => tableImporting -= handler;

    public void AddBeforeEnableHandler(Action<IDravoTra, IModel, ITable, TableImportReason> handler) => tableImported += handler;

    public void RemoveBeforeEnableHandler(Action<IDravoTra, IModel, ITable, TableImportReason> handler) => tableImported -= handler;

    /// <summary>
    /// The helper collection is looked up on each call through GetStoreFrom, so the result reflects
    /// whatever collection is stored in the model context at that moment.
    /// </summary>
    private IModelHelperCollection GetModelHelpers() => ModelHelperAddInManager.GetStoreFrom(this.facilityModel.HXo);

    /// <summary>
    /// Writes the union of ids from instances and propertyValues, without duplicates and sorted, so
    /// the output order does not depend on dictionary order. When there are no ids, nothing is
    /// written, not even the outer element. An id that has only property values is written with
    /// Enabled false and no Name.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        var array = this.instances.Keys.Concat<Guid>((IEnumerable<Guid>) this.propertyValues.Keys).Distinct<Guid>().OrderBy<Guid, Guid>(id => id).ToArray<Guid>();
        if (array.Length == 0)
            return;
        writer.WriteStartElement(AddInsElementName);
        foreach (Guid guid in array)
        {
            writer.WriteStartElement(AddInElementName);
            XmlHelper.A(writer, "Id", guid);
            if (this.instances.ContainsKey(guid) && !string.IsNullOrWhiteSpace(this.instances[guid].InstanceName()))
                XmlHelper.B(writer, "Name", this.instances[guid].InstanceName());
            XmlHelper.A(writer, "Enabled", this.instances.ContainsKey(guid) && this.instances[guid].IsEnabled());
            PropertyValueStore nx;
            if (this.propertyValues.TryGetValue(guid, out nx))
                nx.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Each add-in child element is handled by ReadAddInElement. This only fills placeholders and
    /// property values, and nothing is enabled until StartAddIns runs.
    /// </summary>
    public bool ReadXml(XmlReader reader) => XmlHelper.A(reader, AddInsElementName, (XmlHelper.ElementReadAction) null, new XmlHelper.ElementHandler(this.ReadAddInElement));

    public GalteZa.Extensions.ModelAddInEnvironment GetEnvironment() => this.environment;

    private void SetEnvironment(GalteZa.Extensions.ModelAddInEnvironment value) => this.environment = value;

    public void EnteringModelCallback(GalteZa.Extensions.ModelAddInEnvironment environment) => SetEnvironment(environment);

    /// <summary>
    /// The list of placeholders is copied into an array first, because TryEnable replaces entries
    /// in instances and changing a dictionary while enumerating it throws. Only the NoHelper
    /// outcome adds a warning to the load context. Any other failure leaves the placeholder in
    /// place without a message.
    /// </summary>
    internal void StartAddIns(GalteZa.Extensions.ModelAddInEnvironment environment, LoadContext loadContext)
    {
        this.SetEnvironment(environment);
        foreach (var selectedProperties in this.instances.Where(pair => pair.Value.IsPlaceholder()).Select(pair => new { Id = pair.Key, Name = pair.Value.InstanceName() ?? string.Empty }).ToArray())
        {
            if (this.TryEnable(selectedProperties.Id, environment) == AddInLoadResult.NoHelper)
                loadContext.AddWarning(string.Format(ResourceStrings.Ul(), (object) selectedProperties.Name, (object) selectedProperties.Id, (object) this.GetContext().Name), (string) null);
        }
    }

    internal void ResolveReferences(GalteZa.Extensions.ModelAddInEnvironment environment, LoadContext loadContext) => StartAddIns(environment, loadContext);

    /// <summary>
    /// Every entry, live or placeholder, is disposed, and the dictionary is then emptied. Cached
    /// schemas and property values are kept.
    /// </summary>
    internal void StopAddIns(GalteZa.Extensions.ModelAddInEnvironment environment)
    {
        foreach (KeyValuePair<Guid, AddInInstance> keyValuePair in this.instances)
            this.DisposeInstance(keyValuePair.Value);
        this.instances.Clear();
    }

    /// <summary>
    /// The helper collection is stored in the model context under a fixed key. SetStoreIn writes
    /// it, and GetStoreFrom and GetModelHelpers read it back.
    /// </summary>
    public static IModelHelperCollection GetStoreFrom(ModelContext context) => context.A<IModelHelperCollection>(ModelContext.ModelKeys.dQR);

    public static void SetStoreIn(ModelContext context, IModelHelperCollection helpers) => context.A(ModelContext.ModelKeys.dQR, (object) helpers);

    /// <summary>
    /// The attribute callback fills id, name and enabled before the content callback runs. That
    /// order matters, because the content callback looks up the schema by id. If no property value
    /// store can be read from the content, the element fails, and no placeholder is recorded for
    /// it.
    /// </summary>
    private bool ReadAddInElement(XmlReader reader)
    {
        Guid id = Guid.Empty;
        string name = (string) null;
        bool enabled = false;
        // If the Id attribute is absent, id stays Guid.Empty, and the values are stored under that
        // key.
        bool flag = XmlHelper.A(reader, AddInElementName, new XmlHelper.ElementReadAction(attributes =>
        {
            XmlHelper.A(attributes, "Id", new Action<Guid>(value => id = value));
            XmlHelper.A(attributes, "Name", new Action<string>(value => name = value));
            XmlHelper.A(attributes, "Enabled", new Action<bool>(value => enabled = value));
        }), new XmlHelper.ElementHandler(content =>
        {
            ModelHelperAddIn schema = this.GetSchema(id);
            PropertyValueStore nx = PropertyValueStore.ReadXml(content, schema?.GetProperties(), true, (IAddInDataCache) this.facilityModel?.Runtime?.HWG?.bb(), this.facilityModel, this.facilityModel?.Runtime?.HWG);
            if (nx == null)
                return false;
            this.propertyValues[id] = nx;
            return true;
        }));
        if (flag)
            this.instances[id] = AddInInstance.CreatePlaceholder(name, enabled);
        return flag;
    }

    /// <summary>
    /// Collects disposables from instanceCreating handlers for the model id being enabled.
    /// RaiseInstanceCreating groups them into a single scope.
    /// </summary>
    public class AddInCreatingEventArgs : EventArgs
    {
        private readonly List<IDisposable> scopes = new List<IDisposable>();
        private Guid modelId;

        public Guid ModelId() => this.modelId;

        public void SetModelId(Guid value) => this.modelId = value;

        public List<IDisposable> Scopes() => this.scopes;
    }

    /// <summary>
    /// A mutable result that handlers fill in. The raisers set cancelled to false, leave the
    /// message and title null, and fill the details from a resource string. They then read the
    /// fields back after the event to decide whether to cancel.
    /// </summary>
    public class ImportCancelArgs
    {
        private bool cancelled;
        private string errorMessage;
        private string errorTitle;
        private GalteZa.Extensions.ModelAddInEnvironment environment;
        private string errorDetails;

        public bool IsCancelled() => this.cancelled;

        public void SetCancelled(bool value) => this.cancelled = value;

        public string ErrorMessage() => this.errorMessage;

        public void SetErrorMessage(string value) => this.errorMessage = value;

        public string ErrorTitle() => this.errorTitle;

        public void SetErrorTitle(string value) => this.errorTitle = value;

        public GalteZa.Extensions.ModelAddInEnvironment Environment() => this.environment;

        public void SetEnvironmentValue(GalteZa.Extensions.ModelAddInEnvironment value) => this.environment = value;

        public string ErrorDetails() => this.errorDetails;

        public void SetErrorDetails(string value) => this.errorDetails = value;
    }

    /// <summary>
    /// Raises tablesImporting when constructed and tablesImported when disposed, unless the scope
    /// was cancelled or completed with an error. Callers are expected to dispose it once the import
    /// ends, for example with a using block.
    /// </summary>
    public class TableImportScope : IDisposable
    {
        private readonly ModelHelperAddInManager manager;
        private readonly IDravoTra project;
        private readonly IModel model;
        private readonly ITable[] tables;
        private readonly TableImportReason reason;
        private bool completed;
        private string failureMessage;

        public bool IsCompleted() => this.completed;

        private void SetCompleted(bool value) => this.completed = value;

        public string FailureMessage
        {
            get => this.failureMessage;
            private set => this.failureMessage = value;
        }

        public TableImportScope(ModelHelperAddInManager manager, IDravoTra project, IModel model, ITable[] tables, TableImportReason reason)
        {
            this.manager = manager;
            this.project = project;
            this.model = model;
            this.tables = tables;
            this.reason = reason;
            // The reason is pushed before any handler runs, so handlers already see it on the
            // stack.
            this.manager.importReasons.Push(this.reason);
            ImportCancelArgs args = new ImportCancelArgs();
            args.SetCancelled(false);
            args.SetErrorMessage((string) null);
            args.SetErrorTitle((string) null);
            args.SetErrorDetails(ResourceStrings.vi());
            // With a null or empty table array, no handler is invoked, so the import can never be
            // cancelled.
            if ((this.tables?.Length ?? 0) > 0)
                this.manager.tablesImporting?.Invoke(this.project, this.model, this.tables, this.reason, args);
            if (args.IsCancelled())
            {
                switch (args.Environment())
                {
                    case InteractiveEnvironment:
                        this.manager.importCancelled?.Invoke(args);
                        break;
                    case ServerEnvironment:
                        // The exception leaves the constructor after the reason has already been
                        // pushed.
                        throw new DorvetecModelHelperCancellationException(args.ErrorTitle(), args.ErrorDetails(), args.ErrorMessage());
                }
                this.SetCompleted(true);
            }
        }

        /// <summary>
        /// The scope counts as finished once this is called, so Dispose raises no tablesImported
        /// event. The message is kept in FailureMessage for the caller.
        /// </summary>
        public void CompleteWithError(string message)
        {
            this.SetCompleted(true);
            this.FailureMessage = message;
        }

        public void Dispose()
        {
            if (this.IsCompleted())
                return;
            if ((this.tables?.Length ?? 0) > 0)
                this.manager.tablesImported?.Invoke(this.project, this.model, this.tables, this.reason);
            this.manager.importReasons.Pop();
        }
    }

    /// <summary>
    /// Does the same job as TableImportScope for a single table, using tableImporting and
    /// tableImported. Unlike TableImportScope, it raises its event even when the table is null, and
    /// it does not touch importReasons.
    /// </summary>
    public class ElementImportScope : IDisposable
    {
        private readonly ModelHelperAddInManager manager;
        private readonly IDravoTra project;
        private readonly IModel model;
        private readonly ITable table;
        private readonly TableImportReason reason;
        private bool completed;
        private string failureMessage;

        public bool IsCompleted() => this.completed;

        private void SetCompleted(bool value) => this.completed = value;

        public string FailureMessage
        {
            get => this.failureMessage;
            private set => this.failureMessage = value;
        }

        public ElementImportScope(ModelHelperAddInManager manager, IDravoTra project, IModel model, ITable table, TableImportReason reason)
        {
            this.manager = manager;
            this.project = project;
            this.model = model;
            this.table = table;
            this.reason = reason;
            ImportCancelArgs args = new ImportCancelArgs();
            args.SetCancelled(false);
            args.SetErrorMessage((string) null);
            args.SetErrorTitle((string) null);
            args.SetErrorDetails(ResourceStrings.vI());
            this.manager.tableImporting?.Invoke(this.project, this.model, this.table, this.reason, args);
            if (!args.IsCancelled())
                return;
            switch (args.Environment())
            {
                case InteractiveEnvironment:
                    this.manager.importCancelled?.Invoke(args);
                    break;
                case ServerEnvironment:
                    throw new DorvetecModelHelperCancellationException(args.ErrorTitle(), args.ErrorDetails(), args.ErrorMessage());
            }
            this.SetCompleted(true);
        }

        internal void CompleteWithError(string message)
        {
            this.SetCompleted(true);
            this.FailureMessage = message;
        }

        public void Dispose()
        {
            if (this.IsCompleted())
                return;
            this.manager.tableImported?.Invoke(this.project, this.model, this.table, this.reason);
        }
    }

    /// <summary>
    /// A live entry holds the instance, its context and the creating scope. A placeholder holds
    /// only the name and the enabled flag read from XML.
    /// </summary>
    private struct AddInInstance
    {
        private readonly string name;
        private readonly IDisposable instance;
        private readonly ModelHelperContext context;
        private readonly IDisposable scope;
        private readonly bool enabled;

        public AddInInstance(string name, IDisposable instance, ModelHelperContext context, IDisposable scope, bool enabled)
        {
            this.name = name;
            this.instance = instance;
            this.context = context;
            this.scope = scope;
            this.enabled = enabled;
        }

        public readonly string InstanceName() => this.name;

        public readonly IDisposable Instance() => this.instance;

        public readonly ModelHelperContext Context() => this.context;

        public readonly IDisposable InstanceScope() => this.scope;

        public readonly bool IsEnabled() => this.enabled;

        /// <summary>
        /// A missing name becomes "[Unknown]", which is what StartAddIns then shows in its warning.
        /// </summary>
        public static AddInInstance CreatePlaceholder(string name, bool enabled) => new AddInInstance(name ?? "[Unknown]", (IDisposable) null, (ModelHelperContext) null, (IDisposable) null, enabled);

        /// <summary>
        /// Only placeholders that were saved as enabled qualify. A placeholder saved as disabled is
        /// never started, but WriteXml still saves it.
        /// </summary>
        public bool IsPlaceholder() => this.Instance() == null && this.IsEnabled();
    }

    /// <summary>
    /// These values are returned by TryEnable. StartAddIns reacts only to NoHelper, and
    /// EnableForModel ignores the result.
    /// </summary>
    private enum AddInLoadResult
    {
        AlreadyEnabled,
        NoHelper,
        EnvironmentMismatch,
        NoDataCache,
        Enabled,
        Failed,
    }
}
