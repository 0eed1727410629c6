/*
 * Pushes the sample value of one input parameter onto the expression value stack. A
 * non-cancellation failure in GetSampleValue becomes a reported error and a fallback value, and
 * the number goes through ConvertFromBase unless the parameter has the default unit type.
 */
using System;
using App.Elements;
using App.Facility;
using Engine;
using AddInContexts;
using App.Bindings;
using App.ModelHelper;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Csv;
using AutoCompleteProviders;
using ValueProviders;

namespace App.Expressions
{
	internal class InputParameterExpression : ExpressionNode
	{
		private readonly InputParameter2 inputParameter;

		public InputParameterExpression(InputParameter2 inputParam, int cycleUnit)
		{
			SetPrecedence(10 * cycleUnit + 9);
			SetStackEffect(1);
			inputParameter = inputParam;
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			// Writes into the current tos slot and grows the stack by one, matching the stack
			// effect of +1.
			int p0 = tos++;

			ExpressionValue eb = ExpressionValue.AnyValue;
			try
			{
				eb = inputParameter.GetSampleValue(executive, objectRunSpace, scope, currentScope, traceDebugging, unitConversions, errorReporter);
			}
			catch (System.Exception ioe) when (ioe is not OperationCanceledException)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ioe.Message, executive, objectRunSpace, currentScope);
				}
			}

			if (inputParameter.UnitType == default)
			{
				valueStack[p0] = (ExpressionValue)eb.GetNumber();
			}
			else
			{
				valueStack[p0] = (ExpressionValue)UnitConverter.ConvertFromBase(cycleUnitType, baseTimeUnit, unitConversions, eb.GetNumber());
			}

			return Handle.Zero;
		}

		public override bool MakesInputParameterReference(InputParameter2 prop)
		{
			return (inputParameter == prop);
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode nextToEndNode)
		{
			return inputParameter.Name;
		}
	}
}
