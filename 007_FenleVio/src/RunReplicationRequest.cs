/*
 * Defines the data-contract request sent to a replication node. A RunReplicationRequest carries
 * the file, project and scenario identity, run timing, statistics settings and output flags, along
 * with arrays of the small helper types declared above it. Every serialized member is a public
 * field marked DataMember, so the field name is also its name on the wire. Renaming a field
 * therefore breaks compatibility with peers built from the old contract.
 */
using System.Runtime.Serialization;

namespace FenleVio;

[DataContract]
public class RunReplicationRequestControl
{
	[DataMember]
	public string Name;
	[DataMember]
	public string Value;
}

[DataContract]
public class RunReplicationResponseRequest
{
	[DataMember]
	public string Name;
	[DataMember]
	public string Expression;
	[DataMember]
	public string DisplayName;
}

[DataContract]
public class RunReplicationRequestInputParameterSamples
{
	[DataMember]
	public string Name;
	[DataMember]
	public double[] Samples;
}

[DataContract]
public class RunReplicationSupportFile
{
	[DataMember]
	public string SupportFilePath;
}

/// <summary>
/// Plain integer constants, not a data contract; RunReplicationRequestTableData declares no field
/// that holds them.
/// </summary>
public static class RunReplicationRequestTableDataType
{
	public const int DEFAULT = 0;
	public const int CALLBACK = 1;
}

[DataContract]
public class RunReplicationRequestTableData
{
	[DataMember]
	public string TableName;
	[DataMember]
	public string DataFileName;
	/// <summary>
	/// The serialized name is exactly DateFileNameID, unlike DataFileName above.
	/// </summary>
	[DataMember]
	public string DateFileNameID;
	[DataMember]
	public string AdditionalErrorInfo;
}

[DataContract]
public class RunReplicationActiveTableExportBinding
{
	[DataMember]
	public string TableName;
	[DataMember]
	public string ExportBindingName;
}

[DataContract]
public class RunReplicationActiveExportDataConnectorConfiguration
{
	[DataMember]
	public string ExportDataConnectorName;
	[DataMember]
	public string ConfigurationName;
}

[DataContract]
public class RunReplicationRequest
{
	[DataMember]
	public string ID;
	[DataMember]
	public string FileName;
	[DataMember]
	public string FileNameID;
	[DataMember]
	public string ProjectPath;
	[DataMember]
	public string ProjectName;
	[DataMember]
	public string ModelName;
	[DataMember]
	public string ExperimentName;
	[DataMember]
	public string ScenarioName;
	[DataMember]
	public int ReplicationNumber;
	[DataMember]
	public int ReplicationsRequired;
	[DataMember]
	public System.Guid ResultSetId;
	[DataMember]
	public System.DateTime ResultSetTimeStampUtc;
	[DataMember]
	public RunReplicationRequestControl[] Controls;
	[DataMember]
	public RunReplicationRequestTableData[] TableData;
	[DataMember]
	public RunReplicationSupportFile[] SupportFiles;
	[DataMember]
	public RunReplicationResponseRequest[] Responses;
	/// <summary>
	/// InputParameterSamplesIndex is a separate integer, and RunReplicationResult has a field of
	/// the same name, so a result can be matched to the index that was sent.
	/// </summary>
	[DataMember]
	public RunReplicationRequestInputParameterSamples[] InputParameterSamples;
	[DataMember]
	public int InputParameterSamplesIndex;
	/// <summary>
	/// The start is an absolute DateTime, while the time fields that follow are doubles in hours;
	/// for example, a WarmupTimeInHours of 0.5 is thirty minutes.
	/// </summary>
	[DataMember]
	public System.DateTime StartingTime;
	[DataMember]
	public double EndingTimeHours;
	[DataMember]
	public double WarmupTimeInHours;
	[DataMember]
	public double UpdateIntervalInHours;
	[DataMember]
	public double ConfidenceInterval;
	[DataMember]
	public int UpperPercentile;
	[DataMember]
	public int LowerPercentile;
	[DataMember]
	public bool SendWarnings;
	/// <summary>
	/// RunReplicationResult has StatisticsID, PlanResultsID and TableTargetResultsID strings, and
	/// the IStatisticsRepository request messages take string IDs with those same names.
	/// </summary>
	[DataMember]
	public bool GenerateStandardData;
	[DataMember]
	public bool GeneratePlanData;
	[DataMember]
	public bool GenerateTableTargetData;
	[DataMember]
	public bool AllowExportAtEndOfReplicationForRiskAnalysis;
	[DataMember]
	public bool DisableRandomness;
	[DataMember]
	public RunReplicationActiveTableExportBinding[] ActiveTableExportBindings;
	[DataMember]
	public RunReplicationActiveExportDataConnectorConfiguration[] ActiveExportDataConnectorConfigurations;
	[DataMember]
	public string ExportScriptDataFolder;
}
