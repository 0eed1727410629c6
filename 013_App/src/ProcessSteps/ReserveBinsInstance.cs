/*
 * Runs the ReserveBins step. It resolves the traveling entity from EntityType and EntityObject,
 * then rents a StockReserver from the run-space pool for that entity and the selection rules. It
 * keeps reserving stock for the entity's requirements until a full pass reserves nothing or the
 * reserver's Storage stops being the entity. Each successful reservation is written to the save
 * state and may send a second token through AlternateExit. The arriving token leaves through
 * PrimaryExit once reserving ends.
 */
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Logs;

namespace ProcessSteps;

class ReserveBinsInstance : DefinitionBase<ReserveBinsDefinition>
{
    RepeatGroup selectionRules;

    StateReference saveStockReservationReference;

    StateReference savePhaseNumber;

    StateReference saveStartingStorageAreaReference;

    ExpressionProperty minimumStockReservationQuantity;

    ExpressionProperty maximumStockReservationQuantity;

    EnumPropertyItem entityType;

    ObjectReferenceProperty entityObject;

    public ReserveBinsInstance(string name, ModelContext context) : base(name, context)
    {
    }

    protected override void BindToPropertyInstances()
    {
        // These casts are explicit, so an instance of another type throws InvalidCastException
        // instead of leaving the field null.
        selectionRules = (RepeatGroup)propertyGroup.A((PropertyInstance sp) => sp.Name == "SelectionRules", RuleOrigin.Cod);
        saveStockReservationReference = (StateReference)propertyGroup.A((PropertyInstance sp) => sp.Name == "SaveStockReservationReference", RuleOrigin.Cod);
        savePhaseNumber = (StateReference)propertyGroup.A((PropertyInstance sp) => sp.Name == "SavePhaseNumber", RuleOrigin.Cod);
        saveStartingStorageAreaReference = (StateReference)propertyGroup.A((PropertyInstance sp) => sp.Name == "SaveStartingStorageAreaReference", RuleOrigin.Cod);
        minimumStockReservationQuantity = (ExpressionProperty)propertyGroup.A((PropertyInstance sp) => sp.Name == "MinimumStockReservationQuantity", RuleOrigin.Cod);
        maximumStockReservationQuantity = (ExpressionProperty)propertyGroup.A((PropertyInstance sp) => sp.Name == "MaximumStockReservationQuantity", RuleOrigin.Cod);
        entityType = (EnumPropertyItem)propertyGroup.A((PropertyInstance sp) => sp.Name == "EntityType", RuleOrigin.Cod);
        entityObject = (ObjectReferenceProperty)propertyGroup.A((PropertyInstance sp) => sp.Name == "EntityObject", RuleOrigin.Cod);
        base.BindToPropertyInstances();
    }

    public RepeatGroup SelectionRules()
    {
        return selectionRules;
    }

    private void SetSelectionRules(RepeatGroup value)
    {
        selectionRules = value;
    }

    public StateReference SaveStockReservationReference()
    {
        return saveStockReservationReference;
    }

    private void SetSaveStockReservationReference(StateReference value)
    {
        saveStockReservationReference = value;
    }

    public StateReference SavePhaseNumber()
    {
        return savePhaseNumber;
    }

    private void SetSavePhaseNumber(StateReference value)
    {
        savePhaseNumber = value;
    }

    public StateReference SaveStartingStorageAreaReference()
    {
        return saveStartingStorageAreaReference;
    }

    private void SetSaveStartingStorageAreaReference(StateReference value)
    {
        saveStartingStorageAreaReference = value;
    }

    public ExpressionProperty MinimumStockReservationQuantity()
    {
        return minimumStockReservationQuantity;
    }

    private void SetMinimumStockReservationQuantity(ExpressionProperty value)
    {
        minimumStockReservationQuantity = value;
    }

    public ExpressionProperty MaximumStockReservationQuantity()
    {
        return maximumStockReservationQuantity;
    }

    private void SetMaximumStockReservationQuantity(ExpressionProperty value)
    {
        maximumStockReservationQuantity = value;
    }

