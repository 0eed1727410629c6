/*
 * Wraps a state variable and its option list as a grid item source, and answers each run-space
 * request with a list value store built around itself.
 */
using StateValueProperty = App.Model.StateValueProperty;
using StateVariable2 = App.Model.StateVariable2;
using StateValueList = App.Model.StateValueList;
using IGridItemSource = PropertyGrid.IGridItemProvider;

namespace App.Validation
{
	internal class StateRunSpaceHost : StateValueProperty, IGridItemSource
	{
      public StateRunSpaceHost (StateVariable2 item, StateValueList options)
         : base (item, options)
      {
      }

		public override global::App.Model.StateRunSpace CreateStateRunSpace (global::App.Elements.ElementRunSpace evaluationResult)
		{
         // Each call returns a new store that holds both this property and the given evaluation
         // result.
         return new global::App.Expressions2.ListValueStore (this, evaluationResult);
		}
	}
} // namespace
