/*
 * Run-level instructions that push facts about the current run onto the value stack. They cover
 * replication numbers; scenario, experiment, project and model names; the run mode and update
 * interval; result set identity and timestamp; the run number; whether the run clock is in
 * advanced mode; and the current time shifted to UTC or the UTC offset itself. Each is registered
 * by name under the Run namespace, has a stack effect of +1, writes at valueStack[indx] and then
 * advances indx. Most read the run space context through a cast to ElementRunSpace, which throws
 * InvalidCastException for any other run space type. Numbers are pushed as doubles and names as
 * text wrapped in ExpressionValue.
 */
using App.Facility;

using App.Elements;

using Engine;

using App.ModelHelper;

using Dorvetec.Containers.Instructions;

using Dorvetec.DorvetecEnums;

using AutoCompleteProviders;

using App.Bindings;

using AgentStatistics;

using Targets;

using Csv;

namespace EntityTokens
{
	#region ReplicationNumberInstruction - Simulation Run ReplicationNumber
	[NamedInstruction(NamedInstructionNamespace.Run, "ReplicationNumber")]
	class ReplicationNumberInstruction : SimpleNode
	{
		public ReplicationNumberInstruction(int flags)
		{
			// Precedence is ten times flags, the same rule every instruction here uses.
			SetPrecedence(10 * flags);
			// One value is pushed and none is consumed.
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The replication index is pushed as a plain double with no unit conversion. Writing
			// at indx and then incrementing leaves the value at indx - 1 for the next instruction.
			valueStack[indx++] = (double)((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetReplicationIndex();

			return Handle.Zero;
		}

		/// <summary>
		/// Execute reads from the run space's context, so evaluation needs a run space.
		/// </summary>
		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ReplicationsRequiredInstruction - Simulation Run Replications

	[NamedInstruction(NamedInstructionNamespace.Run, "ReplicationsRequired")]
	class ReplicationsRequiredInstruction : SimpleNode
	{
		public ReplicationsRequiredInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The number of replications required is pushed as a double, unconverted.
			valueStack[indx++] = (double)((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetReplicationsRequired();

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}

	#endregion

	#region ScenarioNameInstruction - Simulation Run Scenario Name

	[NamedInstruction(NamedInstructionNamespace.Run, "ScenarioName")]
	class ScenarioNameInstruction : SimpleNode
	{
		public ScenarioNameInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The scenario name is wrapped in an ExpressionValue, so it travels on the stack as
			// text rather than as a number.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetScenarioName());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ExperimentNameInstruction - Simulation Run Experiment Name

	[NamedInstruction(NamedInstructionNamespace.Run, "ExperimentName")]
	class ExperimentNameInstruction : SimpleNode
	{
		public ExperimentNameInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// Pushed as text in the same way as the scenario name.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetExperimentName());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ProjectNameInstruction - Simulation Run Project Name

	[NamedInstruction(NamedInstructionNamespace.Run, "ProjectName")]
	class ProjectNameInstruction : SimpleNode
	{
		public ProjectNameInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The project name is pushed as text, like the other name instructions.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetProjectName());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ModelNameInstruction - Simulation Run Model Name

	[NamedInstruction(NamedInstructionNamespace.Run, "ModelName")]
	class ModelNameInstruction : SimpleNode
	{
		public ModelNameInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The model name follows the same pattern and is pushed as text.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetModelName());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ModeInstruction - Simulation Run Mode

	[NamedInstruction(NamedInstructionNamespace.Run, "Mode")]
	class ModeInstruction : SimpleNode
	{
		public ModeInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The run mode goes through int to reach double, so the pushed value is the enum's
			// underlying number; a member with value 2 is pushed as 2.0.
			valueStack[indx++] = (double)(int) ((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetRunMode();

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region UpdateIntervalInstruction - Simulation Run UpdateInterval

	[NamedInstruction(NamedInstructionNamespace.Run, "UpdateInterval")]
	class UpdateIntervalInstruction : SimpleNode
	{
		public UpdateIntervalInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The value from GetUpdateIntervalHours goes through ConvertFromBase, so it reaches
			// the stack in the model's time units like the other time values.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, ((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetUpdateIntervalHours());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ResultSetIdInstruction - Simulation Run ResultSetId

	[NamedInstruction(NamedInstructionNamespace.Run, "ResultSetId")]
	class ResultSetIdInstruction : SimpleNode
	{
		public ResultSetIdInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The result set id is turned into its ToString text and pushed as a string, not as a
			// number.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetResultSetId().ToString());

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region ResultSetTimeStampUtcStringInstruction - Simulation Run ResultSetTimeStampUtcString

	[NamedInstruction(NamedInstructionNamespace.Run, "ResultSetTimeStampUtcString")]
	class ResultSetTimeStampUtcStringInstruction : SimpleNode
	{
		public ResultSetTimeStampUtcStringInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The "o" round-trip pattern with the invariant culture gives ISO 8601 text that does
			// not depend on the current thread's culture settings.
			valueStack[indx++] = new ExpressionValue(((ElementRunSpace)objectRunSpace).GetRunSpaceContext().GetResultSetTimestamp().ToString("o", System.Globalization.CultureInfo.InvariantCulture));

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}

	#endregion

	#region RunNumberInstruction - Simulation Run RunNumber

	[NamedInstruction(NamedInstructionNamespace.Run, "RunNumber")]
	class RunNumberInstruction : SimpleNode
	{
		public RunNumberInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The execution number is pushed as a double; no unit conversion applies.
			valueStack[indx++] = (double)((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetExecutionNumber();

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
	#endregion

	#region RealTimeClockInstruction - Simulation Run RealTimeClock

	[NamedInstruction(NamedInstructionNamespace.Run, "RealTimeClock")]
	class RealTimeClockInstruction : SimpleNode
	{
		public RealTimeClockInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// Pushes 1.0 only when the run clock reports ModelingMode.Advanced, and 0.0 for every
			// other mode.
			valueStack[indx++] = ((ElementRunSpace) objectRunSpace).GetRunSpaceContext().GetRunClock().GetModelingMode() == ModelingMode.Advanced ? 1.0 : 0.0;

			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}

	#endregion

	#region TimeNowUtcInstruction - Simulation Run TimeNowUtc
	[NamedInstruction(NamedInstructionNamespace.Run, "TimeNowUtc")]
	class TimeNowUtcInstruction : SimpleNode
	{
		public TimeNowUtcInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// Resolves the stream set for this run space and reference location; its time zone
			// supplies the UTC offset.
			var timeData = VariateStreamResolver.ResolveStreamSet(objectRunSpace, referenceLocation);
			// The offset at the time source's e() value is taken in hours and subtracted from the
			// d() value before conversion, so an offset of -5 hours adds 5 to it. Unlike most
			// instructions here, this needs no cast to ElementRunSpace.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, objectRunSpace.GetTimeSource().d() - timeData.GetTimeZone().GetUtcOffset(objectRunSpace.GetTimeSource().e()).TotalHours);

			return Handle.Zero;
		}
	}
	#endregion

	#region TimeNowUtcOffsetInstruction - Simulation Run TimeNowUtcOffset

	[NamedInstruction(NamedInstructionNamespace.Run, "TimeNowUtcOffset")]
	class TimeNowUtcOffsetInstruction : SimpleNode
	{
		public TimeNowUtcOffsetInstruction(int flags)
		{
			SetPrecedence(10 * flags);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var timeData = VariateStreamResolver.ResolveStreamSet(objectRunSpace, referenceLocation);
			// Only the offset in hours is pushed, converted from base to the model's units; an
			// offset of +2 hours enters the conversion as 2.
			valueStack[indx++] = UnitConverter.ConvertFromBase(modelUnitType, unitsPerTimeUnit, timeUnit, timeData.GetTimeZone().GetUtcOffset(objectRunSpace.GetTimeSource().e()).TotalHours);

			return Handle.Zero;
		}
	}
	#endregion
}