    public EnumPropertyItem EntityType()
    {
        return entityType;
    }

    private void SetEntityType(EnumPropertyItem value)
    {
        entityType = value;
    }

    public ObjectReferenceProperty EntityObject()
    {
        return entityObject;
    }

    private void SetEntityObject(ObjectReferenceProperty value)
    {
        entityObject = value;
    }

    public override void Execute(TokenRunSpace context)
    {
        // Both properties are evaluated in this token's context. A null entity, or one without
        // ElementData, skips reserving and goes straight to the primary exit.
        TravelingEntity? entityRoute = ElementResolver.ResolveElementFromObject<TravelingEntity>(context, EntityType(), EntityObject(), /* Entity Type, Entity */ false, false);
        if (entityRoute?.ElementData != null)
        {
            // The reserver is rented once per execution and handed back to the same pool after the
            // loop.
            StockReserver reservationSelectionProcess = (context as ElementRunSpace).GetRunSpaceContext().GetStockReserverPool().Rent(entityRoute, context, SelectionRules());
            // ruleIndex indexes the entity's requirements. The list is fetched again through
            // GetRequirements on every check, so its Count is re-read each time.
            var ruleIndex = 0;
            // The loop also stops as soon as the reserver's Storage is no longer this entity; this
            // is checked before each requirement.
            while (entityRoute == reservationSelectionProcess.Storage && ruleIndex < entityRoute.ElementData.GetRequirements().Count)
            {
                // Only requirements with an unreserved quantity above zero are tried. A true
                // TryReserve that yields a null result counts as a miss.
                if (entityRoute.ElementData.GetRequirements()[ruleIndex].GetUnreservedQuantity() > 0d
                    && reservationSelectionProcess.TryReserve(entityRoute.ElementData.GetRequirements()[ruleIndex], SavePhaseNumber(), SaveStartingStorageAreaReference(), MinimumStockReservationQuantity(), MaximumStockReservationQuantity(), out var result)
                    && result is not null)
                {
                    SaveStockReservation(context, result);
                    // Resetting to 0 rescans from the first requirement after every reservation.
                    // For example, with three requirements a hit on index 2 restarts at 0, and
                    // only a pass over 0, 1 and 2 with no hit ends the loop at 3.
                    ruleIndex = 0;
                    continue;
                }
                else//Continue as a rule did not find a matching stock location or item.
                {
                    // A miss moves on to the next requirement without resetting.
                    ++ruleIndex;
                }
            }
            (context as ElementRunSpace).GetRunSpaceContext().GetStockReserverPool().Return(reservationSelectionProcess);
        }
        // This line is reached whether or not an entity was found or anything was reserved.
        PrimaryExit.A(context, true);
    }

    /// <summary>
    /// Called once per successful reservation. It writes the marker into the configured state and
    /// may emit an extra token.
    /// </summary>
    private void SaveStockReservation(TokenRunSpace context, Marker stockReservation)
    {
        App.Expressions3.StateReference AdConnectorPhaseNumber = ElementResolver.ResolveStateOfType(context, SaveStockReservationReference(), ElementResolver.StateValueDataType.StorageStockReservationReference);
        // The marker is assigned only when the resolved state's Kind is 0. Otherwise the
        // assignment is skipped, but the alternate exit is still checked.
        if (AdConnectorPhaseNumber.Kind == 0)
        {
            StateVariableAssigner.Assign(context, new ResolvedSlot<StateReference>(SaveStockReservationReference()), AdConnectorPhaseNumber, stockReservation);
        }
        // When AlternateExit.bI() is true, a TokenRunSpace is obtained from the process flow using
        // this token's parent link, parent, entity, active resource and table rows. It is sent
        // through AlternateExit, so each reservation can yield one token there while the original
        // keeps looping.
        if (AlternateExit.bI())
        {
            TokenRunSpace reservedToken = context.GetProcessFlow()
                .A(context, this, context.ParentLink, context.Parent, context.GetEntity(), context.ActiveResource, context.TableRows);
            AlternateExit.A(reservedToken, true);
        }
    }
}
