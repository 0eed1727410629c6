/*
 * Column kinds numbered by declaration order; Property is 0 and the default.
 */
namespace BrideLin;
public enum TableColumnKindType
{
	Property, 
	State,
	PlanValue,
	PlanStatus,
	PlanLowerBound,
	PlanUpperBound,
	RiskAverage,
	RiskProbability
};
