/*
 * Builds a state run space for a given element run space, picking the primary or fallback kind by
 * the inherited UsePrimaryRunSpace check.
 */
namespace Rules {

internal class StateRunSpaceFactory : o.StateInstanceBase {
    public StateRunSpaceFactory(RunSpaceHost runtimeProvider, Statistics.ParameterContext dataAccessSettings)
        : base(runtimeProvider, dataAccessSettings) {
    }

    public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace script) {
        if (UsePrimaryRunSpace())
            return new Statistics.PrimaryRunSpace(this, script);

        // Reached whenever UsePrimaryRunSpace returns false.
        return new Statistics.FallbackRunSpace(this, script);
    }
}
}
