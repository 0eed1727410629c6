/*
 * Gets and sets the model view state that a model context stores under its model view state key.
 */
using AgentStatistics;

namespace Commands {
	internal class DesignContextAccessor {
		public static IAddInCollection GetModelViewState(ModelContext context) => context.A<IAddInCollection>(ModelContext.ModelKeys.ModelViewStateKey);

		public static void SetModelViewState(ModelContext context, IAddInCollection state) {
			context.A(ModelContext.ModelKeys.ModelViewStateKey, state);
		}
	}
}
