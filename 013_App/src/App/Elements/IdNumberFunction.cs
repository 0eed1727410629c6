/*
 * Expression functions that each read one fact from a StockRequirement. MultiArgumentFunction
 * finds that requirement on the stack beneath the function's arguments and passes it to GetValue.
 * Most of these functions take no arguments and return a field converted to an ExpressionValue.
 * HitCount takes a reservation type name and a storage element. Material and Entity also override
 * Scope, pointing an EvalCursor at a definition looked up from the ModelContext they were built
 * with.
 */
using System;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Storage;
using AutoCompleteProviders;
using Engine;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;

using StockRequirement = App.Collections.StockRequirement;

namespace App.Elements {
    internal class IdNumberFunction : MultiArgumentFunction {
        public IdNumberFunction(int level) : base(level) {
        }

        protected override string FunctionName {
            get {
                return "IDNumber";
            }
        }

        /// <summary>
        /// Zero arguments, so the base stack effect is 0 and the numeric id simply replaces the
        /// requirement on the stack.
        /// </summary>
        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)(double)requirement.GetId();
        }
    }
    /// <summary>
    /// Shares the name Material with MaterialFunction, which reads a LotAllocation instead of a
    /// StockRequirement.
    /// </summary>
    internal class MaterialValueFunction : MultiArgumentFunction {
        private readonly ModelContext context;

        public MaterialValueFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "Material";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                // GetType() == typeof(MaterialElement) matches the exact type only, so a
                // definition of a subclass is passed over.
                return EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find((ElementDefinitionBase definition) => definition.GetType() == typeof(MaterialElement)));
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)(ElementRunSpace)requirement.GetMaterial();
        }
    }
    /// <summary>
    /// Shares the name Quantity with QuantityFunction, which reads a LotAllocation.
    /// </summary>
    internal class StockQuantityFunction : MultiArgumentFunction {
        public StockQuantityFunction(int level) : base(level) {
        }

        protected override string FunctionName {
            get {
                return "Quantity";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)requirement.GetQuantity();
        }
    }
    internal class UnreservedQuantityFunction : MultiArgumentFunction {
        public UnreservedQuantityFunction(int level) : base(level) {
        }

        protected override string FunctionName {
            get {
                return "UnreservedQuantity";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)requirement.GetUnreservedQuantity();
        }
    }
    internal class HitCountFunction : MultiArgumentFunction {
        public HitCountFunction(int level) : base(level) {
        }

        protected override string FunctionName {
            get {
                return "HitCount";
            }
        }

        /// <summary>
        /// Two arguments give a stack effect of -2: the requirement and both arguments collapse
        /// into one result.
        /// </summary>
        public override int NumberRequiredParameters {
            get {
                return 2;
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            StockReservationType reservationType;
            // Enum.TryParse is case-sensitive here and also accepts numeric text. If the first
            // argument does not parse, the result is 0.
            if (Enum.TryParse<StockReservationType>(arguments[0].ToString(), out reservationType)) {
                ElementRunSpace target = arguments[1].GetElement();
                // StorageGroup is tested first, so an element matching both types uses the group
                // overload. An element of any other type, or none, falls through to 0.
                if (target is StorageGroup group) {
                    return (ExpressionValue)requirement.GetHitCount(reservationType, group);
                }
                if (target is StorageRunSpaceBase storage) {
                    return (ExpressionValue)requirement.GetHitCount(reservationType, storage);
                }
            }
            return (ExpressionValue)0d;
        }
    }
    /// <summary>
    /// The value is the entity held by the requirement's entity requirements. Scope is taken from
    /// the facility model in the context passed at construction.
    /// </summary>
    internal class EntityFunction : MultiArgumentFunction {
        private readonly ModelContext context;

        public EntityFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "Entity";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                return EvalCursor.FromSourceNode((ElementDefinitionBase)FacilityModel.Get(context));
            }
        }

        protected override ExpressionValue GetValue(StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)(ElementRunSpace)requirement.GetEntityRequirements().GetEntity();
        }
    }
}
