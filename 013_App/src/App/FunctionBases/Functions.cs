/*
 * Provides a base for functions that are evaluated against a reserved object in an expression,
 * plus several concrete functions over that object. FunctionBase.Execute reads the object's
 * storage reservation from the stack slot just below the function's arguments. It copies the
 * arguments into a pooled buffer, asks the subclass's GetValue for a result, writes that result
 * over the object's slot and drops the arguments. Subclasses supply only a name, a fixed parameter
 * count and GetValue. The base uses that count for the stack effect, argument copying, infix
 * rendering and the over-count check in IncrementParameterCount.
 */
using System;
using System.Linq;
using Dorvetec.DorvetecEnums;
using App.Bindings;
using App.Collections;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.ModelHelper;
using AddInContexts;
using AgentStatistics;
using AutoCompleteProviders;
using Engine;

/////////////////////////////////////////////////////////////////////////////////////////////////
namespace App.FunctionBases
{
    internal abstract class FunctionBase : ExpressionNode, IParameterCounter
    {
        public FunctionBase(int functionIdentifier)
        {
            // Precedence is derived from the identifier: identifier 3 gives 10*3+9 = 39.
            SetPrecedence(10 * functionIdentifier + 9);
            // The net stack change is minus the argument count, because the object's slot is
            // reused for the result. This reads the abstract NumberRequiredParameters from the
            // base constructor, before the subclass constructor body runs, so overrides must not
            // depend on subclass fields.
            SetStackEffect(-NumberRequiredParameters);
        }
        //////////////////////////////////////////////////////////////////////////////////
        public override Handle Execute(
            ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace ird, ElementRunSpace objIrs, ref int stackTop, ExpressionValue[] valueStack, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, bool ignoreUninitializedVariable, IRuleReporter errorReporter)
        {
            // The object sits just below the arguments. With two arguments and stackTop 5, it is
            // read from slot 5-3=2 and the arguments from slots 3 and 4.
            Marker valueObj = valueStack[stackTop - (NumberRequiredParameters + 1)].GetStorageReservation();
            // Without a reservation, the stack is left exactly as it was and an error is reported
            // instead.
            if (valueObj != null)
            {
                // The argument buffer comes from the run-space context and is handed back after
                // GetValue. objectRunSpace must be an ElementRunSpace for this cast to succeed.
                var parameters = ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().AcquireExpressionStack(NumberRequiredParameters, tokenRunSpace, objectRunSpace, errorReporter);
                for (int i = 0; i < NumberRequiredParameters; i++)
                    parameters[i] = valueStack[stackTop - (NumberRequiredParameters - i)];
                // The result replaces the object's slot: in the example, slot 2 receives it and
                // stackTop drops by 2 to 3. With zero parameters the slot is overwritten in place
                // and stackTop is unchanged.
                valueStack[stackTop - (NumberRequiredParameters + 1)] = GetValue(valueObj, parameters, objectRunSpace, tokenRunSpace, unitType, unitTypeCount, unitConversions, errorReporter);
                stackTop -= NumberRequiredParameters;
                ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().ReleaseExpressionStack(parameters);
            }
            else
                errorReporter.ReportError(ResourceStrings.My(), tokenRunSpace, objectRunSpace, objIrs);
            // Handle.Zero is returned on both paths; a missing reservation shows up only through
            // errorReporter.
            return Handle.Zero;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public override bool RequiresRunSpaceToEvaluate()
        {
            // Execute reaches the run-space context through objectRunSpace, so evaluation cannot
            // happen without a run space.
            return true;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public override string ToInfixString(Func<string> popFunc, ExpressionNode param)
        {
            // Pops ParameterCount values, which arrive last argument first, so Reverse restores
            // source order: arguments a then b render as F(a,b). A count of zero gives the bare
            // name.
            return JoinQualifiedName(popFunc, () =>
            {   if (ParameterCount == 0)
                    return FunctionName;

                return string.Format("{0}({1})", FunctionName, string.Join(",", Enumerable.Range(0, ParameterCount).Select(_ => popFunc()).Reverse()));
            });
        }
        //////////////////////////////////////////////////////////////////////////////////
        protected abstract string FunctionName { get; }
        /// <summary>
        /// Receives the reservation and the arguments in source order. The returned value becomes
        /// the function's result on the stack.
        /// </summary>
        protected abstract ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter);
        /// <summary>
        /// Fixed arity, used for the stack effect, the argument copy in Execute and the limit in
        /// IncrementParameterCount.
        /// </summary>
        public abstract int NumberRequiredParameters { get; }
        //////////////////////////////////////////////////////////////////////////////////
        public override DisplayMode Classification => DisplayMode.Option0;
        //////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Adds one to the number of parameters function has.
        /// </summary>
        /// <returns>Error Message</returns>
        public string IncrementParameterCount()
        {
            // The count is raised even past the limit, so after an error ParameterCount stays
            // above NumberRequiredParameters. For the zero-parameter functions below, the first
            // call already returns the error.
            int newCnt = ParameterCount + 1;
            ParameterCount = newCnt;
            if (ParameterCount > NumberRequiredParameters)
                return ResourceStrings.nE();

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public int ParameterCount { get; private set; }
        //////////////////////////////////////////////////////////////////////////////////
    }
}
//////////////////////////////////////////////////////////////////////////////////////////
namespace App.Elements // function implementations
{
    internal class IdNumberFunction2 : FunctionBase
    {
        public IdNumberFunction2(int functionIdentifier) : base(functionIdentifier) { }
        //////////////////////////////////////////////////////////////////////////////////
        protected override string FunctionName => "IDNumber";
        //////////////////////////////////////////////////////////////////////////////////
        public override int NumberRequiredParameters => 0;
        //////////////////////////////////////////////////////////////////////////////////
        protected override ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter)
        {
            // The marker's ID is returned as a double.
            return (ExpressionValue)(double)valueObj.GetId();
        }
    }
    //////////////////////////////////////////////////////////////////////////////////////
    internal class TypeFunction : FunctionBase
    {
        public TypeFunction(int functionIdentifier) : base(functionIdentifier) { }
        //////////////////////////////////////////////////////////////////////////////////
        protected override string FunctionName => "Type";
        //////////////////////////////////////////////////////////////////////////////////
        public override int NumberRequiredParameters => 0;
        //////////////////////////////////////////////////////////////////////////////////
        protected override ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter)
        {
            // The reservation type is converted through int to its numeric value and then to a
            // double.
            return (ExpressionValue)(double)(int)valueObj.GetReservationType();
        }
    }
    //////////////////////////////////////////////////////////////////////////////////////
    internal class QuantityFunction2 : FunctionBase
    {
        public QuantityFunction2(int functionIdentifier) : base(functionIdentifier) { }
        //////////////////////////////////////////////////////////////////////////////////
        protected override string FunctionName => "Quantity";
        //////////////////////////////////////////////////////////////////////////////////
        public override int NumberRequiredParameters => 0;
        //////////////////////////////////////////////////////////////////////////////////
        protected override ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter)
        {
            return (ExpressionValue)valueObj.b();
        }
    }
    //////////////////////////////////////////////////////////////////////////////////////
    internal class StockQuantFunction : FunctionBase
    {   
        private readonly ModelContext modelContext;
        public StockQuantFunction(int functionIdentifier, ModelContext context) : base(functionIdentifier) 
        { 
            // Kept for Scope, which searches this model's definitions on every access. The search
            // matches the exact type StockQuantDefinition, so subclasses of it are not found.
            modelContext = context; 
        }
        //////////////////////////////////////////////////////////////////////////////////
        protected override string FunctionName => "StockQuant";
        //////////////////////////////////////////////////////////////////////////////////
        public override int NumberRequiredParameters => 0;
        //////////////////////////////////////////////////////////////////////////////////
        public override EvalCursor Scope => EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(modelContext).Find(p0 => p0.GetType() == typeof(StockQuantDefinition)));
        //////////////////////////////////////////////////////////////////////////////////
        protected override ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter)
        {
            // The c() value is cast to ElementRunSpace before conversion, so it must be one at run
            // time.
            return (ExpressionValue)(ElementRunSpace)valueObj.c();
        }
        //////////////////////////////////////////////////////////////////////////////////
    }
    //////////////////////////////////////////////////////////////////////////////////////
    internal class StockRequirementFunction : FunctionBase
    {
        public StockRequirementFunction(int functionIdentifier) : base(functionIdentifier) { }
        //////////////////////////////////////////////////////////////////////////////////
        protected override string FunctionName => "StockRequirement";
        //////////////////////////////////////////////////////////////////////////////////
        public override int NumberRequiredParameters => 0;
        //////////////////////////////////////////////////////////////////////////////////
        public override EvalCursor Scope => EvalCursor.Cancelled;
        //////////////////////////////////////////////////////////////////////////////////
        protected override ExpressionValue GetValue(Marker valueObj, ExpressionValue[] parameters, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, UnitType unitType, int unitTypeCount,
            UnitConversionsSet unitConversions, IRuleReporter errorReporter)
        {
            // Reads the reservation's requirement. Unlike StockQuantFunction, this function's
            // Scope is EvalCursor.Cancelled rather than a definition.
            return (ExpressionValue)valueObj.GetRequirement();
        }
    }
    //////////////////////////////////////////////////////////////////////////////////////
}
