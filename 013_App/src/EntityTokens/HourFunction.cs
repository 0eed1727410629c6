/*
 * Replaces a numeric time on top of the value stack with the hour, 0 to 23, of the matching
 * DateTime, stored as a double. The number passes through UnitConverter.A before the time source's
 * TryGetDateTime. If that lookup fails, an error is reported and the operand is left as it was,
 * which keeps the zero stack effect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers.Instructions;
using App.Facility;
using App.Elements;
using App.Bindings;
using App.ModelHelper;
using AddInContexts;
using AutoCompleteProviders;
using Csv;
using Engine;
using Targets;

namespace EntityTokens
{
	// DateTime.Hour
	// Returns the hour as an integer.
	[NamedInstruction(NamedInstructionNamespace.DateTime, "Hour")]
	internal class HourFunction : FunctionNode
	{
		public HourFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 1;
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			int p0 = (tos - 1);//First parameter
			// One operand goes in and one value comes out, so tos is never changed.
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, valueStack[p0].GetNumber());

			DateTime curDateTime;
			if(objectRunSpace.GetTimeSource().TryGetDateTime(simTime,out curDateTime))
			{
				valueStack[p0] = new ExpressionValue((double)curDateTime.Hour);
			}
			else
			{
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.Hour"), executive, objectRunSpace, currentScope);
			}
			return Handle.Zero;
		}
	}
}
