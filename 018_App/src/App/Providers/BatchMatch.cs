/*
 * Runs one batch entity's wait for members in a space. Start builds match rules from the
 * definition's own quantity settings and its table rows, and release rules from a second table.
 * With no counted rule the batch finishes at once; otherwise a node for it goes to the space. Each
 * TryMatch has every rule gather and reserve candidates in one shared set, commits them in rule
 * order, and finishes the batch when all rules are satisfied or a release rule has triggered.
 * Every finish schedules one event whose firing hands the object to host.aB().Return.
 */
using System;
using Agents;
using App.FileTransport;
using App.Processing;
using App.Utilities;
using Extensibility;
using Grids;
using ParameterGrid;
using Pooling;
using Q;
using ReplicationResolution;
using ResourceSeizing;
using Rules;
using Dorvetec.DorvetecEnums;
using Statistics;
using U;
using Token = App.Tokens.TokenRunSpace;
using u;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AgentMember = App.Containers.TravelingEntity;
using AllocationHost = AddInRegistry.SimulationRun;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
using EventNameHolder = App.Elements.EventNameProperty;
using IEventToken = AgentStatistics.ScheduledItem;

namespace App.Providers;

public class BatchMatch : ITokenContext
{
	private Token runSpace;

	private sq space;

	private NO<BatchMatch> batchNode;

	private bool finished;

	private BatchMatch nextInPool;

	private readonly AllocationHost host;

	private readonly EventHandler batchEntityRemovedHandler;

	private readonly RowChangedHandler eventFiredHandler;

	/// <summary>
	/// Rule objects persist across reuses; only the first ruleCount are active, and later slots
	/// wait for the next Start.
	/// </summary>
	private readonly System.Collections.Generic.List<BatchMatchRule> matchRules = new System.Collections.Generic.List<BatchMatchRule>();

	private int ruleCount;

	private int satisfiedRuleCount;

	/// <summary>
	/// Same reuse scheme as matchRules, with releaseRuleCount active entries.
	/// </summary>
	private readonly System.Collections.Generic.List<BatchReleaseRule> releaseRules = new System.Collections.Generic.List<BatchReleaseRule>();

	private int releaseRuleCount;

	private bool waitForAllRules;

	private AgentMember batchEntity;

	/// <summary>
	/// Non-null while an event is outstanding; ScheduleEvent uses it to keep that to one.
	/// </summary>
	private IEventToken pendingEvent;

	/// <summary>
	/// Shared by all rules during one CanMatch, so a member reserved by one rule is not offered to
	/// another.
	/// </summary>
	private readonly System.Collections.Generic.HashSet<MemberTransfer> candidates = new System.Collections.Generic.HashSet<MemberTransfer>();

	internal BatchMatch(AllocationHost host)
	{
		this.host = host;
		batchEntityRemovedHandler = OnBatchEntityRemoved;
		eventFiredHandler = OnPendingEventFired;
	}

