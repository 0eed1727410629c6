/*
 * Defines what a replication node sends back: its version, progress snapshots, and a final result.
 * The result holds response values, input parameter values, IDs for fetching the result streams
 * and a list of written files. All members are DataMember fields serialized by name.
 */
using System.Runtime.Serialization;

namespace FenleVio;

[DataContract]
public class ReplicationRunnerVersion
{
	[DataMember]
	public int Major;
	[DataMember]
	public int Minor;
	[DataMember]
	public int Build;
	[DataMember]
	public int Revision;
}

[DataContract]
public class RunReplicationResponseResult
{
	[DataMember]
	public string Name;
	[DataMember]
	public string DisplayName;
	/// <summary>
	/// Each response carries both a number and an Error string, so a failed response still has a
	/// Value field.
	/// </summary>
	[DataMember]
	public double Value;
	[DataMember]
	public string Error;
}

[DataContract]
public class RunReplicationInputParameterResult
{
	[DataMember]
	public string Name;
	[DataMember]
	public double Value;
}

[DataContract]
public class RunReplicationResult
{
	[DataMember]
	public string RequestID;
	[DataMember]
	public RunReplicationResponseResult[] Responses;
	[DataMember]
	public RunReplicationInputParameterResult[] InputParameters;
	[DataMember]
	public double EndSimulationTime;
	[DataMember]
	public string StatisticsID;
	[DataMember]
	public string PlanResultsID;
	[DataMember]
	public string TableTargetResultsID;
	[DataMember]
	public string StatisticsRepositoryAddress;
	[DataMember]
	public int InputParameterSamplesIndex;
	[DataMember]
	public RunReplicationWrittenFiles[] WrittenFiles;
}

[DataContract]
public class RunReplicationStatus
{
	[DataMember]
	public string RequestID;
	[DataMember]
	public double TimeNow;
	[DataMember]
	public double EndTime;
	[DataMember]
	public bool IsInitializing;
	[DataMember]
	public int NumberEntitiesInSystem;
}

[DataContract]
public enum OperationResult
{
	[EnumMember]
	Succeeded = 1,
	[EnumMember]
	Failed,
	[EnumMember]
	Cancelled,
}
