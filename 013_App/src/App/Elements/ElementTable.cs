/*
 * Builds the per-run-space state for an element-reference property.
 */
using System.Diagnostics.CodeAnalysis;
using Dorvetec;

namespace App.Elements
{
	internal class ElementTable : App.Model.StateValueProperty
	{
		public ElementTable(ElementReferenceProperty2 property, App.Model.StateValueList context) : base(property, context)
		{
		}

		public override App.Model.StateRunSpace CreateStateRunSpace(ElementRunSpace runSpace)
		{
			App.Model.StateRunSpace result;
			// Properties with dependencies get ElementReferenceState; all others get DelayState,
			// whose reference is cleared when its agent's size index changes.
			if (this.HasDependencies())
			{
				result = new global::AgentStatistics.ElementReferenceState(this, runSpace);
			}
			else
			{
				result = new global::AgentStatistics.DelayState(this, runSpace);
			}
			return result;
		}
	}
}
