/*
 * Keeps a free list of LinkTraversal objects chained through their own next pointer. Acquire pops
 * a recycled object or allocates a new one, then initializes it. Release resets an object and
 * pushes it back.
 */
using App.Containers;
using App.Tokens;
using ValueProviders;


namespace App.Expressions2
{
	class LinkTraversalPool
	{
		private LinkTraversal Recycled;

		public LinkTraversalPool()
		{
		}

		public LinkTraversal Acquire(TokenRunSpace runSpace, TravelingEntity linkRunSpace, LinkRuntime link)
		{
			LinkTraversal link_transition_details;
			if (Recycled == null)
			{
				link_transition_details = new LinkTraversal();
			}
			else
			{
				link_transition_details = Recycled;
				Recycled = link_transition_details.GetNext();
				// Unlinking matters because Initialize leaves the next pointer alone.
				link_transition_details.SetNext(null);
			}
			link_transition_details.Initialize(runSpace, linkRunSpace, link);
			return link_transition_details;
		}
		public void Release(LinkTraversal link_transition_details)
		{
			link_transition_details.Reset();
			link_transition_details.SetNext(Recycled);
			Recycled = link_transition_details;
		}
	}

}
