/*
 * Tracks an accumulated cost for one element and pushes each change in its cost level or rate to
 * the cost centers that CostCenterEnumeration yields for it, except while the cost state is being
 * reset. OnCostChanged measures the change against the state's target and ceiling, passes the same
 * deltas to each yielded center through UpdateCostStateAndRate, then rebases the state. Initialize
 * keeps the cost held before the base call and adds the definition's initial cost and rate.
 * ParentCostCenter caches the resolved parent until Clear, and GetReportedStatistics publishes the
 * current level as a currency statistic.
 */
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Expressions3;
using App.Model;
using App.Support2;
using AutoCompleteProviders;
using Engine;
using Parsing;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
	internal class TrackedCostCenter : global::App.Elements.ElementRunSpace, global::Engine.ICostCenter
	{
		private readonly CostCenterElement definition;

		private global::Engine.ICostCenter parentCostCenter;

		/// <summary>
		/// Set only while ResetState resets the Cost state, so that OnCostChanged does nothing if
		/// it is invoked during that reset.
		/// </summary>
		private bool isResettingCost;

		public global::App.Support.AccumulatedValue Cost
		{
			get
			{
				return (global::App.Support.AccumulatedValue)StateRunSpaces[0];
			}
		}

		public TrackedCostCenter(global::App.Facility.ObjectRunSpace owner, global::AddInRegistry.SimulationRun run, global::App.Elements.Element element)
			: base(owner, run, element)
		{
			definition = Definition as CostCenterElement;
			Cost.A(new ContextAction(OnCostChanged), default(StateRunSpace.ArrayIndex?));
		}

		protected override void ResetState(global::App.Model.StateRunSpace state)
		{
			if ((object)state == (object)Cost)
			{
				isResettingCost = true;
				base.ResetState(state);
				isResettingCost = false;
			}
			else
			{
				base.ResetState(state);
			}
		}

		private void OnCostChanged(global::App.Model.StateRunSpace state)
		{
			if (!isResettingCost)
			{
				// Deltas are measured against target and ceiling: with target 10 and level 15,
				// costDelta is 5; with ceiling 2 and rate 2, rateDelta is 0.
				double previousCost = Cost.GetTarget();
				double previousRate = Cost.GetCeiling();
				double costDelta = Cost.GetLevel() - previousCost;
				double rateDelta = Cost.GetRate() - previousRate;
				// Every center the iterator yields receives the same two deltas, and the finally
				// block disposes the iterator even if an update throws.
				global::Engine.CostUpdateIterator iterator = global::Engine.CostCenterEnumeration.A(this).A();
				try
				{
					while (iterator.MoveNext())
					{
						global::Engine.ICostCenter costCenter = iterator.GetCurrent();
						costCenter.UpdateCostStateAndRate(costDelta, rateDelta);
					}
				}
				finally
				{
					iterator.Dispose();
				}
				Cost.RebaseState();
			}
		}

		private void CheckForCircularParent()
		{
			System.Collections.Generic.HashSet<global::Engine.ICostCenter> visited = new System.Collections.Generic.HashSet<global::Engine.ICostCenter>();
			// Walks up the parent chain, and visited.Add returns false on a repeat, so a loop that
			// does not include this center ends the walk. For example, A to B to A reports an
			// error for A, while A to B to C to B stops at the second B.
			for (global::Engine.ICostCenter costCenter = ParentCostCenter; costCenter != null && visited.Add(costCenter); costCenter = costCenter.ParentCostCenter)
			{
				if ((object)costCenter == (object)this)
				{
					ErrorReporter.Report((IRunSpaceContext)this, string.Format(ResourceStrings.kG(), (object)GetRunSpaceContext().GetRootRunSpace().HierarchicalName, (object)HierarchicalName));
					return;
				}
			}
		}

		public global::Engine.ICostCenter ParentCostCenter
		{
			get
			{
				if (parentCostCenter == null)
				{
					// A parent cost center named in the definition is preferred, and the owning
					// object run space is used when that name does not resolve to an ICostCenter.
					// A null result is not cached, so resolution runs again on the next access.
					parentCostCenter = ElementResolver.ResolveSpecificElement<global::App.Elements.ElementRunSpace>((IRunSpaceContext)this, definition.ParentCostCenter()) as global::Engine.ICostCenter;
					if (parentCostCenter == null)
					{
						parentCostCenter = ParentObjectRunSpace2;
					}
				}
				return parentCostCenter;
			}
		}

		public void UpdateCostStateAndRate(double costDelta, double rateDelta)
		{
			// The given deltas are added to this center's level and rate, and the state is
			// reinitialized with the sums.
			Cost.InitializeState(Cost.GetLevel() + costDelta, FloatComparer.A(Cost.GetRate() + rateDelta, 1E-08));
		}

		public double GetEffectiveCostRate()
		{
			return Cost.GetRate();
		}

		public override void Initialize(bool initializeStates, bool isRestart)
		{
			// Level and rate are read before base.Initialize, and they are written back with
			// InitializeState afterwards only when initializeStates is true.
			double currentCost = Cost.GetLevel();
			double currentRate = Cost.GetRate();
			base.Initialize(initializeStates, isRestart);
			if (initializeStates)
			{
				CheckForCircularParent();
				Cost.InitializeState(currentCost, currentRate);
				double initialCost = (double)definition.InitialCost().F(this, ParentObjectRunSpace2);
				double initialCostRate = (double)definition.InitialCostRate().F(this, ParentObjectRunSpace2);
				// Only a nonzero initial cost or rate changes anything. With current cost 0,
				// initial cost 100 and initial rate 0, ChangeBounds receives (100, 0), and
				// OnCostChanged is called directly so the centers get the change.
				if (initialCost != 0.0 || initialCostRate != 0.0)
				{
					Cost.ChangeBounds(currentCost + initialCost, currentRate + initialCostRate);
					OnCostChanged(Cost);
				}
			}
		}

		public override void Clear(global::App.Diagnostics.ResultKind kind)
		{
			// Dropping the cached parent makes ParentCostCenter resolve it again on its next
			// access.
			parentCostCenter = null;
			base.Clear(kind);
		}

		public override void GetReportedStatistics(global::App.Expressions3.IStatisticsArchive archive)
		{
			if (IsReportable())
			{
				string dataSource = definition.DataSource().e(this, ParentObjectRunSpace2);
				// A null or empty setting falls back to a default. Otherwise quotes, spaces and
				// tabs are trimmed from both ends, so a quoted "North" padded with spaces becomes
				// North.
				dataSource = ((dataSource == null || dataSource.Length == 0) ? Name : dataSource.Trim('"', ' ', '\t'));
				string category = definition.Category2().e(this, ParentObjectRunSpace2);
				category = ((category == null || category.Length == 0) ? global::Parsing.StatisticSubject.bJf : category.Trim('"', ' ', '\t'));
				string dataItem = definition.DataItem().e(this, ParentObjectRunSpace2);
				dataItem = ((dataItem == null || dataItem.Length == 0) ? global::Parsing.QueueStatisticNames.bJw : dataItem.Trim('"', ' ', '\t'));
				StatisticFlag flag;
				// A zero cost level is reported with Member0, and any other level is reported with
				// Member1.
				if (Cost.GetLevel() == 0.0)
				{
					flag = StatisticFlag.Member0;
				}
				else
				{
					flag = StatisticFlag.Member1;
				}
				archive.ReportStatistic(dataItem, StatisticGroup.bjj, category, (IDataSourceInfoProvider)this, Cost.GetLevel(), dataSource, flag, UnitType.Currency);
				base.GetReportedStatistics(archive);
			}
		}
	}
}
