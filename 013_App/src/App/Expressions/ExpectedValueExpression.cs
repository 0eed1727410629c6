/*
 * Evaluates one stored expression in its own context, converts its number from base units to the
 * model's units, and pushes it as a new entry (stack effect +1). The argument is not on the stack,
 * so the infix text comes from the expression's own ToString rather than from popFunc.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;
using System.Collections.Generic;

#endregion

using App.ModelHelper;

using App.Elements;

using AutoCompleteProviders;

using Dorvetec;

using Engine;

using App.Facility;

using App.Bindings;

using Csv;

namespace App.Expressions
{
	#region ExpectedValueExpression

	/// <summary>
	/// Implements the fast ExpressionValue ExpectedValue
	/// </summary>
	class ExpectedValueExpression : ExpressionNode
	{
		#region  Fields & Constructors

		private readonly IExpressionEvaluator expectedExpression;

		public ExpectedValueExpression(IExpressionEvaluator foreignCondition, int flags)
		{
			expectedExpression = foreignCondition;
			SetPrecedence(10 * flags + 9);
			SetStackEffect(1);
		}

		#endregion

		#region  Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The noEvalForSRC flag is forced to true for this evaluation, whatever the caller
			// passed. The result is read as a number before conversion, so a non-number result
			// still goes through GetNumber.
			var result = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, expectedExpression.GetForeignExpressionValue(referenceLocation, objectRunSpace, elementRunSpace, callerRunSpace, modelUnitType, unitsPerTimeUnit, timeUnit, true, errorReporter).GetNumber());

			valueStack[indx++] = result;
			return Handle.Zero;
		}

		/// <summary>
		/// Exposes the single nested expression as a new one-item list on each read.
		/// </summary>
		public override IEnumerable<IExpressionEvaluator> Expressions => new List<IExpressionEvaluator>(1){this.expectedExpression};

		public override string ToInfixString(Func<string> popFunc, ExpressionNode myInstruction)
		{
			return "Math.ExpectedValue(" + this.expectedExpression.ToString() + ")";
		}

		public override DisplayMode Classification => DisplayMode.Option0;

		#endregion
	}

	#endregion
}
