/*
 * Implements the Requirement stock instruction, which pushes the run space context's
 * CurrentStockRequirement onto the value stack. It takes no operands, so its stack effect is +1.
 * The object run space is cast to ElementRunSpace to reach that context, so evaluation must happen
 * inside one.
 */
using App.Bindings;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using Targets;

namespace App.Elements {
    [NamedInstruction(NamedInstructionNamespace.Stock, new string[]
    {
        "Requirement"
    })]
    internal class RequirementFunction : SimpleNode {
        public RequirementFunction(int level) {
            // 10 * level + 9 is the top value of the level's band of ten: level 2 gives 29.
            this.SetPrecedence(10 * level + 9);
            this.SetStackEffect(1);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace reportingRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // The post-increment writes into the first free slot and then advances stackIndex by
            // one.
            valueStack[stackIndex++] = new ExpressionValue(((ElementRunSpace)objectRunSpace).GetRunSpaceContext().CurrentStockRequirement);
            return Handle.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate() {
            return true;
        }

        public override EvalCursor Scope {
            get {
                return EvalCursor.Cancelled;
            }
        }
    }
}
