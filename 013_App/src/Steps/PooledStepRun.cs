/*
 * Keeps the routing state for one token waiting at a set-node step and retries the routing until
 * it succeeds. Initialize stores the step instance, token, traveling entity and constraint
 * manager, and subscribes to the parent's initialized event and to the manager's StatusChanged. A
 * changed status passes the single reusable scheduledItem to the calendar, and when that item
 * runs, OnScheduled calls TryRoute again. On success the token leaves by the primary exit, and
 * Dispose sends the object back to StepRunFactory.Release. Release's Reset removes the
 * subscriptions, returns the manager to its reservation pool and clears the fields. Objects are
 * chained through nextPooled to form the factory's free list.
 */
using System;

namespace Steps;

internal class PooledStepRun : IDisposable
{
	private readonly AgentStatistics.CalendarCore calendar;

	private SetNodeInstance instance;

	private App.Tokens.TokenRunSpace token;

	private App.Containers.TravelingEntity element;

	private Constraints.ConstraintManager connector;

	private readonly AgentStatistics.ScheduledItem scheduledItem;

	private readonly EventHandler<Constraints.ConstraintEventArgs> constraintStatusHandler;

	private readonly EventHandler agentInitializedHandler;

	private readonly EventHandler entityInitializedHandler;

	/// <summary>
	/// Link to the next free object while this one sits in StepRunFactory's pool; it is null while
	/// the object is in use.
	/// </summary>
	private PooledStepRun nextPooled;

