/*
 * Base class for expression functions that operate on a LotAllocation on the value stack, obtained
 * through GetStockOrder. It follows the same pattern as MultiArgumentFunction. The difference is
 * that at most one argument value is handed to GetValue, read directly from the stack instead of a
 * pooled array. The result overwrites the allocation's slot, and stackIndex drops by
 * NumberRequiredParameters. The parameter counting and infix text work as in the multi-argument
 * base.
 */
using System;
using System.Linq;
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Csv;
using Engine;
using Logs;
using Dorvetec.DorvetecEnums;

namespace App.FunctionBases {
    internal abstract class SingleArgumentFunction : ExpressionNode, IParameterCounter {
        private int parameterCount;

        protected abstract string FunctionName {
            get;
        }

        protected abstract ExpressionValue GetValue(LotAllocation allocation, ExpressionValue argument, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, IRuleReporter errorReporter);

        public abstract int NumberRequiredParameters {
            get;
        }

        /// <summary>
        /// The precedence formula matches the other functions: level 1 gives 19.
        /// NumberRequiredParameters is read before derived constructor bodies run.
        /// </summary>
        public SingleArgumentFunction(int level) {
            base.SetPrecedence(10 * level + 9);
            this.SetStackEffect(-NumberRequiredParameters);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace reportingRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int expressionIndex, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // The allocation lies one slot below the arguments. With one argument and stackIndex
            // 6, it is in slot 4 and the argument is in slot 5.
            LotAllocation allocation = valueStack[stackIndex - (NumberRequiredParameters + 1)].GetStockOrder();
            if (allocation != null) {
                ExpressionValue argument = valueStack[stackIndex - NumberRequiredParameters];
                valueStack[stackIndex - (NumberRequiredParameters + 1)] = GetValue(allocation, argument, objectRunSpace, tokenRunSpace, unitType, expressionIndex, unitConversions, errorReporter);
                // With one argument, stackIndex goes from 6 to 5, leaving the result on top where
                // the allocation was.
                stackIndex = stackIndex - NumberRequiredParameters;
            } else {
                // When the value below the arguments yields no allocation, an error is reported.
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
                // Popped strings arrive last argument first and are reversed so the text lists
                // them in written order.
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
        /// Null accepts the argument. Once the count exceeds NumberRequiredParameters, the error
        /// message is returned instead.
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