	internal void Start(Token token, AgentMember entity, sq targetSpace)
	{
		SetRunSpace(token);
		BatchEntity = entity;
		SetSpace(targetSpace);
		// BatchEntity and the space are set first because each rule's Initialize evaluates its
		// expressions against them.
		using (RY context = host.an().A((AssociatedObject)entity, (ElementRunSpaceBase)entity.CurrentLocationParent, targetSpace.dxS, GetRunSpace().GetTableRowReferences()))
		{
			sQ definition = (sQ)(object)GetSpace().csT;
			// The first rule comes from the definition's own properties with row -1; table rows
			// follow from 0.
			AddMatchRule(new global::App.Bindings.ResolvedSlot<ExpressionElementProperty>(definition.Bu()), new global::App.Bindings.ResolvedSlot<EnumProperty>(definition.BV()), new global::App.Bindings.ResolvedSlot<ExpressionElementProperty>(definition.Bv()), new global::App.Bindings.ResolvedSlot<ExpressionElementProperty>(definition.BW()), -1);
			int rowCount = definition.Bw().A((IObjectRunContext)context, targetSpace.dxS, (ElementRunSpaceBase)targetSpace);
			for (int row = 0; row < rowCount; row++)
			{
				using (it rowValues = definition.Bw().A(row, (IObjectRunContext)context, targetSpace.dxS, (ElementRunSpaceBase)targetSpace, ReportLevel.Detailed))
				{
					global::App.Bindings.ResolvedSlot<ExpressionElementProperty> quantity = rowValues.A<ExpressionElementProperty>(0);
					global::App.Bindings.ResolvedSlot<EnumProperty> matchingRule = rowValues.A<EnumProperty>(1);
					global::App.Bindings.ResolvedSlot<ExpressionElementProperty> memberMatch = rowValues.A<ExpressionElementProperty>(2);
					global::App.Bindings.ResolvedSlot<ExpressionElementProperty> parentMatch = rowValues.A<ExpressionElementProperty>(3);
					AddMatchRule(quantity, matchingRule, memberMatch, parentMatch, row);
				}
			}
			// Only rules with a positive quantity were counted, so a batch whose quantities all
			// come out zero or less finishes at once without entering the space.
			if (ruleCount > 0)
			{
				waitForAllRules = definition.BZ().A(context, targetSpace.dxS);
				rowCount = definition.Bz().A((IObjectRunContext)context, targetSpace.dxS, (ElementRunSpaceBase)targetSpace);
				for (int row = 0; row < rowCount; row++)
				{
					using (it rowValues = definition.Bz().A(row, (IObjectRunContext)context, targetSpace.dxS, (ElementRunSpaceBase)targetSpace, ReportLevel.Summary))
					{
						global::App.Bindings.ResolvedSlot<EnumProperty> triggerType = rowValues.A<EnumProperty>(0);
						global::App.Bindings.ResolvedSlot<ExpressionElementProperty> waitDuration = rowValues.A<ExpressionElementProperty>(1);
						global::App.Bindings.ResolvedSlot<EventNameHolder> triggeringEventName = rowValues.A<EventNameHolder>(2);
						global::App.Bindings.ResolvedSlot<EnumProperty> releaseDecisionType = rowValues.A<EnumProperty>(3);
						global::App.Bindings.ResolvedSlot<ExpressionElementProperty> releaseCondition = rowValues.A<ExpressionElementProperty>(4);
						AddReleaseRule(triggerType, waitDuration, triggeringEventName, releaseDecisionType, releaseCondition, row);
					}
				}
				if (GetSpace().aD() > 0)
				{
					ActivateRules();
				}
				if (GetRunSpace().TraceFlag)
				{
					string message = string.Format(StringResources.aqi(), BatchEntity.HierarchicalName, GetSpace().HierarchicalName);
					GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
				}
				SetBatchNode(host.bot.A(this));
				targetSpace.A(GetBatchNode());
			}
			else
			{
				SetFinished(true);
				ScheduleEvent();
				GetRunSpace().daS.DCe.A(GetRunSpace(), false);
			}
		}
	}

	internal Token GetRunSpace()
	{
		return runSpace;
	}

	private void SetRunSpace(Token token)
	{
		runSpace = token;
	}

