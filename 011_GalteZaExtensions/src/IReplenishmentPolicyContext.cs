using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The inventory a replenishment policy is checked for; the buffer zone sizes and the qualified spike demand can be set back.
	/// </summary>
	public interface IReplenishmentPolicyContext : IExecutionContext
	{
		double CurrentInventoryPosition { get; }
		double CurrentNetFlowPosition { get; }
		double CurrentQualifiedSpikeDemand { get; set; }
		double CurrentRedZoneSize { get; set; }
		double CurrentYellowZoneSize { get; set; }
		double CurrentGreenZoneSize { get; set; }
	}
}
