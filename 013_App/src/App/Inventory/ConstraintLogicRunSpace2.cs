/*
 * Defines an ElementRunSpace subclass that adds no behavior, only passing its processor, model and
 * host to the base constructor.
 */
using AddInRegistry;
using App.Elements;
using App.Facility;

namespace App.Inventory
{
	internal class ConstraintLogicRunSpace2 : ElementRunSpace
	{
		public ConstraintLogicRunSpace2(ObjectRunSpace processor, SimulationRun model, Element host) : base(processor, model, host)
		{
		}
	}
}
