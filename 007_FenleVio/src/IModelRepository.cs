/*
 * One-way WCF service that receives a model or another file as a streamed message.
 */
using System.ServiceModel;

namespace FenleVio;

[ServiceContract]
public interface IModelRepository
{
	[OperationContract(IsOneWay = true)]
	void SendModel(SendModelMessage message);
	[OperationContract(IsOneWay = true)]
	void SendFile(SendFileMessage message);
}
