/*
 * Models a disengage step that releases a traveling entity from the link it is engaged with. The
 * definition declares one travel-rate expression defaulting to Entity.DesiredSpeed. Execute
 * resolves the token's associated entity and the parent link. It then either changes the entity's
 * current desired speed, clears its engagement when it is already disengaged, or only traces that
 * it cannot disengage. Each path ends on the primary exit.
 */
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    #region IStepDefinition

    [Dorvetec.Containers.StepCategory("Link")]
    internal class DisengageStepDefinition : TypedStep<DisengageStepDefinition>
    {
        public DisengageStepDefinition(ModelContext context) : base("Disengage", context, default((string, string, string)?))
        {
            SetDescription(ResourceStrings.DisengageStepDescription);

            ExpressionPropertyDefinition EntityMovementRate = new ExpressionPropertyDefinition("EntityMovementRate");
            EntityMovementRate.DisplayName = ResourceStrings.EntityMovementRateDisplayName;
            EntityMovementRate.Description = ResourceStrings.EntityMovementRateDescription;
            EntityMovementRate.DefaultString = "Entity.DesiredSpeed";
            EntityMovementRate.CategoryName = ResourceStrings.CategoryAdvanced();
            EntityMovementRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.TravelRate);
            EntityMovementRate.SetDefaultUnitSubType(0);

            GetPropertyDefinitions().Add(EntityMovementRate);
        }

        public override ObjectInstance CreateInstance(string nameOrLabel)
        {
            DisengageStep result = new DisengageStep(nameOrLabel, Context);
            return result;
        }
    }

    #endregion

    #region IStepInstance

    internal class DisengageStep : DefinitionBase<DisengageStepDefinition>
    {
        /// <summary>
        /// Set by BindToPropertyInstances and exposed read-only through EntityMovementRateProperty;
        /// null until binding runs or if the found property is not an ExpressionProperty.
        /// </summary>
        private ExpressionProperty _entityMovementRatePropertyInstance;

        #region Constructor

        /// <summary>
        /// Constructs a Disengage step instance.
        /// </summary>
        /// <param name="nameOrLabel">A unique object name or step label for this step.</param>
        /// <param name="context">The model context that is creating this step.</param>
        public DisengageStep(string nameOrLabel, ModelContext context)
            : base(nameOrLabel, context)
        {
        }

        #endregion

        protected override void BindToPropertyInstances()
        {
            _entityMovementRatePropertyInstance = propertyGroup.FindProperty(p => p.Name == "EntityMovementRate", RuleOrigin.Definition) as ExpressionProperty;
            base.BindToPropertyInstances();
        }

        public ExpressionProperty EntityMovementRateProperty
        {
            get { return _entityMovementRatePropertyInstance; }
        }

        #region IDisengageStep Members

        public override void Execute(TokenRunSpace token)
        {
            // The entity is resolved as the associated object and the link as the parent object,
            // with no property to select either.
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            LinkRuntime engagedObject = ElementResolver.ResolveElement<LinkRuntime>(token, ElementResolver.ObjectType.ParentObject, null, false, false);

            // This branch covers an entity engaged with another object, or one whose IsEngaged is
            // false. If it is still tied to this link and not yet disengaged, only its speed
            // changes; otherwise the step just traces that it cannot disengage.
            if ((entity.EngagedObject != engagedObject) || !entity.IsEngaged)
            {
                if (entity.EngagedObject == engagedObject && !entity.IsDisengaged)
                {
                    double value = (double)EntityMovementRateProperty.Evaluate(token, token.ParentObjectRunSpace2);
                    if (token.TraceFlag)
                    {
                        // The movement rate is formatted through FormatTimeValue with the
                        // TravelRate unit type, and the unit text comes from GetDisplayString.
                        string messageGenericInfo = string.Format(ResourceStrings.TraceDisengageMovementRate, entity.HierarchicalName, engagedObject.HierarchicalName, token.GetRunSpaceContext().FormatTimeValue(value, UnitType.TravelRate).ToString(), token.GetRunSpaceContext().GetDisplayString(UnitType.TravelRate));
                        token.traceMethod(token, ExperimentPhase.Member0, messageGenericInfo);
                    }

                    ((Agent2)entity).IsReportable().ChangeCurrentMovementDesiredSpeed(value);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string messageCanNot = string.Format(ResourceStrings.TraceCannotDisengage, entity.HierarchicalName, engagedObject.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, messageCanNot);
                    }
                }
                PrimaryExit.Continue(token, false);
                return;
                
            }

            // From here the entity is engaged with this link. If it is already disengaged, its
            // engagement is cleared: the cost center flag is reset, EngagedObject is set to null
            // and OnDisengageFromObject is called, in that order.
            if (entity.IsDisengaged)
            {
                if (token.TraceFlag)
                {
                    string messageAlreadyDisengaged = string.Format(ResourceStrings.TraceAlreadyDisengaged, entity.HierarchicalName, engagedObject.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, messageAlreadyDisengaged);
                }

                entity.SetParentCostCenterStale(false);
                entity.EngagedObject = null;
                entity.OnDisengageFromObject();
            }
            else
            {
                // Otherwise the engagement stays in place and only the entity's current desired
                // speed changes to the evaluated rate, e.g. a rate of 1.5 becomes its current
                // movement speed.
                double value = (double)EntityMovementRateProperty.Evaluate(token, token.ParentObjectRunSpace2);
                if (token.TraceFlag)
                {
                    string messageGenericInfo = string.Format(ResourceStrings.TraceDisengaging, entity.HierarchicalName, engagedObject.HierarchicalName, token.GetRunSpaceContext().FormatTimeValue(value, UnitType.TravelRate).ToString(), token.GetRunSpaceContext().GetDisplayString(UnitType.TravelRate));
                    token.traceMethod(token, ExperimentPhase.Member0, messageGenericInfo);
                }

                entity.SetParentCostCenterStale(false);
                ((Agent2)entity).IsReportable().ChangeCurrentMovementDesiredSpeed(value);
            }

            // Every path reaches the primary exit; none uses the alternate exit.
            PrimaryExit.Continue(token, false);
        }

        #endregion
    }

    #endregion
}
