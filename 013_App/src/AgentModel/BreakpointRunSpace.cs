/*
 * Per-run state for a BreakpointElement: it caches the two transfer constraints evaluated at reset
 * and keeps a location that SetLocation replaces. It evaluates the forward and reverse distance
 * expressions for each traveling entity. Entering tokens are handed to the owner's
 * TryTriggerBreakpoint unless the token is paused or the run is stopped.
 */
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Engine;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace AgentModel
{
    internal class BreakpointRunSpace : ObjectRunSpace
    {
        /// <summary>
        /// Null when the definition is not a BreakpointElement, which is why Initialize checks it.
        /// </summary>
        private BreakpointElement owner;
        /// <summary>
        /// Both constraints hold the enum's default until Initialize runs with resetState true.
        /// </summary>
        private TransferConstraintsType inputConstraint;
        private TransferConstraintsType outputConstraint;
        /// <summary>
        /// Starts at the element's initial location, and SetLocation overwrites it whatever the
        /// mode.
        /// </summary>
        private Location2 location;

        public new BreakpointElement IsReportable()
        {
            return owner;
        }

        public BreakpointRunSpace(ObjectRunSpace parentRunSpace, SimulationRun run, AttachedObjectType elementDefinition)
            : base(parentRunSpace, run, elementDefinition)
        {
            location = elementDefinition.InitialLocation;
            owner = Definition as BreakpointElement;
        }

        public new bool EnqueueEntity(TokenRunSpace token)
        {
            // A paused token or a stopped run returns false without consulting the breakpoint;
            // otherwise the result is true only when the owner halted the run.
            if (token.IsPaused() || ((ElementRunSpace)this).GetRunSpaceContext().GetIsStopped())
            {
                return false;
            }
            return owner.TryTriggerBreakpoint(token, ParentObjectRunSpace2);
        }

        public TransferConstraintsType GetInputConstraint()
        {
            return inputConstraint;
        }

        public new TransferConstraintsType GetHierarchicalDisplayName()
        {
            return outputConstraint;
        }

        public double ComputeForwardDistance(TravelingEntity entity)
        {
            return EvaluateDistance(entity, owner.GetForwardDistanceSource());
        }

        public double ComputeReverseDistance(TravelingEntity entity)
        {
            return EvaluateDistance(entity, owner.GetReverseDistanceSource());
        }

        private double EvaluateDistance(TravelingEntity entity, ExpressionProperty distanceSource)
        {
            double distance;
            // The proxy comes from the run space pool and is disposed by the using block once the
            // expression has been evaluated.
            using (ElementRunSpaceProxy proxy = ((ElementRunSpace)this).GetRunSpaceContext().GetRunSpacePool().Acquire(entity, this, ParentObjectRunSpace2, null))
            {
                distance = (double)distanceSource.Evaluate(proxy, proxy.ParentRunSpace, true);
                // A negative result is reported but still returned; a value of -2 produces an
                // error and the method returns -2.
                if (distance < 0d)
                {
                    // Only the message uses the converted value and unit label; the returned
                    // distance keeps its unconverted units.
                    double displayedDistance = ((ElementRunSpace)this).GetRunSpaceContext().ConvertUnits(distance, (UnitType)1);
                    string unitLabel = ((ElementRunSpace)this).GetRunSpaceContext().GetUnitLabel((UnitType)1) + " ";
                    ErrorReporter.Report(this, string.Format(ResourceStrings.NegativeDistanceError, displayedDistance.ToString(), unitLabel, distanceSource.GetExpressionText()));
                }
            }
            return distance;
        }

        public override void Initialize(bool resetState, bool restart)
        {
            base.Initialize(resetState, restart);
            // A restart without resetState keeps the constraint values from the previous
            // evaluation.
            if (resetState && owner != null)
            {
                inputConstraint = (TransferConstraintsType)owner.GetInputConstraintSource().GetEnumValue(this, ParentObjectRunSpace2);
                outputConstraint = (TransferConstraintsType)owner.GetOutputConstraintSource().GetEnumValue(this, ParentObjectRunSpace2);
            }
        }

        public virtual bool SupportsRuntimeLocationAssignment
        {
            get { return true; }
        }

        public override void SetLocation(Location2 newLocation, ObjectRunSpace.LocationAssignmentMode mode)
        {
            location = newLocation;
        }

        protected override Location2 LocationCore
        {
            get { return location; }
        }

        protected override IElementData CreateElementData()
        {
            return new ElementRuntimeData(this);
        }

        public new bool GetNameWithDisplay()
        {
            // Returns true at the first attached node whose run space reports
            // IsParentCostCenterStale, and false when there are no nodes.
            foreach (TransferNode node in GetHierarchicalNameWithDisplay())
            {
                if (node.IsParentCostCenterStale())
                {
                    return true;
                }
            }
            return false;
        }

        internal new IEnumerable<TransferNode> GetHierarchicalNameWithDisplay()
        {
            // The mapping is lazy: each enumeration resolves every attached node's run space
            // again, in AssociatedNodes order.
            return owner.AssociatedNodes.Select(node => node.GetRunSpace(ParentObjectRunSpace2) as TransferNode);
        }
    }
}
