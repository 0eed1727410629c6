/*
 * Turns every reported rule error into a thrown ExpressionException carrying the message; its
 * evaluator scope is always null.
 */
namespace AutoCompleteProviders;

class ThrowingErrorSink:App.Bindings.IRuleReporter{public void ReportError(string message,IRunSpaceContext context,App.Facility.ObjectRunSpace runSpace,App.Elements.ElementRunSpace foreignElementRunSpace){throw new Engine.ExpressionException(message);}public Engine.IExpressionEvaluator Scope{get{return null;}}Engine.IExpressionEvaluator App.Bindings.IRuleReporter.ExpressionEvaluator=>Scope;}
