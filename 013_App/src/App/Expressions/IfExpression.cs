/*
 * Evaluates a chain of condition and value expressions held in one list, where entries alternate
 * condition, value and the last entry is the default. The first condition whose number is non-zero
 * selects the value after it; if none is non-zero, the default is used. The chosen result is
 * converted to model units only when it is a number, then pushed with a stack effect of +1.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

using App.ModelHelper;

using App.Elements;

using Engine;

using Dorvetec;

using App.Facility;

using AutoCompleteProviders;

using App.Bindings;

using Csv;

namespace App.Expressions
{
	#region IfExpression

	/// <summary>
	/// Implements the fast ExpressionValue If statement
	/// </summary>
	class IfExpression : ExpressionNode
	{
		#region  Fields & Constructors

		/// <summary>
		/// Laid out as c0, v0, c1, v1, ..., default. An empty list makes Execute throw
		/// ArgumentOutOfRangeException when it indexes Count - 1.
		/// </summary>
		private readonly List<IExpressionEvaluator> expressions;

		public IfExpression(List<IExpressionEvaluator> foreignConds, int flags)
		{
			expressions = foreignConds;
			SetPrecedence(10 * flags + 9);
			SetStackEffect(1);
		}

		#endregion

		#region  Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// foreach expression in list
			var result = ExpressionValue.AnyValue;
			bool found = false;

			// iterate over expressions executing one after the other
			for (var i = 0; i < expressions.Count - 1; i += 2)
			{
				if (expressions[i].GetForeignExpressionValue(referenceLocation, objectRunSpace, elementRunSpace, callerRunSpace, modelUnitType, unitsPerTimeUnit, timeUnit, noEvalForSRC, errorReporter).GetNumber() != 0.0)
				{
					result = expressions[i+1].GetForeignExpressionValue(referenceLocation, objectRunSpace, elementRunSpace, callerRunSpace, modelUnitType, unitsPerTimeUnit, timeUnit, noEvalForSRC, errorReporter);
					result = this.ConvertToModelUnits(result, modelUnitType, unitsPerTimeUnit, timeUnit);
					found = true;
					break;
				}
			}

			if (!found)
			{
				// Reached only when no condition was non-zero, so the default is evaluated only in
				// that case.
				result = expressions[expressions.Count - 1].GetForeignExpressionValue(referenceLocation, objectRunSpace, elementRunSpace, callerRunSpace, modelUnitType, unitsPerTimeUnit, timeUnit, noEvalForSRC, errorReporter);
				result = this.ConvertToModelUnits(result, modelUnitType, unitsPerTimeUnit, timeUnit);
			}

			// place result on the stack
			valueStack[indx++] = result;

			return Handle.Zero;
		}

		private ExpressionValue ConvertToModelUnits(ExpressionValue value, UnitType unitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit)
		{
			// Strings, element references and any other non-number results pass through unchanged.
			if (value.ResultType is ExpressionResultType.Number)
			{
				value = new ExpressionValue(UnitConverter.ConvertFromBase(unitType, unitsPerTimeUnit, timeUnit, value.GetNumber()));
			}

			return value;
		}

		public override IEnumerable<IExpressionEvaluator> Expressions => expressions;

		public override string ToInfixString(Func<string> popFunc, ExpressionNode myInstruction)
		{
			return "Math.If(" + string.Join(",", this.expressions.Select(expression => expression.ToStringWithHighlightedInstructions(myInstruction))) + ")";
		}

		public override DisplayMode Classification => DisplayMode.Option0;

		#endregion
	}

	#endregion
}
