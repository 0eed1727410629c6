/*
 * Reuses NodeRidePickupVisit objects through a singly linked free list threaded through their
 * NextPooled links. Get pops an instance or creates one, then initializes it. Release resets an
 * instance and pushes it back.
 */
using App.Model;
namespace App.Bindings
{
	class RidePickupVisitPool
	{
		private  NodeRidePickupVisit firstFree;

		public  NodeRidePickupVisit Get(App.Tokens.TokenRunSpace token, Dorvetec.DorvetecEnums.TransferTokenWaitAction waitAction, App.Containers.TravelingEntity entity, VisitTarget target, App.Storage.ExpressionProperty condition, Dorvetec.DorvetecEnums.ReservationMethod method)
		{
			NodeRidePickupVisit instance;
			if (this.firstFree == null)
			{
				instance = new NodeRidePickupVisit();
			}
			else
			{
				instance = this.firstFree;
				this.firstFree = instance.NextPooled;
				// Unlinks the popped instance so it holds no chain to the remaining free items.
				instance.NextPooled = null;
			}
			instance.Initialize(token, waitAction, entity, target, condition, method);
			return instance;
		}

		public  void Release(NodeRidePickupVisit visit)
		{
			// Reset clears every field, including the pool link, before the instance is pushed
			// onto the list head.
			visit.Reset();
			visit.NextPooled = this.firstFree;
			this.firstFree = visit;
		}
	}
}
