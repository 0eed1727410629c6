/*
 * Base class for expression functions that operate on a StockRequirement sitting on the value
 * stack just below their arguments. A derived class supplies the name, the fixed argument count
 * and GetValue. Execute copies the arguments into a pooled array, calls GetValue, writes the
 * result over the requirement's slot and drops the arguments. IncrementParameterCount and
 * ParameterCount track the arguments counted during parsing. ToInfixString uses that count to
 * rebuild the call text.
 */
using System;
using System.Linq;
using AddInContexts;
using App.Bindings;
using App.Collections;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;

namespace App.FunctionBases {
    internal abstract class MultiArgumentFunction : ExpressionNode, IParameterCounter {
        private int parameterCount;

        protected abstract string FunctionName {
            get;
        }

        protected abstract ExpressionValue GetValue(App.Collections.StockRequirement requirement, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter);

        public abstract int NumberRequiredParameters {
            get;
        }

        /// <summary>
        /// NumberRequiredParameters is read here, before any derived constructor body runs, so an
        /// override must not depend on fields set there.
        /// </summary>
        public MultiArgumentFunction(int level) {
            base.SetPrecedence(10 * level + 9);
            this.SetStackEffect(-NumberRequiredParameters);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace reportingRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // Example with two arguments and stackIndex 10: the requirement is in slot 7 and the
            // arguments in slots 8 and 9.
            App.Collections.StockRequirement requirement = valueStack[stackIndex - (NumberRequiredParameters + 1)].GetStockRequirement();
            if (requirement != null) {
                ExpressionValue[] arguments = ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().AcquireExpressionStack(NumberRequiredParameters, tokenRunSpace, objectRunSpace, errorReporter);
                for (int argumentIndex = 0; argumentIndex < NumberRequiredParameters; argumentIndex++) {
                    // arguments[0] receives the deepest argument, so the array follows written
                    // order: slot 8, then slot 9.
                    arguments[argumentIndex] = valueStack[stackIndex - (NumberRequiredParameters - argumentIndex)];
                }
                // The result replaces the requirement's slot and stackIndex drops by the argument
                // count, 10 to 8 in the example. This matches the stack effect set in the
                // constructor.
                valueStack[stackIndex - (NumberRequiredParameters + 1)] = GetValue(requirement, arguments, objectRunSpace, tokenRunSpace, unitType, expressionIndex, unitConversions, errorReporter);
                stackIndex = stackIndex - NumberRequiredParameters;
                ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().ReleaseExpressionStack(arguments);
            } else {
                errorReporter.ReportError(ResourceStrings.My(), tokenRunSpace, objectRunSpace, reportingRunSpace);
            }
            return Handle.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate() {
            return true;
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode node) {
            return this.JoinQualifiedName(popFunc, delegate {
                if (ParameterCount == 0) {
                    return FunctionName;
                }
                // The stack yields the last argument first, so the popped strings are reversed
                // before joining with commas.
                return string.Format("{0}({1})", FunctionName, string.Join(",", Enumerable.Reverse(SequenceHelper.A<string>(delegate {
                    return popFunc();
                }, ParameterCount))));
            });
        }

        public override DisplayMode Classification {
            get {
                return DisplayMode.Option0;
            }
        }

        /// <summary>
        /// Returns an error message once more arguments are counted than NumberRequiredParameters,
        /// and null otherwise. The count keeps rising either way.
        /// </summary>
        public string IncrementParameterCount() {
            int count;
            count = ParameterCount;
            ParameterCount = count + 1;
            if (ParameterCount > NumberRequiredParameters) {
                return ResourceStrings.nE();
            }
            return null;
        }

        public int ParameterCount {
            get {
                return parameterCount;
            }
            private set {
                parameterCount = value;
            }
        }
    }
}
