/*
 * Implements the relational operators <=, >, < and !=, and logical || and &&, as expression stack
 * instructions. Each operator pops one value and writes its 1.0 or 0.0 result into the left
 * operand's slot. When both operands are numbers, the relational operators follow the facility's
 * floating-point comparison mode. Exact uses plain comparison. Approximate also consults
 * FloatComparer.A with the facility's EP and Ep values. Warn computes both, reports a warning when
 * they disagree, and keeps the exact result. Each logical operator is paired, through
 * SetShortCircuit, with a short-circuit node that tests the stack top and may return a Handle
 * carrying a jump offset. The operator supplies that offset once its own instruction index is
 * known.
 */
using System;

namespace App.Expressions {

    /// <summary>
    /// Precedence is 10 * precedenceLevel plus an offset: 4 for the relational operators, 3 for !=,
    /// 2 for &amp;&amp; and 1 for ||. At level 2 these are 24, 23, 22 and 21, so one level's range
    /// never overlaps another's.
    /// </summary>
    internal class LessOrEqualOperator : App.ModelHelper.ExpressionNode {

        public LessOrEqualOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 4);
            // Stack effect -1: two operands go in and one result comes out.
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {
            // After this step stackTop indexes the right operand and leftIndex the left one, whose
            // slot receives the result. With stackTop 5 on entry, right is slot 4 and left is slot
            // 3.
            stackTop = stackTop - 1;

            int leftIndex = stackTop - 1;
            Engine.ExpressionValue left = valueStack[leftIndex];
            Engine.ExpressionValue right = valueStack[stackTop];

            // A type mismatch is reported, but evaluation goes on. Since the two types differ, the
            // pair takes the non-numeric branch below.
            if (left.ResultType != right.ResultType) {
                errorReporter.ReportError(AddInContexts.ResourceStrings.nk(), context, objectRunSpace, elementRunSpace);
            }

            if (left.ResultType == Dorvetec.ExpressionResultType.Number && right.ResultType == Dorvetec.ExpressionResultType.Number) {
                double leftNumber = left.GetNumber();
                double rightNumber = right.GetNumber();
                // The facility model read from the run space definition decides the comparison
                // mode on each evaluation.
                App.Facility.FacilityModel facility = (App.Facility.FacilityModel)objectRunSpace.Definition.dVy;
                switch (facility.GetComparisonMode()) {
                    // Exact uses plain IEEE comparison, so any NaN operand makes the result 0.0.
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact: {
                            valueStack[leftIndex] = (Engine.ExpressionValue)(leftNumber <= rightNumber ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate: {
                            // Approximate also counts a pair as <= when FloatComparer.A accepts it
                            // with the facility's EP and Ep values. A left value just above the
                            // right can therefore still give 1.0.
                            valueStack[leftIndex] = (Engine.ExpressionValue)((leftNumber < rightNumber || App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep())) ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn: {
                            // Warn evaluates both rules and reports only when they disagree,
                            // passing along the exact result and the operator type. The stack
                            // always gets the exact result, so Warn changes diagnostics, not
                            // values.
                            bool exactResult = leftNumber <= rightNumber;
                            bool approximateResult = (leftNumber < rightNumber || App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep()));
                            if (exactResult != approximateResult) {
                                Constraints.FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, context, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThanOrEqual, leftNumber, rightNumber, exactResult, this, errorReporter);
                            }
                            valueStack[leftIndex] = (Engine.ExpressionValue)(exactResult ? 1.0 : 0.0);
                        }
                        break;
                }
            }
            else {
                // Non-numeric operands, including mixed types, are compared by ExpressionValue's
                // own <= operator.
                valueStack[leftIndex] = (Engine.ExpressionValue)(left <= right ? 1.0 : 0.0);
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            // Operand strings come off in reverse order, right first. If the popped strings are b
            // then a, the text is "a <= b".
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} <= {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Same layout as LessOrEqualOperator, but for &gt;, with the same precedence offset of 4.
    /// </summary>
    internal class GreaterThanOperator : App.ModelHelper.ExpressionNode {

        public GreaterThanOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 4);
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {
            stackTop = stackTop - 1;

            int leftIndex = stackTop - 1;
            Engine.ExpressionValue left = valueStack[leftIndex];
            Engine.ExpressionValue right = valueStack[stackTop];

            if (left.ResultType != right.ResultType) {
                errorReporter.ReportError(AddInContexts.ResourceStrings.nk(), context, objectRunSpace, elementRunSpace);
            }

            if (left.ResultType == Dorvetec.ExpressionResultType.Number && right.ResultType == Dorvetec.ExpressionResultType.Number) {
                double leftNumber = left.GetNumber();
                double rightNumber = right.GetNumber();
                App.Facility.FacilityModel facility = (App.Facility.FacilityModel)objectRunSpace.Definition.dVy;
                switch (facility.GetComparisonMode()) {
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact: {
                            valueStack[leftIndex] = (Engine.ExpressionValue)(leftNumber > rightNumber ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate: {
                            // Approximate > is strict: a pair accepted by FloatComparer.A gives
                            // 0.0 even when left is slightly larger.
                            valueStack[leftIndex] = (Engine.ExpressionValue)((leftNumber > rightNumber && !App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep())) ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn: {
                            bool exactResult = leftNumber > rightNumber;
                            // The two rules disagree only when left exceeds right and A still
                            // accepts the pair. Only then is the warning reported, and the exact
                            // 1.0 is kept.
                            bool approximateResult = (leftNumber > rightNumber && !App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep()));
                            if (exactResult != approximateResult) {
                                Constraints.FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, context, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThan, leftNumber, rightNumber, exactResult, this, errorReporter);
                            }
                            valueStack[leftIndex] = (Engine.ExpressionValue)(exactResult ? 1.0 : 0.0);
                        }
                        break;
                }
            }
            else {
                valueStack[leftIndex] = (Engine.ExpressionValue)(left > right ? 1.0 : 0.0);
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} > {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Same layout as GreaterThanOperator, with the comparison reversed to &lt;.
    /// </summary>
    internal class LessThanOperator : App.ModelHelper.ExpressionNode {

        public LessThanOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 4);
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {
            stackTop = stackTop - 1;

            int leftIndex = stackTop - 1;
            Engine.ExpressionValue left = valueStack[leftIndex];
            Engine.ExpressionValue right = valueStack[stackTop];

            if (left.ResultType != right.ResultType) {
                errorReporter.ReportError(AddInContexts.ResourceStrings.nk(), context, objectRunSpace, elementRunSpace);
            }

            if (left.ResultType == Dorvetec.ExpressionResultType.Number && right.ResultType == Dorvetec.ExpressionResultType.Number) {
                double leftNumber = left.GetNumber();
                double rightNumber = right.GetNumber();
                App.Facility.FacilityModel facility = (App.Facility.FacilityModel)objectRunSpace.Definition.dVy;
                switch (facility.GetComparisonMode()) {
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact: {
                            valueStack[leftIndex] = (Engine.ExpressionValue)(leftNumber < rightNumber ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate: {
                            valueStack[leftIndex] = (Engine.ExpressionValue)((leftNumber < rightNumber && !App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep())) ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn: {
                            bool exactResult = leftNumber < rightNumber;
                            // The two rules can differ only when left is below right and A accepts
                            // the pair. In that case a warning is reported and the exact 1.0 is
                            // kept.
                            bool approximateResult = (leftNumber < rightNumber && !App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep()));
                            if (exactResult != approximateResult) {
                                Constraints.FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, context, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThan, leftNumber, rightNumber, exactResult, this, errorReporter);
                            }
                            valueStack[leftIndex] = (Engine.ExpressionValue)(exactResult ? 1.0 : 0.0);
                        }
                        break;
                }
            }
            else {
                valueStack[leftIndex] = (Engine.ExpressionValue)(left < right ? 1.0 : 0.0);
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} < {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// != uses precedence offset 3, between the relational operators and &amp;&amp;.
    /// </summary>
    internal class NotEqualOperator : App.ModelHelper.ExpressionNode {

        public NotEqualOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 3);
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            stackTop = stackTop - 1;

            int leftIndex = stackTop - 1;
            Engine.ExpressionValue left = valueStack[leftIndex];
            Engine.ExpressionValue right = valueStack[stackTop];

            // Unlike the relational operators, mismatched types are not reported here; they go
            // straight to the else branch.
            if (left.ResultType == Dorvetec.ExpressionResultType.Number && right.ResultType == Dorvetec.ExpressionResultType.Number) {
                double leftNumber = left.GetNumber();
                double rightNumber = right.GetNumber();
                App.Facility.FacilityModel facility = (App.Facility.FacilityModel)objectRunSpace.Definition.dVy;
                switch (facility.GetComparisonMode()) {
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact: {
                            valueStack[leftIndex] = (Engine.ExpressionValue)(leftNumber != rightNumber ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate: {
                            // Approximate != gives 0.0 for any pair that FloatComparer.A accepts,
                            // even when the doubles differ.
                            valueStack[leftIndex] = (Engine.ExpressionValue)(!App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep()) ? 1.0 : 0.0);
                        }
                        break;
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn: {
                            // For NaN operands == is false, so the exact rule counts them as not
                            // equal and yields true.
                            bool exactResult = !(leftNumber == rightNumber);
                            bool approximateResult = !App.Support2.FloatComparer.A(leftNumber, rightNumber, facility.EP(), facility.Ep());
                            if (exactResult != approximateResult) {
                                Constraints.FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, context, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.NotEqual, leftNumber, rightNumber, exactResult, this, errorReporter);
                            }
                            valueStack[leftIndex] = (Engine.ExpressionValue)(exactResult ? 1.0 : 0.0);
                        }
                        break;
                }
            }
            else {
                // Non-numeric and mixed-type pairs use ExpressionValue's own != operator.
                valueStack[leftIndex] = (Engine.ExpressionValue)(left != right ? 1.0 : 0.0);
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} != {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    internal class LogicalOrOperator : App.ModelHelper.ExpressionNode {

        /// <summary>
        /// shortCircuit must be assigned through SetShortCircuit before
        /// NotifyAddedToInstructionStackAt runs, because that method dereferences it without a null
        /// check.
        /// </summary>
        private LogicalOrShortCircuit shortCircuit;

        [System.Runtime.CompilerServices.SpecialName]
        public LogicalOrShortCircuit GetShortCircuit() => shortCircuit;
        [System.Runtime.CompilerServices.SpecialName]
        public void SetShortCircuit(LogicalOrShortCircuit value) => shortCircuit = value;

        public LogicalOrOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 1);
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            stackTop = stackTop - 1;
            int leftIndex = stackTop - 1;

            // Any nonzero operand counts as true, and the result is normalized to 1.0 or 0.0. For
            // example, 0.0 || 2.5 gives 1.0 and 0.0 || 0.0 gives 0.0.
            if ((valueStack[leftIndex] != (Engine.ExpressionValue)0.0) || (valueStack[stackTop] != (Engine.ExpressionValue)0.0)) {
                valueStack[leftIndex] = (Engine.ExpressionValue)1.0;
            }
            else {
                valueStack[leftIndex] = (Engine.ExpressionValue)0.0;
            }

            return App.ModelHelper.Handle.Zero;
        }

        /// <summary>
        /// The operator's own index becomes the far end of the short-circuit node's jump. A node
        /// built with instructionIndex 5 and an operator added at 9 gets jumpOffset 4.
        /// </summary>
        public override void NotifyAddedToInstructionStackAt(int index) {
            //the LogicalOrOperator is only added at the top level so we need to compute the jump point within the instruction list.
            GetShortCircuit().SetPrecedence(index);
            // The base notification still runs, after the offset has been set.
            base.NotifyAddedToInstructionStackAt(index);
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} || {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Shares the || precedence value and has stack effect 0, because it only inspects or rewrites
    /// the top value and never pops.
    /// </summary>
    internal class LogicalOrShortCircuit : App.ModelHelper.ExpressionNode {

        /// <summary>
        /// startIndex is the instruction index given at construction. jumpOffset stays 0 until the
        /// paired operator calls SetPrecedence(int).
        /// </summary>
        private readonly int startIndex;
        private int jumpOffset;

        public LogicalOrShortCircuit(int precedenceLevel, int instructionIndex) {
            // base. is required here: this class's own SetPrecedence(int) has the same signature
            // and would set jumpOffset instead of the precedence.
            base.SetPrecedence(10 * precedenceLevel + 1);
            this.SetStackEffect(0);

            startIndex = instructionIndex;
        }

        internal void SetPrecedence(int index) {
            //the reason this is internal is because the NotifyAddedToInstructionStackAt of the LogicalOrOperator command should notify this
            jumpOffset = (index - startIndex);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // The short circuit applies only when a SimulationRun resolves and does not ask for
            // short circuits to be ignored. Otherwise Handle.Zero is returned and the stack is
            // left unchanged.
            AddInRegistry.SimulationRun run = App.ModelHelper.VariateStreamResolver.ResolveStreamSet(objectRunSpace, context);
            if (run != null && !run.IsShortCircuitIgnored()) {
                int topIndex = stackTop - 1;
                // A nonzero left operand decides ||, so it is normalized to 1.0, the value
                // LogicalOrOperator would write, before the jump Handle is returned. A left of 0.0
                // is left as is.
                if (valueStack[topIndex] != (Engine.ExpressionValue)0.0) {
                    valueStack[topIndex] = (Engine.ExpressionValue)1.0;
                    return new App.ModelHelper.Handle(jumpOffset);
                }
            }
            return App.ModelHelper.Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            // Returns the popped text unchanged, so this node adds nothing to the infix form.
            return popFunc();
        }
    }

    /// <summary>
    /// &amp;&amp; uses precedence offset 2. A result of 1.0 needs both operands nonzero, so 3
    /// &amp;&amp; 0 gives 0.0.
    /// </summary>
    internal class LogicalAndOperator : App.ModelHelper.ExpressionNode {

        private LogicalAndShortCircuit shortCircuit;

        [System.Runtime.CompilerServices.SpecialName]
        public LogicalAndShortCircuit GetShortCircuit() => shortCircuit;
        [System.Runtime.CompilerServices.SpecialName]
        public void SetShortCircuit(LogicalAndShortCircuit value) => shortCircuit = value;

        public LogicalAndOperator(int precedenceLevel) {
            this.SetPrecedence(10 * precedenceLevel + 2);
            this.SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            stackTop = stackTop - 1;
            int leftIndex = stackTop - 1;

            if ((valueStack[leftIndex] != (Engine.ExpressionValue)0.0) && (valueStack[stackTop] != (Engine.ExpressionValue)0.0)) {
                valueStack[leftIndex] = (Engine.ExpressionValue)1.0;
            }
            else {
                valueStack[leftIndex] = (Engine.ExpressionValue)0.0;
            }

            return App.ModelHelper.Handle.Zero;
        }

        /// <summary>
        /// Same contract as the || operator: SetShortCircuit must come first, and the jump offset
        /// is measured from the node's startIndex to this index.
        /// </summary>
        public override void NotifyAddedToInstructionStackAt(int index) {
            //the LogicalAndOperator is only added at the top level so we need to compute the jump point within the instruction list.
            GetShortCircuit().SetPrecedence(index);
            base.NotifyAddedToInstructionStackAt(index);
        }

        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            string right = popFunc();
            string left = popFunc();
            return System.String.Format("{0} && {1}", left, right);
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Mirror of LogicalOrShortCircuit for &amp;&amp;, with the same startIndex and jumpOffset
    /// handling.
    /// </summary>
    internal class LogicalAndShortCircuit : App.ModelHelper.ExpressionNode {

        private readonly int startIndex;
        private int jumpOffset;

        public LogicalAndShortCircuit(int precedenceLevel, int instructionIndex) {
            // As in the || node, base. is needed to reach the base class's precedence setter
            // rather than this class's offset setter.
            base.SetPrecedence(10 * precedenceLevel + 2);
            this.SetStackEffect(0);

            startIndex = instructionIndex;
        }

        internal void SetPrecedence(int index) {
            //the reason this is internal is because the NotifyAddedToInstructionStackAt of the LogicalAndOperator command should notify this
            jumpOffset = (index - startIndex);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // Check to see if it is safe to optimize by doing a short-circuit evaluation.
            AddInRegistry.SimulationRun run = App.ModelHelper.VariateStreamResolver.ResolveStreamSet(objectRunSpace, context);
            if (run != null && !run.IsShortCircuitIgnored()) {

                int topIndex = stackTop - 1;
                // Only a left value equal to 0.0 causes the jump, and it is not rewritten because
                // 0.0 is already the && result. A nonzero left stays on the stack unnormalized.
                if (valueStack[topIndex] == (Engine.ExpressionValue)0.0) {
                    return new App.ModelHelper.Handle(jumpOffset);
                }
            }

            return App.ModelHelper.Handle.Zero;
        }


        public override string ToInfixString(Func<string> popFunc, App.ModelHelper.ExpressionNode node) {
            // Like the || node, this passes the popped operand text through unchanged.
            return popFunc();
        }
    }
}
