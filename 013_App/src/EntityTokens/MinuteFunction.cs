/*
 * Implements the DateTime and LocationAt instructions on the expression value stack. Operator
 * functions read their operands below tos, write the result into the deepest operand's slot and
 * lower tos by the surplus; SystemNow and SystemNowUtc push a new value instead. Time values go
 * through the run space time source's TryGetDateTime or f(), and failures are reported through
 * errorReporter rather than thrown. ToString and FromString accept optional trailing arguments, so
 * each accepted argument lowers their stack effect, and Execute pops those arguments from the top
 * before reading the base operand.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers.Instructions;
using System.Globalization;
using App.Facility;
using App.Elements;
using App.Bindings;
using App.ModelHelper;
using App.ResourceLocations;
using AddInContexts;
using AutoCompleteProviders;
using Csv;
using Engine;
using Targets;
using TimeSpanConverter = TransformScopes.TimeSpanConverter;

namespace EntityTokens
{
	// DateTime.Minute
	// Returns the minute as an integer.
	[NamedInstruction(NamedInstructionNamespace.DateTime, "Minute")]
	internal class MinuteFunction : FunctionNode
	{
		public MinuteFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 1;
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter) {
			int p0 = (tos - 1);//First parameter
			// Uses the same conversion and lookup as the Hour function; the minute, 0 to 59,
			// replaces the operand, and on failure the operand stays in place.
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, valueStack[p0].GetNumber());

			DateTime curDateTime;
			if(objectRunSpace.GetTimeSource().TryGetDateTime(simTime,out curDateTime))
			{
				valueStack[p0] = new ExpressionValue((double)curDateTime.Minute);
			}
			else
			{
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.Minute"), executive, objectRunSpace, currentScope);
			}
			return Handle.Zero;
		}
	}

	// DateTime.Second	
	// Returns the second as an integer.
	[NamedInstruction(NamedInstructionNamespace.DateTime, "Second")]
	internal class SecondFunction : FunctionNode
	{
		public SecondFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 1;
			SetStackEffect(0);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			int p0 = (tos - 1);//First parameter
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, valueStack[p0].GetNumber());

			DateTime curDateTime;
			if(objectRunSpace.GetTimeSource().TryGetDateTime(simTime,out curDateTime))
			{
				// Second is 0 to 59. As with Minute, a failed lookup reports an error and leaves
				// the number in place.
				valueStack[p0] = new ExpressionValue((double)curDateTime.Second);
			}
			else
			{
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.Second"), executive, objectRunSpace, currentScope);
			}
			return Handle.Zero;
		}
	}

	// DateTime
	// Returns a string of the DateTime numerical time in the format provided.
	[NamedInstruction(NamedInstructionNamespace.DateTime, "ToString")]
	internal class DateToStringFunction : FunctionNode
	{
		/// <summary>
		/// Caps the arguments at three: the time value, a format string and a local-culture flag.
		/// </summary>
		private const int MaxParameterCount = 3;

		public DateToStringFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 1;
			// Starts at +1 and drops by one for each argument IncrementParameterCount accepts, so
			// 1, 2 or 3 arguments give 0, -1 or -2; a fourth argument only returns an error
			// message.
			SetStackEffect(1);
		}

		public override string IncrementParameterCount()
		{
			++parameterCount;
			if (parameterCount > MaxParameterCount)
			{
				return ResourceStrings.nE();
			}
			else
			{
				requiredParameterCount = parameterCount;
				int i = GetStackEffect();
				SetStackEffect(i - 1);
				return null;
			}
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			bool useLocal = false;
			if(requiredParameterCount > 2)
			{
				// With three arguments the flag is on top; any value above zero selects
				// CurrentCulture, and anything else selects InvariantCulture.
				useLocal = valueStack[--tos].GetNumber() > 0;
			}
			CultureInfo prov = useLocal ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
            string format = string.Empty;
			if (requiredParameterCount > 1)
			{
				// The format sits just below the flag, or on top when there are two arguments;
				// when it is left empty, DateTime.ToString uses the general format.
				format = valueStack[--tos].GetString();
			}
			// With three arguments and tos 8, the flag comes from slot 7, the format from slot 6
			// and the time from slot 5; the text is written to slot 5 and tos ends at 6.
			int p0 = (tos - 1);//DateTime
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, valueStack[p0].GetNumber());

			if (objectRunSpace.GetTimeSource().TryGetDateTime(simTime, out DateTime curDateTime))
            {
                try
                {
                    valueStack[p0] = new ExpressionValue(curDateTime.ToString(format, prov));
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    errorReporter.ReportError(e.Message, executive, objectRunSpace, currentScope);
                }
            }
            else
            {
                errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.ToString"), executive, objectRunSpace, currentScope);
            }
            return Handle.Zero;
		}
	}


	// DateTime
	// Returns the simulation time of the supplied .NET DateTime string
	[NamedInstruction(NamedInstructionNamespace.DateTime, "FromString")]
	internal class ParseDateTimeFunction : FunctionNode
	{
		private const int MaxParameterCount = 2;

		public ParseDateTimeFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 1;
			SetStackEffect(1);
		}

		public override string IncrementParameterCount()
		{
			++parameterCount;
			if (parameterCount > MaxParameterCount)
			{
				return ResourceStrings.nE();
			}
			else
			{
				requiredParameterCount = parameterCount;
				int i = GetStackEffect();
				SetStackEffect(i - 1);
				return null;
			}
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			bool useLocal = false;
			// Did the modeler provide the useLocal value?
			if (requiredParameterCount > 1)
			{
				// With two arguments the flag on top is popped; a value above zero parses with
				// CurrentCulture, otherwise InvariantCulture is used.
				useLocal = valueStack[--tos].GetNumber() > 0;
			}
			CultureInfo prov = useLocal ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
			int p0 = (tos - 1);//DateTime

			// Perform the instruction
			DateTime retunvalue = DateTime.MinValue;
			// Parses the operand's ToString() text with DateTimeStyles.None. On failure the error
			// is reported and the operand stays in slot p0.
			if (!DateTime.TryParse(valueStack[p0].ToString(), prov, DateTimeStyles.None, out retunvalue))
			{
				errorReporter.ReportError(ResourceStrings.ne(), executive, objectRunSpace, currentScope);
				return Handle.Zero;
			}
			// The TimeSpan from the time source's f() value to the parsed DateTime passes through
			// TimeSpanConverter.A and then ConvertFromBase, and the resulting number replaces the
			// text.
			valueStack[p0] = (ExpressionValue)UnitConverter.ConvertFromBase(cycleUnitType, baseTimeUnit, unitConversions, global::TransformScopes.TimeSpanConverter.A(retunvalue - objectRunSpace.GetTimeSource().f()));

			return Handle.Zero;
		}
	}

	[NamedInstruction(NamedInstructionNamespace.DateTime, "DaysInMonth")]
	internal class DaysInMonthFunction : FunctionNode
	{
		public DaysInMonthFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 2;
			SetStackEffect(-1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			// Lowering tos first makes tos the year slot and tos-1 the month slot. With tos 6 the
			// month is slot 4 and the year slot 5, and the result goes to slot 4.
			--tos;
			int p0 = (tos - 1);//Month
			int month = 0;
			try
			{
				// The cast truncates, so 2.7 reads as month 2. If GetNumber throws, the empty
				// catch leaves month at 0, which the range check rejects.
				month = (int)valueStack[p0].GetNumber();
			}
			catch
			{
			}
			// Rejecting months outside 1 to 12 and years outside 1 to 9999 keeps
			// DateTime.DaysInMonth from throwing ArgumentOutOfRangeException. On rejection tos
			// stays lowered and the month value is left in the result slot.
			if (month < 1 || month > 12)
			{
				errorReporter.ReportError(string.Format(ResourceStrings.aHd()), executive, objectRunSpace, currentScope);
				return Handle.Zero;
			}
			int p1 = tos;//Year
			int year = 0;
			try
			{
				year = (int)valueStack[p1].GetNumber();
			}
			catch
			{
			}
			if (year < 1 || year > 9999)
			{
				errorReporter.ReportError(string.Format(ResourceStrings.aHG()), executive, objectRunSpace, currentScope);
				return Handle.Zero;
			}

			// Month 4 gives 30 for any valid year; the count is stored as a double.
			valueStack[p0] = (ExpressionValue)(double)DateTime.DaysInMonth(year, month);

			return Handle.Zero;
		}
	}

	[NamedInstruction(NamedInstructionNamespace.DateTime, "SystemNow")]
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Instruction reports all exceptions as errors to the modeler.")]
	internal class SystemNowFunction : SimpleNode
	{
		public SystemNowFunction(int sourcePosition)
		{
			// Precedence is 10 times the position without the +9 used by the expression nodes and
			// ScheduleFunctionBase, so position 4 gives 40.
			SetPrecedence(10 * sourcePosition);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			try
			{
				// Pushes the hours between DateTime.Now and the time source's f() value as a
				// fractional TotalHours double.
				valueStack[tos++] = (ExpressionValue)(DateTime.Now - objectRunSpace.GetTimeSource().f()).TotalHours;
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				errorReporter.ReportError(e.Message, executive, objectRunSpace, currentScope);
			}
			return Handle.Zero;
		}
	}

	[NamedInstruction(NamedInstructionNamespace.DateTime, "SystemNowUtc")]
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Instruction reports all exceptions as errors to the modeler.")]
	internal class SystemNowUtcFunction : SimpleNode
	{
		public SystemNowUtcFunction(int sourcePosition)
		{
			SetPrecedence(10 * sourcePosition);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			try
			{
				// Uses the same computation from DateTime.UtcNow. DateTime subtraction ignores
				// Kind, so this result and SystemNow's differ by the machine's UTC offset.
				valueStack[tos++] = (ExpressionValue)(DateTime.UtcNow - objectRunSpace.GetTimeSource().f()).TotalHours;
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				errorReporter.ReportError(e.Message, executive, objectRunSpace, currentScope);
			}
			return Handle.Zero;
		}
	}

	[NamedInstruction(NamedInstructionNamespace.LocationAt, "Geographic")]
	internal class GeographicLocationFunction : FunctionNode
	{
		public GeographicLocationFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 2;
			SetStackEffect(-1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			// The point stays NaN in all three coordinates when there is no statistics logger or a
			// coordinate is out of range, and no error is reported in that case.
			AldaLix.Vector3 pt = new AldaLix.Vector3(double.NaN, double.NaN, double.NaN);
			if (((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext()?.GetStatisticsLogger() != null)
			{
				// Latitude is the deeper operand at tos-2 and longitude the top one at tos-1. A
				// NaN fails the range test because every comparison with NaN is false.
				double dLat = valueStack[tos - 2].GetNumber(), dLon = valueStack[tos - 1].GetNumber();
				if (System.Math.Abs(dLat) <= 90 && System.Math.Abs(dLon) <= 180)
				{
					pt = ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().GetStatisticsLogger().GeographicToWorld(new AldaLix.GeographicPoint(dLat, dLon));
				}
			}
			// With tos 4 the operands are slots 2 and 3; tos becomes 3, and the vector replaces
			// the latitude in slot 2.
			tos = tos - 1;
			valueStack[tos - 1] = new ExpressionValue(pt.x, pt.y, pt.z);
			return Handle.Zero;
		}
		public override EvalCursor Scope
		{
			get
			{
				return EvalCursor.Missing;
			}
		}
	}

	[NamedInstruction(NamedInstructionNamespace.LocationAt, "Cartesian")]
	internal class CartesianLocationFunction : FunctionNode
	{
		public CartesianLocationFunction(int textPos) : base(textPos)
		{
			requiredParameterCount = 3;
			SetStackEffect(-2);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext executive, ElementRunSpace scope, ElementRunSpace currentScope, ref int tos, ExpressionValue[] valueStack, UnitType cycleUnitType, int baseTimeUnit, UnitConversionsSet unitConversions, bool traceDebugging, IRuleReporter errorReporter)
		{
			// x, y and z are the three top slots in source order. With tos 7 they are slots 4, 5
			// and 6; tos becomes 5, and the vector goes to slot 4.
			double x = valueStack[tos - 3].GetNumber(), y = valueStack[tos - 2].GetNumber(), z = valueStack[tos - 1].GetNumber(); 
            tos = tos - 2;
            valueStack[tos - 1] = new ExpressionValue(x, y, z);
			return Handle.Zero;
		}
		public override EvalCursor Scope
		{
			get
			{
				return EvalCursor.Missing;
			}
		}
	}
}
