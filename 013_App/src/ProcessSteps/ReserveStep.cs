/*
 * Defines the Reserve process step. Its constructor builds property definitions, links them to one
 * another and registers them through Bw. CreateInstance then turns the step into a
 * ReserveReservation. A property is linked by setting its HXa to another definition created here,
 * plus either an index passed to d or an enum member name stored in HXB. Some links also set
 * SwitchNumericCondition to Equal or NotEqual. The same set of definitions is built twice: once as
 * top-level properties, and once, with a "Reservations" prefix, as the child rows of a repeating
 * property.
 */
namespace ProcessSteps {
    /// <summary>
    /// The category string "Regular" is passed as a literal, so a typo here is not caught at
    /// compile time.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class ReserveStep : global::App.Facility.TypedStep<ReserveStep> {
        /// <summary>
        /// The base receives the step name "Reserve", the shared context, and a null nullable
        /// tuple. Everything after the call to n only builds and registers definitions, so
        /// constructing the step does no per-instance work.
        /// </summary>
        public ReserveStep(AgentStatistics.ModelContext context) : base("Reserve", context, default(System.Nullable<System.ValueTuple<string, string, string>>)) {
            this.n(AddInContexts.ResourceStrings.alC());

            // OwnerType and OwnerObject use the cP() category string, while every other definition
            // uses cs(). The collapsed secondary group further down reuses cP(), and the expanded
            // primary group reuses cs().
            var ownerType = new global::App.Storage.EnumPropertyDefinition("OwnerType", typeof(Dorvetec.DorvetecEnums.OwnerType)) { DisplayName = AddInContexts.ResourceStrings.aeT(), Description = AddInContexts.ResourceStrings.aes(), CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = Dorvetec.DorvetecEnums.OwnerType.AssociatedObject.ToString() };
            // OwnerObject passes no element type to ElementReferenceProperty, unlike MaterialName,
            // BOMName and BOMGroupName. Its default is empty and it is not required.
            var ownerObject = new global::App.Elements.ElementReferenceProperty("OwnerObject") { DisplayName = AddInContexts.ResourceStrings.aeS(), Description = AddInContexts.ResourceStrings.aer(), CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = string.Empty, RequiredValue = false };
            ownerObject.HXa = ownerType;
            // OwnerObject is linked to ownerType with index 2. Every other d call in this
            // constructor passes 0, 1 or 3.
            ownerObject.d(2);

            // ReservationType is the HXa target for ResourceName, NumberCapacityUnits,
            // MaterialConsumptionType, MaterialQuantity and MaterialLotID. Changing its enum type
            // or its default of AnyQuantity affects all five.
            var reservationType = new global::App.Storage.EnumPropertyDefinition("ReservationType", typeof(Dorvetec.DorvetecEnums.ReserveUnReserveReservationType));
            reservationType.DisplayName = AddInContexts.ResourceStrings.aeW();
            reservationType.Description = AddInContexts.ResourceStrings.aev();
            reservationType.CategoryName = AddInContexts.ResourceStrings.cs();
            reservationType.DefaultString = Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.AnyQuantity.ToString();
            // This flag array has three entries. The one for the BOMActionRules property has four.
            // Its length is tied to the enum type used here, so change both together.
            reservationType.A(new bool[] { true, true, false });

            // FilterToResources is true only on the two ResourceName definitions. Neither
            // InventorySiteObjectName definition sets it.
            var resourceName = new global::App.Properties.ObjectReferenceProperty("ResourceName") { DisplayName = AddInContexts.ResourceStrings.aeX(), Description = AddInContexts.ResourceStrings.aew(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false, FilterToResources = true };
            resourceName.HXa = reservationType;
            resourceName.d(0);

            // The default is the expression text "1" rather than a number. MaterialQuantity's
            // default, by contrast, is written as "1.0".
            var numberCapacityUnits = new global::App.Storage.ExpressionPropertyDefinition("NumberCapacityUnits") { DisplayName = AddInContexts.ResourceStrings.aeR(), Description = AddInContexts.ResourceStrings.aeq(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = "1" };
            numberCapacityUnits.HXa = reservationType;
            // ResourceName and NumberCapacityUnits are both linked to reservationType with index 0
            // and leave SwitchNumericCondition unset. MaterialQuantity and MaterialLotID use the
            // same target and index but set it to NotEqual.
            numberCapacityUnits.d(0);

            // MaterialConsumptionType is itself linked to reservationType, and it is the HXa
            // target of MaterialName, InventorySiteType, BOMName and BOMGroupName. This makes a
            // second level of links under ReservationType.
            var materialConsumptionType = new global::App.Storage.EnumPropertyDefinition("MaterialConsumptionType", typeof(Dorvetec.DorvetecEnums.BOMActionRules));
            materialConsumptionType.DisplayName = AddInContexts.ResourceStrings.aeN();
            materialConsumptionType.Description = AddInContexts.ResourceStrings.aem();
            materialConsumptionType.CategoryName = AddInContexts.ResourceStrings.cs();
            materialConsumptionType.DefaultString = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            materialConsumptionType.A(new bool[] { true, true, false, true });
            materialConsumptionType.HXa = reservationType;
            // Here the condition is Equal with index 1 against reservationType. Compare it with
            // NotEqual and index 0 on MaterialQuantity and MaterialLotID.
            materialConsumptionType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            materialConsumptionType.d(1);

            // Restricted by type argument to InventoryElement3 elements. Its link to
            // materialConsumptionType is set through HXB, not d.
            var materialName = new global::App.Elements.ElementReferenceProperty("MaterialName", typeof(global::App.Inventory.InventoryElement3)) { DisplayName = AddInContexts.ResourceStrings.aeP(), Description = AddInContexts.ResourceStrings.aeo(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            materialName.HXa = materialConsumptionType;
            materialName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            // MaterialName and InventorySiteType are keyed by HXB with the Material member's name
            // instead of a numeric index through d, so renaming that enum member changes which
            // option they follow.
            materialName.HXB = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();

            var inventorySiteType = new global::App.Storage.EnumPropertyDefinition("InventorySiteType", typeof(Dorvetec.DorvetecEnums.InventorySiteType)) { DisplayName = AddInContexts.ResourceStrings.aeM(), Description = AddInContexts.ResourceStrings.ael(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = Dorvetec.DorvetecEnums.InventorySiteType.StoredInBOM.ToString() };
            inventorySiteType.HXa = materialConsumptionType;
            inventorySiteType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            inventorySiteType.HXB = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();

            // InventorySiteObjectName is three levels deep: it links to inventorySiteType, which
            // links to materialConsumptionType, which links to reservationType.
            var inventorySiteObjectName = new global::App.Properties.ObjectReferenceProperty("InventorySiteObjectName") { DisplayName = AddInContexts.ResourceStrings.aeL(), Description = AddInContexts.ResourceStrings.aek(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            inventorySiteObjectName.HXa = inventorySiteType;
            inventorySiteObjectName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            // Index 3 here counts against inventorySiteType's InventorySiteType enum, not
            // BOMActionRules, even though BOMGroupName below also passes 3.
            inventorySiteObjectName.d(3);

            // BOMName and BOMGroupName both link to materialConsumptionType with Equal, but with
            // indexes 1 and 3. Each takes a different element type.
            var bomName = new global::App.Elements.ElementReferenceProperty("BOMName", typeof(global::App.Inventory.BillOfMaterialsElement)) { DisplayName = AddInContexts.ResourceStrings.aeK(), Description = AddInContexts.ResourceStrings.aej(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            bomName.HXa = materialConsumptionType;
            bomName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            bomName.d(1);

            var bomGroupName = new global::App.Elements.ElementReferenceProperty("BOMGroupName", typeof(global::App.Inventory.BillOfMaterialsGroup2)) { DisplayName = AddInContexts.ResourceStrings.aeJ(), Description = AddInContexts.ResourceStrings.aei(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            bomGroupName.HXa = materialConsumptionType;
            bomGroupName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            bomGroupName.d(3);

            // Defaults to "1.0". Unlike MaterialLotID, it does not set RequiredValue to false.
            var materialQuantity = new global::App.Storage.ExpressionPropertyDefinition("MaterialQuantity") { DisplayName = AddInContexts.ResourceStrings.aeQ(), Description = AddInContexts.ResourceStrings.aep(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = "1.0" };
            materialQuantity.HXa = reservationType;
            materialQuantity.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            materialQuantity.d(0);

            // Lot ID is an expression property with an empty default and is marked not required.
            // NotEqual with index 0 mirrors MaterialQuantity.
            var materialLotId = new global::App.Storage.ExpressionPropertyDefinition("MaterialLotID") { DisplayName = AddInContexts.ResourceStrings.aeO(), Description = AddInContexts.ResourceStrings.aen(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            materialLotId.HXa = reservationType;
            materialLotId.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            materialLotId.d(0);

            // Timeout sets no HXa, d or HXB, so it is not linked to any other definition here.
            var reservationTimeout = new global::App.Storage.ExpressionPropertyDefinition("ReservationTimeout") { DisplayName = AddInContexts.ResourceStrings.aeV(), Description = AddInContexts.ResourceStrings.aeu(), CategoryName = AddInContexts.ResourceStrings.cs() };
            // The unit type is set before the default and required flags. The result is a
            // Time-typed expression whose empty default is allowed because it is not required.
            reservationTimeout.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            reservationTimeout.DefaultString = string.Empty;
            reservationTimeout.RequiredValue = false;

            // The repeating property receives this step in its constructor. Its rows are built
            // from the child definitions added below.
            var reservations = new global::App.Properties.RepeatingPropertyDefinition("Reservations", this) { DisplayName = AddInContexts.ResourceStrings.aeU(), Description = AddInContexts.ResourceStrings.aet(), CategoryName = AddInContexts.ResourceStrings.cs(), RequiredValue = false };
            // The two groups are added to ChildDefinitions through A before the row definitions
            // are added through Add. The expanded primary group takes the cs() name, and the
            // collapsed secondary group takes cP().
            var primaryGroup = new ValueProviders.PropertyGroup();
            primaryGroup.Name = AddInContexts.ResourceStrings.cs();
            primaryGroup.Description = AddInContexts.ResourceStrings.cs();
            primaryGroup.InitiallyExpanded = true;
            var secondaryGroup = new ValueProviders.PropertyGroup();
            secondaryGroup.Name = AddInContexts.ResourceStrings.cP();
            secondaryGroup.Description = AddInContexts.ResourceStrings.cP();
            secondaryGroup.InitiallyExpanded = false;
            // No row definition uses the cP() category, so the Reservations rows have no
            // counterpart to OwnerType or OwnerObject.
            reservations.ChildDefinitions.A(primaryGroup);
            reservations.ChildDefinitions.A(secondaryGroup);

            // From here on, each row definition repeats a top-level definition under a
            // "Reservations"-prefixed name. Its HXa points at the row sibling, never at the
            // top-level property. Any change to a top-level definition above must be repeated here
            // to keep the two sets alike.
            var rowReservationType = new global::App.Storage.EnumPropertyDefinition("ReservationsReservationType", typeof(Dorvetec.DorvetecEnums.ReserveUnReserveReservationType));
            rowReservationType.DisplayName = AddInContexts.ResourceStrings.aeW();
            rowReservationType.Description = AddInContexts.ResourceStrings.aev();
            rowReservationType.CategoryName = AddInContexts.ResourceStrings.cs();
            rowReservationType.DefaultString = Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.AnyQuantity.ToString();
            // Same three-entry flag array as the top-level ReservationType.
            rowReservationType.A(new bool[] { true, true, false });

            var rowResourceName = new global::App.Properties.ObjectReferenceProperty("ReservationsResourceName") { DisplayName = AddInContexts.ResourceStrings.aeX(), Description = AddInContexts.ResourceStrings.aew(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false, FilterToResources = true };
            rowResourceName.HXa = rowReservationType;
            rowResourceName.d(0);

            var rowNumberCapacityUnits = new global::App.Storage.ExpressionPropertyDefinition("ReservationsNumberCapacityUnits") { DisplayName = AddInContexts.ResourceStrings.aeR(), Description = AddInContexts.ResourceStrings.aeq(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = "1" };
            rowNumberCapacityUnits.HXa = rowReservationType;
            rowNumberCapacityUnits.d(0);

            // The same four-entry array, Equal condition and index 1 as the top-level consumption
            // type, but linked to rowReservationType.
            var rowMaterialConsumptionType = new global::App.Storage.EnumPropertyDefinition("ReservationsMaterialConsumptionType", typeof(Dorvetec.DorvetecEnums.BOMActionRules));
            rowMaterialConsumptionType.DisplayName = AddInContexts.ResourceStrings.aeN();
            rowMaterialConsumptionType.Description = AddInContexts.ResourceStrings.aem();
            rowMaterialConsumptionType.CategoryName = AddInContexts.ResourceStrings.cs();
            rowMaterialConsumptionType.DefaultString = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            rowMaterialConsumptionType.A(new bool[] { true, true, false, true });
            rowMaterialConsumptionType.HXa = rowReservationType;
            rowMaterialConsumptionType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowMaterialConsumptionType.d(1);

            // Linked to rowMaterialConsumptionType by HXB using the Material member's name, like
            // its top-level counterpart.
            var rowMaterialName = new global::App.Elements.ElementReferenceProperty("ReservationsMaterialName", typeof(global::App.Inventory.InventoryElement3)) { DisplayName = AddInContexts.ResourceStrings.aeP(), Description = AddInContexts.ResourceStrings.aeo(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            rowMaterialName.HXa = rowMaterialConsumptionType;
            rowMaterialName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowMaterialName.HXB = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();

            var rowInventorySiteType = new global::App.Storage.EnumPropertyDefinition("ReservationsInventorySiteType", typeof(Dorvetec.DorvetecEnums.InventorySiteType)) { DisplayName = AddInContexts.ResourceStrings.aeM(), Description = AddInContexts.ResourceStrings.ael(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = Dorvetec.DorvetecEnums.InventorySiteType.StoredInBOM.ToString() };
            rowInventorySiteType.HXa = rowMaterialConsumptionType;
            rowInventorySiteType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowInventorySiteType.HXB = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();

            // Linked to rowInventorySiteType with index 3, matching the top-level three-level
            // chain.
            var rowInventorySiteObjectName = new global::App.Properties.ObjectReferenceProperty("ReservationsInventorySiteObjectName") { DisplayName = AddInContexts.ResourceStrings.aeL(), Description = AddInContexts.ResourceStrings.aek(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            rowInventorySiteObjectName.HXa = rowInventorySiteType;
            rowInventorySiteObjectName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowInventorySiteObjectName.d(3);

            // BOM name and group rows keep indexes 1 and 3 against rowMaterialConsumptionType.
            var rowBomName = new global::App.Elements.ElementReferenceProperty("ReservationsBOMName", typeof(global::App.Inventory.BillOfMaterialsElement)) { DisplayName = AddInContexts.ResourceStrings.aeK(), Description = AddInContexts.ResourceStrings.aej(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            rowBomName.HXa = rowMaterialConsumptionType;
            rowBomName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowBomName.d(1);

            var rowBomGroupName = new global::App.Elements.ElementReferenceProperty("ReservationsBOMGroupName", typeof(global::App.Inventory.BillOfMaterialsGroup2)) { DisplayName = AddInContexts.ResourceStrings.aeJ(), Description = AddInContexts.ResourceStrings.aei(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            rowBomGroupName.HXa = rowMaterialConsumptionType;
            rowBomGroupName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowBomGroupName.d(3);

            // Default "1.0" and NotEqual with index 0 against rowReservationType, as at top level.
            var rowMaterialQuantity = new global::App.Storage.ExpressionPropertyDefinition("ReservationsMaterialQuantity") { DisplayName = AddInContexts.ResourceStrings.aeQ(), Description = AddInContexts.ResourceStrings.aep(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = "1.0" };
            rowMaterialQuantity.HXa = rowReservationType;
            rowMaterialQuantity.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            rowMaterialQuantity.d(0);

            var rowMaterialLotId = new global::App.Storage.ExpressionPropertyDefinition("ReservationsMaterialLotID") { DisplayName = AddInContexts.ResourceStrings.aeO(), Description = AddInContexts.ResourceStrings.aen(), CategoryName = AddInContexts.ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
            rowMaterialLotId.HXa = rowReservationType;
            rowMaterialLotId.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            rowMaterialLotId.d(0);

            // Row timeout mirrors the top-level one: Time unit, empty default, not required, and
            // no link.
            var rowReservationTimeout = new global::App.Storage.ExpressionPropertyDefinition("ReservationsReservationTimeout") { DisplayName = AddInContexts.ResourceStrings.aeV(), Description = AddInContexts.ResourceStrings.aeu(), CategoryName = AddInContexts.ResourceStrings.cs() };
            rowReservationTimeout.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            rowReservationTimeout.DefaultString = string.Empty;
            rowReservationTimeout.RequiredValue = false;

            // The twelve row definitions are added in declaration order, and every HXa target is
            // added before the definitions that point at it.
            reservations.ChildDefinitions.Add(rowReservationType);
            reservations.ChildDefinitions.Add(rowResourceName);
            reservations.ChildDefinitions.Add(rowNumberCapacityUnits);
            reservations.ChildDefinitions.Add(rowMaterialConsumptionType);
            reservations.ChildDefinitions.Add(rowMaterialName);
            reservations.ChildDefinitions.Add(rowInventorySiteType);
            reservations.ChildDefinitions.Add(rowInventorySiteObjectName);
            reservations.ChildDefinitions.Add(rowBomName);
            reservations.ChildDefinitions.Add(rowBomGroupName);
            reservations.ChildDefinitions.Add(rowMaterialQuantity);
            reservations.ChildDefinitions.Add(rowMaterialLotId);
            reservations.ChildDefinitions.Add(rowReservationTimeout);

            // The fourteen top-level definitions are registered in the same dependency-first
            // order, and the repeating Reservations property is added last.
            this.Bw().Add(ownerType);
            this.Bw().Add(ownerObject);
            this.Bw().Add(reservationType);
            this.Bw().Add(resourceName);
            this.Bw().Add(numberCapacityUnits);
            this.Bw().Add(materialConsumptionType);
            this.Bw().Add(materialName);
            this.Bw().Add(inventorySiteType);
            this.Bw().Add(inventorySiteObjectName);
            this.Bw().Add(bomName);
            this.Bw().Add(bomGroupName);
            this.Bw().Add(materialQuantity);
            this.Bw().Add(materialLotId);
            this.Bw().Add(reservationTimeout);
            this.Bw().Add(reservations);
        }

        /// <summary>
        /// Each call builds a new ReserveReservation from the given name and HXo. The name is
        /// passed on without any check here.
        /// </summary>
        public override global::App.Model.ObjectInstance CreateInstance(string name) {
            return new ReserveReservation(name, HXo);
        }
    }
}
