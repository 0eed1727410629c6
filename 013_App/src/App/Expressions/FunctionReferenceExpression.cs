/*
 * Evaluates a function or method named on an element type. The constructor looks the name up
 * through FunctionLookup. It keeps a getter when the function has no argument list, or an
 * evaluator plus its argument count when it does. Execute finds the element below any arguments on
 * the value stack and calls the getter or evaluator. It converts numeric results from base units
 * when the function or context has units, then writes the result over the element's slot and pops
 * the arguments.
 */
using App.Elements;
using Engine;
using AddInContexts;
using App.Support;
using App.Bindings;
using App.ModelHelper;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Linq;
using System.Reflection;
using Csv;
using AutoCompleteProviders;
using App.Facility;
using AddInRegistry;
using IParameterCounter = App.ModelHelper.IParameterCounter;

namespace App.Expressions
{
    class FunctionReferenceExpression : ExpressionNode, IParameterCounter
    {
        /// <summary>
        /// _enterF comes from ReturnBinding when Arguments is null; _funcF comes from Constructor
        /// otherwise.
        /// </summary>
        ExpressionGetter _enterF;
        ExpressionEvaluator _funcF;
        /// <summary>
        /// Length of the argument list; 0 for getters.
        /// </summary>
        int _requiredParameters;

        ExpressionGetter EnterF => _enterF;
        ExpressionEvaluator FuncF => _funcF;
        int RequiredParameters => _requiredParameters;

        readonly UnitType PropertyUnitType;
        readonly string FunctionName;
        readonly bool TimeDependentOrNegativeType;
        readonly ElementDefinitionBase OwningObjType;
        readonly MethodInfo _methodInfo;
        int _parameterCount;

