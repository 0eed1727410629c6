/*
 * Defines a duplex WCF contract between a caller and a node that runs replications: the caller
 * invokes the node's operations, and the node reports back through the callback contract on the
 * same channel. Starting and cancelling a run are one-way, so the caller gets neither a reply nor
 * a fault from them. Receipt, progress, warnings, failures, cancellation and the final result all
 * come back as one-way callbacks that name the request by a string ID. The remaining node
 * operations are request-reply calls that the caller waits on.
 */
using System.ServiceModel;

namespace FenleVio;

[ServiceContract(CallbackContract = typeof(IExternalReplicationRunnerNodeClient))]
public interface IExternalReplicationRunnerNode
{
	/// <summary>
	/// Returns as soon as the message is sent, so whether the run started can only be learned later
	/// through the callback contract.
	/// </summary>
	[OperationContract(IsOneWay = true)]
	void RunReplication(RunReplicationRequest request);
	[OperationContract(IsOneWay = true)]
	void CancelReplication(RunReplicationRequest runReplicationRequest);
	[OperationContract]
	int NumberOfSimultaneousReplications();
	[OperationContract]
	bool IsStillAlive();
	[OperationContract]
	ReplicationRunnerVersion GetVersion();
	[OperationContract]
	void NotifyFinished();
}

public interface IExternalReplicationRunnerNodeClient
{
	[OperationContract(IsOneWay = true)]
	void ReplicationReceived(string reqID);
	[OperationContract(IsOneWay = true)]
	void ReplicationRunning(string reqID);
	[OperationContract(IsOneWay = true)]
	void ReplicationStatus(RunReplicationStatus status);
	[OperationContract(IsOneWay = true)]
	void ReplicationWarning(string reqID, string warningMessage);
	[OperationContract(IsOneWay = true)]
	void ReplicationFailed(string reqID, string exceptionMessage);
	[OperationContract(IsOneWay = true)]
	void ReplicationCancelled(string reqID);
	[OperationContract(IsOneWay = true)]
	void ReplicationEnded(RunReplicationResult result);
	[OperationContract(IsOneWay = true)]
	void InitiateModelRequest(string filename,string fileNameID,string projectPath,string directoryID,string modelRepositoryUri);
	[OperationContract(IsOneWay = true)]
	void InitiateFileRequest(string filename, string fileNameID, string projectPath, string directoryID, string modelRepositoryUri);
	[OperationContract(IsOneWay = true)]
	void DataImportStarted(string reqID, string itemName);
	[OperationContract(IsOneWay = true)]
	void DataImportCompleted(string reqID, string itemName, OperationResult result);
	[OperationContract(IsOneWay = true)]
	void DataExportStarted(string reqID, string itemName);
	[OperationContract(IsOneWay = true)]
	void DataExportCompleted(string reqID, string itemName, OperationResult result);
	[OperationContract(IsOneWay = true)]
	void OutputWindowExportMessage(string reqID, string message);

}
