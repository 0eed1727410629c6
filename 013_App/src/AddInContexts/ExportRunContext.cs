using System;
using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using App.Experimentation;
using App.Facility;
using App.Inventory;
using WeltaNor;

namespace AddInContexts;

/// <summary>
/// The scripts of one run: a simulation run, or an import, export or data script started from the
/// editor. Each import, export or step script is compiled once, in the run's own script host, the
/// first time the run asks for it; its id is kept until the run is disposed.
/// </summary>
internal class ExportRunContext : IDisposable
{
    private readonly FacilityModel model;

    private readonly Dictionary<IScriptedObject, ExportRunState> states = new Dictionary<IScriptedObject, ExportRunState>();

    private IScriptRunner scriptRunner;

    private ScriptHostProcess scriptHost;

    private bool disposed;

    public ExportRunContext(ExperimentRunner.RunMode runMode, FacilityModel model)
    {
        this.model = model;
    }

    public ExportRunContext(SimulationRun run, FacilityModel model)
    {
        this.model = model;
    }

    /// <summary>
    /// Starts the run's script host when the model has a script the run uses (an import script run
    /// with every run, or a scripted step a process uses, as ExperimentRunner.HasPendingItems finds
    /// them). A simulation run calls this while it is built, so a host that cannot start stops the
    /// run before it begins.
    /// </summary>
    public void StartScriptHostIfUsed()
    {
        if (model.GetImportScripts().Any<ImportScriptItem>(item => item.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Always)
            || model.Eu().Any(step => step.ParentObjDef != null && Enumerable.Any(step.ParentObjDef.Experiments2, process => process.Steps().Any(instance => (object)instance.definition == step))))
            GetScriptRunner();
    }

    /// <summary>
    /// The compiled state of a script for this run; the script is compiled on the first call. A
    /// script that fails to compile gets the id -1 and the error text.
    /// </summary>
    public ExportRunState GetRunState(IScriptedObject script)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(ExportRunContext));
        }
        if (!states.TryGetValue(script, out ExportRunState state))
        {
            state = Prepare(script);
            states.Add(script, state);
        }
        return state;
    }

    /// <summary>Compiles the script for this run ahead of its first use.</summary>
    public void SetScript(IScriptedObject script)
    {
        GetRunState(script);
    }

    private ExportRunState Prepare(IScriptedObject script)
    {
        IScriptRunner runner = GetScriptRunner();
        string path = ScriptFileNames.BuildFilePath(script, null);
        try
        {
            int id;
            if (script is ScriptedStep)
            {
                id = runner.PrepareStepScript(path);
            }
            else if (script is ImportScriptItem)
            {
                id = runner.PrepareImportScript(path);
            }
            else if (script is ExportScript)
            {
                id = runner.PrepareExportScript(path);
            }
            else
            {
                throw new InvalidOperationException($"Can't compile a script of type {script.GetType().Name}");
            }
            return new ExportRunState(runner, id, null);
        }
        catch (Exception ex)
        {
            return new ExportRunState(runner, -1, ex.Message);
        }
    }

    private IScriptRunner GetScriptRunner()
    {
        if (scriptRunner == null)
        {
            scriptRunner = model.GetScriptEnvironment().CreateValidatingScriptRunner(false, out scriptHost, false);
        }
        return scriptRunner;
    }

    /// <summary>
    /// Lets the script host drop every script compiled for this run, then closes the host.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        foreach (ExportRunState state in states.Values)
        {
            if (state.GetId() is int id && id != -1)
            {
                scriptRunner?.DoneWithScript(id);
            }
        }
        states.Clear();
        scriptHost?.Dispose();
        scriptHost = null;
        scriptRunner = null;
    }

    /// <summary>
    /// A script compiled for the run: the host that runs it, its id there (-1 when it did not
    /// compile) and the compile error, if any.
    /// </summary>
    internal class ExportRunState
    {
        private readonly IScriptRunner runner;

        private readonly int? id;

        public readonly string Error;

        public ExportRunState(IScriptRunner runner, int? id, string error)
        {
            this.runner = runner;
            this.id = id;
            Error = error;
        }

        /// <summary>The script host that runs the script.</summary>
        public IScriptRunner GetRunner() => runner;

        /// <summary>The script's id in the host; -1 when it did not compile.</summary>
        public int? GetId() => id;
    }
}
