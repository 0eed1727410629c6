/*
 * Wraps one replication run request together with the model, source object, caller state, host
 * handler and report callback, and exposes them through IReplicationInfo. Most members read
 * straight from the stored request. The model name, warning suppression and unit conversions come
 * from the model instead. ConfidenceLevel turns the request's numeric percentage into an enum
 * value. Nothing here writes to the request, so each read returns whatever the request object
 * holds at that moment.
 */
namespace AddInRegistry;

using App.Diagnostics;
using AddInLoader;
using App.Facility;
using AutoCompleteProviders;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using System;

internal class ReplicationContext : IReplicationInfo {
    /// <summary>
    /// Source of most values reported below; it is private, so callers reach it only through these
    /// accessors.
    /// </summary>
    private readonly FenleVio.RunReplicationRequest request;
    /// <summary>
    /// Checked for null only in IsWarningSuppressed and UnitConversions, which then return false
    /// and null.
    /// </summary>
    public readonly ExperimentRunner Model;
    public readonly AttachedObjectType Source;
    public readonly object State;
    public readonly ReplicationEventHandler Host;
    public readonly Action<SimulationRun, WarningEventArgs> OnReport;

    /// <summary>
    /// Stores every argument as given, with no null checks.
    /// </summary>
    public ReplicationContext(FenleVio.RunReplicationRequest request, ExperimentRunner model, AttachedObjectType source, object state, ReplicationEventHandler host, Action<SimulationRun, WarningEventArgs> onReport) {
        this.request = request;
        Model = model;
        Source = source;
        State = state;
        Host = host;
        OnReport = onReport;
    }

    public FenleVio.RunReplicationResponseRequest[] GetResponses() {
        return request.Responses;
    }

    public FenleVio.RunReplicationRequestInputParameterSamples[] GetInputParameterSamples() {
        return request.InputParameterSamples;
    }

    public int GetInputParameterSamplesIndex() {
        return request.InputParameterSamplesIndex;
    }

    public bool GetSendWarnings() {
        return request.SendWarnings;
    }

    public DateTime StartingTime {
        get {
            return request.StartingTime;
        }
    }

    public double EndingTimeHours {
        get {
            return request.EndingTimeHours;
        }
    }

    public double GetWarmupTimeInHours() {
        return request.WarmupTimeInHours;
    }

    public string ProjectName {
        get {
            return request.ProjectName;
        }
    }

    /// <summary>
    /// Reads the request's ProjectPath field.
    /// </summary>
    public string ProjectFolder {
        get {
            return request.ProjectPath;
        }
    }

    /// <summary>
    /// Taken from the model rather than from the request.
    /// </summary>
    public string ModelName {
        get {
            return Model.Name;
        }
    }

    public string ExperimentName {
        get {
            return request.ExperimentName;
        }
    }

    public string ScenarioName {
        get {
            return request.ScenarioName;
        }
    }

    public int ReplicationNumber {
        get {
            return request.ReplicationNumber;
        }
    }

    public int ReplicationsRequired {
        get {
            return request.ReplicationsRequired;
        }
    }

    public Guid ResultSetId {
        get {
            return request.ResultSetId;
        }
    }

    public DateTime ResultSetTimeStampUtc {
        get {
            return request.ResultSetTimeStampUtc;
        }
    }

    /// <summary>
    /// Matches the percentage by exact equality, so 95 gives Point95, while 0.95 or 97 fall through
    /// to None. Any value other than 90, 95, 98 or 99 also gives None.
    /// </summary>
    public DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel {
        get {
            if (request.ConfidenceInterval == 90d) {
                return DorvetecEnums.StatisticConfidenceIntervalType.Point90;
            }

            if (request.ConfidenceInterval == 95d) {
                return DorvetecEnums.StatisticConfidenceIntervalType.Point95;
            }

            if (request.ConfidenceInterval == 98d) {
                return DorvetecEnums.StatisticConfidenceIntervalType.Point98;
            }

            if (request.ConfidenceInterval == 99d) {
                return DorvetecEnums.StatisticConfidenceIntervalType.Point99;
            }

            return DorvetecEnums.StatisticConfidenceIntervalType.None;
        }
    }

    public int UpperPercentile {
        get {
            return request.UpperPercentile;
        }
    }

    public int LowerPercentile {
        get {
            return request.LowerPercentile;
        }
    }

    /// <summary>
    /// Without a model, no warning counts as suppressed. Otherwise a warning is suppressed when the
    /// model's ContainsItem reports it.
    /// </summary>
    public bool IsWarningSuppressed(RuntimeWarning warning) {
        if (Model == null) {
            return false;
        }

        return Model.ContainsItem(warning);
    }

    /// <summary>
    /// Same value as GetWarmupTimeInHours, offered as a property.
    /// </summary>
    public double WarmUpPeriod {
        get {
            return GetWarmupTimeInHours();
        }
    }

    public double UpdateIntervalHours {
        get {
            return request.UpdateIntervalInHours;
        }
    }

    public bool GetDisableRandomness() {
        return request.DisableRandomness;
    }

    public bool GetGenerateStandardData() {
        return request.GenerateStandardData;
    }

    public bool GetGeneratePlanData() {
        return request.GeneratePlanData;
    }

    public bool GetGenerateTableTargetData() {
        return request.GenerateTableTargetData;
    }

    public bool GetAllowExportAtEndOfReplicationForRiskAnalysis() {
        return request.AllowExportAtEndOfReplicationForRiskAnalysis;
    }

    /// <summary>
    /// Reads the request's ExportScriptDataFolder field.
    /// </summary>
    public string ExportScriptFolder {
        get {
            return request.ExportScriptDataFolder;
        }
    }

    /// <summary>
    /// Null when no model was supplied.
    /// </summary>
    public UnitConversionsSet UnitConversions {
        get {
            if (Model != null) {
                return Model.UnitConversions;
            }

            return null;
        }
    }
}
