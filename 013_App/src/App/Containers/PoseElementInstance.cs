using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;

namespace App.Containers
{
	/// <summary>
	/// The instance of a pose state (an agent's Movement state) on an object: each running element
	/// gets the motion state that Agent2 reads as its movement (ScalarElement).
	/// </summary>
	internal class PoseElementInstance : ObjectItem
	{
		public PoseElementInstance(PoseElement definition, StateValueList context) : base(definition, context)
		{
		}

		public override StateRunSpace CreateStateRunSpace(ElementRunSpace element)
		{
			return new ScalarElement(this, element);
		}
	}
}
