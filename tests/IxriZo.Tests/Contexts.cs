using GalteZa;

namespace IxriZo.Tests;

// The App's side of a script run, as plain objects that the host reaches back into.

internal sealed class PropertyReaders(params (string Name, double Value)[] properties) : IPropertyReaders
{
    public IPropertyReader GetProperty(string Name) =>
        properties.Where(p => p.Name == Name).Select(p => new PropertyReader(p.Name, p.Value)).Single();

    public void Dispose()
    {
    }
}

internal sealed class PropertyReader(string name, double value) : IPropertyReader
{
    public string Name => name;

    public string GetStringValue(IExecutionContext context) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public double GetDoubleValue(IExecutionContext context) => value;
}

internal sealed class StepContext : IStepExecutionContext
{
    public double ReturnValue { get; set; }

    public IElementData AssociatedObject => throw new NotSupportedException();

    public void ProceedOut(ExitType exit) => throw new NotSupportedException();

    public IExecutionInformation ExecutionInformation => throw new NotSupportedException();

    public ICalendar Calendar => throw new NotSupportedException();

    public IRandom Random => throw new NotSupportedException();

    public IExecutionGlobalData ModelGlobalData => throw new NotSupportedException();

    public IExecutionContext WithCandidate(IIntelligentObjectRuntimeData objectRuntimeData) => throw new NotSupportedException();
}

internal sealed class ImportContext(string dataFolder, string? tableName) : IImportContext
{
    public string DataFolder => dataFolder;

    public string TableName => tableName!;
}

internal sealed class ExportContext(string dataFolder, string scenarioName, int replicationNumber, params string[] exportedDataSources) : IExportContext
{
    public string DataFolder => dataFolder;

    public string[] ExportedDataSources => exportedDataSources;

    public string ScenarioName => scenarioName;

    public int ReplicationNumber => replicationNumber;
}
