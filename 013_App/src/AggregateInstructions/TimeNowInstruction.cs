/*
 * Run-level instructions that each push one value about the current simulation run: the current
 * time, the ending time, the freeze and warm-up periods, and whether randomness is disabled. Each
 * is registered by name under the Run namespace and declares a stack effect of +1. Each writes at
 * valueStack[indx], advances indx, and reports that it needs a run space to evaluate. Time values
 * are converted from base units to the model's time units before being pushed.
 */
using App.Facility;

using App.Elements;

using Engine;

using App.ModelHelper;

using Dorvetec.Containers.Instructions;

using Dorvetec.DorvetecEnums;

using AutoCompleteProviders;

using App.Bindings;

using Targets;

using Csv;

namespace AggregateInstructions
{
	#region TimeNowInstruction - Simulation Run TimeNow

	[NamedInstruction(NamedInstructionNamespace.Run, "TimeNow")]
	class TimeNowInstruction : SimpleNode
	{
		public TimeNowInstruction(int flags)
		{
			// Precedence is ten times the flags value, the same rule used by every instruction in
			// this file.
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The time source's d() value is converted from base units to the model's time units,
			// then written into the free slot at indx, which then moves past it.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, objectRunSpace.GetTimeSource().d());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}

	#endregion

	#region EndingTimeInstruction - Replication EndingTime

	[NamedInstruction(NamedInstructionNamespace.Run, "EndingTime")]
	class EndingTimeInstruction : SimpleNode
	{
		public EndingTimeInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// When the time source's E() check is true, double.MaxValue is pushed as is, with no
			// unit conversion. Otherwise the g() value is converted like the other time values.
			if (objectRunSpace.GetTimeSource().E())
			{
				valueStack[indx++] = double.MaxValue;
			}
			else
			{
				valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, objectRunSpace.GetTimeSource().g());
			}

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}

	#endregion

	#region FreezePeriodInstruction - Freeze PEriod
	[NamedInstruction(NamedInstructionNamespace.Run, "FreezePeriod")]
	class FreezePeriodInstruction : SimpleNode
	{
		public FreezePeriodInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The cast requires the run space to be an ElementRunSpace; any other type throws
			// InvalidCastException. The statistics offset is pushed in model units.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, ((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetStatisticsOffset());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region RandomnessDisabledInstruction RandomnessDisabled
	[NamedInstruction(NamedInstructionNamespace.Run, "RandomnessDisabled")]
	class RandomnessDisabledInstruction : SimpleNode
	{
		public RandomnessDisabledInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The boolean is pushed as 1.0 or 0.0 with no unit conversion.
			if (((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetRandomnessDisabled())
			{
				valueStack[indx++] = 1.0;
			}
			else
			{
				valueStack[indx++] = 0.0;
			}

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region WarmUpPeriodInstruction WarmupPEriod
	[NamedInstruction(NamedInstructionNamespace.Run, "WarmUpPeriod")]
	class WarmUpPeriodInstruction : SimpleNode
	{
		public WarmUpPeriodInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// Follows the same conversion path as FreezePeriod, but reads the warm-up period from
			// the run space context instead of the statistics offset.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, ((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetWarmUpPeriod());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion
}
