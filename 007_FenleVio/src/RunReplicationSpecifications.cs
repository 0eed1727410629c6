/*
 * Defines WCF message contracts for streaming files and result data, plus a data contract that
 * maps an original file name to the name it was written under. In each stream message the
 * identifying values are headers and the Stream is the only body member, which WCF requires for a
 * message to be streamed. The Get messages carry a single string ID in the body.
 */
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace FenleVio;

[MessageContract]
public class SendModelMessage
{
	[MessageHeader]
	public string FileName;
	[MessageHeader]
	public string FileNameID;
	[MessageHeader]
	public string ProjectPath;
	[MessageHeader]
	public string DirectoryID;
	[MessageBodyMember]
	public Stream FileByteStream;
}

[MessageContract]
public class SendFileMessage
{
	[MessageHeader]
	public string FileName;
	[MessageHeader]
	public string FileNameID;
	[MessageHeader]
	public string ProjectPath;
	[MessageHeader]
	public string DirectoryID;
	[MessageBodyMember]
	public Stream FileByteStream;
}

[MessageContract]
public class RecieveStatisticsMessage
{
	/// <summary>
	/// The length travels as a header beside the body stream, since a stream received over the wire
	/// may not report its own length.
	/// </summary>
	[MessageHeader]
	public long StreamLength;
	[MessageBodyMember]
	public Stream StatisticsStream;
}

[MessageContract]
public class GetStatisticsMessage
{
	[MessageBodyMember]
	public string StatisticsID;
}

[MessageContract]
public class RecievePlanResultsMessage
{
	[MessageHeader]
	public long StreamLength;
	[MessageBodyMember]
	public Stream PlanResultsStream;
}

[MessageContract]
public class GetPlanResultsMessage
{
	[MessageBodyMember]
	public string PlanResultsID;
}

[MessageContract]
public class RecieveTableTargetResultsMessage
{
	[MessageHeader]
	public long StreamLength;
	[MessageBodyMember]
	public Stream TableTargetResultsStream;
}

[MessageContract]
public class GetTableTargetResultsMessage
{
	[MessageBodyMember]
	public string TableTargetResultsID;
}

[DataContract]
public class RunReplicationWrittenFiles
{
	[DataMember]
	public string OriginalFileName;
	[DataMember]
	public string WrittenFileName;
}
