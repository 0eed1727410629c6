/*
 * Looks up a changeover matrix cell from a stack-based expression: the two numeric operands on top
 * of the value stack select the cell through ReadCellChecked, and the value after ConvertFromBase
 * replaces them. Parsing calls IncrementParameterCount once per operand, and ToInfixString pops
 * that many operand strings.
 */
using System;
using System.Linq;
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
	internal class ChangeoverMatrixExpression : ExpressionNode, IParameterCounter, IArgumentValidation
	{
		private readonly ChangeoverMatrix2 changeoverMatrix;
		private int parameterCount = 0;

		public ChangeoverMatrixExpression(ChangeoverMatrix2 prop, int cycleUnit)
		{
			changeoverMatrix = prop;
			// Precedence is 10 times the argument plus 9, so 3 gives 39; a stack effect of -1
			// means two operands go in and one value comes out.
			SetPrecedence(10 * cycleUnit + 9);
			SetStackEffect(-1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			int p0 = (tos - 1);//ChangeOverID
			// With tos 5 the operands are slots 3 and 4; the int casts truncate, so 2.9 selects 2,
			// and the result lands in slot 3 before tos drops to 4.
			int cid = (int)valueStack[p0 - 1].GetNumber();
			int cod = (int)valueStack[p0].GetNumber();
			valueStack[tos - NumberRequiredParameters] = (ExpressionValue)UnitConverter.ConvertFromBase(cycleUnitType, baseTimeUnit, unitConversions, changeoverMatrix.ReadCellChecked(executive, cid, cod));

			--tos;// One less after the replacement.
			return Handle.Zero;
		}

		public override bool MakesChangeoverMatrixReference(ChangeoverMatrix2 prop)
		{
			return (changeoverMatrix == prop);
		}

		public int ParameterCount { get { return parameterCount; } }

		public int NumberRequiredParameters { get { return 2; } }

		public string TooFewParametersMessage
		{
			get
			{
				return string.Format(ResourceStrings.kT(), changeoverMatrix.Name);
			}
		}

		public string IncrementParameterCount()
		{
			parameterCount++;
			if (parameterCount > NumberRequiredParameters)
			{
				return string.Format(ResourceStrings.kT(), changeoverMatrix.Name);
			}
			else
			{
				return null;
			}
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode nextToEndNode)
		{
			return string.Format("{0}[{1}]", changeoverMatrix.Name, string.Join(",", SequenceHelper.A(() => popFunc(), ParameterCount).Reverse()));
		}
	}
}
