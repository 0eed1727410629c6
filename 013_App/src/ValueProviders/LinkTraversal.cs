/*
 * Holds the state of one traveling entity crossing one link. Initialize records the run space, the
 * entity and the direction of travel. When responses are being created, it also starts a "Link
 * Availability" report record. Finish stops that record and hands the object back to the run space
 * context's pool, where Reset clears every field for reuse.
 */
using App.Collections;
using App.Containers;
using App.Facility;
using App.FunctionBases;
using App.Tokens;

namespace ValueProviders
{
	class LinkTraversal : ITokenContext
	{
		private TokenRunSpace runSpace;
		private TravelingEntity linkRunSpace;
		private Dorvetec.DorvetecEnums.TrafficDirection direction;
		private LinkTraversal _next;
		private ConstraintRecord dataCollector;

		public LinkTraversal()
		{
		}

		internal void Initialize(TokenRunSpace runSpace, TravelingEntity linkRunSpace, LinkRuntime link)
		{
			this.runSpace = runSpace;
			this.linkRunSpace = linkRunSpace;
			// The direction is Forward when the entity's outgoing node is the link's start node.
			// Any other outgoing node gives Reverse.
			this.direction = (linkRunSpace.OutgoingNode == link.StartNode()) ? Dorvetec.DorvetecEnums.TrafficDirection.Forward : Dorvetec.DorvetecEnums.TrafficDirection.Reverse;
			this.runSpace.GetEntity()?.DefineDimensions();
			if (this.runSpace.GetRunSpaceContext().ResponsesCreated())
			{
				// When the run space has no entity, the statistics index falls back to 0.
				this.dataCollector = this.runSpace.GetRunSpaceContext().StartReportData(this.linkRunSpace, this.runSpace.GetEntity()?.GetStatisticsIndex() ?? 0, "Link Availability", link.HierarchicalName, ((global::App.Elements.ElementRunSpace)link).GetHierarchicalDisplayName(), link.GetDisplayTitle());
			}
		}
		public TokenRunSpace GetLink() { return runSpace; }
		public TravelingEntity GetRunSpace() { return linkRunSpace; }
		public Dorvetec.DorvetecEnums.TrafficDirection GetDirection() { return direction; }

		public LinkTraversal GetNext() { return _next; }
		public void SetNext(LinkTraversal value) { _next = value; }

		public void Finish()
		{
			this.runSpace.GetEntity()?.LeaveBalk();

			this.runSpace.GetRunSpaceContext().StopReportData(this.dataCollector);
			// Release resets this object and may hand it out again, so it must not be used after
			// this call.
			this.runSpace.GetRunSpaceContext().GetLinkTraversalPool().Release(this);
		}

		internal void Reset()
		{
			this.runSpace = null;
			this.linkRunSpace = null;
			this.direction = Dorvetec.DorvetecEnums.TrafficDirection.Unknown;
			this._next = null;
			this.dataCollector = null;
		}

		TokenRunSpace ITokenContext.TokenRunSpace { get { return GetLink(); } }
		ObjectRunSpace ITokenContext.AssociatedObjectRunSpace { get { return linkRunSpace; } }
	}
}
