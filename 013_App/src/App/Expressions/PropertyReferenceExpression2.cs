/*
 * Replaces an object reference on top of the value stack with the Schedule2 built for the
 * WorkSchedule stored in that object's schedule property. The schedule comes from the run space
 * context's work schedule cache. ScheduleFunctionBase.Execute later reads this value back with
 * GetSchedule from below its operands.
 */
using App.Elements;
using App.Facility;
using App.Tables;
using Engine;
using AddInContexts;
using App.Bindings;
using App.ModelHelper;
using Parsing;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using AutoCompleteProviders;
using App.Model;
using App.Experimentation;

namespace App.Expressions
{
	internal class PropertyReferenceExpression2 : ExpressionNode
	{
		private readonly ScheduleProperty scheduleProperty;

		public PropertyReferenceExpression2(ScheduleProperty ownedArrivalProp, int cycleUnit)
		{
			scheduleProperty = ownedArrivalProp;
			SetPrecedence(10 * cycleUnit + 9);
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			int p0 = (tos - 1);
			ExpressionValue eb = valueStack[p0];
			using (ElementResolver fv = eb.ResolveRow(executive, objectRunSpace, scope, scheduleProperty.dup, errorReporter))
			{
				if (fv.A() != null)
				{
					var radp = (PropertyAccessor)fv.A()[scheduleProperty.dup];
					// The accessor receives scope as its third argument, whereas
					// NamedPropertyExpression passes null in that position.
					WorkSchedule ws = (WorkSchedule)radp.A(executive, fv.a() ?? objectRunSpace, scope, fv.B());
					if (ws != null)
					{
						// objectRunSpace is cast to ElementRunSpace to reach the cache. A null
						// WorkSchedule never reaches this line: it is reported instead, and the
						// reference stays on the stack.
						Schedule2 ovrd = ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().GetWorkScheduleCache().GetSchedule(ws);
						valueStack[p0] = new ExpressionValue(ovrd);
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
			return (scheduleProperty == prop);
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode nextToEndNode)
		{
			return JoinQualifiedName(popFunc, Helper);
		}

		public override EvalCursor Scope
		{
			get
			{
				return EvalCursor.Skipped;
			}
		}

		private string Helper()
		{
			return string.Format("{0}.{1}", scheduleProperty.Name, PropertyNames.ScheduleName);
		}
	}
}
