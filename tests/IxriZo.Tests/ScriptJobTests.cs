using DalroBex;
using GalteZa;
using Xunit;

namespace IxriZo.Tests;

/// <summary>
/// One script host over a named pipe, shared by the script jobs below.
/// </summary>
public sealed class PipeHost : IDisposable
{
    internal ScriptHost Host { get; } = ScriptHost.OverPipe();

    public void Dispose() => Host.Dispose();
}

public class ScriptJobTests(PipeHost pipeHost) : IClassFixture<PipeHost>
{
    private WeltaNor.IScriptRunner Runner => pipeHost.Host.Runner;

    private static string Script(string name) => Path.Combine(AppContext.BaseDirectory, "Scripts", name);

    private static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "ixrizo-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void A_step_script_reads_a_property_sets_the_return_value_and_picks_the_exit()
    {
        var id = Runner.PrepareStepScript(Script("step.py"));
        var context = new StepContext();

        var result = Runner.RunStepScript(id, new PropertyReaders(("Capacity", 1.0), ("Rate", 2.5)), context);
        Runner.DoneWithScript(id);

        Assert.Equal(ExitType.AlternateExit, result.Result);
        Assert.True(result.RequiresCallbackWrapper);
        Assert.Equal(5.0, context.ReturnValue);
    }

    [Fact]
    public void An_importer_script_imports_the_named_table_with_the_given_parameters()
    {
        var folder = NewFolder();
        var id = Runner.PrepareImportScript(Script("importer.py"));

        Runner.RunImportScript(id, new Dictionary<string, string> { ["Rows"] = "3", ["Step"] = "4" }, new ImportContext(folder, "Orders"));
        Runner.DoneWithScript(id);

        Assert.Equal(["Id,Quantity", "1,4", "2,8", "3,12"], File.ReadAllLines(Path.Combine(folder, "Orders.csv")));
        Assert.False(File.Exists(Path.Combine(folder, "tables.txt")));
    }

    [Fact]
    public void An_import_without_a_table_name_runs_the_all_tables_entry_point()
    {
        var folder = NewFolder();
        var id = Runner.PrepareImportScript(Script("importer.py"));

        Runner.RunImportScript(id, new Dictionary<string, string> { ["Tables"] = "Orders;Machines" }, new ImportContext(folder, null));
        Runner.DoneWithScript(id);

        Assert.Equal(["Machines", "Orders"], File.ReadAllLines(Path.Combine(folder, "tables.txt")));
    }

    [Fact]
    public void An_exporter_script_writes_the_exported_sources_of_the_scenario_and_replication()
    {
        var folder = NewFolder();
        var id = Runner.PrepareExportScript(Script("exporter.py"));

        Runner.RunExportScript(id, new Dictionary<string, string> { ["Header"] = "sources" }, new ExportContext(folder, "Base", 2, "Orders", "Machines"));
        Runner.DoneWithScript(id);

        Assert.Equal(["sources", "Orders", "Machines"], File.ReadAllLines(Path.Combine(folder, "Base_2.txt")));
    }

    [Fact]
    public void A_script_that_raises_sends_its_error_back_and_the_host_keeps_serving()
    {
        var id = Runner.PrepareStepScript(Script("raising_step.py"));

        var error = Assert.Throws<RemoteCallException>(() => Runner.RunStepScript(id, new PropertyReaders(), new StepContext()));
        Runner.DoneWithScript(id);

        Assert.Contains("the buffer has no room left", error.Message);
        Assert.Equal(Environment.Version.ToString(3), Runner.GetDotNetVersion());
    }

    [Fact]
    public void A_script_without_its_entry_point_is_refused_when_prepared()
    {
        var error = Assert.Throws<RemoteCallException>(() => Runner.PrepareExportScript(Script("importer.py")));

        Assert.Contains("must define a(n) Execute() function", error.Message);
    }
}
