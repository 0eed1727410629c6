/*
 * Defines the Transporter object class. Its schema adds three expression properties, and its
 * constructor adds a public ride station whose capacity and cost settings name those properties.
 * It creates TransporterInstance objects, adds the transporter interface processes, and maps names
 * and expressions from older saved models as they load. Its static element functions compute rider
 * counts during a run. Their inputs are a TransporterRunSpace's ride station queue, its
 * ReservedRiders, its loading and unloading counters, and the pickup visits queued at its outgoing
 * node.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Transporters
{
    internal class TransporterDefinition : EntityDefinition
    {
        public static readonly Guid ClassId = new Guid("{34DBE61D-0AD3-4041-A98C-BFE214625925}");
        public static readonly string ObjectClassName = "Transporter";
        public override ObjectClass MyObjectClass => ObjectClass.Transporter;

        // =================================================================================================
        protected override void DefineSchema ()
        {
            // The base schema runs first, so the inherited properties precede the three added
            // here.
            base.DefineSchema();

            // InitialRideCapacity
            ExpressionPropertyDefinition pInitialRideCapacity = new ExpressionPropertyDefinition("InitialRideCapacity");
            pInitialRideCapacity.Description = ResourceStrings.aWZ();
            pInitialRideCapacity.DisplayName = ResourceStrings.aWz();
            pInitialRideCapacity.CategoryName = ResourceStrings.dd();
            // A new transporter carries one rider unless the model sets another capacity.
            pInitialRideCapacity.DefaultString = "1";

            // TransportCostPerRider
            ExpressionPropertyDefinition pTransportCostPerRider = new ExpressionPropertyDefinition("TransportCostPerRider");
            pTransportCostPerRider.DisplayName = ResourceStrings.awd();
            pTransportCostPerRider.Description = ResourceStrings.awD();
            pTransportCostPerRider.DefaultString = "0.0";
            pTransportCostPerRider.CategoryName = ResourceStrings.Dc();
            pTransportCostPerRider.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);

            // TransportCostRate
            ExpressionPropertyDefinition pTransportCostRate = new ExpressionPropertyDefinition("TransportCostRate");
            pTransportCostRate.DisplayName = ResourceStrings.awe();
            pTransportCostRate.Description = ResourceStrings.awE();
            pTransportCostRate.DefaultString = "0.0";
            pTransportCostRate.CategoryName = ResourceStrings.Dc();
            pTransportCostRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);

            // TransporterInstance.BindPropertyInstanceReferences reads its three expression
            // properties by position, in this same order: capacity, cost per rider, cost rate.
            this.Bw().Add(pInitialRideCapacity);
            this.Bw().Add(pTransportCostPerRider);
            this.Bw().Add(pTransportCostRate);

            this.DefineObjectElements(ObjectClass.Transporter);
        }
        // =================================================================================================
        private TransporterDefinition (ExperimentRunner runner, ModelContext context = null) : base(ObjectClassName, runner, ClassId, context)
        {
            this.SetDescription(ResourceStrings.aWy());

            // RideStation
            StationElement rideStation = ((FacilityModel)this).A<StationElement>(StationDefinition.CreateStation("RideStation", HXo), ElementScope.Public);
            rideStation.Description = ResourceStrings.awb();
            rideStation.SetBoolValue(true);
            // Each station setting's HXJ is given the name of one of the properties from
            // DefineSchema. Initial capacity goes to InitialRideCapacity, cost per use to
            // TransportCostPerRider, and holding cost rate to TransportCostRate.
            rideStation.InitialCapacity().HXJ = "InitialRideCapacity";
            rideStation.CostPerUse().HXJ = "TransportCostPerRider";
            rideStation.HoldingCostRate().HXJ = "TransportCostRate";
        }
        public override FacilityModel CreateNewBaseClassDefinition()
        {
            // Builds a fresh, runner-less definition for the same context HXo.
            return TransporterDefinition.CreateDefinition(HXo);
        }
        public static TransporterDefinition CreateDefinition (ModelContext context)
        {
            return new TransporterDefinition(null, context);
        }
        public static TransporterDefinition GetFromContext (ModelContext context)
        {
            // Looks the definition up in the context under the dQm model key. The lookup is passed
            // creator, which builds a runner-less definition for the given context.
            return context.A<TransporterDefinition>(ModelContext.ModelKeys.dQm, creator);
        }

        private static readonly Func<ModelContext, TransporterDefinition> creator = (appContext) => new TransporterDefinition(null, appContext);

        public TransporterDefinition (string elementName, ExperimentRunner runner, FacilityModel parentClass, ModelContext appContext = null) : base(elementName, runner, parentClass, appContext)
        {
        }
        /// <summary>
        /// A class also counts as implicitly subclassed when its parent's model id is
        /// EntityDefinition.DefinitionGuid. That is the same entity definition
        /// ImplicitBaseClassCore returns.
        /// </summary>
        protected override bool IsImplicitlySubclassedFrom (FacilityModel parentClass)
        {
            if (base.IsImplicitlySubclassedFrom(parentClass))
            {
                return true;
            }
            return parentClass.GetModelId() == EntityDefinition.DefinitionGuid;
        }

        protected override FacilityModel ImplicitBaseClassCore
        { get { return EntityDefinition.GetFromContext(HXo); } }

        /// <summary>
        /// Casts index 1 of Elements3 to the ride station element that the constructor created.
        /// </summary>
        public new StationElement QualifiedName()
        { return (StationElement)this.Elements3[1]; }

        // =================================================================================================
        public override ObjectInstance CreateInstance (string UniqueInstanceKey)
        {
            // Model instances of a transporter are created with private scope.
            return new TransporterInstance(this, UniqueInstanceKey, ElementScope.Private);
        }
        public override void GetInterfaceProcessInformation (ICollection<INamedIndex> availableInterfaceProcesses)
        {
            base.GetInterfaceProcessInformation(availableInterfaceProcesses);
            // The base call supplies the entity processes, and the transporter interface processes
            // are appended after them.
            this.AddInterfaceProcessItems(availableInterfaceProcesses, typeof(Dorvetec.Containers.TransporterInterfaceProcess), ObjectClass.Transporter);
        }
        public override bool IsValidObjectType (ValidObjectType objectValidator)
        {
            // Matches the Transporter validator directly. Any other validator is passed to the
            // base class, so entity-level checks still succeed.
            return objectValidator == ValidObjectType.Transporter || base.IsValidObjectType(objectValidator);
        }
        public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.TransporterReference;
        public override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member10;

        // =================================================================================================
        public override PropertyDefinition GetPropertyForLoad (string propertyName, LoadContext context)
        {
            // When context.L() is 49 or less, a saved property named RideCapacity (matched by
            // NameComparer.a) loads into InitialRideCapacity. For example, an L() of 49 maps it,
            // while 50 leaves the name to the base class.
            if (context.L() <= 49 && NameComparer.a(propertyName, "RideCapacity"))
            {
                return this.Bw().A("InitialRideCapacity", RuleOrigin.Cod);
            }
            return base.GetPropertyForLoad(propertyName, context);
        }
        internal override void DoInterfaceProcessNameFixup (LoadContext context, ref string processName, ref string qualifiedProcessName)
        {
            // Each matched case here returns without calling the base fixup. Below 22, the
            // qualified name Transporter.OnRiderReservation becomes OnRiderReservationAccepted in
            // both the short and the qualified form.
            if (context.L() < 22 && !string.IsNullOrEmpty(qualifiedProcessName) && NameComparer.a(qualifiedProcessName, "Transporter.OnRiderReservation"))
            {
                processName = "OnRiderReservationAccepted";
                qualifiedProcessName = "Transporter.OnRiderReservationAccepted";
                return;
            }
            // Below 116, an OnRiderLoaded with no qualified name gets the Transporter qualifier
            // added.
            if (context.L() < 116 && NameComparer.a(processName, "OnRiderLoaded") && string.IsNullOrEmpty(qualifiedProcessName))
            {
                qualifiedProcessName = "Transporter.OnRiderLoaded";
                return;
            }
            base.DoInterfaceProcessNameFixup(context, ref processName, ref qualifiedProcessName);
        }
        internal override string GetPropertyValueFixup (LoadContext context, string value)
        {
            if (context.L() < 22)
            {
                // Replaces OnRiderReservation as a whole word, in any letter case, keeping the
                // characters on either side. For example, "x OnRiderReservation)" becomes "x
                // OnRiderReservationAccepted)". An existing "OnRiderReservationAccepted" does not
                // match, because a word character follows. The five-second timeout bounds each
                // replace.
                value = Regex.Replace(value, "(^|[^\\w_])(?i:OnRiderReservation)([^\\w_]|$)", "$1OnRiderReservationAccepted$2", RegexOptions.None, TimeSpan.FromSeconds(5));
            }
            return base.GetPropertyValueFixup(context, value);
        }

        // =================================================================================================
        [Dorvetec.Containers.ElementFunction("RideStationLoad")]
        public static double TimeCreated (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // RideStationLoad is the riders in the ride station's entry queue plus the reserved
            // riders. For example, 3 aboard and 2 reserved give 5.
            TransporterRunSpace transporter = targetElement as TransporterRunSpace;
            return transporter.IsReportable().EntryQueue().NumberInQueue + transporter.ReservedRiders;
        }
        [Dorvetec.Containers.ElementFunction("RideStationOverload")]
        public static double TimeInSystem (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // RideStationOverload is the load above less the station's capacity counter. For
            // example, 3 aboard plus 2 reserved against a capacity of 4 gives 1, and a negative
            // result means free seats remain.
            TransporterRunSpace transporter = targetElement as TransporterRunSpace;
            return transporter.IsReportable().EntryQueue().NumberInQueue + transporter.ReservedRiders - transporter.IsReportable().CapacityCounter().GetDoubleValue();
        }
        [Dorvetec.Containers.ElementFunction("NumberRiders")]
        public static double TotalDistanceTraveled (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // NumberRiders counts only the riders in the ride station's entry queue, not the
            // reservations.
            return (targetElement as TransporterRunSpace).IsReportable().EntryQueue().NumberInQueue;
        }
        [Dorvetec.Containers.ElementFunction("NumberRiders.Loading")]
        public static double PopulationNumberInSystem (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // NumberRiders.Loading returns numberRidersLoading through the run space's
            // GetRunSpaceContext.
            return (targetElement as TransporterRunSpace).GetRunSpaceContext();
        }
        [Dorvetec.Containers.ElementFunction("NumberRiders.Unloading")]
        public static double PopulationNumberInSystemMinimum (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // NumberRiders.Unloading returns numberRidersUnloading through GetNameWithDisplay.
            return (targetElement as TransporterRunSpace).GetNameWithDisplay();
        }
        [Dorvetec.Containers.DeprecatedElementFunction("RideCapacityRemaining")]
        public static double PopulationNumberInSystemMaximum (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // RideCapacityRemaining returns the ride station's AvailableSpace.
            return (targetElement as TransporterRunSpace).IsReportable().AvailableSpace();
        }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberRiders.CanDropoff")]
        public static double PopulationNumberInSystemAverage (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // The result is zero when OutgoingNode is null or nobody is aboard. Otherwise it
            // counts riders that are not already unloading and whose destination is OutgoingNode
            // itself or null. For example, 4 riders, 1 of them unloading, 2 bound for this node
            // and 1 with no destination give 3.
            TransporterRunSpace transporter = targetElement as TransporterRunSpace;
            if (transporter.OutgoingNode == null || transporter.IsReportable().EntryQueue().NumberInQueue == 0)
                return 0d;
            double count = 0d;
            using (var enumerator = transporter.IsReportable().EntryQueue().GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    TravelingEntity entity = enumerator.Current.E();
                    if (!entity.IsUnloadingFromTransporter())
                        if (ReferenceEquals(entity.DestinationNode, transporter.OutgoingNode) || (entity.DestinationNode == null))
                            count++;
                }
            }
            return count;
        }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberRiders.CanPickup")]
        public static double PopulationTimeInSystemMinimum (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // The result is zero when OutgoingNode is null or fewer than one seat is free.
            // Otherwise it counts the pickup visits queued at the outgoing node that CanPickUpAt
            // accepts for this transporter. The count stops once it equals the free space, so 2
            // free seats with 5 acceptable visits return 2. processLogicInfo is passed on as a
            // TokenRunSpace, which is null when the context is some other type.
            TransporterRunSpace transporter = targetElement as TransporterRunSpace;
            if (transporter.OutgoingNode == null || transporter.IsReportable().AvailableSpace() < 1d)
                return 0d;

            QueueState<NodeRidePickupVisit> visits = transporter.OutgoingNode.GetRunSpaceContext();
            double count = 0d;
            using (var enumerator = visits.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.E().CanPickUpAt(transporter, processLogicInfo as TokenRunSpace, false))
                    {
                        count++;
                        if (count == transporter.IsReportable().AvailableSpace())
                            break;
                    }
                }
            }
            return count;
        }

        // Deprecated element functions
        [Dorvetec.Containers.DeprecatedElementFunction("RemainingRideCapacity")]
        public static double PopulationTimeInSystemMaximum (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            // The three deprecated names below forward unchanged to the functions above.
            return PopulationNumberInSystemMaximum(targetElement, processLogicInfo);
        }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberRidersCanDropoff")]
        public static double PopulationTimeInSystemAverage (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            return PopulationNumberInSystemAverage(targetElement, processLogicInfo);
        }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberRidersCanPickup")]
        public static double PopulationTimeInSystemNumberObservations (ElementRunSpace targetElement, IRunSpaceContext processLogicInfo)
        {
            return PopulationTimeInSystemMinimum(targetElement, processLogicInfo);
        }
    }
}
