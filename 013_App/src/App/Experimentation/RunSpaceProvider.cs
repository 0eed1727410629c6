/*
 * Builds the run-space object for a state value property within an element run space, returning a
 * DependentStateRunSpace when the property has dependencies and a ReferenceItem otherwise.
 */
using AgentStatistics;
using App.Model;
using App.Expressions3;
using App.Elements;
using App.Collections;

namespace App.Experimentation {
	class RunSpaceProvider:StateValueProperty {
		public RunSpaceProvider(StateVariable2 variable, StateValueList context) : base(variable, context) { }

		public override StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace elementRunSpace) {
			if(HasDependencies()) {
				return new global::App.Collections.DependentStateRunSpace(this, elementRunSpace);
			}
			return new global::App.Collections.ReferenceItem(this, elementRunSpace);
		}
	}
}
