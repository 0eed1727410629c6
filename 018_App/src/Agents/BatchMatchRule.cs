using System;
using System.Collections.Generic;
using App.Processing;
using App.Providers;
using App.Utilities;
using Extensibility;
using Grids;
using PooledBuffers;
using Q;
using ReplicationResolution;
using Rules;
using Dorvetec.DorvetecEnums;
using AllocationHost = AddInRegistry.SimulationRun;
using ExpressionElementProperty = App.Properties.ExpressionProperty;

namespace Agents;

/// <summary>
/// Tracks one quantity row: how many members are wanted, how many have joined, and which value they
/// must share.
/// </summary>
internal class BatchMatchRule
{
	private readonly AllocationHost host;

	private readonly List<MemberTransfer> candidates = new List<MemberTransfer>();

	private int maxCount;

	private readonly BatchMatch batch;

	private readonly Dictionary<ExpressionResult, int> valueCounts = new Dictionary<ExpressionResult, int>();

	private int matchedCount;

	private MatchingRule matchingRule;

	private bool satisfied;

	private ExpressionResult matchValue;

	private global::App.Bindings.ResolvedSlot<ExpressionElementProperty> memberMatchExpression;

	private global::App.Bindings.ResolvedSlot<ExpressionElementProperty> parentMatchExpression;

	private int rowIndex;

	internal BatchMatchRule(AllocationHost host, BatchMatch batch)
	{
		this.host = host;
		this.batch = batch;
	}

	internal void Initialize(global::App.Bindings.ResolvedSlot<ExpressionElementProperty> batchQuantityPropertyInstance, global::App.Bindings.ResolvedSlot<EnumProperty> matchingRulePropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> memberMatchExpressionPropertyInstance, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> parentMatchExpressionPropertyInstance, int row)
	{
		using RY context = host.an().A((AssociatedObject)batch.BatchEntity, (ElementRunSpaceBase)batch.BatchEntity.CurrentLocationParent, batch.GetSpace().dxS, batch.GetRunSpace().GetTableRowReferences());
		// The quantity is floored and clamped to the int range before the cast. For example, 3.7
		// becomes 3 and 1e12 becomes int.MaxValue.
		double quantity = Math.Floor(batchQuantityPropertyInstance.A((IObjectRunContext)context, batch.GetSpace().dxS, row).A());
		if (quantity > 2147483647.0)
		{
			SetMaxCount(2147483647);
		}
		else if (quantity < -2147483648.0)
		{
			SetMaxCount(-2147483648);
		}
		else
		{
			SetMaxCount((int)quantity);
		}
		SetMatchedCount(0);
		SetMatchingRule((MatchingRule)matchingRulePropertyInstance.D(context, batch.GetSpace().dxS, row));
		memberMatchExpression = memberMatchExpressionPropertyInstance;
		parentMatchExpression = parentMatchExpressionPropertyInstance;
		rowIndex = row;
		// For the parent-match rule, the target value is fixed once here from the parent. Other
		// rules start with the sentinel value.
		matchValue = ((GetMatchingRule() == MatchingRule.MatchMembersAndParent) ? EvaluateParentValue() : ExpressionResult.alI);
		SetSatisfied(false);
	}

	internal int GetMaxCount()
	{
		return maxCount;
	}

	private void SetMaxCount(int value)
	{
		maxCount = value;
	}

	internal int GetMatchedCount()
	{
		return matchedCount;
	}

	private void SetMatchedCount(int value)
	{
		matchedCount = value;
	}

	internal MatchingRule GetMatchingRule()
	{
		return matchingRule;
	}

	private void SetMatchingRule(MatchingRule value)
	{
		matchingRule = value;
	}

	internal string Describe()
	{
		string result;
		switch (GetMatchingRule())
		{
		case MatchingRule.AnyEntity:
			result = "[AnyEntity]";
			break;
		case MatchingRule.MatchMembers:
			result = "[MatchMembers]" + memberMatchExpression.A((IObjectRunContext)batch.GetRunSpace(), batch.GetSpace().dxS, rowIndex, true, false);
			break;
		case MatchingRule.MatchMembersAndParent:
			result = "[MatchMembers]" + memberMatchExpression.A((IObjectRunContext)batch.GetRunSpace(), batch.GetSpace().dxS, rowIndex, true, false) + "[AndParent]" + parentMatchExpression.A((IObjectRunContext)batch.GetRunSpace(), batch.GetSpace().dxS, rowIndex, true, false);
			break;
		default:
			result = null;
			break;
		}
		return result;
	}

