/*
 * Handles an entity reaching this step while on a link. If the entity is not on this link (or BW
 * or Bw reports true), the step only traces and exits. On a link with a positive CellLength, it
 * measures the distance to the next cell boundary, adds MinimumCellsBeforeEngaging whole cells,
 * and if that total is positive starts a cell-range move with the token and exits with the
 * IsReportable result. Otherwise it stops or resumes the entity on the link, resets its rate from
 * the link and exits with false.
 */
using System;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Facility;
using App.Storage;
using App.Tokens;

namespace ProcessSteps
{
	/// <summary>
	/// Runtime instance of EngageStep; its only bound property is the minimum cell count read in
	/// Execute.
	/// </summary>
	class ConveyorEntryBehavior : DefinitionBase<EngageStep>
	{
		public ConveyorEntryBehavior(string name, ModelContext context) : base(name, context)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// The "as" cast leaves the field null if the found property is not an
			// ExpressionProperty.
			minimumCellsBeforeEngagingProperty = propertyGroup.A(ra => ra.Name == "MinimumCellsBeforeEngaging", RuleOrigin.Cod) as ExpressionProperty;
			base.BindToPropertyInstances();
		}

		private ExpressionProperty minimumCellsBeforeEngagingProperty;
		public ExpressionProperty MinimumCellsBeforeEngagingProperty()
		{
			return minimumCellsBeforeEngagingProperty;
		}

		/// <summary>
		/// Distances within 0.001 of a cell boundary, on either side, count as lying on that
		/// boundary.
		/// </summary>
		private const double cellTolerance = 0.001;
		public override void Execute(TokenRunSpace token)
		{
			// Get current location
			TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
			LinkRuntime link = ElementResolver.ResolveElement<LinkRuntime>(token, ElementResolver.ObjectType.ParentObject, null, false, false);
			// Any mismatch sends the token straight out with false; the link comparison is by
			// object reference.
			if (entity.CurrentLocationType != Dorvetec.EntityLocationType.Link || entity.BW() || entity.Bw() || (object)entity.bj() != link)
			{
				if (token.TraceFlag)
				{
					string message = String.Format(ResourceStrings.arD(), entity.HierarchicalName, link.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				PrimaryExit.A(token, false);
				return;
			}
		
			link.ApplyAutoAlign(entity);

			// Find position on belt increment
			if (link.CellLength() > 0)
			{
				// Offset is the absolute gap between the link's level and the entity's level, and
				// posn is how many whole cells fit in it.
				double offSet = Math.Abs(link.GetHierarchicalDisplayName().GetLevel() - ((Agent2)entity).IsReportable().Level());
				int posn = (int)Math.Floor(offSet / link.CellLength());
				// Example with CellLength 2, link level 10, entity level 3.5: offSet 6.5, posn 3,
				// remainder 0.5; the link level is higher, so disToNext = 2 - 0.5 = 1.5, and with
				// the levels swapped it would be 0.5.
				double disToNext = link.GetHierarchicalDisplayName().GetLevel() > ((Agent2)entity).IsReportable().Level() ? link.CellLength() - (offSet - posn * link.CellLength()) : offSet - posn * link.CellLength();
				// A remainder of 0.0005 or 1.9995 (CellLength 2) snaps to 0, so floating-point
				// error cannot produce an almost-full extra cell.
				if (disToNext < cellTolerance || link.CellLength() - disToNext < cellTolerance)
				{
					// on the next belt cell
					disToNext = 0;
				}

				// Get minimum cells
				int minA = (int)Math.Floor((double)MinimumCellsBeforeEngagingProperty().F(token, token.ParentObjectRunSpace2));
				disToNext += minA * link.CellLength();

				// With a distance of 0 and no extra cells, no move is started and control falls
				// through to the plain path below.
				if (disToNext > 0)
				{
					if (token.TraceFlag)
					{
						string message = String.Format(ResourceStrings.ard(), entity.HierarchicalName, link.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, message);
					}
					
					entity.SetSizeBindingPending(true);
					((Agent2)entity).IsReportable().a(0);
					// The rate passed is the negated link rate, and the token goes along as the
					// state object for the cell range.
					entity.StartCellRange(disToNext, -link.GetHierarchicalDisplayName().GetRate(), (object)token);
					PrimaryExit.A(token, entity.IsReportable());
					return;
				}
			}

			// Reached when CellLength is not positive or when the computed distance is not
			// positive.
			if (token.TraceFlag)
			{
				if (link.CellLength() > 0)
				{
					string message = String.Format(ResourceStrings.arb(), entity.HierarchicalName, link.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				else
				{
					string message = String.Format(ResourceStrings.arc(), entity.HierarchicalName, link.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
			}
			
			entity.SetParentCostCenterStale(true);
			// At the link's end, an entity with no collision stops on this link; a collided one
			// resumes with a null link.
			if (entity.IsAtEndOfLink())
			{
				if (!entity.HasCollided())
					entity.StopOnLink(link);
				else
					entity.ResumeOnLink((LinkRuntime)null);
			}
			((Agent2)entity).IsReportable().a(link.GetHierarchicalDisplayName().GetRate());
			entity.IsReportable().A((ObjectRunSpace)entity);

			PrimaryExit.A(token, false);

		}
	}
}
