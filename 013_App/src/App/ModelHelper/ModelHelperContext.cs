/*
 * Bridges host notifications to an add-in's public events, with every forward gated by the
 * manager's license check. The constructor registers eight private handlers with the manager. Each
 * handler copies its arguments into a small private args object and raises the matching public
 * event. For the plan-run-starting and table-importing steps, a subscriber's cancellation is
 * copied back into the manager's cancel args. Dispose must run to detach the handlers. Until then,
 * the manager keeps calling into this instance, and through it, into the add-in's subscribers.
 */
using System;
using System.Collections.Generic;
using AgentStatistics;
using App.Definitions;
using App.Model;
using GalteZa;
using GalteZa.Extensions;

namespace App.ModelHelper {
  /// <summary>
  /// Per-add-in context object. It is created with a manager, the add-in, its property store and
  /// its environment, and it stays subscribed to that manager until disposed.
  /// </summary>
  internal class ModelHelperContext : IModelHelperContext, IDisposable {
    private readonly ModelHelperAddInManager addInManager;
    private readonly IModelHelperAddIn addIn;
    private readonly ModelAddInEnvironment environment;
    private readonly PropertyValueStore propertyValueStore;
    /// <summary>
    /// Property values for the model's parent element. They are looked up once in the constructor
    /// and served unchanged afterwards.
    /// </summary>
    private readonly INamedDorvetecCollection<IAddInPropertyValue> propertyValues;
    private readonly IFileServices fileServices;

    public event ModelSavedDelegate ModelSaved;
    public event ModelPublishedDelegate ModelPublished;
    public event ModelPlanRunStartingDelegate ModelPlanRunStarting;
    public event ModelPlanRunEndedDelegate ModelPlanRunEnded;
    public event ModelTablesImportingDelegate ModelTablesImporting;
    public event ModelTableImportingDelegate ModelTableImporting;
    public event ModelTableImportedDelegate ModelTableImported;
    public event ModelTablesImportedDelegate ModelTablesImported;

