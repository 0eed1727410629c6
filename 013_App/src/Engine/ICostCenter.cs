/*
 * A cost center with accumulated cost and a parent link, so cost centers chain upward.
 */
using App.Support;

namespace Engine
{
	interface ICostCenter
	{
		AccumulatedValue Cost { get; }
		ICostCenter ParentCostCenter { get; }
		void UpdateCostStateAndRate(double currentTime, double fixedCostRate);
		double GetEffectiveCostRate();
	}
}
