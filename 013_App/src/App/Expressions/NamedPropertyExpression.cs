/*
 * Replaces an object reference on top of the value stack with the result of a property test. The
 * reference is resolved through ResolveRow. A repeating property then yields 1.0 or 0.0 from its
 * RepeatGroup, and any other property yields its instance value; the using block disposes the
 * resolver after the value is written. ToInfixString renders the property name followed by
 * PropertyNames.HasValueName or PropertyNames.IsDefinedName.
 */
using System;
using App.Elements;
using App.Facility;
using App.Tables;
using App.Properties;
using Engine;
using AddInContexts;
using App.Expressions2;
using App.Bindings;
using App.ModelHelper;
using Csv;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AutoCompleteProviders;
using App.Model;

namespace App.Expressions
{
	internal class NamedPropertyExpression : ExpressionNode
	{
		private readonly PropertyDefinition propertyDefinition;
		private readonly RepeatingPropertyDefinition repeatingDefinition;
		private readonly string resultPropertyName;

		public NamedPropertyExpression(PropertyDefinition boolParam, int cycleUnit, string resultProp)
		{
			propertyDefinition = boolParam;
			// Null unless the definition is a RepeatingPropertyDefinition, and that is what
			// selects the branch taken in Execute.
			repeatingDefinition = propertyDefinition as RepeatingPropertyDefinition;
			// Only text matching HasValueName under NameComparer.A selects it; any other text
			// falls back to IsDefinedName.
			resultPropertyName = NameComparer.A(resultProp, PropertyNames.HasValueName) ? PropertyNames.HasValueName : PropertyNames.IsDefinedName;
			SetPrecedence(10 * cycleUnit + 9);
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			int p0 = (tos - 1);//Object reference
			ExpressionValue eb = valueStack[p0];
			using (ElementResolver fv = eb.ResolveRow(executive, objectRunSpace, scope, propertyDefinition.dup, errorReporter))
			{
				if (fv.A() != null)
				{
					if (repeatingDefinition != null)
					{
						var bolp = (RepeatGroup)fv.A()[repeatingDefinition.dup];
						// A result above zero gives 1.0; zero, a negative value or NaN gives 0.0.
						valueStack[p0] = (ExpressionValue)(bolp.A(executive, fv.a() ?? objectRunSpace, (ElementRunSpace)null) > 0 ? 1.0 : 0.0);
					}
					else
					{
						PropertyInstance par = fv.A()[propertyDefinition.dup];
						// A non-repeating property is evaluated with no candidate element (the CNp
						// filter, no candidate chosen yet, carries none), and the value replaces the
						// object reference on the stack.
						valueStack[p0] = (ExpressionValue)par.A(executive, fv.a() ?? objectRunSpace, (ElementRunSpace)null, fv.B());
					}
				}
				else
				{
					// On error the object reference is left in slot tos-1, so the stack depth
					// still matches the stack effect of 0.
					errorReporter.ReportError(ResourceStrings.My(), executive, objectRunSpace, currentScope);
				}

				return Handle.Zero;
			}
		}

		public override bool MakesPropertyReference(PropertyDefinition prop)
		{
			return (propertyDefinition == prop);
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
			return string.Format("{0}.{1}", propertyDefinition.Name, resultPropertyName);
		}
	}
}
