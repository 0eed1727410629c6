/*
 * Base class for expression functions that are evaluated against an entity; a derived class
 * supplies the name, the argument count and GetValue. Execute finds the entity just below the
 * arguments on the value stack, replaces it with the GetValue result and pops the arguments.
 * IncrementParameterCount and ToInfixString serve parsing and display.
 */
namespace App.Expressions {
    using AddInContexts;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.ModelHelper;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;
    using System;
    using System.Linq;

    internal abstract class FunctionTokenBase : ExpressionNode, IParameterCounter {
        protected abstract string FunctionName { get; }

        protected abstract ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter);

        public abstract int NumberRequiredParameters { get; }

        public FunctionTokenBase(int maxArgumentParameterStackCount) {
            // For example, a maxArgumentParameterStackCount of 3 gives precedence 39.
            SetPrecedence(10 * maxArgumentParameterStackCount + 9);
            // This reads NumberRequiredParameters during base construction, before any derived
            // constructor body runs; every shown override returns a constant.
            SetStackEffect(-NumberRequiredParameters);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int stackPointer, ExpressionValue[] valueStack, UnitType unitType, int displayPrecision, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // With one parameter and stackPointer 4, the entity is read at slot 2 and the argument
            // at slot 3; the result replaces slot 2 and stackPointer becomes 3.
            Entity2 entity = valueStack[stackPointer - (NumberRequiredParameters + 1)].GetTask();
            if (entity != null) {
                ExpressionValue argument = valueStack[stackPointer - NumberRequiredParameters];
                valueStack[stackPointer - (NumberRequiredParameters + 1)] = GetValue(entity, argument, objectRunSpace, runSpaceContext, unitType, displayPrecision, unitConversions, errorReporter);
                stackPointer = stackPointer - NumberRequiredParameters;
            } else {
                // With no entity, an error is reported and both the stack and stackPointer stay
                // unchanged.
                errorReporter.ReportError(ResourceStrings.mA(), runSpaceContext, objectRunSpace, callerRunSpace);
            }
            return Handle.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate() => true;

        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent) {
            return JoinQualifiedName(popFunc, () => {
                if (ParameterCount == 0) {
                    return FunctionName;
                }
                // Arguments pop last first, so they are reversed back into written order.
                return string.Format("{0}({1})", FunctionName, string.Join(",", Enumerable.Reverse(SequenceHelper.A<string>(popFunc, ParameterCount))));
            });
        }

        public override DisplayMode Classification => DisplayMode.Option0;

        /// <summary>
        /// Returns the message once the count passes NumberRequiredParameters and null otherwise;
        /// the count grows either way.
        /// </summary>
        public string IncrementParameterCount() {
            ParameterCount = ParameterCount + 1;
            if (ParameterCount > NumberRequiredParameters) {
                return ResourceStrings.nE();
            }
            return null;
        }

        public int ParameterCount { get; private set; }
    }
}