	internal AgentMember BatchEntity
	{
		get
		{
			return batchEntity;
		}
		private set
		{
			// An unchanged value returns early; otherwise the old entity gets the removal handler
			// through b and the new one through B.
			if ((object)value == batchEntity)
			{
				return;
			}
			if (batchEntity != null)
			{
				((AgentPopulationObserver)batchEntity).b(batchEntityRemovedHandler);
			}
			batchEntity = value;
			if (batchEntity != null)
			{
				((AgentPopulationObserver)batchEntity).B(batchEntityRemovedHandler);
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

	internal NO<BatchMatch> GetBatchNode()
	{
		return batchNode;
	}

	private void SetBatchNode(NO<BatchMatch> node)
	{
		batchNode = node;
	}

	internal bool HasParentMatch()
	{
		// Only active rules are checked, so leftover objects from an earlier use are ignored.
		for (int i = 0; i < ruleCount; i++)
		{
			if (matchRules[i].GetMatchingRule() == MatchingRule.MatchMembersAndParent)
			{
				return true;
			}
		}
		return false;
	}

	internal bool CanMatch()
	{
		if (IsFinished())
		{
			return false;
		}
		bool result = true;
		candidates.Clear();
		// Every rule collects even after one falls short, so each candidate list is fresh for the
		// Commit that may follow. A shortfall blocks only when waitForAllRules is set and no
		// release rule has triggered.
		for (int i = 0; i < ruleCount; i++)
		{
			if (!matchRules[i].CollectCandidates(candidates) && !IsReleaseTriggered() && waitForAllRules)
			{
				result = false;
			}
		}
		if (result)
		{
			// Something must also be actionable, either a triggered release or at least one
			// reserved member. With waitForAllRules false, rule A finding none and rule B
			// reserving two still gives true.
			result = IsReleaseTriggered() || candidates.Count > 0;
		}
		if (GetRunSpace().TraceFlag && !result)
		{
			string message = string.Format(StringResources.aqJ(), BatchEntity.HierarchicalName, GetSpace().HierarchicalName);
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
		return result;
	}

	/// <summary>
	/// Returns true when the batch is finished by the end of this call; canMatch reports whether
	/// commits were tried at all.
	/// </summary>
	internal bool TryMatch(out bool canMatch)
	{
		canMatch = CanMatch();
		if (!canMatch)
		{
			return false;
		}
		for (int i = 0; i < ruleCount; i++)
		{
			if (matchRules[i].Commit())
			{
				satisfiedRuleCount++;
			}
			// A batch finished here was finished by OnBatchEntityRemoved, which already ran the
			// finishing steps, so this returns at once.
			if (IsFinished())
			{
				return true;
			}
		}
		// satisfiedRuleCount gains one per rule over the batch's life, so rules filled across
		// several calls still complete the batch.
		if (satisfiedRuleCount == ruleCount || IsReleaseTriggered())
		{
			if (GetRunSpace().TraceFlag)
			{
				string message = string.Format(StringResources.aqI(), BatchEntity.HierarchicalName, GetSpace().HierarchicalName);
				GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
			}
			SetFinished(true);
			GetSpace().aa().a(GetBatchNode());
			GetRunSpace().daS.DCe.A(GetRunSpace());
			ScheduleEvent();
			return true;
		}
		return false;
	}

	internal void Abandon()
	{
		if (GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqh(), BatchEntity.HierarchicalName, GetSpace().HierarchicalName);
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
		SetFinished(true);
		GetSpace().aa().a(GetBatchNode());
		// Finishes without any match check, calling aO().d on the run space where TryMatch calls
		// daS.DCe.A.
		GetRunSpace().aO().d(GetRunSpace());
		ScheduleEvent();
	}

	internal void ActivateRules()
	{
		int index = 0;
		while (index < releaseRuleCount)
		{
			releaseRules[index].A();
			index++;
		}
	}

	internal void DeactivateRules()
	{
		int index = 0;
		while (index < releaseRuleCount)
		{
			releaseRules[index].a();
			index++;
		}
	}

	internal bool IsFinished()
	{
		return finished;
	}

	private void SetFinished(bool value)
	{
		finished = value;
	}

	internal BatchMatch NextInPool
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

	/// <summary>
	/// Release rules get b() before their count is zeroed, while match rules are only uncounted
	/// because Initialize overwrites their whole state on reuse.
	/// </summary>
	internal void Reset()
	{
		SetRunSpace((Token)null);
		BatchEntity = null;
		SetSpace((sq)null);
		SetBatchNode((NO<BatchMatch>)null);
		ruleCount = 0;
		satisfiedRuleCount = 0;
		int index = 0;
		while (index < releaseRuleCount)
		{
			releaseRules[index].b();
			index++;
		}
		releaseRuleCount = 0;
		SetFinished(false);
	}

	Token ITokenContext.TokenRunSpace => GetRunSpace();

	AssociatedObject ITokenContext.AssociatedObjectRunSpace => BatchEntity;

	private void AddMatchRule(global::App.Bindings.ResolvedSlot<ExpressionElementProperty> batchQuantityPropertyInstance, global::App.Bindings.ResolvedSlot<EnumProperty> matchingRulePropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> memberMatchExpressionPropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> parentMatchExpressionPropertyInstance, int rowIndex)
	{
		BatchMatchRule rule;
		// Reuses the object in slot ruleCount when one exists. A rule with quantity zero or less
		// leaves ruleCount unchanged, so the next call overwrites that object; quantities 2, 0, 3
		// leave the rules in slots 0 and 1.
		if (ruleCount < matchRules.Count)
		{
			rule = matchRules[ruleCount];
		}
		else
		{
			rule = new BatchMatchRule(host, this);
			matchRules.Add(rule);
		}
		rule.Initialize(batchQuantityPropertyInstance, matchingRulePropertyInstance, memberMatchExpressionPropertyInstance, parentMatchExpressionPropertyInstance, rowIndex);
		if (rule.GetMaxCount() > 0)
		{
			ruleCount++;
		}
		else if (GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqj(), BatchEntity.HierarchicalName, rule.GetMaxCount().ToString(), GetSpace().HierarchicalName, rule.Describe());
			GetRunSpace().traceMethod(GetRunSpace(), ReportKind.Item0, message);
		}
	}

	private void AddReleaseRule(global::App.Bindings.ResolvedSlot<EnumProperty> triggerTypePropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> waitDurationPropertyInstance, global::App.Bindings.ResolvedSlot<EventNameHolder> triggeringEventNamePropertyInstance, global::App.Bindings.ResolvedSlot<EnumProperty> releaseDecisionTypePropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> releaseConditionOrProbabilityPropertyInstance, int rowIndex)
	{
		BatchReleaseRule rule;
		if (releaseRuleCount < releaseRules.Count)
		{
			rule = releaseRules[releaseRuleCount];
		}
		else
		{
			rule = new BatchReleaseRule(host, this);
			releaseRules.Add(rule);
		}
		rule.A(triggerTypePropertyInstance, waitDurationPropertyInstance, triggeringEventNamePropertyInstance, releaseDecisionTypePropertyInstance, releaseConditionOrProbabilityPropertyInstance, rowIndex);
		releaseRuleCount++;
	}

	private bool IsReleaseTriggered()
	{
		for (int i = 0; i < releaseRuleCount; i++)
		{
			if (releaseRules[i].B())
			{
				return true;
			}
		}
		return false;
	}

	private void OnBatchEntityRemoved(object sender, EventArgs e)
	{
		// The node is removed only while the batch was still waiting, since every other finish
		// already removed it or never created one.
		if (!IsFinished() && GetBatchNode() != null)
		{
			GetSpace().aa().a(GetBatchNode());
		}
		SetFinished(true);
		BatchEntity = null;
		GetRunSpace().daS.DCe.A(GetRunSpace());
		ScheduleEvent();
	}

	private void OnPendingEventFired(IEventToken eventToken)
	{
		// Clearing pendingEvent before handing the object back lets a reused object schedule a
		// fresh event.
		pendingEvent = null;
		host.aB().Return(this);
	}

	private void ScheduleEvent()
	{
		// Each finishing path calls this, but only the first call while none is pending schedules
		// anything.
		if (pendingEvent == null)
		{
			pendingEvent = host.Z().A();
			pendingEvent.A(eventFiredHandler);
			host.o().C(pendingEvent);
		}
	}
}
