/*
 * Replaces an object reference on top of the value stack with the name of the changeover matrix
 * held by that object's matrix property. The object is resolved through ResolveRow, and the name
 * comes from the ChangeoverMatrixReference stored at index dup.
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
using AutoCompleteProviders;
using ValueProviders;
using App.Model;

namespace App.Expressions
{
	internal class ObjectNameExpression : ExpressionNode
	{
		private readonly ChangeoverMatrixPropertyDefinition matrixProperty;

		public ObjectNameExpression(ChangeoverMatrixPropertyDefinition prop, int cycleUnit)
		{
			matrixProperty = prop;
			SetPrecedence(10 * cycleUnit + 9);
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			ExpressionValue eb = valueStack[tos - 1];
			using (ElementResolver fv = eb.ResolveRow(executive, objectRunSpace, scope, matrixProperty.dup, errorReporter))
			{
				if (fv.A() != null)
				{
					var rp = (ChangeoverMatrixReference)fv.A()[matrixProperty.dup];
					ChangeoverMatrix2 ws = (ChangeoverMatrix2)rp.A(executive, fv.a() ?? objectRunSpace, fv.B());
					// A null matrix and an unresolved object both report an error and leave the
					// reference in slot tos-1, so the stack depth is unchanged either way.
					if (ws != null)
					{
						valueStack[tos - 1] = new ExpressionValue(ws.Name);
					}
					else
					{
						errorReporter.ReportError(ResourceStrings.My(), executive, objectRunSpace, currentScope);
					}
				}
				else
				{
					errorReporter.ReportError(ResourceStrings.My(), executive, objectRunSpace, currentScope);
				}

				return Handle.Zero;
			}
		}

		public override bool MakesPropertyReference(PropertyDefinition prop)
		{
			return (matrixProperty == prop);
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode nextToEndNode)
		{
			return JoinQualifiedName(popFunc, Helper);
		}

		private string Helper()
		{
			// Produces the property name, PropertyNames.MatrixName and PropertyNames.NameName
			// joined by dots, which ToInfixString hands to JoinQualifiedName together with
			// popFunc.
			return string.Format("{0}.{1}.{2}", matrixProperty.Name, PropertyNames.MatrixName, PropertyNames.NameName);
		}
	}
}