	[System.Runtime.CompilerServices.SpecialName]
	internal PooledStepRun NextPooled()
	{
		return nextPooled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetNextPooled(PooledStepRun value)
	{
		nextPooled = value;
	}

	public PooledStepRun(AgentStatistics.CalendarCore calendar)
	{
		this.calendar = calendar;
		// The scheduled item and the three handler delegates are built once per object and reused
		// across each Initialize/Reset cycle, so subscribing and unsubscribing use the same
		// delegate instances.
		scheduledItem = calendar.a().A();
		scheduledItem.IsActive(false);
		scheduledItem.Handler((AgentStatistics.BreakpointHandler)OnScheduled);
		constraintStatusHandler = OnConstraintStatusChanged;
		agentInitializedHandler = OnAgentInitialized;
		entityInitializedHandler = OnEntityInitialized;
	}

	internal void Initialize(SetNodeInstance instance, App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity element, Constraints.ConstraintManager connector)
	{
		this.instance = instance;
		SetToken(token);
		SetElement(element);
		SetConnector(connector);
		// Reset repeats these same type tests on Token().ParentLink to remove whichever handler
		// was added here, so the token must still be set when Reset runs.
		if (Token().ParentLink is AgentModel.Agent2 agent)
		{
			agent.AddInitializedHandler(agentInitializedHandler);
		}
		if (Token().ParentLink is App.Containers.TravelingEntity parentEntity)
		{
			parentEntity.AddInitializedHandler(entityInitializedHandler);
		}
		// A null connector is allowed: no constraint checks run, and no status change ever
		// triggers a retry.
		if (Connector() != null)
		{
			Connector().StatusChanged += constraintStatusHandler;
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	public App.Containers.TravelingEntity Element()
	{
		return element;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public Constraints.ConstraintManager Connector()
	{
		return connector;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public App.Tokens.TokenRunSpace Token()
	{
		return token;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetToken(App.Tokens.TokenRunSpace value)
	{
		token = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetElement(App.Containers.TravelingEntity value)
	{
		element = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetConnector(Constraints.ConstraintManager value)
	{
		connector = value;
	}

	/// <summary>
	/// Returns false and leaves the entity's destination untouched when primary constraints fail
	/// before a node is chosen, or when secondary constraints fail for the chosen node. Otherwise
	/// it stores DestinationNode, which may be null, and returns true.
	/// </summary>
	public bool TryRoute()
	{
		// The null-conditional makes a null connector or an empty primary list skip the check.
		if (Connector()?.PrimaryConstraints.Count > 0)
		{
			if (Token().TraceFlag)
			{
				string message = string.Format(AddInContexts.ResourceStrings.atx(), Element().HierarchicalName);
				Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message);
			}
			if (!Connector().ArePrimaryConstraintsSatisfied())
			{
				if (Token().TraceFlag)
				{
					string message2 = string.Format(AddInContexts.ResourceStrings.atY(), Element().HierarchicalName);
					Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message2);
				}
				return false;
			}
		}
		// Any mode not handled below leaves node null, so the entity gets a null destination and
		// the method still returns true.
		Dorvetec.DorvetecEnums.DestinationModes destinationModes = (Dorvetec.DorvetecEnums.DestinationModes)(object)instance.DestinationTypeProperty.GetEnumValue(Token(), Token().ParentObjectRunSpace2);
		App.Containers.TransferNode node = null;
		int rowIndex = 0;
		switch (destinationModes)
		{
		case Dorvetec.DorvetecEnums.DestinationModes.Specific:
			node = App.Bindings.ElementResolver.ResolveSpecificElement<App.Containers.TransferNode>((AutoCompleteProviders.IRunSpaceContext)Token(), (App.Model.PropertyInstance)(object)instance.NodeNameProperty, false, false);
			break;
		case Dorvetec.DorvetecEnums.DestinationModes.BySequence:
		{
			App.Definitions.RefSetCache tableRows = Element().TableRows;
			if (tableRows.PrimaryTable == null)
			{
				App.Bindings.ErrorReporter.Report(Token(), string.Format(AddInContexts.ResourceStrings.mf(), Element().HierarchicalName));
			}
			// BySequence mode advances one row past the current one and wraps to row 0 at the end of
			// the table, e.g. with 4 rows, current 3 gives 4, which wraps to 0.
			rowIndex = Element().ExecuteOnRunInitialized() + 1;
			if (rowIndex >= tableRows.CountRowsOf(tableRows.PrimaryTable, tableRows.PrimaryRunSpace))
			{
				rowIndex = 0;
			}
			node = Element().GetSequenceNode(rowIndex);
			break;
		}
		case Dorvetec.DorvetecEnums.DestinationModes.Condition:
			node = FindNode();
			break;
		case Dorvetec.DorvetecEnums.DestinationModes.IDNumber:
		{
			// The numeric value is truncated toward zero by the int cast, e.g. 5.9 becomes node id
			// 5.
			int nodeId = (int)(double)instance.NodeIdNumberProperty.F(Token(), Token().ParentObjectRunSpace2);
			node = FindNode(nodeId);
			break;
		}
		}
		// Secondary constraints are checked against the node just chosen; a null node skips the
		// check.
		if (node != null && Connector()?.SecondaryConstraints.Count > 0)
		{
			if (Token().TraceFlag)
			{
				string message3 = string.Format(AddInContexts.ResourceStrings.atW(), Element().HierarchicalName, node.HierarchicalName);
				Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message3);
			}
			if (!Connector().AreConstraintsSatisfied(node, App.Expressions2.ConstraintFilter.CNp))
			{
				if (Token().TraceFlag)
				{
					string message4 = string.Format(AddInContexts.ResourceStrings.atw(), Element().HierarchicalName, node.HierarchicalName);
					Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message4);
				}
				return false;
			}
		}
		// Reached only after both constraint checks pass, so a failed attempt leaves the sequence
		// position unchanged. The table and run space for the fence come from the row set read
		// before SetRank is called.
		if (destinationModes == Dorvetec.DorvetecEnums.DestinationModes.BySequence)
		{
			App.Definitions.RefSetCache previousRows = Element().TableRows;
			Element().SetRank(rowIndex);
			Element().TableRows.FormatFence(previousRows.PrimaryTable, previousRows.PrimaryRunSpace, (App.Definitions.FenceSpec)Element().ExecuteOnRunInitialized(), (AutoCompleteProviders.IRunSpaceContext)Token());
		}
		if (Token().TraceFlag)
		{
			string format = AddInContexts.ResourceStrings.aty();
			string elementName = Element().HierarchicalName;
			string nodeName = node?.HierarchicalName;
			if (nodeName == null)
			{
				nodeName = "Nothing";
			}
			string message5 = string.Format(format, elementName, nodeName);
			Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message5);
		}
		Element().DestinationNode = node;
		// Auto-clear is turned on only when a destination was found and the property evaluates
		// above zero.
		Element().SetAutoClearDestination(Element().DestinationNode != null && (double)instance.AutoClearIfVisitDifferentNodeProperty.F(Token(), Token().ParentObjectRunSpace2) > 0.0);
		// Constraints are applied to the chosen node only after the destination has been stored.
		if (node != null && Connector() != null)
		{
			if (Token().TraceFlag)
			{
				string format2 = AddInContexts.ResourceStrings.atX();
				string elementName2 = Element().HierarchicalName;
				string nodeName2 = node?.HierarchicalName;
				if (nodeName2 == null)
				{
					nodeName2 = "Nothing";
				}
				string message6 = string.Format(format2, elementName2, nodeName2);
				Token().traceMethod(Token(), App.Diagnostics.ExperimentPhase.Member0, message6);
			}
			Connector().ApplyConstraints(node, App.Expressions2.ConstraintFilter.CNp);
		}
		return true;
	}

	/// <summary>
	/// The token must leave by the primary exit before Dispose, because Dispose resets this object
	/// and clears its token.
	/// </summary>
	private void OnScheduled(AgentStatistics.ScheduledItem item)
	{
		if (TryRoute())
		{
			Token().simulationHost.PrimaryExit.A(Token());
			Dispose();
		}
	}

	private void ScheduleRetry()
	{
		// Passes the item to calendar.D only when IsLinked reports false, so a status change that
		// arrives while the item is already linked adds nothing.
		if (!scheduledItem.IsLinked())
		{
			calendar.D(scheduledItem);
		}
	}

	/// <summary>
	/// Walks outward from the entity's current facility through each enclosing facility's
	/// CurrentFacilityRunSpace and returns the first node that matches, or null when the chain runs
	/// out. With nodeId set, a node matches when its IsReportable() value equals the id. Without
	/// it, the match condition is evaluated per candidate and must exceed zero. When no id is given
	/// and the condition's A value is 0.0, the first node of the nearest facility with nodes wins.
	/// For example, id 5, with ids 3 and 4 in the nearest facility and 5 in its parent, returns the
	/// parent's node.
	/// </summary>
	private App.Containers.TransferNode FindNode(int? nodeId = null)
	{
		bool filtered = nodeId.HasValue || !(instance.MatchConditionProperty.A(Token(), Token().ParentObjectRunSpace2) == 0.0);
		for (App.Facility.ObjectRunSpace facility = Element().CurrentFacilityRunSpace; facility != null; facility = facility.CurrentFacilityRunSpace)
		{
			// A facility without a node list is passed over; it does not end the walk up the
			// chain.
			if (facility.NodeRunSpaces == null)
			{
				continue;
			}
			foreach (App.Containers.TransferNode candidate in facility.NodeRunSpaces)
			{
				if (!filtered || (nodeId.HasValue && ((App.Facility.ObjectRunSpace)candidate).IsReportable() == nodeId.Value) || (!nodeId.HasValue && (double)instance.MatchConditionProperty.A(Token(), Token().ParentObjectRunSpace2, null, candidate) > 0.0))
				{
					return candidate;
				}
			}
		}
		return null;
	}

	private void OnConstraintStatusChanged(object sender, Constraints.ConstraintEventArgs e)
	{
		// Only status changes that report IsChanged trigger a retry.
		if (e.IsChanged())
		{
			ScheduleRetry();
		}
	}

	private void OnAgentInitialized(object sender, EventArgs e)
	{
		// A token that reports IsDeferred when its parent finishes initializing ends this wait,
		// and the object is released back to the pool.
		if (Token().IsDeferred())
		{
			Dispose();
		}
	}

	private void OnEntityInitialized(object sender, EventArgs e)
	{
		if (Token().IsDeferred())
		{
			Dispose();
		}
	}

	/// <summary>
	/// Called by StepRunFactory.Release. It needs Token() still set, because it reads the token's
	/// parent and deferred state before clearing the reference.
	/// </summary>
	internal void Reset()
	{
		instance = null;
		calendar.F(scheduledItem);
		if (Token().ParentLink is AgentModel.Agent2 agent)
		{
			agent.RemoveInitializedHandler(agentInitializedHandler);
		}
		if (Token().ParentLink is App.Containers.TravelingEntity parentEntity)
		{
			parentEntity.RemoveInitializedHandler(entityInitializedHandler);
		}
		// A deferred token is disposed through its process flow here, before the reference is
		// dropped.
		if (Token().IsDeferred())
		{
			Token().GetProcessFlow().DisposeToken(Token());
		}
		SetToken(null);
		SetElement(null);
		// The connector is unsubscribed before it is returned to the reservation pool, so later
		// status changes on the pooled manager no longer reach this object.
		if (Connector() != null)
		{
			Connector().StatusChanged -= constraintStatusHandler;
			Connector().Context.GetReservationPool().Return(Connector());
			SetConnector(null);
		}
		SetNextPooled(null);
	}

	/// <summary>
	/// Returns this object to the factory of the token's run-space context. The object must not be
	/// used again until Acquire initializes it anew.
	/// </summary>
	public void Dispose()
	{
		((App.Elements.ElementRunSpace)Token()).GetRunSpaceContext().GetStepRunFactory().Release(this);
	}
}
