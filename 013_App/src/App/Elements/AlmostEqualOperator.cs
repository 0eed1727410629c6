/*
 * Implements the AlmostEqual math instruction, which takes two to four operands: left, right, then
 * an optional relative tolerance and an optional absolute tolerance. While parsing,
 * IncrementParameterCount is called once per operand and widens the stack effect to match. Execute
 * pops any tolerances from the top of the stack first, then right, and writes 1.0 or 0.0 into
 * left's slot. The result comes from FloatComparer.A, which receives both values and both
 * tolerances.
 */
using AddInContexts;
using App.Bindings;
using App.Facility;
using App.ModelHelper;
using App.Support2;
using AutoCompleteProviders;
using Engine;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using Targets;

namespace App.Elements {
    [NamedInstruction(NamedInstructionNamespace.Math, new string[]
    {
        "AlmostEqual"
    })]
    internal class AlmostEqualOperator : FunctionNode {
        // Once the running operand count passes this limit, IncrementParameterCount returns an
        // error message instead of null.
        private const int MaxParameterCount = 4;

        public AlmostEqualOperator(int level) : base(level) {
            requiredParameterCount = 2;
            this.SetStackEffect(-1);
        }

        // Returns null to accept the operand. requiredParameterCount rises with the count, and the
        // stack effect stays at 1 minus that count: three operands give -2 and four give -3.
        public override string IncrementParameterCount() {
            parameterCount++;
            if (parameterCount > MaxParameterCount) {
                return ResourceStrings.nE();
            }
            if (parameterCount > requiredParameterCount) {
                requiredParameterCount = parameterCount;
                this.SetStackEffect(1 - requiredParameterCount);
            }
            return null;
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace reportingRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // These defaults apply when the tolerance operands are omitted. With three operands
            // only the relative tolerance is replaced.
            double relativeTolerance = 1E-09;
            double absoluteTolerance = 1E-12;
            // Operands are pushed in written order, so an absolute tolerance, if given, is on top
            // and must be popped before the relative tolerance.
            if (parameterCount == MaxParameterCount) {
                absoluteTolerance = valueStack[--stackIndex].GetNumber();
                if (double.IsNaN(absoluteTolerance) || absoluteTolerance < 0d) {
                    errorReporter.ReportError(string.Format(ResourceStrings.lj(), (object)absoluteTolerance), tokenRunSpace, objectRunSpace, reportingRunSpace);
                }
            }
            if (parameterCount >= 3) {
                relativeTolerance = valueStack[--stackIndex].GetNumber();
                // A NaN or negative tolerance is reported, with its value formatted into the
                // message.
                if (double.IsNaN(relativeTolerance) || relativeTolerance < 0d) {
                    errorReporter.ReportError(string.Format(ResourceStrings.lK(), (object)relativeTolerance), tokenRunSpace, objectRunSpace, reportingRunSpace);
                }
            }
            double right = valueStack[--stackIndex].GetNumber();
            double left = valueStack[stackIndex - 1].GetNumber();
            valueStack[stackIndex - 1] = (ExpressionValue)(FloatComparer.A(left, right, relativeTolerance, absoluteTolerance) ? 1.0 : 0.0);
            return Handle.Zero;
        }

        public override DisplayMode Classification {
            get {
                return DisplayMode.Option0;
            }
        }
    }
}