    /// <summary>
    /// The manager's GetContext() is dereferenced directly here, so it must return a model, and
    /// that model's ParentElement must be an ObjectInstance; otherwise the constructor throws.
    /// </summary>
    public ModelHelperContext(ModelHelperAddInManager aa, IModelHelperAddIn ab, PropertyValueStore ac, ModelAddInEnvironment ad) {
      addInManager = aa;
      addIn = ab;
      propertyValueStore = ac;
      propertyValues = ac.GetCollection((ObjectInstance)aa.GetContext().ParentElement);
      environment = ad;
      // File services are bound to the model context taken at construction; the three other
      // constructor arguments are passed as null.
      fileServices = new EditorContext(aa.GetContext(), null, null, null);

      // Each cast selects a different AddBeforeEnableHandler overload by delegate signature, so
      // the cast type decides which host notification reaches which handler.
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, string>)this.OnSaved);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel>)this.OnPublished);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, ModelHelperAddInManager.ImportCancelArgs>)this.OnPlanRunStarting);
      // The plan-run-ended handler is the one attached through AddModelClosedHandler rather than
      // AddBeforeEnableHandler.
      addInManager.AddModelClosedHandler((Action<IDravoTra, IModel>)this.OnPlanRunEnded);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, ITable[], TableImportReason, ModelHelperAddInManager.ImportCancelArgs>)this.OnTablesImporting);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, ITable, TableImportReason, ModelHelperAddInManager.ImportCancelArgs>)this.OnTableImporting);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, ITable, TableImportReason>)this.OnTableImported);
      addInManager.AddBeforeEnableHandler((Action<IDravoTra, IModel, ITable[], TableImportReason>)this.OnTablesImported);
    }

    /// <summary>
    /// If the add-in is unlicensed, nothing is raised. Copying the event into a local before the
    /// null check keeps the invoke from failing if the last subscriber detaches in between.
    /// </summary>
    private void OnSaved(IDravoTra aa, IModel ab, string ac) {
      if (!addInManager.IsLicensed())
        return;
      SavedArgs ad1 = new SavedArgs();
      ad1.Project = aa;
      ad1.Model = ab;
      ad1.ProjectFileName = ac;
      ModelSavedDelegate d = ModelSaved;
      if (d == null)
        return;
      d((IModelSavedArgs)ad1);
    }

    private void OnPublished(IDravoTra aa, IModel ab) {
      if (!addInManager.IsLicensed())
        return;
      PublishedArgs ad1 = new PublishedArgs();
      ad1.Project = aa;
      ad1.Model = ab;
      ModelPublishedDelegate d = ModelPublished;
      if (d == null)
        return;
      d((IModelPublishedArgs)ad1);
    }

    /// <summary>
    /// Cancellable step: subscribers run first, and only then is Cancelled read. Because it
    /// defaults to false, the host is stopped only if some subscriber set it to true.
    /// </summary>
    private void OnPlanRunStarting(IDravoTra aa, IModel ab, ModelHelperAddInManager.ImportCancelArgs ac) {
      if (!addInManager.IsLicensed())
        return;
      PlanRunStartingArgs ad1 = new PlanRunStartingArgs();
      ad1.Project = aa;
      ad1.Model = ab;
      ModelPlanRunStartingDelegate d = ModelPlanRunStarting;
      if (d != null)
        d((IModelPlanRunStartingArgs)ad1);
      if (!ad1.Cancelled)
        return;
      // For example, if a subscriber sets Cancelled and a reason, the host's cancel args get
      // cancelled set to true, the reason as the error message, the add-in's Name as the title and
      // this context's environment. With no subscribers or an unlicensed add-in, the cancel args
      // stay untouched.
      ac.SetCancelled(true);
      ac.SetErrorMessage(ad1.CancellationReason);
      ac.SetErrorTitle(addIn.Name);
      ac.SetEnvironmentValue(environment);
    }

    private void OnPlanRunEnded(IDravoTra aa, IModel ab) {
      if (!addInManager.IsLicensed())
        return;
      PlanRunEndedArgs ad1 = new PlanRunEndedArgs();
      ad1.Project = aa;
      ad1.Model = ab;
      ModelPlanRunEndedDelegate d = ModelPlanRunEnded;
      if (d == null)
        return;
      d((IModelPlanRunEndedArgs)ad1);
    }

    /// <summary>
    /// Same cancel pattern as plan-run starting, but the whole batch of tables and the import
    /// reason are passed through to subscribers.
    /// </summary>
    private void OnTablesImporting(IDravoTra aa, IModel ab, ITable[] ac, TableImportReason ad, ModelHelperAddInManager.ImportCancelArgs ae) {
      if (!addInManager.IsLicensed())
        return;
      TablesImportingArgs af = new TablesImportingArgs();
      af.Project = aa;
      af.Model = ab;
      af.Tables = ac;
      af.ImportReason = ad;
      ModelTablesImportingDelegate d = ModelTablesImporting;
      if (d != null)
        d((IModelTablesImportingArgs)af);
      if (!af.Cancelled)
        return;
      ae.SetCancelled(true);
      ae.SetErrorMessage(af.CancellationReason);
      ae.SetErrorTitle(addIn.Name);
      ae.SetEnvironmentValue(environment);
    }

    /// <summary>
    /// Per-table variant of the cancel pattern. A cancellation here fills in the same four fields
    /// on the host's cancel args.
    /// </summary>
    private void OnTableImporting(IDravoTra aa, IModel ab, ITable ac, TableImportReason ad, ModelHelperAddInManager.ImportCancelArgs ae) {
      if (!addInManager.IsLicensed())
        return;
      TableImportingArgs af = new TableImportingArgs();
      af.Project = aa;
      af.Model = ab;
      af.Table = ac;
      af.ImportReason = ad;
      ModelTableImportingDelegate d = ModelTableImporting;
      if (d != null)
        d((IModelTableImportingArgs)af);
      if (!af.Cancelled)
        return;
      ae.SetCancelled(true);
      ae.SetErrorMessage(af.CancellationReason);
      ae.SetErrorTitle(addIn.Name);
      ae.SetEnvironmentValue(environment);
    }

    /// <summary>
    /// Notification only: no cancel args reach this handler, so subscribers cannot stop anything
    /// here.
    /// </summary>
    private void OnTableImported(IDravoTra aa, IModel ab, ITable ac, TableImportReason ad) {
      if (!addInManager.IsLicensed())
        return;
      TableImportedArgs ae1 = new TableImportedArgs();
      ae1.Project = aa;
      ae1.Model = ab;
      ae1.Table = ac;
      ae1.ImportReason = ad;
      ModelTableImportedDelegate d = ModelTableImported;
      if (d == null)
        return;
      d((IModelTableImportedArgs)ae1);
    }

    private void OnTablesImported(IDravoTra aa, IModel ab, ITable[] ac, TableImportReason ad) {
      if (!addInManager.IsLicensed())
        return;
      TablesImportedArgs ae1 = new TablesImportedArgs();
      ae1.Project = aa;
      ae1.Model = ab;
      ae1.Tables = ac;
      ae1.ImportReason = ad;
      ModelTablesImportedDelegate d = ModelTablesImported;
      if (d == null)
        return;
      d((IModelTablesImportedArgs)ae1);
    }

    /// <summary>
    /// Returns the store given at construction, not the per-element collection taken from it.
    /// </summary>
    internal PropertyValueStore Context() => propertyValueStore;

    internal INamedDorvetecCollection<IAddInPropertyValue> ReadPropertyValues() => propertyValues;

    /// <summary>
    /// The null-conditional chain yields null instead of throwing when the context, GoR or HWG is
    /// missing, so callers must handle a null project.
    /// </summary>
    public IDravoTra Project => addInManager.GetContext()?.GoR?.HWG;

    public IModel Model => addInManager.GetContext();

    /// <summary>
    /// Re-read from the current context on every access rather than cached, and null when any link
    /// in the chain is absent.
    /// </summary>
    public string ProjectFileName => addInManager.GetContext()?.GoR?.HWG?.HWl;

    /// <summary>
    /// Exposes the collection read at construction only as an enumerable, so callers see the values
    /// but get no access to the collection's own members.
    /// </summary>
    public IEnumerable<IAddInPropertyValue> PropertyValues => this.ReadPropertyValues();

    public ModelAddInEnvironment AddInEnvironment => environment;

    public IFileServices FileServices => fileServices;

    /// <summary>
    /// Removes handlers in the same order and with the same delegate types as the constructor, so
    /// each call reaches the overload that registered it. AddModelClosedHandler is paired with
    /// RemoveModelClosedHandler.
    /// </summary>
    public void Dispose()
    {
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, string>(this.OnSaved));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel>(this.OnPublished));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, ModelHelperAddInManager.ImportCancelArgs>(this.OnPlanRunStarting));
        addInManager.RemoveModelClosedHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel>(this.OnPlanRunEnded));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, GalteZa.ITable[], GalteZa.Extensions.TableImportReason, ModelHelperAddInManager.ImportCancelArgs>(this.OnTablesImporting));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, GalteZa.ITable, GalteZa.Extensions.TableImportReason, ModelHelperAddInManager.ImportCancelArgs>(this.OnTableImporting));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, GalteZa.ITable, GalteZa.Extensions.TableImportReason>(this.OnTableImported));
        addInManager.RemoveBeforeEnableHandler(new System.Action<GalteZa.IDravoTra, GalteZa.IModel, GalteZa.ITable[], GalteZa.Extensions.TableImportReason>(this.OnTablesImported));
    }

    /// <summary>
    /// The args classes are plain settable property bags. Each one is filled by a single handler
    /// and handed out only through its interface.
    /// </summary>
    private class SavedArgs : IModelSavedArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public string ProjectFileName { get; set; }
    }

    private class PublishedArgs : IModelPublishedArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
    }

    /// <summary>
    /// Cancelled and CancellationReason are the only members a subscriber writes back; the handler
    /// reads them after the event returns.
    /// </summary>
    private class PlanRunStartingArgs : IModelPlanRunStartingArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public bool Cancelled { get; set; }
      public string CancellationReason { get; set; }
    }

    private class PlanRunEndedArgs : IModelPlanRunEndedArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
    }

    /// <summary>
    /// Tables holds the same array passed in by the manager, so subscribers see the exact batch
    /// being imported.
    /// </summary>
    private class TablesImportingArgs : IModelTablesImportingArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public ITable[] Tables { get; set; }
      public TableImportReason ImportReason { get; set; }
      public bool Cancelled { get; set; }
      public string CancellationReason { get; set; }
    }

    private class TableImportingArgs : IModelTableImportingArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public ITable Table { get; set; }
      public TableImportReason ImportReason { get; set; }
      public bool Cancelled { get; set; }
      public string CancellationReason { get; set; }
    }

    private class TableImportedArgs : IModelTableImportedArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public ITable Table { get; set; }
      public TableImportReason ImportReason { get; set; }
    }

    /// <summary>
    /// Completion counterpart of TablesImportingArgs, without cancel members, because the import
    /// has already happened.
    /// </summary>
    private class TablesImportedArgs : IModelTablesImportedArgs
    {
      public IDravoTra Project { get; set; }
      public IModel Model { get; set; }
      public ITable[] Tables { get; set; }
      public TableImportReason ImportReason { get; set; }
    }
  }
}
