/*
 * Builds the run-time tables for bill-of-materials elements and declares the editable properties
 * of BOM groups and changeover logic. When Initialize is called with rebuild set,
 * BillOfMaterialsRunSpace turns each row of its element's component table into a
 * ComponentRequirement, and BillOfMaterialsGroupRunSpace turns each alternative row into a
 * QuantityRangeRequirement. Rows whose referenced element does not resolve are dropped, and Clear
 * empties what was built. BillOfMaterialsRunSpace also counts stock reservations per target, group
 * and note. The group definition lays out the table the group run space reads cell by cell, and
 * the changeover definition exposes three element functions that forward to
 * ConstraintLogicRunSpace.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using AutoCompleteProviders;
using Engine;
using Logs;
using Resources;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Inventory
{
    #region BOM Element Types

    /// <summary>
    /// Run-time state of one BillOfMaterialsElement within a simulation run: the component
    /// requirements read from its table, plus a reservation counter that AddUsage, RemoveUsage and
    /// HasUsage share.
    /// </summary>
    internal sealed class BillOfMaterialsRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Created once in the constructor from the components list while that list is still empty,
        /// and never reassigned afterwards, so BuildComponents and Clear change only the underlying
        /// list.
        /// </summary>
        public ReadOnlyList<ComponentRequirement> Boms;
        /// <summary>
        /// Fallback requirement that refers to this BOM directly, with no owning group. It is
        /// created once and handed out by GetDefaultEntry.
        /// </summary>
        private readonly QuantityRangeRequirement defaultEntry;
        private readonly BillOfMaterialsElement element;
        private readonly List<ComponentRequirement> components = new List<ComponentRequirement>();
        /// <summary>
        /// Counts reservations per (target object, group, note) key. Entries are not removed when
        /// their count drops back to zero, so callers must ask HasUsage, which checks for a count
        /// above zero, rather than test whether the key is present.
        /// </summary>
        private readonly Dictionary<(ObjectRunSpace, BillOfMaterialsGroupRunSpace, string), int> usageCounts = new Dictionary<(ObjectRunSpace, BillOfMaterialsGroupRunSpace, string), int>();

        // ---------------------------------------------
        public BillOfMaterialsRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
            element = (BillOfMaterialsElement)definition;
            Boms = ItemSetFactory.A<ComponentRequirement>(components);
            // Arguments follow the same order as in BuildAlternatives: owning group (null here),
            // this BOM, a lower and upper bound (negative and positive infinity, so no value falls
            // outside), no validity condition, an empty condition slot and row -1 because no table
            // row stands behind this entry.
            defaultEntry = new QuantityRangeRequirement(null, this, double.NegativeInfinity, double.PositiveInfinity, false, ResolvedSlot<ExpressionProperty>.Empty, -1);
        }

        // ---------------------------------------------
        public QuantityRangeRequirement GetDefaultEntry()
        {
            return defaultEntry;
        }

        // ---------------------------------------------
        internal void AddUsage(StockReservation reservation)
        {
            // The key is taken from the reservation at call time. RemoveUsage must rebuild the
            // same key, so target, group and note must still match when the reservation is
            // released.
            var key = (reservation.GetTarget(), reservation.BillOfMaterialsGroup, reservation.GetNote());
            // First use of a key inserts 1, and later uses increment it. For example, two
            // reservations with the same target, group and note leave a count of 2.
            if (usageCounts.TryGetValue(key, out int current))
            {
                usageCounts[key] = current + 1;
            }
            else
            {
                usageCounts.Add(key, 1);
            }
        }

        // ---------------------------------------------
        internal void RemoveUsage(StockReservation reservation)
        {
            var key = (reservation.GetTarget(), reservation.BillOfMaterialsGroup, reservation.GetNote());
            // The indexer throws KeyNotFoundException for a key that AddUsage never added, so
            // every call must follow a matching AddUsage. A count that reaches zero stays in the
            // dictionary.
            usageCounts[key] -= 1;
        }

        // ---------------------------------------------
        internal bool HasUsage(ObjectRunSpace target, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string note)
        {
            var key = (target, billOfMaterialsGroupRunSpace, note);
            // A missing key leaves newValue at 0, so combinations never counted report false.
            usageCounts.TryGetValue(key, out int newValue);
            return newValue > 0;
        }

        // ---------------------------------------------
        public override void Initialize(bool rebuild, bool flag)
        {
            // Components are rebuilt only when rebuild is true, and this happens before base
            // initialization runs. Otherwise the list built earlier is kept.
            if (rebuild)
            {
                BuildComponents();
            }
            base.Initialize(rebuild, flag);
        }

        // ---------------------------------------------
        public override void Clear(ResultKind kind)
        {
            // Empties both the component list and the reservation counts, so the next rebuilding
            // Initialize starts from an empty list.
            components.Clear();
            usageCounts.Clear();
            base.Clear(kind);
        }

        // ---------------------------------------------
        private void BuildComponents()
        {
            // The value returned here serves both as the list capacity and as the number of rows
            // the loop visits.
            int count = element.Components.A(this, ParentObjectRunSpace2, this);
            // Rows are appended to whatever components already holds, because only Clear empties
            // it. The finished list can be shorter than count, since rows without a resolved
            // inventory are skipped.
            components.Capacity = count;
            for (int row = 0; row < count; row++)
            {
                // Each row gets its own cursor, which is disposed at the end of that row's block.
                using (TableCellCursor cursor = element.Components.A(row, this, ParentObjectRunSpace2, this, DefinitionKind.CRg))
                {
                    // Cells are taken by fixed position 0 to 9 in the row. Changing the order of
                    // the component table's columns would change which slot each index returns.
                    ResolvedSlot<PropertyInstance> nameSlot = cursor.GetSlot<PropertyInstance>(0);
                    ResolvedSlot<ObjectReferenceProperty> inventorySlot = cursor.GetSlot<ObjectReferenceProperty>(1);
                    ResolvedSlot<EnumPropertyItem> siteTypeSlot = cursor.GetSlot<EnumPropertyItem>(2);
                    ResolvedSlot<ObjectNameProperty> siteObjectSlot = cursor.GetSlot<ObjectNameProperty>(3);
                    ResolvedSlot<NumericProperty> quantitySlot = cursor.GetSlot<NumericProperty>(4);
                    ResolvedSlot<EnumPropertyItem> quantityTypeSlot = cursor.GetSlot<EnumPropertyItem>(5);
                    ResolvedSlot<BooleanProperty> partialSlot = cursor.GetSlot<BooleanProperty>(6);
                    ResolvedSlot<ITimeProperty> minimumSlot = cursor.GetSlot<ITimeProperty>(7);
                    ResolvedSlot<ITimeProperty> maximumSlot = cursor.GetSlot<ITimeProperty>(8);
                    ResolvedSlot<ExpressionProperty> conditionSlot = cursor.GetSlot<ExpressionProperty>(9);

                    // These results decide whether the minimum and maximum are read or replaced by
                    // infinities. The condition flag is not evaluated here and is passed on
                    // unchanged to the requirement.
                    bool hasMinOrderProperty = minimumSlot.TestCondition(this, ParentObjectRunSpace2, row);
                    bool hasMaxOrderProperty = maximumSlot.TestCondition(this, ParentObjectRunSpace2, row);
                    bool validityConditionExists = conditionSlot.TestCondition(this, ParentObjectRunSpace2, row);

                    string name = nameSlot.Evaluate(this, ParentObjectRunSpace2, row).ToString();
                    // May be null when the reference does not resolve. Such a row is still fully
                    // evaluated below, but it is not added to the list.
                    var inventory = ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(this, inventorySlot, row, false, false);

                    // The site type slot is evaluated only when the inventory resolved and reports
                    // itself active. Otherwise siteType is the enum's zero value, and the switch
                    // below resolves a site only if that value is one of its three named cases.
                    var siteType = inventory?.IsActive() == true ? (InventorySiteType)siteTypeSlot.EvaluateEnum(this, ParentObjectRunSpace2, row) : 0;
                    // Each named site type maps to the matching ElementResolver.ObjectType, and
                    // any other value gives a null site. A component with a null site is still
                    // added as long as its inventory resolved.
                    BreakpointRunSpace site = siteType switch
                    {
                        InventorySiteType.AssociatedObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(this, ElementResolver.ObjectType.AssociatedObject, siteTypeSlot, siteObjectSlot, row, false, false),
                        InventorySiteType.ParentObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(this, ElementResolver.ObjectType.ParentObject, siteTypeSlot, siteObjectSlot, row, false, false),
                        InventorySiteType.SpecificObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(this, ElementResolver.ObjectType.SpecificObject, siteTypeSlot, siteObjectSlot, row, false, false),
                        _ => null,
                    };

                    double quantity = quantitySlot.Evaluate(this, ParentObjectRunSpace2, row).A();
                    var quantityType = (ComponentQuantityType)quantityTypeSlot.EvaluateEnum(this, ParentObjectRunSpace2, row);
                    // Any evaluated value above zero counts as true, so both 0 and negative values
                    // disallow partial quantities.
                    bool allowsPartial = partialSlot.Evaluate(this, ParentObjectRunSpace2, row) > 0;

                    // A bound whose property fails its test becomes an infinity, so it never
                    // restricts anything. For example, with only the maximum set to 10, the range
                    // runs from negative infinity to 10.
                    double minimum = hasMinOrderProperty ? minimumSlot.Evaluate(this, ParentObjectRunSpace2, row).A() : double.NegativeInfinity;
                    double maximum = hasMaxOrderProperty ? maximumSlot.Evaluate(this, ParentObjectRunSpace2, row).A() : double.PositiveInfinity;

                    // The row index travels with the requirement, so it keeps pointing at its own
                    // table row even when earlier rows were skipped. For example, if rows 0 and 2
                    // resolve but row 1 does not, the list holds two entries carrying rows 0 and
                    // 2.
                    if (inventory != null)
                    {
                        components.Add(new ComponentRequirement(this, name, inventory, site, quantity, quantityType, allowsPartial, minimum, maximum, validityConditionExists, conditionSlot, row));
                    }
                }
            }
        }
    }

    // =============================
    internal sealed class BillOfMaterialsGroupDefinition : ElementDefinitionBase
    {
        /// <summary>
        /// Declares a single repeating property named "AlternativeBOMs". Each row of it holds a BOM
        /// reference, two date-time bounds and a validity expression.
        /// </summary>
        public BillOfMaterialsGroupDefinition(ModelContext context) : base("BillOfMaterialsGroup", context)
        {
            n(ResourceStrings.iO());
            RepeatingPropertyDefinition alternatives = new("AlternativeBOMs", this)
            {
                DisplayName = ResourceStrings.cB(),
                Description = ResourceStrings.ca(),
                CategoryName = ResourceStrings.cs(),
                RequiredValue = false,
            };
            // Properties join a group because their CategoryName is set to that group's Name. The
            // general group starts expanded and the validity group starts collapsed.
            PropertyGroup generalGroup = new()
            {
                Name = ResourceStrings.cq(),
                Description = ResourceStrings.cq(),
                InitiallyExpanded = true
            };
            alternatives.ChildDefinitions.A(generalGroup);
            PropertyGroup validityGroup = new()
            {
                Name = ResourceStrings.dF(),
                Description = ResourceStrings.dF(),
                InitiallyExpanded = false
            };
            alternatives.ChildDefinitions.A(validityGroup);
            // Only elements of type BillOfMaterialsElement can be referenced, which matches the
            // BillOfMaterialsRunSpace that BuildAlternatives resolves from this cell.
            ElementReferenceProperty bomName = new("BOMName", typeof(BillOfMaterialsElement))
            {
                DisplayName = ResourceStrings.cC(),
                Description = ResourceStrings.cb(),
                CategoryName = generalGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            DateTimePropertyDefinition validFrom = new("ValidFromDate")
            {
                DisplayName = ResourceStrings.cD(),
                Description = ResourceStrings.cc(),
                CategoryName = validityGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            DateTimePropertyDefinition validTo = new("ValidToDate")
            {
                DisplayName = ResourceStrings.cF(),
                Description = ResourceStrings.ce(),
                CategoryName = validityGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            ExpressionPropertyDefinition validityCondition = new("ValidityCondition")
            {
                DisplayName = ResourceStrings.cE(),
                Description = ResourceStrings.cd(),
                CategoryName = validityGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // BuildAlternatives reads a BOM reference, two time values and an expression as cells
            // 0 to 3, which is the same order as these Add calls.
            alternatives.ChildDefinitions.Add(bomName);
            alternatives.ChildDefinitions.Add(validFrom);
            alternatives.ChildDefinitions.Add(validTo);
            alternatives.ChildDefinitions.Add(validityCondition);
            // Only the repeating property is registered at the top level, and the four fields
            // exist only inside its rows.
            Bw().Add(alternatives);
        }

        // ---------------------------------------------
        public static BillOfMaterialsGroup2 Create(string name, ModelContext context)
        {
            // The cast holds because CreateInstance on this definition always returns a
            // BillOfMaterialsGroup2.
            var definition = GetCachedDefinition(typeof(BillOfMaterialsGroupDefinition), context);
            return (BillOfMaterialsGroup2)definition.CreateInstance(name);
        }

        // ---------------------------------------------
        public override Type ElementType
        {
            get { return typeof(BillOfMaterialsGroup2); }
        }

        public override Type RunSpaceType
        {
            // Tells the framework which run space type goes with this definition. It agrees with
            // BillOfMaterialsGroup2.CreateElementRunSpace.
            get { return typeof(BillOfMaterialsGroupRunSpace); }
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new BillOfMaterialsGroup2(this, name, ElementScope.Private);
        }
    }

    // =========================
    internal sealed class BillOfMaterialsGroup2 : Element
    {
        /// <summary>
        /// Stays null until BindPropertyInstanceReferences runs, and BuildAlternatives dereferences
        /// it without a check.
        /// </summary>
        private RepeatGroup config;

        // ---------------------------------------------
        public BillOfMaterialsGroup2(BillOfMaterialsGroupDefinition definition, string name, ElementScope scope) : base(definition, name, scope) { }

        // ---------------------------------------------
        public RepeatGroup GetConfig()
        {
            return config;
        }

        private void SetConfig(RepeatGroup value)
        {
            config = value;
        }

        // ---------------------------------------------

        protected override int BindPropertyInstanceReferences(int index)
        {
            // The base class binds its own entries first and returns the next free index. This
            // class takes one more entry as its repeating table and returns the index after it.
            // For example, if the base ends at 5, config comes from entry 5 and 6 is returned. The
            // cast throws if that entry is not a RepeatGroup.
            index = base.BindPropertyInstanceReferences(index);
            SetConfig((RepeatGroup)propertyGroup[index++]);
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            return new BillOfMaterialsGroupRunSpace(parent, run, this);
        }

        public override int IconIndex
        {
            get { return 31; }
        }
    }

    // ==============================
    internal sealed class BillOfMaterialsGroupRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Same arrangement as Boms: built over the alternatives list while it is still empty, and
        /// never reassigned afterwards.
        /// </summary>
        public ReadOnlyList<QuantityRangeRequirement> Groups;
        private readonly BillOfMaterialsGroup2 group;
        private readonly List<QuantityRangeRequirement> alternatives = new List<QuantityRangeRequirement>();

        // ---------------------------------------------
        public BillOfMaterialsGroupRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
            // The constructor's definition must be a BillOfMaterialsGroup2, or this cast throws.
            group = (BillOfMaterialsGroup2)definition;
            Groups = ItemSetFactory.A<QuantityRangeRequirement>(alternatives);
        }

        public override void Initialize(bool rebuild, bool flag)
        {
            // Same order as in BillOfMaterialsRunSpace: alternatives are rebuilt before base
            // initialization, and only when rebuild is set.
            if (rebuild)
            {
                BuildAlternatives();
            }
            base.Initialize(rebuild, flag);
        }

        // ---------------------------------------------
        public override void Clear(ResultKind kind)
        {
            // Alternatives are emptied here. BuildAlternatives only appends, so it relies on this
            // having run before a second rebuild.
            alternatives.Clear();
            base.Clear(kind);
        }

        private void BuildAlternatives()
        {
            // Needs config to be bound already; the returned value is used both as capacity and as
            // the loop bound.
            int count = group.GetConfig().A(this, ParentObjectRunSpace2, this);
            alternatives.Capacity = count;

            for (int row = 0; row < count; row++)
            {
                using (TableCellCursor cursor = group.GetConfig().A(row, this, ParentObjectRunSpace2, this, DefinitionKind.CRg))
                {
                    ResolvedSlot<ObjectReferenceProperty> bomSlot = cursor.GetSlot<ObjectReferenceProperty>(0);
                    ResolvedSlot<ITimeProperty> fromSlot = cursor.GetSlot<ITimeProperty>(1);
                    ResolvedSlot<ITimeProperty> toSlot = cursor.GetSlot<ITimeProperty>(2);
                    ResolvedSlot<ExpressionProperty> conditionSlot = cursor.GetSlot<ExpressionProperty>(3);

                    // Despite the variable names, the "from" cell controls the lower bound and the
                    // "to" cell controls the upper bound.
                    bool hasMinOrderProperty = fromSlot.TestCondition(this, ParentObjectRunSpace2, row);
                    bool hasMaxOrderProperty = toSlot.TestCondition(this, ParentObjectRunSpace2, row);
                    bool validityConditionExists = conditionSlot.TestCondition(this, ParentObjectRunSpace2, row);
                    // Resolves the BOM referenced by this row. If it does not resolve, the row is
                    // dropped, although its bounds are still evaluated.
                    BillOfMaterialsRunSpace bom = ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(this, bomSlot, row, false, false);
                    // An unset bound becomes an infinity. For example, with a from value of 100
                    // and no to value, the entry covers 100 up to positive infinity.
                    double minimum = hasMinOrderProperty ? fromSlot.Evaluate(this, ParentObjectRunSpace2, row).A() : double.NegativeInfinity;
                    double maximum = hasMaxOrderProperty ? toSlot.Evaluate(this, ParentObjectRunSpace2, row).A() : double.PositiveInfinity;
                    if (bom != null)
                    {
                        // Unlike the BOM's default entry, these entries carry this group as their
                        // owner, together with their source row.
                        alternatives.Add(new QuantityRangeRequirement(this, bom, minimum, maximum, validityConditionExists, conditionSlot, row));
                    }
                }
            }
        }
    }

    // ===============
    internal class ChangeoverLogicDefinition : ElementDefinitionBase
    {
        // ---------------------------------------------

        public ChangeoverLogicDefinition(ModelContext context) : base("ChangeoverLogic", context)
        {
            // The ChangeoverLogic definition has one repeating "SetupTransitions" table with
            // twelve fields per row, plus two top-level expressions.
            n(ResourceStrings.io());
            RepeatingPropertyDefinition transitions = new("SetupTransitions", this)
            {
                DisplayName = ResourceStrings.dq(),
                Description = ResourceStrings.dQ(),
                CategoryName = ResourceStrings.cs(),
                RequiredValue = false,
            };
            PropertyGroup group = new()
            {
                Name = ResourceStrings.DW(),
                Description = ResourceStrings.DW(),
                InitiallyExpanded = true
            };
            transitions.ChildDefinitions.A(group);
            ExpressionPropertyDefinition operationAttribute = new("OperationAttribute")
            {
                DisplayName = ResourceStrings.dv(),
                Description = ResourceStrings.dV(),
                CategoryName = group.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // Defaults to "True". matrixName, fromValueType, toValueType and setupTime all set HXa
            // to this property with an Equal condition.
            BooleanPropertyDefinition useMatrix = new("UseChangeoverMatrix")
            {
                DisplayName = ResourceStrings.Eb(),
                Description = ResourceStrings.EB(),
                CategoryName = group.Name,
                DefaultString = "True",
            };
            // Linked to useMatrix through HXa with d called with 1, while the two value-type
            // properties and setupTime use 0 for the same link.
            ChangeoverMatrixPropertyDefinition matrixName = new("ChangeoverMatrixName")
            {
                DisplayName = ResourceStrings.dp(),
                Description = ResourceStrings.dP(),
                CategoryName = group.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
                HXa = useMatrix,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            matrixName.d(1d);
            EnumPropertyDefinition fromValueType = new("FromValueType", typeof(ChangeoverFromValueType))
            {
                DisplayName = ResourceStrings.du(),
                Description = ResourceStrings.dU(),
                CategoryName = group.Name,
                DefaultString = ChangeoverFromValueType.Specific.ToString(),
                HXa = useMatrix,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            fromValueType.d(0d);
            // The FromValue and FromRange properties set both ParentProperty and HXa to
            // fromValueType. d is called with 1 for FromValue and with 2 for both range ends; the
            // To properties below repeat this pattern with toValueType.
            ExpressionPropertyDefinition fromValue = new("FromValue")
            {
                DisplayName = ResourceStrings.dt(),
                Description = ResourceStrings.dT(),
                CategoryName = group.Name,
                ParentProperty = fromValueType,
                DefaultString = string.Empty,
                RequiredValue = false,
                HXa = fromValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            fromValue.d(1d);
            ExpressionPropertyDefinition fromRangeStart = new("FromRangeStart")
            {
                DisplayName = ResourceStrings.ds(),
                Description = ResourceStrings.dS(),
                CategoryName = group.Name,
                ParentProperty = fromValueType,
                DefaultString = "0.0",
                HXa = fromValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            fromRangeStart.d(2d);
            ExpressionPropertyDefinition fromRangeEnd = new("FromRangeEnd")
            {
                DisplayName = ResourceStrings.dr(),
                Description = ResourceStrings.dR(),
                CategoryName = group.Name,
                ParentProperty = fromValueType,
                DefaultString = "0.0",
                HXa = fromValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            fromRangeEnd.d(2d);
            EnumPropertyDefinition toValueType = new("ToValueType", typeof(ChangeoverToValueType))
            {
                DisplayName = ResourceStrings.Ea(),
                Description = ResourceStrings.EA(),
                CategoryName = group.Name,
                DefaultString = ChangeoverToValueType.Specific.ToString(),
                HXa = useMatrix,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            toValueType.d(0d);
            ExpressionPropertyDefinition toValue = new("ToValue")
            {
                DisplayName = ResourceStrings.dz(),
                Description = ResourceStrings.dZ(),
                CategoryName = group.Name,
                ParentProperty = toValueType,
                DefaultString = string.Empty,
                RequiredValue = false,
                HXa = toValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            toValue.d(1d);
            ExpressionPropertyDefinition toRangeStart = new("ToRangeStart")
            {
                DisplayName = ResourceStrings.dy(),
                Description = ResourceStrings.dY(),
                CategoryName = group.Name,
                ParentProperty = toValueType,
                DefaultString = "0.0",
                HXa = toValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            toRangeStart.d(2d);
            ExpressionPropertyDefinition toRangeEnd = new("ToRangeEnd")
            {
                DisplayName = ResourceStrings.dx(),
                Description = ResourceStrings.dX(),
                CategoryName = group.Name,
                ParentProperty = toValueType,
                DefaultString = "0.0",
                HXa = toValueType,
                SwitchNumericCondition = SwitchNumericConditions.Equal,
            };
            toRangeEnd.d(2d);
            // Unit and HXa link are set after construction rather than in the initializer, and its
            // default is "0.0".
            ExpressionPropertyDefinition setupTime = new("SetupTime")
            {
                DisplayName = ResourceStrings.dw(),
                Description = ResourceStrings.dW(),
                CategoryName = group.Name,
                DefaultString = "0.0",
            };
            setupTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            setupTime.HXa = useMatrix;
            setupTime.SwitchNumericCondition = SwitchNumericConditions.Equal;
            setupTime.d(0d);
            // These Add calls fix the order of the twelve fields within each transition row.
            transitions.ChildDefinitions.Add(operationAttribute);
            transitions.ChildDefinitions.Add(useMatrix);
            transitions.ChildDefinitions.Add(matrixName);
            transitions.ChildDefinitions.Add(fromValueType);
            transitions.ChildDefinitions.Add(fromValue);
            transitions.ChildDefinitions.Add(fromRangeStart);
            transitions.ChildDefinitions.Add(fromRangeEnd);
            transitions.ChildDefinitions.Add(toValueType);
            transitions.ChildDefinitions.Add(toValue);
            transitions.ChildDefinitions.Add(toRangeStart);
            transitions.ChildDefinitions.Add(toRangeEnd);
            transitions.ChildDefinitions.Add(setupTime);

            // A top-level property outside the transitions table, with a default of "1.0".
            ExpressionPropertyDefinition efficiencyMultiplier = new("SetupEfficiencyMultiplier")
            {
                DisplayName = ResourceStrings.@do(),
                Description = ResourceStrings.dO(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = "1.0",
            };
            ExpressionPropertyDefinition concurrentSetupsCondition = new("AssumeConcurrentSetupsCondition")
            {
                DisplayName = ResourceStrings.dN(),
                Description = ResourceStrings.dm(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            // The three top-level properties are added as a table followed by two expressions.
            // ChangeoverLogic2 binds three consecutive entries of those same kinds in the same
            // order.
            Bw().Add(transitions);
            Bw().Add(efficiencyMultiplier);
            Bw().Add(concurrentSetupsCondition);
        }

        // ---------------------------------------------
        public override ObjectInstance CreateInstance(string name)
        {
            // Instances are created with private scope, the same as BillOfMaterialsGroup2.
            return new ChangeoverLogic2(this, name, ElementScope.Private);
        }

        public static ChangeoverLogic2 Create(string name, ModelContext context)
        {
            var definition = GetCachedDefinition(typeof(ChangeoverLogicDefinition), context);
            return (ChangeoverLogic2)definition.CreateInstance(name);
        }

        // ---------------------------------------------
        public override Type ElementType
        {
            get { return typeof(ChangeoverLogic2); }
        }

        public override Type RunSpaceType
        {
            // Matches ChangeoverLogic2.CreateElementRunSpace, and the three functions below cast
            // their run space to this type.
            get { return typeof(ConstraintLogicRunSpace); }
        }

        // ---------------------------------------------
        [ElementFunction("ExpectedSetupTime", new string[] { "resource", "entity" })]
        public static double GetExpectedSetupTime(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
        {
            // The first argument is passed as the resource and the second as the entity. Each cast
            // throws InvalidCastException when its value is of another type.
            return ((ConstraintLogicRunSpace)runSpace).GetConstraintValue(context, (ObjectRunSpace)arguments[0].GetElement(), (ObjectRunSpace)arguments[1].GetElement());
        }

        /// <summary>
        /// Registered as a statistic function with no arguments, and it returns the run space's
        /// reported count.
        /// </summary>
        [ElementFunction("TotalNumberChangeovers", IsStatisticFunction = true)]
        public static double GetTotalChangeovers(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            return ((ConstraintLogicRunSpace)runSpace).ReportedCount();
        }

        /// <summary>
        /// Same as TotalNumberChangeovers except that it reports TotalValue and is tagged with the
        /// time unit type.
        /// </summary>
        [ElementFunction("TotalChangeoverTime", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double GetTotalChangeoverTime(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            return ((ConstraintLogicRunSpace)runSpace).TotalValue();
        }
    }

    /// <summary>
    /// Model element for changeover logic. It keeps the bound transitions table and two expression
    /// properties, and creates a ConstraintLogicRunSpace for each run.
    /// </summary>
    internal class ChangeoverLogic2 : Element
    {
        /// <summary>
        /// These three fields are assigned only by BindPropertyInstanceReferences and remain null
        /// until it runs.
        /// </summary>
        private RepeatGroup config;
        private ExpressionProperty fromProperty;
        private ExpressionProperty toProperty;

        // ---------------------------------------------
        public RepeatGroup GetConfig()
        {
            return config;
        }

        private void SetConfig(RepeatGroup value)
        {
            config = value;
        }

        /// ---------------------------------------------
        public ExpressionProperty GetFromProperty()
        {
            return fromProperty;
        }

        private void SetFromProperty(ExpressionProperty value)
        {
            fromProperty = value;
        }

        /// ---------------------------------------------
        public ExpressionProperty GetToProperty()
        {
            return toProperty;
        }

        private void SetToProperty(ExpressionProperty value)
        {
            toProperty = value;
        }

        /// ---------------------------------------------
        public ChangeoverLogic2(ChangeoverLogicDefinition definition, string name, ElementScope scope) : base(definition, name, scope) { }

        protected override int BindPropertyInstanceReferences(int index)
        {
            // Takes the three entries that follow the base class's own entries, in this order:
            // table, from and to. For example, if the base returns 5, the entries at 5, 6 and 7
            // are bound and 8 is returned, and each cast throws on an entry of the wrong type.
            index = base.BindPropertyInstanceReferences(index);
            SetConfig((RepeatGroup)propertyGroup[index++]);
            SetFromProperty((ExpressionProperty)propertyGroup[index++]);
            SetToProperty((ExpressionProperty)propertyGroup[index++]);
            return index;
        }
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            return new ConstraintLogicRunSpace(parent, run, this);
        }

        public override int IconIndex
        {
            get { return 21; }
        }
    }
    #endregion
}
