/*
 * Defines an auditable command carrying an experiment run's status, messages, stage details,
 * replication and scenario counts, and optional uploaded table data. Executing it requires
 * StartExperimentRun. ExternalInputInfo pairs an input id with an input file id.
 */
using BrideLin.DTO;
using System.IO;

namespace BrideLin.Commands;

public class ExternalInputInfo
{
    public int InputId { get; set; }
    public int InputFileId { get; set; }
};

[Auditable(true, true)]
public class UpdateExperimentRun : ICommand
{
    public int ExperimentRunId { get; set; }
    public string UniqueID { get; set; }
    public ExperimentRunStatus? StatusCode { get; set; }
    public string StatusMessage { get; set; }
    public string WarningMessage { get; set; }
    public RunStageDetails RunStageDetails { get; set; }
    public int CompletedReplications { get; set;}
    public int TotalReplications { get; set; }
    public int ScenarioCount { get; set; }
    public NamedStream[] ExternalInputTablesRowData { get; set; } //Use null to not update it

    public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
    public string CommandDescription => "Update an existing experiment run";
}

/// <summary>
/// Pairs a name with an open Stream so several table uploads can travel in one command.
/// </summary>
public class NamedStream
{
    public string Name { get; set; }
    public Stream Stream { get; set; }
}
