/*
 * Bundles a created step, its expression scope and its label into the single value that
 * IStepFactory returns.
 */
using App.Elements;

namespace Engine
{
	struct StepCreationResult
	{
		public EntryPointPropertyInstance CreatedStep;
		public ExpressionScopeRef CreatedScope;
		public string CreatedLabel;
	}
}
