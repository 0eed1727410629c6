/*
 * Request-reply WCF service that returns statistics, plan results or table-target results as a
 * stream, each looked up by the string ID in its request message.
 */
using System.ServiceModel;

namespace FenleVio;

[ServiceContract]
public interface IStatisticsRepository
{
	[OperationContract]
	RecieveStatisticsMessage OpenStatisticsStream(GetStatisticsMessage getmessage);
	[OperationContract]
	RecievePlanResultsMessage OpenPlanResultsStream(GetPlanResultsMessage getmessage);
	[OperationContract]
	RecieveTableTargetResultsMessage OpenTableTargetResultsStream(GetTableTargetResultsMessage getmessage);
}
