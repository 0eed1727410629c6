/*
 * Sums a run of samples. The count is on top of the value stack, the value just below it seeds the
 * sum, and each further sample comes from evaluating the stored expression again. The two operands
 * collapse into one result in the lower slot.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

using Engine;

using App.ModelHelper;

using App.Facility;

using AutoCompleteProviders;

using App.Bindings;

using App.Elements;

using Dorvetec;

using Targets;

using Csv;

namespace AggregateInstructions
{
	#region SumOfSamplesExpression

	internal class SumOfSamplesExpression : FunctionNode
	{
		#region  Fields & Constructors

		private readonly IExpressionEvaluator sampleExpression;

		public SumOfSamplesExpression(IExpressionEvaluator argument, int flags) : base(flags)
		{
			sampleExpression = argument;
			requiredParameterCount = 2;
			// Two operands in and one result out gives a net stack change of -1, which matches the
			// single decrement of indx in Execute.
			SetStackEffect(-1);
		}

		#endregion

		#region  Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			indx = indx - 1;
			var top = indx - 1;
			double sum = 0.0;
			// The count is floored, so 3.7 gives 3: the seed value plus two evaluations of the
			// sample expression. A count of zero or below leaves the sum at 0.
			var sampleCount = (int) Math.Floor((double) valueStack[top + 1]);
			if (sampleCount > 0)
			{
				sum = valueStack[top].GetNumber();

				for (var i = 1; i < sampleCount; i++)
				{
					sum += UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, (double) sampleExpression.GetForeignExpressionValue(referenceLocation, objectRunSpace, elementRunSpace, callerRunSpace, modelUnitType, unitsPerTimeUnit, timeUnit, noEvalForSRC, errorReporter));
				}
			}

			valueStack[top] = sum;
			return Handle.Zero;
		}

		public override IEnumerable<IExpressionEvaluator> Expressions => new List<IExpressionEvaluator>(1){this.sampleExpression};

		public override string ToInfixString(Func<string> popFunc, ExpressionNode myInstruction)
		{
			// Arguments are popped from the end, so the collected texts are reversed to restore
			// written order before joining.
			return "Math.SumOfSamples(" + string.Join(",", SequenceHelper.A(() => popFunc(), this.ParameterCount).Reverse()) + ")";
		}

		public override DisplayMode Classification => DisplayMode.Option0;
		#endregion
	}
	#endregion
}
