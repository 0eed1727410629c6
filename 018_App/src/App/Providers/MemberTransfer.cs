/*
 * Tracks one member entity waiting in a space to be taken into a batch. Start marks the entity as
 * waiting and hands the space a node. The transfer ends through Join into a BatchMatch, Release,
 * or removal of the entity. Each ending sets finished, takes the node out through GetSpace().aB()
 * and schedules one event whose firing hands the object to host.ab().Return. Join and the removal
 * handler do nothing further once finished is set.
 */
using System;
using Agents;
using App.FileTransport;
using App.Processing;
using Extensibility;
using Grids;
using Pooling;
using ResourceSeizing;
using Dorvetec;
using U;
using Token = App.Tokens.TokenRunSpace;
using u;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AgentMember = App.Containers.TravelingEntity;
using AllocationHost = AddInRegistry.SimulationRun;
using IEventToken = AgentStatistics.ScheduledItem;
using sq = App.Inventory.BatchLogicRunSpace;

namespace App.Providers;

public class MemberTransfer : ITokenContext
{
	private Token runSpace;

	private sq space;

	private NO<MemberTransfer> memberNode;

	private bool finished;

	private MemberTransfer nextInPool;

	private readonly AllocationHost host;

	private readonly EventHandler memberRemovedHandler;

	private readonly RowChangedHandler eventFiredHandler;

	private AgentMember memberEntity;

	private IEventToken pendingEvent;

	internal MemberTransfer(AllocationHost host)
	{
		this.host = host;
		memberRemovedHandler = OnMemberEntityRemoved;
		eventFiredHandler = OnPendingEventFired;
	}

	internal void Start(Token token, AgentMember member, sq targetSpace)
	{
		SetRunSpace(token);
		MemberEntity = member;
		MemberEntity.A(EntityLocationTransitionState.WaitingToTransferToBatchMembersQueue);
		SetSpace(targetSpace);
		if (GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqH(), MemberEntity.HierarchicalName, GetSpace().HierarchicalName);
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
		SetMemberNode(host.boU.A(this));
		GetSpace().A(GetMemberNode());
	}

	internal Token GetRunSpace()
	{
		return runSpace;
	}

	private void SetRunSpace(Token token)
	{
		runSpace = token;
	}

	internal AgentMember MemberEntity
	{
		get
		{
			return memberEntity;
		}
		private set
		{
			// An unchanged value returns early; otherwise the old entity gets the removal handler
			// through b and the new one through B.
			if ((object)value == memberEntity)
			{
				return;
			}
			if (memberEntity != null)
			{
				((AgentPopulationObserver)memberEntity).b(memberRemovedHandler);
			}
			memberEntity = value;
			if (memberEntity != null)
			{
				((AgentPopulationObserver)memberEntity).B(memberRemovedHandler);
			}
		}
	}

	internal sq GetSpace()
	{
		return space;
	}

	private void SetSpace(sq value)
	{
		space = value;
	}

	internal NO<MemberTransfer> GetMemberNode()
	{
		return memberNode;
	}

	private void SetMemberNode(NO<MemberTransfer> node)
	{
		memberNode = node;
	}

	/// <summary>
	/// Finished is set before anything else, so a second Join for the same member returns false. If
	/// the member or batch entity is gone, the transfer still ends finished and unlisted but
	/// returns false, so BatchMatchRule.Commit does not count it.
	/// </summary>
	internal bool Join(BatchMatch batch)
	{
		if (IsFinished())
		{
			return false;
		}
		if (GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqg(), MemberEntity.HierarchicalName, batch.BatchEntity.HierarchicalName);
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
		SetFinished(true);
		GetSpace().aB().a(GetMemberNode());
		MemberEntity?.aS().A((AssociatedObject)MemberEntity);
		MemberEntity?.Bj();
		MemberEntity?.bH()?.a(MemberEntity);
		MemberEntity?.bg()?.A(MemberEntity);
		GetRunSpace().daS.DCe.A(GetRunSpace());
		ScheduleEvent();
		if (MemberEntity != null && batch.BatchEntity != null)
		{
			// Only here, with both entities present, is the member placed at the batch entity's
			// BatchMembersQueue location.
			batch.BatchEntity.au().A(host.boQ.A(MemberEntity), GetSpace().r().d());
			MemberEntity?.SetNewLocation(batch.BatchEntity, EntityLocationType.BatchMembersQueue, Licensing.Point3D.aNy);
			MemberEntity?.@as().A((AssociatedObject)MemberEntity);
		}
		else
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unlike Join, this neither checks finished nor guards MemberEntity, so the entity must still
	/// be set; it clears the waiting state and calls aO().d.
	/// </summary>
	internal void Release()
	{
		if (GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqG(), MemberEntity.HierarchicalName, GetSpace().HierarchicalName);
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
		SetFinished(true);
		MemberEntity.A(EntityLocationTransitionState.None);
		GetSpace().aB().a(GetMemberNode());
		GetRunSpace().aO().d(GetRunSpace());
		ScheduleEvent();
	}

	internal bool IsFinished()
	{
		return finished;
	}

	private void SetFinished(bool value)
	{
		finished = value;
	}

	internal MemberTransfer NextInPool
	{
		get
		{
			return nextInPool;
		}
		set
		{
			nextInPool = value;
		}
	}

	internal void Reset()
	{
		SetRunSpace((Token)null);
		MemberEntity = null;
		SetSpace((sq)null);
		SetMemberNode((NO<MemberTransfer>)null);
		SetFinished(false);
	}

	Token ITokenContext.TokenRunSpace => GetRunSpace();

	AssociatedObject ITokenContext.AssociatedObjectRunSpace => MemberEntity;

	private void OnMemberEntityRemoved(object sender, EventArgs e)
	{
		// wasFinished is read first, so a member that already joined or was released only drops
		// its entity reference.
		bool wasFinished = IsFinished();
		SetFinished(true);
		MemberEntity = null;
		if (wasFinished)
		{
			return;
		}
		GetSpace().aB().a(GetMemberNode());
		GetRunSpace().daS.DCe.A(GetRunSpace());
		ScheduleEvent();
	}

	private void OnPendingEventFired(IEventToken eventToken)
	{
		pendingEvent = null;
		host.ab().Return(this);
	}

	private void ScheduleEvent()
	{
		// Only one event is outstanding, so OnPendingEventFired runs once per use of this object.
		if (pendingEvent == null)
		{
			pendingEvent = host.Z().A();
			pendingEvent.A(eventFiredHandler);
			host.o().C(pendingEvent);
		}
	}
}
