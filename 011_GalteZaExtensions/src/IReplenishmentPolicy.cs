namespace GalteZa.Extensions
{
	/// <summary>
	/// A replenishment policy, asked at each inventory review whether to order.
	/// </summary>
	public interface IReplenishmentPolicy
	{
		/// <summary>Returns true when an order is required, with its quantity.</summary>
		bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity);
	}
}
