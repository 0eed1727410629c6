/*
 * Evaluates a model function called on an element. The top stack entry must be an ObjectRunSpace;
 * the function's compiled expression is evaluated with it as context, and the result replaces that
 * entry. The partial ExpressionFunctionItem supplies that expression: it compiles the text lazily
 * and keeps the result until the text changes. It also builds a listener that drops or renames the
 * cached expression when something the expression refers to changes.
 */
using App.Elements;
using Engine;
using AddInContexts;
using App.Bindings;
using App.ModelHelper;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using Csv;
using AutoCompleteProviders;
using ValueProviders;
using App.Facility;
using AddInRegistry;

namespace App.Expressions
{
    class ExpressionFunctionReference : ExpressionNode
    {
        readonly ExpressionFunctionItem _fe; // Foreign Expression
        readonly string _name;

        public ExpressionFunctionReference(ExpressionFunctionItem fe, string name, int ILoc)
        {
            // Stack effect 0 because the element on top is read and replaced by the result.
            SetPrecedence(10 * ILoc + 9);
            SetStackEffect(0);
            _fe = fe;
            _name = name;
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType defaultTimeUnit, int defaultTimeExponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int StackPainter = stackIndex - 1;
            // The element on top of the stack is the context; a value that is not an element gives
            // null and is reported.
            ElementRunSpace ContextObject = valueStack[StackPainter].GetElement();

            if (ContextObject != null)
            {
                ObjectRunSpace ctx = ContextObject as ObjectRunSpace;
                if (ctx != null)
                {
                    // A function without a compiled expression yields 0.0.
                    if (_fe.GetExpression() != null)
                    {
                        SimulationRun rs = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);
                        // In a unit-type evaluation, the expression is evaluated with the default
                        // time unit and every numeric result is converted from base units.
                        if (rs != null && rs.IsUnitTypeEvaluation())
                        {
                            ExpressionValue result = _fe.GetExpression().GetForeignExpressionValue(runSpace, ctx, contextObject, contextObject2, defaultTimeUnit, defaultTimeExponent, unitConversions, requireResultExactly, errorReporter);
                            if (result.ResultType == ExpressionResultType.Number)
                                valueStack[StackPainter] = (ExpressionValue)UnitConverter.ConvertFromBase(defaultTimeUnit, defaultTimeExponent, unitConversions, result.GetNumber());
                            else
                                valueStack[StackPainter] = result;
                        }
                        else
                        {
                            // Otherwise the expression is evaluated with no unit and exponent 0. A
                            // number is converted only when the function itself has a unit type.
                            ExpressionValue result = _fe.GetExpression().GetForeignExpressionValue(runSpace, ctx, contextObject, contextObject2, UnitType.Unspecified, 0, unitConversions, requireResultExactly, errorReporter);
                            if (result.ResultType == ExpressionResultType.Number && _fe.GetUnitType() != UnitType.Unspecified)
                                valueStack[StackPainter] = (ExpressionValue)UnitConverter.ConvertFromBase(defaultTimeUnit, defaultTimeExponent, unitConversions, result.GetNumber());
                            else
                                valueStack[StackPainter] = result;
                        }
                    }
                    else
                        valueStack[StackPainter] = (ExpressionValue)(0.0);
                }
                else
                    errorReporter.ReportError(ResourceStrings.My(), runSpace, objectRunSpace, contextObject2);
            }
            else
                errorReporter.ReportError(ResourceStrings.My(), runSpace, objectRunSpace, contextObject2);
            return Handle.Zero;
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode next)
        {
            return JoinQualifiedName(popFunc, GetName);
        }

        public override bool MakesExpressionFunctionReference(ExpressionFunctionItem other)
        {
            // Matches by reference to the same item; otherwise the base check decides.
            if (_fe == other)
                return true;
            return base.MakesExpressionFunctionReference(other);
        }

        string GetName()
        {
            return _fe.Name;
        }
    }
}

namespace ValueProviders
{
    /// <summary>
    /// The compiled side of a model's function (the half that reads the expression compiler, with
    /// the expressions that call it).
    /// </summary>
    internal partial class ExpressionFunctionItem
    {
        /// <summary>
        /// Cached compiled expression; the listener clears it so the next GetExpression compiles
        /// again.
        /// </summary>
        private IExpressionEvaluator expression;
        /// <summary>
        /// The ExpressionText the cached expression came from, compared on each GetExpression call.
        /// </summary>
        private string compiledText;
        /// <summary>
        /// Receives the error text from the last compile.
        /// </summary>
        private string expressionError;

        /// <summary>
        /// The function's expression compiled against its model, as a work period's value is
        /// compiled; compiled again when its text has changed. Null while the function has no model.
        /// </summary>
        public IExpressionEvaluator GetExpression()
        {
            // Compiles only when there is an Owner and either nothing is cached or the text
            // differs from compiledText. The text is recorded before compiling.
            if (Owner != null && (expression == null || compiledText != ExpressionText))
            {
                compiledText = ExpressionText;
                expression = App.Memory.ExpressionCompiler.Compile(ExpressionText, Owner, false, false, true, out expressionError);
            }
            return expression;
        }

        /// <summary>
        /// A listener on what the function's expression refers to: a rename takes the renamed text
        /// the expression now shows; a removal or a change of kind compiles the text again.
        /// </summary>
        public PropertyGrid.IParentObjectListener CreateEditor()
        {
            // The listener watches the current expression, so building it compiles the text first
            // if that is due.
            return ReferenceListenerFactory.Create(GetExpression(), change =>
            {
                // A default change or a removal clears the cache, so the next GetExpression
                // compiles the text again.
                if (change == default || change == PropertyGrid.ChangeKind.Removed)
                {
                    expression = null;
                }
                else if (change == PropertyGrid.ChangeKind.Renamed && expression != null)
                {
                    // The renamed reference shows up in the expression's ToString, which becomes
                    // the new ExpressionText.
                    ExpressionText = expression.ToString();
                    // Setting compiledText to the new text stops GetExpression from compiling the
                    // renamed text again.
                    compiledText = ExpressionText;
                }
            }, kind => expression = null);
        }
    }
}
