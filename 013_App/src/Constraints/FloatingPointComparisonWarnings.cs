/*
 * Builds and raises the runtime warning for a comparison between two floating-point values.
 * ReportComparisonWarning takes the model from the run space's definition and builds the message.
 * It passes the message to the run space context's warning handler under the name
 * FloatingPointComparisonWarning. BuildWarningMessage fills a resource format with the highlighted
 * expression, the operands, their differences and the outcome. It also adds a rewrite that
 * BuildSuggestedExpression produces by putting an AlmostEqual-based call in place of the
 * highlighted comparison.
 */
using System;
using AddInContexts;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using App.ResourceLocations;
using App.Tokens;
using AutoCompleteProviders;

namespace Constraints
{
    internal static class FloatingPointComparisonWarnings
    {
		public static void ReportComparisonWarning(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType operatorType, double left, double right, bool result, ExpressionNode node, IRuleReporter reporter)
		{
			// A context that is not a TokenRunSpace reaches the handler as null. The two model
			// values fill the relative and absolute tolerance parameters, in that order.
			FacilityModel model = (FacilityModel)objectRunSpace.Definition.dVy;
			((ElementRunSpace)objectRunSpace).GetRunSpaceContext().runtimeWarningHandler(objectRunSpace, new RuntimeWarning("FloatingPointComparisonWarning"), runSpaceContext as TokenRunSpace, WarningCategory(), BuildWarningMessage(operatorType, left, right, result, model.EP(), model.Ep(), node, reporter), string.Empty);
		}

		public static string WarningCategory()
		{
			return ResourceStrings.Qf();
		}

		public static string BuildWarningMessage(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType operatorType, double left, double right, bool result, double relativeTolerance, double absoluteTolerance, ExpressionNode node, IRuleReporter reporter)
		{
			// Without an evaluator on the reporter there is no expression text to work from, so
			// the message is empty.
			if (reporter.ExpressionEvaluator != null)
			{
				// Spaces are stripped before markup and again from the suggestion, so later splits
				// and replaces work on compact text: a == b becomes a==b.
				string expressionText = reporter.ExpressionEvaluator.ToStringWithHighlightedInstructions(node).Replace(" ", string.Empty);
				expressionText = CsvEscaping.b(expressionText, "<a>" + CsvEscaping.a(expressionText, "&nbsp;<b><color=#8B0000>", "</color></b>") + "</a>");
				string suggestion = BuildSuggestedExpression(operatorType, expressionText, relativeTolerance, absoluteTolerance).Replace(" ", string.Empty);
				string format = ResourceStrings.QF();
				// Slots: 0 is the expression, 1 the symbol, 2 and 3 the operands, 4 and 5 the
				// absolute and relative differences, 6 the result, 7 and 8 the tolerances, 9 the
				// negated result and 10 the suggestion. For 0.30000000000000004 against 0.3 the
				// differences are about 5.6E-17 and 1.9E-16. With both operands 0 the relative
				// difference is 0/0, which is NaN.
				return string.Format(format,
					expressionText,
					OperatorSymbol(operatorType),
					left,
					right,
					Math.Abs(left - right),
					Math.Abs(left - right) / Math.Max(Math.Abs(left), Math.Abs(right)),
					result,
					relativeTolerance,
					absoluteTolerance,
					!result,
					suggestion);
			}
			return string.Empty;
		}

		private static string OperatorSymbol(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType operatorType)
		{
			switch (operatorType)
			{
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.Equal:
					return "==";
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.NotEqual:
					return "!=";
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThan:
					return "<";
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThan:
					return ">";
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThanOrEqual:
					return "<=";
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThanOrEqual:
					return ">=";
				// An unlisted operator gives an empty symbol here and leaves the suggestion empty
				// below.
				default:
					return string.Empty;
			}
		}

		private static string BuildSuggestedExpression(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType operatorType, string expressionText, double relativeTolerance, double absoluteTolerance)
		{
			string highlighted = CsvEscaping.a(expressionText, "<a>", "</a>");
			// Splitting on the operator symbol gives the left and right operand texts in
			// operands[0] and operands[1].
			string[] operands = highlighted.Split(new string[]
			{
				OperatorSymbol(operatorType)
			}, StringSplitOptions.RemoveEmptyEntries);
			// Only when both tolerances equal exactly these values are they left out of the
			// suggested call; any other pair is written as two extra arguments.
			bool usesDefaultTolerances = relativeTolerance == 1E-09 && absoluteTolerance == 1E-12;
			string suggestion = string.Empty;
			switch (operatorType)
			{
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.Equal:
					// For example, a==b becomes Math.AlmostEqual(a,b), or
					// Math.AlmostEqual(a,b,rel,abs) with other tolerances; != negates the same
					// call.
					suggestion = (usesDefaultTolerances ? ("Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.NotEqual:
					suggestion = (usesDefaultTolerances ? ("!Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("!Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThan:
					// Strict comparisons pair the ordered call with a negated AlmostEqual call.
					suggestion = (usesDefaultTolerances ? ("Math.LessThan(" + operands[0] + "," + operands[1] + ") &&&& !Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("Math.LessThan(" + operands[0] + "," + operands[1] + ") &&&& !Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThan:
					suggestion = (usesDefaultTolerances ? ("Math.GreaterThan(" + operands[0] + "," + operands[1] + ") &&&& !Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("Math.GreaterThan(" + operands[0] + "," + operands[1] + ") &&&& !Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.LessThanOrEqual:
					// Non-strict comparisons join the ordered call and AlmostEqual with ||.
					suggestion = (usesDefaultTolerances ? ("Math.LessThan(" + operands[0] + "," + operands[1] + ") || Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("Math.LessThan(" + operands[0] + "," + operands[1] + ") || Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
				case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThanOrEqual:
					suggestion = (usesDefaultTolerances ? ("Math.GreaterThan(" + operands[0] + "," + operands[1] + ") || Math.AlmostEqual(" + operands[0] + "," + operands[1] + ")") : ("Math.GreaterThan(" + operands[0] + "," + operands[1] + ") || Math.AlmostEqual(" + operands[0] + "," + operands[1] + "," + relativeTolerance.ToString() + "," + absoluteTolerance.ToString() + ")"));
					break;
			}
			// Only the marked comparison is swapped, and the <a> wrapper stays around the
			// suggestion.
			return expressionText.Replace("<a>" + highlighted + "</a>", "<a>" + suggestion + "</a>");
		}
	}
}
