/*
 * Expression functions that each read one field of a LotAllocation. SingleArgumentFunction finds
 * that allocation on the stack and passes it to GetValue. All seven declare zero required
 * parameters and replace the allocation with its product, source, target, quantity or HTC value.
 * The functions built with a ModelContext override Scope. The Material and inventory functions use
 * the first definition of exactly MaterialElement or InventoryElement2. The site-object functions
 * use the definition returned by FixedDefinition.GetFromContext.
 */
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using AutoCompleteProviders;
using Engine;
using Logs;
using Dorvetec.DorvetecEnums;

namespace App.Elements {
    /// <summary>
    /// Shares the name Material with MaterialValueFunction, which reads a StockRequirement instead
    /// of a LotAllocation.
    /// </summary>
    internal class MaterialFunction : SingleArgumentFunction {
        private readonly ModelContext context;

        public MaterialFunction(int level, ModelContext context) : base(level) {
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
                // Exact type comparison, so definitions of classes derived from MaterialElement
                // are not chosen.
                return EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find((ElementDefinitionBase definition) => definition.GetType() == typeof(MaterialElement)));
            }
        }

        /// <summary>
        /// The product is cast to ElementRunSpace before wrapping, so it must be one of those or
        /// null for the cast to succeed.
        /// </summary>
        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return new ExpressionValue((ElementRunSpace)allocation.GetProduct());
        }
    }
    internal class SourceInventoryFunction : SingleArgumentFunction {
        private readonly ModelContext context;

        public SourceInventoryFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "SourceInventory";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                // Source and destination inventory functions share this scope lookup: the first
                // definition whose runtime type is exactly InventoryElement2.
                return EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find((ElementDefinitionBase definition) => definition.GetType() == typeof(InventoryElement2)));
            }
        }

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return new ExpressionValue((ElementRunSpace)allocation.GetSource());
        }
    }
    internal class SourceSiteObjectFunction : SingleArgumentFunction {
        private readonly ModelContext context;

        public SourceSiteObjectFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "SourceSiteObject";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                return EvalCursor.FromSourceNode((ElementDefinitionBase)FixedDefinition.GetFromContext(context));
            }
        }

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // The ?. covers only a null source: then null is wrapped instead of calling aC(). The
            // Hsx result is cast to ElementRunSpace.
            return new ExpressionValue((ElementRunSpace)allocation.GetSource()?.aC().Hsx);
        }
    }
    internal class DestinationInventoryFunction : SingleArgumentFunction {
        private readonly ModelContext context;

        public DestinationInventoryFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "DestinationInventory";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                return EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find((ElementDefinitionBase definition) => definition.GetType() == typeof(InventoryElement2)));
            }
        }

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // The counterpart of SourceInventoryFunction, reading the allocation's target instead
            // of its source.
            return new ExpressionValue((ElementRunSpace)allocation.GetTarget());
        }
    }
    internal class DestinationSiteObjectFunction : SingleArgumentFunction {
        private readonly ModelContext context;

        public DestinationSiteObjectFunction(int level, ModelContext context) : base(level) {
            this.context = context;
        }

        protected override string FunctionName {
            get {
                return "DestinationSiteObject";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        public override EvalCursor Scope {
            get {
                return EvalCursor.FromSourceNode((ElementDefinitionBase)FixedDefinition.GetFromContext(context));
            }
        }

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // Mirrors SourceSiteObjectFunction for the target side, with the same null handling
            // for a missing target.
            return new ExpressionValue((ElementRunSpace)allocation.GetTarget()?.aC().Hsx);
        }
    }
    /// <summary>
    /// Shares the name Quantity with StockQuantityFunction, which reads a StockRequirement instead
    /// of an allocation.
    /// </summary>
    internal class QuantityFunction : SingleArgumentFunction {
        public QuantityFunction(int level) : base(level) {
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

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            return (ExpressionValue)allocation.GetQuantity();
        }
    }
    internal class LotIdFunction : SingleArgumentFunction {
        public LotIdFunction(int level) : base(level) {
        }

        protected override string FunctionName {
            get {
                return "LotID";
            }
        }

        public override int NumberRequiredParameters {
            get {
                return 0;
            }
        }

        protected override ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // The HTC member of the allocation is wrapped through the ExpressionValue constructor
            // rather than a cast.
            return new ExpressionValue(allocation.HTC);
        }
    }
}
