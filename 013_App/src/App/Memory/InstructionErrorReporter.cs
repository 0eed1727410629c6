using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;

namespace App.Memory;

/// <summary>
/// The reporter an expression's instructions are run with: it passes errors on to the caller's
/// reporter and names the expression being run (so a warning can show it with the instruction
/// that raised it), and keeps the instruction being run.
/// </summary>
internal class InstructionErrorReporter : IRuleReporter
{
	private readonly IRuleReporter errorReporter;

	private readonly IExpressionEvaluator expression;

	private ExpressionNode currentInstruction;

	public InstructionErrorReporter(IRuleReporter errorReporter, IExpressionEvaluator expression)
	{
		this.errorReporter = errorReporter;
		this.expression = expression;
	}

	public IExpressionEvaluator ExpressionEvaluator => expression;

	public ExpressionNode CurrentInstruction => currentInstruction;

	public void SetCurrentInstruction(ExpressionNode instruction)
	{
		currentInstruction = instruction;
	}

	public void ReportError(string message, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
	{
		errorReporter.ReportError(message, context, objectRunSpace, elementRunSpace);
	}
}
