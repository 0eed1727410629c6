using System;
using System.Linq;
using App.Elements;
using App.Facility;
using Engine;
using AddInContexts;
using App.Bindings;
using App.ModelHelper;
using Parsing;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Csv;
using AutoCompleteProviders;

namespace App.Expressions
{
	// A pure function (without any local or output parameters) that operates on an schedule and
	// with up to two input parameters.  One operand is on the stack at Execute time, and the result
	// replaces it when finished.
	internal abstract class ScheduleFunctionBase : ExpressionNode, IParameterCounter
	{
		private int parameterCount = 0;

		// Return the keyword we will replace with.
		protected abstract string Keyword { get; }

		// Return the value we should evaluate to, so we can push it on the stack.
		protected abstract ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions);

		public abstract int NumberRequiredParameters { get; }

		public ScheduleFunctionBase(int sourcePosition)
		{
			SetPrecedence(10 * sourcePosition + 9);
			// This virtual call runs during base construction. Overrides must return a constant
			// and must not depend on state set in derived constructors.
			SetStackEffect(-NumberRequiredParameters);
		}

		// Derived classes can override this.
		protected virtual bool ErrorOnNullSchedule { get { return true; } }

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack,
			UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			// Index of the schedule = Current TOS - (count of input parameters + 1)
			Schedule2 schedule = valueStack[tos - (NumberRequiredParameters + 1)].GetSchedule();
			// When ErrorOnNullSchedule is on, a null schedule reports an error and leaves tos
			// unchanged, so the parameters stay on the stack.
			if (schedule == null && ErrorOnNullSchedule)
			{
				errorReporter.ReportError(ResourceStrings.My(), executive, objectRunSpace, currentScope);
			}
			else
			{
				// Parameters that are not used are passed as NaN.
				double p1 = NumberRequiredParameters > 0 ? valueStack[tos - NumberRequiredParameters].GetNumber() : double.NaN,
					p2 = NumberRequiredParameters > 1 ? valueStack[tos - NumberRequiredParameters + 1].GetNumber() : double.NaN;
				ExpressionValue result;
				try
				{
					result = GetValue(schedule, p1, p2, cycleUnitType, baseTimeUnit, unitConversions);
				}
				catch (OverflowException)
				{
					errorReporter.ReportError(ResourceStrings.mD(), executive, objectRunSpace, currentScope);
					result = ExpressionValue.AnyValue;
				}
				catch (ArgumentException)
				{
					errorReporter.ReportError(ResourceStrings.mD(), executive, objectRunSpace, currentScope);
					result = ExpressionValue.AnyValue;
				}

				// Replace the schedule parameter with the result
				valueStack[tos - (NumberRequiredParameters + 1)] = result;

				// One less after the replacement.
				tos -= NumberRequiredParameters;
			}

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode nextToEndNode)
		{
			// For an pure schedule function named FOO with parameters p0 ... pn, the
			// last in parameter is at the top, so we'll get the strings in the following order:
			// pop(), pop(), .. , pop(), FOO. We want to produce "FOO(p0,p1,...pn)" in this case.
			// So we'll gather up the parameter strings then replace.
			return JoinQualifiedName(popFunc, () => ParameterCount == 0 ? Keyword : string.Format("{0}({1})", Keyword, string.Join(",", SequenceHelper.A(() => popFunc(), ParameterCount).Reverse())));
		}

		public override DisplayMode Classification
		{
			get
			{
				return DisplayMode.Option0;
			}
		}

		public string IncrementParameterCount()
		{
			parameterCount++;
			if (parameterCount > NumberRequiredParameters)
			{
				return ResourceStrings.nE();
			}
			else
			{
				return null;
			}
		}

		public int ParameterCount { get { return parameterCount; } }
	}
}
