/*
 * Defines the "Material" element type for an inventory model. The constructor builds its property
 * definitions and registers them through Bw(). These cover inventory, review and replenishment,
 * bill of materials, unit volume, weight, capacity and cost, and allocation and backorder
 * handling. Many properties are tied to a controlling property through HXa or HXB. The constructor
 * also registers two state variables and an allocation queue through GetStates(). Create and
 * CreateInstance produce InventoryElement3 objects, and GetPropertyForLoad maps alternate property
 * names during loading. Each static expression function casts its run space to
 * InventoryElementRunSpace and reads a value from GetRunLogic(); the nullable ones return NaN when
 * that value is absent.
 */
#nullable disable
namespace App.Inventory
{
  using Dorvetec;
  using Dorvetec.Containers;
  using Dorvetec.DorvetecEnums;
  using System;
  using System.Collections.Generic;
  using AddInContexts;
  using AgentModel;
  using AgentStatistics;
  using App.Bindings;
  using App.Elements;
  using App.Facility;
  using App.FunctionBases;
  using App.Model;
  using App.Properties;
  using App.Storage;
  using AutoCompleteProviders;
  using Constraints;
  using Csv;
  using Engine;
  using Logs;
  using Properties;

  /// <summary>
  /// Definition object for the "Material" element; its instances are InventoryElement3 and its run
  /// spaces are InventoryElementRunSpace, which every static function below depends on through a
  /// hard cast.
  /// </summary>
  internal class MaterialElement : ElementDefinitionBase
  {
    /// <summary>
    /// Builds all property and state definitions once per definition object; Create reaches this
    /// object through GetCachedDefinition rather than constructing it directly.
    /// </summary>
    public MaterialElement(ModelContext context)
      : base("Material", context)
    {
      this.n(ResourceStrings.iS());
      // Many later definitions use this boolean as their HXa target with SwitchNumericCondition
      // Equal and d(0.0), so it governs InitialQuantity, InitialQuantities, ReviewPeriod,
      // AllocationRankingRule and AllowBackorderPolicy.
      BooleanPropertyDefinition locationBasedInventory = new BooleanPropertyDefinition("LocationBasedInventory")
      {
        DisplayName = ResourceStrings.Vf(),
        Description = ResourceStrings.VF(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = "False"
      };
      // Single starting quantity as an expression, defaulting to "0.0"; it is linked to
      // LocationBasedInventory through HXa, Equal and d(0.0).
      ExpressionPropertyDefinition initialQuantity = new ExpressionPropertyDefinition("InitialQuantity")
      {
        DisplayName = ResourceStrings.Vd(),
        Description = ResourceStrings.VD(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = "0.0"
      };
      ((PropertyDefinition) initialQuantity).HXa = (NumericPropertyDefinition) locationBasedInventory;
      // Same Equal / d(0.0) pairing against LocationBasedInventory that InitialQuantities,
      // ReviewPeriod, AllocationRankingRule and AllowBackorderPolicy also use.
      initialQuantity.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) initialQuantity).d(0.0);
      // Repeating group whose rows each carry a quantity and a lot ID; it is passed this
      // definition as owner and is not required, so an empty group is allowed.
      RepeatingPropertyDefinition initialQuantities = new RepeatingPropertyDefinition("InitialQuantities", this)
      {
        DisplayName = ResourceStrings.Vc(),
        Description = ResourceStrings.VC(),
        CategoryName = ResourceStrings.cs(),
        RequiredValue = false
      };
      ((PropertyDefinition) initialQuantities).HXa = (NumericPropertyDefinition) locationBasedInventory;
      // Uses the same link as InitialQuantity: HXa targets LocationBasedInventory with Equal and
      // d(0.0).
      initialQuantities.SwitchNumericCondition = SwitchNumericConditions.Equal;
      initialQuantities.d(0.0);
      // Per-row quantity, defaulting to "1.0" where the single InitialQuantity defaults to "0.0";
      // it reuses the Vd/VD display name and description resources of InitialQuantity.
      ExpressionPropertyDefinition initialQuantitiesQuantity = new ExpressionPropertyDefinition("InitialQuantitiesInitialQuantity")
      {
        DisplayName = ResourceStrings.Vd(),
        Description = ResourceStrings.VD(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = "1.0"
      };
      // Child definitions go into ChildDefinitions of the repeating property, not into Bw(), so
      // the row properties are reached through InitialQuantities.
      initialQuantities.ChildDefinitions.Add((PropertyDefinition) initialQuantitiesQuantity);
      // Optional per-row lot ID, defaulting to an empty string; RequiredValue false lets a row
      // leave it blank.
      ExpressionPropertyDefinition initialQuantitiesLotId = new ExpressionPropertyDefinition("InitialQuantitiesLotID")
      {
        DisplayName = ResourceStrings.Vi(),
        Description = ResourceStrings.VI(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      initialQuantities.ChildDefinitions.Add((PropertyDefinition) initialQuantitiesLotId);
      // Enum over InventoryReviewPeriod, defaulting to the Continuous member's name; the review
      // timer, replenishment policy, review logging and replenishment order process definitions
      // all use it as their HXa target.
      EnumPropertyDefinition reviewPeriod = new EnumPropertyDefinition("ReviewPeriod", typeof (InventoryReviewPeriod))
      {
        DisplayName = ResourceStrings.Vw(),
        Description = ResourceStrings.VW(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = InventoryReviewPeriod.Continuous.ToString()
      };
      ((PropertyDefinition) reviewPeriod).HXa = (NumericPropertyDefinition) locationBasedInventory;
      // Itself tied to LocationBasedInventory with Equal and d(0.0), so a chain runs from
      // LocationBasedInventory to ReviewPeriod to the review-dependent properties.
      reviewPeriod.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) reviewPeriod).d(0.0);
      // Optional reference to a TimerInstance element, defaulting to an empty name.
      ElementReferenceProperty reviewTimerName = new ElementReferenceProperty("ReviewTimerName", typeof (TimerInstance))
      {
        DisplayName = ResourceStrings.Vx(),
        Description = ResourceStrings.VX(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) reviewTimerName).HXa = (NumericPropertyDefinition) reviewPeriod;
      // The only review-dependent property compared with Equal; it passes 2.0 to d, whereas the
      // other three use NotEqual with 0.0.
      reviewTimerName.SwitchNumericCondition = SwitchNumericConditions.Equal;
      reviewTimerName.d(2.0);
      // Uses its own definition type, so it sets no DefaultString or RequiredValue here.
      ReplenishmentPolicyDefinition replenishmentPolicy = new ReplenishmentPolicyDefinition("ReplenishmentPolicy")
      {
        DisplayName = ResourceStrings.Vv(),
        Description = ResourceStrings.VV(),
        CategoryName = ResourceStrings.cs()
      };
      ((PropertyDefinition) replenishmentPolicy).HXa = (NumericPropertyDefinition) reviewPeriod;
      // NotEqual with d(0.0) against ReviewPeriod, the opposite comparison from the
      // LocationBasedInventory links above.
      replenishmentPolicy.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      replenishmentPolicy.d(0.0);
      // Boolean defaulting to "False", linked to ReviewPeriod with NotEqual and d(0.0), the same
      // as ReplenishmentPolicy.
      BooleanPropertyDefinition logInventoryReviews = new BooleanPropertyDefinition("LogInventoryReviews")
      {
        DisplayName = ResourceStrings.Vg(),
        Description = ResourceStrings.VG(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = "False"
      };
      ((PropertyDefinition) logInventoryReviews).HXa = (NumericPropertyDefinition) reviewPeriod;
      logInventoryReviews.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      ((PropertyDefinition) logInventoryReviews).d(0.0);
      // Optional ProcessElement reference, also linked to ReviewPeriod with NotEqual and d(0.0).
      ElementReferenceProperty onReplenishmentOrderProcess = new ElementReferenceProperty("OnReplenishmentOrderProcess", typeof (ProcessElement))
      {
        DisplayName = ResourceStrings.VO(),
        Description = ResourceStrings.Vn(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) onReplenishmentOrderProcess).HXa = (NumericPropertyDefinition) reviewPeriod;
      onReplenishmentOrderProcess.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      onReplenishmentOrderProcess.d(0.0);
      // Process return values are switched off for this reference, and likewise for the balk and
      // renege process references further down.
      onReplenishmentOrderProcess.AllowProcessReturnValues = false;
      // Repeating group of component rows, each holding a material reference and a quantity; it is
      // not required.
      RepeatingPropertyDefinition billOfMaterials = new RepeatingPropertyDefinition("BillOfMaterials", this)
      {
        DisplayName = ResourceStrings.ur(),
        Description = ResourceStrings.uR(),
        CategoryName = ResourceStrings.cs(),
        RequiredValue = false
      };
      // This overload of d takes a bool, unlike the numeric d calls elsewhere, and here it is
      // called with true.
      billOfMaterials.d(true);
      // Component reference typed to InventoryElement3, the same instance type this definition
      // creates, so rows can point at other material elements.
      ElementReferenceProperty componentMaterialName = new ElementReferenceProperty("ComponentMaterialName", typeof (InventoryElement3))
      {
        DisplayName = ResourceStrings.ut(),
        Description = ResourceStrings.uT(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      // Real-valued component quantity; "1.0" is given both to the constructor and as
      // DefaultString.
      NumericPropertyDefinition componentQuantity = new NumericPropertyDefinition("ComponentQuantity", NumericDataType.Real, "1.0")
      {
        DisplayName = ResourceStrings.uu(),
        Description = ResourceStrings.uU(),
        CategoryName = ResourceStrings.cs(),
        DefaultString = "1.0"
      };
      // The two row properties are added to the group in the order material reference, then
      // quantity.
      billOfMaterials.ChildDefinitions.Add((PropertyDefinition) componentMaterialName);
      billOfMaterials.ChildDefinitions.Add((PropertyDefinition) componentQuantity);
      // The three physical per-unit values default to "1.0" and use the De() category instead of
      // cs().
      NumericPropertyDefinition volumePerUnit = new NumericPropertyDefinition("VolumePerUnit", NumericDataType.Real)
      {
        DisplayName = ResourceStrings.vb(),
        Description = ResourceStrings.vB(),
        CategoryName = ResourceStrings.De(),
        DefaultString = "1.0"
      };
      // Unit types are set for volume and weight; capacity usage below sets none.
      volumePerUnit.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Volume);
      NumericPropertyDefinition weightPerUnit = new NumericPropertyDefinition("WeightPerUnit", NumericDataType.Real)
      {
        DisplayName = ResourceStrings.vc(),
        Description = ResourceStrings.vC(),
        CategoryName = ResourceStrings.De(),
        DefaultString = "1.0"
      };
      weightPerUnit.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Weight);
      NumericPropertyDefinition capacityUsagePerUnit = new NumericPropertyDefinition("CapacityUsagePerUnit", NumericDataType.Real)
      {
        DisplayName = ResourceStrings.us(),
        Description = ResourceStrings.uS(),
        CategoryName = ResourceStrings.De(),
        DefaultString = "1.0"
      };
      // Cost is an expression rather than a plain number, defaults to "0.0" and uses the Db()
      // category.
      ExpressionPropertyDefinition costPerUnit = new ExpressionPropertyDefinition("CostPerUnit")
      {
        DisplayName = ResourceStrings.uv(),
        Description = ResourceStrings.uV(),
        CategoryName = ResourceStrings.Db(),
        DefaultString = "0.0"
      };
      costPerUnit.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);
      // Ranking rule for allocation, defaulting to QueueRanking.FirstInFirstOut; it is tied to
      // LocationBasedInventory with Equal and d(0.0).
      EnumPropertyDefinition allocationRankingRule = new EnumPropertyDefinition("AllocationRankingRule", typeof (QueueRanking))
      {
        DisplayName = ResourceStrings.uk(),
        Description = ResourceStrings.uK(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = QueueRanking.FirstInFirstOut.ToString()
      };
      ((PropertyDefinition) allocationRankingRule).HXa = (NumericPropertyDefinition) locationBasedInventory;
      allocationRankingRule.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) allocationRankingRule).d(0.0);
      // Its ParentProperty is AllocationRankingRule, and HXa also points at that rule.
      ExpressionPropertyDefinition allocationRankingExpression = new ExpressionPropertyDefinition("AllocationRankingExpression")
      {
        DisplayName = ResourceStrings.uj(),
        Description = ResourceStrings.uJ(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = "0.0",
        ParentProperty = allocationRankingRule
      };
      ((PropertyDefinition) allocationRankingExpression).HXa = (NumericPropertyDefinition) allocationRankingRule;
      // GreaterThan with d(1.0) is the only GreaterThan comparison in this constructor.
      allocationRankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
      ((PropertyDefinition) allocationRankingExpression).d(1.0);
      // This condition and AllowPartialAllocationCondition default to empty strings, are not
      // required, and have no HXa link.
      ExpressionPropertyDefinition assumeInfiniteAvailabilityCondition = new ExpressionPropertyDefinition("AssumeInfiniteAvailabilityCondition")
      {
        DisplayName = ResourceStrings.un(),
        Description = ResourceStrings.uN(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ExpressionPropertyDefinition allowPartialAllocationCondition = new ExpressionPropertyDefinition("AllowPartialAllocationCondition")
      {
        DisplayName = ResourceStrings.um(),
        Description = ResourceStrings.uM(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = string.Empty,
        RequiredValue = false
      };
      // Backorder policy enum, defaulting to Always; the four backorder properties after it use it
      // both as ParentProperty and as HXa target.
      EnumPropertyDefinition allowBackorderPolicy = new EnumPropertyDefinition("AllowBackorderPolicy", typeof (AllowBackorderPolicy))
      {
        DisplayName = ResourceStrings.ul(),
        Description = ResourceStrings.uL(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = AllowBackorderPolicy.Always.ToString()
      };
      ((PropertyDefinition) allowBackorderPolicy).HXa = (NumericPropertyDefinition) locationBasedInventory;
      allowBackorderPolicy.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) allowBackorderPolicy).d(0.0);
      // Unlike most properties here, it sets no CategoryName; its ParentProperty is
      // AllowBackorderPolicy.
      ExpressionPropertyDefinition balkConditionOrProbability = new ExpressionPropertyDefinition("BalkConditionOrProbability")
      {
        DisplayName = ResourceStrings.uq(),
        Description = ResourceStrings.uQ(),
        ParentProperty = allowBackorderPolicy,
        DefaultString = "0.0"
      };
      ((PropertyDefinition) balkConditionOrProbability).HXa = (NumericPropertyDefinition) allowBackorderPolicy;
      // HXB here is the comma-joined enum names, so it holds exactly "Conditional,Probabilistic";
      // the other backorder properties build their own lists the same way.
      balkConditionOrProbability.HXB = AllowBackorderPolicy.Conditional.ToString() + "," + AllowBackorderPolicy.Probabilistic.ToString();
      // Process run on balking; it also sets no CategoryName.
      ElementReferenceProperty onBalkedAtBackorderProcess = new ElementReferenceProperty("OnBalkedAtBackorderProcess", typeof (ProcessElement))
      {
        DisplayName = ResourceStrings.VM(),
        Description = ResourceStrings.Vl(),
        ParentProperty = allowBackorderPolicy,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) onBalkedAtBackorderProcess).HXa = (NumericPropertyDefinition) allowBackorderPolicy;
      // HXB becomes "Never,Conditional,Probabilistic", leaving Always out of this list.
      onBalkedAtBackorderProcess.HXB = string.Concat(new string[5]
      {
        AllowBackorderPolicy.Never.ToString(),
        ",",
        AllowBackorderPolicy.Conditional.ToString(),
        ",",
        AllowBackorderPolicy.Probabilistic.ToString()
      });
      onBalkedAtBackorderProcess.AllowProcessReturnValues = false;
      // Maximum backorder wait expression, typed as time.
      ExpressionPropertyDefinition backorderMaxWaitTime = new ExpressionPropertyDefinition("BackorderMaxWaitTime")
      {
        DisplayName = ResourceStrings.up(),
        Description = ResourceStrings.uP(),
        ParentProperty = allowBackorderPolicy
      };
      backorderMaxWaitTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
      // Assigned after SetUnitType, so "Infinity" is the default in place when construction ends.
      backorderMaxWaitTime.DefaultString = "Infinity";
      ((PropertyDefinition) backorderMaxWaitTime).HXa = (NumericPropertyDefinition) allowBackorderPolicy;
      // HXB becomes "Always,Conditional,Probabilistic", leaving Never out;
      // OnRenegedBackorderProcess builds the same list.
      backorderMaxWaitTime.HXB = string.Concat(new string[5]
      {
        AllowBackorderPolicy.Always.ToString(),
        ",",
        AllowBackorderPolicy.Conditional.ToString(),
        ",",
        AllowBackorderPolicy.Probabilistic.ToString()
      });
      // Process run on reneging, with the same parent, HXa target and HXB list as
      // BackorderMaxWaitTime.
      ElementReferenceProperty onRenegedBackorderProcess = new ElementReferenceProperty("OnRenegedBackorderProcess", typeof (ProcessElement))
      {
        DisplayName = ResourceStrings.VN(),
        Description = ResourceStrings.Vm(),
        ParentProperty = allowBackorderPolicy,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) onRenegedBackorderProcess).HXa = (NumericPropertyDefinition) allowBackorderPolicy;
      onRenegedBackorderProcess.HXB = string.Concat(new string[5]
      {
        AllowBackorderPolicy.Always.ToString(),
        ",",
        AllowBackorderPolicy.Conditional.ToString(),
        ",",
        AllowBackorderPolicy.Probabilistic.ToString()
      });
      onRenegedBackorderProcess.AllowProcessReturnValues = false;
      // Usage logging flag, defaulting to "False"; it has no HXa link.
      BooleanPropertyDefinition logMaterialUsage = new BooleanPropertyDefinition("LogMaterialUsage")
      {
        DisplayName = ResourceStrings.Vh(),
        Description = ResourceStrings.VH(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = "False"
      };
      // Color property defaulting to "Green", in the cP() category with the allocation properties.
      ColorProperty displayColor = new ColorProperty("DisplayColor")
      {
        DisplayName = ResourceStrings.VB(),
        Description = ResourceStrings.Va(),
        CategoryName = ResourceStrings.cP(),
        DefaultString = "Green"
      };
      // Top-level definitions are added in the order they were built; the row definitions of the
      // two repeating groups are not added here.
      this.Bw().Add((PropertyDefinition) locationBasedInventory);
      this.Bw().Add((PropertyDefinition) initialQuantity);
      this.Bw().Add((PropertyDefinition) initialQuantities);
      this.Bw().Add((PropertyDefinition) reviewPeriod);
      this.Bw().Add((PropertyDefinition) reviewTimerName);
      this.Bw().Add((PropertyDefinition) replenishmentPolicy);
      this.Bw().Add((PropertyDefinition) logInventoryReviews);
      this.Bw().Add((PropertyDefinition) onReplenishmentOrderProcess);
      this.Bw().Add((PropertyDefinition) billOfMaterials);
      this.Bw().Add((PropertyDefinition) volumePerUnit);
      this.Bw().Add((PropertyDefinition) weightPerUnit);
      this.Bw().Add((PropertyDefinition) capacityUsagePerUnit);
      this.Bw().Add((PropertyDefinition) costPerUnit);
      this.Bw().Add((PropertyDefinition) allocationRankingRule);
      this.Bw().Add((PropertyDefinition) allocationRankingExpression);
      this.Bw().Add((PropertyDefinition) assumeInfiniteAvailabilityCondition);
      this.Bw().Add((PropertyDefinition) allowPartialAllocationCondition);
      this.Bw().Add((PropertyDefinition) allowBackorderPolicy);
      this.Bw().Add((PropertyDefinition) balkConditionOrProbability);
      this.Bw().Add((PropertyDefinition) onBalkedAtBackorderProcess);
      this.Bw().Add((PropertyDefinition) backorderMaxWaitTime);
      this.Bw().Add((PropertyDefinition) onRenegedBackorderProcess);
      this.Bw().Add((PropertyDefinition) logMaterialUsage);
      this.Bw().Add((PropertyDefinition) displayColor);
      // Both state variables pass false, false to the constructor.
      StateVariable2 quantityInStock = new StateVariable2("QuantityInStock", false, false)
      {
        Description = ResourceStrings.VS()
      };
      StateVariable2 quantityOnOrder = new StateVariable2("QuantityOnOrder", false, false)
      {
        Description = ResourceStrings.Vs()
      };
      // Queue of StockRequirement items with state type MaterialAllocationQueue.
      QueueDefinition<StockRequirement> allocationQueue = new QueueDefinition<StockRequirement>("AllocationQueue", QueueStateType.MaterialAllocationQueue)
      {
        Description = ResourceStrings.ui()
      };
      // CanRemove is set to true for this queue.
      allocationQueue.CanRemove = true;
      // States go in the order QuantityInStock, QuantityOnOrder, AllocationQueue; StateForBinding
      // reads index 0 of GetStates().
      this.GetStates().b(quantityInStock);
      this.GetStates().b(quantityOnOrder);
      this.GetStates().b((StateVariable2) allocationQueue);
    }

    /// <summary>
    /// Builds a named material instance from the cached definition for this type and context, so
    /// repeated calls with the same context share one definition object.
    /// </summary>
    public static InventoryElement3 Create(string name, ModelContext context)
    {
      // The cast holds because CreateInstance here returns an InventoryElement3.
      return (InventoryElement3) ElementDefinitionBase.GetCachedDefinition(typeof (MaterialElement), context).CreateInstance(name);
    }

    public override System.Type ElementType => typeof (InventoryElement3);

    /// <summary>
    /// The run-space type matches the cast that every static element function below performs.
    /// </summary>
    public override System.Type RunSpaceType => typeof (InventoryElementRunSpace);

    public override ObjectInstance CreateInstance(string name)
    {
      // Instances are always created with private scope.
      return new InventoryElement3(this, name, ElementScope.Private);
    }

    /// <summary>
    /// Maps alternate property names in loaded data to current definitions when loadContext.L() is
    /// below a threshold. For example, "Quantity" with L() 100 returns the ComponentQuantity row
    /// definition, while with L() 123 it falls through to the base lookup.
    /// </summary>
    public override PropertyDefinition GetPropertyForLoad(string name, LoadContext loadContext)
    {
      // "BillOfMaterial" resolves to "BillOfMaterials" only while L() is below 37.
      if (loadContext.L() < 37 && NameComparer.a(name, "BillOfMaterial"))
        return this.Bw().A("BillOfMaterials", RuleOrigin.Cod);
      // Both ranking names share the threshold 44 and map to the allocation-prefixed properties.
      if (loadContext.L() < 44 && NameComparer.a(name, "RankingRule"))
        return this.Bw().A("AllocationRankingRule", RuleOrigin.Cod);
      if (loadContext.L() < 44 && NameComparer.a(name, "RankingExpression"))
        return this.Bw().A("AllocationRankingExpression", RuleOrigin.Cod);
      if (loadContext.L() < 87 && NameComparer.a(name, "LogUsage"))
        return this.Bw().A("LogMaterialUsage", RuleOrigin.Cod);
      // Matches the exact three-l spelling given here and maps it to AllocationRankingExpression
      // below threshold 112.
      if (loadContext.L() < 112 && NameComparer.a(name, "AlllocationRankingExpression"))
        return this.Bw().A("AllocationRankingExpression", RuleOrigin.Cod);
      // Both the bare and the dotted form resolve to a row definition inside BillOfMaterials
      // rather than to a top-level property.
      if (loadContext.L() < 123 && (NameComparer.a(name, "MaterialName") || NameComparer.a(name, "BillOfMaterials.MaterialName")))
        return (PropertyDefinition) ((RepeatingPropertyDefinition) this.Bw().A("BillOfMaterials", RuleOrigin.Cod)).ChildDefinitions.A("ComponentMaterialName", RuleOrigin.Cod);
      if (loadContext.L() < 123 && (NameComparer.a(name, "Quantity") || NameComparer.a(name, "BillOfMaterials.Quantity")))
        return (PropertyDefinition) ((RepeatingPropertyDefinition) this.Bw().A("BillOfMaterials", RuleOrigin.Cod)).ChildDefinitions.A("ComponentQuantity", RuleOrigin.Cod);
      // Any name not matched above, or any name checked at an L() too high for its rule, is
      // resolved by the base class.
      return base.GetPropertyForLoad(name, loadContext);
    }

    /// <summary>
    /// "QuantityAvailable" is bound to state index 0 of GetStates(); QuantityInStock is the first
    /// state passed to b in the constructor. Other names go to the base class.
    /// </summary>
    public override StateVariable2 StateForBinding(string name)
    {
      return NameComparer.a(name, "QuantityAvailable") ? this.GetStates().A(0) : base.StateForBinding(name);
    }

    /// <summary>
    /// The statistic functions each cast the run space and return one reading from GetRunLogic(); a
    /// run space of another type throws InvalidCastException.
    /// </summary>
    [ElementFunction("AverageQuantityInStock", IsStatisticFunction = true)]
    public static double AverageQuantityInStock(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().C();

    [ElementFunction("MinimumQuantityInStock", IsStatisticFunction = true)]
    public static double MinimumQuantityInStock(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().c();

    [ElementFunction("MaximumQuantityInStock", IsStatisticFunction = true)]
    public static double MaximumQuantityInStock(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().D();

    [ElementFunction("QuantityConsumed", IsStatisticFunction = true)]
    public static double QuantityConsumed(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().d();

    [ElementFunction("QuantityProduced", IsStatisticFunction = true)]
    public static double QuantityProduced(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().E();

    /// <summary>
    /// Not marked as a statistic function, unlike the totals around it.
    /// </summary>
    [ElementFunction("QuantityReserved")]
    public static double QuantityReserved(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().F();

    /// <summary>
    /// Quantity reserved for a given owner element.
    /// </summary>
    [ElementFunction("QuantityReservedTo", new string[] {"owner"})]
    public static double QuantityReservedTo(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
    {
      // If the argument is null or not an ObjectRunSpace, the pattern match fails and 0.0 is
      // returned without touching the run logic.
      return arguments[0].GetElement() is ObjectRunSpace owner ? ((InventoryElementRunSpace) runSpace).GetRunLogic().A(owner) : 0.0;
    }

    /// <summary>
    /// Opens the "Pegged" function namespace; the following functions take a lot ID string.
    /// </summary>
    [FunctionNamespace("Pegged", 48)]
    [ElementFunction("Pegged.QuantityInStock", new string[] {"lotID"})]
    public static double PeggedQuantityInStock(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
    {
      // A null lot ID string is replaced with an empty string before the lookup.
      return ((InventoryElementRunSpace) runSpace).GetRunLogic().A(arguments[0].GetString() ?? string.Empty);
    }

    [ElementFunction("Pegged.QuantityReserved", new string[] {"lotID"})]
    public static double PeggedQuantityReserved(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
    {
      // Reached through a method named BackorderByName, with the same null-to-empty replacement.
      return ((InventoryElementRunSpace) runSpace).GetRunLogic().BackorderByName(arguments[0].GetString() ?? string.Empty);
    }

    /// <summary>
    /// Takes an owner and a lot ID, in that order.
    /// </summary>
    [ElementFunction("Pegged.QuantityReservedTo", new string[] {"owner", "lotID"})]
    public static double PeggedQuantityReservedTo(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
    {
      // Returns 0.0 when the owner is not an ObjectRunSpace; only then is the lot ID read and its
      // null replaced with an empty string.
      return arguments[0].GetElement() is ObjectRunSpace owner ? ((InventoryElementRunSpace) runSpace).GetRunLogic().A(owner, arguments[1].GetString() ?? string.Empty) : 0.0;
    }

    /// <summary>
    /// Current backordered quantity; not marked as a statistic, unlike the average, minimum and
    /// maximum that follow.
    /// </summary>
    [ElementFunction("QuantityBackordered")]
    public static double QuantityBackordered(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().h();

    [ElementFunction("AverageQuantityBackordered", IsStatisticFunction = true)]
    public static double AverageQuantityBackordered(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().I();

    [ElementFunction("MinimumQuantityBackordered", IsStatisticFunction = true)]
    public static double MinimumQuantityBackordered(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().i();

    [ElementFunction("MaximumQuantityBackordered", IsStatisticFunction = true)]
    public static double MaximumQuantityBackordered(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().J();

    /// <summary>
    /// "Demand" namespace: counts and quantities of orders, balks and reneges, plus two fill rates.
    /// </summary>
    [FunctionNamespace("Demand", 45)]
    [ElementFunction("Demand.NumberOrders", IsStatisticFunction = true)]
    public static double DemandNumberOrders(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().N();

    [ElementFunction("Demand.QuantityDemanded", IsStatisticFunction = true)]
    public static double DemandQuantityDemanded(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().n();

    [ElementFunction("Demand.NumberBalked", IsStatisticFunction = true)]
    public static double DemandNumberBalked(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().O();

    [ElementFunction("Demand.QuantityBalked", IsStatisticFunction = true)]
    public static double DemandQuantityBalked(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().o();

    [ElementFunction("Demand.NumberReneged", IsStatisticFunction = true)]
    public static double DemandNumberReneged(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().P();

    [ElementFunction("Demand.QuantityReneged", IsStatisticFunction = true)]
    public static double DemandQuantityReneged(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().p();

    [ElementFunction("Demand.OrderFillRate", IsStatisticFunction = true)]
    public static double DemandOrderFillRate(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().Q();

    [ElementFunction("Demand.QuantityFillRate", IsStatisticFunction = true)]
    public static double DemandQuantityFillRate(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().q();

    /// <summary>
    /// "Stockout" namespace: total time, percent time, occurrence count and average time.
    /// </summary>
    [FunctionNamespace("Stockout", 45)]
    [ElementFunction("Stockout.TotalTime", IsStatisticFunction = true)]
    public static double StockoutTotalTime(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().S();

    [ElementFunction("Stockout.PercentTime", IsStatisticFunction = true)]
    public static double StockoutPercentTime(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().s();

    [ElementFunction("Stockout.NumberOccurrences", IsStatisticFunction = true)]
    public static double StockoutNumberOccurrences(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().R();

    [ElementFunction("Stockout.AverageTime", IsStatisticFunction = true)]
    public static double StockoutAverageTime(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().r();

    /// <summary>
    /// Marked with currency units; MaterialCostCharged below delegates here.
    /// </summary>
    [ElementFunction("UsageCostCharged", IsStatisticFunction = true, UnitType = UnitType.Currency)]
    public static double UsageCostCharged(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().e();

    [ElementFunction("InventoryPosition")]
    public static double InventoryPosition(ElementRunSpace runSpace, IRunSpaceContext context) => ((InventoryElementRunSpace) runSpace).GetRunLogic().InventoryPosition();

    /// <summary>
    /// Returns the inventory connection for a site argument, typed for expressions as
    /// InventoryElement2.
    /// </summary>
    [ElementFunction("Inventory", new string[] {"site"}, ElementReferenceReturnType = typeof (InventoryElement2))]
    public static ExpressionValue Inventory(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
    {
      InventoryElementRunSpace inventoryRunSpace = (InventoryElementRunSpace) runSpace;
      // When the argument is not a BreakpointRunSpace, null is passed through the casts instead of
      // calling FindConnection.
      return (ExpressionValue) (ElementRunSpace) (arguments[0].GetElement() is BreakpointRunSpace site ? inventoryRunSpace.FindConnection(site) : null);
    }

    /// <summary>
    /// This and the four functions after it read nullable values, so each needs the HasValue check.
    /// </summary>
    [ElementFunction("QualifiedSpikeDemand")]
    public static double QualifiedSpikeDemand(ElementRunSpace runSpace, IRunSpaceContext context)
    {
      double? nullable = ((InventoryElementRunSpace) runSpace).GetRunLogic().k();
      // A missing value becomes NaN rather than 0.0, so expressions can tell "no value" apart from
      // zero.
      return !nullable.HasValue ? double.NaN : nullable.GetValueOrDefault();
    }

    [ElementFunction("NetFlowPosition")]
    public static double NetFlowPosition(ElementRunSpace runSpace, IRunSpaceContext context)
    {
      double? nullable = ((InventoryElementRunSpace) runSpace).GetRunLogic().NetFlowPosition();
      return !nullable.HasValue ? double.NaN : nullable.GetValueOrDefault();
    }

    [ElementFunction("RedZoneSize")]
    public static double RedZoneSize(ElementRunSpace runSpace, IRunSpaceContext context)
    {
      double? nullable = ((InventoryElementRunSpace) runSpace).GetRunLogic().l();
      return !nullable.HasValue ? double.NaN : nullable.GetValueOrDefault();
    }

    [ElementFunction("YellowZoneSize")]
    public static double YellowZoneSize(ElementRunSpace runSpace, IRunSpaceContext context)
    {
      double? nullable = ((InventoryElementRunSpace) runSpace).GetRunLogic().M();
      return !nullable.HasValue ? double.NaN : nullable.GetValueOrDefault();
    }

    [ElementFunction("GreenZoneSize")]
    public static double GreenZoneSize(ElementRunSpace runSpace, IRunSpaceContext context)
    {
      double? nullable = ((InventoryElementRunSpace) runSpace).GetRunLogic().m();
      return !nullable.HasValue ? double.NaN : nullable.GetValueOrDefault();
    }

    /// <summary>
    /// Yields one collection provider named "CurrentStockReservations"; its availability check
    /// returns true for every run space.
    /// </summary>
    protected override IEnumerable<IExpressionItem> BuildExpressionResultCollectionProviders()
    {
      // The list comes from GetStockReservations on the run logic, and each StockReservation is
      // converted to an ExpressionValue as it is read.
      yield return (IExpressionItem) new ListItemSource<StockReservation>("CurrentStockReservations", ExpressionResultType.InventoryStockReservationReference, (Func<ElementRunSpace, bool>) (runSpace => true), (Func<ElementRunSpace, IReadOnlyList<StockReservation>>) (runSpace => ((InventoryElementRunSpace) runSpace).GetRunLogic().GetStockReservations()), (Func<StockReservation, ExpressionValue>) (reservation => (ExpressionValue) reservation));
    }

    /// <summary>
    /// The deprecated "Available" statistics delegate to the matching "InStock" functions, so both
    /// names return the same values.
    /// </summary>
    [DeprecatedElementFunction("AverageQuantityAvailable", IsStatisticFunction = true)]
    public static double AverageQuantityAvailable(ElementRunSpace runSpace, IRunSpaceContext context) => MaterialElement.AverageQuantityInStock(runSpace, context);

    [DeprecatedElementFunction("MinimumQuantityAvailable", IsStatisticFunction = true)]
    public static double MinimumQuantityAvailable(ElementRunSpace runSpace, IRunSpaceContext context) => MaterialElement.MinimumQuantityInStock(runSpace, context);

    [DeprecatedElementFunction("MaximumQuantityAvailable", IsStatisticFunction = true)]
    public static double MaximumQuantityAvailable(ElementRunSpace runSpace, IRunSpaceContext context) => MaterialElement.MaximumQuantityInStock(runSpace, context);

    /// <summary>
    /// Deprecated name that returns the same value as UsageCostCharged, keeping its currency unit
    /// type.
    /// </summary>
    [DeprecatedElementFunction("MaterialCostCharged", IsStatisticFunction = true, UnitType = UnitType.Currency)]
    public static double MaterialCostCharged(ElementRunSpace runSpace, IRunSpaceContext context) => MaterialElement.UsageCostCharged(runSpace, context);
  }
}
