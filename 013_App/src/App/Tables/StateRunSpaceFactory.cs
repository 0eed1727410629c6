/*
 * Builds the run space for a string-valued state property, choosing an array value when the
 * property has dependencies and a table value otherwise.
 */
using AgentStatistics;
using App.Elements;
using App.Expressions3;
using App.Model;

namespace App.Tables
{
    internal class StateRunSpaceFactory : StateValueProperty
    {
        public StateRunSpaceFactory(StringStateDefinition definition, StateValueList context) : base(definition, context)
        {
        }

        public override StateRunSpace CreateStateRunSpace(ElementRunSpace state)
        {
            // The dependency check runs on each call, so the choice reflects the property when the
            // run space is created, not when it was constructed.
            return this.HasDependencies()
                ? new StringArrayValue(this, state)
                : new StringTableValue(this, state);
        }
    }
}
