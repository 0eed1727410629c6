/*
 * A Connector pair, parent and owner, that marks an expression scope, plus a model load-mode enum.
 */
using App.Elements;

namespace Engine
{
	struct ExpressionScopeRef
	{
		public Connector ScopeParent;
		public Connector ScopeOwner;
	}

	/// <summary>
	/// Declared out of numeric order: Partial is 1 and Deferred is 2.
	/// </summary>
	enum ModelLoadMode { Full = 0, Deferred = 2, Partial = 1 }
}
