/*
 * Expression instruction that pushes the target run space onto the value stack when it matches a
 * given element definition. Execute pushes exactly one value on every path, so the stack keeps to
 * the effect of 1 set in the constructor. When the target is missing or fails the match, an error
 * is reported first and a null element is pushed. The infix text is the prefix and the
 * definition's name joined by a dot.
 */
using System;
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;

namespace App.FunctionBases
{
	internal class ObjectReferenceInstruction : ExpressionNode
	{
		private readonly ElementDefinitionBase dependency;

		private readonly string prefix;

		public ObjectReferenceInstruction(ElementDefinitionBase dependency, string prefix, int level)
		{
			this.dependency = dependency;
			this.prefix = prefix;
			// Precedence scales with the nesting level, so level 2 gives 20.
			SetPrecedence(10 * level);
			SetStackEffect(1);
		}

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace callerRunSpace, ElementRunSpace targetRunSpace, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, UnitConversionsSet unitConversions, bool evaluateFully, IRuleReporter errorReporter)
		{
			if (targetRunSpace == null)
			{
				errorReporter.ReportError(string.Format(ResourceStrings.MZ(), prefix), runSpaceContext, objectRunSpace, targetRunSpace);
				valueStack[stackPointer++] = new ExpressionValue((ElementRunSpace)null);
			}
			else
			{
				string error = null;
				// When the matcher call returns false, the text it leaves in error is what gets
				// reported.
				if (DefinitionMatcher.A(targetRunSpace, dependency, true, ref error))
				{
					valueStack[stackPointer++] = new ExpressionValue(targetRunSpace);
				}
				else
				{
					errorReporter.ReportError(error, runSpaceContext, objectRunSpace, targetRunSpace);
					valueStack[stackPointer++] = new ExpressionValue((ElementRunSpace)null);
				}
			}
			return Handle.Zero;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override EvalCursor Scope
		{
			get
			{
				return EvalCursor.FromSourceNode(dependency);
			}
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode instruction)
		{
			return string.Format("{0}.{1}", prefix, dependency.Name);
		}
	}
}
