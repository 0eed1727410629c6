namespace App.Inventory
{
	using System;
	using System.Collections.Generic;
	using AddInContexts;
	using AgentStatistics;
	using App.Bindings;
	using App.Elements;
	using App.Facility;
	using App.FunctionBases;
	using App.Model;
	using App.Properties;
	using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
	using App.Storage;
	using AutoCompleteProviders;
	using Constraints;
	using Engine;
	using Logs;
	using Dorvetec;
	using Dorvetec.DorvetecEnums;
	using Dorvetec.Containers;

	/// <summary>
	/// ElementDefinition class contains all static properties and methods associated with a Element.
	///	Examples are MaterialName and OnReplenishmentOrderProcess.
	///
	/// An ElementDefinition is a special kind of class that derives from the base ElementDefinitionBase.
	/// By creating a new type derived from ElementDefinitionBase, we can define the static characteristics
	/// of elements in the framework.
	/// </summary>
	class InventoryElement2 : ElementDefinitionBase
	{
		/// <summary>
		/// Defines the static shape of Inventory elements. The order in which properties are added
		/// here is kept in the property list, and the switch properties below hold references to
		/// earlier ones, so an enum property must be created before any property that refers to it.
		/// </summary>
		public InventoryElement2(ModelContext context) : base ("Inventory", context)
		{
			this.Image = ResourceStrings.InventoryImage();

			// The material reference is optional and starts empty.
			this.GetPropertyDefinitions().Add(new ElementReferenceProperty("MaterialName", typeof(InventoryElement3))
			{
				DisplayName = ResourceStrings.MaterialNamePropertyTitle(),
				Description = ResourceStrings.MaterialNamePropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = string.Empty,
				RequiredValue = false,
			});

			// The site reference accepts any object type and is optional.
			this.GetPropertyDefinitions().Add(new ObjectReferenceProperty("SiteObjectName", ValidObjectType.Any)
            {
                DisplayName = ResourceStrings.SitePropertyTitle(),
                Description = ResourceStrings.SitePropertyDescription(),
                CategoryName = ResourceStrings.MainCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false,
            });

            // The initial quantity is an expression, so it can be computed rather than fixed. Its
            // default is zero stock.
            this.GetPropertyDefinitions().Add(new ExpressionPropertyDefinition("InitialQuantity")
			{
				DisplayName = ResourceStrings.InitialQuantityPropertyTitle(),
				Description = ResourceStrings.InitialQuantityPropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = "0.0",
			});

			// ReviewPeriod is kept in a variable because several later properties switch their
			// required status on its numeric value.
			EnumPropertyDefinition reviewPeriodProperty = new EnumPropertyDefinition("ReviewPeriod", typeof(InventoryReviewPeriod))
			{
				DisplayName = ResourceStrings.ReviewPeriodPropertyTitle(),
				Description = ResourceStrings.ReviewPeriodPropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = InventoryReviewPeriod.Manual.ToString(),
			};
			this.GetPropertyDefinitions().Add(reviewPeriodProperty);

			ElementReferenceProperty reviewTimerNameProperty = new ElementReferenceProperty("ReviewTimerName", typeof(TimerInstance))
			{
				DisplayName = ResourceStrings.ReviewTimerNamePropertyTitle(),
				Description = ResourceStrings.ReviewTimerNamePropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = string.Empty,
				RequiredValue = false,
				RequiredValueSwitchNumericProperty = reviewPeriodProperty,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
			};
			// The timer reference is required only while the numeric value of ReviewPeriod equals
			// 2.0. This number is compared against the enum's underlying value, so renumbering or
			// reordering InventoryReviewPeriod silently moves the condition to a different option.
			reviewTimerNameProperty.SetRequiredValueSwitchNumericConditionValue(2.0);
			this.GetPropertyDefinitions().Add(reviewTimerNameProperty);

			ReplenishmentPolicyDefinition replenishmentPolicyProperty = new ReplenishmentPolicyDefinition("ReplenishmentPolicy")
			{
				DisplayName = ResourceStrings.ReplenishmentPolicyPropertyTitle(),
				Description = ResourceStrings.ReplenishmentPolicyPropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				RequiredValueSwitchNumericProperty = reviewPeriodProperty,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			// Replenishment policy is required whenever the numeric ReviewPeriod value is not 0.0.
			// Like the timer condition above, this depends on the enum's underlying numbering
			// rather than on a member name.
			replenishmentPolicyProperty.SetRequiredValueSwitchNumericConditionValue(0.0);
			this.GetPropertyDefinitions().Add(replenishmentPolicyProperty);

			BooleanPropertyDefinition logInventoryReviewsProperty = new BooleanPropertyDefinition("LogInventoryReviews")
			{
				DisplayName = ResourceStrings.LogInventoryReviewsPropertyTitle(),
				Description = ResourceStrings.LogInventoryReviewsPropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = "False",
				RequiredValueSwitchNumericProperty = reviewPeriodProperty,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			logInventoryReviewsProperty.SetRequiredValueSwitchNumericConditionValue(0.0);
			this.GetPropertyDefinitions().Add(logInventoryReviewsProperty);

			// The replenishment-order process is tied to the same ReviewPeriod switch as the
			// policy.
			ElementReferenceProperty onReplenishmentOrderProcessProperty = new ElementReferenceProperty("OnReplenishmentOrderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnReplenishmentOrderProcessPropertyTitle(),
				Description = ResourceStrings.OnReplenishmentOrderProcessPropertyDescription(),
				CategoryName = ResourceStrings.MainCategoryName(),
				DefaultString = string.Empty,
				RequiredValue = false,
				RequiredValueSwitchNumericProperty = reviewPeriodProperty,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			onReplenishmentOrderProcessProperty.SetRequiredValueSwitchNumericConditionValue(0.0);
			// Process return values are turned off for this reference, and for the other process
			// references below.
			onReplenishmentOrderProcessProperty.AllowProcessReturnValues = false;
			this.GetPropertyDefinitions().Add(onReplenishmentOrderProcessProperty);

			// Allocation ranking defaults to FIFO. The expression below becomes its child and is
			// switched by it.
			EnumPropertyDefinition allocationRankingRuleProperty = new EnumPropertyDefinition("AllocationRankingRule", typeof(QueueRanking))
            {
                DisplayName = ResourceStrings.AllocationRankingRulePropertyTitle(),
                Description = ResourceStrings.AllocationRankingRulePropertyDescription(),
                CategoryName = ResourceStrings.AllocationCategoryName(),
                DefaultString = QueueRanking.FirstInFirstOut.ToString(),
            };
			this.GetPropertyDefinitions().Add(allocationRankingRuleProperty);

			ExpressionPropertyDefinition allocationRankingExpressionProperty = new ExpressionPropertyDefinition("AllocationRankingExpression")
			{
				DisplayName = ResourceStrings.AllocationRankingExpressionPropertyTitle(),
				Description = ResourceStrings.AllocationRankingExpressionPropertyDescription(),
				CategoryName = ResourceStrings.AllocationCategoryName(),
				DefaultString = "0.0",
				ParentProperty = allocationRankingRuleProperty,
				RequiredValueSwitchNumericProperty = allocationRankingRuleProperty,
				SwitchNumericCondition = SwitchNumericConditions.GreaterThan,
			};
			// The ranking expression is required only when the numeric value of
			// AllocationRankingRule is greater than 1.0. Any QueueRanking member added with a
			// value above 1 will therefore also demand an expression.
			allocationRankingExpressionProperty.SetRequiredValueSwitchNumericConditionValue(1.0);
			this.GetPropertyDefinitions().Add(allocationRankingExpressionProperty);

            // An empty default leaves these allocation conditions unset, and they are optional.
            this.GetPropertyDefinitions().Add(new ExpressionPropertyDefinition("AssumeInfiniteAvailabilityCondition")
            {
                DisplayName = ResourceStrings.AssumeInfiniteAvailabilityConditionPropertyTitle(),
                Description = ResourceStrings.AssumeInfiniteAvailabilityConditionPropertyDescription(),
                CategoryName = ResourceStrings.AllocationCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false,
            });

            this.GetPropertyDefinitions().Add(new ExpressionPropertyDefinition("AllowPartialAllocationCondition")
            {
                DisplayName = ResourceStrings.AllowPartialAllocationConditionPropertyTitle(),
                Description = ResourceStrings.AllowPartialAllocationConditionPropertyDescription(),
                CategoryName = ResourceStrings.AllocationCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false,
            });

			// Backorder policy defaults to Always. The four properties that follow are
			// its children.
			EnumPropertyDefinition allowBackorderPolicyProperty = new EnumPropertyDefinition("AllowBackorderPolicy", typeof(AllowBackorderPolicy))
            {
                DisplayName = ResourceStrings.AllowBackorderPolicyPropertyTitle(),
                Description = ResourceStrings.AllowBackorderPolicyPropertyDescription(),
                CategoryName = ResourceStrings.AllocationCategoryName(),
                DefaultString = AllowBackorderPolicy.Always.ToString(),
            };
			this.GetPropertyDefinitions().Add(allowBackorderPolicyProperty);

			// Unlike the properties above, these backorder switches use a comma-separated list of
			// enum member names. They follow renames only because the text is built from the enum
			// members inside the interpolated string.
			this.GetPropertyDefinitions().Add(new ExpressionPropertyDefinition("BalkConditionOrProbability")
			{
				DisplayName = ResourceStrings.BalkConditionOrProbabilityPropertyTitle(),
				Description = ResourceStrings.BalkConditionOrProbabilityPropertyDescription(),
				ParentProperty = allowBackorderPolicyProperty,
				DefaultString = "0.0",
				RequiredValueSwitchNumericProperty = allowBackorderPolicyProperty,
				RequiredValueSwitchNumericConditionText = $"{AllowBackorderPolicy.Conditional},{AllowBackorderPolicy.Probabilistic}",
			});

			// The balk process is required under Never and both balk policies, but not
			// under Always. Under Always a request is never turned away.
			this.GetPropertyDefinitions().Add(new ElementReferenceProperty("OnBalkedAtBackorderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnBalkedAtBackorderProcessPropertyTitle(),
				Description = ResourceStrings.OnBalkedAtBackorderProcessPropertyDescription(),
				ParentProperty = allowBackorderPolicyProperty,
				DefaultString = string.Empty,
				RequiredValue = false,
				RequiredValueSwitchNumericProperty = allowBackorderPolicyProperty,
				RequiredValueSwitchNumericConditionText = $"{AllowBackorderPolicy.Never},{AllowBackorderPolicy.Conditional},{AllowBackorderPolicy.Probabilistic}",
				AllowProcessReturnValues = false,
			});

			ExpressionPropertyDefinition backorderMaxWaitTimeProperty = new ExpressionPropertyDefinition("BackorderMaxWaitTime")
			{
				DisplayName = ResourceStrings.BackorderMaxWaitTimePropertyTitle(),
				Description = ResourceStrings.BackorderMaxWaitTimePropertyDescription(),
				ParentProperty = allowBackorderPolicyProperty,
			};
			// The unit type is set to Time so that the expression is read in the model's time
			// units.
			backorderMaxWaitTimeProperty.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
			// The default is the text "Infinity" for an expression, so by default a backorder
			// waits without limit and never reneges.
			backorderMaxWaitTimeProperty.DefaultString = "Infinity";
			backorderMaxWaitTimeProperty.RequiredValueSwitchNumericProperty = allowBackorderPolicyProperty;
			// The max wait and reneging process are required for every policy that can leave a
			// request on backorder, which excludes Never. Reneging needs a waiting
			// request.
			backorderMaxWaitTimeProperty.RequiredValueSwitchNumericConditionText = $"{AllowBackorderPolicy.Always},{AllowBackorderPolicy.Conditional},{AllowBackorderPolicy.Probabilistic}";
			this.GetPropertyDefinitions().Add(backorderMaxWaitTimeProperty);

			this.GetPropertyDefinitions().Add(new ElementReferenceProperty("OnRenegedBackorderProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnRenegedBackorderProcessPropertyTitle(),
				Description = ResourceStrings.OnRenegedBackorderProcessPropertyDescription(),
				ParentProperty = allowBackorderPolicyProperty,
				DefaultString = string.Empty,
				RequiredValue = false,
				RequiredValueSwitchNumericProperty = allowBackorderPolicyProperty,
				RequiredValueSwitchNumericConditionText = $"{AllowBackorderPolicy.Always},{AllowBackorderPolicy.Conditional},{AllowBackorderPolicy.Probabilistic}",
				AllowProcessReturnValues = false,
			});

            // State Variables
            this.GetStates().Add(new StateVariable2("QuantityInStock", false, false) { Description = ResourceStrings.QuantityInStockDescription() });
			// QuantityOnOrder is a separate state from QuantityInStock.
			this.GetStates().Add(new StateVariable2("QuantityOnOrder", false, false) { Description = ResourceStrings.QuantityOnOrderDescription() });

			// The queue holds StockRequirement items in the material allocation queue kind.
			var allocationQueue = new QueueDefinition<StockRequirement>("AllocationQueue", QueueStateType.MaterialAllocationQueue)
			{
				Description = ResourceStrings.AllocationQueueDescription(),
			};
			// Allowing removal lets requests leave the allocation queue before they are allocated,
			// for example when they renege.
			allocationQueue.CanRemove = true;
			this.GetStates().Add(allocationQueue);
		}

		/// <summary>
		/// This factory method creates a new instance of an Inventory element.
		/// </summary>
		public static InventoryElement Create(string name, ModelContext context)
		{
			// The cached definition is shared per context, so all Inventory elements in a model
			// are created from one definition instance. The cast holds because CreateInstance
			// below always returns an InventoryElement.
			return (InventoryElement)GetCachedDefinition(typeof(InventoryElement2), context).CreateInstance(name);
		}


		#region Type Overrides

		/// <summary>
		/// This property returns the data type of IElement associated with this definition.
		/// </summary>
		public override Type ElementType => typeof(InventoryElement);

		/// <summary>
		/// This property returns the type of run space associated with this definition.
		/// </summary>
		public override Type RunSpaceType => typeof(InventoryElementRunSpace2);

        /// <summary>
        /// This method creates and initializes a new instance of a element.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
		{
			// New elements are always created with private scope.
			return new InventoryElement(this, name, ElementScope.Private);
		}

        #endregion

        #region AverageQuantityInStock

        /// <summary>
        /// This element function returns the time-weighted average of QuantityInStock.
        /// </summary>
        [ElementFunction("AverageQuantityInStock", IsStatisticFunction = true)]
		public static double AverageQuantityInStock(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            // Each function below casts its run space to InventoryElementRunSpace2 and defers to
            // its inventory logic. Functions marked IsStatisticFunction report totals or
            // time-based figures, while those without the mark report current values.
            return ((InventoryElementRunSpace2)context).InventoryLogic().AverageQuantityInStock();
        }

        #endregion

        #region MinimumQuantityInStock

        /// <summary>
        /// This element function returns the minimum of QuantityInStock.
        /// </summary>
        [ElementFunction("MinimumQuantityInStock", IsStatisticFunction = true)]
		public static double MinimumQuantityInStock(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().MinimumQuantityInStock();
        }

        #endregion

        #region MaximumQuantityInStock

        /// <summary>
        /// This element function returns the maximum of QuantityInStock.
        /// </summary>
        [ElementFunction("MaximumQuantityInStock", IsStatisticFunction = true)]
		public static double MaximumQuantityInStock(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().MaximumQuantityInStock();
        }

        #endregion

        #region QuantityConsumed

        /// <summary>
        /// This element function returns the total quantity consumed.
        /// </summary>
        [ElementFunction("QuantityConsumed", IsStatisticFunction = true)]
		public static double QuantityConsumed(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityConsumed();
        }

        #endregion

        #region QuantityProduced

        /// <summary>
        /// This element function returns the total quantity produced.
        /// </summary>
        [ElementFunction("QuantityProduced", IsStatisticFunction = true)]
		public static double QuantityProduced(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityProduced();
        }

        #endregion

        #region QuantityReserved

        /// <summary>
        /// This element function returns the current total quantity reserved.
        /// </summary>
        [ElementFunction("QuantityReserved")]
		public static double QuantityReserved(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityReserved();
        }

        #endregion

        #region QuantityReservedTo(owner)

        /// <summary>
        /// This element function returns the current total quantity reserved to the specified (optional) owner (if null, returns zero).
        /// </summary>
        [ElementFunction("QuantityReservedTo", new string[] { "owner" })]
		public static double QuantityReservedTo(ElementRunSpace context, IRunSpaceContext invocationContext, ExpressionValue[] arguments)
        {
            var element = (InventoryElementRunSpace2)context;
            // A missing owner, or one that is not an object run space, yields 0.0 instead of an
            // error. Any caller therefore reads 0.0 both for "no owner" and for "nothing
            // reserved".
            if (arguments[0].GetElement() is not ObjectRunSpace owner)
				return 0.0;
			return element.InventoryLogic().QuantityReservedTo(owner);
        }
        #endregion

        #region Pegged.QuantityInStock(lotID)

        /// <summary>
        /// This element function returns the quantity in stock having the specified lot id.
        /// </summary>
        [ElementFunction("Pegged.QuantityInStock", new string[] { "lotID" })]
		[FunctionNamespace("Pegged", 48)]
		public static double PeggedQuantityInStock(ElementRunSpace context, IRunSpaceContext invocationContext, ExpressionValue[] arguments)
        {
            // A null lot id is replaced with an empty string before the lookup, so the lookup
            // never receives null.
            string lotID = arguments[0].GetString() ?? string.Empty;
            return ((InventoryElementRunSpace2)context).InventoryLogic().PeggedQuantityInStock(lotID);
        }

        #endregion

        #region Pegged.QuantityReserved(lotID)

        /// <summary>
        /// This element function returns the quantity reserved having the specified lot id.
        /// </summary>
        [ElementFunction("Pegged.QuantityReserved",  "lotID")]
		public static double PeggedQuantityReserved(ElementRunSpace context, IRunSpaceContext invocationContext, ExpressionValue[] arguments)
        {
            string lotID = arguments[0].GetString() ?? string.Empty;
            return ((InventoryElementRunSpace2)context).InventoryLogic().PeggedQuantityReserved(lotID);
        }

        #endregion

        #region Pegged.QuantityReservedTo(owner, lotID)

        /// <summary>
        /// This element function returns the current quantity having the specified lot id reserved to the specified (optional) owner (if null, returns zero).
        /// </summary>
        [ElementFunction("Pegged.QuantityReservedTo", new string[] { "owner", "lotID" })]
		public static double PeggedQuantityReservedTo(ElementRunSpace context, IRunSpaceContext invocationContext, ExpressionValue[] arguments)
        {
            var element = (InventoryElementRunSpace2)context;
            // The owner is checked before the lot id is read, so an invalid owner returns 0.0
            // whatever lotID holds.
            if (arguments[0].GetElement() is not ObjectRunSpace owner)
				return 0.0;

			// Null becomes an empty string, the same as in the single-argument pegged functions.
			string lotID = arguments[1].GetString() ?? string.Empty;
            return element.InventoryLogic().PeggedQuantityReservedTo(owner, lotID);
        }

        #endregion

        #region QuantityBackordered

        /// <summary>
        /// This element function returns the current total quantity backordered.
        /// </summary>
        [ElementFunction("QuantityBackordered")]
		public static double QuantityBackordered(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityBackordered();
        }
        #endregion

        #region AverageQuantityBackordered

        /// <summary>
        /// This element function returns the time-weighted average of QuantityBackordered.
        /// </summary>
        [ElementFunction("AverageQuantityBackordered", IsStatisticFunction = true)]
		public static double AverageQuantityBackordered(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().AverageQuantityBackordered();
        }

        #endregion

        #region MinimumQuantityBackordered

        /// <summary>
        /// This element function returns the minimum of QuantityBackordered.
        /// </summary>
        [ElementFunction("MinimumQuantityBackordered", IsStatisticFunction = true)]
		public static double MinimumQuantityBackordered(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().MinimumQuantityBackordered();
        }

        #endregion

        #region MaximumQuantityBackordered

        /// <summary>
        /// This element function returns the maximum of QuantityBackordered.
        /// </summary>
        [ElementFunction("MaximumQuantityBackordered", IsStatisticFunction = true)]
		public static double MaximumQuantityBackordered(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().MaximumQuantityBackordered();
        }

        #endregion

        #region Demand.NumberOrders

        /// <summary>
        /// This element function returns the total number of demand orders.
        /// </summary>
        [ElementFunction("Demand.NumberOrders", IsStatisticFunction = true)]
		[FunctionNamespace("Demand", 45)]
		public static double DemandNumberOrders(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().NumberOrders();
        }

        #endregion

        #region Demand.QuantityDemanded

        /// <summary>
        /// This element function returns the total quantity demanded.
        /// </summary>
        [ElementFunction("Demand.QuantityDemanded", IsStatisticFunction = true)]
        public static double DemandQuantityDemanded(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityDemanded();
        }

        #endregion

        #region Demand.NumberBalked

        /// <summary>
        /// This element function returns the total number of demand orders that were balked.
        /// </summary>
        [ElementFunction("Demand.NumberBalked", IsStatisticFunction = true)]
        public static double DemandNumberBalked(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().NumberBalked();
        }

        #endregion

        #region Demand.QuantityBalked

        /// <summary>
        /// This element function returns the total quantity of demand due to orders that were balked.
        /// </summary>
        [ElementFunction("Demand.QuantityBalked", IsStatisticFunction = true)]
        public static double DemandQuantityBalked(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityBalked();
        }

        #endregion

        #region Demand.NumberReneged

        /// <summary>
        /// This element function returns the total number of demand orders that were reneged.
        /// </summary>
        [ElementFunction("Demand.NumberReneged", IsStatisticFunction = true)]
        public static double DemandNumberReneged(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().NumberReneged();
        }

        #endregion

        #region Demand.QuantityReneged

        /// <summary>
        /// This element function returns the total quantity of demand due to orders that were reneged.
        /// </summary>
        [ElementFunction("Demand.QuantityReneged", IsStatisticFunction = true)]
        public static double DemandQuantityReneged(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityReneged();
        }

        #endregion

        #region Demand.OrderFillRate

        /// <summary>
        /// This element function returns the order fill rate.
        /// </summary>
        [ElementFunction("Demand.OrderFillRate", IsStatisticFunction = true)]
        public static double DemandOrderFillRate(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().OrderFillRate();
        }

        #endregion

        #region Demand.QuantityFillRate

        /// <summary>
        /// This element function returns the proportion of demand quantity that was filled.
        /// </summary>
        [ElementFunction("Demand.QuantityFillRate", IsStatisticFunction = true)]
        public static double DemandQuantityFillRate(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().QuantityFillRate();
        }

        #endregion

        #region Stockout.TotalTime

        /// <summary>
        /// This element function returns the total duration of time with quantity on backorder.
        /// </summary>
        [ElementFunction("Stockout.TotalTime", IsStatisticFunction = true)]
		[FunctionNamespace("Stockout", 45)]
		public static double StockoutTotalTime(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().StockoutTotalTime();
        }

        #endregion

        #region Stockout.PercentTime

        /// <summary>
        /// This element function returns the percentage of simulation time that quantity was on backorder.
        /// </summary>
        [ElementFunction("Stockout.PercentTime", IsStatisticFunction = true)]
		public static double StockoutPercentTime(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().StockoutPercentTime();
        }

        #endregion

        #region Stockout.NumberOccurrences

        /// <summary>
        /// This element function returns the number of occurrences that there was quantity on backorder.
        /// </summary>
        [ElementFunction("Stockout.NumberOccurrences", IsStatisticFunction = true)]
		public static double StockoutNumberOccurrences(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().StockoutNumberOccurrences();
        }

        #endregion

        #region Stockout.AverageTime

        /// <summary>
        /// This element function returns the average duration of time with quantity on backorder.
        /// </summary>
        [ElementFunction("Stockout.AverageTime", IsStatisticFunction = true)]
		public static double StockoutAverageTime(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().StockoutAverageTime();
        }

        #endregion

        #region UsageCostCharged

        /// <summary>
        /// This element function returns the total of the cost charged for usage.
        /// </summary>
        [ElementFunction("UsageCostCharged", IsStatisticFunction = true, UnitType = UnitType.Currency)]
		public static double UsageCostCharged(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().UsageCostCharged();
        }

        #endregion

        #region InventoryPosition

        /// <summary>
        /// This element function returns the current inventory position.
        /// </summary>
        [ElementFunction("InventoryPosition")]
		public static double InventoryPosition(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().InventoryPosition();
        }

        #endregion

        #region QualifiedSpikeDemand

        ///<summary>
		///This function returns the current qualified spike demand, or NaN if it has no value.
		///</summary>
		[ElementFunction("QualifiedSpikeDemand")]
        public static double QualifiedSpikeDemand(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            // A missing value is reported as NaN because element functions must return a double.
            // NaN is not equal to itself, so a caller testing for "no value" cannot rely on an
            // equality comparison.
            return ((InventoryElementRunSpace2)context).InventoryLogic().QualifiedSpikeDemand ?? double.NaN;
        }

        #endregion

        #region NetFlowPosition

        ///<summary>
		///This function returns the current net flow position, or NaN if it has no value.
		///</summary>
		[ElementFunction("NetFlowPosition")]
        public static double NetFlowPosition(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            // A missing value maps to NaN, the same as in QualifiedSpikeDemand.
            return ((InventoryElementRunSpace2)context).InventoryLogic().NetFlowPosition() ?? double.NaN;
        }

        #endregion

        #region RedZoneSize

        ///<summary>
        ///This function returns the current size of the red zone, or NaN if it has no value.
        ///</summary>
        [ElementFunction("RedZoneSize")]
        public static double RedZoneSize(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            // The red, yellow and green zone sizes all map a missing value to NaN in the same way.
            return ((InventoryElementRunSpace2)context).InventoryLogic().RedZoneSize ?? double.NaN;
        }

        #endregion

        #region YellowZoneSize

        ///<summary>
        /// This function returns the current size of the yellow zone, or NaN if it has no value.
        /// </summary>
        [ElementFunction("YellowZoneSize")]
        public static double YellowZoneSize(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().YellowZoneSize ?? double.NaN;
        }

        #endregion

        #region GreenZoneSize

        /// <summary>
        /// This function returns the current size of the green zone, or NaN if it has no value.
        /// </summary>
        [ElementFunction("GreenZoneSize")]
        public static double GreenZoneSize(ElementRunSpace context, IRunSpaceContext invocationContext)
        {
            return ((InventoryElementRunSpace2)context).InventoryLogic().GreenZoneSize ?? double.NaN;
        }

        #endregion

        #region Expression Compatibility
        /// <summary>
        /// This method provides the collections of expression results exposed by the element.
        /// </summary>
        protected override IEnumerable<IExpressionItem> BuildExpressionResultCollectionProviders()
		{
			// The filter accepts every run space, so the collection is offered for all Inventory
			// instances. The cast assumes that each run space passed here is an
			// InventoryElementRunSpace2.
			yield return new ListItemSource<StockReservation>(
						"CurrentStockReservations",
						ExpressionResultType.InventoryStockReservationReference,
						r => true,
						r => ((InventoryElementRunSpace2)r).InventoryLogic().GetStockReservations(),
						r => (ExpressionValue)r
						);
		}

		#endregion
	}
}