	internal bool CollectCandidates(HashSet<MemberTransfer> taken)
	{
		if (IsSatisfied())
		{
			return true;
		}
		candidates.Clear();
		switch (GetMatchingRule())
		{
		case MatchingRule.AnyEntity:
		{
			var waiting = batch.GetSpace().aB().aM().e();
			try
			{
				while (waiting.MoveNext())
				{
					MemberTransfer member = waiting.Current.E();
					if (!taken.Contains(member))
					{
						candidates.Add(member);
					}
				}
			}
			finally
			{
				waiting.Dispose();
			}
			break;
		}
		case MatchingRule.MatchMembers:
		case MatchingRule.MatchMembersAndParent:
		{
			// Only the MatchMembers rule picks its value, and only before any member has joined.
			// After that it stays locked to the same value.
			if (GetMatchingRule() == MatchingRule.MatchMembers && GetMatchedCount() == 0)
			{
				valueCounts.Clear();
				var waiting = batch.GetSpace().aB().aM().e();
				try
				{
					while (waiting.MoveNext())
					{
						MemberTransfer member = waiting.Current.E();
						if (taken.Contains(member))
						{
							continue;
						}
						ExpressionResult value = EvaluateMemberValue(member);
						if (valueCounts.TryGetValue(value, out var count))
						{
							valueCounts[value] = count + 1;
						}
						else
						{
							valueCounts.Add(value, 1);
						}
					}
				}
				finally
				{
					waiting.Dispose();
				}
				matchValue = ExpressionResult.alI;
				int bestCount = 0;
				// The value with the most waiting members is chosen, and the scan stops early once
				// one alone fills the quantity. For example, with counts {A:2, B:5} and a quantity
				// of 4, B can be picked without looking further.
				foreach (KeyValuePair<ExpressionResult, int> entry in valueCounts)
				{
					if (entry.Value > bestCount)
					{
						matchValue = entry.Key;
						bestCount = entry.Value;
						if (entry.Value >= GetMaxCount())
						{
							break;
						}
					}
				}
			}
			if (matchValue != ExpressionResult.alI)
			{
				var waiting = batch.GetSpace().aB().aM().e();
				try
				{
					while (waiting.MoveNext())
					{
						MemberTransfer member = waiting.Current.E();
						if (!taken.Contains(member) && EvaluateMemberValue(member) == matchValue)
						{
							candidates.Add(member);
						}
					}
				}
				finally
				{
					waiting.Dispose();
				}
			}
			break;
		}
		}
		if (batch.GetRunSpace().TraceFlag)
		{
			string message = string.Format(StringResources.aqK(), batch.BatchEntity.HierarchicalName, candidates.Count.ToString(), batch.GetSpace().HierarchicalName, Describe());
			batch.GetRunSpace().traceMethod(batch.GetRunSpace(), ReportKind.Item0, message);
		}
		// Only the members still needed are claimed in the shared set. Extra candidates stay in
		// the list but may fail to join or go beyond what is needed.
		int needed = GetMaxCount() - GetMatchedCount();
		for (int i = 0; i < candidates.Count && i < needed; i++)
		{
			taken.Add(candidates[i]);
		}
		// A result of true means enough candidates are waiting right now. It does not guarantee
		// they all join.
		return candidates.Count >= needed;
	}

	internal bool Commit()
	{
		if (IsSatisfied())
		{
			return false;
		}
		foreach (MemberTransfer member in candidates)
		{
			if (member.Join(batch))
			{
				int joined = GetMatchedCount();
				SetMatchedCount(joined + 1);
				// Joining stops exactly at the maximum count, so later candidates in the list are
				// left waiting.
				if (GetMatchedCount() == GetMaxCount())
				{
					SetSatisfied(true);
					break;
				}
				if (batch.IsFinished())
				{
					break;
				}
			}
		}
		// Candidates are valid for one pass only, so the next CanMatch rebuilds them.
		candidates.Clear();
		return IsSatisfied();
	}

	internal bool IsSatisfied()
	{
		return satisfied;
	}

	private void SetSatisfied(bool value)
	{
		satisfied = value;
	}

	private ExpressionResult EvaluateMemberValue(MemberTransfer member)
	{
		using RY context = host.an().A((AssociatedObject)member.MemberEntity, (ElementRunSpaceBase)member.MemberEntity.CurrentLocationParent, member.GetSpace().dxS, member.GetRunSpace().GetTableRowReferences());
		return memberMatchExpression.A((IObjectRunContext)context, member.GetSpace().dxS, rowIndex).cxt;
	}

	private ExpressionResult EvaluateParentValue()
	{
		using RY context = host.an().A((AssociatedObject)batch.BatchEntity, (ElementRunSpaceBase)batch.BatchEntity.CurrentLocationParent, batch.GetSpace().dxS, batch.GetRunSpace().GetTableRowReferences());
		return parentMatchExpression.A((IObjectRunContext)context, batch.GetSpace().dxS, rowIndex).cxt;
	}
}