        // This is used for both a function call and for a concerted reference to a method (e.g. "Node1.Entity.GoTo")
        public FunctionReferenceExpression(ElementDefinitionBase thingType, string functionName, int ILoc)
        {
            SetPrecedence(10 * ILoc + 9);
            SetStackEffect(0);
            FunctionName = functionName;

            ExpressionGetter enterFunc;
            ExpressionEvaluator functionFunction;
            int requiredParameters = 0;

            FunctionInfo foundFunction = FunctionLookup.GetFunctionInfo(thingType, functionName);
            var parameterType = foundFunction.Arguments;
            PropertyUnitType = foundFunction.Units;
            TimeDependentOrNegativeType = foundFunction.HasUnits;
            OwningObjType = foundFunction.StateReference?.a();
            _methodInfo = foundFunction.Method;
            // A null argument list means a plain value read. An empty array still takes the
            // evaluator path, with zero arguments.
            if (parameterType == null)
            {
                enterFunc = foundFunction.ReturnBinding;
                functionFunction = null;
            }
            else
            {
                enterFunc = null;
                functionFunction = foundFunction.Constructor;
                requiredParameters = parameterType.Length;
            }

            _enterF = enterFunc;
            _funcF = functionFunction;
            _requiredParameters = requiredParameters;

            if (RequiredParameters > 0)
            {
                SetPrecedence(10 * ILoc + 9);
                // The call pops its N arguments and replaces the element with the result, so 3
                // arguments give -3. The precedence gets the same value as above.
                SetStackEffect(0 - this.RequiredParameters);
            }
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType defaultTimeUnit, int defaultTimeExponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            // With neither delegate, only this error is reported and the stack is left as it is.
            if (EnterF == null && FuncF == null)
                errorReporter.ReportError(ResourceStrings.Ny(), runSpace, objectRunSpace, contextObject2);

            int stackBase = stackIndex - 1;
            if (EnterF != null)
            {
                // Getter path: the element is on top, and its value replaces it.
                ElementRunSpace contextPos = valueStack[stackBase].GetElement();
                if (contextPos != null)
                {
                    ExpressionValue r = EnterF(contextPos, runSpace);
                    if (r.ResultType == ExpressionResultType.Number)
                    {
                        SimulationRun rs = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);
                        // NaN becomes 0.0 when no run is resolved or the run has NaN-to-zero
                        // enabled.
                        if (rs == null || rs.IsNaNToZeroEnabled())
                        {
                            if (Double.IsNaN(r.GetNumber()))
                                r = (ExpressionValue)0.0;
                        }
                    }
                    valueStack[stackBase] = EnterOrFuncResult(contextPos, r, defaultTimeUnit, defaultTimeExponent, unitConversions);
                }
                else
                    errorReporter.ReportError(ResourceStrings.My(), runSpace, objectRunSpace, contextObject2);
            }
            else if (FuncF != null)
            {
                // Evaluator path: the element sits below the N arguments. With N 2 and stackIndex
                // 6, the element is at index 3 and the arguments are at 4 and 5.
                ElementRunSpace contextPos = valueStack[stackBase - RequiredParameters].GetElement();
                if (contextPos != null)
                {
                    // Index of the first argument; the result goes one below it, into the
                    // element's slot.
                    int basePointerShift = stackIndex - RequiredParameters;
                    // Snag the local arguments.
                    ExpressionValue[] myLocalArgs;
                    SimulationRun rs = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);
                    // Use the RunSpace to get a local buffer if it's there.
                    if (rs != null)
                        myLocalArgs = rs.RentExpressionArray(RequiredParameters);
                    else
                        myLocalArgs = new ExpressionValue[RequiredParameters];
                    // Arguments are copied in stack order, so the first argument lands at index 0.
                    for (int i = 0; i < RequiredParameters; i++)
                    {
                        myLocalArgs[i] = valueStack[basePointerShift + i];
                    }
                    valueStack[basePointerShift - 1] = EnterOrFuncResult(contextPos, FuncF(contextPos, runSpace, myLocalArgs), defaultTimeUnit, defaultTimeExponent, unitConversions);
                    if (rs != null)
                        rs.ReturnExpressionArray(myLocalArgs);

                    // Continuing the example, stackIndex drops from 6 to 4, leaving the result on
                    // top.
                    stackIndex -= RequiredParameters;
                }
                else
                    errorReporter.ReportError(ResourceStrings.My(), runSpace, objectRunSpace, contextObject2);
            }
            return Handle.Zero;
        }

        bool RequiresEnteredPropertyConversion(ElementRunSpace context)
        {
            // A fixed PropertyUnitType always converts. A function with
            // TimeDependentOrNegativeType converts only when the context has DynamicUnits.
            return PropertyUnitType != UnitType.Unspecified || (TimeDependentOrNegativeType && context.DynamicUnits != UnitType.Unspecified);
        }

        ExpressionValue EnterOrFuncResult(ElementRunSpace context, ExpressionValue result, UnitType defaultTimeUnit, int defaultTimeExponent, UnitConversionsSet unitConversions)
        {
            // Only numbers are converted; other result types pass through unchanged.
            if (result.ResultType == ExpressionResultType.Number && RequiresEnteredPropertyConversion(context))
                result = (ExpressionValue)UnitConverter.ConvertFromBase(defaultTimeUnit, defaultTimeExponent, unitConversions, (double)result);
            return result;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override EvalCursor Scope
        {
            get
            {
                // OwningObjType comes from the function's StateReference; without it the base
                // scope is used.
                if (OwningObjType != null)
                    return EvalCursor.FromSourceNode(OwningObjType);
                else
                    return base.Scope;
            }
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode next)
        {
            return JoinQualifiedName(popFunc,
                () =>
                {
                    // Argument texts are taken from popFunc through SequenceHelper.A, reversed and
                    // comma-joined, as in Name(x,y).
                    if (RequiredParameters > 0)
                        return $"{FunctionName}({String.Join(",", SequenceHelper.A(popFunc, RequiredParameters).Reverse())})";
                    else
                        return FunctionName;
                });
        }

        public override bool MakesElementFunctionReference(string s)
        {
            // A name match by NameComparer.A counts as a reference; otherwise the base check
            // decides.
            if (NameComparer.A(s, FunctionName))
                return true;
            return base.MakesElementFunctionReference(s);
        }

        public string IncrementParameterCount()
        {
            ++_parameterCount;
            // The stack effect was fixed in the constructor; this only flags arguments beyond the
            // required count.
            if (_parameterCount > NumberRequiredParameters)
                return ResourceStrings.nE();
            return null;
        }

        public int ParameterCount => _parameterCount;

        public int NumberRequiredParameters => RequiredParameters;
    }
}
