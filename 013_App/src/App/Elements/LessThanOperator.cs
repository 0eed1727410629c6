/*
 * Implements the LessThan math instruction. It pops the right operand and overwrites the left
 * operand's slot with 1.0 when left is strictly smaller and 0.0 otherwise, so two stack values
 * become one.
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
    [NamedInstruction(NamedInstructionNamespace.Math, new string[]
    {
        "LessThan"
    })]
    internal class LessThanOperator : FunctionNode {
        public LessThanOperator(int level) : base(level) {
            requiredParameterCount = 2;
            this.SetStackEffect(-1);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace reportingRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // Example: with 2 then 7 on top, right is 7 and left is 2, so 1.0 replaces the 2. NaN
            // on either side gives 0.0.
            double right = valueStack[--stackIndex].GetNumber();
            double left = valueStack[stackIndex - 1].GetNumber();
            valueStack[stackIndex - 1] = (ExpressionValue)(left < right ? 1.0 : 0.0);
            return Handle.Zero;
        }

        public override DisplayMode Classification {
            get {
                return DisplayMode.Option0;
            }
        }
    }
}
